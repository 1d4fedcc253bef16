using System;
using System.IO.Ports;
using System.Threading;

namespace Quad
{
	// LcdUsbController - Thread class primarily designed to control -
	//  - LCD Display and USB ports
	
	public class LcdUsbController
	{
		/// <summary>
		/// Settings used to open the port; the parameterless and callback-only constructors use
		/// these defaults, COM1 at 9600 baud, 8 data bits, one stop bit, no parity.
		/// </summary>
		public class SerialConfig
		{
			public string   ComPort  = "COM1";
			public int      BaudRate = 9600;
			public int      DataBits = 8;
			public StopBits stopBits = StopBits.One;
			public Parity   parity   = Parity.None;
		}
		
		/// <summary>
		/// Also true when the serial open failed, because m_bWorkerActive is then never set.
		/// </summary>
		public	bool          isClosed  { get { return !m_bWorkerActive; } }
		
		public	bool displayClock
		{
			get { return ib_showClock; }
			set { ib_showClock = value; }
		}
		
		public	string clockFormat
		{
			get { return is_dateFormat; }
			set { is_dateFormat = value; }
		}
		
		public	bool rotateRTCandName
		{
			get { return ib_rotateName; }
			set { ib_rotateName = value; }
		}
		
		public	string displayName
		{
			get { return is_name; }
			set { is_name = value; }
		}
		
		public	eUsbPort usbSelected
		{
			get { return ii_CurrentSelectedUsb; }
		}

		public enum eUsbPort
		{
			UsbNone  = 0,
			UsbPort1 = 1,
			UsbPort2 = 2,
			UsbPort3 = 3,
			UsbPort4 = 4,
		};
		
		public enum eWorkerState
		{
			CWS_Started       = 0,
			CWS_Terminating   = 1,
			CWS_Terminated    = 2,
			
			CWS_UsbSelected   = 3,

			CWS_SerialConnectionError = 0x41,
		}
		
		public string lastErrorMessage { get { return is_lastErrorMessage; } }
		
		/// <summary>
		/// For USB events obj carries the current eUsbPort; the other events pass null.
		/// </summary>
		public delegate void cb_controllerCallback(eWorkerState signalledState, string StatusMessage, Object obj);
		
		public cb_controllerCallback WorkerStateChangeCallback;
		
		public bool isSerialOpen { get { return ib_isSerialOpen; } }
		
		// Command data
		String LCD_GotoLine1 = "" + (char) 0x01;
		/// <summary>
		/// One-character command strings; LcdWriteLine sends the line-select ones before the text
		/// and ClearScreen sends LCD_CLS.
		/// </summary>
		String LCD_GotoLine2 = "" + (char) 0x02;
		String LCD_CurrOn    = "" + (char) 0x06;
		String LCD_Bell      = "" + (char) 0x07;
		String LCD_BS        = "" + (char) 0x08;
		String LCD_CurrOff   = "" + (char) 0x09;
		String LCD_LF        = "" + (char) 0x0A;
		String LCD_CLS       = "" + (char) 0x0C;
		String LCD_CR        = "" + (char) 0x0D;
		
		/// <summary>
		/// Two-byte commands that _luc_SelectUsbPort writes whole with Write(buffer, 0, 2), one per
		/// eUsbPort value.
		/// </summary>
		byte[] USBChan1On = { 0x80, 0x01 };
		byte[] USBChan2On = { 0x80, 0x02 };
		byte[] USBChan3On = { 0x80, 0x04 };
		byte[] USBChan4On = { 0x80, 0x08 };
		byte[] USBAllOff  = { 0x80, 0x00 };

		byte[] TwelveVoltsMess        = new byte[2];
		byte[] TwelveVoltsChan1On     = { 0x01 };
		byte[] TwelveVoltsChan2On     = { 0x02 };
		byte[] TwelveVoltsChan3On     = { 0x04 };
		byte[] TwelveVoltsChan4On     = { 0x08 };
		byte[] TwelveVoltsAllOff      = new byte[1];

		/// <summary>
		/// Written just before the matching USB command for the same port.
		/// </summary>
		byte[] LEDAllOff  = { 0x82, 0x00 };
		byte[] LED1On     = { 0x82, 0x01 };
		byte[] LED2On     = { 0x82, 0x02 };
		byte[] LED3On     = { 0x82, 0x04 };
		byte[] LED4On     = { 0x82, 0x08 };

		// Working data
		
		SerialPort pSerial;

		/// <summary>
		/// Set only by the constructor and cleared at worker exit; every write helper checks it
		/// first and returns false when it is clear.
		/// </summary>
		bool ib_isSerialOpen = false;
		
		// HOST CONFIGURABLE MEMBERS /////////////////////////////////////////
		SerialConfig ix_SerialConfig = new SerialConfig();
		
		/// <summary>
		/// Current is the port the worker last switched to; New is the pending request from
		/// SelectUsbPort. Both are read and written under m_ControlMutex.
		/// </summary>
		eUsbPort ii_CurrentSelectedUsb = eUsbPort.UsbNone;
		eUsbPort ii_NewSelectedUsb     = eUsbPort.UsbNone;
		
		bool ib_showClock = true;
		bool ib_rotateName = false;
		
		string is_name    = "Harvester"; // 9-Chars
		/// <summary>
		/// Passed to DateTime.ToString, so an invalid format makes LCD_DisplayDate fail and store
		/// the exception message.
		/// </summary>
		string is_dateFormat = "yyyy-MM-dd HH:mm:ss";
		
		// HOST CONFIGURABLE MEMBERS /////////////////////////////////////////
		
		string is_LCD_line1 = "                    ";
		/// <summary>
		/// Holds the text queued by WriteToLcd until the worker replaces it with the padded
		/// 20-character version.
		/// </summary>
		string is_LCD_line2 = "                    ";
		
		// Worker members
		Thread m_WorkerThread;
		bool   m_bWorkerActive = false;
		bool   m_bTerminateRequested = false;
		
		/// <summary>
		/// m_Terminate asks the worker to stop; m_TerminateD is set by the worker once it has
		/// stopped.
		/// </summary>
		ManualResetEvent m_Terminate  = new ManualResetEvent(false);
		ManualResetEvent m_TerminateD = new ManualResetEvent(false);
				
		ManualResetEvent m_LcdCommand = new ManualResetEvent(false);
		/// <summary>
		/// Guards is_LCD_line2, both USB selection fields and the resetting of m_LcdCommand and
		/// m_UsbCommand.
		/// </summary>
		Mutex  m_ControlMutex = new Mutex();
		
		ManualResetEvent m_UsbCommand = new ManualResetEvent(false);
		
		String is_lastErrorMessage = "";
		
		public LcdUsbController()
		{ 
			_LcdUsbController(new SerialConfig());
		}
		
		public LcdUsbController(cb_controllerCallback callback)
		{ 
			// The callback is added before the port is opened so that an open failure can reach
			// it.
			WorkerStateChangeCallback += callback;

			_LcdUsbController(new SerialConfig());
		}

		public LcdUsbController(SerialConfig aSerialConfig)
		{ 
			_LcdUsbController(aSerialConfig);
		}

		public LcdUsbController(SerialConfig aSerialConfig, cb_controllerCallback callback)
		{
			WorkerStateChangeCallback += callback;
			
			_LcdUsbController(aSerialConfig);
		}

		/// <summary>
		/// The port's failure leaves the object with no worker; isSerialOpen and lastErrorMessage
		/// show why.
		/// </summary>
		void _LcdUsbController(SerialConfig aSerialConfig)
		{
			ix_SerialConfig = aSerialConfig;
			
			pSerial = new SerialPort();

			pSerial.PortName = ix_SerialConfig.ComPort;
			pSerial.BaudRate = ix_SerialConfig.BaudRate;
			pSerial.DataBits = ix_SerialConfig.DataBits;
			pSerial.Parity   = ix_SerialConfig.parity;
			pSerial.StopBits = ix_SerialConfig.stopBits;
			
			try
			{
				pSerial.Open();
				ib_isSerialOpen = true;
			}
			catch(Exception e)
			{
				is_lastErrorMessage = e.Message;
				ib_isSerialOpen = false;
				
				if(WorkerStateChangeCallback != null)
				{
					WorkerStateChangeCallback(
						eWorkerState.CWS_SerialConnectionError,
						"LcdUsb Controller Unable to open Serial " + pSerial.PortName + " : " + is_lastErrorMessage,
						null
					);
				}	
				
				return;
			}
			
			// Worker Thread
			m_WorkerThread = new Thread(_LcdUsbControllerWorker);
			m_WorkerThread.SetApartmentState(ApartmentState.MTA);
		
			// Set before Start so that isClosed and shutdown see an active worker at once.
			m_bWorkerActive    = true;
			m_bTerminateRequested = false;
			m_WorkerThread.Start();
		}
		
		/// <summary>
		/// Blocks until the worker has finished, as shutdown(true) does.
		/// </summary>
		~LcdUsbController()
		{
			shutdown(true);
		}

		// Returns true if the worker thread has terminated.
		public bool shutdown(bool bWait)
		{
			// Returns true at once when no worker is running, including after a failed open.
			if (!m_bWorkerActive) // Already Terminated
				return true;
			
			// If we are not already in progress of terminating then trigger termination
			if (!m_bTerminateRequested)
			{
				m_bTerminateRequested = true;
				m_Terminate.Set();
			}

			// Should we wait for thread to terminate or should we ignore and allow cleanup in the background
			if (bWait)
			{
				WaitHandle[] TimeoutWait = { m_TerminateD };

				// Polls every second until the worker sets m_TerminateD; this branch always
				// returns true.
				while (m_bWorkerActive)
				{
					int ret = WaitHandle.WaitAny(TimeoutWait, TimeSpan.FromSeconds(1), false);

					switch (ret)
					{
						case 0: // Worker Terminated
                            m_bWorkerActive = false;
                            break;
						case WaitHandle.WaitTimeout: // Timed out
							break;
					}
				}

				return true;

			} else { // Determine if thread has terminated or not

				return (!m_bWorkerActive);
			}
		}
		
		/// <summary>
		/// Thread body: draws the initial screen, then serves events until a terminate is
		/// requested, then closes the port.
		/// </summary>
		void _LcdUsbControllerWorker(Object obj)
		{
			m_bWorkerActive    = true;
			m_bTerminateRequested = false;
			
			// ClearScreen pauses 500 ms so the display is ready before the date is written.
			ClearScreen();
			LCD_DisplayDate();
			
			WaitHandle[] EventsToWaitFor = { m_Terminate, m_LcdCommand, m_UsbCommand };
			
			m_bWorkerActive = true;

			if (WorkerStateChangeCallback != null)
			{
				WorkerStateChangeCallback(
					eWorkerState.CWS_Started,
					"LcdUsb Controller Worker Thread Started",
					null
				);
			}
			
			while (m_bWorkerActive && !m_bTerminateRequested)
			{
				// The one-second timeout is what drives the clock refresh.
				int ind = WaitHandle.WaitAny(EventsToWaitFor, TimeSpan.FromSeconds(1), false);

				switch (ind)
				{
					case WaitHandle.WaitTimeout: // Timed out
						
						if (ib_showClock)
							LCD_DisplayDate();
						break;
					
					// TERMINATE ///////////////////////////////////////////////	
					case 0:
						// Ends the loop after this pass.
						m_bTerminateRequested = true;
						
						Console.WriteLine("_LcdUsbControllerWorker Terminate Requested");
						
						if (WorkerStateChangeCallback != null)
						{
							WorkerStateChangeCallback(
								eWorkerState.CWS_Terminating,
								"Terminating LcdUsb Controller Worker Thread",
								null
							);
						}

						break;
					// LCD_COMMAND - LCD_COMMAND - LCD_COMMAND - LCD_COMMAND - LCD_COMMAND	
					case 1:
						m_ControlMutex.WaitOne();
						LcdWriteLine(is_LCD_line2,2);
						// Resetting while the mutex is still held means a WriteToLcd call can only
						// set the event after this reset, so its message is never lost.
						m_LcdCommand.Reset();
						m_ControlMutex.ReleaseMutex();

						Console.WriteLine("_LcdUsbControllerWorker LCD Message : " + is_LCD_line2);
						break;
					// USB COMMAND - USB COMMAND - USB COMMAND - USB COMMAND - USB COMMAND
					case 2: // USBCMD - USBCMD - USBCMD - USBCMD - USBCMD - USBCMD - USBCMD - USBCMD
						
						m_ControlMutex.WaitOne();
						bool lb_switched = true;

						// No need to do Select if it's already selected.
						if ( (ii_CurrentSelectedUsb != ii_NewSelectedUsb) || 
							  (ii_NewSelectedUsb == eUsbPort.UsbNone) )
						{
							lb_switched = _luc_SelectUsbPort(ii_NewSelectedUsb);
						}
						
						// nothing switched : the current port stays
						if (!lb_switched)
							ii_NewSelectedUsb = ii_CurrentSelectedUsb;
						ii_CurrentSelectedUsb = ii_NewSelectedUsb;
						
						m_UsbCommand.Reset();
						
						m_ControlMutex.ReleaseMutex();
						
						Console.WriteLine("_LcdUsbControllerWorker USB Select Requested " + ii_CurrentSelectedUsb.ToString());

						if (WorkerStateChangeCallback != null)
						{
							WorkerStateChangeCallback(
								lb_switched ? eWorkerState.CWS_UsbSelected : eWorkerState.CWS_SerialConnectionError,
								"USB Port " + ii_CurrentSelectedUsb.ToString() + (lb_switched ? " selected" : " kept, select failed : " + is_lastErrorMessage),
								ii_CurrentSelectedUsb
							);
						}
						break;
				}
			}
			
			if (ib_isSerialOpen)
			{
				pSerial.Close();
				ib_isSerialOpen = false;
			}

			m_bWorkerActive    = false;
			m_bTerminateRequested = false;
			
			// Set only after the flags are cleared so a waiting shutdown sees a finished worker.
			m_TerminateD.Set();
			
			if (WorkerStateChangeCallback != null)
			{
				WorkerStateChangeCallback(
					eWorkerState.CWS_Terminated,
					"Terminated LcdUsb Controller Worker Thread",
					null
				);
			}
		}

		public bool WriteToLcd(string LcdInfoMessage)
		{
			m_ControlMutex.WaitOne();
			
			is_LCD_line2 = LcdInfoMessage;
			
			m_LcdCommand.Set();
			
			m_ControlMutex.ReleaseMutex();
			
			return true;
		}

		/// <summary>
		/// Returns true only when a new request is queued. Example: current Port1, request Port1
		/// gives false; pending Port2, request Port2 again gives false; UsbNone is always queued.
		/// </summary>
		public bool SelectUsbPort(eUsbPort portToSelect)
		{
			m_ControlMutex.WaitOne();
			
			if ( (portToSelect != ii_CurrentSelectedUsb) ||
				  (portToSelect == eUsbPort.UsbNone) )
			
			{
				if( (portToSelect != ii_NewSelectedUsb) ||
					 (portToSelect == eUsbPort.UsbNone) )
				{
					ii_NewSelectedUsb = portToSelect;
					m_UsbCommand.Set();
					m_ControlMutex.ReleaseMutex();
					return true;
				} else {
					m_ControlMutex.ReleaseMutex();
					return false;
				}
			} else {
				m_ControlMutex.ReleaseMutex();
				return false;
			}
		}
		
		bool LCD_DisplayDate()
		{
			String is_display;
			
			try
			{
				is_display = DateTime.Now.ToString(is_dateFormat);
			}
			catch(Exception e)
			{
				is_lastErrorMessage = e.Message;
				return false;
			}

			try
			{
				LcdWriteLine(is_display, 1);
				return true;
			}
			catch(Exception e)
			{
				is_lastErrorMessage = e.Message;
				return false;
			}
		}
		
		/// <summary>
		/// Example: "Harvester" (9 chars) gets 11 spaces to reach 20; a 25-char string keeps its
		/// first 20.
		/// </summary>
		private string _PadStringTo20Char(string srcLine)
		{
			if (srcLine.Length > 20)
				return srcLine.Substring(0, 20);
			else
				return srcLine.PadRight(20, ' ');
		}

		/// <summary>
		/// Only line numbers 1 and 2 are written; any other value returns false before anything is
		/// sent.
		/// </summary>
		bool LcdWriteLine(string a_message, int lineNo)
		{
			String LCD_Message;
			
			if (!ib_isSerialOpen)
				return false;
				
			LCD_Message = _PadStringTo20Char(a_message);
			
			// Before we start ensure all fields are 20 chars.
			if (lineNo == 1)
				is_LCD_line1 = LCD_Message;
			else if (lineNo == 2)
				is_LCD_line2 = LCD_Message;
			else
				return false;
			
			try
			{
				if (lineNo == 1) {
					pSerial.Write(LCD_GotoLine1 + ((char)0)+((char)1));
					// Pauses 150 ms between the line-select command and the text.
					Thread.Sleep(150);
					pSerial.Write(is_LCD_line1);
					
				} else {
					pSerial.Write(LCD_GotoLine2 + ((char)0)+((char)1));
					Thread.Sleep(150);
					pSerial.Write(is_LCD_line2);
				}
				
				return true;
				
			}
			catch(Exception e)
			{
				is_lastErrorMessage = e.Message;
				return false;
			}
		}
		
		bool ClearScreen()
		{
			if (!ib_isSerialOpen)
				return false;
			
			// Clear screen, then wait 500ms
			try
			{
				pSerial.Write(LCD_CLS);
				Thread.Sleep(500);
				return true;
			}
			catch(Exception e)
			{
				is_lastErrorMessage = e.Message;
				return false;
			}
		}
		
		/// <summary>
		/// Sends the LED command, then the USB command, for the given port. A value outside the
		/// enum writes no LED command and returns false at the second switch.
		/// </summary>
		bool _luc_SelectUsbPort(eUsbPort PortNo)
		{
			if (!ib_isSerialOpen)
			{
				Console.WriteLine("luc_SelectUsbPort(" + PortNo.ToString() + ") SerialNotOpen");
				return false;
			}
			
			try
			{
				switch (PortNo)
				{
					case eUsbPort.UsbNone: pSerial.Write(LEDAllOff,0,2); break;
					case eUsbPort.UsbPort1: pSerial.Write(LED1On,0,2); break; 
					case eUsbPort.UsbPort2: pSerial.Write(LED2On,0,2); break; 
					case eUsbPort.UsbPort3: pSerial.Write(LED3On,0,2); break; 
					case eUsbPort.UsbPort4: pSerial.Write(LED4On,0,2); break; 
				}
				switch (PortNo)
				{
					// Currently assigns USB Port to Channels 1-4
					case eUsbPort.UsbNone:  pSerial.Write(USBAllOff,0,2);  break;
					case eUsbPort.UsbPort1: pSerial.Write(USBChan1On,0,2); break;
					case eUsbPort.UsbPort2: pSerial.Write(USBChan2On,0,2); break;
					case eUsbPort.UsbPort3: pSerial.Write(USBChan3On,0,2); break;
					case eUsbPort.UsbPort4: pSerial.Write(USBChan4On,0,2); break;
					
					default:
						return false;
				}

				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine("luc_SelectUsbPort(" + PortNo.ToString() + ") ERR = " + e.Message);
				is_lastErrorMessage = e.Message;
				return false;
			}
		}
	}
}
