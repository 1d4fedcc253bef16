/*
 * Holds the program's settings and the settings of four encoders in memory, and keeps them in the
 * Windows registry through ZENMEREXRegistry; it also holds a small timestamped text log.
 * dvrOptions reads every value from one registry path, with a fallback for each value. On its
 * first load it creates four tbl_encoderConfig objects, and on later loads it asks them to reload.
 * The path that loadREG uses or sets is stored and reused by saveREG, saveRegBackup and
 * saveOption. A sibling path ending in ".BAK" with a bInUse flag acts as a one-shot backup that
 * loadREG restores from. A load must run before any full save, because saving also calls every
 * encoder object.
 */
using System;
using System.IO;

namespace Quad
{
	/// <summary>
	/// Settings container. Most values can be changed both through a public field and through a
	/// matching property, and both routes change the same storage.
	/// </summary>
	public class dvrOptions
	{
		/// <summary>
		/// Registry root, base path and encoder sub-key name. They start from the constants below,
		/// and loadREG(key, base) replaces the first two.
		/// </summary>
		private string gs_registry_key;
		private string gs_registry_base;
		private string gs_encoder_key;
		public readonly string CONST_REGISTRY_KEY = "HKLM";
		public readonly string CONST_REGISTRY_BASE = "Software\\PelnoVo\\HARVESTER";
		public readonly string CONST_REGISTRY_ENCKEY = "7350";

		public readonly string CONST_DEFAULT_BUTTON = "default.btn";

		/// <summary>
		/// Starts gs_file_base as empty, so the file base stays empty until a registry load
		/// supplies a value or its fallback.
		/// </summary>
		public readonly string CONST_FILE_BASE = "";


		public readonly string CONST_DEFAULT_PROJECT = "NEW PROJECT";

		private string gs_appBasePath = "";
		private string gs_varBasePath = "";


		// 1) const stuff
		public const string productVersion = "6.04.11";
		public const string productDate = "11 April 2016";
		public const string productCode = "73FiftyHarvester";
		public const string productName = "H7350 - 73Fifty Harvester";

		//2)properties

		public int startX
		{
			get
			{
				return gl_startX;
			}
			set
			{
				gl_startX = value;
			}
		}

		public int startY
		{
			get
			{
				return gl_startY;
			}
			set
			{
				gl_startY = value;
			}
		}

		public int startHeight
		{
			get
			{
				return gl_startHeight;
			}
			set
			{
				gl_startHeight = value;
			}
		}

		public int startWidth
		{
			get
			{
				return gl_startWidth;
			}
			set
			{
				gl_startWidth = value;
			}
		}

		public bool useFullScreen
		{
			get
			{
				return gb_useFullScreen;
			}
			set
			{
				gb_useFullScreen = value;
			}
		}

		public int lastRun
		{
			get
			{
				return this.gl_lastrun;
			}
			set
			{
				this.gl_lastrun = value;
			}
		}

		public int thisRun
		{
			get
			{
				// ToFileTimeUtc counts 100-nanosecond ticks since 1601, so dividing by 100,000,000
				// gives a count of 10-second steps. For example, 131,000,000,000,000,000 ticks
				// give 1,310,000,000, which fits in an int.
				return (int)(DateTime.Now.ToFileTimeUtc() / 100000000);
			}
		}

		

		public bool enableLogFiltering
		{
			get
			{
				// Has no setter and no backing field, so log filtering reads as off whatever is
				// stored.
				return false;
			}
		}

		public string logoImage
		{
			get
			{
				return gs_logoImage;
			}
			set
			{
				gs_logoImage = value;
			}
		}

		public bool alwaysOnTop
		{
			get
			{
				return gb_alwaysOnTop;
			}
			set
			{
				gb_alwaysOnTop = value;
			}
		}

		public bool allowResize
		{
			get
			{
				return gb_allowResize;
			}
			set
			{
				gb_allowResize = value;
			}
		}

		public bool allowAdvanced
		{
			get
			{
				return gb_allowAdvanced;
			}
			set
			{
				gb_allowAdvanced = value;
			}
		}

		public long encoderPollInterval
		{
			get
			{
				return gl_encoderPollInterval;
			}
			set
			{
				gl_encoderPollInterval = value;
			}
		}

		public int runAutoMaxFilesToCopy
		{
			get
			{
				return gl_runAutoMaxFilesToCopy;
			}
			set
			{
				gl_runAutoMaxFilesToCopy = value;
			}
		}
	 

		public string numberFormat
		{
			get
			{
				return gs_numberFormat;
			}
			set
			{
				gs_numberFormat = value;
			}
		}

		public string dateFormat
		{
			get
			{
				return gs_dateFormat;
			}
			set
			{
				gs_dateFormat = value;
			}
		}

		public string timeFormat
		{
			get
			{
				return gs_timeFormat;
			}
			set
			{
				gs_timeFormat = value;
			}
		}
		public string fileDateFormat
		{
			get
			{
				return gs_fileDateFormat;
			}
			set
			{
				gs_fileDateFormat = value;
			}
		}

		public string fileTimeFormat
		{
			get
			{
				return gs_fileTimeFormat;
			}
			set
			{
				gs_fileTimeFormat = value;
			}
		}
		public string usbDrive
		{
			get
			{
				return gs_usbDrive;
			}
			set
			{
				gs_usbDrive = value;
			}
		}

		/// <summary>
		/// Read-only. The constructor fixes this and varBasePath, and nothing else in this class
		/// changes them.
		/// </summary>
		public string appBasePath
		{
			get
			{
				return gs_appBasePath;
			}
		}

		public string varBasePath
		{
			get
			{
				return gs_varBasePath;
			}
		}

		// main status data
		public string gs_module_name = "H7350";
		public string gs_module_version = productVersion;
		public string gs_module_date = productDate;
		public string gs_product_name = productName;
		public string gs_licensed_to = "PelnoVo Marine";

		public long gl_powerOnHours = 0;
		public long gl_powerCycleCount = 0;
		public long gl_encodeHours = 0;
		public long gl_recordHours = 0;
		public long gl_serviceInterval = 1;
		public long gl_lastService = 0;
		/// <summary>
		/// Reached only through the lastRun property. It is stored under the registry name
		/// "gl_lastRun", with a capital R.
		/// </summary>
		private int gl_lastrun = 0;
		public int gl_startX = 0;
		public int gl_startY = 0;
		public int gl_startHeight = 0;
		public int gl_startWidth = 0;
		public bool gb_useFullScreen = false;
		public string gs_logoImage = "";
		public bool gb_alwaysOnTop = false;
		public bool gb_allowResize = false;
		public bool gb_allowAdvanced = false;
		private long gl_encoderPollInterval = 300;

		private int gl_runAutoMaxFilesToCopy = 10;


		// base storage file information stored here //

		//record data
		private string gs_recordFileTemplate = "UNSET-${fileno}.avi";
		private bool gb_recordAddDate = false;
		private bool gb_recordAddTime = false;
		private bool gb_recordAddFileNumber = false;
		private int gl_recordFileNumber = 0;

		private string gs_stillFileTemplate = ""; // empty 
		private bool gb_stillAddDate = false;
		private bool gb_stillAddTime = false;
		private bool gb_stillAddFileNumber = false;
		private int gl_stillFileNumber = 0;

		private string gs_numberFormat = "000";
		private string gs_dateFormat = "ddMMyyyy";
		private string gs_timeFormat = "HHmmssff"; 

		public string gs_file_base = ""; // variable base path for files - write access
		private string gs_usbDrive = "E:\\"; // drive the box switches the encoder's USB storage through to
				
	

		/// <summary>
		/// The initial value differs from the registry fallback "dd-MM-yyyy" used in
		/// loadFromRegistry, so the value seen depends on whether a load has run and whether the
		/// registry value exists.
		/// </summary>
		private string gs_fileDateFormat = "yyyy-MM-dd";
		private string gs_fileTimeFormat = "HH-mm-ss";


		// encoder information //
		public tbl_encoderConfig gx_encoder1 = null;
		public tbl_encoderConfig gx_encoder2 = null;
		public tbl_encoderConfig gx_encoder3 = null;
		public tbl_encoderConfig gx_encoder4 = null;


		public dvrOptions()
		{
			// establish the paths of interest
			gs_appBasePath = System.Windows.Forms.Application.StartupPath;
			// Application.StartupPath is the folder of the executable, while the current directory
			// follows how the process was launched, so the two paths can differ.
			gs_varBasePath = System.IO.Directory.GetCurrentDirectory();
			
			gs_registry_key = CONST_REGISTRY_KEY;
			gs_registry_base = CONST_REGISTRY_BASE;
			gs_encoder_key = CONST_REGISTRY_ENCKEY;
			gs_file_base = CONST_FILE_BASE;

		} // end dvrOptions.

		//
		public bool loadXML(string fileName)
		{
			return false;
		} // end loadXML

		/// <summary>
		/// Loads the main path first. If the backup is flagged as in use, loadRegBackup then
		/// overwrites those values with the backup's values and writes them back to the main path.
		/// </summary>
		public void loadREG()
		{
			loadFromRegistry(gs_registry_key, gs_registry_base);
			// load backup if it exists
			if (ZENMEREXRegistry.getBool(gs_registry_key, gs_registry_base + ".BAK", "bInUse", false))
			{
				loadRegBackup();
			}
		} // end loadREG

		/// <summary>
		/// Replaces the stored registry location, so every later save and saveOption writes here.
		/// Unlike the overload without arguments, it does not look for a backup.
		/// </summary>
		public void loadREG(string a_regKey, string a_registryBase)
		{
			// set our registry key
			gs_registry_key = a_regKey;
			gs_registry_base = a_registryBase;
			// load 
			loadFromRegistry(a_regKey, a_registryBase);
		} // end loadREG

		/// <summary>
		/// Checks the flag again, so it can be called on its own. The order is load from the
		/// backup, write to the main path, then call deleteKey. If the write throws, deleteKey is
		/// never reached and the flag is still found on the next load.
		/// </summary>
		public void loadRegBackup()
		{
			if (ZENMEREXRegistry.getBool(gs_registry_key, gs_registry_base + ".BAK", "bInUse", false ))
			{
				loadFromRegistry(gs_registry_key, gs_registry_base + ".BAK");
				// save it back
				saveToRegistry(gs_registry_key, gs_registry_base);
				// delete the backup key
				ZENMEREXRegistry.deleteKey(gs_registry_key, gs_registry_base + ".BAK", "bInUse");
			}
		} // end loadRegBackup

		/// <summary>
		/// Reads every top-level value with a fixed fallback, so a missing registry value resets
		/// the field to that fallback rather than keeping its current value. The encoders are
		/// handled differently below. It always returns true.
		/// </summary>
		private bool loadFromRegistry(string a_regKey, string a_registryBase)
		{

			gl_startX = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_startX", 0);
			gl_startY = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_startY", 0);
			gl_startHeight = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_startHeight", 0);
			gl_startWidth = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_startWidth", 0);
			gb_useFullScreen = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_useFullScreen",false);
			gl_lastrun = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_lastRun", 90213);

			gl_powerOnHours = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_powerOnHours", 0);
			gl_powerCycleCount = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_powerCycleCount", 0);
			gl_encodeHours = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_encodeHours", 0);
			gl_recordHours = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_recordHours", 0);
			gl_serviceInterval = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_serviceInterval", 1);
			gl_lastService = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_lastService", 0);

			gl_encoderPollInterval = ZENMEREXRegistry.getLong(a_regKey, a_registryBase, "gl_encoderPollInterval", 300);

			gl_runAutoMaxFilesToCopy = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_runAutoMaxFilesToCopy", 10);

			// When the value is absent, the file base becomes "C:\\video" instead of the empty
			// starting value.
			gs_file_base = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_file_base", "C:\\video");
			gs_usbDrive = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_usbDrive", "E:\\");

			gb_alwaysOnTop = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_alwaysOnTop", false);
			gs_logoImage = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_logoImage", "");

			gb_allowResize = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_allowResize", false);
			gb_allowAdvanced = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_allowAdvanced", false);
			
			// read in settings

			gs_recordFileTemplate = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_recordFileTemplate", "REC-${fileno}");
			gb_recordAddDate = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_recordAddDate", false);
			gb_recordAddTime = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_recordAddTime", false);
			gb_recordAddFileNumber = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_recordAddFileNumber", false);
			gl_recordFileNumber = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_recordFileNumber", 0);

			gs_stillFileTemplate = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_stillFileTemplate", "STILL-${fileno}");
			gb_stillAddDate = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_stillAddDate", false);
			gb_stillAddTime = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_stillAddTime", false);
			gb_stillAddFileNumber = ZENMEREXRegistry.getBool(a_regKey, a_registryBase, "gb_stillAddFileNumber", false);
			gl_stillFileNumber = ZENMEREXRegistry.getInt(a_regKey, a_registryBase, "gl_stillFileNumber", 0);
			
			gs_numberFormat = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_numberFormat", "000");
			gs_dateFormat = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_dateFormat", "ddMMyyyy");
			gs_timeFormat = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_timeFormat", "HHmmssff");

			gs_fileDateFormat = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_fileDateFormat", "dd-MM-yyyy");
			gs_fileTimeFormat = ZENMEREXRegistry.getString(a_regKey, a_registryBase, "gs_fileTimeFormat", "HH-mm-ss");

			// Each encoder is created only on the first load, and its constructor loads it at
			// once. Later loads call load(), which reads from the sub-key fixed at creation. So
			// encoder settings always come from the path used on the first load, even when this
			// method is given the ".BAK" path.
			if (gx_encoder1 == null)
				gx_encoder1 = new tbl_encoderConfig(a_regKey, a_registryBase, gs_encoder_key, "7350", "1");
			else
				gx_encoder1.load();

			if (gx_encoder2 == null)
				gx_encoder2 = new tbl_encoderConfig(a_regKey, a_registryBase, gs_encoder_key, "7350", "2");
			else
				gx_encoder2.load();

			if (gx_encoder3 == null)
				gx_encoder3 = new tbl_encoderConfig(a_regKey, a_registryBase, gs_encoder_key, "7350", "3");
			else
				gx_encoder3.load();

			if (gx_encoder4 == null)
				gx_encoder4 = new tbl_encoderConfig(a_regKey, a_registryBase, gs_encoder_key, "7350", "4");
			else
				gx_encoder4.load();

			return true;
		} // end loadFromRegistry()

		public bool saveXML(string fileName)
		{
			return false;
		} // end saveXML

		/// <summary>
		/// Writes a single named value to the stored registry location without rewriting the rest.
		/// Integer fields are written with setLong.
		/// </summary>
		public void saveOption(string a_option)
		{
			switch (a_option)
			{
				// Writes each encoder's own still counter. The gl_stillFileNumber of dvrOptions is
				// not written by this case.
				case "stillFileNumber":
					// must save the info for all encoders such that they aren't out of sync
					gx_encoder1.saveOption(a_option);
					gx_encoder2.saveOption(a_option);
					gx_encoder3.saveOption(a_option);
					gx_encoder4.saveOption(a_option);
					break;
				case "recordFileNumber":
					// Writes the recordFileNumber of dvrOptions, not the counters held by the
					// encoders.
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_recordFileNumber",gl_recordFileNumber);
					break;
				case "startWidth":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_startWidth", gl_startWidth);
					break;
				case "startHeight":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_startHeight", gl_startHeight);
					break;
				case "startX":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_startX", gl_startX);
					break;
				case "startY":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_startY", gl_startY);
					break;
				case "lastRun":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_lastRun", gl_lastrun);
					break;
				case "allowResize":
					ZENMEREXRegistry.setBool(gs_registry_key, gs_registry_base, "gb_allowResize", gb_allowResize);
					break;
				case "useFullScreen":
					ZENMEREXRegistry.setBool(gs_registry_key, gs_registry_base, "gb_useFullScreen", gb_useFullScreen);
					break;
				// Writes all six usage and service counters in one call.
				case "smart":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_powerCycleCount", gl_powerCycleCount);
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_lastService", gl_lastService);
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_powerOnHours", gl_powerOnHours);
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_serviceInterval", gl_serviceInterval);
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_recordHours", gl_recordHours);
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_encodeHours", gl_encodeHours);
					break;
				// Each counter accepts both its field name and its property-style name.
				case "gl_powerCycleCount":
				case "powerCycleCount":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_powerCycleCount", gl_powerCycleCount);
					break;
				case "gl_lastService":
				case "lastService":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_lastService", gl_lastService);
					break;
				case "gl_powerOnHours":
				case "powerOnHours":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_powerOnHours", gl_powerOnHours);
					break;
				case "gl_serviceInterval":
				case "serviceInterval":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_serviceInterval", gl_serviceInterval);
					break;
				case "gl_recordHours":
				case "recordHours":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_recordHours", gl_recordHours);
					break;
				case "gl_encodeHours":
				case "encodeHours":
					ZENMEREXRegistry.setLong(gs_registry_key, gs_registry_base, "gl_encodeHours", gl_encodeHours);
					break;

				// An unrecognised name shows a message box and writes nothing.
				default:
					System.Windows.Forms.MessageBox.Show("Unknown Option '" + a_option);
					break;
			}
		} // end saveOption()


		public void saveREG()
		{
			saveToRegistry(gs_registry_key, gs_registry_base);
		}


		/// <summary>
		/// Writes a backup only when no backup is flagged in use, so an existing backup is never
		/// overwritten. The flag is set after the data is written, so a failure during the write
		/// leaves no flag.
		/// </summary>
		public void saveRegBackup()
		{
			if (!ZENMEREXRegistry.getBool(gs_registry_key, gs_registry_base + ".BAK", "bInUse", false))
			{
				// save it
				saveToRegistry(gs_registry_key, gs_registry_base + ".BAK");
				// make sure backup is inuse
				ZENMEREXRegistry.setBool(gs_registry_key, gs_registry_base + ".BAK", "bInUse", true);
			}
		} // end saveRegBackup

		/// <summary>
		/// Writes every top-level value under the given path. It always returns true.
		/// </summary>
		private bool saveToRegistry(string a_key, string a_keyPath)
		{
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_startX", gl_startX);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_startY", gl_startY);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_startHeight", gl_startHeight);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_startWidth", gl_startWidth);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_useFullScreen", gb_useFullScreen);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_lastRun", gl_lastrun);

			// smart
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_powerOnHours", gl_powerOnHours);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_powerCycleCount", gl_powerCycleCount);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_encodeHours", gl_encodeHours);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_recordHours", gl_recordHours);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_serviceInterval", gl_serviceInterval);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_lastService", gl_lastService);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_encoderPollInterval", gl_encoderPollInterval);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_runAutoMaxFilesToCopy", gl_runAutoMaxFilesToCopy);

			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_file_base", gs_file_base);
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_usbDrive", gs_usbDrive);
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_logoImage", gs_logoImage);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_alwaysOnTop", gb_alwaysOnTop);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_allowResize", gb_allowResize);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_allowAdvanced", gb_allowAdvanced);

			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_recordFileTemplate",gs_recordFileTemplate);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_recordAddDate", gb_recordAddDate);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_recordAddTime", gb_recordAddTime);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_recordAddFileNumber", gb_recordAddFileNumber);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_recordFileNumber", gl_recordFileNumber);

			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_stillFileTemplate", gs_stillFileTemplate);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_stillAddDate", gb_stillAddDate);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_stillAddTime", gb_stillAddTime);
			ZENMEREXRegistry.setBool(a_key, a_keyPath, "gb_stillAddFileNumber", gb_stillAddFileNumber);
			ZENMEREXRegistry.setLong(a_key, a_keyPath, "gl_stillFileNumber", gl_stillFileNumber);
			
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_numberFormat", gs_numberFormat);
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_dateFormat", gs_dateFormat);
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_timeFormat", gs_timeFormat);

			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_fileDateFormat", gs_fileDateFormat);
			ZENMEREXRegistry.setString(a_key, a_keyPath, "gs_fileTimeFormat", gs_fileTimeFormat);

			// Requires that a load has already created the encoders. Each encoder saves to its own
			// fixed sub-key, not under a_keyPath, so a backup written through this method does not
			// hold encoder settings.
			gx_encoder1.save();
			gx_encoder2.save();
			gx_encoder3.save();
			gx_encoder4.save();
			return true;
		} // end saveToRegistry()


	} //End Class dvrOptions

	//
	// Define a class that takes care of all of the encoder
	// configuration information
	//
	public class tbl_encoderConfig
	{
		/// <summary>
		/// Settings for one encoder. They are kept under their own registry sub-key, which is built
		/// once in the constructor and used for every load and save.
		/// </summary>
		private string gs_encoderType = "7350";
		private string gs_encoderIdent = "1";
		private string m_registryHive;
		private string m_registryBase;

		//
		// Define encoder connections here
		//
		private string gs_basePath = "";
		private string gs_baseStillPath = "";

		private string gs_recordFileTemplate = "UNSET-${fileno}.mpg";
		private bool gb_recordAddDate = false;
		private bool gb_recordAddTime = false;
		private bool gb_recordAddFileNumber = false;
		private int gl_recordFileNumber = 0;

		private string gs_stillFileTemplate = ""; // empty 
		private bool gb_stillAddDate = false;
		private bool gb_stillAddTime = false;
		private bool gb_stillAddFileNumber = false;
		private int gl_stillFileNumber = 0;


		private bool gb_autoEnabled = false;

		//
		// constructor
		//
		public tbl_encoderConfig( string a_regHive, string a_regBase, string a_regKey, string a_defaultEncoderType, string a_defaultEncoderIdent)
		{
			// The sub-key is the base, a backslash, the key, a dash and the ident. For example,
			// base "B", key "K" and ident "2" give "B\K-2".
			m_registryHive = a_regHive;
			m_registryBase = a_regBase + "\\" + a_regKey + "-" + a_defaultEncoderIdent;

			// pre-set these values for default settings

			gs_encoderIdent = a_defaultEncoderIdent;

			// The default template embeds the ident, so ident "3" gives "ENC3-${src}".
			gs_recordFileTemplate = "ENC" + a_defaultEncoderIdent + "-${src}";
			
			gb_recordAddDate = false;
			gb_recordAddTime = false;
			gb_recordAddFileNumber = false;
			gl_recordFileNumber = 0;

			gs_stillFileTemplate = "ENC" + a_defaultEncoderIdent + "-${src}";
			gb_stillAddDate = false;
			gb_stillAddTime = false;
			gb_stillAddFileNumber = false;
			gl_stillFileNumber = 0;
			
			// Loading last lets stored values override the defaults set above, and the defaults
			// serve as fallbacks for missing values.
			loadFromRegistry(m_registryHive, m_registryBase);

		} // end constructor




		//
		// Define functions that get stuff out
		//
		public string encoderType
		{
			get
			{
				return gs_encoderType;
			}
			set
			{
				gs_encoderType = value;
			}
		}

		public string encoderIdent
		{
			get
			{
				return gs_encoderIdent;
			}
			set
			{
				gs_encoderIdent = value;
			}
		}

		public string basePath
		{
			get
			{
				return gs_basePath;
			}
			set
			{
				gs_basePath = value;
			}
		}

		public string baseStillPath
		{
			get
			{
				return gs_baseStillPath;
			}
			set
			{
				gs_baseStillPath = value;
			}
		}

		//
		public string recordFileTemplate
		{
			get
			{
				return gs_recordFileTemplate;
			}
			set
			{
				gs_recordFileTemplate = value;
			}
		}

		public bool recordAddDate
		{
			get
			{
				return gb_recordAddDate;
			}
			set
			{
				gb_recordAddDate = value;
			}
		}

		public bool recordAddTime
		{
			get
			{
				return gb_recordAddTime;
			}
			set
			{
				gb_recordAddTime = value;
			}
		}

		public bool recordAddFileNumber
		{
			get
			{
				return gb_recordAddFileNumber;
			}
			set
			{
				gb_recordAddFileNumber = value;
			}
		}

		public int recordFileNumber
		{
			get
			{
				return gl_recordFileNumber;
			}
			set
			{
				gl_recordFileNumber = value;
			}
		}

		//
		public string stillFileTemplate
		{
			get
			{
				return gs_stillFileTemplate;
			}
			set
			{
				gs_stillFileTemplate = value;
			}
		}

		public bool stillAddDate
		{
			get
			{
				return gb_stillAddDate;
			}
			set
			{
				gb_stillAddDate = value;
			}
		}

		public bool stillAddTime
		{
			get
			{
				return gb_stillAddTime;
			}
			set
			{
				gb_stillAddTime = value;
			}
		}

		public bool stillAddFileNumber
		{
			get
			{
				return gb_stillAddFileNumber;
			}
			set
			{
				gb_stillAddFileNumber = value;
			}
		}

		public int stillFileNumber
		{
			get
			{
				return gl_stillFileNumber;
			}
			set
			{
				gl_stillFileNumber = value;
			}
		}

		public bool autoEnabled
		{
			get
			{
				return gb_autoEnabled;
			}
			set
			{
				gb_autoEnabled = value;
			}
		}




		/// <summary>
		/// Writes only the still or the record counter. Any other name is ignored without a
		/// message.
		/// </summary>
		public void saveOption(string a_option)
		{
			switch (a_option)
			{
				case "stillFileNumber":
					ZENMEREXRegistry.setLong(m_registryHive, m_registryBase, "gl_stillFileNumber", gl_stillFileNumber);
					break;
				case "recordFileNumber":
					ZENMEREXRegistry.setLong(m_registryHive, m_registryBase, "gl_recordFileNumber", gl_recordFileNumber);
					break;
			}
		} // end saveOption()



		public void load()
		{
			loadFromRegistry(m_registryHive, m_registryBase);
		}

		public void save()
		{
			this.saveToRegistry(m_registryHive, m_registryBase);
		}


		//
		// These lower level functions actually read/write
		private bool loadFromRegistry(string a_registryHive, string a_registryBase)
		{
			// Each fallback is the field's current value, so a missing registry value leaves the
			// field unchanged instead of resetting it. Repeated loads therefore keep values set in
			// memory but never saved.
			gs_encoderType = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_encoderType", this.gs_encoderType);
			gs_encoderIdent = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_encoderIdent", this.gs_encoderIdent);
			gs_basePath = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_basePath", this.gs_basePath);
			gs_baseStillPath = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_baseStillPath", this.gs_baseStillPath);
			gb_autoEnabled = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_autoEnabled", this.gb_autoEnabled);

			gs_recordFileTemplate = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_recordFileTemplate", this.gs_recordFileTemplate);
			gb_recordAddDate = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_recordAddDate", this.gb_recordAddDate);
			gb_recordAddTime = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_recordAddTime", this.gb_recordAddTime);
			gb_recordAddFileNumber = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_recordAddFileNumber", this.gb_recordAddFileNumber);
			gl_recordFileNumber = ZENMEREXRegistry.getInt(a_registryHive, a_registryBase, "gl_recordFileNumber", this.gl_recordFileNumber);

			gs_stillFileTemplate = ZENMEREXRegistry.getString(a_registryHive, a_registryBase, "gs_stillFileTemplate", this.gs_stillFileTemplate);
			gb_stillAddDate = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_stillAddDate", this.gb_stillAddDate);
			gb_stillAddTime = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_stillAddTime", this.gb_stillAddTime);
			gb_stillAddFileNumber = ZENMEREXRegistry.getBool(a_registryHive, a_registryBase, "gb_stillAddFileNumber", this.gb_stillAddFileNumber);
			gl_stillFileNumber = ZENMEREXRegistry.getInt(a_registryHive, a_registryBase, "gl_stillFileNumber", this.gl_stillFileNumber);
			return true;
		}

		/// <summary>
		/// Writes every encoder value under the given sub-key. It always returns true.
		/// </summary>
		private bool saveToRegistry(string a_registryHive, string a_registryBase)
		{
			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_encoderType", gs_encoderType);
			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_encoderIdent", gs_encoderIdent);
			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_basePath", gs_basePath);
			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_baseStillPath", gs_baseStillPath);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_autoEnabled", gb_autoEnabled);

			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_recordFileTemplate", gs_recordFileTemplate);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_recordAddDate", gb_recordAddDate);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_recordAddTime", gb_recordAddTime);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_recordAddFileNumber", gb_recordAddFileNumber);
			ZENMEREXRegistry.setLong(a_registryHive, a_registryBase, "gl_recordFileNumber", gl_recordFileNumber);

			ZENMEREXRegistry.setString(a_registryHive, a_registryBase, "gs_stillFileTemplate", gs_stillFileTemplate);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_stillAddDate", gb_stillAddDate);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_stillAddTime", gb_stillAddTime);
			ZENMEREXRegistry.setBool(a_registryHive, a_registryBase, "gb_stillAddFileNumber", gb_stillAddFileNumber);
			ZENMEREXRegistry.setLong(a_registryHive, a_registryBase, "gl_stillFileNumber", gl_stillFileNumber);
			return true;
		}



	} // end tbl_encoderConfig


	/// <summary>
	/// syslog class
	/// </summary>
	public class syslog
	{
		#region LogLevel Enum
		/// <summary>
		/// A lower number means a more severe level, which log relies on when it compares levels.
		/// </summary>
		public enum logLevels
		{
			LEVEL_ERROR = 0,
			LEVEL_WARNING = 1,
			LEVEL_INFO = 2
		}
		#endregion

		#region Private Var's
		/// <summary>
		/// Null until open succeeds, and set back to null by close.
		/// </summary>
		private System.IO.StreamWriter ix_logStream;
		private logLevels ix_ReportingLevel = logLevels.LEVEL_ERROR;
		private string is_logFile = "";

		private string is_dateFormat = "yyyy-MM-dd HH:mm:ss.ff: ";
		/// <summary>
		/// Guards every write. When it is false, logAll and log return false without touching the
		/// stream.
		/// </summary>
		private bool ib_open = false;

		#endregion

		#region Public Methods
		public syslog()
		{
			// do not open
			ib_open = false;
		}

		/// <summary>
		/// An open that fails does not throw from this constructor. Callers must check isOpen.
		/// </summary>
		public syslog(string aLogFileName, logLevels aLogLevel)
		{
			open(aLogFileName, aLogLevel);
		}

		/// <summary>
		/// Returns false at once if a file is already open. Otherwise it returns whether this
		/// attempt opened a file.
		/// </summary>
		public bool open(string aLogFileName, logLevels aLogLevel)
		{
			// can only open once
			if (ib_open)
				return false;

			try
			{
				// The true argument appends to an existing file and creates the file when it is
				// missing.
				ix_logStream = new System.IO.StreamWriter(aLogFileName, true);
				ib_open = true;
				is_logFile = aLogFileName;
				// The "Log opened" line goes through logAll, so it is written whatever reporting
				// level was chosen.
				ix_ReportingLevel = aLogLevel;

				// record open in log
				logAll(logLevels.LEVEL_INFO, "Log opened");
			}
			catch
			{
				// Any failure, such as a bad path or a locked file, leaves the object closed with
				// the previous file name and level.
				ib_open = false;
			}

			return ib_open;
		} // end open

		public bool isOpen
		{
			get
			{ return ib_open; }
		}

		public string logfile
		{
			get
			{ return is_logFile; }
		}

		public string logDateFormat
		{
			get
			{return is_dateFormat;}
			set
			{
				// validate somehow
				try
				{
					// DateTime.ToString throws FormatException for an invalid pattern. The catch
					// then keeps the previous format, so only patterns that format without error
					// are stored.
					string ls_test = System.DateTime.Now.ToString(value);
					if (ls_test != "")
						is_dateFormat = value;
				}
				catch
				{
					// keep current default
				}
			} // end set
		}

		/// <summary>
		/// Does nothing when already closed, so calling it twice is harmless. Closing clears the
		/// file name so a new open can follow.
		/// </summary>
		public void close()
		{
			if (ib_open)
			{
				ix_logStream.Close();
				ix_logStream = null;
				ib_open = false;
				is_logFile = "";
			}
		} // end close

		~syslog()
		{
			// Writes a final line before closing, but only if the log is still open.
			if (ib_open)
			{
				logAll(logLevels.LEVEL_INFO, "Log Closed");
				try
				{
					close();
				}
				catch
				{
					// the collector may have finalized the stream first
				}
			}
		} // end destructor



		public bool log(logLevels aLevel, string aMessage)
		{
			// Writes when the level is at or below the reporting level. With a reporting level of
			// LEVEL_WARNING (1), LEVEL_ERROR (0) and LEVEL_WARNING are written and LEVEL_INFO (2)
			// is dropped, returning false.
			if (!(ix_ReportingLevel < aLevel))
			{
				return logAll(aLevel, aMessage);
			}
			else
				return false;
		}

		/// <summary>
		/// Writes without any level filter. It returns true only when the line was handed to the
		/// stream without an exception.
		/// </summary>
		public bool logAll(logLevels aLevel, string aMessage)
		{
			if (ib_open)
			{
				// The timestamp is a prefix. The default pattern ends with a colon and a space, so
				// the message follows directly.
				string tmpDate = System.DateTime.Now.ToString(is_dateFormat);

				try
				{

					ix_logStream.WriteLine(tmpDate + aMessage);
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
				return false;
		}

		#endregion


	}

} // end Quad namespace
