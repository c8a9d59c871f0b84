/*
 * Wraps a SerialPort set to 8 data bits, no parity, one stop bit, no handshake and DTR on, and
 * feeds its incoming bytes to the CommMgr base. Open discards stale buffered data, creates the
 * receive thread and then calls base.Open. That thread polls BytesToRead every millisecond while
 * _running holds and raises each read as a PhyMsg. Read timeouts and general errors ask the base
 * to resend the last message. Close stops the threads before discarding buffers and closing the
 * port.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Management;

using Norberio.Common;
using Norberio.Protocol;

namespace Norberio.Physical
{
	public class SerialCommMgr : CommMgr
	{
		private SerialPort _serial;

		public SerialCommMgr(string portName, int baudRate) : this(portName, baudRate, ConnectionData.LogicPort.Serial)
		{
		}

		public SerialCommMgr(string portName, int baudRate, ConnectionData.LogicPort lPort)
		{
			LogicPort = lPort;
			PhysicalPort = ConnectionData.PhyPort.Serial;
			Init(portName, baudRate);
		}

		private void Init(string portName, int baudRate)
		{
			_serial = new SerialPort();
			_serial.PortName = portName;
			_serial.BaudRate = baudRate;
			_serial.Parity = Parity.None;
			_serial.DataBits = 8;
			_serial.StopBits = StopBits.One;
			_serial.ReceivedBytesThreshold = 6;
      _serial.DtrEnable = true;
      _serial.Handshake = Handshake.None;
      // preset timeout (for while because updated on open)
      _serial.ReadTimeout = 5000;
      _serial.ReadBufferSize = 8192;

    }

		/// <summary>
		/// An already open port is closed and false is returned, so reopening takes a second call.
		/// </summary>
		public override bool Open()
		{
			try
			{
        // if already open, close and exit
				if (IsOpen)
				{
					Close();
					return false;
        }
        // A short timeout while opening and clearing buffers, then 5000 ms for normal reads.
        _serial.ReadTimeout = 200;
        _serial.Open();
				_serial.DiscardInBuffer();
				_serial.DiscardOutBuffer();
				Name = _serial.PortName;
        _serial.ReadTimeout = 5000;

        // set read thread
        _rxThread		= new Thread(new ThreadStart(SerialReadThread));
				_rxThread.Name	= "Serial RX thread [" + Name + "]";
        // exec
        return base.Open();
      }
			catch (UnauthorizedAccessException)
			{
				Trace.WriteLine(String.Format("{0} already opened", _serial.PortName));
        // close, open in progress
        try
        {
          _serial.Close();
        }
        catch { }
      }
			catch (Exception ei)
			{
				Common.Log.TraceException(ei, "Error on opening serial port " + Name + ".");
			}
			return false;
		}	// Open

		/// <summary>
		/// Each step has its own try so that one failure does not skip the rest. The finally block
		/// closes the port and the base again if the port is still open.
		/// </summary>
		private void _Close()
		{
			try
			{
				// stop thread and close
        try
        {
          StopThreads();
        }
        catch (Exception ei)
        {
          Common.Log.TraceException(ei, Name + " close error #1");
        }
        try
        {
          _serial.DiscardOutBuffer();
        }
        catch (Exception ei)
        {
          Common.Log.TraceException(ei, Name + " close error #2");
        }
        try
        {
          _serial.DiscardInBuffer();
        }
        catch (Exception ei)
        {
          Common.Log.TraceException(ei, Name + " close error #3");
        }
        try
        {
          _serial.Close();
        }
        catch (Exception ei)
        {
          Common.Log.TraceException(ei, Name + " close error #4");
        }

        base.Close();
			}
			catch (Exception ei)
			{
				Common.Log.TraceException(ei, Name + " close error #5");
			}
			finally
			{
				if(_serial.IsOpen)
				{
					_serial.Close();
					base.Close();
				}
			}
		}

		public override void Close()
		{
			if (IsOpen)
			{
        _Close();
      }
 		}

		/// <summary>
		/// Writes first and updates the base only after the write succeeds. An IOException is only
		/// logged, while other failures also raise OnTxError. Data is traced only on success.
		/// </summary>
		protected override void Send(Msg msg)
		{
			try
			{
				_serial.Write(msg.Data, 0, msg.Size);
				base.Send(msg);
			}
			catch (IOException e)
			{
				Common.Log.TraceException(e, Name + " send error");
				return;
			}
			catch (Exception ei)
			{
				Common.Log.TraceException(ei, Name + " send error");
				OnTxError(ei.Message);
				return;
			}
			TraceData(true, msg.Data, msg.Size);
		}	// Send

		public override void Flush()
		{
			if (_serial.IsOpen)
			{
				_serial.DiscardOutBuffer();
				_serial.DiscardInBuffer();
			}

			base.Flush();
		}	// Flush

		/// <summary>
		/// The buffer is sized once from ReadBufferSize (8192), so later changes to that size do
		/// not affect it.
		/// </summary>
		private void SerialReadThread()
		{
			byte[] buf = new byte[_serial.ReadBufferSize];

			while (_running)
			{
				try
				{
					int n = _serial.BytesToRead;

					if( n > 0)
					{
						// Reads are capped at the buffer size: with 9000 bytes pending, 8192 are
						// read now and the remaining 808 on the next pass.
						if(n >= buf.Length)
						{
							Common.Log.AddToLog("USB rx buffer overrun");
							n = buf.Length;
						}

						n = _serial.Read(buf, 0, n);
						TraceData(false, buf, n);
						OnRxMsg(new PhyMsg(buf, n));
					}
				}
				catch (TimeoutException te)
				{
					Common.Log.TraceException(te, Name + " - SerialReadThread - TimeoutException");
					ResendLastMsg();
				}
				catch (ThreadAbortException)
				{
				}
				catch (InvalidOperationException ei)
				{
					// A closed port ends with _Close, which stops the threads.
					if (!_serial.IsOpen)
					{
						_Close();
					}
					Common.Log.TraceException(ei, "");
				}
				catch (Exception ei)
				{
					Common.Log.TraceException(ei, Name + " - SerialReadThread - GenericException");
					ResendLastMsg();
				}
				// The 1 ms pause keeps the polling loop from spinning a CPU core.
				Thread.Sleep(1);
			}
		}	// SerialReadThread

		public override Boolean IsOpen
		{
			get { return _serial.IsOpen; }
		}

		public String COM
		{
			get 
			{
				return _serial.PortName; 
			}
			set { _serial.PortName = value; }
		}

		public Int32 BaudRate
		{
			get 
			{
				return _serial.BaudRate; 
			}
			set 
			{ 
				_serial.BaudRate = value; 
			}
		}

    /// <summary>
    /// Port names as reported by the operating system; the list may be empty.
    /// </summary>
    public static string[] AvailableCOMPorts
    {
      get
      {
        return  System.IO.Ports.SerialPort.GetPortNames();
      }
    }


  }	// SerialCommMgr
}
