using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Quad
{
	/// <summary>
	/// This is a library of methods for storing data in the registry for programs.
	/// </summary>
	class ZENMEREXRegistry
	{
		/// <summary>
		/// Numbering starts at 1, so the enum's default value 0 has no name, and every switch below
		/// maps it to HKCU.
		/// </summary>
		public enum ZENMEREX_REGKEY {
			HKCR = 1,
			HKLM = 2,
			HKCU = 3
		};
		#region getString functions
		/// <summary>
		/// This function returns the requested key using a ZENMEREXRegKey from the ZENMEREX_REGKEY enum.
		/// </summary>
		/// <param name="regKey">ZENMEREX_REGKEY value for which registry key to use</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the value to return.</param>
		/// <param name="a_default">Default value to return if nothing is returned.</param>
		/// <returns>Returns either the key value, null or the default value.</returns>
		public static string getString(ZENMEREX_REGKEY regKey, string a_keyPath, string a_keyName, string a_default) {
			RegistryKey r;		
			// Enum values other than the three named ones also fall through to HKCU.
			switch(regKey) {
				case ZENMEREX_REGKEY.HKCR:
					r=Registry.ClassesRoot;
					break;
				case ZENMEREX_REGKEY.HKLM:
					r=Registry.LocalMachine;
					break;
				case ZENMEREX_REGKEY.HKCU:
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			return getString(r, a_keyPath, a_keyName, a_default);			
		}
		/// <summary>
		/// This function directly uses a string for determining which registry key to access by using the 
		/// first 4 characters of the string. If the value of a_regKey is not one of the following strings
		/// then HKCU will be used by default;
		/// HKCU = HKEY_CURRENT_USER
		/// HKCR = HKEY_CLASSES_ROOT
		/// HKLM = HKEY_LOCAL_MACHINE
		/// </summary>
		/// <param name="a_regKey">Use this string to set which registry key to change</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the key.</param>
		/// <param name="a_default">Default value to return if nothing was found.</param>
		/// <returns>Return either the value in the key, null or the default value.</returns>
		public static string getString(string a_regKey, string a_keyPath, string a_keyName, string a_default) {
			RegistryKey r;		
			// The whole string is compared exactly and case-sensitively. Any other text, including
			// lowercase names or full hive names such as HKEY_LOCAL_MACHINE, selects HKCU.
			switch(a_regKey) {
				case "HKCR":
					r=Registry.ClassesRoot;
					break;
				case "HKLM":
					r=Registry.LocalMachine;
					break;
				case "HKCU":					
					r=Registry.CurrentUser;		
					break;
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			return getString(r, a_keyPath, a_keyName, a_default);			
		}
		/// <summary>
		/// This function directly uses one of the enum values from ZENMEREX_REGKEY.
		/// </summary>
		/// <param name="a_regKey">ZENMEREX_REGKEY enums that are getting specified</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the key.</param>
		/// <returns>Return either the value in the key, null or the default value.</returns>
		public static string getString(ZENMEREX_REGKEY a_regKey, string a_keyPath, string a_keyName) {
			// A missing value returns an empty string, not null.
			return getString(a_regKey, a_keyPath, a_keyName, "");
		}
		public static string getString(string a_regKey, string a_keyPath, string a_keyName) {
			return getString(a_regKey, a_keyPath, a_keyName, "");
		}

		#endregion getString functions
		/// <summary>
		/// Returns the value in the registry converted to a boolean.
		/// </summary>
		/// <param name="a_regKey">HKCU, HKCR, HKLM to select which key to get</param>
		/// <param name="a_keyPath">Registry path, no root</param>
		/// <param name="a_keyName">Value</param>
		/// <param name="a_default">Value if value not set</param>
		/// <returns>REturns the value of the registry key.
		/// </returns>
		public static bool getBool(string a_regKey, string a_keyPath, string a_keyName, bool a_default) {
			string lx_temp=getString(a_regKey, a_keyPath, a_keyName, a_default.ToString());
			bool lx_value;

			// Convert.ToBoolean accepts only "True" or "False" in any letter case. bool.ToString
			// writes that form, so the default round-trips, while stored text such as "1" or "yes"
			// throws FormatException to the caller.
			lx_value=Convert.ToBoolean(lx_temp);			
			
			return lx_value;
		}
		/// <summary>
		/// Returns the value in the registry converted to an integer.
		/// </summary>
		/// <param name="a_regKey">HKCU, HKCR, HKLM to select which key to get</param>
		/// <param name="a_keyPath">Registry path, no root</param>
		/// <param name="a_keyName">Value</param>
		/// <param name="a_default">Value if value not set</param>
		/// <returns>REturns the value of the registry key. 0 if an error occurs.
		/// </returns>
		public static int getInt(string a_regKey, string a_keyPath, string a_keyName, long a_default) {
			string lx_temp=getString(a_regKey, a_keyPath, a_keyName, a_default.ToString());
			int lx_value=0;
			try {

				// A stored value or a long default outside the int range throws OverflowException
				// here. The catch shows a message box and returns 0, not the default.
				lx_value=Convert.ToInt32(lx_temp);
			} catch (Exception e) {
				MessageBox.Show(e.Message, "ERROR getInt(" + a_keyPath + "/" + a_regKey + ")");
				lx_value=0;
			}
			
			return lx_value;
		}

		public static long getLong(string a_regKey, string a_keyPath, string a_keyName, long a_default) {

			string lx_temp=getString(a_regKey, a_keyPath, a_keyName, a_default.ToString());
			long lx_value;

			// Unlike getInt, parse failures are not caught and propagate to the caller.
			lx_value=Convert.ToInt64(lx_temp);

			return lx_value;
		}

		private static string getString(RegistryKey lx_regKey, string a_keyPath, string a_keyName, string a_default) {
			RegistryKey lx_key;
			string lx_value = null;
			
			// The key is opened read-only. OpenSubKey gives null when the path does not exist, and
			// then the default is returned with nothing to close.
			lx_key=lx_regKey.OpenSubKey(a_keyPath, false);
			if (null==lx_key) {
				return a_default;
			}

			// GetValue returns null for a value name that does not exist, which maps to the
			// default. Existing values are turned into text with ToString, so DWORDs come back as
			// decimal strings.
			object lx_obj=lx_key.GetValue(a_keyName);			

			if (null==lx_obj) {
				lx_key.Close();
				return a_default;
			}
			lx_value=lx_obj.ToString();
			lx_key.Close();
			return lx_value;
		}
		private static bool deleteKey(RegistryKey lx_regKey, string a_keyPath, string a_keyName) {
			RegistryKey lx_key;

			try {
				// The key is opened writable because deletion needs it. A missing path gives null,
				// so both deletes below throw, and the method reports both errors and returns
				// false.
				lx_key=lx_regKey.OpenSubKey(a_keyPath, true);
				} catch (Exception e) {
						MessageBox.Show("deleteKey(" + a_keyPath + ", " + a_keyName + ")\nError " + e.Message, e.Source);
						return false;
				}

			try {
				// a_keyName may name either a subkey or a value. The subtree delete is tried
				// first, and any failure falls through to deleting a value of that name.
				lx_key.DeleteSubKeyTree(a_keyName);
				lx_key.Close();
				return true;
			} catch (Exception e) {
				try {
						lx_key.DeleteValue(a_keyName);
						lx_key.Close();
						return true;
					} catch (Exception e2) {
						MessageBox.Show("deleteKey(" + a_keyPath + ", " + a_keyName + ")\nError 1: " + e.Message + "\nError 2: " + e2.Message, e2.Source);
						if (null!=lx_key) lx_key.Close();
						return false;
					}
			}
		}
		public static bool deleteKey(ZENMEREX_REGKEY regKey, string a_keyPath, string a_keyName) {
			RegistryKey r;		
			switch(regKey) {
				case ZENMEREX_REGKEY.HKCR:
					r=Registry.ClassesRoot;
					break;
				case ZENMEREX_REGKEY.HKLM:
					r=Registry.LocalMachine;
					break;
				case ZENMEREX_REGKEY.HKCU:
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			return deleteKey(r, a_keyPath, a_keyName);			
		}
		public static bool deleteKey(string a_regKey, string a_keyPath, string a_keyName) {
			RegistryKey r;		
			switch(a_regKey) {
				case "HKCR":
					r=Registry.ClassesRoot;
					break;
				case "HKLM":
					r=Registry.LocalMachine;
					break;
				case "HKCU":					
					r=Registry.CurrentUser;		
					break;
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			return deleteKey(r, a_keyPath, a_keyName);			
		}


		public static bool setString(ZENMEREX_REGKEY a_regKey, string a_keyPath, string a_keyName, object a_keyValue) {
			RegistryKey r;		

			switch(a_regKey) {
				case ZENMEREX_REGKEY.HKCR:
					r=Registry.ClassesRoot;
					break;
				case ZENMEREX_REGKEY.HKLM:
					r=Registry.LocalMachine;
					break;
				case ZENMEREX_REGKEY.HKCU:
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			// The key path is created when it does not exist yet, so writing never needs a prior
			// setup step.
			return setString(r, a_keyPath, a_keyName, a_keyValue);			
		}
		public static bool setString(string a_regKey, string a_keyPath, string a_keyName, object a_keyValue) {
			RegistryKey r;		

			switch(a_regKey) {
				case "HKCR":
					r=Registry.ClassesRoot;
					break;
				case "HKLM":
					r=Registry.LocalMachine;
					break;
				case "HKCU":					
				default:						
					r=Registry.CurrentUser;		
					break;
			}
			return setString(r, a_keyPath, a_keyName, a_keyValue);			
		}
		public static bool setBool(string a_regKey, string a_keyPath, string a_keyName, object a_keyValue) {
			return setString(a_regKey, a_keyPath, a_keyName, a_keyValue);
		}
		public static bool setLong(string a_regKey, string a_keyPath, string a_keyName, object a_keyValue) {
			return setString(a_regKey, a_keyPath, a_keyName, a_keyValue);
		}

		/**
		 * lx_regKey is the REGISTRY ROOT - HKLM HKCU HKCR
		 */
		private static bool setString(RegistryKey lx_regKey, string a_keyPath, string a_keyName, object a_keyValue) {

			// open the key (get a reference to it)
			RegistryKey lx_key=lx_regKey.OpenSubKey(a_keyPath, true);

			// see if it exists
			if (null==lx_key) {
				// create it if it doesn't exist.
				lx_key=lx_regKey.CreateSubKey(a_keyPath);
			}

			// could not open key and create it.
			if (null==lx_key) {
				return false;
			}

			// ok
			try {
				// Every value is stored as a registry string, so setBool and setLong write text
				// that getBool and getLong parse back. A null a_keyValue throws here and makes the
				// method return false.
				lx_key.SetValue(a_keyName, a_keyValue.ToString());				
				lx_key.Close();
				return true;
			} catch {
				lx_key.Close();
				return false;
			}
		}

		#region getDWORD functions
		/// <summary>
		/// This function returns the requested key as a long integer using a ZENMEREX_REGKEY argument for which key to get.
		/// </summary>
		/// <param name="regKey">ZENMEREX_REGKEY value for which registry key to use</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the value to return.</param>
		/// <param name="a_default">Default value to return if nothing is returned.</param>
		/// <returns>Returns either the key value or the default value.</returns>
		public static ulong getDWORD(ZENMEREX_REGKEY regKey, string a_keyPath, string a_keyName, long a_default) {
			ulong lx_retval;
			string lx_temp=getString(regKey, a_keyPath, a_keyName, a_default.ToString());
			// Only the low 32 bits of the parsed long are kept, so "-1" reads back as 4294967295
			// and "4294967296" as 0. Text that is not an integer, or is outside the long range,
			// throws from Convert.ToInt64 to the caller.
			lx_retval=unchecked((uint)Convert.ToInt64(lx_temp));
			return lx_retval;
		}
		/// <summary>
		/// This function returns the requested key as a long integer using a string argument for which key to get.
		/// </summary>
		/// <param name="regKey">String version of the possible keys; HKCU, HKCR or HKLM</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the value to return.</param>
		/// <param name="a_default">Default value to return if nothing is returned.</param>
		/// <returns>Returns either the key value or the default value.</returns>
		public static ulong getDWORD(string regKey, string a_keyPath, string a_keyName, long a_default) {
			ulong lx_retval;
			string lx_temp=getString(regKey, a_keyPath, a_keyName, a_default.ToString());
			// This has the same 32-bit truncation as the enum overload, so a negative stored value
			// comes back as its two's-complement DWORD.
			lx_retval=unchecked((uint)Convert.ToInt64(lx_temp));
			return lx_retval;
		}
		/// <summary>
		/// This function returns the requested key as a long integer using a ZENMEREX_REGKEY argument for which key to get.
		/// Default value returned is 0.
		/// </summary>
		/// <param name="regKey">ZENMEREX_REGKEY value for which registry key to use</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the value to return.</param>		
		/// <returns>Returns either the key value or the default value of 0.
		/// </returns>
		public static ulong getDWORD(ZENMEREX_REGKEY regKey, string a_keyPath, string a_keyName) {			
			ulong lx_retval;
			// The default here is "0", so a missing value yields 0 instead of passing an empty
			// string to Convert.ToInt64, which would throw.
			string lx_temp=getString (regKey, a_keyPath, a_keyName, "0");
			lx_retval=unchecked((uint)Convert.ToInt64(lx_temp));
			return lx_retval;
		}
		/// <summary>
		/// This function returns the requested key as a long integer using a string argument for which key to get.
		/// Default value returned is 0.
		/// </summary>
		/// <param name="regKey">String version of the possible keys; HKCU, HKCR or HKLM</param>
		/// <param name="a_keyPath">Path in the registry that contains this registry key.</param>
		/// <param name="a_keyName">Name of the value to return.</param>		
		/// <returns>Returns either the key value or the default value of 0.
		/// </returns>
		public static ulong getDWORD(string regKey, string a_keyPath, string a_keyName) {
			ulong lx_retval;
			string lx_temp=getString (regKey, a_keyPath, a_keyName, "0");
			lx_retval=unchecked((uint)Convert.ToInt64(lx_temp));
			return lx_retval;
		}

		#endregion getDWORD functions
	}
}
