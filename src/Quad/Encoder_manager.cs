/*
 * Runs one background worker thread that carries out commands for up to four attached encoders,
 * one command at a time. Public methods such as connect, scan, downloadSelected and deleteItem
 * check the channel state, queue an emCommand and return at once. The worker takes each command
 * off the queue and runs it against the ix_encoders slot it resolves, usually the selected
 * channel. Results and progress go back to the caller only through managerStatusCallback, as an
 * eWorkerState, a message and an optional payload. USB changes come in through usbConnected, which
 * sets m_UsbSignal so the worker's connect and disconnect waits can end early; shutdown sets
 * m_Terminate and waits for m_TerminateD.
 */
using System;
using System.Threading;
using PelnoVo;

namespace Quad
{
	public class Encoder_manager
	{
		/// <summary>
		/// Signature of managerStatusCallback; obj is a command-specific payload: an emProgress for
		/// copy and delete events, a countdown or fixed step number for connect and disconnect
		/// progress, a file count for scans, a TransferResult for copy schedule errors, or null.
		/// </summary>
		public delegate void cb_emCallback(eWorkerState signalledState, string StatusMessage, object obj);		
		
		/// <summary>
		/// Filled by the public request methods and drained one item per wake-up by the worker; its
		/// Subscribe handle is the second handle in the worker's main wait.
		/// </summary>
		private PelnoVo.ZenbetecFifoQueue m_QueueCommand = new PelnoVo.ZenbetecFifoQueue();
		/// <summary>
		/// Held only for short reads and writes of the USB and channel fields and around queue Get;
		/// it is never held across a call into an encoder.
		/// </summary>
		private Mutex m_ControlMutex = new Mutex();
		/// <summary>
		/// Set by shutdown; it sits at index 0 in every worker WaitAny, and WaitAny reports the
		/// lowest signalled index, so termination wins over a queued command or USB signal that is
		/// set at the same time.
		/// </summary>
		private ManualResetEvent m_Terminate = new ManualResetEvent(false);
		/// <summary>
		/// Set by the worker as one of its last exit steps; shutdown and the finaliser poll it to
		/// know the thread is gone.
		/// </summary>
		private ManualResetEvent m_TerminateD = new ManualResetEvent(false);
		/// <summary>
		/// Manual-reset event set by every usbConnected call and reset by the worker before a
		/// connect or disconnect wait, when USB is not yet in the state being waited for, so only a
		/// later USB report ends that wait.
		/// </summary>
		private ManualResetEvent m_UsbSignal = new ManualResetEvent(false);
		/// <summary>
		/// Slot i holds encoder id i+1; slots start null and commands index them without a null
		/// check, so attachEncoder must be called for an id before any command that uses it is
		/// queued.
		/// </summary>
		private Encoder_73fifty[] ix_encoders;
		/// <summary>
		/// Last USB state given to usbConnected, or forced to true when the connect wait times out.
		/// </summary>
		private bool m_usbStateConnected = false;
		/// <summary>
		/// Drive passed to usbConnected; disconnect ejects it and then clears it, and an empty
		/// value skips the eject step.
		/// </summary>
		private string m_usbDriveLetter = "";
		/// <summary>
		/// One-based encoder id chosen by connect; 0 means no channel, and a completed or timed-out
		/// disconnect sets it back to 0.
		/// </summary>
		private int ii_channelSelected = 0;
		/// <summary>
		/// True only after the worker's Connect call succeeds; cleared by a failed connect, by
		/// disconnect and by usbConnected.
		/// </summary>
		private bool m_encoderStateConnected = false;
		/// <summary>
		/// True while the worker refreshes the file list; disconnect refuses to queue while it is
		/// set, and a second scan that finds it set is reported as failed.
		/// </summary>
		private bool m_encoderStateScanning = false;
		/// <summary>
		/// Kind flag for the current copy or delete, true for video and false for image; it picks
		/// both the encoder method and the callback states that are sent.
		/// </summary>
		private bool m_encoderStateCopyDelVideo = false;
		/// <summary>
		/// Cap on videos copied in one copy schedule run; 0 or a negative value means the built-in
		/// limit of 9999.
		/// </summary>
		private int m_encoderMaxFileCopy = 0;
		public int maxFileCopyPerSession {
			get { return m_encoderMaxFileCopy; }
			set { m_encoderMaxFileCopy=value; }
		}	
		/// <summary>
		/// Reads 0 from the moment connect queues a request until the worker finishes that connect
		/// attempt, whether it succeeds or fails.
		/// </summary>
		public int selectedChannel {
			get { if (!ib_channelSelectPending) return ii_channelSelected; return 0; }
		}
		public bool isEncConnected {
			get { return m_encoderStateConnected; }
		}
		public bool isChannelChangePending {
			get { return ib_channelSelectPending; }
		}
		
		/// <summary>
		/// Set by connect when it queues and cleared by the worker in every outcome of the connect
		/// wait except termination, so only one connect can be outstanding.
		/// </summary>
		private bool ib_channelSelectPending = false;
		
		/// <summary>
		/// Reason the last guarded request method returned false; it is reset to empty whenever one
		/// of them queues a command.
		/// </summary>
		private string is_lastErrorMessage = "";
		public string LastErrorMessage {
			get { return is_lastErrorMessage; }
		}
		
		/// <summary>
		/// Indexes by the one-based channel, so channel 3 gives ix_encoders[2]; returns null
		/// whenever the encoder is not marked connected.
		/// </summary>
		public Encoder_73fifty getSelectedEncoder {
			get { if (m_encoderStateConnected) return ix_encoders[ii_channelSelected-1]; return null; }
		}
		
		/// <summary>
		/// An id outside 1 to MAX_ENCODERS, such as 0 or 5, falls back to slot 0 instead of
		/// failing, and the slot may still be null.
		/// </summary>
		public Encoder_73fifty getManagedEncoder(int encId)
		{
			if (encId > 0 && encId <= MAX_ENCODERS) return ix_encoders[encId-1];
			return ix_encoders[0];
		}
		
		/// <summary>
		/// The managerStatusCallback provides all the information from the encoder and usb state machines to the calling thread
		/// </summary>
		public cb_emCallback managerStatusCallback;
		
		/// <summary>
		/// True from initialisation until the worker exits or processes QUIT; shutdown and the
		/// finaliser poll it.
		/// </summary>
		private bool m_bWorkerActive = false;
		/// <summary>
		/// Set by shutdown or by the worker when it sees m_Terminate; it ends the main loop and
		/// both USB wait loops.
		/// </summary>
		private bool m_bTerminateRequested = false;
		
		/// <summary>
		/// The worker starts inside this constructor, so a callback added afterwards misses any
		/// event raised before it was attached, such as CWS_Started.
		/// </summary>
		public Encoder_manager ()
		{
			_encoderManagerInitialise();
		}

		public Encoder_manager (cb_emCallback callback)
		{
			// Adding the callback before initialising lets it receive the worker's CWS_Started
			// event.
			managerStatusCallback += callback;
			_encoderManagerInitialise();
		}

		/// <summary>
		/// Called once from each constructor: builds an empty encoder table, empties the queue and
		/// starts the worker thread.
		/// </summary>
		private void _encoderManagerInitialise()
		{
			ix_encoders = new Encoder_73fifty[MAX_ENCODERS];
			for (int i=0; i<MAX_ENCODERS; i++) ix_encoders[i] = null;
			m_QueueCommand.Clear();			// remove all commands;
			m_WorkerThread = new Thread(this._EncoderManagerWorker);
			// Apartment state can only be set before Start, which is why this line comes before
			// the thread is started.
			m_WorkerThread.SetApartmentState(ApartmentState.MTA);
			m_bWorkerActive = true;
			m_bTerminateRequested = false;
			m_WorkerThread.Start();
		}

		/// <summary>
		/// Highest valid one-based encoder id and the size of ix_encoders.
		/// </summary>
		public const int MAX_ENCODERS=4;
		Thread m_WorkerThread;
		
		/// <summary>
		/// The manager callback handles the device -> managerStatusCallback transformation, converting all the
		/// device status messages+details into a manager message. 
		/// </summary>
		
		void _encProgressHandler(int aEncId, string aFromFilename, string aToFilename, bool isVideo, long pSize, long aTransferred)
		{
			// Subscribed to each encoder's progressCallback by attachEncoder; it wraps the raw
			// counts in an emProgress, whose percentage for 250 of 1000 bytes is 25.0, and sends a
			// video or image progress state by isVideo.
			if (managerStatusCallback != null)
			{
				emProgress progress = new emProgress(aEncId, aFromFilename, isVideo, aToFilename, pSize, aTransferred);
				if (isVideo) {
					// Message reads as the source name followed by the transferred and total
					// counts, for example copied 250/1000.
					managerStatusCallback(eWorkerState.E7350_VideoCopyProgress, aFromFilename+" copied "+aTransferred.ToString()+"/"+pSize.ToString(), progress);
				} else {
					managerStatusCallback(eWorkerState.E7350_ImageCopyProgress, aFromFilename+" copied "+aTransferred.ToString()+"/"+pSize.ToString(), progress);					
				}
			}				
		}

		/// <summary>
		/// Worker thread that processes the queued manager commands.
		/// </summary>
		/// INTERNAL - use the managerStatusCallback to get status
		
		void _EncoderManagerWorker(object obj)
		{
			// Reassigned by every command that uses them before they are read, so nothing carries
			// over from an earlier command.
			int encoderId = 0;
			int encIx = 0;
			m_bWorkerActive = true;
			m_bTerminateRequested = false;
			string sfile,tfile;
			int r;

			// Index order matches the switch below: 0 is termination, 1 is the queue's handle.
			WaitHandle[] TerminateHandles = { m_Terminate, m_QueueCommand.Subscribe() };

			m_bWorkerActive = true;
			if (managerStatusCallback != null)
			{
				managerStatusCallback(eWorkerState.CWS_Started, "Encoder Manager Worker Thread Started", null);
			}

			while (m_bWorkerActive && !m_bTerminateRequested)
			{
	    		// The one-second timeout lets the loop re-check m_bWorkerActive and
	    		// m_bTerminateRequested, which QUIT and the USB wait loops change without
	    		// signalling any handle here.
	    		r = WaitHandle.WaitAny(TerminateHandles,
                      			       TimeSpan.FromSeconds(1), false);
				if (r==WaitHandle.WaitTimeout) {
					continue;
				}
				switch (r) {
				case 0:
					// Setting the flag ends the loop; the CWS_Terminated event is raised after the
					// loop, so callers see Terminating and then Terminated.
					m_bTerminateRequested = true;
					Console.WriteLine("_EncoderManagerWorker Terminate Requested");
					if (managerStatusCallback != null)
					{
						managerStatusCallback(eWorkerState.CWS_Terminating, "Terminating Encoder Manager Worker Thread ", null);
					}
					break;
				case 1:
					// A null result, when nothing is queued or the item is not an emCommand, is
					// logged and the wake-up is skipped.
					m_ControlMutex.WaitOne();
					emCommand ecmd = m_QueueCommand.Get() as emCommand;
					m_ControlMutex.ReleaseMutex();
					if (null == ecmd) 
					{
						Console.WriteLine("_EncoderManagerWorker COMMAND : Error null command");
						break;					
					}
					Console.WriteLine("_EncoderManagerWorker COMMAND : {0}", ecmd._command.ToString());
					switch (ecmd._command) {
					// CONNECT: waits about 45 seconds for a USB report and then connects to the
					// encoder anyway.
					case emQueueCommand.EM_CMD_CONNECT:
						encoderId = ecmd._intArg;
						// Zero-based slot, so id 2 uses ix_encoders[1].
						encIx = encoderId-1;
						m_ControlMutex.WaitOne();
						// With USB already connected no reset is done; the wait then either sees a
						// signal left set or times out with USB connected, and in both cases the
						// else branch connects within about a second.
						if (!m_usbStateConnected) m_UsbSignal.Reset();
						m_ControlMutex.ReleaseMutex();
						WaitHandle[] usbEvents = { m_Terminate, m_UsbSignal };
						int usbconnectw = 45;			// wait for usb connect for 45 seconds, connect anyway if it doesn't show, some devices take ages to connect
						while (!m_bTerminateRequested)
						{
							// Decremented before each one-second wait, so the 45th timeout brings
							// it to 0 and triggers the forced connect, about 45 seconds in.
							usbconnectw--;
							r = WaitHandle.WaitAny(usbEvents,
	                      			       TimeSpan.FromSeconds(1), false);
							// Termination during the wait leaves ib_channelSelectPending set,
							// since neither connect branch runs.
							if (r==0) {
								// terminate
								m_bTerminateRequested = true;
								Console.WriteLine("_EncoderManagerWorker Terminate Requested");
								if (managerStatusCallback != null)
								{
									managerStatusCallback(eWorkerState.CWS_Terminating, "Terminating Encoder Manager Worker Thread ", null);
								}
								break;
							} else if (r==WaitHandle.WaitTimeout && !m_usbStateConnected) {
								// wait for usb semi-forever (45s)
								if (usbconnectw<=0) {
									// Timeout branch: USB is marked connected so a later
									// disconnect takes the eject and wait path.
									m_usbStateConnected = true;
									Console.WriteLine("_EncoderManagerWorker CONNECT : timed out *ASSUMING* connected encId{0}", encoderId);
									if (managerStatusCallback != null)
									{
										// Payload here is the spent countdown, 0 or below.
										managerStatusCallback(eWorkerState.E7350_ConnectProgress, "73fifty TIMEOUT waiting for USB connect signal", usbconnectw);
									}
									// Connect's result alone decides Connected or ConnectFailed;
									// both outcomes clear the pending flag so a new connect can be
									// queued.
									if (ix_encoders[encIx].Connect(true))
									{
										ib_channelSelectPending = false;
										m_encoderStateConnected = true;
										Console.WriteLine("_EncoderManagerWorker CONNECT : OK EncID{0}", encoderId);
										if (managerStatusCallback != null)
											managerStatusCallback(eWorkerState.E7350_Connected, "73fifty connected OK", null);
									}
									else
									{
										ib_channelSelectPending = false;
										m_encoderStateConnected = false;
										Console.WriteLine("_EncoderManagerWorker CONNECT : Failed EncID {0}", encoderId);
										if (managerStatusCallback != null)
											managerStatusCallback(eWorkerState.E7350_ConnectFailed, "73fifty device failed to respond to direct connect (usb connected TIMEOUT)", null);						
									}
									// Leaves the wait loop only; the break after the loop ends the
									// switch case.
									break;
								} else {
									// Sent once per second while waiting, with payload 44, 43 and
									// so on down to 1.
									Console.WriteLine("_EncoderManagerWorker CONNECT : waiting {0}", usbconnectw);
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_ConnectProgress, "73fifty connecting "+usbconnectw.ToString(), usbconnectw);
									}
								}
							} else {
								// Reached when m_UsbSignal fires, or on a timeout while USB is
								// already marked connected.
								m_usbStateConnected = true;
								if (ix_encoders[encIx].Connect(true))
								{
									ib_channelSelectPending = false;
									m_encoderStateConnected = true;
									Console.WriteLine("_EncoderManagerWorker CONNECT : OK EncId {0}",encoderId);
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_Connected, "73fifty connected OK", null);
								}
								else
								{
									ib_channelSelectPending = false;
									m_encoderStateConnected = false;
									Console.WriteLine("_EncoderManagerWorker CONNECT : Failed");
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_ConnectFailed, "73fifty device failed to respond to direct connect (usb connected OK)", null);						
								}
								// Leaves the wait loop after a single connect attempt.
								break;
							}
						}
						break;
					// DISCONNECT: detaches the driver, ejects the USB drive if one is known, then
					// waits about 30 seconds for USB to be reported gone.
					case emQueueCommand.EM_CMD_DISCONNECT:
						encoderId = ecmd._intArg;
						encIx = encoderId-1;
						m_ControlMutex.WaitOne();
						// Reset only while USB is marked connected, so the wait below needs a
						// fresh usbConnected call; with USB already down the wait finishes within
						// about a second.
						if (m_usbStateConnected) m_UsbSignal.Reset();
						m_ControlMutex.ReleaseMutex();
						// send the disconnect command to the driver
						Console.WriteLine("_EncoderManagerWorker DISCONNECT : disconnecting driver");
						if (managerStatusCallback != null)
						{
							// Fixed step payloads: 90 driver disconnect, 80 eject start, 81 eject
							// failed or threw, 82 eject succeeded.
							managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty disconnecting driver", 90);
						}
						// Disconnect's return value is not checked; the encoder is marked
						// disconnected in all cases.
						ix_encoders[encIx].Disconnect(true);
						m_encoderStateConnected = false;
						// eject the device now
						Console.WriteLine("_EncoderManagerWorker DISCONNECT : ejecting USB");
						if (managerStatusCallback != null)
						{
							managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty ejecting USB", 80);
						}
						// Any exception from usbEject is caught and sent as step 81; the drive is
						// cleared afterwards either way, so a repeat disconnect skips the eject.
						if (m_usbDriveLetter != "")
						{
							try
							{
								usbEject ej = new usbEject(m_usbDriveLetter);
								if (!ej.isUsbEjected)
								{
									Console.WriteLine("_EncoderManagerWorker DISCONNECT : eject USB failed");
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty eject USB failed", 81);
									}
								}
								else
								{
									Console.WriteLine("_EncoderManagerWorker DISCONNECT : eject USB OK");
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty eject USB OK", 82);
									}
								}
							} catch (Exception e) {
								Console.WriteLine("_EncoderManagerWorker DISCONNECT : eject USB ERR : "+e.Message);
								if (managerStatusCallback != null)
								{
									managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty eject USB ERR"+e.Message, 81);
								}
							}
							m_usbDriveLetter = "";							
						}		
						usbEvents = new WaitHandle[] { m_Terminate, m_UsbSignal };
						// Counts down the same way as the connect wait, so the timeout branch runs
						// on the 30th one-second timeout.
						int usbdisconnectw = 30;
						while (!m_bTerminateRequested)
						{
							usbdisconnectw--;
							r = WaitHandle.WaitAny(usbEvents,
	                      			       TimeSpan.FromSeconds(1), false);
							if (r==0) {
								// terminate
								m_bTerminateRequested = true;
								Console.WriteLine("_EncoderManagerWorker Terminate Requested");
								if (managerStatusCallback != null)
								{
									managerStatusCallback(eWorkerState.CWS_Terminating, "Terminating Encoder Manager Worker Thread ", null);
								}
								break;
							} else if (r==WaitHandle.WaitTimeout && m_usbStateConnected) {
								// wait for usb disconnect semi-forever
								if (usbdisconnectw<=0) {
									// Timeout branch: treats USB as removed and clears the
									// channel, reporting E7350_Disconnected exactly as the
									// signalled branch does.
									ib_channelSelectPending = false;
									m_usbStateConnected = false;
									ii_channelSelected = 0;
									Console.WriteLine("_EncoderManagerWorker DISCONNECT : timed out");
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty TIMEOUT waiting for USB disconnect signal", usbdisconnectw);
									}
									Console.WriteLine("_EncoderManagerWorker DISCONNECT : ASSUMED OK");
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_Disconnected, "73fifty disconnected OK", null);
									}
									break;
								} else {
									Console.WriteLine("_EncoderManagerWorker DISCONNECT : waiting {0}", usbdisconnectw);
									if (managerStatusCallback != null)
									{
										managerStatusCallback(eWorkerState.E7350_DisconnectProgress, "73fifty disconnecting "+usbdisconnectw.ToString(), usbdisconnectw);
									}
								}
							} else {
								// Clearing the channel to 0 is what lets connect choose any id
								// next, since connect only refuses the current channel or a
								// pending connect.
								ib_channelSelectPending = false;
								m_usbStateConnected = false;
								ii_channelSelected = 0;
								Console.WriteLine("_EncoderManagerWorker DISCONNECT : OK");
								if (managerStatusCallback != null)
								{
									managerStatusCallback(eWorkerState.E7350_Disconnected, "73fifty disconnected OK", null);
								}
								break;
							}
						}
						break;
					// SCAN: refreshes the file lists of the selected channel; scan() queues no id,
					// so the channel is the only source.
					case emQueueCommand.EM_CMD_SCAN:
						if (m_encoderStateScanning) {
							Console.WriteLine("_EncoderManagerWorker SCAN : Failed : encoderID out of range");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_FileListFailed, "73fifty encoderID out of range", null);
							}
							break;
						}
						m_ControlMutex.WaitOne();
						// Channel read and scanning flag set while holding the control mutex.
						encoderId = ii_channelSelected;
						encIx = encoderId-1;
						// With no channel, for example 0 after a disconnect, the scan is reported
						// as FileListFailed.
						if (encoderId<1 || encoderId>MAX_ENCODERS) {
							m_encoderStateScanning = false;
							m_ControlMutex.ReleaseMutex();
							Console.WriteLine("_EncoderManagerWorker SCAN : Failed : encoderID out of range {0}", encoderId);
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_FileListFailed, "73fifty encoderID out of range", null);
							}
							break;
						}
						m_encoderStateScanning = true;
						m_ControlMutex.ReleaseMutex();
						// do the scan
						Console.WriteLine("_EncoderManagerWorker SCAN : 73fifty file refresh started");
						if (managerStatusCallback != null)
						{
							// The Loading payload is the image plus video count before the
							// refresh; the Loaded payload is the count after it.
							int fileCount = ix_encoders[encIx].imageFileList.Count+ix_encoders[encIx].videoFileList.Count;
							managerStatusCallback(eWorkerState.E7350_FileListLoading, "73fifty file refresh started", fileCount);
						}
						// The scanning flag is cleared on both outcomes, so a failed refresh does
						// not block later disconnects.
						if (ix_encoders[encIx].RefreshFileList()) {
							int fileCount = ix_encoders[encIx].imageFileList.Count+ix_encoders[encIx].videoFileList.Count;
							m_encoderStateScanning = false;
							Console.WriteLine("_EncoderManagerWorker SCAN : 73fifty file refresh successful {0} files found", fileCount);
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_FileListLoaded, "73fifty file refresh successful", fileCount);
							}
						} else {
							m_encoderStateScanning = false;
							Console.WriteLine("_EncoderManagerWorker SCAN : Failed");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_FileListFailed, "73fifty file refresh failed", null);
							}
						}
						break;
					// COPY: transfers one file from the selected channel; the id stored in the
					// command is not read here.
					case emQueueCommand.EM_CMD_COPY:
						m_ControlMutex.WaitOne();
						encoderId = ii_channelSelected;
						encIx = encoderId-1;
						sfile = ecmd._strArg1;
						tfile = ecmd._strArg2;
						// _boolArg picks TransferVideoFile or TransferImageFile and the video or
						// image callback states.
						m_encoderStateCopyDelVideo = ecmd._boolArg;
						if (encoderId<1 || encoderId>MAX_ENCODERS) {
							m_ControlMutex.ReleaseMutex();
							// Id failure payload has an empty target, zero sizes and rval
							// ErrIllegalEncoderId.
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, "", 0, 0);
							ep.rval = Encoder_73fifty.TransferResult.ErrIllegalEncoderId;
							Console.WriteLine("_EncoderManagerWorker COPYnow : Failed : encoderID out of range ID={0}", encoderId);
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoCopyFailed, "73fifty encoderID out of range", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageCopyFailed, "73fifty encoderID out of range", ep);
							}						
							break;
						}
						m_ControlMutex.ReleaseMutex();
						Console.WriteLine("_EncoderManagerWorker COPYnow : 73fifty file transfer started {0} -> {1}", sfile,tfile);
						if (managerStatusCallback != null)
						{
							// Started event has zero sizes, so its percentage is 0; byte progress
							// arrives through _encProgressHandler during the transfer.
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, tfile, 0, 0);
							if (m_encoderStateCopyDelVideo)
								managerStatusCallback(eWorkerState.E7350_VideoCopyProgress, "73fifty file transfer started", ep);
							else
								managerStatusCallback(eWorkerState.E7350_ImageCopyProgress, "73fifty file transfer started", ep);
						}
						Encoder_73fifty.TransferResult errEncTransfer;
						if (m_encoderStateCopyDelVideo) {
							errEncTransfer = ix_encoders[encIx].TransferVideoFile(sfile, tfile);
						} else {
							errEncTransfer = ix_encoders[encIx].TransferImageFile(sfile, tfile);
						}
						// Any result other than Success, cancellation included, is reported as
						// failed with rval set to that result.
						if (errEncTransfer == Encoder_73fifty.TransferResult.Success) {
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, tfile, 0, 0);
							Console.WriteLine("_EncoderManagerWorker COPYnow : 73fifty file transfer successful {0} -> {1}", sfile,tfile); 
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoCopyCompleted, "73fifty file transfer successful", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageCopyCompleted, "73fifty file transfer successful", ep);
							}
						} else {
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, tfile, 0, 0);
							ep.rval = errEncTransfer;
							Console.WriteLine("_EncoderManagerWorker COPYnow : 73fifty file transfer failed {0} -> {1} : {2}", sfile,tfile, errEncTransfer.ToString()); 
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoCopyFailed, "73fifty file transfer failed", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageCopyFailed, "73fifty file transfer failed", ep);
							}
						}
						break;
					// DELETE: one file on the selected channel; like COPY, the command's id is not
					// read.
					case emQueueCommand.EM_CMD_DELETE:
						m_ControlMutex.WaitOne();
						encoderId = ii_channelSelected;
						encIx = encoderId-1;
						sfile = ecmd._strArg1;
						m_encoderStateCopyDelVideo = ecmd._boolArg;
						if (encoderId<1 || encoderId>MAX_ENCODERS) {
							m_ControlMutex.ReleaseMutex();
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, "", 0, 0);
							Console.WriteLine("_EncoderManagerWorker DELETEnow : Failed : encoderID out of range : {0}", encoderId);
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoDeleteFailed, "73fifty encoderID out of range", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageDeleteFailed, "73fifty encoderID out of range", ep);
							}
							break;
						}
						m_ControlMutex.ReleaseMutex();
						Console.WriteLine("_EncoderManagerWorker DELETEnow : 73fifty {0} file delete {1} started", encoderId,sfile);
						if (managerStatusCallback != null)
						{
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, "", 0, 0);
							if (m_encoderStateCopyDelVideo)
								managerStatusCallback(eWorkerState.E7350_VideoDeleting, "73fifty file delete started", ep);
							else
								managerStatusCallback(eWorkerState.E7350_ImageDeleting, "73fifty file delete started", ep);
						}
						if (m_encoderStateCopyDelVideo) {
							r = ix_encoders[encIx].DeleteVideoFile(sfile);
						} else {
							r = ix_encoders[encIx].DeleteImageFile(sfile);
						}
						// The encoder delete methods signal failure with -1; any other value
						// counts as success.
						if (r!=-1){
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, "", 0, 0);
							Console.WriteLine("_EncoderManagerWorker DELETEnow : 73fifty file delete successful {0}", sfile);
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoDeleted, "73fifty file delete successful", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageDeleted, "73fifty file delete successful", ep);
							}
						} else {
							emProgress ep = new emProgress(encoderId, sfile, m_encoderStateCopyDelVideo, "", 0, 0);
							Console.WriteLine("_EncoderManagerWorker DELETEnow : 73fifty file delete failed {0}", sfile);
							if (managerStatusCallback != null)
							{
								if (m_encoderStateCopyDelVideo)
									managerStatusCallback(eWorkerState.E7350_VideoDeleteFailed, "73fifty file delete failed", ep);
								else
									managerStatusCallback(eWorkerState.E7350_ImageDeleteFailed, "73fifty file delete failed", ep);
							}
						}
						break;
					// COPYSCHEDULE: copies every item marked for copy, images first and then
					// videos, naming each target with makeNameFromTemplate.
					case emQueueCommand.EM_CMD_COPYSCHEDULE:
						m_ControlMutex.WaitOne();
						// _varObject must hold a dvrOptions, as downloadSelected queues it.
						dvrOptions dvrConfig = (dvrOptions)ecmd._varObject;
						encoderId = ecmd._intArg;
						encIx = encoderId-1;
						tbl_encoderConfig encConfig;
						// Ids 1 to 4 pick that encoder's config; any other id falls back to the
						// selected channel with gx_encoder1's config, so id 0 with channel 3
						// copies from encoder 3 named by encoder 1's templates.
						switch (encoderId) {
							case 1:
								encConfig = dvrConfig.gx_encoder1;
								break;
							case 2:
								encConfig = dvrConfig.gx_encoder2;
								break;
							case 3:
								encConfig = dvrConfig.gx_encoder3;
								break;
							case 4:
								encConfig = dvrConfig.gx_encoder4;
								break;
							default:
								encoderId = ii_channelSelected;
								encIx = encoderId-1;
								encConfig = dvrConfig.gx_encoder1;
								break;							
						}
						// The id must also equal the selected channel, so id 2 while channel 1 is
						// selected is rejected with ErrIllegalEncoderId as payload.
						if (encoderId<1 || encoderId>MAX_ENCODERS || encoderId != ii_channelSelected) {
							m_ControlMutex.ReleaseMutex();
							Console.WriteLine("_EncoderManagerWorker COPY : Failed : encoderID out of range ID={0}", encoderId);
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_CopySchedError, "73fifty encoderID out of range", Encoder_73fifty.TransferResult.ErrIllegalEncoderId);
							}						
							break;
						}
						m_ControlMutex.ReleaseMutex();
						Console.WriteLine("_EncoderManagerWorker COPY : 73fifty COPY Schedule Started");
						if (managerStatusCallback != null)
						{
							managerStatusCallback(eWorkerState.E7350_CopySchedStarted, "73fifty download started", null);
						}
						
						//  do image copy first
						m_encoderStateCopyDelVideo = false;
						// Starting from Success means an empty or unmarked image list counts as
						// success.
						errEncTransfer = Encoder_73fifty.TransferResult.Success;
						// A cancelled image transfer stops this loop and the whole schedule; any
						// other failure is reported and the next marked image is tried.
						foreach (Encoder_73fifty.mediaItem_t mitem in ix_encoders[encIx].imageFileList)
						{
							Encoder_73fifty.mediaItem_t cpy = mitem;
							if (cpy.markedForCopy) {
								// make the target name
								tfile = makeNameFromTemplate(dvrConfig, encConfig, encoderId, false, cpy.encoderFilename, cpy.sCreateDate, cpy.sizeOrDuration);
								errEncTransfer = ix_encoders[encIx].TransferImageFile(cpy.encoderFilename, tfile);
								if (errEncTransfer == Encoder_73fifty.TransferResult.CancelledByUser) {
									break;
								} else if (errEncTransfer == Encoder_73fifty.TransferResult.Success) {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, false, tfile, 0, 0);
									cpy.haveLocalCopy = true;
									cpy.isNew = false;
									cpy.markedForCopy = false;
									cpy.nameOnLocal = tfile;
									Console.WriteLine("_EncoderManagerWorker COPY : 73fifty file transfer successful {0} -> {1}", cpy.encoderFilename,tfile); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_ImageCopyCompleted, "73fifty file transfer successful", ep);											
								} else {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, false, tfile, 0, 0);
									Console.WriteLine("_EncoderManagerWorker COPY : 73fifty file transfer failed {0} -> {1}", cpy.encoderFilename,tfile); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_ImageCopyFailed, "73fifty file transfer failed", ep);											
								}
							}
						}
						// Cancellation during images ends the case before any video is tried.
						if (errEncTransfer == Encoder_73fifty.TransferResult.CancelledByUser) {
							Console.WriteLine("_EncoderManagerWorker COPY : 73fifty COPY Schedule CANCELLED BY USER");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_CopySchedError, "73fifty download CANCELLED BY USER", errEncTransfer);
							}
							break;
						}
						m_encoderStateCopyDelVideo = true;
						// Default cap when maxFileCopyPerSession is not positive.
						int videoCopyCount = 9999;
						if (m_encoderMaxFileCopy>0) videoCopyCount = m_encoderMaxFileCopy;
						errEncTransfer = Encoder_73fifty.TransferResult.Success;
						// Each marked video that does not stop the loop counts toward the cap,
						// successful or not, so a cap of 3 stops after the third such video.
						foreach (Encoder_73fifty.mediaItem_t mitem in ix_encoders[encIx].videoFileList)
						{
							Encoder_73fifty.mediaItem_t cpy = mitem;
							if (cpy.markedForCopy) {
								// make the target name
								tfile = makeNameFromTemplate(dvrConfig, encConfig, encoderId, true, cpy.encoderFilename, cpy.sCreateDate, cpy.sizeOrDuration);
								errEncTransfer = ix_encoders[encIx].TransferVideoFile(cpy.encoderFilename, tfile);
								if (errEncTransfer == Encoder_73fifty.TransferResult.CancelledByUser) {
									break;
								} else if (errEncTransfer == Encoder_73fifty.TransferResult.Success) {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, true, tfile, 0, 0);
									cpy.haveLocalCopy = true;
									cpy.isNew = false;
									cpy.markedForCopy = false;
									cpy.nameOnLocal = tfile;
									Console.WriteLine("_EncoderManagerWorker COPY : 73fifty file transfer successful {0} -> {1}", cpy.encoderFilename,tfile); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_VideoCopyCompleted, "73fifty file transfer successful", ep);											
								} else {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, true, tfile, 0, 0);
									ep.rval = errEncTransfer;
									// No space or a write failure stops the video loop; other
									// failures are reported and the next video is tried.
									if (errEncTransfer == Encoder_73fifty.TransferResult.ErrNotEnoughSpaceOnDevice || 
										errEncTransfer == Encoder_73fifty.TransferResult.ErrCopyWriteFailed ) {
										Console.WriteLine("_EncoderManagerWorker COPY : 73fifty file transfer failed {0} -> {1} : {2}", cpy.encoderFilename,tfile, errEncTransfer.ToString());
										if (managerStatusCallback != null)
											managerStatusCallback(eWorkerState.E7350_VideoCopyFailed, "73fifty file transfer failed", ep);										
										break;
									} else {
										Console.WriteLine("_EncoderManagerWorker COPY : 73fifty file transfer failed {0} -> {1} : {2}", cpy.encoderFilename,tfile, errEncTransfer.ToString());
										if (managerStatusCallback != null)
											managerStatusCallback(eWorkerState.E7350_VideoCopyFailed, "73fifty file transfer failed", ep);										
									}
								}
								if (--videoCopyCount <= 0) break;
							}
						}
						// The final state comes from the last video result only, reset at the
						// start of the video loop: a run whose last transfer succeeded ends
						// CopySchedFinished even if an earlier video failed with another error.
						if (errEncTransfer == Encoder_73fifty.TransferResult.CancelledByUser) {
							Console.WriteLine("_EncoderManagerWorker COPY : 73fifty COPY Schedule CANCELLED BY USER");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_CopySchedError, "73fifty download CANCELLED BY USER", errEncTransfer);
							}						
						} else if (errEncTransfer == Encoder_73fifty.TransferResult.ErrNotEnoughSpaceOnDevice || 
							       errEncTransfer == Encoder_73fifty.TransferResult.ErrCopyWriteFailed) {
							Console.WriteLine("_EncoderManagerWorker COPY : 73fifty COPY Schedule Error");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_CopySchedError, "73fifty download NO SPACE ON DEVICE", errEncTransfer);
							}
						} else {
							Console.WriteLine("_EncoderManagerWorker COPY : 73fifty COPY Schedule Finished");
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_CopySchedFinished, "73fifty download finished", null);
							}
						}
						break;
					// DELETESCHEDULE: resolves and checks the id like the copy schedule, then
					// deletes marked images and then marked videos; a failed delete is reported
					// and the run continues.
					case emQueueCommand.EM_CMD_DELETESCHEDULE:
						m_ControlMutex.WaitOne();
						// dvrConfig and encConfig are the variables declared in the copy schedule
						// case, since all switch sections share one scope.
						dvrConfig = (dvrOptions)ecmd._varObject;
						encoderId = ecmd._intArg;
						encIx = encoderId-1;
						switch (encoderId) {
							case 1:
								encConfig = dvrConfig.gx_encoder1;
								break;
							case 2:
								encConfig = dvrConfig.gx_encoder2;
								break;
							case 3:
								encConfig = dvrConfig.gx_encoder3;
								break;
							case 4:
								encConfig = dvrConfig.gx_encoder4;
								break;
							default:
								encoderId = ii_channelSelected;
								encIx = encoderId-1;
								encConfig = dvrConfig.gx_encoder1;
								break;							
						}
						// Same rule as the copy schedule: the resolved id must be 1 to 4 and equal
						// to the selected channel.
						if (encoderId<1 || encoderId>MAX_ENCODERS || encoderId != ii_channelSelected) {				
							m_ControlMutex.ReleaseMutex();
							Console.WriteLine("_EncoderManagerWorker DELETE : Failed : encoderID out of range ID={0}", encoderId);
							if (managerStatusCallback != null)
							{
								managerStatusCallback(eWorkerState.E7350_DeleteSchedError, "73fifty encoderID out of range", null);
							}						
							break;
						}
						m_ControlMutex.ReleaseMutex();
						Console.WriteLine("_EncoderManagerWorker DELETE : 73fifty DELETE Schedule Started");
						if (managerStatusCallback != null)
						{
							managerStatusCallback(eWorkerState.E7350_DeleteSchedStarted, "73fifty delete started", null);
						}
							
						//  do image delete first
						m_encoderStateCopyDelVideo = false;
						foreach (Encoder_73fifty.mediaItem_t mitem in ix_encoders[encIx].imageFileList)
						{
							Encoder_73fifty.mediaItem_t cpy = mitem;
							if (cpy.markedForDelete) {
								// -1 means the delete failed; only success updates the item's
								// flags.
								r = ix_encoders[encIx].DeleteImageFile(cpy.encoderFilename);
								if (r!=-1){
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, false, "", 0, 0);
									cpy.deletedFrom7350 = true;
									cpy.isNew = false;
									cpy.markedForDelete = false;
									Console.WriteLine("_EncoderManagerWorker DELETE : 73fifty image delete successful {0}", cpy.encoderFilename); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_ImageDeleted, "73fifty IMAGE deleted", ep);											
								} else {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, false, "", 0, 0);
									Console.WriteLine("_EncoderManagerWorker DELETE : 73fifty image delete failed {0}", cpy.encoderFilename); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_ImageDeleteFailed, "73fifty IMAGE delete failed", ep);											
								}
							}
						}
						m_encoderStateCopyDelVideo = true;
						foreach (Encoder_73fifty.mediaItem_t mitem in ix_encoders[encIx].videoFileList)
						{
							Encoder_73fifty.mediaItem_t cpy = mitem;
							if (cpy.markedForDelete) {
								r = ix_encoders[encIx].DeleteVideoFile(cpy.encoderFilename);
								if (r!=-1){
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, true, "", 0, 0);
									cpy.deletedFrom7350 = true;
									cpy.isNew = false;
									cpy.markedForDelete = false;
									Console.WriteLine("_EncoderManagerWorker DELETE : 73fifty video delete successful {0}", cpy.encoderFilename); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_VideoDeleted, "73fifty VIDEO deleted", ep);											
								} else {
									emProgress ep = new emProgress(encoderId, cpy.encoderFilename, true, "", 0, 0);
									Console.WriteLine("_EncoderManagerWorker DELETE : 73fifty video delete failed {0}", cpy.encoderFilename); 
									if (managerStatusCallback != null)
										managerStatusCallback(eWorkerState.E7350_VideoDeleteFailed, "73fifty VIDEO delete failed", ep);											
								}
							}
						}
						// The finished event is sent whatever individual deletes returned.
						Console.WriteLine("_EncoderManagerWorker COPY : 73fifty DELETE Schedule Finished");
						if (managerStatusCallback != null)
						{
							managerStatusCallback(eWorkerState.E7350_DeleteSchedFinished, "73fifty delete finished", null);
						}
						break;
					// QUIT clears m_bWorkerActive without signalling m_Terminate; the loop ends at
					// its next check and the exit steps still run.
					case emQueueCommand.EM_CMD_QUIT:
						m_bWorkerActive = false;
						break;
					// Commands with no case here, EM_CMD_NONE included, are reported as
					// E7350_UnknownError.
					default:
						Console.WriteLine("_EncoderManagerWorker COMMAND : unknown command {0}", ecmd._command.ToString());
						if (managerStatusCallback != null)
						{
							managerStatusCallback(eWorkerState.E7350_UnknownError, "_EncoderManagerWorker COMMAND : unknown command "+ecmd._command.ToString(), null);
						}
						break;
					}
					ecmd = null;
					break;
				}
			}
			// Exit steps: clear both flags, set m_TerminateD so waiting shutdown calls return,
			// then raise CWS_Terminated.
			m_bWorkerActive = false;
			m_bTerminateRequested = false;
			m_TerminateD.Set();
			if (managerStatusCallback != null)
			{
				managerStatusCallback(eWorkerState.CWS_Terminated, "Terminated Encoder Manager Worker Thread", null);
			}
		}
		
		/// <summary>
		/// Finaliser: if a shutdown was already requested it polls m_TerminateD once a second until
		/// the worker is gone; otherwise it requests shutdown and waits for the exit.
		/// </summary>
		~Encoder_manager()
		{
			if (m_bTerminateRequested) { 
				// if already requested, then just wait for destruct
				int r;
				WaitHandle[] TerminateHandles = { m_TerminateD };
				while (m_bWorkerActive)
				{
		    		r = WaitHandle.WaitAny(TerminateHandles,
	                     			       TimeSpan.FromSeconds(1), false);
					if (r==WaitHandle.WaitTimeout) {
						continue;
					}
					switch (r) {
					case 0: // worker has exited
						m_bWorkerActive = false;
						break;
					}
				}
			} else {
				if (m_bWorkerActive) shutdown(true);
			}
		}

		/// <summary>
		/// Sets m_Terminate only on the first request; with bWait it polls m_TerminateD once a
		/// second until the worker exits and then returns true, and without bWait it returns
		/// whether the worker has already stopped.
		/// </summary>
		public bool shutdown(bool bWait)
		{
			if (!m_bWorkerActive) return true;
			if (!m_bTerminateRequested)
			{
				m_bTerminateRequested = true;
				m_Terminate.Set();
			}
			if (bWait) {
				// wait for terminated flag to be true, or if bWorkerActive is false (already gone)
				// wait for infinite time, terminated signal happens on exit
				int r;
				WaitHandle[] TerminateHandles = { m_TerminateD };
				// The loop also ends if the worker clears m_bWorkerActive itself, so a missed
				// event wait still finishes within a second.
				while (m_bWorkerActive)
				{
		    		r = WaitHandle.WaitAny(TerminateHandles,
                       			       TimeSpan.FromSeconds(1), false);
					if (r==WaitHandle.WaitTimeout) {
						continue;
					}
					switch (r) {
					case 0: // worker has exited
						m_bWorkerActive = false;
						break;
					}
				}
				return true;
			}
			return !m_bWorkerActive;
		}

		/// <summary>
		/// Accepts ids 1 to 4 and returns false for others such as 0 or 5; it replaces the slot and
		/// subscribes _encProgressHandler so byte progress reaches managerStatusCallback.
		/// </summary>
		public bool attachEncoder(int encoderId, ref Encoder_73fifty encoder)
		{
			int encIx = encoderId-1;
			if (encIx<0 || encIx>=MAX_ENCODERS) return false;
			ix_encoders[encIx] = encoder;
			ix_encoders[encIx].progressCallback += _encProgressHandler;
			return true;
		}
		
		/// <summary>
		/// Returns false for ids outside 1 to 4; the slot must hold an encoder, because the handler
		/// is unsubscribed before the slot is nulled.
		/// </summary>
		public bool detachEncoder(int encoderId)
		{
			int encIx = encoderId-1;
			if (encIx<0 || encIx>=MAX_ENCODERS) return false;
			ix_encoders[encIx].progressCallback -= _encProgressHandler;
			ix_encoders[encIx] = null;
			return true;
		}
		
		/// <summary>
		/// usbConnected is called from the GUI when the state of USB changes
		/// </summary>
		/// <param name='usbConnected'>
		/// Boolean value : TRUE if usb connected, FALSE if usb disconnected
		/// </param>
		public bool usbConnected(bool usbConnected, string driveLetter)
		{
			// USB disappearing while an encoder is connected first cancels the current transfer on
			// the selected channel, an attempt that abortDownload skips while a connect is
			// pending.
			if (m_usbStateConnected && !usbConnected && m_encoderStateConnected) {
				abortDownload(ii_channelSelected);
				m_encoderStateConnected = false;
			}
			m_ControlMutex.WaitOne();
			m_usbStateConnected = usbConnected;
			m_usbDriveLetter = driveLetter;
			// Sets the event for every report, connect or disconnect, so whichever worker wait is
			// running wakes.
			m_UsbSignal.Set();      // release anyone waiting inside connect
			// A USB-connected report clears the encoder-connected flag, so a fresh connect is
			// needed after USB returns.
			if (m_usbStateConnected) {
				m_encoderStateConnected = false;
			}
			m_ControlMutex.ReleaseMutex();
			return usbConnected;
		}
		
		/// <summary>
		/// Returns false when encoderId is already the selected channel and no connect is pending,
		/// and while another connect is pending; otherwise it stores the new channel and marks it
		/// pending before queueing, so connect(2) while channel 2 is connected fails with "already
		/// connected to ID=2".
		/// </summary>
		public bool connect(int encoderId, bool bWait)
		{
			// if already selected - then just state if channel is OK or not
			if ((ii_channelSelected==encoderId) && !ib_channelSelectPending)
			{
				if (m_encoderStateConnected)
				{
					is_lastErrorMessage = "already connected to ID="+encoderId.ToString();
					return false;
				}
				else
				{
					is_lastErrorMessage = "connect failed to ID="+encoderId.ToString();
					return false;
				}
			}
			// connect is still pending for some other channel
			if (ib_channelSelectPending)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = "";
			ii_channelSelected = encoderId;
			ib_channelSelectPending = true;
			m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_CONNECT, encoderId));
			return true;
		}
		
		/// <summary>
		/// Refused with no channel, with a pending connect or while scanning; the given id is
		/// queued as it is, without comparing it to the selected channel.
		/// </summary>
		public bool disconnect(int encoderId, bool bWait)
		{
			// if already selected - then just state if channel is OK or not
			if (ii_channelSelected==0)
			{
				is_lastErrorMessage = "already disconnected";
				return false;
			}
			// cant disconnect while we are changing channel stil
			if (ib_channelSelectPending)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			if (m_encoderStateScanning)
			{
				is_lastErrorMessage = "scanning in progress ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = "";
			m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_DISCONNECT, encoderId));
			return true;
		}
		
		/// <summary>
		/// Queues only when encoderId equals the selected channel; bIgnorePendingConnect lets a
		/// scan be queued right after connect while that connect is still pending.
		/// </summary>
		public bool scan(int encoderId, bool bIgnorePendingConnect, bool bWait)
		{
			if (ii_channelSelected!=encoderId) {
				is_lastErrorMessage = "connected to wrong encoder ID="+ii_channelSelected.ToString()+" selected ID="+encoderId.ToString()+" requested";
				return false;
			}
			// cant scan while we are changing channel stil
			if (ib_channelSelectPending && !bIgnorePendingConnect)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = ""; 
			m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_SCAN));
			return true;			
		}
		
		/// <summary>
		/// Calls cancelTransfer directly on the caller's thread instead of queueing, so it does not
		/// wait behind the command the worker is running.
		/// </summary>
		public bool abortDownload(int encoderId) {
			if (ii_channelSelected!=encoderId) {
				is_lastErrorMessage = "connected to wrong encoder ID="+ii_channelSelected.ToString()+" selected ID="+encoderId.ToString()+" requested";
				return false;
			}
			// cant abort while we are changing channel stil
			if (ib_channelSelectPending)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = "";
			// Needs an id from 1 to 4 with an attached encoder, since the slot is indexed without
			// further checks.
			ix_encoders[encoderId-1].cancelTransfer();
			return true;
		}
		
		/// <summary>
		/// Same guards as scan; queues the options and id for the worker's copy schedule.
		/// </summary>
		public bool downloadSelected(int encoderId, dvrOptions aOptions, bool bIgnorePendingConnect, bool bWait)
		{
			if (ii_channelSelected != encoderId) {
				is_lastErrorMessage = "connected to wrong encoder ID="+ii_channelSelected.ToString()+" selected ID="+encoderId.ToString()+" requested";
				return false;
			}
			// cant download while we are changing channel stil
			if (ib_channelSelectPending && !bIgnorePendingConnect)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = "";
			m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_COPYSCHEDULE, encoderId, aOptions));
			return true;			
		}
		
		/// <summary>
		/// Same guards as downloadSelected; queues the options and id for the worker's delete
		/// schedule.
		/// </summary>
		public bool deleteSelected(int encoderId, dvrOptions aOptions, bool bIgnorePendingConnect, bool bWait)
		{
			if (ii_channelSelected != encoderId) {
				is_lastErrorMessage = "connected to wrong encoder ID="+ii_channelSelected.ToString()+" selected ID="+encoderId.ToString()+" requested";
				return false;
			}
			// cant delete while we are changing channel stil
			if (ib_channelSelectPending && !bIgnorePendingConnect)
			{
				is_lastErrorMessage = "connect pending for ID="+ii_channelSelected.ToString();
				return false;
			}
			is_lastErrorMessage = "";
			m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_DELETESCHEDULE, encoderId, aOptions));
			return true;			
		}
		
		/// <summary>
		/// No state checks here; the result is whatever the queue's Add returns, and the worker
		/// copies from the selected channel rather than encoderId.
		/// </summary>
		public bool downloadItem(int encoderId, string encoderFilename, string targetFilename, bool isVideo, bool bWait)
		{
			return m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_COPY, encoderId, encoderFilename, targetFilename, isVideo));
		}
		
		/// <summary>
		/// No state checks; the worker deletes on the selected channel, reporting an out of range
		/// failure when none is set.
		/// </summary>
		public bool deleteItem(int encoderId, string encoderFilename, bool isVideo, bool bWait)
		{
			return m_QueueCommand.Add(new emCommand(emQueueCommand.EM_CMD_DELETE, encoderId, encoderFilename, isVideo));
		}
		
		/// <summary>
		/// makeNameFromTemplate : use the TEMPLATE string values with specific FORMAT to crte ta target filename for copy
		/// </summary>
		/// <returns>
		/// The name from template.
		/// </returns>
		/// <param name='aOptions'>
		/// A options.
		/// </param>
		/// <param name='aEncoderConfig'>
		/// A encoder config.
		/// </param>
		/// <param name='aEncId'>
		/// A enc identifier.
		/// </param>
		/// <param name='aIsVideo'>
		/// A is video.
		/// </param>
		/// <param name='aEncoderFilename'>
		/// A encoder filename.
		/// </param>
		/// <param name='aDate'>
		/// A date (YYYY-MON-DD).
		/// </param>
		/// <param name='aSize'>
		/// A size (D H:M:S).
		/// </param>
		public static string makeNameFromTemplate(dvrOptions aOptions, tbl_encoderConfig aEncoderConfig, int aEncId, bool aIsVideo, string aEncoderFilename, string aDate, string aSize)
		{
			string retVal;
			string sFileTemplate;
			// Variables for zenmerexTools.parseTemplate; the placeholder checks below look for
			// ${src}, ${time}, ${fileno} and ${hr, ${min, ${sec, which match keys added here.
			zenmerexPropertyBag propBag = new zenmerexPropertyBag();
			propBag.add("fileDateFormat", aOptions.fileDateFormat);
			propBag.add("fileTimeFormat", aOptions.fileTimeFormat);
			propBag.add("src",aEncoderFilename);
			// Videos use recordFileNumber and then increment it; stills increment stillFileNumber
			// and then use it: with both at 5, a video gets fileno 5 and a still gets 6, and both
			// counters end at 6.
			if (aIsVideo) {
				propBag.add("fileno",aEncoderConfig.recordFileNumber.ToString());
				aEncoderConfig.recordFileNumber++;
			} else {
				aEncoderConfig.stillFileNumber++;
				propBag.add("fileno",aEncoderConfig.stillFileNumber.ToString());
			}
			DateTime aFileDatestamp;
			// Date keys are added only when aDate parses; month is padded to two digits but day,
			// hour, minute and second are not, so day 7, month 3, hour 9 give "7", "03" and "9".
			if (DateTime.TryParse(aDate, out aFileDatestamp)) {
				propBag.add("day", aFileDatestamp.Day.ToString());
				propBag.add("mon", aFileDatestamp.Month.ToString().PadLeft(2,'0'));
				propBag.add("year", aFileDatestamp.Year.ToString());
				propBag.add("hr", aFileDatestamp.Hour.ToString());
				propBag.add("hour", aFileDatestamp.Hour.ToString());
				propBag.add("hrs", aFileDatestamp.Hour.ToString());
				propBag.add("min", aFileDatestamp.Minute.ToString());
				propBag.add("mins", aFileDatestamp.Minute.ToString());
				propBag.add("sec", aFileDatestamp.Second.ToString());
				propBag.add("secs", aFileDatestamp.Second.ToString());
				// The date and time keys use the option formats, with dd-MM-yyyy and HH-mm-ss
				// given to query as the second argument.
				propBag.add("date", aFileDatestamp.ToString(propBag.query("fileDateFormat","dd-MM-yyyy")));
				propBag.add("time", aFileDatestamp.ToString(propBag.query("fileTimeFormat","HH-mm-ss")));
			} else {
				// date parse failed
			}
			if (aIsVideo)
				sFileTemplate = aEncoderConfig.recordFileTemplate;
			else
				sFileTemplate = aEncoderConfig.stillFileTemplate;
			// If the template has ${src}, ${time} or ${fileno}, or all three of the hour, minute
			// and second prefixes, it is used as is; otherwise the encoder filename is appended,
			// so a template of cam1_ becomes cam1_ followed by the source name.
			if ((sFileTemplate.Contains("${src}")) ||
				(sFileTemplate.Contains("${time}")) ||
				(sFileTemplate.Contains("${fileno}")) ||
				((sFileTemplate.Contains("${hr")) && (sFileTemplate.Contains("${min")) && (sFileTemplate.Contains("${sec")))
				){
				// already contains some vars - do nothing
			} else {
				sFileTemplate += aEncoderFilename;
			}
			// Videos get .mpg under basePath and stills get .jpg under baseStillPath; Path.Combine
			// returns only the second part when that part is rooted.
			if (aIsVideo)
				retVal = System.IO.Path.Combine(aEncoderConfig.basePath, zenmerexTools.parseTemplate(sFileTemplate, propBag) + ".mpg");
			else 
				retVal = System.IO.Path.Combine(aEncoderConfig.baseStillPath, zenmerexTools.parseTemplate(sFileTemplate, propBag) + ".jpg");
			return retVal;
		}
		
		/// <summary>
		/// Queue item; each constructor fills a subset of fields and leaves the rest at their
		/// defaults: SCAN uses the command alone, CONNECT and DISCONNECT add an id, the schedules
		/// add an id and options, DELETE adds an id, name and kind, COPY adds an id, both names and
		/// kind.
		/// </summary>
		public class emCommand
		{
			public emQueueCommand _command = emQueueCommand.EM_CMD_NONE;
			public int _intArg = 0;
			public string _strArg1 = null;
			public string _strArg2 = null;
			public bool _boolArg = false;
			/// <summary>
			/// Holds the dvrOptions for the copy and delete schedules; the worker casts it back.
			/// </summary>
			public object _varObject = null;

			public emCommand(emQueueCommand aCmd)
			{
				this._command = aCmd;
			}
			public emCommand(emQueueCommand aCmd, int aArg)
			{
				this._command = aCmd;
				this._intArg = aArg;
			}
			public emCommand(emQueueCommand aCmd, int aArg, object obj)
			{
				this._command = aCmd;
				this._intArg = aArg;
				this._varObject = obj;
			}
			public emCommand(emQueueCommand aCmd, string aArg)
			{
				this._command = aCmd;
				this._strArg1 = aArg;
			}
			public emCommand(emQueueCommand aCmd, int aArg1, string aArg2)
			{
				this._command = aCmd;
				this._intArg = aArg1;
				this._strArg1 = aArg2;
			}
			public emCommand(emQueueCommand aCmd, int aArg1, string aArg2, bool aArg3)
			{
				this._command = aCmd;
				this._intArg = aArg1;
				this._strArg1 = aArg2;
				this._boolArg = aArg3;
			}
			public emCommand(emQueueCommand aCmd, string aArg1, string aArg2)
			{
				this._command = aCmd;
				this._strArg1 = aArg1;
				this._strArg2 = aArg2;
			}				
			public emCommand(emQueueCommand aCmd, int aArg1, string aArg2, string aArg3)
			{
				this._command = aCmd;
				this._intArg = aArg1;
				this._strArg1 = aArg2;
				this._strArg2 = aArg3;
			}
			public emCommand(emQueueCommand aCmd, int aArg1, string aArg2, string aArg3, bool aArg4)
			{
				this._command = aCmd;
				this._intArg = aArg1;
				this._strArg1 = aArg2;
				this._strArg2 = aArg3;
				this._boolArg = aArg4;
			}
		}

		public class emProgress 
		{
			public int encoderId = 0;
			public string encfilename = "";
			public bool isVideo = false;
			public long fileSize = 0;
			public long fileSaved = 0;
			public double percentage = 0.0;
			/// <summary>
			/// Stays Success unless the worker sets a failure result on the object.
			/// </summary>
			public Encoder_73fifty.TransferResult rval = Encoder_73fifty.TransferResult.Success;
			
			
			public emProgress(int aEncId, string aFile, bool aIsVideo, string tgtFile, long aSize, long aSaved)
			{
				encoderId = aEncId;
				encfilename = aFile;
				isVideo = aIsVideo;
				fileSize = aSize;
				fileSaved = aSaved;
				// Computed once at construction: 512 of 2048 gives 25.0, and a size of 0 or less
				// gives 0 with no division.
				if (aSize>0) percentage = (100.0*aSaved/aSize); else percentage = 0.0;
			}
		}

		// commands
		public enum emQueueCommand
		{
			/// <summary>
			/// Default command in emCommand; the worker has no case for it and reports it as
			/// unknown.
			/// </summary>
			EM_CMD_NONE=0,
			EM_CMD_QUIT=1,
			EM_CMD_CONNECT=2,
			EM_CMD_DISCONNECT=18,
			EM_CMD_SCAN=3,
			EM_CMD_COPY=4,
			EM_CMD_DELETE=5,
			EM_CMD_COPYSCHEDULE=6,
			EM_CMD_DELETESCHEDULE=7
		}		
		// status
		public enum eWorkerState
		{
			/// <summary>
			/// Every failed, aborted or error state has bit 0b01000000 set; the worker lifecycle
			/// states set bit 0b10000000 alone, and the connect and disconnect progress states set
			/// both bits.
			/// </summary>
			E7350_Disconnected = 0b00000000,  // 0
			E7350_DisconnectFailed = 0b01000000,    // 64
			E7350_DisconnectProgress = 0b11000000,  // 192
			E7350_Connected = 0b00000001,  // 1
			E7350_ConnectProgress = 0b11000001, // 193
			E7350_ConnectFailed = 0b01000001,   // 65
			E7350_FileListLoading = 0b00000010, // 2
			E7350_FileListLoaded = 0b00000011,  // 3
			E7350_FileListFailed = 0b01000010,  // 66
			E7350_ImageCopyProgress = 0b00000100,  // 4
			E7350_ImageCopyCompleted = 0b00000101, // 5
			E7350_ImageCopyFailed = 0b01000100,    // 68
			E7350_ImageCopyAborted = 0b01000101,   // 69
			E7350_VideoCopyProgress = 0b00001000,  // 8
			E7350_VideoCopyCompleted = 0b00001001, // 9
			E7350_VideoCopyFailed = 0b01001000,    // 72
			E7350_VideoCopyAborted = 0b01001001,   // 73
			E7350_CopySchedStarted = 0b00001010,   // 10
			E7350_CopySchedError = 0b01001010,     // 74
			E7350_CopySchedFinished = 0b00001100,  // 12
			E7350_DeleteSchedStarted = 0b00001101, // 13
			E7350_DeleteSchedError = 0b01001101,   // 77
			E7350_DeleteSchedFinished = 0b00001111, //15
			E7350_ImageDeleting = 0b00010000,      // 16
			E7350_ImageDeleted = 0b00010001,       // 17
			E7350_ImageDeleteFailed = 0b01010000,  // 80
			E7350_VideoDeleting = 0b00100000,      // 32
			E7350_VideoDeleted = 0b00100001,       // 33
			E7350_VideoDeleteFailed = 0b01100000,  // 96
			E7350_UnknownError = 0b01111111,  // 127
			CWS_Started = 0b10000001,      // 129
			CWS_Terminating = 0b10000011,      // 131
			CWS_Terminated = 0b10000000,       // 128
		}
	}
}
