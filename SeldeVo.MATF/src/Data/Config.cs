/*
 * Decodes a configuration payload made of consecutive chunks, each with an id and a size, into
 * board types, scan frequency ranges and optical power limits. SetFromPayload walks the chunks in
 * payload order, hands each known id to one extractor and then skips by the header size, so no
 * extractor moves the outer position. The extractors share state: the power-limit and wavelength
 * extractors both walk DetectedInputs, which only the common chunk fills, and the wavelength
 * extractor writes into the OpticalPowerLimit objects the power-limit extractor created, so these
 * three chunks line up only when decoded in that order.
 */
using System;
using System.Collections.Generic;
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    public class Config : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Chunk ids matched against each header's Id in SetFromPayload; any other id is skipped by
        /// its size.
        /// </summary>
        private const int CHUNK_DATA_COMMON = 1;
        private const int CHUNK_FREQ_BAND_ID = 2;
        private const int CHUNK_IB_OPT_TH = 3;
        private const int CHUNK_IB_OPT_WL = 4;

        public Config(WDevice.Endianness endianness) : base(endianness) { }  

        #region Data
        /// <summary> 
        /// Defines that the board is Master-2XX, Master-6XX or Master-BLX. These boards
        /// types have a different interface to query the configuration.
        /// </summary>
        public ConnectionBoardType ConfigurationConnectionBoard { get; private set; }
        /// <summary>
        /// Eight configured input types and two output types, read in that order from the common
        /// chunk; the array lengths match the loop counts in ExtractCommon.
        /// </summary>
        public InputBoardType[] ConfigurationInputs { get; private set; } = new InputBoardType[8];
        public OutputBoardType[] ConfigurationOutput { get; private set; } = new OutputBoardType[2];

        /// <summary>
        /// The detected counterparts follow the configured set in the same chunk; DetectedInputs
        /// also decides which slots get power limits and wavelengths.
        /// </summary>
        public ConnectionBoardType DetectedConnectionBoard { get; private set; }
        public InputBoardType[] DetectedInputs { get; private set; } = new InputBoardType[8];
        public OutputBoardType[] DetectedOutput { get; private set; } = new OutputBoardType[2];

        /// <summary>
        /// Cleared and refilled by every bands chunk; each entry holds a minimum and a maximum
        /// frequency in Hz.
        /// </summary>
        public List<RemoteScanRange> RemoteScanRanges = new List<RemoteScanRange>();

        /// <summary>
        /// Set from a UInt16 microwatt value divided by 1000, so it spans 0 to 65.535 mW; the _db
        /// getter is its base-10 logarithm, which is negative infinity at zero.
        /// </summary>
        public double LostPower_mw { get; private set; }
        public double LostPower_db { get { return Math.Log10(LostPower_mw); } }

        public double OverloadPower_mw { get; private set; }
        public double OverloadPower_db { get { return Math.Log10(OverloadPower_mw); } }

        /// <summary>
        /// After a power-limit chunk this holds one entry per DetectedInputs slot, null where the
        /// board is not IB2XX or IB2XX_M, so position n matches DetectedInputs[n].
        /// </summary>
        public List<OpticalPowerLimit> OpticalPowerLimits { get; private set; } = new List<OpticalPowerLimit>(8);

		public bool IsSASupported { get; private set; }

        public bool PlmInitialized { get; private set; }
        #endregion Data

        public void SetFromPayload(byte[] data, int index)
        {
            // Any exception stops the walk quietly, and values set from earlier chunks are kept.
            try
            {
                while (true)
                {
                    // ExtractChunkHeader moves index past the header; a null return ends the walk.
                    var header = ExtractChunkHeader(data, ref index);
                    if (header == null) break;
                    switch (header.Id)
                    {
                        // CHUNK_DATA_COMMON:
                        case CHUNK_DATA_COMMON:
                            ExtractCommon(data, index, header.Size);
                            break;

                        //CHUNK_FREQ_BAND_ID:
                        case CHUNK_FREQ_BAND_ID:
                            ExtractBands(data, index, header.Size);
                            break;

                        case CHUNK_IB_OPT_TH:
                            ExtractInputBoardData(data, index, header.Size);
                            break;
                        case CHUNK_IB_OPT_WL:
                            ExtractInputBoardWavelength(data, index, header.Size);
                            break; ;

                        default:
                            // Not present so skip it.
                            break;
                    }
                    // Each extractor received index by value, so this skip by the header size
                    // alone decides where the next header starts, however many bytes the extractor
                    // read.
                    index += header.Size;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads one byte per value: 8 configured inputs, 2 outputs and the connection board, then
        /// the same 8+2+1 detected set, 22 bytes in all, so a shorter chunk changes nothing. A
        /// 24-byte chunk adds a padding byte and the SA flag; a 25-byte chunk also passes the 24
        /// test, so the PLM flag is read after those two bytes.
        /// </summary>
        private void ExtractCommon(byte[] data, int index, int size)
        {
            // Extracting parameterxs that need at least 22 bytes

            if (size >= 22)
            {
                //FIBER RX 1/8
                for (int i = 0; i < 8; i++)
                {
                    ConfigurationInputs[i] = (InputBoardType)ExtractInt8(data, ref index);
                }
                // FIBER TX 1/2
                for (int i = 0; i < 2; i++)
                {
                    ConfigurationOutput[i] = (OutputBoardType)ExtractInt8(data, ref index);
                }
                //Connection global
                ConfigurationConnectionBoard = (ConnectionBoardType)ExtractInt8(data, ref index);
                //FIBER RX 1/8
                for (int i = 0; i < 8; i++)
                {
                    DetectedInputs[i] = (InputBoardType)ExtractInt8(data, ref index);
                }
                //FIBER TX 1/2
                for (int i = 0; i < 2; i++)
                {
                    DetectedOutput[i] = (OutputBoardType)ExtractInt8(data, ref index);
                }


                //Connection global
                DetectedConnectionBoard = (ConnectionBoardType)ExtractInt8(data, ref index);

                if (size >= 24)
                {
                    // Padding
                    ExtractUInt8(data, ref index);

                    //SA
                    IsSASupported = ExtractBool(data, ref index);
                }

                //PLM initialized
                if (size >= 25)
                    PlmInitialized = ExtractBool(data, ref index);
            }            
        }
        
        /// <summary>
        /// A size with remainder 1 after division by 8 carries a leading count byte, so 17 bytes
        /// gives a count and then two 8-byte ranges. Otherwise the count is size / 8, so 16 bytes
        /// gives two ranges and 20 gives two with 4 bytes left unread.
        /// </summary>
        private void ExtractBands(byte[] data, int index, int length)
        {
            RemoteScanRanges.Clear();

            int numOfRanges;

            if (length % 8 == 1)
            {
                // Num bands
                numOfRanges = ExtractUInt8(data, ref index);
            }
            else
            {
                // No. bands are not specified, so calculate it whit total length 
                numOfRanges = length / 8;
            }
            for (int i = 0; i < numOfRanges; ++i)
            {
                RemoteScanRanges.Add(new RemoteScanRange()
                {
                    MinFreqHz = ExtractInt32(data, ref index),
                    MaxFreqHz = ExtractInt32(data, ref index),
                });
            }
        }

        /// <summary>
        /// Reads the global overload power and then the lost power, each a UInt16 in microwatts, so
        /// 1500 becomes 1.5 mW. For each of the eight DetectedInputs slots in turn, an IB2XX or
        /// IB2XX_M board takes four more UInt16 values and any other board takes none, so the byte
        /// layout depends on the types decoded from the common chunk.
        /// </summary>
        private void ExtractInputBoardData(byte[] data, int index, int length)
        {
            OpticalPowerLimits.Clear();

            OverloadPower_mw = ExtractUInt16(data, ref index) / 1000.0; //uW->mW
            LostPower_mw = ExtractUInt16(data, ref index) / 1000.0;      //uW->mW

            for(int n=0;n<DetectedInputs.Length;n++)
            {
                InputBoardType inputBoard = DetectedInputs[n];
                
                // Bug: if only one IB2xx is installed, 4th one will fail, trying to access an unkonw index on data. Fix detecting the enum's position.
                if (inputBoard == InputBoardType.IB2XX || inputBoard == InputBoardType.IB2XX_M)
                {
                    double minChA_Mw = ExtractUInt16(data, ref index) / 1000.0;
                    double maxChA_Mw = ExtractUInt16(data, ref index) / 1000.0;
                    // A zero channel limit falls back to the global value: a raw 0 with
                    // LostPower_mw at 0.2 gives a minimum of 0.2 mW.
                    minChA_Mw = minChA_Mw > 0.0 ? minChA_Mw : LostPower_mw;          //Not set, use global.
                    maxChA_Mw = maxChA_Mw > 0.0 ? maxChA_Mw : OverloadPower_mw;      //Not set, use global.

                    double minChB_Mw = ExtractUInt16(data, ref index) / 1000.0;
                    double maxChB_Mw = ExtractUInt16(data, ref index) / 1000.0;
                    minChB_Mw = minChB_Mw > 0.0 ? minChB_Mw : LostPower_mw;          //Not set, use global.
                    maxChB_Mw = maxChB_Mw > 0.0 ? maxChB_Mw : OverloadPower_mw;      //Not set, use global.

                    OpticalPowerLimits.Add(new OpticalPowerLimit(minChA_Mw, maxChA_Mw, minChB_Mw, maxChB_Mw));
                }
                else
                {
                    OpticalPowerLimits.Add(null);
                }
            }
        }

        /// <summary>
        /// For each IB2XX or IB2XX_M slot that already has a limit object, reads four Int16 values
        /// in the order [0,0], [0,1], [1,0], [1,1]. The second index holds the low and high ends
        /// that GetWaveLengthString joins, and other slots take no bytes.
        /// </summary>
        private void ExtractInputBoardWavelength(byte[] data, int index, int length)
        {
            for(int n = 0; n < DetectedInputs.Length; n++)
            {
                InputBoardType inputBoard = DetectedInputs[n];
         
                // Bug: if only one IB2xx is installed, 4th one will fail, trying to access an unkonw index on data. Fix detecting the enum's position.
                if (inputBoard == InputBoardType.IB2XX || inputBoard == InputBoardType.IB2XX_M)
                {                   
                    if (OpticalPowerLimits[n] != null)
                    {
                        // A read that fails partway keeps the values already written for this
                        // slot, and the loop goes on to the next slot.
                        try
                        {
                            // Min max channels A and B
                            for (int i = 0; i < 2; i++)
                            {
                                for (int j = 0; j < 2; j++)
                                {
                                    OpticalPowerLimits[n].WaveLength[i, j] = ExtractInt16(data, ref index);
                                }
                            }
                        }
                        catch
                        {
                            // If the data is not present, don't use value.
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds per-channel minimum and maximum optical power in mW for one input board, plus a 2x2
    /// wavelength table that starts as zeros until a wavelength chunk fills it.
    /// </summary>
    public class OpticalPowerLimit
    {
        public OpticalPowerLimit(double minA, double maxA, double minB, double maxB)
        {
            MinimumA_mw = minA;
            MaximumA_mw = maxA;

            MinimumB_mw = minB;
            MaximumB_mw = maxB;

            WaveLength = new int[2, 2];
        }

        public double MinimumA_mw { get; private set; }
        public double MaximumA_mw { get; private set; }

        public double MinimumB_mw { get; private set; }
        public double MaximumB_mw { get; private set; }
        
        public double MinimumA_dB { get { return Math.Log10(MinimumA_mw); } }
        public double MaximumA_dB { get { return Math.Log10(MaximumA_mw); } }
        public double MinimumB_dB { get { return Math.Log10(MinimumB_mw); } }
        public double MaximumB_dB { get { return Math.Log10(MaximumB_mw); } }

        public int[,] WaveLength { get; private set; } = null;
        /// <summary>
        /// Formats one row of WaveLength: equal non-zero ends such as 1310 and 1310 give "1310",
        /// unequal ends such as 1270 and 1330 give "1270-1330", and equal zero ends or an index of
        /// 2 or more give an empty string.
        /// </summary>
        public string GetWaveLengthString(int index)
        {
            string response = "";
            if (index < 2)
            {
                if (WaveLength[index, 0] == WaveLength[index, 1])
                {
                    if (WaveLength[index, 0] != 0)
                        response = $"{WaveLength[index, 0]}";
                }
                else
                    response = $"{WaveLength[index, 0]}-{WaveLength[index, 1]}";
            }

            return response;
        }
    }
}
