/*
 * Reads every readable device memory by sending read commands in chunks no larger than the device
 * buffer size, collects the asynchronous responses into one byte array per memory, and writes them
 * into a password-protected zip archive after the last response. ReadMemories validates the
 * destination, resets the counters and sends every command. HandleRxRead is then called once per
 * response: it places the payload by address, updates progress, and when the received count equals
 * the sent count it saves the archive and raises ReadCompleted. If no memory can be read, no
 * command is sent and ReadCompleted is not raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using Ionic.Zip;
using Norberio.Common;

namespace SeldeVo
{
    using Log = Norberio.Common.Log;

    public class MemoryReader
    {
        /// <summary>
        /// Destination path, set by ReadMemories and written by SaveFile.
        /// </summary>
        private string _fname;

        private Processor _processor;
        public event EventHandler<ActivityDoneEventArgs> ReadCompleted;
        public bool IsRunning { get; private set; }

        // Keep status for progress display  
        private int _sentCommands;
        /// <summary>
        /// Compared with _sentCommands to compute progress and to detect the final response.
        /// </summary>
        private int _receiveResponses;

        // Memory data to be read
        private readonly Dictionary<DeviceMemory, byte[]> _readData;

        /// <summary>
        /// deviceBufferSize is the largest byte count per read command and must be greater than
        /// zero; with zero, the chunk in ReadMemory is zero and its loop never ends.
        /// </summary>
        public MemoryReader(Processor processor, int deviceBufferSize)
        {
            _processor = processor;
            _deviceBufferSize = deviceBufferSize;

            _readData = new Dictionary<DeviceMemory, byte[]>();
        }

        // Keep percentage for progress display      
        private int _percentage;
        protected int _deviceBufferSize { get; set; }

        // Read all device memories
        public void ReadMemories(string fname)
        {
            if (String.IsNullOrEmpty(fname))
            {
                throw new ArgumentNullException("Destination file can not be null.");
            }

            // Check destination file directory path
            try
            {
                // A bare file name such as "dump.zip" gives an empty directory name, so
                // DirectoryInfo throws and the caller gets FileNotFoundException.
                var fInfo = new DirectoryInfo(Path.GetDirectoryName(fname));
                if (!fInfo.Exists)
                {
                    throw new FileNotFoundException("Destination file directory doesn't exist.");
                }
            }
            catch (Exception e)
            {
                throw new FileNotFoundException("Destination file directory doesn't exist.");
            }

            _fname = fname;

            // Reset
            _sentCommands = 0;
            _receiveResponses = 0;
            _percentage = 0;
            // Clearing is required because ReadMemory uses Add, which throws on a memory already
            // present from an earlier read.
            _readData.Clear();

            IsRunning = true;

            // Send all read commands...
            // One command, one memory at a time
            foreach (var mem in _processor.Memories)
            {
                ReadMemory(mem);
            }
        }

        // Send command to read one memory in chunks (=DeviceBufferSize)
        private void ReadMemory(DeviceMemory memory)
        {
            if (memory.CanBeRead)
            {
                // Example: a memory of size 0x1000 with a buffer of 0x400 sends four commands, at
                // BaseAd, BaseAd+0x400, BaseAd+0x800 and BaseAd+0xC00.
                int ad = memory.BaseAd;
                int size = memory.Size;
                _readData.Add(memory, new byte[size]);

                while (size > 0)
                {
                    int chunk = Math.Min(size, _deviceBufferSize);
                    ((IMemoryReader)(_processor.AppMsgSender)).SendCmd_ReadMemory(ad, chunk);
                    _sentCommands++;

                    ad += chunk;
                    size -= chunk;
                }
            }
        }

        // Handle received read command response.
        // Update the received memory data with respective received content.
        protected void HandleRxRead(byte[] data)
        {
            // A response holds a 4-byte address, then a 4-byte size, then the payload from offset
            // 8, decoded in the machine's byte order.
            var deviceAddress = BitConverter.ToUInt32(data, 0);
            var size = BitConverter.ToUInt32(data, 4);
            var memoryName = string.Empty;

            //Identify the device memory location for the data to write to
            foreach (var memory in _readData.Keys)
            {
                // Uses the first memory that fully contains the range; if none does, the payload
                // is dropped but still counted, and progress shows an empty name.
                if (deviceAddress >= memory.BaseAd && deviceAddress + size <= memory.BaseAd + memory.Size)
                {
                    memoryName = memory.Name;
                    var memoryOffset = (int)(deviceAddress - memory.BaseAd);
                    Array.Copy(data, 8, _readData[memory], memoryOffset, size);
                    break;
                }
            }

            _receiveResponses++;
            UpdateProgress(memoryName);

            // Only the final response saves the file; a save failure is logged and reported as an
            // Error result instead of Success.
            if (_receiveResponses == _sentCommands)
            {
                IsRunning = false;
                var done = new ActivityDoneEventArgs(ActivityResultCode.Success, "Memories read.");

                try
                {
                    SaveFile();
                }
                catch (Exception e)
                {
                    Log.TraceException(e, "");
                    done = new ActivityDoneEventArgs(ActivityResultCode.Error, e.Message);
                }

                if (ReadCompleted != null)
                {
                    ReadCompleted(this, done);
                }
            }
        }

        // Update read progrss with callback
        private void UpdateProgress(string memoryName)
        {
            // Integer percentage, e.g. 3 of 8 responses gives 37; OnActivity runs only when this
            // whole number changes.
            int percentage = (_receiveResponses * 100) / _sentCommands;

            if (percentage != _percentage)
            {
                _percentage = percentage;
                _processor.OnActivity(_percentage, string.Format("Reading memory {0}...", memoryName));
            }
        }

        // Save collected memory content from device to a file.
        private void SaveFile()
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            var doc = new XDocument();

            // Read-only files are made normal first so they can be deleted and the archive is
            // built fresh.
            if (File.Exists(_fname))
            {
                // Remove read only
                File.SetAttributes(_fname, FileAttributes.Normal);   
                File.Delete(_fname);
            }

            doc.Add(new XComment("Norberio device memory content file"));
            doc.Add(new XComment($"This file is generated by {Assembly.GetEntryAssembly().GetName().Name} {Assembly.GetEntryAssembly().GetName().Version} on {DateTime.Now.ToString()}"));

            var memories = new XElement("Memories");

            var device = new XElement("Device");
            device.Add(new XAttribute("Model", WDevice.GetCommercialName(_processor.Parent.DeviceModel)));
            device.Add(new XAttribute("Serial", _processor.Parent.Serial.Value));

            memories.Add(device);

            // Each memory is stored as Name.bin, and descr.xml describes all of them with device
            // model, serial, address, size and content hash.
            var zip = new ZipFile(_fname);
            zip.Password = "<ZIP_PASSWORD>";

            foreach (var memory in _readData.Keys)
            {
                var m = new XElement("Memory");
                m.Add(new XAttribute("Name", memory.Name));
                m.Add(new XAttribute("BaseAddress", String.Format("0x{0:X8}", memory.BaseAd)));
                m.Add(new XAttribute("Size", String.Format("0x{0:X8}", memory.Size)));
                m.Add(new XAttribute("FileName", $"{memory.Name}.bin"));

                var hashBytes = md5.ComputeHash(_readData[memory]);
                var md5Hash = BitConverter.ToString(hashBytes);
                // Hex with dashes removed, e.g. "9E-10-7D" becomes "9E107D".
                md5Hash = md5Hash.Replace("-", "").ToUpper();
                m.Add(new XAttribute("ContentMd5", md5Hash));

                memories.Add(m);

                zip.AddEntry(memory.Name + ".bin", _readData[memory]);
            }

            doc.Add(memories);

            var descrEntry = new MemoryStream();
            doc.Save(descrEntry);
            // Rewinding lets the XML entry be read from its start; the stream stays open until
            // zip.Save, which reads the entry content.
            descrEntry.Seek(0, SeekOrigin.Begin);
            zip.AddEntry("descr.xml", descrEntry);

            zip.Save();
            descrEntry.Close();
        }
    }
}
