/*
 * Device ties a loaded DataList to a ConnectionManager and a command sender and response handler
 * pair, and runs the connection life cycle as a state machine held in ConnectionStatus.
 * ConnectSerial wires the sender and receiver to the loaded list and opens the serial channel. A
 * background loop started by the constructor then drives the handshake, notify setup, optional
 * full read and keep-alive pings. Events from the connection manager and the receiver move the
 * status and are re-raised to subscribers. Disconnect pushes the status toward closing and polls
 * until the close event reaches Disconnected. Every command goes to the sender only while a sender
 * exists and the channel is open.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using Brarolio.Core.Log;
using System;
using System.Threading;
using System.Globalization;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Communication.Framing;
using Brarolio.Core.Communication.Physical;
using Brarolio.Core.Communication.Protocol.Netv21;
using Brarolio.Core.DataList.Configuration;
using System.Threading.Tasks;
using System.Linq;

namespace Brarolio.Core.DataList
{
    /// <summary>
    /// ConnectionStatus is written by the checker loop thread, by connection manager and receiver
    /// event handlers, and by callers of Disconnect and Reconnect, with no locking in this class.
    /// </summary>
    public class Device : ModelBase, IDataListDevice
    {
        private ILogger _logger;
        private bool _isConnectionOpened;
        /// <summary>
        /// Kept here so ConnectSerial can apply it to a sender that is assigned after the value was
        /// set.
        /// </summary>
        private int _timeout;
        /// <summary>
        /// Milliseconds the checker loop sleeps between keep-alive pings while Connected; zero or
        /// less disables pings.
        /// </summary>
        private int _keepAliveTimeout;
        private ConnectionManager _connectionManager;
        /// <summary>
        /// Null until ConnectSerial, so every member that uses it checks for null first.
        /// </summary>
        private IDataListCommandSender _sender;
        private IDataListResponseHandler _receiver;
        /// <summary>
        /// Read by the checker loop each time the status reaches CommunicationOpened.
        /// </summary>
        private bool _readllOnConnection;
        private ConnectionStatus _connectionStatus;

        /// <summary>
        /// Re-raised from the connection manager events of the same name.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> CommnicationTimeout;
        public event EventHandler<TimeStampMessageEventArgs> MessageReceived;
        public event EventHandler<TimeStampMessageEventArgs> MessageSent;
        public event EventHandler<ExceptionEventArgs> TransmitError;
        public event EventHandler<ExceptionEventArgs> CommunicationError;
        /// <summary>
        /// Re-raised from the response handler; only raised while the receiver events are attached.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> DeviceLogReceived;

        public DataList DataList { get; private set; }
        public bool IsConnectionOpened
        {
            get => _isConnectionOpened;
            set => Set(ref _isConnectionOpened, value);
        }
        /// <summary>
        /// Null-conditional access, so this is null if there is no connection manager.
        /// </summary>
        public string ConnectionName => _connectionManager?.Name;
        /// <summary>
        /// Writes the field directly rather than through Set, and also pushes the value to the
        /// current sender if one exists.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_sender != null) _sender.CommunicationTimeout = value; // Apply the timeout value to the DataList.CommandSender
            }
        }
        public int KeepAliveTimeout
        {
            get => _keepAliveTimeout;
            set => Set(ref _keepAliveTimeout, value);
        }
        /// <summary>
        /// The checker loop reads this value on every pass to decide what to send next.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set => Set(ref _connectionStatus, value);
        }

        /// <summary>
        /// The connection manager events are attached before the loop starts, so the loop never
        /// runs against an unwired manager. Task.Run puts ConnectionCheck on a thread-pool thread,
        /// and that loop has no exit condition.
        /// </summary>
        public Device(ILogger logger)
        {
            DataList = new DataList(logger);

            _connectionManager = new ConnectionManager(logger);
            AttachEvents();

            Task.Run(ConnectionCheck);      // Launch the connection checker thread
        }

        /// <summary>
        /// LoadDataList must succeed first, or this throws. The sender and receiver are configured
        /// before the channel opens, so the first open event already finds them ready.
        /// </summary>
        public void ConnectSerial(string port, IDataListCommandSender sender, IFramer framer, IDataListResponseHandler receiver, bool readllOnConnection = false)
        {
            if (!DataList.IsLoaded) throw new Exception("Datalist not loaded.");

            DebugAssert.Assert(sender != null, "");
            _sender = sender;
            // The connection manager is the transport the sender writes its messages through.
            _sender.MessageSender = _connectionManager;
            _sender.CommunicationTimeout = _timeout;

            // Set device address
            if (DataList.Configuration.Target.Protocol.Type == SupportedProtocol.Netv21)
            {
                // PC_AD is assigned through the type name, so it is static and applies to every
                // Netv21Message, not only to this device.
                _sender.Address = (byte)DataList.Configuration.Target.Protocol.Netv21Procol.Address;
                Netv21Message.PC_AD = (byte)DataList.Configuration.Target.Protocol.Netv21Procol.SourceAddress;
            }
            else _sender.Address = 0;

            DebugAssert.Assert(receiver != null, "");
            _receiver = receiver;
            // Incoming responses update this device's DataList.
            _receiver.DataList = DataList;

            // The attach call detaches first, so calling ConnectSerial again does not register the
            // handlers twice.
            AttachToReceiverEvents();

            _readllOnConnection = readllOnConnection;
            try
            {
                // Set before opening because ConnectionManager_CommunicationOpened only advances
                // to ConnectingToTarget from this state.
                ConnectionStatus = ConnectionStatus.OpeningCommunicationChannel;
                _connectionManager.ConnectSerial(framer, port, DataList.Configuration.Target.Communication.SerialCommunication.Baudrate);
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Removing a handler that was never added does nothing in C#, so detaching first makes
        /// repeated calls register each handler once.
        /// </summary>
        private void AttachEvents()
        {
            DetachEvents();
            _connectionManager.CommunicationOpened += ConnectionManager_CommunicationOpened;
            _connectionManager.CommunicationClosed += ConnectionManager_CommunicationClosed;
            _connectionManager.CommnicationTimeout += ConnectionManager_CommnicationTimeout;
            _connectionManager.MessageSent += ConnectionManager_MessageSent;
            _connectionManager.TransmitError += ConnectionManager_TransmitError;
            _connectionManager.MessageReceived += ConnectionManager_MessageReceived;
        }
        private void DetachEvents()
        {
            if (_connectionManager != null)
            {
                _connectionManager.CommunicationOpened -= ConnectionManager_CommunicationOpened;
                _connectionManager.CommunicationClosed -= ConnectionManager_CommunicationClosed;
                _connectionManager.CommnicationTimeout -= ConnectionManager_CommnicationTimeout;
                _connectionManager.MessageSent -= ConnectionManager_MessageSent;
                _connectionManager.TransmitError -= ConnectionManager_TransmitError;
                _connectionManager.MessageReceived -= ConnectionManager_MessageReceived;
            }
        }

        /// <summary>
        /// Receiver events are reattached because the close handler detached them. The status is
        /// reset only when the channel is closed; an already open channel keeps its current status.
        /// </summary>
        public void Reconnect()
        {
            AttachToReceiverEvents();
            if (_connectionManager != null && !_connectionManager.IsOpened) ConnectionStatus = ConnectionStatus.OpeningCommunicationChannel;
            _connectionManager?.Open();
        }

        /// <summary>
        /// Blocks the caller until the checker loop and the connection manager drive the status to
        /// Disconnected. With an open handshake, it waits for the target's close reply, a
        /// communication timeout, or for the channel to close.
        /// </summary>
        public void Disconnect()
        {
            switch (ConnectionStatus)
            {
                // Already down, so the wait loop below exits at once.
                case ConnectionStatus.Disconnected:
                    break;
                case ConnectionStatus.Connected:
                    // With a handshake, the close reply or a timeout moves ClosingCommunication on
                    // to CommunicationClosed.
                    if (IsOpenRequired)
                    {
                        SendCmd_Close();
                        ConnectionStatus = ConnectionStatus.ClosingCommunication;
                    }
                    else ConnectionStatus = ConnectionStatus.CommunicationClosed;
                    break;
                // Any other state, for example ConnectingToTarget or ConnectionLost, skips the
                // close command and goes straight to closing the channel.
                default:
                    ConnectionStatus = ConnectionStatus.CommunicationClosed;
                    break;
            }

            // Polls every 50 ms and returns only after ConnectionManager_CommunicationClosed has
            // set Disconnected.
            while (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                Thread.Sleep(50);
            }

            IsConnectionOpened = false;
        }

        /// <summary>
        /// Every command method except SendCmd_Open gates on this; SendCmd_Open repeats the same
        /// test inline.
        /// </summary>
        private bool CanSendMessages => _sender != null && _connectionManager != null && _connectionManager.IsOpened;

        /// <summary>
        /// Advances only from OpeningCommunicationChannel, so an open event in any other state
        /// leaves the status as it is.
        /// </summary>
        private void ConnectionManager_CommunicationOpened(object sender, EventArgs e)
        {
            IsConnectionOpened = true;
            if (ConnectionStatus == ConnectionStatus.OpeningCommunicationChannel) ConnectionStatus = ConnectionStatus.ConnectingToTarget;
        }
        /// <summary>
        /// Detaching here stops late receiver events from moving the status after close; Reconnect
        /// attaches them again.
        /// </summary>
        private void ConnectionManager_CommunicationClosed(object sender, EventArgs e)
        {
            DetachFromReceviverEvents();
            ConnectionStatus = ConnectionStatus.Disconnected;
        }
        /// <summary>
        /// The receiver parses the message first. A parse exception is turned into a
        /// CommunicationError event, so MessageReceived is still raised and the exception does not
        /// reach the connection manager.
        /// </summary>
        private void ConnectionManager_MessageReceived(object sender, TimeStampMessageEventArgs e)
        {
            try { _receiver.ResponseReceived(e.Message); }
            catch (Exception x) { FireCommunicationErrorEvent(x); }

            FireMessageReceivedEvent(e);
        }
        private void ConnectionManager_MessageSent(object sender, TimeStampMessageEventArgs e)
        {
            FireMessageSentEvent(e);
        }
        /// <summary>
        /// Connected becomes ConnectionLost, and the loop then retries the handshake.
        /// ClosingCommunication becomes CommunicationClosed, so Disconnect finishes even when the
        /// target never answers the close. Other states are left as they are.
        /// </summary>
        private void ConnectionManager_CommnicationTimeout(object sender, TimeStampMessageEventArgs e)
        {
            if (ConnectionStatus == ConnectionStatus.Connected) ConnectionStatus = ConnectionStatus.ConnectionLost;     // E' stata persa la connessione con il DataList
            else if (ConnectionStatus == ConnectionStatus.ClosingCommunication) ConnectionStatus = ConnectionStatus.CommunicationClosed;
            FireCommnicationTimeoutEvent(e);
        }
        private void ConnectionManager_TransmitError(object sender, ExceptionEventArgs e)
        {
            FireTransmitErrordEvent(e);
        }

        /// <summary>
        /// Each pass acts on the current status and then sleeps, 100 ms by default. The states
        /// OpeningCommunicationChannel, ClosingCommunication and Disconnected only sleep, and wait
        /// for an event to move them on.
        /// </summary>
        private void ConnectionCheck()
        {
            while (true)
            {
                int wait = 100;
                switch (ConnectionStatus)
                {
                    case ConnectionStatus.ConnectingToTarget:
                        // While the list is not loaded the status stays ConnectingToTarget and the
                        // check repeats every 100 ms.
                        if (DataList.IsLoaded)
                        {
                            // The open command is resent on every pass until the receiver reports
                            // CommunicationOpened.
                            if (IsOpenRequired)
                            {
                                // The configured password is sent if at least one domain requires
                                // one; otherwise an empty string is sent.
                                SendCmd_Open(DataList.Domains
                                                    .Count(x => x.Value.IsPassworddRequired) > 0 ? DataList.Configuration.Target.Protocol.Password : "");
                                wait = 1000;     // Aspetta la risposta per la procedura di open
                            }
                            else ConnectionStatus = ConnectionStatus.CommunicationOpened;
                        }
                        break;
                    case ConnectionStatus.CommunicationOpened:
                        // Runs on each entry into CommunicationOpened, so notify is re-enabled
                        // after every successful handshake.
                        SendCmd_DataListWriteNotify(true);      // La notifica si invia nuovamante solo dopo la reconnessione e non dopo il keep alive timeout
                        // Only queues a read request for each readable parameter; it does not wait
                        // for the replies before the status moves to Connected.
                        if (_readllOnConnection) ReadAllParamters();
                        ConnectionStatus = ConnectionStatus.Connected;
                        break;
                    case ConnectionStatus.Connected:
                        // Qui gestisce la keep Alive
                        if (KeepAliveTimeout > 0)
                        {
                            // For example, with KeepAliveTimeout 2000 the loop sends one ping and
                            // then sleeps 2000 ms, so a ping goes out about every 2 s.
                            SendCmd_Ping(KeepAliveTimeout, 1);
                            wait = KeepAliveTimeout;
                        }
                        break;

                    case ConnectionStatus.CommunicationClosed:
                        // Repeated every 100 ms until the manager's close event sets Disconnected.
                        _connectionManager?.Close();
                        break;

                    case ConnectionStatus.ConnectionLost:
                        // Waits until the channel is open again, then restarts the handshake from
                        // ConnectingToTarget.
                        if (_connectionManager.IsOpened) ConnectionStatus = ConnectionStatus.ConnectingToTarget;
                        break;
                }
                Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// Must be called before ConnectSerial, which rejects a list that is not loaded.
        /// </summary>
        public void LoadDataList(string fname)
        {
            try
            {
                DataList.LoadFromXml(fname);
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Walks every domain and every parameter in it. Each read goes through
        /// SendCmd_DataListReadData, so nothing is sent while the channel is closed.
        /// </summary>
        private void ReadAllParamters()
        {
            if (DataList != null && DataList.IsLoaded)
            {
                foreach (var domain in DataList.Domains.Values)
                {
                    foreach (var parameter in domain.Parameters.Values)
                    {
                        if (parameter.IsReadable) SendCmd_DataListReadData(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// False until ConnectSerial assigns a sender, so a Disconnect before that skips the close
        /// command.
        /// </summary>
        public bool IsOpenRequired => _sender == null ? false : _sender.IsOpenRequired;
        /// <summary>
        /// Reads 0 while there is no sender, and a value written before ConnectSerial is dropped.
        /// </summary>
        public byte Address
        {
            get => _sender == null ? (byte)0 : _sender.Address;
            set
            {
                if (_sender != null) _sender.Address = value;
            }
        }

        /// <summary>
        /// Only acts once a receiver exists, and detaches first so each handler is registered once.
        /// </summary>
        private void AttachToReceiverEvents()
        {
            if (_receiver != null)
            {
                DetachFromReceviverEvents();
                _receiver.CommunicationOpened += Receiver_CommunicationOpened;
                _receiver.CommunicationClosed += Receiver_CommunicationClosed;
                _receiver.DeviceLogReceived += Receiver_DeviceLogReceived;
            }
        }
        private void DetachFromReceviverEvents()
        {
            if (_receiver != null)
            {
                _receiver.CommunicationOpened -= Receiver_CommunicationOpened;
                _receiver.CommunicationClosed -= Receiver_CommunicationClosed;
                _receiver.DeviceLogReceived -= Receiver_DeviceLogReceived;
            }
        }

        /// <summary>
        /// The target has closed the session, so the checker loop closes the channel on its next
        /// pass.
        /// </summary>
        private void Receiver_CommunicationClosed(object sender, EventArgs e)
        {
            ConnectionStatus = ConnectionStatus.CommunicationClosed;
        }
        /// <summary>
        /// The handshake succeeded; the checker loop then enables notify and moves to Connected.
        /// </summary>
        private void Receiver_CommunicationOpened(object sender, EventArgs e)
        {
            ConnectionStatus = ConnectionStatus.CommunicationOpened;
        }
        private void Receiver_DeviceLogReceived(object sender, DeviceLogEventArgs e)
        {
            DeviceLogReceived?.Invoke(this, e);
        }

        /// <summary>
        /// The cast requires the sender to also implement IDataListDevice; the same holds for the
        /// other casting overloads below.
        /// </summary>
        public void SendCmd_Open(string password = "")
        {
            if (_sender != null && _connectionManager != null && _connectionManager.IsOpened) ((IDataListDevice)_sender).SendCmd_Open(password);
        }
        /// <summary>
        /// Notify is disabled before the close command, so the target stops pushing writes first.
        /// </summary>
        public void SendCmd_Close()
        {
            if (CanSendMessages)
            {
                SendCmd_DataListWriteNotify(false);
                _sender.SendCmd_Close();
            }
        }
        /// <summary>
        /// The keep-alive loop calls this with a single attempt.
        /// </summary>
        public void SendCmd_Ping(int timeout = 500, int attempts = 3)
        {
            if (CanSendMessages) ((IDataListDevice)_sender).SendCmd_Ping(500, attempts);
        }
        public void SendCmd_DataListReadVer()
        {
            if (CanSendMessages) _sender.SendCmd_DataListReadVer();
        }
        public void SendCmd_DataListReadData(Parameter parameter)
        {
            if (CanSendMessages) _sender.SendCmd_DataListReadData(parameter);
        }
        /// <summary>
        /// The string, double and byte array overloads all forward to the sender under the same
        /// gate.
        /// </summary>
        public void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            if (CanSendMessages) ((IDataListDevice)_sender).SendCmd_DataListWriteData(parameter, value);
        }
        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            if (CanSendMessages) ((IDataListDevice)_sender).SendCmd_DataListWriteData(parameter, value);
        }
        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            if (CanSendMessages) ((IDataListDevice)_sender).SendCmd_DataListWriteData(parameter, data);
        }
        /// <summary>
        /// Skipped while the channel is closed or the parameter is not writable. A numeric, enum or
        /// bit mask default is parsed as a double with the invariant culture: "1.5" gives 1.5 on
        /// any locale, and a UInt16 default "300" is sent as 300.0 through the double overload. A
        /// data type or size not listed sends nothing.
        /// </summary>
        public void SendCmd_DataListSetDefault(Parameter parameter)
        {
            if (CanSendMessages && parameter.IsWritable)
            {
                try
                {
                    switch (parameter.DataType)
                    {
                        // A string default is sent unchanged.
                        case DataType.String:
                            SendCmd_DataListWriteData(parameter, (string)parameter.DefaultValue);
                            break;
                        case DataType.UInt8:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Int8:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.UInt16:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Int16:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.UInt32:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Int32:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.UInt64:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Int64:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Float32:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Float64:
                            SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                            break;
                        case DataType.Enum:
                            // The enum's data size was checked at load to be between UInt8 and
                            // Int64.
                            switch (((EnumParameter)parameter).Enum.DataSize)
                            {
                                case DataType.UInt8:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int8:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt16:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int16:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt32:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int32:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt64:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int64:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                            }
                            break;
                        case DataType.BitMask:
                            switch (((BitMaskParameter)parameter).BitMask.DataSize)
                            {
                                case DataType.UInt8:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int8:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt16:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int16:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt32:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int32:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.UInt64:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                                case DataType.Int64:
                                    SendCmd_DataListWriteData(parameter, double.Parse((string)parameter.DefaultValue, CultureInfo.InvariantCulture));
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception x)
                {
                    // A failed cast or parse is asserted with its message and then rethrown with
                    // its original stack.
                    DebugAssert.Assert(false, x.Message);
                    throw;
                }
            }
        }
        public void SendCmd_DataListReadNotify()
        {
            if (CanSendMessages) _sender.SendCmd_DataListReadNotify();
        }
        /// <summary>
        /// Sends only when the target configuration enables notify; reading the configuration needs
        /// a loaded DataList.
        /// </summary>
        public void SendCmd_DataListWriteNotify(bool enabled)
        {
            if (DataList.Configuration.Target.Protocol.EnableNotify && CanSendMessages) _sender.SendCmd_DataListWriteNotify(enabled);
        }

        /// <summary>
        /// Each helper does nothing when no handler is subscribed.
        /// </summary>
        private void FireCommnicationTimeoutEvent(TimeStampMessageEventArgs e) { CommnicationTimeout?.Invoke(this, e); }
        private void FireMessageSentEvent(TimeStampMessageEventArgs e) { MessageSent?.Invoke(this, e); }
        private void FireTransmitErrordEvent(ExceptionEventArgs e) { TransmitError?.Invoke(this, e); }
        private void FireMessageReceivedEvent(TimeStampMessageEventArgs e) { MessageReceived?.Invoke(this, e); }
        /// <summary>
        /// Wraps the caught exception in the args type the event carries.
        /// </summary>
        private void FireCommunicationErrorEvent(Exception ex) { CommunicationError?.Invoke(this, new ExceptionEventArgs(ex)); }
    }

    /// <summary>
    /// Carries one log text from the receiver; it is set only in the constructor.
    /// </summary>
    public class DeviceLogEventArgs : EventArgs
    {
        public string LogMessage { get; private set; }

        public DeviceLogEventArgs(string message)
        {
            LogMessage = message;
        }
    }
}
