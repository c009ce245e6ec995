/*
 * Gathers names and paths derived from the entry assembly and RootConst. The static constructor
 * sets the friendly name, the program variation and the executable folder. If the entry
 * executable's name does not yield a supported variation, the constructor throws, and every use of
 * Const then fails with TypeInitializationException. The storage-folder properties recompute their
 * paths on each read, and the helper methods create the folders they return.
 */
using System;
using System.IO;
using System.Reflection;

namespace Console.Model
{
	public static class Const
	{
		public const string CONFIG_FILENAME = "Config.xml"; // @MUFC510
		public const string QB_NAME = "QB";
		public const int DEFAULT_PORT = 10021;
		public static string FRIENDLY_NAME;
		public static string SUITE_COMM_REG_KEY;

		public static string NAME
		{
			// Used as the name passed to every storage-directory lookup below.
			get { return RootConst.ACRONYM + VARIATION2; }
		}

		public static string DCSUITE_EXE_NAME
		{
			get { return RootConst.ACRONYM + "Suite.exe"; }
		}

		public static string DEVICE_SUITE_PACK_NAME
		{
			get { return "VALBERIO_App.suite"; }
		}

		public static string DCSUITE_REG_KEY
		{
			get { return "Software" + "\\" + RootConst.COMPANY + "\\" + RootConst.ACRONYM + "Suite"; }
		}

		public static readonly string VARIATION2;
		/// <summary>
		/// Example: an entry file named DCSync.exe gives DCSync without its extension, then Sync
		/// once the first two characters are dropped.
		/// </summary>
		static Const()
		{
			SUITE_COMM_REG_KEY = "Software\\VALBERIO\\SuiteCommunication";
			// Reads the entry assembly's product attribute; the beta suffix is appended when
			// RootConst.BETA is set.
			FRIENDLY_NAME = GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product);
			if (RootConst.BETA)
			{
				FRIENDLY_NAME += " (beta)";
			}

			string fileName = Assembly.GetEntryAssembly().Location;
			VARIATION2 = Path.GetFileNameWithoutExtension(fileName).Substring(2); // DC<Console> VS DC<Sync>
			if (VARIATION2 != "Console" && VARIATION2 != "Sync")
				throw new NotSupportedException("Current config not supported");

			PC_EXE_DIR = Path.GetDirectoryName(fileName);
		}

		public static readonly string PC_EXE_DIR;

		public static string GetAssemblyAttribute<T>(Func<T, string> val) where T : Attribute {
			var a = (T)Assembly.GetEntryAssembly().GetCustomAttribute(typeof(T));
			return val(a);
		}
		
		public static string ROOT_STORAGE_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, null, true); }
		}

		public static string APP_STORAGE_DIR // @MUFC510		
		{
			get { return RootConst.GetRootStorageDir2(NAME, "App\\", true); }
		}

		public static string SYNC_STORAGE_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, "Sync\\", true); }
		}

		public static string FETCH_STORAGE_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, "Database\\", true); }
		}

		public static string TEMP_STORAGE_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, "Temp\\", true); }
		}

		public static string NETWORK_STORAGE_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, "Network\\", true); }
		}

		public static string QB_DIR // @MUFC510
		{
			get { return RootConst.GetRootStorageDir2(NAME, QB_NAME, true); }
		}

		public static string LISTENER_DB_FILE_PATH // @DC3 @NETFIX
		{
			get { return Path.Combine(NETWORK_STORAGE_DIR, "DeviceNetReport.db"); }
		}

		public static string APP_SUITE_CACHE_FILE_PATH // @DC2.004
		{
			get { return APP_STORAGE_DIR + "VALBERIO_App.xml"; }
		}

		public static string DEVICE_DIR // @DC2.460
		{
			get { return RootConst.GetRootStorageDir2(NAME, "Devices", true); }
		}

		/// <summary>
		/// Each call creates the folder if it is absent (CreateDirectory does nothing when it
		/// already exists) and returns its path. GetQBFilesDir builds on this, so both levels exist
		/// afterwards.
		/// </summary>
		public static string GetOneDeviceDir(string serialNum) // @DC2.460
		{
			string dir = Path.Combine(DEVICE_DIR, serialNum);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string GetQBFilesDir(string serialNum) // @DC2.460
		{
			string dir = Path.Combine(GetOneDeviceDir(serialNum), QB_NAME);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string GetNetworkStorageDir(string subFolder)
		{
			string dir = Path.Combine(NETWORK_STORAGE_DIR, subFolder);
			Directory.CreateDirectory(dir);
			return dir;
		}
		/// <summary>
		/// Appends the text exactly as given, with no newline or timestamp, and swallows any
		/// exception raised while creating the folder or writing.
		/// </summary>
		public static void LogMessage(string message) // @DC3 @LOGFILE
		{
			try
			{
				string logPath = "C:\\Users\\Public\\Documents\\VALBERIO\\DC\\Logs\\";
				string logFilename = "consolelog.txt";

				if (!Directory.Exists(logPath))
				{
					Directory.CreateDirectory(logPath);
				}
				File.AppendAllText(logPath + logFilename, message);
			}
			catch (Exception)
			{

			}
		}
	}
}
