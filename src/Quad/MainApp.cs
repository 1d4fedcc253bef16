/*
 * Main window that drives up to four encoders, all sharing one USB drive path. A button click or
 * the auto timer asks the Encoder_manager to connect an encoder and switches the LCD/USB
 * controller's port to it. The manager's worker threads report back through callbacks that are
 * posted to the UI thread and handled in _managerStatus. That handler updates the buttons, file
 * list and progress bar, and it chains the auto harvest: connect, scan, download new files,
 * disconnect, then move to the next encoder. ii_encoderConnected and ii_autoEncoder keep the work
 * to one encoder at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Quad
{
	// MainApp - main window : one button per encoder, the connected encoder's files and the status messages
	
	public partial class MainApp : Form
	{
		dvrOptions m_options = new dvrOptions();
		syslog m_log = new syslog();
		LcdUsbController m_lcdUsb;
		Encoder_manager m_encoderManager;
		Button[] m_encoderButtons;
		
		bool m_usbPresent = false;
		int ii_encoderConnected = 0;	// encoder the window connected, 0 for none
		int ii_autoEncoder = 0;		// encoder of the auto run in progress, 0 for none
		/// <summary>
		/// Toggled by the Auto button. While it is false, _autoNext connects nothing, and a run
		/// still in progress disconnects instead of downloading.
		/// </summary>
		bool ib_autoMode = false;
		
		public MainApp()
		{
			InitializeComponent();
			// Encoder id n maps to index n-1; btnEncoder_Click and _showEncoderState rely on this
			// order.
			m_encoderButtons = new Button[] { btnEncoder1, btnEncoder2, btnEncoder3, btnEncoder4 };
		}
		
		private void MainApp_Load(object sender, EventArgs e)
		{
			Text = dvrOptions.productName + " " + dvrOptions.productVersion;
			m_options.loadREG();
			// Saved bounds are applied only when a positive size was stored; otherwise the window
			// keeps its designed start position.
			if (m_options.startWidth > 0 && m_options.startHeight > 0)
			{
				StartPosition = FormStartPosition.Manual;
				Bounds = new Rectangle(m_options.startX, m_options.startY, m_options.startWidth, m_options.startHeight);
			}
			if (!m_options.allowResize)
			{
				FormBorderStyle = FormBorderStyle.FixedSingle;
				MaximizeBox = false;
			}
			// Applied after the resize check, so full screen overrides the fixed border.
			if (m_options.useFullScreen)
			{
				FormBorderStyle = FormBorderStyle.None;
				WindowState = FormWindowState.Maximized;
			}
			TopMost = m_options.alwaysOnTop;
			if (m_options.logoImage != "" && File.Exists(m_options.logoImage))
				pbLogo.Image = Image.FromFile(m_options.logoImage);
			m_log.open(Path.Combine(m_options.varBasePath, "73quad.log"), syslog.logLevels.LEVEL_INFO);
			
			m_lcdUsb = new LcdUsbController(_lcdUsbCallback);
			m_encoderManager = new Encoder_manager(_managerCallback);
			// Every encoder gets the same drive path, because the box switches the one drive
			// through for whichever encoder is selected.
			for (int encId = 1; encId <= Encoder_manager.MAX_ENCODERS; encId++)
			{
				Encoder_73fifty encoder = new Encoder_73fifty(encId, m_options.usbDrive);
				m_encoderManager.attachEncoder(encId, ref encoder);
				_showEncoderState(encId, Properties.Resources.encOffline, "offline");
			}
			// The poll interval is in seconds and is converted to milliseconds, so 30 becomes
			// 30000 and 0.5 becomes 500.
			tmrAuto.Interval = (int)(m_options.encoderPollInterval * 1000);
			tmrUsb.Start();
		}
		
		private void MainApp_FormClosing(object sender, FormClosingEventArgs e)
		{
			tmrUsb.Stop();
			tmrAuto.Stop();
			m_encoderManager.shutdown(true);
			m_lcdUsb.shutdown(true);
			// Bounds are saved only in the normal state, so a maximized or minimized size never
			// becomes the next start position.
			if (WindowState == FormWindowState.Normal)
			{
				m_options.startX = Left;
				m_options.startY = Top;
				m_options.startWidth = Width;
				m_options.startHeight = Height;
				m_options.saveOption("startX");
				m_options.saveOption("startY");
				m_options.saveOption("startWidth");
				m_options.saveOption("startHeight");
			}
			m_log.close();
		}
		
		// stands in for the device change message : watches the USB drive path
		private void tmrUsb_Tick(object sender, EventArgs e)
		{
			bool lb_present = Directory.Exists(m_options.usbDrive);
			// Acts only on a change against the last seen state. On removal, the manager is given
			// an empty path.
			if (lb_present == m_usbPresent)
				return;
			m_usbPresent = lb_present;
			_showMessage("USB drive " + m_options.usbDrive + (lb_present ? " connected" : " removed"));
			m_encoderManager.usbConnected(lb_present, lb_present ? m_options.usbDrive : "");
		}
		
		// callbacks arrive on the worker threads
		void _lcdUsbCallback(LcdUsbController.eWorkerState signalledState, string StatusMessage, object obj)
		{
			// BeginInvoke posts the message to the UI thread without waiting, so the worker thread
			// isn't blocked by the window.
			BeginInvoke(new Action<string>(_showMessage), StatusMessage);
		}
		
		void _managerCallback(Encoder_manager.eWorkerState signalledState, string StatusMessage, object obj)
		{
			// Forwards the state, message and object unchanged to _managerStatus on the UI thread.
			BeginInvoke(new Encoder_manager.cb_emCallback(_managerStatus), signalledState, StatusMessage, obj);
		}
		
		void _managerStatus(Encoder_manager.eWorkerState signalledState, string StatusMessage, object obj)
		{
			// The encoder comes from this window's connection, not from the message. With 0, no
			// button changes, because _showEncoderState ignores ids below 1.
			int encId = ii_encoderConnected;
			Encoder_manager.emProgress progress = obj as Encoder_manager.emProgress;
			// the progress of each chunk copied (with its size) shows beside the progress bar,
			// the other messages in the list and on the box's LCD (it takes 150ms a line)
			if (progress != null && progress.fileSize > 0)
			{
				lblProgress.Text = StatusMessage;
				m_log.log(syslog.logLevels.LEVEL_INFO, StatusMessage);
			}
			else
			{
				_showMessage(StatusMessage);
				m_lcdUsb.WriteToLcd(StatusMessage);
			}
			switch (signalledState)
			{
				case Encoder_manager.eWorkerState.E7350_ConnectProgress:
					_showEncoderState(encId, Properties.Resources.encConnecting, "connecting");
					break;
				case Encoder_manager.eWorkerState.E7350_Connected:
					_showEncoderState(encId, Properties.Resources.encOnline, "online");
					// If auto mode was switched off during a run, the new connection is closed at
					// once. Otherwise both manual and auto connections go on to scan.
					if (ii_autoEncoder != 0 && !ib_autoMode)
						_disconnectEncoder(encId);
					else
						_scan();
					break;
				case Encoder_manager.eWorkerState.E7350_ConnectFailed:
					_showEncoderState(encId, Properties.Resources.encError, "connect failed");
					_autoStepFailed(encId, StatusMessage);
					break;
				case Encoder_manager.eWorkerState.E7350_FileListLoading:
					_showEncoderState(encId, Properties.Resources.encSync, "scanning");
					break;
				case Encoder_manager.eWorkerState.E7350_FileListLoaded:
					_showEncoderState(encId, Properties.Resources.encOnline, "online");
					_fillFileList();
					// During an auto run, new files are downloaded while auto mode is on;
					// otherwise the encoder is disconnected. A manual connection stays open with
					// its list shown.
					if (ii_autoEncoder != 0 && ib_autoMode)
						_autoDownloadNew();
					else if (ii_autoEncoder != 0)
						_disconnectEncoder(encId);
					break;
				case Encoder_manager.eWorkerState.E7350_FileListFailed:
					_showEncoderState(encId, Properties.Resources.encError, "scan failed");
					_autoStepFailed(encId, StatusMessage);
					break;
				case Encoder_manager.eWorkerState.E7350_VideoCopyProgress:
				case Encoder_manager.eWorkerState.E7350_ImageCopyProgress:
					_showEncoderState(encId, Properties.Resources.encCopying, "copying");
					if (progress != null)
						pbCopy.Value = (int)progress.percentage;
					break;
				case Encoder_manager.eWorkerState.E7350_VideoCopyCompleted:
				case Encoder_manager.eWorkerState.E7350_ImageCopyCompleted:
					// Items are matched by both name and type, because a video and a still can
					// share a base name. The Tag is the encoder's own item, so haveLocalCopy
					// persists across later rescans.
					foreach (ListViewItem lvi in lvFiles.Items)
					{
						if (lvi.Text == progress.encfilename && _isVideo(lvi) == progress.isVideo)
						{
							((Encoder_73fifty.mediaItem_t)lvi.Tag).haveLocalCopy = true;
							lvi.SubItems[4].Text = "yes";
						}
					}
					_showEncoderState(encId, Properties.Resources.encOnline, "online");
					break;
				case Encoder_manager.eWorkerState.E7350_VideoCopyFailed:
				case Encoder_manager.eWorkerState.E7350_ImageCopyFailed:
					_showEncoderState(encId, Properties.Resources.encOnline, "online");
					break;
				case Encoder_manager.eWorkerState.E7350_CopySchedFinished:
				case Encoder_manager.eWorkerState.E7350_CopySchedError:
					pbCopy.Value = 0;
					// File numbers are saved once the schedule ends. The guard matters because
					// _encoderConfig indexes encId-1 and would fail for 0.
					if (encId > 0)
						_saveFileNumbers(_encoderConfig(encId));
					_showEncoderState(encId, Properties.Resources.encOnline, "online");
					// An error ends the auto step through _autoStepFailed, which disconnects. On
					// success, the encoder is disconnected only during an auto run.
					if (signalledState == Encoder_manager.eWorkerState.E7350_CopySchedError)
						_autoStepFailed(encId, StatusMessage);
					else if (ii_autoEncoder != 0)
						_disconnectEncoder(encId);
					break;
				case Encoder_manager.eWorkerState.E7350_DeleteSchedStarted:
				case Encoder_manager.eWorkerState.E7350_VideoDeleting:
				case Encoder_manager.eWorkerState.E7350_ImageDeleting:
					_showEncoderState(encId, Properties.Resources.encDeleting, "deleting");
					break;
				case Encoder_manager.eWorkerState.E7350_DisconnectProgress:
					_showEncoderState(encId, Properties.Resources.usbConnecting, "disconnecting");
					// the eject step is done : switch the USB port off
					if (obj is int && ((int)obj == 81 || (int)obj == 82))
						m_lcdUsb.SelectUsbPort(LcdUsbController.eUsbPort.UsbNone);
					break;
				case Encoder_manager.eWorkerState.E7350_Disconnected:
					// Turns the port off and clears the connection. The auto run then continues
					// with the encoder after the one just finished.
					m_lcdUsb.SelectUsbPort(LcdUsbController.eUsbPort.UsbNone);
					_showEncoderState(encId, Properties.Resources.encOffline, "offline");
					lvFiles.Items.Clear();
					ii_encoderConnected = 0;
					if (ii_autoEncoder != 0)
						_autoNext();
					break;
			}
		}
		
		void _showMessage(string aMessage)
		{
			lbStatus.Items.Add(DateTime.Now.ToString("HH:mm:ss ") + aMessage);
			// The list is capped at 500 lines: the 501st removes the oldest, and the view scrolls
			// to the newest.
			if (lbStatus.Items.Count > 500)
				lbStatus.Items.RemoveAt(0);
			lbStatus.TopIndex = lbStatus.Items.Count - 1;
			m_log.log(syslog.logLevels.LEVEL_INFO, aMessage);
		}
		
		void _showEncoderState(int encId, Bitmap aImage, string aText)
		{
			// Ids 1 to 4 map to the buttons.
			if (encId < 1)
				return;
			m_encoderButtons[encId - 1].Image = aImage;
			m_encoderButtons[encId - 1].Text = "Encoder " + encId.ToString() + " " + aText;
		}
		
		tbl_encoderConfig _encoderConfig(int encId)
		{
			// encId must be 1 to 4; 0 would index -1 and throw.
			return new tbl_encoderConfig[] { m_options.gx_encoder1, m_options.gx_encoder2, m_options.gx_encoder3, m_options.gx_encoder4 }[encId - 1];
		}
		
		// the file numbers that the templates count up
		void _saveFileNumbers(tbl_encoderConfig aEncoderConfig)
		{
			aEncoderConfig.saveOption("recordFileNumber");
			aEncoderConfig.saveOption("stillFileNumber");
		}
		
		bool _connectEncoder(int encId)
		{
			if (!m_encoderManager.connect(encId, false))
			{
				_showMessage(m_encoderManager.LastErrorMessage);
				return false;
			}
			// Records the connection and casts the encoder id directly to the port enum to select
			// that encoder's USB port.
			ii_encoderConnected = encId;
			m_lcdUsb.SelectUsbPort((LcdUsbController.eUsbPort)encId);
			_showEncoderState(encId, Properties.Resources.usbConnecting, "USB connecting");
			return true;
		}
		
		void _disconnectEncoder(int encId)
		{
			if (!m_encoderManager.disconnect(encId, false))
				_showMessage(m_encoderManager.LastErrorMessage);
		}
		
		void _scan()
		{
			if (!m_encoderManager.scan(ii_encoderConnected, false, false))
				_showMessage(m_encoderManager.LastErrorMessage);
		}
		
		void _fillFileList()
		{
			lvFiles.Items.Clear();
			Encoder_73fifty encoder = m_encoderManager.getSelectedEncoder;
			if (encoder == null)
				return;
			_addFileItems(encoder.videoFileList, "video");
			_addFileItems(encoder.imageFileList, "still");
		}
		
		void _addFileItems(List<Encoder_73fifty.mediaItem_t> aList, string aType)
		{
			foreach (Encoder_73fifty.mediaItem_t item in aList)
			{
				// Columns are name, type, date, size and local copy. _isVideo reads column 1, and
				// the copy-completed case writes column 4.
				ListViewItem lvi = new ListViewItem(new string[] { item.encoderFilename, aType, item.sCreateDate, item.sizeOrDuration, item.haveLocalCopy ? "yes" : "" });
				// The Tag holds the encoder's own mediaItem_t, so flags set through the list
				// change the encoder's lists directly.
				lvi.Tag = item;
				lvFiles.Items.Add(lvi);
			}
		}
		
		bool _isVideo(ListViewItem lvi)
		{
			return lvi.SubItems[1].Text == "video";
		}
		
		private void btnEncoder_Click(object sender, EventArgs e)
		{
			// The button's index plus one gives the encoder id, so btnEncoder3 gives 3. While
			// another encoder is connected, a click only shows a message.
			int encId = Array.IndexOf(m_encoderButtons, sender) + 1;
			if (ii_encoderConnected == 0)
				_connectEncoder(encId);
			else if (ii_encoderConnected == encId)
				_disconnectEncoder(encId);
			else
				_showMessage("encoder " + ii_encoderConnected.ToString() + " is connected");
		}
		
		private void btnScan_Click(object sender, EventArgs e)
		{
			_scan();
		}
		
		private void btnDownload_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem lvi in lvFiles.Items)
				((Encoder_73fifty.mediaItem_t)lvi.Tag).markedForCopy = lvi.Checked;
			m_encoderManager.maxFileCopyPerSession = 0;
			if (!m_encoderManager.downloadSelected(ii_encoderConnected, m_options, false, false))
				_showMessage(m_encoderManager.LastErrorMessage);
		}
		
		private void btnDelete_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem lvi in lvFiles.Items)
				((Encoder_73fifty.mediaItem_t)lvi.Tag).markedForDelete = lvi.Checked;
			// The list is rescanned only after the delete request is accepted.
			if (m_encoderManager.deleteSelected(ii_encoderConnected, m_options, false, false))
				_scan();
			else
				_showMessage(m_encoderManager.LastErrorMessage);
		}
		
		private void btnAbort_Click(object sender, EventArgs e)
		{
			// the manager's abortDownload takes the encoder of its driver
			if (ii_encoderConnected == 0)
				return;
			if (!m_encoderManager.abortDownload(ii_encoderConnected))
				_showMessage(m_encoderManager.LastErrorMessage);
		}
		
		// double click : copy that file now
		private void lvFiles_DoubleClick(object sender, EventArgs e)
		{
			if (lvFiles.SelectedItems.Count == 0)
				return;
			ListViewItem lvi = lvFiles.SelectedItems[0];
			Encoder_73fifty.mediaItem_t item = (Encoder_73fifty.mediaItem_t)lvi.Tag;
			tbl_encoderConfig encConfig = _encoderConfig(ii_encoderConnected);
			string target = Encoder_manager.makeNameFromTemplate(m_options, encConfig, ii_encoderConnected, _isVideo(lvi), item.encoderFilename, item.sCreateDate, item.sizeOrDuration);
			// Saved right after the name is built, so a number counted up by the template persists
			// even if the copy never runs.
			_saveFileNumbers(encConfig);
			m_encoderManager.downloadItem(ii_encoderConnected, item.encoderFilename, target, _isVideo(lvi), false);
		}
		
		private void btnAuto_Click(object sender, EventArgs e)
		{
			// Starting runs a harvest at once and then on each tick. Stopping aborts the current
			// download of a run in progress.
			ib_autoMode = !ib_autoMode;
			if (ib_autoMode)
			{
				tmrAuto.Start();
				_autoRun();
			}
			else
			{
				tmrAuto.Stop();
				btnAuto.Image = null;
				// the run disconnects at its next step
				if (ii_autoEncoder != 0)
					m_encoderManager.abortDownload(ii_autoEncoder);
			}
		}
		
		private void tmrAuto_Tick(object sender, EventArgs e)
		{
			_autoRun();
		}
		
		// auto harvest : each auto enabled encoder in turn, unless a run or a user's connection is in progress
		void _autoRun()
		{
			// Skips the tick while a run or a manual connection holds the drive.
			if (ii_autoEncoder != 0 || ii_encoderConnected != 0)
				return;
			btnAuto.Image = Properties.Resources.autoSchedule;
			_autoNext();
		}
		
		// connects the next auto enabled encoder after ii_autoEncoder, the run ends after the last
		void _autoNext()
		{
			int encId = ii_autoEncoder;
			// Cleared first, so the run ends with 0 when no later encoder connects.
			ii_autoEncoder = 0;
			// Starts after the last encoder and skips encoders that aren't auto-enabled or fail to
			// connect. From encoder 2, with 3 disabled and 4 enabled, it connects 4. After 4, the
			// loop ends.
			while (ib_autoMode && ++encId <= Encoder_manager.MAX_ENCODERS)
			{
				if (_encoderConfig(encId).autoEnabled && _connectEncoder(encId))
				{
					ii_autoEncoder = encId;
					return;
				}
			}
		}
		
		void _autoDownloadNew()
		{
			Encoder_73fifty encoder = m_encoderManager.getSelectedEncoder;
			// Only items flagged isNew are marked for copy; all others are unmarked.
			foreach (Encoder_73fifty.mediaItem_t item in encoder.videoFileList)
				item.markedForCopy = item.isNew;
			foreach (Encoder_73fifty.mediaItem_t item in encoder.imageFileList)
				item.markedForCopy = item.isNew;
			m_encoderManager.maxFileCopyPerSession = m_options.runAutoMaxFilesToCopy;
			if (!m_encoderManager.downloadSelected(ii_autoEncoder, m_options, false, false))
				_autoStepFailed(ii_autoEncoder, m_encoderManager.LastErrorMessage);
		}
		
		void _autoStepFailed(int encId, string aMessage)
		{
			// Failures outside an auto run are ignored. The alarm image is set only while auto
			// mode is on, and the disconnect then leads the run on to the next encoder.
			if (ii_autoEncoder == 0)
				return;
			if (ib_autoMode)
				btnAuto.Image = Properties.Resources.autoAlarm;
			m_log.log(syslog.logLevels.LEVEL_ERROR, "auto harvest of encoder " + encId.ToString() + " failed : " + aMessage);
			_disconnectEncoder(encId);
		}
		
		// delete key : delete that file now
		private void lvFiles_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Delete || lvFiles.SelectedItems.Count == 0)
				return;
			ListViewItem lvi = lvFiles.SelectedItems[0];
			// Deletes only the first selected item, then rescans the list.
			m_encoderManager.deleteItem(ii_encoderConnected, ((Encoder_73fifty.mediaItem_t)lvi.Tag).encoderFilename, _isVideo(lvi), false);
			_scan();
		}
	}
}
