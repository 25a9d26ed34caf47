/*
 * Finds which .NET Framework versions are installed by reading the subkeys of the NDP setup key in
 * the local-machine registry, keeping those whose Install value is 1. The result is cached on
 * first use, and the version checks, installed flags and download prompt all read from that cached
 * list. When a required version is missing, DialogCheckForVersion asks the user and can open the
 * matching download page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WallpaperRandomizer
{
    public class NETFramework
    {
        /// <summary>
        /// Filled once by AvailableVersions and never refreshed for the life of the process.
        /// </summary>
        private static List<string> installedVersions;

        public enum Version
        {
            Version1_1,
            Version2_0,
            Version3_0,
            Version3_5
        }

        /// <summary>
        /// Registry subkey names compared against the names collected from the NDP key.
        /// </summary>
        public const string Version1_1 = "v1.1.4322";
        public const string Version2_0 = "v2.0.50727";
        public const string Version3_0 = "v3.0";
        public const string Version3_5 = "v3.5";

        public const string Version1_1Url = "http://www.microsoft.com/downloads/details.aspx?FamilyId=262D25E3-F589-4842-8157-034D1E7CF3A3&displaylang=en";
        public const string Version2_0Url = "http://www.microsoft.com/downloads/details.aspx?FamilyID=0856EACB-4362-4B0D-8EDD-AAB15C5E04F5&displaylang=en";
        public const string Version3_0Url = "http://www.microsoft.com/downloads/details.aspx?FamilyID=10CC340B-F857-4A14-83F5-25634C3BF043&displaylang=en";
        public const string Version3_5Url = "http://www.microsoft.com/downloads/details.aspx?FamilyId=333325FD-AE52-4E35-B531-508D977D32A6&displaylang=en";

        public static List<string> AvailableVersions
        {
            get
            {
                // The registry is read only on the first access; later calls return the same list.
                if (installedVersions == null)
                {
                    installedVersions = new List<string>();

                    string subkey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP";
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey);
                    string[] installations = key.GetSubKeyNames();

                    foreach (string version in installations)
                    {
                        RegistryKey installation = key.OpenSubKey(version);
                        // A missing or non-integer Install value gives null, which is not equal to
                        // 1, so that version is not counted.
                        bool success = ((installation.GetValue("Install") as int?) == 1);
                        installation.Close();
                        if (success)
                        {
                            installedVersions.Add(version);
                        }
                    }
                    key.Close();
                }
                return installedVersions; 
            }
        }

        /// <summary>
        /// Maps the enum to its registry name; any undefined enum value returns false.
        /// </summary>
        public static bool CheckForVersion(Version version)
        {
            switch (version)
            {
                case Version.Version1_1:
                    return AvailableVersions.Contains(Version1_1);
                case Version.Version2_0:
                    return AvailableVersions.Contains(Version2_0);
                case Version.Version3_0:
                    return AvailableVersions.Contains(Version3_0);
                case Version.Version3_5:
                    return AvailableVersions.Contains(Version3_5);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same mapping as CheckForVersion, then defers to the string overload, which shows the
        /// prompt.
        /// </summary>
        public static bool DialogCheckForVersion(Version version)
        {
            switch (version)
            {
                case Version.Version1_1:
                    return DialogCheckForVersion(Version1_1);
                case Version.Version2_0:
                    return DialogCheckForVersion(Version2_0);
                case Version.Version3_0:
                    return DialogCheckForVersion(Version3_0);
                case Version.Version3_5:
                    return DialogCheckForVersion(Version3_5);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true only if the version is installed; otherwise it asks the user and returns
        /// false whatever the answer.
        /// </summary>
        public static bool DialogCheckForVersion(string version)
        {
            if(!AvailableVersions.Contains(version))
            {
                if (MessageBox.Show("This application needs a newer version of .NET Runtime, want to download it now?", ".NET Runtime " + version + " Required", MessageBoxButtons.YesNo, MessageBoxIcon.Stop) == DialogResult.Yes)
                {
                    // Opens the download page through the shell only when the user answers Yes.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DownloadUrl(version)) { UseShellExecute = true });
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for any string that is not one of the four version constants.
        /// </summary>
        public static string DownloadUrl(string version)
        {
            switch (version)
            {
                case Version1_1:
                    return Version1_1Url;
                case Version2_0:
                    return Version2_0Url;
                case Version3_0:
                    return Version3_0Url;
                case Version3_5:
                    return Version3_5Url;
            }
            return null;
        }

        /// <summary>
        /// Shortcut flags that each read the same cached list.
        /// </summary>
        public static bool V11Installed { get { return AvailableVersions.Contains(Version1_1); } }
        public static bool V20Installed { get { return AvailableVersions.Contains(Version2_0); } }
        public static bool V30Installed { get { return AvailableVersions.Contains(Version3_0); } }
        public static bool V35Installed { get { return AvailableVersions.Contains(Version3_5); } }

    }
}
