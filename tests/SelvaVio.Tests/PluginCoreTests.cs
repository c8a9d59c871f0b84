/*
 * Checks how ActivationCodeMgr turns text into activation code bytes. A single code is read as hex
 * digit pairs, and a file is read as one code per line, with blank lines skipped and a bad line
 * reported by its number.
 */
using System;
using System.IO;
using Wpf_SelvaVio.Plugin;
using Xunit;

namespace SelvaVio.Tests
{
    public class PluginCoreTests
    {
        [Fact]
        public void ActivationCodeIsReadAsHexBytesIgnoringSeparators()
        {
            string err = "";
            // Spaces, dashes and colons are dropped and case does not matter, so " 0a-1B:ff 00 "
            // gives 0A 1B FF 00.
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF, 0x00 }, ActivationCodeMgr.ProcessCodeString(" 0a-1B:ff 00 ", ref err));
            Assert.Equal("", err);
        }

        [Fact]
        public void TextThatIsNoCodeGivesNullAndTheReason()
        {
            string err = "";
            Assert.Null(ActivationCodeMgr.ProcessCodeString("12G4", ref err));
            // A non-hex character gives null, and the error names that character in quotes.
            Assert.Contains("'G'", err);

            err = "";
            // An odd count of hex digits leaves no whole last byte, so the text is refused.
            Assert.Null(ActivationCodeMgr.ProcessCodeString("123", ref err));
            Assert.NotEqual("", err);
        }

        [Fact]
        public void CodeFileGivesOneCodePerLineAndNamesABadLine()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "0102", "", "A0B0C0" });
                ActivationCode codes = ActivationCodeMgr.ParseCodeFile(file);
                // The empty middle line is skipped, so the third line becomes codes[1].
                Assert.Equal(2, codes.Count);
                Assert.Equal(new byte[] { 0xA0, 0xB0, 0xC0 }, codes[1]);

                File.WriteAllLines(file, new[] { "0102", "xyz" });
                FormatException ex = Assert.Throws<FormatException>(() => ActivationCodeMgr.ParseCodeFile(file));
                // The message starts with the number of the bad line, counted from 1.
                Assert.StartsWith("Line 2", ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
