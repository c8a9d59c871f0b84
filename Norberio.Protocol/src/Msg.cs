using System;
using System.Diagnostics;

namespace Norberio.Protocol
{
    /// <summary>
    /// Each specific protocol implements a Msg that extends this base class.
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public abstract class Msg
    {

        /// <summary>
        /// Data containing the telegram information.
        /// </summary>
        public byte[] Data { get; protected set; }

        /// <summary>
        /// Indicates whether a response is required when the command is successfully sent
        /// This is useful for commands with no response. The way to detect that these commands
        /// have been sucessfully written, because no response is required 
        /// </summary>
        public bool ResponseRequired { get; set; }

        /// <summary>
        /// Constructor to be used by derived types only.
        /// </summary>
        protected Msg() {
            // Both constructors set this to true, so every message expects a response unless a
            // caller clears it.
            ResponseRequired = true;
        }

        /// <summary>
        /// Constructor with all the params that should be filled.
        /// </summary>
        /// <param name="data">Array of bytes containing all data.</param>
        /// <param name="size">Size in bytes of the array to be copied.</param>
        public Msg(byte[] data, Int32 size)
        {
            // Copies the first size bytes into a new array, so later changes to the caller's
            // buffer do not reach Data. A size larger than data.Length throws
            // IndexOutOfRangeException, and a size of 0 gives an empty array.
            Data = new byte[size];

            for (Int32 i = 0; i < size; i++)
            {
                Data[i] = data[i];
            }
            ResponseRequired = true;
        }

        /// <summary>
        /// Overrides ToString() in order to show the contents of field Data.
        /// </summary>
        override public String ToString()
        {
            String strAux = "";

            // Any exception, such as one from an overridden Size getter, is swallowed and the text
            // built so far is returned. DebuggerDisplay relies on this method.
            try
            {
                if (Data != null)
                {
                    // Size is virtual and may differ from Data.Length, so the smaller of the two
                    // bounds the loop. For example, 12 data bytes with a Size of 10 print ten "XX
                    // " pairs, each followed by a space.
                    for (Int32 i = 0, size = Math.Min(Data.Length, Size); i < size; i++)
                    {
                        strAux += String.Format("{0:X2} ", Data[i]);
                    }
                }
            }
            catch (Exception)
            {
                //We do not want any of these exception to break anything.
            }

            return strAux;
        }

        /// <summary>
        /// Retrieves the description of a command response.
        /// </summary>
        /// <param name="code">Response/Status code</param>
        public static String GetResponseDescr(Byte code)
        {
            // Static members cannot be overridden. Derived classes hide this with their own static
            // method, and a call made through Msg always throws.
            throw new Exception("Must be implemented in derived class.");
        }

        /// <summary>
        /// Determine if a given telegram is a possible response to another.
        /// </summary>
        /// <param name="msg">Reference to check with.</param>
        /// <returns>True if it is a possible response of the reference.</returns>
        virtual public bool IsRelatedTo(Msg msg)
        {
            // The base class treats any message as a possible response.
            return true;
        }

        /// <summary>
        /// Size in bytes of packet.
        /// </summary>
        virtual public Int32 Size
        {
            get
            {
                if (Data != null)
                {
                    return Data.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// NONE and undefined values fall to the default text.
        /// </summary>
        public static String GetParseErrorDescr(ParseError code)
        {
            String description;
            switch (code)
            {
                case ParseError.ERROR_IDENTIFY:
                    description = "Error in device identify operations.";
                    break;

                case ParseError.RAISED_EX:
                    description = "Raised exception during response parsing.";
                    break;

                case ParseError.UNHANDLED_CMD:
                    description = "Unhandled response.";
                    break;

                case ParseError.WRONG_PAYLOAD_SIZE:
                    description = "Invalid payload response size.";
                    break;

                default:
                    description = "Unknown code.";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Generic MsgEventArgs with a Message.
        /// </summary>
        public class MsgEventArgs : EventArgs
        {
            /// <summary>
            /// Telegram which triggered the event.
            /// </summary>
            public Msg Message { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="msg">Message information.</param>
            public MsgEventArgs(Msg msg)
            {
                Message = msg;
            }
        }

        /// <summary>
        /// When home data element changes and must update UI
        /// </summary>
        public class DataChangedEventArgs : EventArgs
        {
            public Byte Command { get; private set; }

            public Byte SubCommand { get; private set; }

            /// <summary>
            /// Neither constructor sets this field, so it stays 0xFF unless a caller assigns it.
            /// </summary>
            public Byte Group = 0xFF;

            public DataChangedEventArgs(Byte cmd, Byte subCmd)
            {
                Command = cmd;
                SubCommand = subCmd;
            }

            public DataChangedEventArgs()
            {

            }

        }

        /// <summary>
        /// Represents the SLHd's telegram and the remote's response.
        /// It represents a telegram with error.
        /// </summary>
        public class ErrorMsgEventArgs : MsgEventArgs
        {
            /// <summary>
            /// Represents the type of error.
            /// </summary>
            public ParseError ParseError { get; private set; }

            /// <summary>
            /// Exception thrown by parsing.
            /// </summary>
            public Exception Exception { get; private set; }

            /// <summary>
            /// Returns the answer code.
            /// </summary>
            public Byte Code { get; private set; }

            /// <summary>
            /// Construtor.
            /// Parse all messages to have exact error status.
            /// </summary>
            /// <param name="msg">Received telegram.</param>
            /// <param name="parseError">Error code</param>
            /// <param name="ex">Derived exception object.</param>
            public ErrorMsgEventArgs(Msg msg, ParseError parseError, Exception ex) :
                base(msg)
            {
                ParseError = parseError;

                // The type tests run in order and the first match wins. Each result is cast to a
                // byte.
                if (msg is NETv2Msg)
                    Code = (Byte)((NETv2Msg)msg).ResponseCode;
                else if (msg is NETv21Msg)
                    Code = (Byte)((NETv21Msg)msg).ResponseCode;
                else if (msg is NETv1Msg)
                    Code = (Byte)((NETv1Msg)msg).Status;
                else if (msg is MRKOldMsg)
                    Code = (Byte)((MRKOldMsg)msg).Status;
                else if (msg is PLMsg)
                    Code = ((PLMsg)msg).Header.Status;
                else
                    Code = 0;

                Exception = ex;
            }

        }

        public delegate void DataChangedEventHandler(Object sender, DataChangedEventArgs e);

        public delegate void ErrorEventHandler(Object sender, ErrorMsgEventArgs e);

        public delegate void EventHandler(Object sender, MsgEventArgs e);

        /// <summary>
        /// Only NONE is fixed at 0. The others take 1 to 4 in declared order, so reordering them
        /// changes their numeric values.
        /// </summary>
        public enum ParseError
        {
            NONE = 0,
            WRONG_PAYLOAD_SIZE,
            RAISED_EX,
            ERROR_IDENTIFY,
            UNHANDLED_CMD,
            /// <summary>
            /// No reply came in time; the screens show no box for it. Nothing in this version
            /// reports it yet (a reply timeout is the connection's Timeout event).
            /// </summary>
            Timeout,
            DeviceReplyTimeout = Timeout
        }
    }
}
