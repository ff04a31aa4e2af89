/*
 * Reports the Windows version and the bitness of the process and OS. The version is detected
 * lazily: the first read of version or version_str runs detect_version, which asks WMI for
 * Win32_OperatingSystem.Version, parses major.minor.build and maps it to VERSION. The active user
 * name also comes from WMI and can be translated to a SID.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;

namespace util
{
	internal static class os
	{
		public static string version_str
		{
			get {
				// unknown is the not-yet-detected sentinel; detect_version replaces it once it
				// returns normally, so the WMI query then does not run again.
				if (_version == VERSION.unknown) {
					detect_version ();
				}
				return _version_str;
			}
		}

		public static VERSION version
		{
			get {
				if (_version == VERSION.unknown) {
					detect_version ();
				}
				return _version;
			}
		}

		public enum VERSION
		{
			unknown,
			unsupported,

			// Add more versions here
			winvista,
			win7,
			win8,
			win81,
			win10,
            win11
		}

		public static readonly bool is_64bit_process = (IntPtr.Size == 8);
		/// <summary>
		/// Field initializers run in textual order, so is_64bit_process is already set here. A
		/// 64-bit process implies a 64-bit OS; otherwise a 32-bit process checks whether it runs
		/// under WOW64.
		/// </summary>
		public static readonly bool is_64bit_os      = is_64bit_process || check_is_wow64 ();
		public static readonly int get_bits          = is_64bit_os ? 64 : 32;

		static VERSION _version = VERSION.unknown;
		static string _version_str;

		static bool check_is_wow64 ()
		{
			if ((Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1) ||
				 Environment.OSVersion.Version.Major >= 6) {
				using (Process currentProcess = Process.GetCurrentProcess())
				{
					bool is_wow64;
					// If the call fails, the OS is reported as 32-bit.
					if (!winapi.IsWow64Process(currentProcess.Handle, out is_wow64)) {
						return false;
					}
					return is_wow64;
				}
			}

			return false;
		}

		public static SecurityIdentifier NameToSID(string name)
		{
			return (SecurityIdentifier)new NTAccount(name).Translate(typeof(SecurityIdentifier));
		}

		public static string GetActiveUser()
		{
			string query = @"SELECT * FROM Win32_ComputerSystem";
			// Stays "Unknown" when no row arrives or UserName is null, and GetActiveUserSID then
			// tries to translate that string.
			string result = "Unknown";
			WMI.Query(query, (item) => {
				object oUserName = item["UserName"];
				if(oUserName != null)
				{
					result = oUserName.ToString();
				}
			});
			return result;
		}
		
		public static SecurityIdentifier GetActiveUserSID()
		{
			return NameToSID(GetActiveUser());
		}

		public static string GetActiveUserSIDString()
		{
			return GetActiveUserSID().ToString();
		}

		private static string get_version_with_wmi()
		{
			string query = @"SELECT Version FROM Win32_OperatingSystem";

			string version = null;
			WMI.Query(query, (item) => {
				object oVersion = item["Version"];
				if (oVersion != null)
				{
					version = oVersion.ToString();
				}
			});
			return version;
		}

		private static (int major, int minor, int build) parse_version_string(string version_string)
		{
			int major = 0;
			int minor = 0;
			int build = 0;

			if (!string.IsNullOrEmpty(version_string))
			{
				// Needs at least three numeric dot-separated parts, else (0,0,0). For example,
				// "10.0.22631" gives (10, 0, 22631); any parts after the third are ignored.
				var parts = version_string.Split('.');
				if (parts.Length >= 3 && int.TryParse(parts[0], out int majorPart) && int.TryParse(parts[1], out int minorPart) && int.TryParse(parts[2], out int buildPart))
				{
					major = majorPart;
					minor = minorPart;
					build = buildPart;
				}
			}

			return (major, minor, build);
		}

        private static void detect_version()
        {
            string version_str = get_version_with_wmi();

            // The defaults are set before the platform check, so a non-NT system ends detection as
            // unsupported with "0.0.0".
            _version = VERSION.unsupported;
            _version_str = "0.0.0";

            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;

			if (!string.IsNullOrEmpty(version_str))
			{
				_version_str = version_str;
			}

			var (major, minor, build) = parse_version_string(version_str);

            // A major below 6, or an unlisted 6.x minor, stays unsupported. Build 22000 splits
            // 10.0 in two: 10.0.19045 gives win10 and 10.0.22631 gives win11.
            if (major < 6) return;
            if (major == 6 && minor == 0) _version = VERSION.winvista;
            if (major == 6 && minor == 1) _version = VERSION.win7;
            if (major == 6 && minor == 2) _version = VERSION.win8;
            if (major == 6 && minor == 3) _version = VERSION.win81;
            if (major == 10 && minor == 0 && build < 22000) _version = VERSION.win10;
            if (major == 10 && minor == 0 && build >= 22000) _version = VERSION.win11;
        }
	}
}
