/*
 * Detects installed software by reading HKEY_LOCAL_MACHINE: .NET Framework 3.5, WPF 3.0, Windows
 * Media Player 10 or later, and Visual Studio 2005 or 2008. Every public check goes through
 * GetRegistryValue, which reports a value only when its key opens, its registry kind matches the
 * one requested and it is non-null. A missing key or value, or a kind mismatch, makes a check
 * return false. The Visual Studio checks share IsVSVersionInstalled, which needs only the presence
 * of a named string value.
 */
using System;
using System.Globalization;
using Microsoft.Win32;


namespace TT
{
    public class VersionDetector
    {
        #region Constants\fields\properties

        /// <summary>
        /// Value name read under the 3.5 key by IsNetfx35Installed.
        /// </summary>
        private const string Netfx11PlusRegValueName = "Install";
        private const string Netfx11PlusSPxRegValueName = "SP";

        private const string Netfx30RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0\Setup";
        private const string Netfx35RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.5";

        private const string Netfx30PlusRegValueName = "InstallSuccess";
        private const string Netfx30PlusVersionRegValueName = "Version";
        private const string Netfx35PlusBuildRegValueName = "Build";

        private const string Netfx30PlusWCFRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0\Setup\Windows Communication Foundation";
        private const string Netfx30PlusWPFRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0\Setup\Windows Presentation Foundation";
        private const string Netfx30PlusWFRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0\Setup\Windows Workflow Foundation";

        private const string Netfx30PlusWFPlusVersionRegValueName = "FileVersion";

        /// <summary>
        /// Key and value holding the player version as a comma-separated string whose first part is
        /// parsed as the major version.
        /// </summary>
        private const string MediaPlayerVersionKey = @"Software\Microsoft\MediaPlayer\PlayerUpgrade";
        private const string MediaPlayerVersionValueName = "PlayerVersion";

        /// <summary>
        /// VS2005Key and VS2008Key below are names of string values under this key, not subkeys.
        /// </summary>
        private const string VSKeyRoot = @"Software\Microsoft\VisualStudio\SxS\VS7\";
        private const string VS2005Key = "8.0";
        private const string VS2008Key = "9.0";

        private const string VSSPRegValueName = "SP";

        // Specified version number
        private const int MediaPlayerVersion = 10;
        
        #endregion

        #region Private methods

        /// <summary>
        /// Reads one value into data and returns whether it was found. To count, the subkey must
        /// open, GetValueKind must equal kind and the stored object must be non-null; it is then
        /// converted with the invariant culture, so a DWord read as int gives its number. On any
        /// miss data stays default(T), such as 0 for int.
        /// </summary>
        private static bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
        {
            bool found = false;
            data = default(T);

            using (RegistryKey localKey = RegistryKey.OpenRemoteBaseKey(hive, String.Empty))
            {
                if (localKey != null)
                {
                    using (RegistryKey subkey = localKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subkey != null)
                        {
                            try
                            {
                                // Checking the kind first means a value stored under another kind,
                                // such as a string where a DWord is wanted, counts as not found.
                                RegistryValueKind actualKind = subkey.GetValueKind(value);
                                if (actualKind == kind)
                                {
                                    object objData = subkey.GetValue(value, null);
                                    if (objData != null)
                                    {
                                        data = (T)Convert.ChangeType(objData, typeof(T), CultureInfo.InvariantCulture);
                                        found = true;
                                    }
                                }
                            }
                            catch (System.IO.IOException)
                            {
                                // the key/value entry doesn't exist
                            }
                        }
                    } // using - subkey
                } // if
            }// using - localKey

            return found;
        }

        #endregion

        #region Methods
    
        public static bool IsNetfx35Installed()
        {
            bool installed = false;

            // When the value is set to 1, .NET Framework 3.5 is successfully installed.
            int installSuccess = 0;
            // Any other number, a missing value or a non-DWORD entry all leave installed false.
            if(GetRegistryValue<int>(RegistryHive.LocalMachine, Netfx35RegKeyName, Netfx11PlusRegValueName, RegistryValueKind.DWord, out installSuccess))
            {
                if (installSuccess == 1)
                    installed = true;
            }
             
            return installed;
        }

        /// <summary>
        /// It checks if WPF 3.0 is installed.
        /// Only WPF 3.0 installatoin keeps info about .NET Framework version.
        /// So when .NET Framework 3.0 is installed, it might be either WF, WPF, or WCF for now.
        /// </summary> 
        public static bool IsNetfx30WPFInstalled()
        {
            bool installed = false;

            // When the value is set to 1, WPF 3.0 is successfully installed.
            int installSuccess = 0;
            // Reads InstallSuccess under the WPF subkey of the 3.0 setup key.
            if(GetRegistryValue<int>(RegistryHive.LocalMachine, Netfx30PlusWPFRegKeyName, Netfx30PlusRegValueName, RegistryValueKind.DWord, out installSuccess))
            {
                if(installSuccess == 1)
                    installed = true;
            }
            
            return installed;
        }

        public static bool IsMediaPlayer10Installed()
        {
            bool installed = false;

            string playerVersion = String.Empty;
            // The read succeeds only for a REG_SZ value.
            if(GetRegistryValue<string>(RegistryHive.LocalMachine, MediaPlayerVersionKey, MediaPlayerVersionValueName, RegistryValueKind.String, out playerVersion))
            {
                string[] parts = playerVersion.Split(new char[] {','});
                int version = -1;
                // Needs at least two comma-separated parts and a numeric first part; for example
                // 12,0,7601 yields 12 and passes, while a lone 10 with no comma fails.
                if (parts.Length >= 2 && int.TryParse(parts[0], out version))
                {
                    installed = version >= MediaPlayerVersion;
                }
            }

            return installed;
        }

        /// <summary>
        /// versionKey names a string value under VSKeyRoot, such as the 8.0 or 9.0 constants.
        /// </summary>
        public static bool IsVSVersionInstalled(string versionKey)
        {
            bool installed = false;

            string sp = String.Empty;

            // key: HKEY_LOCAL_MACHINE\Software\Microsoft\VisualStudio\SxS\VS7\

            // IF VS2008: the existence of value 9.0 under that key
            // IF VS2005: the existence of value 8.0 under that key
            if(GetRegistryValue<string>(RegistryHive.LocalMachine, VSKeyRoot, versionKey, RegistryValueKind.String, out sp))
            {
                // The content read into sp is not examined; existence as a string value is enough.
                installed = true;
            }

            return installed;
        }

        public static bool IsVS2005Installed()
        {
            return IsVSVersionInstalled(VS2005Key);
        }

        public static bool IsVS2008Installed()
        {
            return IsVSVersionInstalled(VS2008Key);
        }

        #endregion
    }
}
