using Log.Core;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norberio.Common;
using Norberio.Protocol;

namespace Norberio.Physical
{
    /// <summary>
    /// Class to manage communications
    /// </summary>
    public abstract class CommMgr
    {
        #region Public enums & Events

        /// <summary>
        /// Priority levels for the TX queues
        /// </summary>
        public enum TxPriorityLevel
        { High = 0, Medium, Low, Count }

        protected enum TraceMode { Hex = 0, Int, Char }

        /// <summary>
        /// Event launched when an error in the TX has been detected
        /// </summary>
        public delegate void TxErrorEventHandler(object sender, TxErrorEventArgs e);

        /// <summary>
        /// Error info related to a TX error event
        /// </summary>
        public class TxErrorEventArgs : EventArgs
        {
            public ConnectionData.LogicPort Port { get; private set; }
            public string Message { get; private set; }

            public TxErrorEventArgs(ConnectionData.LogicPort port, string msg)
            {
                Port = port;
                Message = msg;
            }

        }
        #endregion

        #region Fields
       
        private const int MAX_SEND_TRIES = 3;
        protected const int SUSPEND_THREAD_MS = 1;                   // msec del sospend della thread x consumare poco
        private bool _NoTxThread;

        public MsgQueue[] _queueTxMsg;                         // coda messaggi da inviare

        private Thread _txThread;                              // thread per tx
        protected Thread _rxThread;                            // thread per il polling
        private int _sendTry;
        protected TraceMode _traceMode;
        
        protected bool _running;
        public int Instance;
        protected bool _isLogOpened;
        protected static bool _isGlobalLogEnabled = false;
       
        private SemaphoreSlim _waitRx = null;

        public bool _acquireResponseTimeRunning = false;
        private Stopwatch _swResponseTime = null;
        #endregion

        #region Events management

        /// <summary>
        /// Occurs when the communication is opened
        /// </summary>
        public event EventHandler Opened;

        /// <summary>
        /// Occurs when the communication is closed
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when a message is received
        /// </summary>
        public event Msg.EventHandler RxMsg;

        /// <summary>
        /// Occurs when a message is sent
        /// </summary>
        public event Msg.EventHandler TxMsg;

        /// <summary>
        /// Occurs when a error is detected in the transmission
        /// </summary>
        public event TxErrorEventHandler TxError;
        #endregion

        /// <summary>
        /// Gets the last message sent
        /// </summary>
        public Msg LastSentMsg { get; private set; }

        /// <summary>
        /// Gets the connection logical port
        /// </summary>
        public ConnectionData.LogicPort LogicPort { get; protected set; } 

        /// <summary>
        /// Gets the physical port used for the connection
        /// </summary>
        public ConnectionData.PhyPort PhysicalPort { get; protected set; }
        

        /// <summary>
        /// Gets or sets the max number of tries of sending 
        /// </summary>
        public int SendMaxTries { get; set; }


        /// <summary>
        /// Gets or sets the number of tx try after the fail of a command
        /// MOVED IN MANAGER
        /// </summary>
        public int WaitBeferoNewTxMs { get; set; }

        /// <summary>
        /// Observable rilevazioni di tempo di RxMsg da ultima Tx (usato in caso di seriale NETv21 per tentativo di apertura usb)
        /// </summary>
        public IObservable<double> ResponseTimesBuffer => _subject.AsObservable();

        /// <summary>
        /// Subject che raccoglie i tempi in arrivo da DMC
        /// </summary>
        private readonly Subject<double> _subject = new Subject<double>();

        public CommMgr()
        {
            LogicPort = ConnectionData.LogicPort.None;

            _queueTxMsg = new MsgQueue[(int)TxPriorityLevel.Count];
            for (int i = 0; i < (int)TxPriorityLevel.Count; i++)
                _queueTxMsg[i] = new MsgQueue();

            SendMaxTries = MAX_SEND_TRIES;
            WaitBeferoNewTxMs = 0;

            _traceMode = TraceMode.Hex;
            _rxThread = null;

            _isLogOpened = false;


        }

        public virtual bool Open()
        {
            Flush();

            if (_waitRx != null) { _waitRx.Release(); _waitRx.Dispose(); _waitRx = null; }            
            // The semaphore has one slot, so only one request can be awaiting its response at a
            // time. Any slot a previous session still held is released first, and the old
            // semaphore is disposed before the new one is made.
            _waitRx = new SemaphoreSlim(1);
           
            // Set before the threads start, so their loops do not exit straight away.
            _running = true;

            // la thread di rx attiva solo se non sto in tx nella stessa thread
            // nel caso di uso solo-tx e usontestate senza thread, non faccio partire mai nulla

            if ( _rxThread != null && !_NoTxThread)
            {
                _rxThread.IsBackground = true;
                _rxThread.Start();              
            }
          
            // la thread di tx attiva solo se uso thread
            if (!_NoTxThread)
            {
                _txThread = new Thread(new ThreadStart(TxThread));
                _txThread.IsBackground = true;
                _txThread.Name = "TX thread [" + Name + "]";                
                _txThread.Start();

            }

            LogWrapper.LogMessage(LogEventLevel.Information, LogDomains.ID.Communication, LogEvents.Communication.OPEN, "{Name:l}.", Name);

            // Opened is raised on the caller's thread after both threads are already running.
            OnOpened(); // lancio evento OPENED

            return true;

        }

        /// <summary>
        /// Close the communication
        /// </summary>
        public virtual void Close()
        {
            // Threads are stopped before the queues are flushed, so the TX thread cannot take a
            // message from a queue that is being cleared.
            StopThreads();   // ferma le thread di RX e TX (debba essere effettuata nelle inherited class

            Flush();

            /* controllo per evitare che dopo  la stopThreads ci finisca ancora dentro e si deadlocki */
            ReleaseSemaphore(1);


            // per dare il tempo alle thread di fare le loro cose
            // in alcuni casi va in errore perchè chiudo properties prima di statusControl
            if (!_NoTxThread)
                Thread.Sleep(100); 

            CloseCommunicationLog();

            CloseGlobalCommunicationLog();

            LogWrapper.LogMessage(LogEventLevel.Information, LogDomains.ID.Communication, LogEvents.Communication.CLOSE, "{Name:l}.", Name);

            OnClosed();

        }
       
        /// <summary>
        /// Stop the communication threads
        /// </summary>
        protected void StopThreads()
        {
            // Both loops poll this flag or IsOpen. The short sleep lets a loop that is sleeping
            // SUSPEND_THREAD_MS notice the change before Join is called.
            _running = false;
            Thread.Sleep(SUSPEND_THREAD_MS * 2);

            // In NoTxThread mode the RX thread was never started, so there is nothing to join.
            if (!_NoTxThread)
                StopThread(_rxThread);

            StopThread(_txThread);

        }

        private void StopThread(Thread thread)
        {
            if (thread != null)
            {
                try
                {
                    if (thread.IsAlive)
                        thread.Join(500);
                }
                catch (ThreadAbortException)
                {
                    //OK, Normal Exception
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(LogEventLevel.Warning, LogDomains.ID.Communication, LogEvents.Communication.THREAD, ex, "Error stopping thread '{Name:l}.", thread.Name);
                }
                finally
                {
                    // This clears only the local parameter. The caller's field still refers to the
                    // thread.
                    thread = null;
                }
            }
        }
       
        /// <summary>
        /// Cancella le code x iniziare una nuova connessione
        /// </summary>
        public virtual void Flush()
        {
            // The lock uses the queue array as its key. TxNoThread locks the same object, so a
            // flush cannot clear a queue in the middle of a dequeue.
            lock (_queueTxMsg) // controllo thread safe cancellazione coda 
            {               
                for (int i = 0; i < (int)TxPriorityLevel.Count; i++)
                {
                    _queueTxMsg[i].Flush();
                }
                LastSentMsg = null;
                // Resetting the retry counter here means a new connection starts with the full
                // SendMaxTries budget.
                _sendTry = 0;
            }
        }


        /// <summary>
        /// Send a message to the device with Medium priority level
        /// </summary>
        /// <param name="msg">Message to be sent</param>
        public void SendMsg(Msg msg)
        {
            SendMsg(msg, TxPriorityLevel.Medium);

        }

        /// <summary>
        /// Send a message to the device with the specified priority level
        /// </summary>
        /// <param name="msg">Message to be sent</param>
        /// <param name="priority">Priority level of the message</param>
        public void SendMsg(Msg msg, TxPriorityLevel priority)
        {

            if (IsOpen)
            {
                // Count is a sentinel used to size the array, not a real level. Any value from
                // Count upward would index past _queueTxMsg.
                if (priority >= TxPriorityLevel.Count)
                    throw new ArgumentException("CommMgr::Send(): invalid priority level");

                // se il comando è di tipo generico, lo mando direttamente bypassando gli accessi mutex
                // es: comando fine tuning: vva mandato diretto senza attendere ack x poterlo gestire
                if (msg is RawMsg)
                {
                    Send(msg);
                }
                else
                     _queueTxMsg[(int)priority].Put(msg);

            }
            else
            {
                LogWrapper.LogMessage(LogEventLevel.Warning, LogDomains.ID.Communication, LogEvents.Communication.TX, "{Name:l}: communication not opened!.", Name);
            }

        }

        /// <summary>
        /// Callback launched when a message is received (to be called from derived class)
        /// </summary>
        /// <param name="receivedMessage"></param>
        public void ResponseReceived(Msg receivedMessage = null) // pid:420
        {
            // Only the time to the first reply after the last timed send is meaningful. Later
            // replies stop an already-stopped Stopwatch and report the same elapsed value again.
            if (_acquireResponseTimeRunning)
            {
                _swResponseTime.Stop();
                _subject.OnNext(_swResponseTime.ElapsedMilliseconds);
            }


            // A reply is ignored only when both it and LastSentMsg are present and unrelated. With
            // no message, or no last sent message, the TX slot is always freed.
            if (receivedMessage != null)
                if (LastSentMsg != null)
                    if (!receivedMessage.IsRelatedTo(LastSentMsg))
                    {
                        LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Communication, LogEvents.Communication.THREAD,"{Name:l}: Received message NOT related to last sent command", Name);
                        return; // pid:420
                    }
           

            ReleaseSemaphore(2);

        }
        /// <summary>
        /// This frees the TX slot without a reply. It is meant for derived classes or managers that
        /// decide a request is complete or abandoned.
        /// </summary>
        public void ContinueSend()
        {
            ReleaseSemaphore(3);
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void Send(Msg msg)
        {
            // Sending a message that expects no reply releases the slot at once, so the next
            // queued message can go out. Replies and raw messages keep the slot taken.
            if (msg == null) return;

            // se è un comando passo info speciale al DMCManager 
            if (!(msg is RawMsg) && !msg.ResponseRequired)
                ReleaseSemaphore(4);

            // PATCH: se non è un raw message ovvero un comando dove il dmc non risponde, fermo il tempo pre invio...
            // il tempo si resetta quando ho ricevuto risposta
            else if (_acquireResponseTimeRunning)
            {
                    _swResponseTime.Restart();
            }

            // This must be set before OnTxMsg, because a handler that gets a reply synchronously
            // compares that reply against LastSentMsg.
            LastSentMsg = msg;
                        
            OnTxMsg(msg);            
                       
        }


        /// <summary>
        /// Resend the last sent message
        /// </summary>
        /// <returns>TRUE if sent could return</returns>
        public bool ResendLastMsg()
        {
            // _sendTry is set to 1 by the first send. With SendMaxTries = 3 this allows two
            // resends (tries 2 and 3). A third resend call fails.
            if (_sendTry < SendMaxTries)
            {
                if (LastSentMsg != null && IsOpen)
                {
                    _sendTry++;
                    Send(LastSentMsg);
                    try
                    {
                        if (LastSentMsg != null)
                            LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Communication, LogEvents.Communication.TX, "{Name:l}: resend [{Attempt}] message: {Message:l}!.", Name, _sendTry, LastSentMsg.ToString());
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Communication, LogEvents.Communication.TX, ex, "{Name:l}: error resending message.", Name);
                    }
                }
                // It still returns true when nothing was resent because there was no last message
                // or the link was closed. Only running out of tries returns false.
                return true;
            }
            else
            {
                // When the tries run out, the slot is freed so the next queued message is not
                // blocked behind the failed one.
                ReleaseSemaphore(5);
                return false;
            }
        }

        /// <summary>
        /// Open the communication log
        /// </summary>
        /// <param name="path">File path of the log to be created</param>
        public void OpenCommunicationLog(string path)
        {
            Norberio.Common.Log.OpenLog(path, 1, "");
            _isLogOpened = true;
        }
       
        /// <summary>
        /// Close the communication log
        /// </summary>
        public void CloseCommunicationLog()
        {
            if (_isLogOpened)
            {
                Norberio.Common.Log.CloseLog();
                _isLogOpened = false;
            }
        }
        
        /// <summary>
        /// Open the communication global log
        /// This function is called once
        /// </summary>
        /// <param name="path">File path of the log to be created</param>
        public static void OpenGlobalCommunicationLog(string path)
        {
            // The instance log and the global log both go through the same
            // Norberio.Common.Log.OpenLog and CloseLog calls.
            Norberio.Common.Log.OpenLog(path, 1, "");
            _isGlobalLogEnabled = true;
        }
        /// <summary>
        /// Close the communication global log
        /// </summary>
        public static void CloseGlobalCommunicationLog()
        {
            if (_isGlobalLogEnabled)
            {
                Norberio.Common.Log.CloseLog();
                _isGlobalLogEnabled = false;
            }
        }
        
        /// <summary>
        /// Avvia l'acquisizione del tempo di risposta di Tx and RxMsg (es: su NETv21 di seriale quando fallisce se la scheda è in USB)
        /// </summary>
        public void StartResponseTimeAcquisition()
        {
            // A new Stopwatch is made on every start. StopResponseTimeAcquisition sets it to null,
            // so the running flag must be cleared before that happens.
            _swResponseTime = new Stopwatch();
            _acquireResponseTimeRunning = true;
        }



        /// <summary>
        /// Stops the acquisition of the response time and releases the internal resources
        /// </summary>
        public void StopResponseTimeAcquisition()
        {
            // The flag is cleared before the stopwatch is nulled. A concurrent ResponseReceived
            // then skips timing instead of touching a null stopwatch.
            _acquireResponseTimeRunning = false;
            _swResponseTime?.Stop();
            _swResponseTime = null; 
        }
       

        /// <summary>
        /// Thread-less Send routine 
        /// </summary>
        public void TxNoThread()
        {
            // If a request is still waiting for its reply, the method returns before dequeuing, so
            // no message is taken off the queue and then dropped. This requires Open to have been
            // called first, because _waitRx is created there.
            if (_waitRx.CurrentCount == 0)
                return;

            Msg msg = null;
            lock (_queueTxMsg) // controllo thread safe remove coda 
            {

                // Queues are scanned from High to Low. A lower level is served only when every
                // higher queue is empty.
                for (TxPriorityLevel i = TxPriorityLevel.High; i < TxPriorityLevel.Count; i++)
                {

                    msg = _queueTxMsg[(int)i].Get();

                    if (msg != null)
                        break;

                }
            }

            if (msg != null)
            {
                if (TakeSemaphore())
                {
                    try
                    {
                        Send(msg); // ritarda la Tx del tempo di risposta
                        // Unlike TxThread, _sendTry is set after Send. A resend triggered from
                        // inside Send would therefore count from the old value.
                        _sendTry = 1;

                    }
                    catch (Exception ex)
                    {
                        // A failed send frees the slot again. Without this, a failed send would
                        // block all further transmission until Close.
                        ReleaseSemaphore(6);
                        LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Communication, LogEvents.Communication.TX, ex, "{Name:l}: error sending message.", Name);
                    }
                }

            }
        }


        /// <summary>
        /// Transmission thread
        /// </summary>
        private void TxThread()
        {
            Msg msg;

            int watchcount = 0; // per fare alive in debug

            LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Communication, LogEvents.Communication.THREAD, "TX Thread {Name:l} started.", Name); // pid:420

            // fintantochè la communication è 
            while (IsOpen)
            {
                msg = null;                

                // trovo un messaggio nella prima coda disponibile con priorità più alta
                for (TxPriorityLevel i = TxPriorityLevel.High; i < TxPriorityLevel.Count; i++)
                {
                    // Unlike TxNoThread, this dequeue does not lock _queueTxMsg, so it can run at
                    // the same time as Flush.
                    msg = _queueTxMsg[(int)i].Get();

                    if (msg != null)
                        break;
                }

                if (msg != null)
                {
                    // A message already dequeued is dropped if the semaphore is not taken within
                    // 10 s. It is not put back in the queue.
                    if (TakeSemaphore()) // guarantees that a new message can't be sent before having received a response
                    {
                        try
                        {
                            // _sendTry is set to 1 before Send, so any ResendLastMsg triggered
                            // during Send counts this first attempt.
                            _sendTry = 1;
                            Send(msg);

                        }
                        catch (ThreadAbortException)
                        {
                            /* Release semaphore */
                            ReleaseSemaphore(7);
                        }
                        catch (Exception ex)
                        {
                            LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Communication, LogEvents.Communication.TX, ex, "{Name:l}: error sending message.", Name);
                            /* Release semaphore */
                            ReleaseSemaphore(8);
                        }
                    }
                }

                // The loop polls about every 1 ms. The watch counter below therefore logs "alive"
                // roughly once every 1000 iterations, about once per second or more, since
                // Sleep(1) often lasts longer.
                Thread.Sleep(SUSPEND_THREAD_MS); // allo scopo di non consumare il 100% della cpu

                if (++watchcount == 1000)
                {
                    watchcount = 0;
                    LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Communication, LogEvents.Communication.THREAD, "Thread {Name:l} is running.", Name);
                }


            } // while (IsOpen)

            LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Communication, LogEvents.Communication.THREAD, "TX Thread {Name:l} ended.", Name); //pid:420
        }

       

        /// <summary>
        /// Scrive il log file con i dati ricevuti o trasmessi
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        protected void PutLog(bool tx, byte[] data, int length)
        {
            // crea una thread per il logging
            Task.Run(() =>
            {
                if (LogConfig.IsLogEnabled(LogDomains.ID.Communication, LogEventLevel.Verbose))
                {
                    var sb = new StringBuilder();
                    for (int i = 0; i < length; i++)
                    {
                        // Each byte becomes two uppercase hex digits plus a space. For example,
                        // {0x0A, 0xFF} gives "0A FF ".
                        sb.Append(string.Format("{0:X2} ", data[i]));
                    }

                    // ATTENZIONE: SE LASCIO DEBUG  SATURA DI LOG FILE!!!
                    
                    //Qui continua a stampare anche se sto giù con _isLogOpened
                    LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Communication, tx ? LogEvents.Communication.TX : LogEvents.Communication.RX, "[{Name:l}]: {message:l}", Name, sb);
                   
                }
            });
        }

        protected void TraceData(bool tx, byte[] data, int length)
        {
            PutLog(tx, data, length); // file log
        }
       
       
        /// <summary>
        /// Protezione del tx e rx su un relay
        /// </summary>        
        private bool TakeSemaphore()
        {
            try
            {
                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Communication, LogEvents.Communication.ACCESS_CTRL, "{Name:l}: taking semaphore.", Name);
                // The 10 s wait bounds how long a request with no reply can block the queue. After
                // that the message is logged as not sent.
                if (_waitRx.Wait(TimeSpan.FromSeconds(10))) return true;
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Communication, LogEvents.Communication.THREAD, ex, "{Name:l}: error taking semaphore.", Name);
            }

            LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Communication, LogEvents.Communication.ACCESS_CTRL, "{Name:l}: failed to take semaphore.", Name);

            return false;
        }
       
        private void ReleaseSemaphore(int src, Msg receivedMessage = null)
        {
            try
            {
                // Release is not capped by the SemaphoreSlim(1) initial count. Extra releases (for
                // example from Close, or a reply after a timeout) raise the count above 1 and
                // allow more than one request in flight.
                if (_waitRx != null)
                {
                    LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Communication, LogEvents.Communication.ACCESS_CTRL, "{Name:l}: semaphore releasing.", Name);
                    _waitRx.Release();
                    LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Communication, LogEvents.Communication.ACCESS_CTRL, "{Name:l}: semaphore released.", Name);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Communication, LogEvents.Communication.THREAD, ex, "{Name:l}: error releasing semaphore.", Name);
            }
        }


        /// <summary>
        /// Triggers the Opened event
        /// </summary>
        private void OnOpened()
        {
            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }
        /// <summary>
        /// Triggers the Closed event
        /// </summary>
        private void OnClosed()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Triggers the RxMsg event
        /// </summary>
        protected void OnRxMsg(Msg msg)
        {
            if (RxMsg != null)
                RxMsg(this, new Msg.MsgEventArgs(msg));
        }

        /// <summary>
        /// Triggers the TxMsg event
        /// </summary>
        protected void OnTxMsg(Msg msg)
        {
            if (TxMsg != null)
                TxMsg(this, new Msg.MsgEventArgs(msg));
        }

        /// <summary>
        /// Triggers the TxError event
        /// </summary>
        /// <param name="msg"></param>
        protected void OnTxError(string msg)
        {
            if (TxError != null)
                TxError(this, new TxErrorEventArgs(LogicPort, msg));

        }



        #region Public properties

        /// <summary>
        /// Both TX loops run while IsOpen is true, and SendMsg only queues when it is true, so
        /// derived classes must report false once the link is closed.
        /// </summary>
        public abstract bool IsOpen { get; }

        /// <summary>
        /// Se TRUE: spegne l'interfaccia TX e la diventa passiva solo RX+NoTXThread
        /// </summary>
        public bool NoTxThread
        {
            get { return _NoTxThread; }
            set { _NoTxThread = value; }
        }

        public string Name { get; protected set; }

        public override string ToString()
        {
            return Name;
        }

        #endregion


        #region Trace

        public class TraceItem
        {
            public int _IdAction;
            public DateTime _Time;

            public TraceItem(int IdAction, DateTime Time)
            {
                _IdAction = IdAction; _Time = Time;
            }
        }

        #endregion
    }
}
