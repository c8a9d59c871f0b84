/*
 * Appends receiver status samples to a CSV file. A caller starts the shared Instance with a path,
 * which creates the file and writes the header row; each AddRecord then writes one timestamped row
 * until Stop closes the file. Start, Stop, AddRecord and IsRunning all take the same lock, so
 * samples from several channels can arrive on different threads without interleaving lines or
 * racing with Start and Stop. Records added while no file is open are dropped.
 */
using System;
using System.Globalization;
using System.IO;

namespace SeldeVo
{
    /// <summary>
    /// One status sample of a receiver channel, written as one line of the devices status log.
    /// </summary>
    public class DeviceStatusLogData
    {
        public string Model { get; set; }
        public string Serial { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public bool PllLocked { get; set; }
        public byte Diversity { get; set; }
        public sbyte RssiA { get; set; }
        public sbyte RssiB { get; set; }
        public byte ChannelNoiseA { get; set; }
        public byte ChannelNoiseB { get; set; }
        public byte MarginA { get; set; }
        public byte MarginB { get; set; }
        public byte AudioDevRms { get; set; }
        public byte AudioDevPeak { get; set; }
        public byte SubCarrier { get; set; }
        public bool MainOn { get; set; }
        public bool AuxOn { get; set; }
        public bool Busy { get; set; }
        public bool ScanRunning { get; set; }
        public bool CalToneOn { get; set; }
        public bool BattValid { get; set; }
        public byte BattLevel { get; set; }
        public byte BattPerc { get; set; }
    }

    /// <summary>
    /// Devices status log: while running, every record the channels add becomes a comma-separated
    /// line, with its time, in the file given to Start.
    /// </summary>
    public class DeviceStatusLogger
    {
        /// <summary>
        /// Column order must match the argument order in AddRecord, where the time comes first.
        /// </summary>
        private const string HEADER = "Time,Model,Serial,Index,Name,PllLocked,Diversity,RssiA,RssiB,ChannelNoiseA,ChannelNoiseB,MarginA,MarginB,"
            + "AudioDevRms,AudioDevPeak,SubCarrier,MainOn,AuxOn,Busy,ScanRunning,CalToneOn,BattValid,BattLevel,BattPerc";

        private readonly object _lock = new object();
        private StreamWriter _writer;

        public static DeviceStatusLogger Instance { get; } = new DeviceStatusLogger();

        public bool IsRunning { get { lock (_lock) return _writer != null; } }

        public void Start(string file)
        {
            lock (_lock)
            {
                // A second Start while running is ignored, and writing continues to the first
                // file.
                if (_writer != null)
                    return;
                // false overwrites an existing file instead of appending to it.
                _writer = new StreamWriter(file, false);
                _writer.WriteLine(HEADER);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                // Stop without a prior Start does nothing; after Stop, Start may open a new file.
                _writer?.Dispose();
                _writer = null;
            }
        }

        public void AddRecord(DeviceStatusLogData d)
        {
            lock (_lock)
            {
                if (_writer == null)
                    return;
                // The time uses the invariant culture with millisecond precision; bools are
                // written as True or False.
                _writer.WriteLine(string.Join(",", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    d.Model, d.Serial, d.Index, d.Name, d.PllLocked, d.Diversity, d.RssiA, d.RssiB, d.ChannelNoiseA, d.ChannelNoiseB,
                    d.MarginA, d.MarginB, d.AudioDevRms, d.AudioDevPeak, d.SubCarrier, d.MainOn, d.AuxOn, d.Busy, d.ScanRunning,
                    d.CalToneOn, d.BattValid, d.BattLevel, d.BattPerc));
                // Flushing after each row puts it in the file at once rather than leaving it in
                // the buffer until Stop.
                _writer.Flush();
            }
        }
    }
}
