/*
 * Shows a message and exits if another process has this one's name; otherwise it redirects console
 * output to an auto-flushed debug file and runs MainApp.
 */
using System;
using System.IO;

namespace Quad {
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			if (IsAppAlreadyRunning()==true) {
				System.Windows.Forms.MessageBox.Show("Application Already Running");
			} else {
				try {
					Console.SetOut(new StreamWriter(@"C:\temp\debug\73quad_debug.txt", false) { AutoFlush = true });
				} catch (Exception e) {
					// If the redirect fails, this message goes to the default console and startup
					// continues.
					Console.WriteLine("Setting console output raised exception {0}", e.Message);
				}
				System.Windows.Forms.Application.Run(new Quad.MainApp());
			}
		}

		public static bool IsAppAlreadyRunning()  {
			bool result = false;

			System.Diagnostics.Process thisProc=System.Diagnostics.Process.GetCurrentProcess();
			System.Diagnostics.Process[] runningProcs = System.Diagnostics.Process.GetProcesses();
			foreach(System.Diagnostics.Process proc in runningProcs) {
				// Skipping its own Id stops the current process from matching itself by name.
				if (thisProc.Id != proc.Id  ) {
					if (thisProc.ProcessName == proc.ProcessName  ) {
						result = true;
					}
				}
			}
			return result;
		}
	}
}
