using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Codes of an activation code file, one per line, in file order.
    /// </summary>
    public class ActivationCode : List<byte[]>
    {
    }

    /// <summary>
    /// Turns the activation codes the user types, loads from a file or gets from the service into
    /// the bytes sent to the unit (which checks them). A code is written as hex digits; spaces,
    /// '-' and ':' between them are ignored.
    /// </summary>
    public static class ActivationCodeMgr
    {
        /// <summary>
        /// The bytes of a code, or null with the reason in err when the text is no code.
        /// </summary>
        public static byte[] ProcessCodeString(string code, ref string err)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in code ?? "")
            {
                if (char.IsWhiteSpace(c) || c == '-' || c == ':')
                    continue;
                if (!Uri.IsHexDigit(c))
                {
                    err = string.Format("Invalid character '{0}' in the activation code.", c);
                    return null;
                }
                digits.Append(c);
            }
            if (digits.Length == 0 || digits.Length % 2 != 0)
            {
                err = "The activation code must hold an even, non-zero number of hex digits.";
                return null;
            }

            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(digits.ToString(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return bytes;
        }

        /// <summary>
        /// The codes of a file, one per non-empty line; a line that is no code throws
        /// FormatException naming the line.
        /// </summary>
        public static ActivationCode ParseCodeFile(string fileName)
        {
            ActivationCode codes = new ActivationCode();
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i]))
                    continue;
                string err = "";
                byte[] code = ProcessCodeString(lines[i], ref err);
                if (code == null)
                    throw new FormatException(string.Format("Line {0}: {1}", i + 1, err));
                codes.Add(code);
            }
            return codes;
        }
    }
}
