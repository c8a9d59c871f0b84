/*
 * Drives a USB device through the SLUSBXpress library, doing all opening, reading and closing on
 * one background thread. Open only starts that thread with an open request. The thread performs
 * the real open in a few attempts, then polls the receive queue every millisecond, forwards each
 * read as a PhyMsg, and calls TxNoThread to send. Close only sets a flag; the thread then flushes,
 * closes the handle and exits. The static constructor probes the DLL and driver versions once, and
 * if either call throws, device enumeration returns null for the rest of the process.
 */
using System;
using System.Text;
using System.Threading;

using Norberio.Protocol;
using Norberio.Common;
using Log.Core;


namespace Norberio.Physical
{
	public class SilabsCommMgr : CommMgr
	{
		#region data members

		int _siUsbDevIndex;

		// Handle to the USB device
		uint _hSiUSBDevice;

        public string DeviceName { get; private set; }

		// DLL & driver version
		static string _strSilabsDllVer;	// SLUSBXpress dll version v.r.m.b
		static string _strSilabsDriverVer;		// Silabs driver version v.r.m.b

		/// <summary>
		/// Set by Close or the finalizer and consumed by the read thread, which also resets them.
		/// </summary>
		bool _TryClose;		// bool to flag an attempt to close the USB port
		bool _TryOpen;		// bool to flag an attempt to open the USB port

		static bool _loadDriverFailed;
		#endregion

		public SilabsCommMgr(int siUsbDeviceIndex)
		{
			_siUsbDevIndex = siUsbDeviceIndex;
			PhysicalPort = ConnectionData.PhyPort.SiUSB;
			_hSiUSBDevice = 0;
		}

		static SilabsCommMgr()
		{
			uint ulVer    = 0;
			uint ulStatus = 0;
            _strSilabsDllVer = "";
			_strSilabsDriverVer = "";

            try
			{
				SLUSBXpressDLL.SI_GetDLLVersion(ref ulVer, ref ulStatus);
                _strSilabsDllVer = string.Format("v{0}.{1}.{2}.{3}",
					((ulVer >> 16) & 0xFFFF), (ulVer & 0xFFFF),
					((ulStatus >> 16) & 0xFFFF), (ulStatus & 0xFFFF));

                try
				{
					SLUSBXpressDLL.SI_GetDriverVersion(ref ulVer, ref ulStatus);
                    _strSilabsDriverVer = string.Format("v{0}.{1}.{2}.{3}",
						((ulVer >> 16) & 0xFFFF), (ulVer & 0xFFFF),
						((ulStatus >> 16) & 0xFFFF), (ulStatus & 0xFFFF));
				}
				catch (Exception) {
					_loadDriverFailed = true;
				}
			}
			catch (Exception) {
				_loadDriverFailed = true;
			}

			// Only exceptions set this flag; a nonzero status code from either call does not.
			if (_loadDriverFailed)
			{
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning
				                                , LogDomains.ID.Communication
				                                , Log.Core.LogEvents.Communication.SILABS
				                                , "Can not load SiLabs USB driver." + "\n" + 
                                                  "UPK300 and MRK9x0 USB communication not available." + "\n" +
                                                  "Please reinstall Silabs USB driver vX.x.x.");
			}
		}


		~SilabsCommMgr()
		{
			_TryClose = true;
		}

		/// <summary>
		/// Opens and closes a separate handle, so this instance's handle and state are untouched.
		/// </summary>
		public bool OpenToTest()
		{
			uint hTest = 0;
			if (SLUSBXpressDLL.SI_Open(_siUsbDevIndex, ref hTest) == 0)
			{
				SLUSBXpressDLL.SI_Close(hTest);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called only from the read thread while the handle is zero; its result decides whether
		/// the thread stops retrying.
		/// </summary>
		private bool OpenInsideThread()
		{
			try
			{
				if (IsOpen)	return false;

				if (SLUSBXpressDLL.SI_Open(_siUsbDevIndex, ref _hSiUSBDevice) == 0)
				{
					// SI_SetTimeouts takes no handle, so the timeouts apply library-wide.
					SLUSBXpressDLL.SI_SetTimeouts(10000, 10000);// read timeout, write timeout (milliseconds)

					Name = "SLB: " + _siUsbDevIndex;

					StringBuilder buffer = new StringBuilder(256);
					SLUSBXpressDLL.SI_GetProductString(_siUsbDevIndex, buffer, 0);
					DeviceName = buffer.ToString().ToLower();
					// The product string is lowercased first, so "UPK300" also matches.
					if (DeviceName == "upk300")
					{
						LogicPort = ConnectionData.LogicPort.UPK300;
					}
					else
					{
						LogicPort = ConnectionData.LogicPort.SiUSB;
					}

					return base.Open();
				}
				else
				{
					// Resetting the handle keeps IsOpen false after a failed open.
					_hSiUSBDevice = 0;
					return false;
				}
			}
			catch (Exception ex)
			{
				Norberio.Common.Log.TraceException(ex);
				return false;
			}
		}


		#region CommMgr implementation
		/// Open the USB port and create the sit receive thread.
		///
		/// <returns> </returns>
		public override bool Open()
		{
			try
			{
				// The read loop calls TxNoThread on every pass, so sending happens on that thread.
				NoTxThread = true;

				// Calling Open on an open port requests a close and returns false.
				if (IsOpen)
				{
					Close();
					return false;
				}

				Flush();
				// Set before the thread starts, so its first pass performs the open.
				_TryOpen = true;

				// if old RX thread has terminated due the close command, restart a new thread.
				if ((_rxThread != null) && (!_rxThread.IsAlive))
				{
					_rxThread = null;
				}

				if (_rxThread == null)
				{
					// check to see if there is any Silabs USB device connected
					string[] deviceNameArray = FindSiUSBDevices();
					// The index must fall within the enumerated devices; with one device found,
					// index 1 fails.
					if (deviceNameArray == null || deviceNameArray.Length <= _siUsbDevIndex)
					{
						_TryOpen = false;
						return false;
					}

					_rxThread = new Thread(SiUSBReadThread);
					_rxThread.Name = "Silabs RX thread [" + Name + "]";
					_rxThread.IsBackground = true;
					_rxThread.Start();
				}

				// True means the thread is running, not that the device is open yet; IsOpen turns
				// true only after the thread's open succeeds.
				return true;
			}
			catch (Exception ex)
			{
				Norberio.Common.Log.TraceException(ex);
				return false;
			}
		}


		/// Close the USB port and the associated read thread.
		///
		public override void Close()
		{
			// Does nothing when not open; the actual close happens later on the read thread.
			if (IsOpen) _TryClose = true;
		}


		/// Sends the message specified by the "msg" parameter to the defined 
		/// physical layer (such as a serial port, a USB connection, etc.)
		///
		/// <param name="msg"></param>
		protected override void Send(Msg msg)
		{
			int bytesWritten = 0;
			int ret = 4;	// if no msg, return "STATUS_DEVICE_NOT_FOUND".

			try
			{
				ret = SLUSBXpressDLL.SI_Write(_hSiUSBDevice, ref msg.Data[0], msg.Size,
					ref bytesWritten, 0);

				base.Send(msg);

			}
			catch (Exception ex) {

				Norberio.Common.Log.TraceException(ex);
				OnTxError(ex.Message);
			}

			TraceData(true, msg.Data, msg.Size);

			// After an exception, ret still holds 4, so this check also reports that failure.
			if(ret != 0 || bytesWritten != msg.Size) {
				OnTxError("Can't send UPK300 packet over USB");
			}

		}


		/// Reset msgQueue, msg1Mgr and msg2Mgr.
		///
		public override void Flush()
		{
			// The device buffers are flushed only with a valid handle; the base queues are always
			// flushed.
			if (_hSiUSBDevice != 0)
				SLUSBXpressDLL.SI_FlushBuffers(_hSiUSBDevice, 1, 1);
				
			base.Flush();
		}

		#endregion



		/// Receive thread
		///
		private void SiUSBReadThread()
		{
			// One read of at most 64 bytes is made per loop pass.
			byte[] buffer = new byte[64];
			int ReadCount = 0;
			int wTries = 0;
			uint dwNumBytes = 0;
			uint dwOverflow = 0;

			_running = true;

			while (_running)
			{
				// If SI_Close fails, the handle and close flag are kept, but the thread still
				// exits.
				if (_TryClose)
				{
					if (_hSiUSBDevice != 0) {
						SLUSBXpressDLL.SI_FlushBuffers(_hSiUSBDevice, 1, 1);
						int closeTry = SLUSBXpressDLL.SI_Close(_hSiUSBDevice);
						base.Flush();
						if (closeTry == (int)SLUSBXpressDLL.CP210x_DEVICE_STATUS.CP210x_SUCCESS)
						{
							_hSiUSBDevice = 0;
							_TryClose = false;
							base.Close();
						}
					}
					// The thread ends after any close request; a later Open finds it dead and
					// starts a new one.
					_running = false;
					Thread.Sleep(1);
					continue;
				}

				if (_TryOpen)
				{
					if (_hSiUSBDevice == 0)
					{
						if (OpenInsideThread() == true)
						{
							wTries = 0;
							_TryOpen = false;
						}
					}
					else _TryOpen = false;


					// Counts passes while an open is pending; a success resets the count to 0, and
					// it then reaches 1. Five failed passes end the thread with _TryOpen still
					// set.
					wTries++;
					if (5 <= wTries)	_running = false;

					Thread.Sleep(1);
					continue;
				}


				if (_hSiUSBDevice == 0)
				{
					Thread.Sleep(1);
					continue;
				}

				try
				{
					// Reads only when the queue check succeeds and reports waiting bytes.
					if (SLUSBXpressDLL.SI_CheckRXQueue(_hSiUSBDevice, ref dwNumBytes, ref dwOverflow) == (int)SLUSBXpressDLL.CP210x_DEVICE_STATUS.CP210x_SUCCESS && dwNumBytes > 0)
					{
						SLUSBXpressDLL.SI_Read(_hSiUSBDevice, ref buffer[0], 64, ref ReadCount, 0);
						if (ReadCount > 0)
						{
							TraceData(false, buffer, ReadCount);
							OnRxMsg(new PhyMsg(buffer, ReadCount));
						}
					}
				}
				catch (ThreadAbortException) {
					break;
				}
				catch (Exception ex)
				{
					Norberio.Common.Log.TraceException(ex);
					// Any exception other than a thread abort causes the last message to be
					// resent.
					ResendLastMsg();
				}

				TxNoThread();

				Thread.Sleep(1);
				continue;
			}
		}


		/// Find the devices.
		///
        /// <returns> </returns>
        public static string[] FindSiUSBDevices()
		{
			// Also returns null when the device-count call does not succeed.
			if (_loadDriverFailed) return null;

			StringBuilder buffer = new StringBuilder(256);
			int i;
			int numDevs = 0;
            string[] ret = null;

			try
			{
				if (SLUSBXpressDLL.SI_GetNumDevices(ref numDevs) == 
						(int)SLUSBXpressDLL.CP210x_DEVICE_STATUS.CP210x_SUCCESS)
				{
                    ret = new string[numDevs];
					// One StringBuilder is reused for each device's product string.
					for (i=0; i<numDevs; i++) {
						SLUSBXpressDLL.SI_GetProductString(i, buffer, 0);
                        ret[i] = buffer.ToString();
					}
				}
			}
			catch (Exception ex) {
				Norberio.Common.Log.TraceException(ex);
			}
			return ret;
		}

		#region properties

        public override bool IsOpen
        {
            get
            {
                return _hSiUSBDevice != 0;
            }
        }

		/// <summary>
		/// A new index takes effect at the next open and does not reopen the port.
		/// </summary>
		public int SiUsbDevIndex
		{
			get { return _siUsbDevIndex; }
			set { _siUsbDevIndex = value; }
		}

		public static string SilabsDllVer
		{
			get { return _strSilabsDllVer; }
		}

		public static string SilabsDriverVer
		{
			get { return _strSilabsDriverVer; }
		}
		#endregion
	}
}
