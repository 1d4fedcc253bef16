using System;
using System.IO;
using Microsoft.Win32;
using Quad;
using Xunit;

namespace Quad.Tests
{
	public class OptionsTests : IDisposable
	{
		const string BASE = EncoderManagerTests.TEST_KEY_BASE;
		
		public OptionsTests()
		{
			// Clears keys left by an earlier or failed run, so every test starts from defaults.
			Dispose();
		}
		
		public void Dispose()
		{
			// Passing false keeps a missing key from throwing.
			Registry.CurrentUser.DeleteSubKeyTree(BASE, false);
			Registry.CurrentUser.DeleteSubKeyTree(BASE + ".BAK", false);
		}
		
		dvrOptions Load()
		{
			dvrOptions options = new dvrOptions();
			options.loadREG("HKCU", BASE);
			return options;
		}
		
		[Fact]
		public void SettingsSaveAndLoadBackAndTheBackupIsRestored()
		{
			dvrOptions options = Load();
			// The key is fresh here, so this checks the built-in default.
			Assert.Equal("E:\\", options.usbDrive);
			options.usbDrive = "/media/encoder";
			options.startX = 40;
			options.gx_encoder2.basePath = "/video/2";
			options.gx_encoder2.autoEnabled = true;
			options.saveREG();
			dvrOptions loaded = Load();
			Assert.Equal("/media/encoder", loaded.usbDrive);
			Assert.Equal(40, loaded.startX);
			Assert.Equal("/video/2", loaded.gx_encoder2.basePath);
			Assert.True(loaded.gx_encoder2.autoEnabled);
			Assert.False(loaded.gx_encoder1.autoEnabled);
			
			options.saveRegBackup();
			options.startX = 99;
			options.saveOption("startX");
			Assert.Equal(99, Load().startX);
			loaded = Load();
			// Restoring must also write the values back to the registry, which the fresh Load
			// below checks.
			loaded.loadRegBackup();
			Assert.Equal(40, loaded.startX);
			Assert.Equal(40, Load().startX);
			// OpenSubKey returns null when the backup key is absent, so this also requires that
			// key to exist.
			Assert.Null(Registry.CurrentUser.OpenSubKey(BASE + ".BAK").GetValue("bInUse"));
		}
		
		[Fact]
		public void SyslogWritesOnlyMessagesAtItsLevelOrAbove()
		{
			string file = Path.GetTempFileName();
			syslog log = new syslog(file, syslog.logLevels.LEVEL_WARNING);
			Assert.True(log.log(syslog.logLevels.LEVEL_ERROR, "error line"));
			Assert.True(log.log(syslog.logLevels.LEVEL_WARNING, "warning line"));
			Assert.False(log.log(syslog.logLevels.LEVEL_INFO, "info line"));
			log.close();
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("error line", text);
			Assert.Contains("warning line", text);
			Assert.DoesNotContain("info line", text);
		}
	}
}
