using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Quad;
using Xunit;

// the tests share one registry key: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quad.Tests
{
	// Encoder_manager with real Encoder_73fifty drivers on a temporary folder as the USB drive, joined as MainApp joins them
	public class EncoderManagerTests : IDisposable
	{
		public const string TEST_KEY_BASE = "Software\\PelnoVo\\HARVESTER-TEST";
		
		string m_root, m_drive, m_out;
		dvrOptions m_options = new dvrOptions();
		Encoder_manager m_manager;
		Encoder_73fifty m_encoder;
		BlockingCollection<Tuple<Encoder_manager.eWorkerState, string, object>> m_received = new BlockingCollection<Tuple<Encoder_manager.eWorkerState, string, object>>();
		bool m_abortOnProgress = false;
		
		public EncoderManagerTests()
		{
			m_root = Path.Combine(Path.GetTempPath(), "harvester-" + Guid.NewGuid().ToString("N"));
			m_drive = Path.Combine(m_root, "drive");
			m_out = Path.Combine(m_root, "out");
			Directory.CreateDirectory(m_drive);
			Directory.CreateDirectory(m_out);
			Registry.CurrentUser.DeleteSubKeyTree(TEST_KEY_BASE, false);
			m_options.loadREG("HKCU", TEST_KEY_BASE);
			m_options.gx_encoder1.basePath = m_out;
			m_options.gx_encoder1.baseStillPath = m_out;
			m_manager = new Encoder_manager(_callback);
			WaitFor(Encoder_manager.eWorkerState.CWS_Started);
			for (int encId = 1; encId <= Encoder_manager.MAX_ENCODERS; encId++)
			{
				Encoder_73fifty encoder = new Encoder_73fifty(encId, m_drive);
				m_manager.attachEncoder(encId, ref encoder);
			}
			m_encoder = m_manager.getManagedEncoder(1);
		}
		
		public void Dispose()
		{
			m_manager.shutdown(true);
			Directory.Delete(m_root, true);
			Registry.CurrentUser.DeleteSubKeyTree(TEST_KEY_BASE, false);
		}
		
		void _callback(Encoder_manager.eWorkerState signalledState, string StatusMessage, object obj)
		{
			if (m_abortOnProgress && signalledState == Encoder_manager.eWorkerState.E7350_VideoCopyProgress)
				m_manager.abortDownload(1);
			m_received.Add(Tuple.Create(signalledState, StatusMessage, obj));
		}
		
		Tuple<Encoder_manager.eWorkerState, string, object> WaitFor(Encoder_manager.eWorkerState state, string text = "")
		{
			Tuple<Encoder_manager.eWorkerState, string, object> msg;
			while (m_received.TryTake(out msg, TimeSpan.FromSeconds(10)))
			{
				if (msg.Item1 == state && msg.Item2.Contains(text))
					return msg;
			}
			throw new TimeoutException("no " + state.ToString() + " " + text);
		}
		
		void Recording(string name, int size)
		{
			File.WriteAllBytes(Path.Combine(m_drive, name), Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
		}
		
		void Connect()
		{
			Assert.True(m_manager.connect(1, false));
			m_manager.usbConnected(true, m_drive);
			WaitFor(Encoder_manager.eWorkerState.E7350_Connected);
		}
		
		void Scan()
		{
			Assert.True(m_manager.scan(1, false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_FileListLoaded);
		}
		
		Encoder_73fifty.mediaItem_t Item(string name)
		{
			return m_encoder.videoFileList.Concat(m_encoder.imageFileList).Single(m => m.encoderFilename == name);
		}
		
		[Fact]
		public void ScanListsRecordingsAndRescanKeepsFlags()
		{
			Recording("a.mpg", 10);
			Recording("b.jpg", 20);
			Recording("c.txt", 5);
			Connect();
			Assert.True(m_manager.scan(1, false, false));
			Assert.Equal(2, WaitFor(Encoder_manager.eWorkerState.E7350_FileListLoaded).Item3);
			Encoder_73fifty.mediaItem_t a = Item("a");
			DateTime created;
			Assert.True(a.isNew);
			Assert.Equal("10", a.sizeOrDuration);
			Assert.True(DateTime.TryParse(a.sCreateDate, out created));
			Assert.Equal("b", Assert.Single(m_encoder.imageFileList).encoderFilename);
			
			a.isNew = false;
			a.markedForCopy = true;
			File.Delete(Path.Combine(m_drive, "b.jpg"));
			Recording("d.mpg", 30);
			Scan();
			Assert.Same(a, m_encoder.videoFileList[0]);
			Assert.True(a.markedForCopy);
			Assert.False(a.isNew);
			Assert.True(Item("d").isNew);
			Assert.Empty(m_encoder.imageFileList);
		}
		
		[Fact]
		public void DownloadSelectedCopiesMarkedFilesUnderTemplateNames()
		{
			Recording("v1.mpg", 100000);
			Recording("v2.mpg", 10);
			Recording("s1.jpg", 50);
			tbl_encoderConfig encConfig = m_options.gx_encoder1;
			encConfig.recordFileTemplate = "REC${fileno}-${src}";
			encConfig.stillFileTemplate = "ST-";
			encConfig.recordFileNumber = 5;
			Connect();
			Scan();
			Item("v1").markedForCopy = true;
			Item("s1").markedForCopy = true;
			Assert.True(m_manager.downloadSelected(1, m_options, false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_CopySchedFinished);
			
			string video = Path.Combine(m_out, "REC5-v1.mpg");
			Assert.Equal(File.ReadAllBytes(Path.Combine(m_drive, "v1.mpg")), File.ReadAllBytes(video));
			Assert.True(File.Exists(Path.Combine(m_out, "ST-s1.jpg")));
			Assert.Equal(2, Directory.GetFiles(m_out).Length);
			Assert.Equal(6, encConfig.recordFileNumber);
			Assert.Equal(1, encConfig.stillFileNumber);
			Encoder_73fifty.mediaItem_t v1 = Item("v1");
			Assert.True(v1.haveLocalCopy && !v1.markedForCopy && !v1.isNew);
			Assert.Equal(video, v1.nameOnLocal);
		}
		
		[Fact]
		public void DownloadItemCopiesOneFileAndFailsOnANameNotOnTheEncoder()
		{
			Recording("v.mpg", 1000);
			Connect();
			string target = Path.Combine(m_out, "one.mpg");
			Assert.True(m_manager.downloadItem(1, "v", target, true, false));
			Encoder_manager.emProgress progress = (Encoder_manager.emProgress)WaitFor(Encoder_manager.eWorkerState.E7350_VideoCopyProgress, "copied").Item3;
			Assert.Equal(100.0, progress.percentage);
			WaitFor(Encoder_manager.eWorkerState.E7350_VideoCopyCompleted);
			Assert.Equal(File.ReadAllBytes(Path.Combine(m_drive, "v.mpg")), File.ReadAllBytes(target));
			
			Assert.True(m_manager.downloadItem(1, "gone", Path.Combine(m_out, "two.mpg"), true, false));
			progress = (Encoder_manager.emProgress)WaitFor(Encoder_manager.eWorkerState.E7350_VideoCopyFailed).Item3;
			Assert.Equal(Encoder_73fifty.TransferResult.ErrFileNotOnEncoder, progress.rval);
		}
		
		[Fact]
		public void AbortCancelsTheCopyAndRemovesThePartialFile()
		{
			Recording("big.mpg", 3000000);
			Connect();
			Scan();
			Item("big").markedForCopy = true;
			m_abortOnProgress = true;
			Assert.True(m_manager.downloadSelected(1, m_options, false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_CopySchedError, "CANCELLED BY USER");
			Assert.Empty(Directory.GetFiles(m_out));
			Assert.True(Item("big").markedForCopy);
		}
		
		[Fact]
		public void DeleteSelectedRemovesMarkedFiles()
		{
			Recording("a.mpg", 10);
			Recording("b.mpg", 10);
			Recording("c.jpg", 10);
			Connect();
			Scan();
			Item("a").markedForDelete = true;
			Item("c").markedForDelete = true;
			Assert.True(m_manager.deleteSelected(1, m_options, false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_DeleteSchedFinished);
			Assert.Equal(new[] { "b.mpg" }, Directory.GetFiles(m_drive).Select(Path.GetFileName));
			Assert.True(Item("a").deletedFrom7350 && Item("c").deletedFrom7350);
		}
		
		[Fact]
		public void DeleteItemRemovesOneFileAndFailsWhenItIsGone()
		{
			Recording("s.jpg", 10);
			Connect();
			Assert.True(m_manager.deleteItem(1, "s", false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_ImageDeleted);
			Assert.Empty(Directory.GetFiles(m_drive));
			Assert.True(m_manager.deleteItem(1, "s", false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_ImageDeleteFailed);
		}
		
		[Fact]
		public void DisconnectEjectsThenEndsWhenTheUsbDriveGoes()
		{
			Connect();
			Assert.True(m_manager.disconnect(1, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_DisconnectProgress, "eject USB");
			m_manager.usbConnected(false, "");
			Assert.Equal("73fifty disconnected OK", WaitFor(Encoder_manager.eWorkerState.E7350_Disconnected).Item2);
			Assert.False(m_manager.isEncConnected);
			Assert.False(m_manager.disconnect(1, false));
			Assert.Equal("already disconnected", m_manager.LastErrorMessage);
		}
		
		[Fact]
		public void CallsForAnotherEncoderOrWhileConnectIsPendingAreRefused()
		{
			Assert.True(m_manager.connect(1, false));
			Assert.False(m_manager.connect(2, false));
			Assert.Equal("connect pending for ID=1", m_manager.LastErrorMessage);
			Assert.False(m_manager.scan(1, false, false));
			Assert.Equal("connect pending for ID=1", m_manager.LastErrorMessage);
			m_manager.usbConnected(true, m_drive);
			WaitFor(Encoder_manager.eWorkerState.E7350_Connected);
			Assert.False(m_manager.downloadSelected(2, m_options, false, false));
			Assert.Equal("connected to wrong encoder ID=1 selected ID=2 requested", m_manager.LastErrorMessage);
			Assert.False(m_manager.connect(1, false));
			Assert.Equal("already connected to ID=1", m_manager.LastErrorMessage);
		}
		
		// as MainApp's auto mode runs it : new files marked for copy, at most maxFileCopyPerSession videos a run
		void AutoRun()
		{
			Connect();
			Scan();
			foreach (Encoder_73fifty.mediaItem_t item in m_encoder.videoFileList.Concat(m_encoder.imageFileList))
				item.markedForCopy = item.isNew;
			m_manager.maxFileCopyPerSession = 2;
			Assert.True(m_manager.downloadSelected(1, m_options, false, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_CopySchedFinished);
			Assert.True(m_manager.disconnect(1, false));
			WaitFor(Encoder_manager.eWorkerState.E7350_DisconnectProgress, "eject USB");
			m_manager.usbConnected(false, "");
			WaitFor(Encoder_manager.eWorkerState.E7350_Disconnected);
		}
		
		[Fact]
		public void AutoRunsCopyAtMostTheLimitOfNewVideosThenTheRest()
		{
			m_options.gx_encoder1.recordFileTemplate = "V${fileno}";
			Recording("a.mpg", 10);
			Recording("b.mpg", 10);
			Recording("c.mpg", 10);
			Recording("s.jpg", 10);
			Recording("t.jpg", 10);
			AutoRun();
			Assert.Equal(new[] { "ENC1-s.jpg", "ENC1-t.jpg", "V0.mpg", "V1.mpg" }, Directory.GetFiles(m_out).Select(Path.GetFileName).OrderBy(n => n));
			AutoRun();
			Assert.Equal(5, Directory.GetFiles(m_out).Length);
			Assert.True(File.Exists(Path.Combine(m_out, "V2.mpg")));
			Assert.True(Item("c").haveLocalCopy);
		}
	}
}
