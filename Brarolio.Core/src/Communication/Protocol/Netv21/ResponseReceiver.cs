/*
 * Interprets decoded Netv21 responses: OK replies in the System group raise open or close events
 * or turn a log payload into text, OK replies in the DataList group load their payload into the
 * attached DataList, and any non-OK reply throws.
 */
using System;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Communication.Protocol.Netv21;
using Brarolio.Core.DataList;
using Brarolio.Core.Diagnostic;

namespace Brarolio.Core.Communication.Protocol.Netv21
{
    public class ResponseReceiver : IDataListResponseHandler
    {
        public event EventHandler CommunicationOpened;
        public event EventHandler CommunicationClosed;

        public event EventHandler<DeviceLogEventArgs> DeviceLogReceived;

        /// <summary>
        /// Must be set before a DataList-group response arrives; it receives those payloads
        /// starting at offset 0.
        /// </summary>
        public DataList.DataList DataList { set; get; }

        public ResponseReceiver()
        {
        }

        public void ResponseReceived(Message message)
        {
            Netv21Message msg = message as Netv21Message;
            // Anything that is not a Netv21Message is ignored apart from a debug assertion.
            if (msg != null)
            {
                if (msg.ResponseCode == Netv21Message.RespCode.OK)
                {
                    switch (msg.Header.Group)
                    {
                        case Group.System:
                            switch (msg.Header.Command)
                            {
                                case Command.System_Open:
                                    CommunicationOpened?.Invoke(this, EventArgs.Empty);
                                    break;

                                case Command.System_Close:
                                    CommunicationClosed?.Invoke(this, EventArgs.Empty);
                                    break;

                                case Command.System_Log:
                                    HandleLog(msg.Payload);
                                    break;

                                default:
                                    break;
                            }
                            break;
                        case Group.DataList:
                            switch (msg.Header.Command)
                            {
                                // Within the DataList group, the System_Open and System_Close
                                // command values select the Ver_SetFromPayload and
                                // Data_SetFromPayload loaders.
                                case Command.System_Open:
                                    DataList.Ver_SetFromPayload(msg.Payload, 0);
                                    break;

                                case Command.System_Close:
                                    DataList.Data_SetFromPayload(msg.Payload, 0);
                                    break;

                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A non-OK response reaches the caller as an exception carrying the response
                    // code, and nothing is dispatched for it.
                    throw new Exception(string.Format("Received error response: {0}.", msg.ResponseCode));
                }
            }
            else
            {
                DebugAssert.Assert(false, "Received not Netv21Message in Netv21ResponseHandler.");
            }
        }

        /// <summary>
        /// Builds text from one character per byte, taking each byte as a code point from 0 to 255
        /// and stopping at the first zero byte. The work is skipped when there are no subscribers
        /// or the payload is null or empty.
        /// </summary>
        private void HandleLog(byte[] data)
        {
            if (data == null || data.Length == 0)
                return;

            if (DeviceLogReceived != null)
            {
                string s = "";
                for (int i = 0; i < data.Length; i++)
                {
                    char c = (char)data[i];
                    if (c == '\0')
                    {
                        break;
                    }
                    s += c;
                }

                DeviceLogReceived?.Invoke(this, new DeviceLogEventArgs(s));
            }
        }
    }
}
