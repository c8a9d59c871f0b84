/*
 * Gives a physical link its shared transmit machinery. Callers queue messages by priority, and a
 * background task sends them one at a time. A gate with at most one permit holds back the next
 * send until the current one is finished: a reply arrives, the timeout and retries run out, a send
 * fails, or the link closes. A System.Timers.Timer drives retries by re-sending _lastSent until
 * its Attempts are used up. Derived classes call OnCommunicationOpened and OnCommunicationClosed
 * around their own port handling. They may also run a receive loop through StartReceiveTask and
 * raise DataReceived with the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using Brarolio.Core.Log;

namespace Brarolio.Core.Communication.Physical
{
    public abstract class CommunicationManager : ICommunicationManager
    {
        /// <summary>
        /// Time between send message checking
        /// </summary>
        private const int TX_TASK_WAIT_MS = 1;

        /// <summary>
        /// Time between receiver task runs.
        /// </summary>
        protected const int RX_TASK_WAIT_MS = 1;

        #region Logs/tags
        /// <summary>
        /// General communication errors
        /// </summary>
        public const String LOG_COMMUNICATION = "Comm";

        /// <summary>
        /// Messages sent
        /// </summary>
        protected const String LOG_DOMAIN_TX = "TX";

        /// <summary>
        /// Messages received
        /// </summary>
        protected const String LOG_DOMAIN_RX = "RX";
        #endregion

        protected ILogger _logger;

        // queue to keep messages to be send
        // The keys represent priority
        private readonly Dictionary<TxPriorityLevel, GenericQueue<Message>> _queues;

        // transmit function will send first message from this queue and wait
        // confirmation if required
        private Task _taskTransmit;
        /// <summary>
        /// Created for each run of the transmit task; its token cancels a task that has not started
        /// yet and also breaks the semaphore wait in TakeSemaphore.
        /// </summary>
        private CancellationTokenSource _taskTransmitCancToken = null;
        protected Task _taskReceive;
        /// <summary>
        /// Cancelling this token only stops a receive task that has not started; a receive function
        /// that is already running ends by seeing _keepRxRunning go false.
        /// </summary>
        private CancellationTokenSource _taskReceiveCancToken = null;

        /// <summary>
        /// Loop flag of TransmitTaskFunction; StopTransmitTask clears it before cancelling the
        /// token, so the loop exits after its current pass.
        /// </summary>
        private bool _keepTxRunning = false;
        protected bool _keepRxRunning = false;

        // last sent message
        private Message _lastSent;

        /// <summary>
        /// Counts sends of _lastSent. The transmit task resets it to 0 before each queued message,
        /// TransmitMessage increments it only when a reply is required, and ResendLastMessage
        /// compares it with _lastSent.Attempts.
        /// </summary>
        private int _sendAttempt;

        /// <summary>
        /// Reply-wait gate with a maximum count of one, recreated by every StartTransmitTask. A
        /// Release while the permit is already free throws SemaphoreFullException; ReleaseSemaphore
        /// catches it, so surplus releases only produce a log entry.
        /// </summary>
        private SemaphoreSlim _waitRx = null;
        /// <summary>
        /// One timer is reused for every reply wait; its Elapsed handler runs on a thread-pool
        /// thread and stops the timer before deciding whether to retry.
        /// </summary>
        private readonly System.Timers.Timer _tmrRx;

        #region Properites
        /// <summary>
        /// Indicates communications port is opened or not.
        /// </summary>
        public bool IsOpened
        {
            get;
            private set;
        }

        /// <summary>
        /// Communication name
        /// </summary>
        public string Name { get; protected set; } = "NoName";
        #endregion

        #region Events
        /// <summary>
        /// Event indicates communication opened.
        /// </summary>
        public event EventHandler CommunicationOpened;

        /// <summary>
        /// Event indicates communication closed.
        /// </summary>
        public event EventHandler CommunicationClosed;

        /// <summary>
        /// Event indicates error occurred when transmitting message.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> TransmitError;

        /// <summary>
        /// Event indicates data is received.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> DataReceived;

        /// <summary>
        /// Event indicates message is sent.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> MessageSent;

        /// <summary>
        /// Event indicates message didn't get a reply.
        /// </summary>
        public event EventHandler<TimeStampMessageEventArgs> CommnicationTimeout;
        #endregion

        public CommunicationManager(ILogger logger)
        {
            DebugAssert.Assert(logger != null, "");
            _logger = logger;

            #region Add loggers
            // Registers the three log domains this class writes to, each at Level.All.
            _logger.AddDomain(LOG_DOMAIN_TX, Level.All);
            _logger.AddDomain(LOG_DOMAIN_RX, Level.All);
            _logger.AddDomain(LOG_COMMUNICATION, Level.All);
            #endregion

            // Only these three priorities exist. SendMessage and GetTxPendingMessages check the
            // key, so any other TxPriorityLevel value is refused rather than added as a new queue.
            _queues = new Dictionary<TxPriorityLevel, GenericQueue<Message>>
            {
                { TxPriorityLevel.High, new GenericQueue<Message>() },
                { TxPriorityLevel.Medium, new GenericQueue<Message>() },
                { TxPriorityLevel.Low, new GenericQueue<Message>() }
            };

            // The interval is set per message in StartRxTimer, and the timer is only started for
            // messages with a positive timeout.
            _tmrRx = new System.Timers.Timer();
            _tmrRx.Elapsed += OnRxTimer_Elapsed;
        }

        #region Public methods
        /// <summary>
        /// This base version opens no port; it only runs the open sequence and reports success.
        /// </summary>
        public virtual bool Open()
        {
            OnCommunicationOpened();

            return true;
        }

        public virtual bool Close()
        {
            OnCommunicationClosed();

            return true;
        }

        /// <summary>
        /// The transmit task starts before IsOpened becomes true, so it is already polling when
        /// SendMessage begins accepting messages; the Opened event fires last.
        /// </summary>
        protected void OnCommunicationOpened()
        {
            StartTransmitTask();

            IsOpened = true;
            FireCommunicationOpenedEvent();
        }

        /// <summary>
        /// The order matters. The transmit task is stopped first, so nothing is taken from the
        /// queues while they are flushed. Then the reply timer is stopped and the gate released.
        /// Only then does IsOpened go false, queued messages get discarded, and CommunicationClosed
        /// fires.
        /// </summary>
        protected void OnCommunicationClosed()
        {
            StopTransmitTask();
            StopWaitForResponse();

            IsOpened = false;
            Flush();
            FireCommunicationClosedEvent();
        }

        /// <summary>
        /// Drops every queued message at every priority and forgets _lastSent, all under the queue
        /// lock.
        /// </summary>
        public virtual void Flush()
        {
            lock (_queues)
            {
                foreach (GenericQueue<Message> queue in _queues.Values)
                {
                    queue.Flush();
                }

                _lastSent = null;
            }
        }

        /// <summary>
        /// Returns the queued count for one priority, or 0 for a level that has no queue.
        /// </summary>
        public int GetTxPendingMessages(TxPriorityLevel level)
        {
            int value = 0;
            if (_queues.ContainsKey(level))
            {
                lock (_queues)
                {
                    value = _queues[level].Count;
                }
            }
            else
            {
                return 0;
            }

            return value;
        }
        #endregion Public methods

        #region Transmit methods
        /// <summary>
        /// Any previous transmit task is stopped, and the old gate is released and disposed. A
        /// fresh gate with its single permit free is then created before the new task starts, so
        /// the first queued message can go out at once.
        /// </summary>
        private void StartTransmitTask()
        {
            StopTransmitTask();

            if (_waitRx != null)
            {
                ReleaseSemaphore();
                _waitRx.Dispose();
                _waitRx = null;
            }
            _waitRx = new SemaphoreSlim(1, 1);

            _keepTxRunning = true;
            _taskTransmitCancToken = new CancellationTokenSource();
            // The task is created and started in two steps with this run's token, so a cancel that
            // lands before Start means the task never runs.
            _taskTransmit = new Task(TransmitTaskFunction, _taskTransmitCancToken.Token);
            _taskTransmit.Start();
        }

        /// <summary>
        /// Clears the loop flag and cancels the token, which wakes a task blocked in TakeSemaphore,
        /// then waits for the task to end. If the wait throws, for example for a task cancelled
        /// before it ran, the error is only logged. The finally block always clears the task and
        /// the token, so a later start begins from scratch.
        /// </summary>
        protected void StopTransmitTask()
        {
            if (_taskTransmit != null)
            {
                try
                {
                    _logger.Log(CommunicationManager.LOG_DOMAIN_RX, Level.Verbose, "Start stopping transmit task.");
                    _keepTxRunning = false;
                    _taskTransmitCancToken.Cancel();
                    Task.WaitAll(_taskTransmit);
                    _taskTransmit.Dispose();
                    _logger.Log(CommunicationManager.LOG_DOMAIN_RX, Level.Verbose, "Transmit task stopped.");
                }
                catch (Exception ex)
                {
                    _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, ex, "Communication (" + Name + "): error occurred stopping transmit task.");
                }
                finally
                {
                    _taskTransmit = null;
                    _taskTransmitCancToken.Dispose();
                    _taskTransmitCancToken = null;
                }
            }
        }

        /// <summary>
        /// Runs a receive function supplied by a derived class on a background task, stopping any
        /// previous one first.
        /// </summary>
        protected void StartReceiveTask(Action receiveFunction)
        {
            StopReceiveTask();

            _keepRxRunning = true;
            _taskReceiveCancToken = new CancellationTokenSource();
            _taskReceive = new Task(receiveFunction, _taskReceiveCancToken.Token);
            _taskReceive.Start();
        }

        /// <summary>
        /// Signals the receive function only through _keepRxRunning and the token, then blocks
        /// until the function returns; errors are logged and the fields are always cleared.
        /// </summary>
        protected void StopReceiveTask()
        {
            if (_taskReceive != null)
            {
                try
                {
                    _logger.Log(CommunicationManager.LOG_DOMAIN_RX, Level.Verbose, "Start stopping receive task.");
                    _keepRxRunning = false;
                    _taskReceiveCancToken.Cancel();
                    Task.WaitAll(_taskReceive);
                    _taskReceive.Dispose();
                    _logger.Log(CommunicationManager.LOG_DOMAIN_RX, Level.Verbose, "Receive task stopped.");
                }
                catch (Exception ex)
                {
                    _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Error, ex, "Communication (" + Name + "): error occurred stopping receive task.");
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
        /// Each time a message is available in the send queue, 
        /// it will be sent.
        /// After sent if confirmation is required: the task will wait until
        /// confirmation comes.
        /// </summary>
        private void TransmitTaskFunction()
        {
            // Each pass picks one message, waits for the gate, sends, and then pauses briefly.
            while (_keepTxRunning)
            {
                Message message = null;
                // Takes the first message found while enumerating the priority queues; Get
                // returning null means that queue is empty, so the next queue is tried. At most
                // one message is taken per pass.
                foreach (GenericQueue<Message> q in _queues.Values)
                {
                    message = q.Get();
                    if (message != null)
                        break;
                }

                if (message != null)
                {
                    // Blocks until the previous message's reply wait is over. If StopTransmitTask
                    // cancels this wait, TakeSemaphore swallows the exception and the flag check
                    // below ends the loop. The message just taken is then not sent.
                    TakeSemaphore();
                    if (!_keepTxRunning)
                        break;

                    try
                    {
                        // A freshly queued message starts its retry count at zero, and each timer
                        // retry increments it further.
                        _sendAttempt = 0;
                        TransmitMessage(message);
                        // Without a reply requirement the gate is handed back at once, so the next
                        // message can follow. With one, the gate stays taken until
                        // ResponseReceived, a timeout path or close releases it.
                        if (!message.RxRequired)
                            ReleaseSemaphore();
                    }
                    catch (Exception ex)
                    {
                        // A send error releases the gate so the queue keeps moving; the failed
                        // message is dropped without a retry.
                        _logger.Log(LOG_COMMUNICATION, Level.Verbose, ex, "Communication (" + Name + "): error occurred transmitting message.");
                        ReleaseSemaphore();
                        FireTransmitErrorEvent(ex);
                    }
                }

                // The pause happens on every pass, including passes that sent a message.
                Task.Delay(TX_TASK_WAIT_MS).Wait();
            }
        }

        /// <summary>
        /// After message is send, if confirmation is required it will initiate timer to 
        /// wait confirmation.
        /// 
        /// If confirmation is not received in time, it will try re-send the message
        /// with defined number of attempts.
        /// 
        /// If communication did not succeed, CommunicationTimeout event is fired
        /// and following mesasage will be sent.
        /// 
        /// If message does not need a confirmation, following message in transmit queue
        /// will be sent immediately.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void TransmitMessage(Message message)
        {
            // This base version writes nothing itself; it records the message for retries and arms
            // the reply timer. Example with Attempts = 3 and RxRequired: the first send makes
            // _sendAttempt 1, and each timeout re-sends (2, then 3). On the third timeout the
            // check 3 < 3 fails, so CommunicationTimeout fires and the gate is released, giving
            // three sends in all.
            lock (this)
            {
                _lastSent = message;
                // if message needs response, start countdown and wait for response
                if (message.RxRequired)
                {
                    _sendAttempt++;
                    StartRxTimer(message.Timeout);
                }
            }
        }

        /// <summary>
        /// Only queues the message; nothing is sent from here. While the link is closed, the
        /// message is silently dropped.
        /// </summary>
        public void SendMessage(Message message, TxPriorityLevel priority = TxPriorityLevel.Medium)
        {
            if (IsOpened)
            {
                if (_queues.ContainsKey(priority))
                {
                    _queues[priority].Put(message);
                }
                else
                {
                    DebugAssert.Assert(false, "invalid priority");
                }
            }
        }

        /// <summary>
        /// Calls TransmitMessage directly on the caller's thread, skipping both the queue and the
        /// gate. If the message needs a reply, it overwrites _lastSent, increments _sendAttempt
        /// without resetting it and re-arms the same timer that queued messages use.
        /// </summary>
        public void SendMessageNoQueue(Message message)
        {
            if (IsOpened)
            {
                TransmitMessage(message);
            }
        }

        /// <summary>
        /// Stops the reply timer and frees the gate for the next queued message. It does not check
        /// which message is outstanding, so any reply ends the current wait.
        /// </summary>
        public void ResponseReceived()
        {
            StopWaitForResponse();
        }
        #endregion Transmit methods

        #region Timer
        /// <summary>
        /// Runs on the timer thread after a timeout. While attempts remain it re-sends _lastSent,
        /// which restarts the timer. Once they are used up it raises CommunicationTimeout and
        /// releases the gate so the transmit task moves on.
        /// </summary>
        protected void ResendLastMessage()
        {
            if (_sendAttempt < _lastSent.Attempts)
            {
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, string.Format("Resend message: attempt = {0}.", _sendAttempt));
                TransmitMessage(_lastSent);
            }
            else
            {
                FireCommnicationTimeoutEvent();
                ReleaseSemaphore();
            }
        }

        protected void StopWaitForResponse()
        {
            StopRxTimer();
            ReleaseSemaphore();
        }

        /// <summary>
        /// Waits with the transmit token so StopTransmitTask can break the wait; errors, including
        /// that cancellation, are only logged and the caller carries on.
        /// </summary>
        private void TakeSemaphore()
        {
            try
            {
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, "Taking semaphore...");
                _waitRx.Wait(_taskTransmitCancToken.Token);
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, "Semaphore taken.");
            }
            catch (Exception ex)
            {
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, ex, "Communication (" + Name + "): error occurred taking RX wait semaphore.");
            }
        }

        private void ReleaseSemaphore()
        {
            try
            {
                _waitRx.Release();
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, "Semaphore released.");
            }
            catch(Exception ex)
            {
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, ex, "Communication (" + Name + "): error occurred releasing RX wait semaphore.");
            }
        }

        /// <summary>
        /// A timeout of zero or less means no waiting: the gate is released at once, so a
        /// reply-required message without a timeout behaves like one that needs no reply.
        /// </summary>
        private void StartRxTimer(int timeout)
        {
            if (timeout > 0)
            {
                _tmrRx.Interval = timeout;
                _tmrRx.Start();
                _logger.Log(LOG_COMMUNICATION, Level.Verbose, string.Format("Rx timer started: {0}ms", _tmrRx.Interval));
            }
            else
                ReleaseSemaphore();
        }

        private void StopRxTimer()
        {
            _tmrRx.Stop();
            _logger.Log(LOG_COMMUNICATION, Level.Verbose, "Rx timer stopped.");
        }

        /// <summary>
        /// The timer is stopped first, since with AutoReset at its default of true it would
        /// otherwise keep firing at the same interval; then a resend or give-up is decided.
        /// </summary>
        private void OnRxTimer_Elapsed(System.Object sender, ElapsedEventArgs e)
        {
            _logger.Log(LOG_COMMUNICATION, Level.Verbose, "Communication timeout.");
            StopRxTimer();

            // communication terminated because of timeout
            // retry message
            ResendLastMessage();
        }
        #endregion Timer

        #region firing events
        protected void FireCommunicationOpenedEvent()
        {
            _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, "Communication opened.");
            CommunicationOpened?.Invoke(this, EventArgs.Empty);
        }

        protected void FireCommunicationClosedEvent()
        {
            _logger.Log(CommunicationManager.LOG_COMMUNICATION, Level.Verbose, "Communication closed.");
            CommunicationClosed?.Invoke(this, EventArgs.Empty);
        }

        protected void FireTransmitErrorEvent(Exception ex)
        {
            _logger.Log(LOG_DOMAIN_TX, Level.Error, ex, "Communication (" + Name + "): error occurred transmitting message.");

            TransmitError?.Invoke(this, new ExceptionEventArgs(ex));
        }

        /// <summary>
        /// Wraps the raw bytes through Message.Create with fixed arguments; no framing happens
        /// here, so subscribers receive undecoded bytes.
        /// </summary>
        protected void FireDataReceivedEvent(byte[] data, int size)
        {
            _logger.Log(LOG_DOMAIN_RX, Level.Debug, LOG_DOMAIN_RX, data, size);

            DataReceived?.Invoke(this, new TimeStampMessageEventArgs(Message.Create(data, size, false, 1000, 3)));
        }

        protected void FireMessageSentEvent(Message message)
        {
            _logger.Log(CommunicationManager.LOG_DOMAIN_TX, Level.Debug, "TX: " + message.ToString());

            MessageSent?.Invoke(this, new TimeStampMessageEventArgs(message));
        }

        /// <summary>
        /// Reports _lastSent, the message whose attempts ran out.
        /// </summary>
        private void FireCommnicationTimeoutEvent()
        {
            _logger.Log(LOG_DOMAIN_TX, Level.Debug, "Communication (" + Name + "): timeout on message: " + _lastSent.ToString());

            CommnicationTimeout?.Invoke(this, new TimeStampMessageEventArgs(_lastSent));
        }
        #endregion
    }
}
