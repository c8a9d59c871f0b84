using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using Brarolio.Core.Log;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Brarolio.Core.Communication.Physical
{
	/// <summary>
	/// Serial communication manager for serial ports
	/// </summary>
	public class SerialCommunicationManager : CommunicationManager, IDisposable
	{
		/// <summary>
		/// Serial port comm
		/// </summary>
		private SerialPort _serial;
		/// <summary>
		/// Port name
		/// </summary>
		private string _portName;
		/// <summary>
		/// Baud rate of serial port
		/// </summary>
		private int _baudRate;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="logger">The logger for handling messages</param>
		/// <param name="portName">Port name</param>
		/// <param name="baudRate">Baud rate of serial port</param>
		public SerialCommunicationManager(ILogger logger, string portName, int baudRate) : base(logger)
		{
			// Only stores the settings; the port object is built lazily by Init on the first Open,
			// so a bad name or baud rate surfaces there, not here.
			_portName = portName;
			_baudRate = baudRate;
		}

		/// <summary>
		/// Initializes the serial port communication
		/// </summary>
		/// <param name="portName">Name of serial port</param>
		/// <param name="baudRate">Baud rate</param>
		private void Init(string portName, int baudRate)
		{
			// Fixed 8N1 framing with no handshake; the device side must match. The 5000 ms read
			// timeout feeds the resend path in SerialReadThread.
			_serial = new SerialPort
			{
				PortName = portName,
				BaudRate = baudRate,
				Parity = Parity.None,
				DataBits = 8,
				StopBits = StopBits.One,
				ReceivedBytesThreshold = 6,
				DtrEnable = true,
				Handshake = Handshake.None,
				ReadTimeout = 5000,
				ReadBufferSize = 8192,
				WriteTimeout = 200,
			};
		}

		/// <summary>
		/// Opens the serial port communication
		/// </summary>
		/// <returns>True if serial port has been opened, otherwise false</returns>
		public override bool Open()
		{
			try
			{
				// Prevent reopening a port
				if (IsOpened)
				{
					// Calling Open on an open port closes it and returns false, so a second Open
					// acts as a toggle rather than a no-op.
					Close();
					return false;
				}

				if (_serial == null)
				{
					// Close disposes and nulls the port, so every reopen after a Close builds a
					// fresh SerialPort here.
					Init(_portName, _baudRate);
				}

				_serial.Open();
				// Stale bytes from before this session are dropped so the framer starts on a clean
				// stream.
				_serial.DiscardInBuffer();
				_serial.DiscardOutBuffer();

				Name = _serial.PortName;

				// The receive task starts only after the port is open, because SerialReadThread
				// reads _serial.ReadBufferSize and BytesToRead straight away.
				StartReceiveTask(new Action(SerialReadThread));
				return base.Open();
			}
			catch (UnauthorizedAccessException)
			{
				// A port held by another process lands here and Open returns false instead of
				// throwing.
				Trace.WriteLine($"{_serial.PortName} already opened");
			}
			catch (Exception ex)
			{
				_logger.Log(LOG_COMMUNICATION, Level.Error, ex, $"Communication ({Name}): error occurred opening serial port.");
				// Rethrowing with "throw ex" resets the stack trace to this line.
				throw ex;
			}

			return false;
		}

		/// <summary>
		/// Closes the serial port communication
		/// </summary>
		/// <returns>True if communication has been closed, otherwise false</returns>
		public override bool Close()
		{
			// Tasks are stopped before the port is closed so the read loop does not touch a closed
			// port.
			StopTransmitTask();
			StopReceiveTask();

			// Closing communication
			if (_serial != null)
			{
				// Each step has its own try so one failure still lets the remaining steps and the
				// dispose run.
				try
				{
					_serial.DiscardOutBuffer();
				}
				catch (Exception ex)
				{
					_logger.Log(LOG_COMMUNICATION, Level.Error, ex, $"Communication ({Name}): error occurred closing serial port.");
				}

				try
				{
					_serial.DiscardInBuffer();
				}
				catch (Exception ex)
				{
					_logger.Log(LOG_COMMUNICATION, Level.Error, ex, $"Communication ({Name}): error occurred closing serial port.");
				}

				try
				{
					_serial.Close();
				}
				catch (Exception ex)
				{
					_logger.Log(LOG_COMMUNICATION, Level.Error, ex, $"Communication ({Name}): error occurred closing serial port.");
				}

				// Disposing nulls _serial, which forces Open to rebuild the port next time.
				Dispose();
			}
			return base.Close();
		}

		/// <summary>
		/// Sends a message out to the serial port
		/// </summary>
		/// <param name="message">Message to be sent</param>
		protected override void TransmitMessage(Message message)
		{
			try
			{
				// The sent event fires before the write, so listeners see the message even when
				// the write then fails.
				FireMessageSentEvent(message);
				_serial.Write(message.Data, 0, message.Size);
				base.TransmitMessage(message);
			}
			catch (System.IO.IOException ex)
			{
				FireTransmitErrorEvent(ex);
				// A failed write cancels the wait for a reply so the queue is not blocked until
				// timeout.
				StopWaitForResponse();
			}
			catch (Exception ex)
			{
				// Fire Transmit Error Event
				FireTransmitErrorEvent(ex);
				StopWaitForResponse();
			}
		}

		/// <summary>
		/// Flush IO buffers of serial port communication
		/// </summary>
		public override void Flush()
		{
			if ((_serial != null) && (_serial.IsOpen))
			{
				_serial.DiscardOutBuffer();
				_serial.DiscardInBuffer();
			}

			base.Flush();
		}

		/// <summary>
		/// Serial port read thread
		/// </summary>
		private void SerialReadThread()
		{
			// Sized once from ReadBufferSize, 8192 with the settings from Init.
			byte[] buffer = new byte[_serial.ReadBufferSize];

			while (_keepRxRunning)
			{
				try
				{
					int rxCount = _serial.BytesToRead;

					if (rxCount > 0)
					{
						// When BytesToRead reaches the buffer size, only one buffer's worth is
						// read this pass and the rest stays for the next loop.
						if (rxCount >= buffer.Length)
						{
							_logger.Log(LOG_DOMAIN_RX, Level.Error, "Serial RX buffer overrun");
							rxCount = buffer.Length;
						}
						
						rxCount = _serial.Read(buffer, 0, rxCount);

						// Fire data received event
						FireDataReceivedEvent(buffer, rxCount);
					}
				}
				catch (TimeoutException ex)
				{
					_logger.Log(LOG_DOMAIN_RX, Level.Error, ex, $"Communication ({Name}): error occurred reading from serial port.");
					// A read timeout triggers a resend of the last message.
					ResendLastMessage();
				}
				catch (ThreadAbortException)
				{
				}
				catch (InvalidOperationException ex)
				{
					if (!_serial.IsOpen)
					{
						// A port that vanished, for example an unplugged adapter, is closed from
						// inside the read loop.
						Close();
					}

					_logger.Log(LOG_DOMAIN_RX, Level.Error, ex, $"Communication ({Name}): error occurred reading from serial port.");
				}
				catch (Exception ex)
				{
					_logger.Log(LOG_DOMAIN_RX, Level.Error, ex, $"Communication ({Name}): error occurred reading from serial port.");
				}

				// The 1 ms sleep keeps this polling loop from spinning a core.
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Clean-up
		/// </summary>
		public void Dispose()
		{
			if (_keepRxRunning)
			{
				StopTransmitTask();
				StopReceiveTask();
			}

			if (_serial != null)
			{
				_serial.Dispose();
				// Nulling lets Close and Open detect that the port must be rebuilt.
				_serial = null;
			}
		}
	}
}
