using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Quad;
using Xunit;

namespace Quad.Tests
{
	public class LcdUsbControllerTests
	{
		[DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
		[DllImport("libc")] static extern int grantpt(int fd);
		[DllImport("libc")] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc")] static extern int close(int fd);
		
		BlockingCollection<Tuple<LcdUsbController.eWorkerState, object>> m_received = new BlockingCollection<Tuple<LcdUsbController.eWorkerState, object>>();
		
		void _callback(LcdUsbController.eWorkerState signalledState, string StatusMessage, object obj)
		{
			m_received.Add(Tuple.Create(signalledState, obj));
		}
		
		object WaitFor(LcdUsbController.eWorkerState state)
		{
			Tuple<LcdUsbController.eWorkerState, object> msg;
			while (m_received.TryTake(out msg, TimeSpan.FromSeconds(10)))
			{
				if (msg.Item1 == state)
					return msg.Item2;
			}
			throw new TimeoutException("no " + state.ToString());
		}
		
		[Fact]
		public void AnUnopenablePortIsReportedThroughTheCallback()
		{
			LcdUsbController.SerialConfig config = new LcdUsbController.SerialConfig();
			config.ComPort = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "COM1");
			LcdUsbController controller = new LcdUsbController(config, _callback);
			WaitFor(LcdUsbController.eWorkerState.CWS_SerialConnectionError);
			Assert.False(controller.isSerialOpen);
			Assert.True(controller.isClosed);
		}
		
		// needs the serial shim (stubs/ioctl_shim.c) preloaded, as the README's test command does
		[Fact]
		public void ClockMessageAndUsbSelectReachTheBox()
		{
			int master = open("/dev/ptmx", 0x902);	// O_RDWR | O_NOCTTY | O_NONBLOCK
			Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
			LcdUsbController.SerialConfig config = new LcdUsbController.SerialConfig();
			config.ComPort = Marshal.PtrToStringAnsi(ptsname(master));
			LcdUsbController controller = new LcdUsbController(config, _callback);
			WaitFor(LcdUsbController.eWorkerState.CWS_Started);
			string clock = "\u0001\u0000\u0001" + DateTime.Now.ToString("yyyy-MM-dd");
			controller.WriteToLcd("73fifty connected OK");
			Assert.True(controller.SelectUsbPort(LcdUsbController.eUsbPort.UsbPort2));
			Assert.Equal(LcdUsbController.eUsbPort.UsbPort2, WaitFor(LcdUsbController.eWorkerState.CWS_UsbSelected));
			
			StringBuilder seen = new StringBuilder();
			byte[] buffer = new byte[4096];
			for (int tries = 0; tries < 50 && !seen.ToString().Contains("\u0080\u0002"); tries++)
			{
				long n = read(master, buffer, (IntPtr)buffer.Length).ToInt64();
				if (n > 0)
					seen.Append(Encoding.GetEncoding("iso-8859-1").GetString(buffer, 0, (int)n));
				else
					Thread.Sleep(100);
			}
			controller.shutdown(true);
			
			// a controller made after another was shut down runs as well
			controller = new LcdUsbController(config, _callback);
			WaitFor(LcdUsbController.eWorkerState.CWS_Started);
			Assert.True(controller.SelectUsbPort(LcdUsbController.eUsbPort.UsbPort1));
			Assert.Equal(LcdUsbController.eUsbPort.UsbPort1, WaitFor(LcdUsbController.eWorkerState.CWS_UsbSelected));
			controller.shutdown(true);
			close(master);
			string bytes = seen.ToString();
			Assert.StartsWith("\u000c" + clock, bytes);
			Assert.Contains("\u0002\u0000\u000173fifty connected OK", bytes);
			Assert.Contains("\u0082\u0002\u0080\u0002", bytes);
		}
	}
}
