/*
 * Turns SCP responses into side effects: successful System open and close replies raise
 * CommunicationOpened and CommunicationClosed, System log replies are decoded to text and raised
 * as DeviceLogReceived, and DataList replies update the attached DataList's version or data. A
 * non-OK response code throws, and a message that is not an ScpMessage only triggers a debug
 * assert.
 */
using Brarolio.Core.DataList;
using System;
using System.Linq;

namespace Brarolio.Core.Communication.Protocol.Scp
{
    /// <summary>
    /// DataList must be assigned before any DataList-group reply arrives, since ResponseReceived
    /// dereferences it without a null test.
    /// </summary>
    public class ResponseReceiver : IDataListResponseHandler
    {

        #region Communication
        /// <summary>
        /// Invoked when device send open event or open command procedure end.
        /// </summary>
        public event EventHandler CommunicationOpened;


        /// <summary>
        /// Invoked when device send close event or close command procedure end.
        /// </summary>
        public event EventHandler CommunicationClosed;
        #endregion
        #region Device log
        /// <summary>
        /// Invoked when device log is received.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> DeviceLogReceived;
        #endregion

        #region IDataListDevice
        /// <summary>
        /// Gets or sets Datalist for device.
        /// </summary>
        public DataList.DataList DataList { get; set; }
        #endregion

        public void ResponseReceived(Message message)
        {
            // The cast gives null for any other message type, which leads to the assert at the end
            // instead of an exception.
            ScpMessage scpMessage = message as ScpMessage;

            if (scpMessage != null)
            {
                // Only OK counts as success; OK_PENDING and every other code go to the throw
                // below.
                if (scpMessage.ResponseCode == ScpMessage.RespCode.OK)
                {
                    //Check what command and group is response to.
                    switch (scpMessage.Header.Group)
                    {
                        // Only group and command are tested, not Type, so responses and events are
                        // handled alike.
                        case Group.System:
                            {
                                switch (scpMessage.Header.Command)
                                {
                                    case Command.System_Open:
                                        {
                                            // The null test skips raising when no handler is
                                            // attached.
                                            if (CommunicationOpened != null)
                                            {
                                                CommunicationOpened(this, EventArgs.Empty);
                                            }
                                        }
                                        break;

                                    case Command.System_Close:
                                        {
                                            if (CommunicationClosed != null)
                                            {
                                                CommunicationClosed(this, EventArgs.Empty);
                                            }
                                        }
                                        break;

                                    case Command.System_Log:
                                        {
                                            // The payload is null for an empty reply; HandleLog
                                            // returns early in that case.
                                            HandleLog(scpMessage.Payload);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                            break;

                        case Group.DataList:
                            {
                                switch (scpMessage.Header.Command)
                                {
                                    // In this group System_Open and System_Close stand for version
                                    // and data, matching the DataList entries in ScpMessage's
                                    // description table.
                                    case Command.System_Open:
                                        {
                                            //Update DataList version from paylaod.
                                            DataList.Ver_SetFromPayload(scpMessage.Payload, 0);
                                        }
                                        break;

                                    case Command.System_Close:
                                        {
                                            //Update DataList data from paylaod.
                                            DataList.Data_SetFromPayload(scpMessage.Payload, 0);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // The caller gets the code's name in the message, for example "Received error
                    // response: BUSY."
                    throw new Exception(string.Format("Received error response: {0}.", scpMessage.ResponseCode));
                }
            }
            else
            {
                Core.Diagnostic.DebugAssert.Assert(false, "Received not ScpMessage in IDataListResponseHandler.");
            }
        }
        private void HandleLog(byte[] data)
        {
            // An empty or missing payload raises no event.
            if (data == null || data.Length == 0)
                return;

            // Decoding is skipped when nobody listens.
            if (DeviceLogReceived != null)
            {
                //Convert payload to string and remove trailing NULLs
                string log = "";
                for (int x = 0; x < data.Length; x++)
                {
                    // Stops at the first zero byte, dropping any padding after the text; each byte
                    // before it becomes the char with the same code.
                    if (data[x] == 0x00)
                        break;
                    log += ((char)data[x]).ToString();
                }
                // An empty char array trims trailing whitespace: bytes 0x41 0x42 0x20 0x00 0x43
                // give "AB " and then "AB".
                log = log.TrimEnd(Array.Empty<char>());
                DeviceLogReceived(this, new DeviceLogEventArgs(log));
            }
        }
    }
}
