namespace JalreLio
{
    using System;
    using Microsoft.Win32;

    class Program
    {
        /// <summary>
        /// The system statistic key used to read and write the registry values.
        /// </summary>
        const string SystemStatistickey = "System Statistic";

        const string HECRAS410HKLMKey = @"Software\ValdaVo\GeoHECRAS\SOLNEVEL2304\Projects";

        // Defaults to be used if no args are provided.
        static string sourceControllerName = "SOLNEVEL2304";
        static string targetControllerName = "SOLNEVEL501";
        static string sourceControllerPath = @"C:\Program Files (x86)\CivilGEO\GeoHECRAS\HEC-RAS Engines\4.1.0";
        static string targetControllerPath = @"C:\Program Files (x86)\CivilGEO\GeoHECRAS\HEC-RAS Engines\5.0.1";
        static int targetControllerVersion = 501;
        static int sourceControllerVersion = 410;

        /// <param name="args">Contains 6 entries in the following order: source controller path,
        /// source controller name, source controller version, target controller path,
        /// target controller name and target controller version.</param>
        static void Main(string[] args)
        {
            // Fewer than six arguments keeps every default; extra arguments are ignored.
            if (args.Length >= 6)
            {
                sourceControllerPath = args[0];
                sourceControllerName = args[1];
                // A failed parse leaves the version at 0 rather than keeping the default, which
                // then changes the offset.
                Int32.TryParse(args[2], out sourceControllerVersion);

                targetControllerPath = args[3];
                targetControllerName = args[4];
                Int32.TryParse(args[5], out targetControllerVersion);
            }

            var key = GetSystemStatsRegistryKey(sourceControllerPath, sourceControllerName);
            var value = TryGetRegistryValue(key, false);

            if (string.IsNullOrEmpty(value))
            {
                value = TryGetRegistryValue(HECRAS410HKLMKey, true);
                // The machine-wide value belongs to the 4.1.0 engine, so the offset is computed
                // from 410 whatever version was passed in.
                sourceControllerVersion = 410;
            }

            // With no value in either place the target is left untouched.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Throws if the stored text is not a whole number, and nothing is written in that
            // case.
            var systemStatsValue = Convert.ToInt64(value);
            // Shifts the counter by the version difference; with the defaults 501 - 410 adds 91,
            // so a stored 1000 becomes 1091.
            systemStatsValue += targetControllerVersion - sourceControllerVersion;

            key = GetSystemStatsRegistryKey(targetControllerPath, targetControllerName);
            UpdateSysStats(key, Convert.ToString(systemStatsValue));
        }

        static void UpdateSysStats(string key, string value)
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(key, true);
                if (regKey == null)
                {
                    // The key returned by CreateSubKey is closed at once, and the key is reopened
                    // for writing in order to get a handle that the finally block closes.
                    Registry.CurrentUser.CreateSubKey(key)?.Close();
                    regKey = Registry.CurrentUser.OpenSubKey(key, true);
                }
                if (regKey != null)
                {
                    regKey.SetValue(SystemStatistickey, value);
                }
            }
            finally 
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        static string TryGetRegistryValue(string key, bool searchInLocalMachine)
        {
            RegistryKey regKey = null;

            try
            {
                // Opened read-only; the machine-wide key is only read, never written.
                regKey = searchInLocalMachine ? Registry.LocalMachine.OpenSubKey(key) : Registry.CurrentUser.OpenSubKey(key);
                if (regKey != null)
                {
                    object regValue = regKey.GetValue(SystemStatistickey);
                    if (regValue != null)
                    {
                        return Convert.ToString(regValue);
                    }
                }
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            return string.Empty;
        }

        static string GetSystemStatsRegistryKey(string enginePath, string engineName)
        {
            // The engine path is embedded as a key name, so its backslashes produce nested
            // subkeys.
            return string.Format(@"Software\VB and VBA Program Settings\{0}\{1}\projects", enginePath, engineName);
        }
    }
}
