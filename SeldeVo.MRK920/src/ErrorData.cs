/*
 * Decodes a two-character decimal error code from a message payload and maps it to a fixed English
 * description. SetFromPayload checks that two bytes remain after the offset, reads them as text,
 * converts that text to an integer for Code, and then fills ErrorMessage through the private
 * lookup. Both properties are set on each successful call.
 */
using System;
using System.Text;
using Common = Norberio.Common;

namespace SeldeVo.MRK920
{
    public class ErrorData : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public int Code { get; private set; }
        public string ErrorMessage { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("ErrorData: null payload data.");
            }
            else if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("ErrorData: invalid payload data length.");
            }

            // Exactly two bytes are read starting at index, so the bytes '6','3' give the string
            // "63" even if more payload follows.
            string strCode = Encoding.Default.GetString(data, index, 2);
            // Convert.ToInt32 throws FormatException when the two characters are not a parseable
            // integer, and Code and ErrorMessage then keep their earlier values; a leading zero is
            // accepted, so "05" gives 5.
            Code = Convert.ToInt32(strCode);
            // The lookup runs on the freshly parsed value, so "63" leaves Code at 63 and
            // ErrorMessage at "Rx 3 doesn't respond".
            ErrorMessage = GetErrorDescr(Code);
        }

        /// <summary>
        /// Maps a code to its text with no side effects; the parameter shadows the Code property,
        /// so the switch tests the argument that was passed in.
        /// </summary>
        private string GetErrorDescr(int Code)
        {
            // This text is returned for any code without a case, for example 2, 60 or 96.
            string str = "Unknown";
            switch (Code)
            {
                case 0:
                    str = "Error not coded";
                    break;
                case 1:
                    str = "Error in E2PROM";
                    break;
                case 5:
                    str = "Invalid command or data";
                    break;
                case 6:
                    str = "Uncomplete command";
                    break;
                case 8:
                    str = "Rf internal and remote band not equal";
                    break;
                case 10:
                    str = "Generic error on bus";
                    break;
                case 11:
                    str = "More than 4 receiver in the internal bus";
                    break;
                case 12:
                    str = "More than 4 optional in the internal bus";
                    break;
                // Codes 61 to 68 name receivers 1 to 8, with receiver number equal to code minus
                // 60.
                case 61:
                    str = "Rx 1 doesn't respond";
                    break;
                case 62:
                    str = "Rx 2 doesn't respond";
                    break;
                case 63:
                    str = "Rx 3 doesn't respond";
                    break;
                case 64:
                    str = "Rx 4 doesn't respond";
                    break;
                case 65:
                    str = "Rx 5 doesn't respond";
                    break;
                case 66:
                    str = "Rx 6 doesn't respond";
                    break;
                case 67:
                    str = "Rx 7 doesn't respond";
                    break;
                case 68:
                    str = "Rx 8 doesn't respond";
                    break;
                // Codes 70 to 72 cover three supply rails of PS1, and 75 to 77 cover the same
                // rails on PS2.
                case 70:
                    str = "PS1: supply 5,12 Vcc not correct (over ± 10%)";
                    break;
                case 71:
                    str = "PS1: supply 13 Vcc not correct (over ± 10%)";
                    break;
                case 72:
                    str = "PS1: supply -13 Vcc not correct (over ± 10%)";
                    break;
                case 75:
                    str = "PS2: supply 5,12 Vcc not correct (over ± 10%)";
                    break;
                case 76:
                    str = "PS2: supply 13 Vcc not correct (over ± 10%)";
                    break;
                case 77:
                    str = "PS2: supply -13 Vcc not correct (over ± 10%)";
                    break;
                // Codes 80 to 95 form one group of four per antenna pair, in the order over A,
                // over B, low A, low B; the pair is (code − 80) / 4 + 1, so 90 gives pair 3, third
                // in its group, low current on A3.
                case 80:
                    str = "Overcurrent on booster: antenna A1";
                    break;
                case 81:
                    str = "Overcurrent on booster: antenna B1";
                    break;
                case 82:
                    str = "Low current on booster: antenna A1";
                    break;
                case 83:
                    str = "Low current on booster: antenna B1";
                    break;
                case 84:
                    str = "Overcurrent on booster: antenna A2";
                    break;
                case 85:
                    str = "Overcurrent on booster: antenna B2";
                    break;
                case 86:
                    str = "Low current on booster: antenna A2";
                    break;
                case 87:
                    str = "Low current on booster: antenna B2";
                    break;
                case 88:
                    str = "Overcurrent on booster: antenna A3";
                    break;
                case 89:
                    str = "Overcurrent on booster: antenna B3";
                    break;
                case 90:
                    str = "Low current on booster: antenna A3";
                    break;
                case 91:
                    str = "Low current on booster: antenna B3";
                    break;
                case 92:
                    str = "Overcurrent on booster: antenna A4";
                    break;
                case 93:
                    str = "Overcurrent on booster: antenna B4";
                    break;
                case 94:
                    str = "Low current on booster: antenna A4";
                    break;
                case 95:
                    str = "Low current on booster: antenna B4";
                    break;
                default:
                    break;
            }
            return str;
        }
    }
}
