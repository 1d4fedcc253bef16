/*
 * Driver for one encoder whose recordings appear as files in a drive folder. Connect only checks
 * that the folder exists, and RefreshFileList syncs videoFileList and imageFileList with the .mpg
 * and .jpg files found there. The transfer and delete calls act on one file, named by its base
 * name plus the extension of its type. Transfers copy in 1 MiB chunks, report each chunk through
 * progressCallback, and can be stopped from another thread by cancelTransfer. Results come back as
 * a TransferResult, or as 0 or -1 for deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Quad
{
	// Encoder_73fifty - driver of one 73fifty encoder
	//  - the recordings are files on the USB drive that the box switches through to the PC
	
	public class Encoder_73fifty
	{
		/// <summary>
		/// Called after each chunk with the total source size and the running count of bytes
		/// copied.
		/// </summary>
		public delegate void cb_progressCallback(int aEncId, string aFromFilename, string aToFilename, bool isVideo, long pSize, long aTransferred);
		
		public cb_progressCallback progressCallback;
		
		public enum TransferResult
		{
			Success = 0,
			CancelledByUser,
			ErrNotEnoughSpaceOnDevice,
			ErrCopyWriteFailed,
			ErrIllegalEncoderId,
			ErrFileNotOnEncoder,
		}
		
		/// <summary>
		/// One listed file. The same object is kept across refreshes, so flags set on it survive a
		/// rescan for as long as the file stays on the drive.
		/// </summary>
		public class mediaItem_t
		{
			public string encoderFilename = "";
			public string sCreateDate = "";
			public string sizeOrDuration = "";
			public bool markedForCopy = false;
			public bool markedForDelete = false;
			public bool haveLocalCopy = false;
			public bool isNew = false;
			public bool deletedFrom7350 = false;
			public string nameOnLocal = "";
		}
		
		public List<mediaItem_t> videoFileList = new List<mediaItem_t>();
		public List<mediaItem_t> imageFileList = new List<mediaItem_t>();
		
		const string VIDEO_EXT = ".mpg";
		const string IMAGE_EXT = ".jpg";
		const int TRANSFER_CHUNK = 1048576;
		
		int ii_encoderId;
		string is_drivePath;
		/// <summary>
		/// Volatile so that a cancelTransfer call from another thread is seen by the copy loop on
		/// its next pass.
		/// </summary>
		volatile bool ib_cancelTransfer = false;
		
		public Encoder_73fifty(int encoderId, string drivePath)
		{
			ii_encoderId = encoderId;
			is_drivePath = drivePath;
		}
		
		public bool Connect(bool bWait)
		{
			bool lb_present = Directory.Exists(is_drivePath);
			Console.WriteLine("Encoder_73fifty Connect : encId {0} drive {1} present {2}", ii_encoderId, is_drivePath, lb_present);
			return lb_present;
		}
		
		public void Disconnect(bool bWait)
		{
			Console.WriteLine("Encoder_73fifty Disconnect : encId {0}", ii_encoderId);
		}
		
		public bool RefreshFileList()
		{
			try
			{
				_refreshList(videoFileList, VIDEO_EXT);
				_refreshList(imageFileList, IMAGE_EXT);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Encoder_73fifty RefreshFileList : {0} failed : {1}", is_drivePath, e.Message);
				return false;
			}
		}
		
		// keeps the entry (and its flags) of each file already listed, drops the files that are gone, adds the new ones
		void _refreshList(List<mediaItem_t> aList, string aExt)
		{
			string[] files = Directory.GetFiles(is_drivePath, "*" + aExt);
			// The ordinal sort orders names by character code, so "B" comes before "a".
			Array.Sort(files, StringComparer.Ordinal);
			List<mediaItem_t> refreshed = new List<mediaItem_t>();
			foreach (string file in files)
			{
				string name = Path.GetFileNameWithoutExtension(file);
				// The match is exact and case-sensitive on the base name. A video and a still with
				// the same name are kept in separate lists.
				mediaItem_t item = aList.Find(m => m.encoderFilename == name);
				if (item == null)
				{
					FileInfo info = new FileInfo(file);
					item = new mediaItem_t();
					item.encoderFilename = name;
					// Uses the local last-write time. sizeOrDuration holds the byte count as text.
					item.sCreateDate = info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
					item.sizeOrDuration = info.Length.ToString();
					item.isNew = true;
				}
				refreshed.Add(item);
			}
			// The list is rebuilt in place, so callers holding a reference to it see the new
			// contents.
			aList.Clear();
			aList.AddRange(refreshed);
		}
		
		public TransferResult TransferVideoFile(string encoderFilename, string targetFilename)
		{
			return _transferFile(encoderFilename + VIDEO_EXT, targetFilename, true);
		}
		
		public TransferResult TransferImageFile(string encoderFilename, string targetFilename)
		{
			return _transferFile(encoderFilename + IMAGE_EXT, targetFilename, false);
		}
		
		public void cancelTransfer()
		{
			ib_cancelTransfer = true;
		}
		
		TransferResult _transferFile(string aFilename, string aTarget, bool isVideo)
		{
			string source = Path.Combine(is_drivePath, aFilename);
			if (!File.Exists(source))
			{
				Console.WriteLine("_transferFile : {0} not on encoder {1}", aFilename, ii_encoderId);
				return TransferResult.ErrFileNotOnEncoder;
			}
			// Clears any cancel requested before this transfer started.
			ib_cancelTransfer = false;
			bool lb_targetCreated = false;
			try
			{
				using (FileStream src = File.OpenRead(source))
				using (FileStream dst = new FileStream(aTarget, FileMode.Create, FileAccess.Write))
				{
					// Set only after both streams are open, so a failure to open the target never
					// deletes an existing file of that name.
					lb_targetCreated = true;
					byte[] buffer = new byte[TRANSFER_CHUNK];
					long done = 0;
					int n;
					// The cancel flag is checked before each read. A 2.5 MiB file, for example,
					// reports 1048576, then 2097152, then 2621440 bytes done.
					while (!ib_cancelTransfer && (n = src.Read(buffer, 0, buffer.Length)) > 0)
					{
						dst.Write(buffer, 0, n);
						done += n;
						if (progressCallback != null)
							progressCallback(ii_encoderId, aFilename, aTarget, isVideo, src.Length, done);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("_transferFile : {0} -> {1} failed : {2}", aFilename, aTarget, e.Message);
				// a part copy must not pass for a whole one
				if (lb_targetCreated)
					try { File.Delete(aTarget); } catch { }
				// ERROR_HANDLE_DISK_FULL or ERROR_DISK_FULL
				int err = e.HResult & 0xFFFF;
				if (e is IOException && (err == 39 || err == 112))
					return TransferResult.ErrNotEnoughSpaceOnDevice;
				return TransferResult.ErrCopyWriteFailed;
			}
			// A cancelled copy leaves a partial target, which is deleted here and reported as
			// cancelled.
			if (ib_cancelTransfer)
			{
				File.Delete(aTarget);
				return TransferResult.CancelledByUser;
			}
			return TransferResult.Success;
		}
		
		public int DeleteVideoFile(string encoderFilename)
		{
			return _deleteFile(encoderFilename + VIDEO_EXT);
		}
		
		public int DeleteImageFile(string encoderFilename)
		{
			return _deleteFile(encoderFilename + IMAGE_EXT);
		}
		
		int _deleteFile(string aFilename)
		{
			string file = Path.Combine(is_drivePath, aFilename);
			try
			{
				// -1 covers both a missing file and a failed delete; 0 is returned only after
				// File.Delete succeeds.
				if (!File.Exists(file)) return -1;
				File.Delete(file);
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("_deleteFile : {0} failed : {1}", file, e.Message);
				return -1;
			}
		}
	}
}
