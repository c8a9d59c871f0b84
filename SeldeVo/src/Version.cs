/*
 * Builds firmware versions either from payload bytes in one of four layouts or from text, and
 * orders them by Major, Minor, Build and then Rc. The payload constructor picks the layout by
 * format, which GetFormatFromSize can derive from the payload length. The string path matches the
 * whole text with one regex and turns each captured field into a number through ParseField.
 * CompareTo drives the comparison operators, Equals and IsGreaterOrEqual.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SeldeVo
{
    /// <summary>
    /// Firmware version Major.Minor.Build with release candidate number Rc, written
    /// "[v]Major.Minor[.Build][-rcN]" or "Major.Minor.Build.Rc"; a single letter field counts from 10
    /// (A = 10), so "1.0.1.A" is 1.0.1-rc10. Versions compare field by field, Rc last.
    /// Payload formats: 0 = [major][minor][build][rc]; 1 = [major][minor][build][rc][reserved];
    /// 2 = [major][minor][build low][build high][rc]; 3 = [major][minor][rc].
    /// </summary>
    public class Version : IComparable<Version>
    {
        /// <summary>
        /// Group 1 is Major, 2 Minor, 3 an optional third field, 4 an optional fourth field and 5
        /// the text after -rc; \w lets a letter field through to ParseField.
        /// </summary>
        private static readonly Regex _pattern = new Regex(
            @"^\s*[vV]?(\w+)\.(\w+)(?:\.(\w+))?(?:\.(\w+))?(?:-rc(\w+))?\s*$", RegexOptions.IgnoreCase);

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }
        public int Rc { get; private set; }
        public bool IsBootloader { get; private set; }

        private Version(bool isBootloader, int major, int minor, int build, int rc)
        {
            IsBootloader = isBootloader;
            Major = major;
            Minor = minor;
            Build = build;
            Rc = rc;
        }

        /// <summary>
        /// Format 3 has no build byte, so Build stays 0; any format other than 0 to 3 throws
        /// ArgumentException.
        /// </summary>
        public Version(bool isBootloader, byte[] payload, int index, WDevice.Device model, bool update_JPProfile = false, int format = 0)
        {
            IsBootloader = isBootloader;
            switch (format)
            {
                case 0:
                case 1:
                    Major = payload[index];
                    Minor = payload[index + 1];
                    Build = payload[index + 2];
                    Rc = payload[index + 3];
                    break;
                case 2:
                    Major = payload[index];
                    Minor = payload[index + 1];
                    // BitConverter uses the machine's byte order: on a little-endian machine the
                    // bytes 0x34, 0x12 give Build 0x1234 = 4660.
                    Build = BitConverter.ToUInt16(payload, index + 2);
                    Rc = payload[index + 4];
                    break;
                case 3:
                    Major = payload[index];
                    Minor = payload[index + 1];
                    Rc = payload[index + 2];
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid version format {0}.", format));
            }
        }

        public static Version CreateFromPayload(bool isBootloader, byte[] payload, int index, WDevice.Device model, bool update_JPProfile = false, int format = 0)
        {
            return new Version(isBootloader, payload, index, model, update_JPProfile, format);
        }

        /// <summary>
        /// Three bytes give format 3 and four bytes format 0; longer payloads use defaultFormat.
        /// </summary>
        public static int GetFormatFromSize(int size, int defaultFormat = 1)
        {
            // Zero, one and two bytes also give format 3; five bytes with the default give format
            // 1.
            if (size <= 3)
                return 3;
            if (size == 4)
                return 0;
            return defaultFormat;
        }

        public static Version CreateFromString(string version, bool isBootloader = false)
        {
            // A null string is matched as empty, so it fails with FormatException.
            Match m = _pattern.Match(version ?? "");
            if (!m.Success)
                throw new FormatException(string.Format("Invalid version string '{0}'.", version));

            // A -rc suffix wins over a fourth dotted field, and with neither Rc is 0: "v2.3.7.B"
            // gives Rc 11, "2.3-rc4" gives 2.3.0-rc4.
            int rc = m.Groups[5].Success ? ParseField(m.Groups[5].Value) : (m.Groups[4].Success ? ParseField(m.Groups[4].Value) : 0);
            return new Version(isBootloader, ParseField(m.Groups[1].Value), ParseField(m.Groups[2].Value),
                m.Groups[3].Success ? ParseField(m.Groups[3].Value) : 0, rc);
        }

        private static int ParseField(string field)
        {
            // NumberStyles.None accepts digits only, so a sign or a value too large for int fails
            // here and falls through.
            if (int.TryParse(field, NumberStyles.None, CultureInfo.InvariantCulture, out int value))
                return value;
            // A single letter counts from 10 in either case: 'a' and 'A' give 10, 'F' gives 15;
            // '_' is no letter and throws.
            if (field.Length == 1 && char.IsLetter(field[0]))
                return 10 + char.ToUpperInvariant(field[0]) - 'A';
            throw new FormatException(string.Format("Invalid version field '{0}'.", field));
        }

        public bool IsGreaterOrEqual(int major, int minor, int build, int rc)
        {
            return CompareTo(new Version(IsBootloader, major, minor, build, rc)) >= 0;
        }

        public int CompareTo(Version other)
        {
            // Any version is greater than null.
            if (other is null)
                return 1;
            int c = Major.CompareTo(other.Major);
            if (c == 0) c = Minor.CompareTo(other.Minor);
            if (c == 0) c = Build.CompareTo(other.Build);
            if (c == 0) c = Rc.CompareTo(other.Rc);
            return c;
        }

        /// <summary>
        /// The operators call CompareTo on the left operand, so a null left side throws
        /// NullReferenceException while a null right side counts as smaller.
        /// </summary>
        public static bool operator >(Version a, Version b) => a.CompareTo(b) > 0;
        public static bool operator <(Version a, Version b) => a.CompareTo(b) < 0;
        public static bool operator >=(Version a, Version b) => a.CompareTo(b) >= 0;
        public static bool operator <=(Version a, Version b) => a.CompareTo(b) <= 0;

        public override bool Equals(object obj)
        {
            // IsBootloader takes no part in equality or ordering.
            return obj is Version other && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return ((Major * 256 + Minor) * 65536 + Build) * 256 + Rc;
        }

        public override string ToString()
        {
            // All four fields are always printed, so "2.3" comes out as 2.3.0-rc0, which
            // CreateFromString reads back to the same version.
            return string.Format("{0}.{1}.{2}-rc{3}", Major, Minor, Build, Rc);
        }
    }
}
