/*
 * Tests for the firmware and configuration file classes, Hex, SRec and NorberioDeviceConfigFile,
 * each run against a temporary file built from literal or generated lines and deleted in a finally
 * block. The Intel HEX and S-record tests load small files and check merging of contiguous
 * records, the load offset, lookup by address and rejection of a wrong checksum. BlockFiles builds
 * the same 320 bytes in both formats, so the split and save tests run identical checks on each
 * format. The preset tests write a preset file and read it back, and expect a load error when a
 * preset has no name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norberio.Common.File;
using Xunit;

namespace SelvaVio.Tests
{
    public class CommonFileTests
    {
        private static string WriteTemp(params string[] lines)
        {
            // GetTempFileName creates an empty file; WriteAllLines then replaces its content, so
            // each caller owns the file and must delete it.
            var path = Path.GetTempFileName();
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        // Intel HEX checksum: two's complement of the byte sum of count, address, type and data.
        //   02 0000 04 0001     : 02+04+01 = 07         -> F9
        //   04 0000 00 01020304 : 04+01+02+03+04 = 0E  -> F2
        //   04 0004 00 05060708 : 04+04+05+06+07+08 = 22 -> DE
        //   00 0000 01          : 01                   -> FF
        private static readonly string[] HexLines =
        {
            ":020000040001F9",
            ":0400000001020304F2",
            ":0400040005060708DE",
            ":00000001FF",
        };

        [Fact]
        public void HexLoadShiftsByExtendedAddressAndMergesContiguousData()
        {
            var path = WriteTemp(HexLines);
            try
            {
                var hex = new Hex();
                // The type 04 record puts 0x0001 in the upper address half, so the data records at
                // 0x0000 and 0x0004 land at 0x10000 and 0x10004; with a merge limit of 256, the
                // two 4-byte records are expected to join into one 8-byte record.
                hex.Load(path, 256);

                var record = Assert.Single(hex.Records);
                Assert.Equal(0x10000u, record.LoadOffset);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, record.Data);
                // 0x10007 is the last of the eight bytes (0x10000 + 7), and 0x10008 is one past
                // the end, so these two lookups check both sides of the record's upper bound.
                Assert.Same(record, hex.FindRecord(0x10007));
                Assert.Null(hex.FindRecord(0x10008));
            }
            finally { System.IO.File.Delete(path); }
        }

        [Fact]
        public void HexLineWithBadChecksumIsRejected()
        {
            // The middle line ends in F3 where its byte sum 0E requires F2, so Load is expected to
            // throw on it.
            var path = WriteTemp(HexLines[0], ":0400000001020304F3", HexLines[3]);
            try
            {
                var ex = Assert.Throws<Exception>(() => new Hex().Load(path, 0));
                Assert.Contains("Invalid checksum", ex.Message);
            }
            finally { System.IO.File.Delete(path); }
        }

        // S-record checksum: ones' complement of the byte sum of count, address and data.
        //   S0 06 0000 484452   : 06+48+44+52 = E4        -> 1B
        //   S1 07 1000 01020304 : 07+10+01+02+03+04 = 21  -> DE
        //   S1 07 1004 05060708 : 07+10+04+05+06+07+08 = 35 -> CA
        //   S9 03 1000          : 03+10 = 13              -> EC
        [Fact]
        public void SRecLoadMergesContiguousDataBetweenHeaderAndStart()
        {
            var path = WriteTemp("S00600004844521B", "S107100001020304DE", "S107100405060708CA", "S9031000EC");
            try
            {
                var srec = new SRec();
                // The S0 payload 484452 is the ASCII text "HDR" asserted below; the S9 record
                // carries only the 0x1000 address, which is expected back as its LoadOffset.
                srec.Load(path, 256);

                Assert.Equal(3, srec.Records.Count);
                var header = (SRec.Record)srec.Records[0];
                var data = (SRec.Record)srec.Records[1];
                var start = (SRec.Record)srec.Records[2];
                Assert.Equal(SRec.Record.Type.S0, header.RecordType);
                Assert.Equal("HDR", System.Text.Encoding.ASCII.GetString(header.Data));
                Assert.Equal(SRec.Record.Type.S1, data.RecordType);
                Assert.Equal(0x1000u, data.LoadOffset);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, data.Data);
                Assert.Equal(SRec.Record.Type.S9, start.RecordType);
                Assert.Equal(0x1000u, start.LoadOffset);
            }
            finally { System.IO.File.Delete(path); }
        }

        [Fact]
        public void SRecLineWithBadChecksumIsRejected()
        {
            // The byte sum of this line is 21, so its checksum must be DE; DF is expected to make
            // Load throw.
            var path = WriteTemp("S107100001020304DF");
            try
            {
                var ex = Assert.Throws<Exception>(() => new SRec().Load(path, 256));
                Assert.Contains("Invalid checksum", ex.Message);
            }
            finally { System.IO.File.Delete(path); }
        }

        private static readonly byte[] BlockData = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();

        /// <summary>
        /// BlockData as twenty contiguous 16-byte records at 0x1000, as an S-record and as an Intel
        /// HEX file.
        /// </summary>
        private static (UpgradeFile, List<string>)[] BlockFiles()
        {
            var srecLines = new List<string>();
            var hexLines = new List<string>();
            for (int at = 0; at < BlockData.Length; at += 16)
            {
                var chunk = BlockData.Skip(at).Take(16).ToArray();
                // The count byte 0x13 (19) covers a 2-byte address, 16 data bytes and the
                // checksum. The address high byte is (0x1000 + at) >> 8 and the low byte is
                // (byte)at; for at = 256 these give 0x11 and 0x00, which is 0x1100.
                var s1 = new[] { (byte)0x13, (byte)((0x1000 + at) >> 8), (byte)at }.Concat(chunk).ToArray();
                srecLines.Add("S1" + BitConverter.ToString(s1).Replace("-", "") + $"{(byte)~s1.Sum(b => b):X2}");
                var h = new[] { (byte)16, (byte)((0x1000 + at) >> 8), (byte)at, (byte)0 }.Concat(chunk).ToArray();
                // The Intel line counts data bytes only (16), uses type 00, and takes the negated
                // byte sum as its checksum, where the S-record line above takes the complement.
                hexLines.Add(":" + BitConverter.ToString(h).Replace("-", "") + $"{(byte)-h.Sum(b => b):X2}");
            }
            return new (UpgradeFile, List<string>)[] { (new SRec(), srecLines), (new Hex(), hexLines) };
        }

        /// <summary>
        /// Twenty contiguous 16-byte records at 0x1000 load as one 320-byte block; split for a small
        /// link, the tail holds the other 304 bytes.
        /// </summary>
        [Fact]
        public void SplittingAMergedBlockKeepsTheWholeTail()
        {
            var data = BlockData;
            foreach (var (file, lines) in BlockFiles())
            {
                var path = WriteTemp(lines.ToArray());
                try
                {
                    file.Load(path, 1024);
                    // With a limit of 1024, all 320 bytes merge into one record. Split(16) is
                    // expected to return the part after the first 16 bytes: it starts at 0x1000 +
                    // 16 = 0x1010 and holds 320 - 16 = 304 bytes.
                    var tail = Assert.Single(file.Records).Split(16);

                    Assert.Equal(0x1010u, tail.LoadOffset);
                    Assert.Equal(data.Skip(16).ToArray(), tail.Data);
                }
                finally { System.IO.File.Delete(path); }
            }
        }

        /// <summary>
        /// Loaded with a merge limit of 288 bytes, the records make a 288-byte and a 32-byte block;
        /// saved, every line has a one-byte count and a matching checksum, so the file loads back.
        /// </summary>
        [Fact]
        public void SavingMergedBlocksWritesLinesThatLoadBack()
        {
            foreach (var (file, lines) in BlockFiles())
            {
                var path = WriteTemp(lines.ToArray());
                try
                {
                    // A limit of 288 stops merging after 18 records of 16 bytes, which leaves a
                    // second block of 2 records (32 bytes). Because 288 is larger than 255, the
                    // reload below can only succeed if the saved lines carry counts that fit in
                    // one byte.
                    file.Load(path, 288);
                    file.Save(path);
                    // A fresh instance of the same format reads the file back, so nothing left
                    // over from the first load can affect the result.
                    var saved = file is SRec ? (UpgradeFile)new SRec() : new Hex();
                    saved.Load(path, 1024);

                    // Reloading with a limit of 1024 rejoins both saved blocks, so all 320 bytes
                    // must come back as one record in their original order.
                    Assert.Equal(BlockData, Assert.Single(saved.Records).Data);
                }
                finally { System.IO.File.Delete(path); }
            }
        }

        [Fact]
        public void SavedPresetFileValidatesAndLoadsBack()
        {
            var path = Path.GetTempFileName();
            try
            {
                var file = new NorberioDeviceConfigFile();
                file.SavePreset(path, "MPR55-2", new[] { "Stage", "Hall" });

                // The device ID passed to LoadPreset matches the one saved, and the count of 2
                // equals the number of names written.
                Assert.Equal(new[] { "Stage", "Hall" }, file.LoadPreset(path, "MPR55-2", 2));
            }
            finally { System.IO.File.Delete(path); }
        }

        [Fact]
        public void PresetFileWithoutPresetNameFailsTheSchema()
        {
            // The single Preset element has an Index but no Name attribute; the test expects the
            // load error message to mention "Name".
            var path = WriteTemp("<Norberio ver=\"1.0\" Creation=\"x\"><Device ID=\"MPR55-2\" ver=\"1.0\"><Presets User=\"1\"><Preset Index=\"0\"/></Presets></Device></Norberio>");
            try
            {
                var ex = Assert.Throws<Exception>(() => new NorberioDeviceConfigFile().LoadPreset(path, "MPR55-2", 1));
                Assert.Contains("Name", ex.Message);
            }
            finally { System.IO.File.Delete(path); }
        }
    }
}
