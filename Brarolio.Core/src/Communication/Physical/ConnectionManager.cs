/*
 * Sits between application code and a physical link. Outgoing messages are encoded by an IFramer
 * and handed to the link's priority queues, and incoming raw bytes are decoded back into messages.
 * A decoded response first releases the link's reply wait, and then responses and events are
 * queued separately. A background task hands both to MessageReceived subscribers, favouring events
 * but draining responses after five events in a row. Link events such as opened, closed, timeout,
 * sent and transmit error are re-raised with this object as the sender.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brarolio.Core.Communication.Framing;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using Brarolio.Core.Log;

namespace Brarolio.Core.Communication.Physical
{
    public class ConnectionManager : IMessageSender
    {
        /// <summary>
        /// Allowed consecutive event messages before letting a response message in
        /// </summary>
        private const int MAXIMUM_HANDLED_EVENT = 5;

        /// <summary>
        /// Time between receiver task runs.
        /// </summary>
        protected const int RX_TASK_WAIT_MS = 1;

        protected ILogger _logger;

        /// <summary>
        /// The link this object owns; ConnectSerial replaces and disposes it. It stays null until
        /// the first connect, and until then Open, Close and the send methods do nothing.
        /// </summary>
        private ICommunicationManager _communicationManager;

        /// <summary>
        /// Used both to encode outgoing messages and to decode incoming ones; ConnectSerial sets
        /// it.
        /// </summary>
        private IFramer _framer;

        // queue to keep received messages
        private readonly Dictionary<MessageType, GenericQueue<Message>> _queues;

        // receive messages
        private bool _running = false;
        protected Task _taskReceive;
        private CancellationTokenSource _taskReceiveCancToken = null;

        /// <summary>
        /// Serialises HandleReceivedData, so chunks from concurrent DataReceived callbacks are
        /// decoded one at a time.
        /// </summary>
        private readonly object _lock = new object();

        public string Name
        {
            get
            {
                return _communicationManager?.Name;
            }
        }

        #region Events
        /// <summary>
        /// Event indicates communication opened.
        /// </summary>
        public event EventHandler CommunicationOpened;

        /// <summary>
        /// Event indicates communication closed.
        /// </summary>
        public event EventHandler CommunicationClosed;

        public event EventHandler<TimeStampMessageEventArgs> CommnicationTimeout;

        /// <summary>
        /// Event indicates data is received and successfully parsed into message.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> MessageReceived;

        /// <summary>
        /// Event indicates message is sent.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> MessageSent;

        /// <summary>
        /// Event indicates error occurred when transmitting message.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> TransmitError;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger"></param>
        public ConnectionManager(ILogger logger)
        {
            DebugAssert.Assert(logger != null, "");
            _logger = logger;

            // Only responses and events are kept; decoded messages of any other type are dropped
            // in HandleReceivedData.
            _queues = new Dictionary<MessageType, GenericQueue<Message>>
            {
                { MessageType.Response, new GenericQueue<Message>() },
                { MessageType.Event, new GenericQueue<Message>() }
            };
        }

        #region Initialization
        /// <summary>
        /// Tears down any previous link (close, detach, dispose) before building a new serial one,
        /// then opens it. A constructor failure is rethrown wrapped and leaves
        /// _communicationManager null, though the framer has already been replaced.
        /// </summary>
        public void ConnectSerial(IFramer framer, string port, int baudRate)
        {
            DebugAssert.Assert(framer != null, "");

            _framer = framer;

            if (_communicationManager != null)
            {
                Close();

                if (_communicationManager is IDisposable)
                    (_communicationManager as IDisposable).Dispose();

                _communicationManager = null;
            }

            try
            {
                _communicationManager = new SerialCommunicationManager(_logger, port, baudRate);
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred creating serial communication manager.", ex);
            }

            Open();
        }

        /// <summary>
        /// Handlers are attached before the link opens so its CommunicationOpened event is
        /// forwarded, and the receive task starts afterwards. Any failure is rethrown wrapped in a
        /// plain Exception.
        /// </summary>
        public void Open()
        {
            if (_communicationManager != null)
            {
                try
                {
                    AttachCommunicationEvents();
                    _communicationManager.Open();
                    StartReceiveTask();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred opening serial communication.", ex);
                }
            }
        }

        /// <summary>
        /// Runs Open in reverse. The receive task stops first, and the link closes while handlers
        /// are still attached so CommunicationClosed reaches subscribers. Only then are the
        /// handlers removed.
        /// </summary>
        public void Close()
        {
            if (_communicationManager != null)
            {
                try
                {
                    StopReceiveTask();
                    _communicationManager.Close();
                    DetachCommunicationEvents();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred creating serial communication manager.", ex);
                }
            }
        }

        public bool IsOpened
        {
            get
            {
                return (_communicationManager != null && _communicationManager.IsOpened);
            }
        }
        #endregion

        #region Private events
        private void DetachCommunicationEvents()
        {
            if (_communicationManager != null)
            {
                _communicationManager.CommunicationOpened -= CommunicationManager_CommunicationOpened;
                _communicationManager.CommunicationClosed -= CommunicationManager_CommunicationClosed;
                _communicationManager.CommnicationTimeout -= CommunicationManager_CommnicationTimeout;
                _communicationManager.DataReceived -= CommunicationManager_DataReceived;
                _communicationManager.MessageSent -= CommunicationManager_MessageSent;
                _communicationManager.TransmitError -= CommunicationManager_TransmitError;
            }
        }

        /// <summary>
        /// Detaching first keeps a repeated Open from subscribing each handler twice; removing a
        /// handler that was never added has no effect.
        /// </summary>
        private void AttachCommunicationEvents()
        {
            DetachCommunicationEvents();

            if (_communicationManager != null)
            {
                _communicationManager.CommunicationOpened += CommunicationManager_CommunicationOpened;
                _communicationManager.CommunicationClosed += CommunicationManager_CommunicationClosed;
                _communicationManager.CommnicationTimeout += CommunicationManager_CommnicationTimeout;
                _communicationManager.DataReceived += CommunicationManager_DataReceived;
                _communicationManager.MessageSent += CommunicationManager_MessageSent;
                _communicationManager.TransmitError += CommunicationManager_TransmitError;
            }
        }

        private void CommunicationManager_CommunicationOpened(object sender, EventArgs e)
        {
            FireCommunicationOpenedEvent();
        }

        private void CommunicationManager_CommunicationClosed(object sender, EventArgs e)
        {
            FireCommunicationClosedEvent();
        }

        private void CommunicationManager_CommnicationTimeout(object sender, TimeStampMessageEventArgs e)
        {
            FireCommnicationTimeoutEvent(e);
        }

        /// <summary>
        /// Raw bytes from the link arrive on the link's thread and are decoded synchronously before
        /// this handler returns.
        /// </summary>
        private void CommunicationManager_DataReceived(object sender, TimeStampMessageEventArgs e)
        {
            HandleReceivedData(e.Message);
        }

        private void CommunicationManager_MessageSent(object sender, TimeStampMessageEventArgs e)
        {
            FireMessageSentEvent(e);
        }

        private void CommunicationManager_TransmitError(object sender, ExceptionEventArgs e)
        {
            FireTransmitErrordEvent(e);
        }
        #endregion

        #region Receive task
        private void StartReceiveTask()
        {
            StopReceiveTask();

            _running = true;
            _taskReceiveCancToken = new CancellationTokenSource();
            // Runs ReceivesMessageTaskFunction; stopping relies on _running, because the token
            // only prevents a task that has not started.
            _taskReceive = new Task(ReceivesMessageTaskFunction, _taskReceiveCancToken.Token);
            _taskReceive.Start();
        }

        /// <summary>
        /// Clears _running, cancels, and blocks until the loop exits, which can include one short
        /// pause and any handler still running. Errors are logged, and the task and the token are
        /// always cleared.
        /// </summary>
        protected void StopReceiveTask()
        {
            if (_taskReceive != null)
            {
                try
                {
                    _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, "Start stopping ConnectionManager receive task.");
                    _running = false;
                    _taskReceiveCancToken.Cancel();
                    Task.WaitAll(_taskReceive);
                    _taskReceive.Dispose();
                    _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, "Transmit task stopped.");
                }
                catch(Exception ex)
                {
                    _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Error, ex, "Error occurred stopping ConnectionManager receive task.");
                }
                finally
                {
                    _taskReceive = null;
                    _taskReceiveCancToken.Dispose();
                    _taskReceiveCancToken = null;
                }
            }
        }

        /// <summary>
        /// A single chunk may hold several frames; Decode advances bodyStart by reference and
        /// returns null when it yields no message at that point.
        /// </summary>
        private void HandleReceivedData(Message message)
        {
            lock (_lock)
            {
                int bodyStart = 0;
                Message decoded = null;
                // The loop ends only once Decode has moved bodyStart to message.Size or beyond.
                while (bodyStart < message.Size)
                {

                    decoded = _framer.Decode(message.Data, message.Size, ref bodyStart);

                    if (decoded != null)
                    {
                        switch (decoded.Type)
                        {
                            case MessageType.Response:
                                // The link's reply wait is released as soon as the response is
                                // decoded, before any subscriber has seen it. The next queued
                                // message may therefore be sent while this response still sits in
                                // the queue.
                                _communicationManager.ResponseReceived();
                                _queues[MessageType.Response].Put(decoded);
                                break;
                            case MessageType.Event:
                                _queues[MessageType.Event].Put(decoded);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Message received by _communicationManager are decoded by 
        /// protocol implementation.
        /// Event and response messages are handled separately.
        /// </summary>
        private void ReceivesMessageTaskFunction()
        {
            Message message;
            int numberOfEvent = 0;

            while (_running)
            {
                message = null;
                
                // event has a priority over response (which means a poll request)
                // however response should not be starved by continues event
                // stream
                if (++numberOfEvent <= MAXIMUM_HANDLED_EVENT)
                {
                    message = _queues[MessageType.Event].Get();
                }

                // An empty event queue within the limit also falls through to responses; past the
                // limit, responses keep being taken until one pass finds none.
                if (message == null)
                {
                    message = _queues[MessageType.Response].Get();
                }

                // Subscribers run on this task, so a slow handler delays every later message.
                if (message != null)
                {
                    FireMessageReceivedEvent(message);
                }
                else
                {
                    // The counter only resets on an idle pass, which also sleeps for about
                    // RX_TASK_WAIT_MS.
                    numberOfEvent = 0;
                    Task.Delay(RX_TASK_WAIT_MS).Wait();
                }
            }

            _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, "ConnectionManager: Receiver task exited");
        }
        #endregion

        #region IMessageSender
        /// <summary>
        /// Lets a protocol layer end the link's reply wait directly; a link must already have been
        /// created.
        /// </summary>
        public void ResponseReceived()
        {
            _communicationManager.ResponseReceived();
        }
        #endregion

        #region Event firing methods
        private void FireCommunicationOpenedEvent()
        {
            CommunicationOpened?.Invoke(this, EventArgs.Empty);
        }

        private void FireCommunicationClosedEvent()
        {
            CommunicationClosed?.Invoke(this, EventArgs.Empty);
        }

        private void FireCommnicationTimeoutEvent(TimeStampMessageEventArgs e)
        {
            CommnicationTimeout?.Invoke(this, e);
        }

        /// <summary>
        /// Exceptions from subscribers are caught and logged, so a failing handler does not end the
        /// receive loop.
        /// </summary>
        private void FireMessageReceivedEvent(Message message)
        {
            try
            {
                MessageReceived?.Invoke(this, new TimeStampMessageEventArgs(message));
            }
            catch (Exception ex)
            {
                _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Error, ex, "Error occurred parsing received message.");
            }
        }

        private void FireMessageSentEvent(TimeStampMessageEventArgs e)
        {
            MessageSent?.Invoke(this, e);
        }

        private void FireTransmitErrordEvent(ExceptionEventArgs e)
        {
            TransmitError?.Invoke(this, e);
        }
        #endregion

        #region Transmit methods
        /// <summary>
        /// Encoding happens on the caller's thread, and the framed message then goes to the link's
        /// priority queue. With no link, the message is dropped.
        /// </summary>
        public void SendMessage(Message message, TxPriorityLevel level = TxPriorityLevel.Medium)
        {
            if (_communicationManager != null)
                _communicationManager.SendMessage(_framer.Encode(message), level);
            
        }

        /// <summary>
        /// Encodes and transmits at once on the caller's thread, bypassing the link's queue and its
        /// reply gate.
        /// </summary>
        public void SendMessageNoQueue(Message message)
        {
            if (_communicationManager != null)
                _communicationManager.SendMessageNoQueue(_framer.Encode(message));
        }

        /// <summary>
        /// Requires a link; returns the link's queued count for that priority.
        /// </summary>
        public int GetTxPendingMessages(TxPriorityLevel level)
        {
            return _communicationManager.GetTxPendingMessages(level);
        }
        #endregion
    }
}
