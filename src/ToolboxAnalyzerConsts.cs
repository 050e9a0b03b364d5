/*
 * Holds the registry key formats, file names and version tables shared across the analyzer, with
 * the version maps filled once by the static constructor. The format strings take string.Format
 * arguments: the LM formats take an optional node segment such as \WOW6432Node in {0}, and the
 * per-version keys take a version string from VsVersionsString, such as 17.0. GetDXVersionString
 * turns the packed integers in VSSupportedVersions into dotted strings, and GetVersionMajor reads
 * the leading number of a VsVersionsString entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolboxAnalyzer {
    public static class ToolboxAnalyzerConsts {
        public const string ToolboxAnalyzerCaption = "DevExpress Toolbox Analyzer";
        public const string KeyToolboxControlsInstallerAssemblyFoldersExCacheCU_Format = @"Software\Microsoft\VisualStudio\{0}\ToolboxControlsInstaller_AssemblyFoldersExCache";
        public const string KeyToolboxControlsInstallerCacheCU_Format = @"Software\Microsoft\VisualStudio\{0}\ToolboxControlsInstallerCache";
        /// <summary>
        /// {0} is a segment placed right after SOFTWARE, like the \WOW6432Node that
        /// VSController2017Under passes to KeyVisualStudioLMFormat, and {1} is a version such as
        /// 16.0.
        /// </summary>
        public const string KeyToolboxControlsInstallerLMFormat = @"SOFTWARE{0}\Microsoft\VisualStudio\{1}\ToolboxControlsInstaller";
        public const string KeyVisualStudioLMFormat = @"SOFTWARE{0}\Microsoft\VisualStudio";
        public const string KeyVisualStudioLMFullFormat = @"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Microsoft\VisualStudio";
        public const string KeyMicrisoftSDKsFormat = @"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Microsoft\Microsoft SDKs";
        public static string[] KeysRootDevExpressFormat = new string[] { "SOFTWARE{0}\\DevExpress\\Components", "SOFTWARE{0}\\DevExpress\\DevExtreme" };
        public const string KeyVisualStudioCU = @"SOFTWARE\Microsoft\VisualStudio";
        public const string KeyVisualStudioCUInUsersFormat = @"HKEY_USERS\{0}\Software\Microsoft\VisualStudio";
        public const string CurrentUserKeyName = @"HKEY_USERS";
        public const string TbCIAssemblyFoldersExCache_regFileName = "ToolboxControlsInstaller_AssemblyFoldersExCache.reg";
        public const string TbCICache_regFileName = "ToolboxControlsInstallerCache.reg";
        public const string VsLogFileName = "ActivityLog";
        public const string BackupFolderName = "backup";
        /// <summary>
        /// Doubled braces are string.Format escapes, so formatting with 17.0 yields a key that ends
        /// in a GUID segment wrapped in single braces.
        /// </summary>
        public const string KeyInstallerPackagesx64_Format = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{0}\Packages\{{2c298b35-07da-45f1-96a3-be55d91c8d7a}}";
        public const string KeyInstallerPackagesx32_Format = @"SOFTWARE\Microsoft\VisualStudio\{0}\Packages\{{2c298b35-07da-45f1-96a3-be55d91c8d7a}}";
        public const string VSLocalDataRelativePath_Format = @"Microsoft\VisualStudio\{0}";
        public const string ActivityLog_GetToolboxItemsFromAssemblyPart = "Attempting to get Toolbox items from Assembly";
        public const string AssemblyNameRIA = "Microsoft.ServiceModel.DomainServices.";
        public const string AssemblyNameToolboxInstallerPackage = "Microsoft.VisualStudio.IDE.ToolboxControlsInstaller.ToolboxInstallerPackage";
        public const string AppDataFolderRelativePath = "DX Toolbox Analyzer";
        /// <summary>
        /// Filled only for v2017, v2019 and v2022, so indexing it with any other version throws
        /// KeyNotFoundException. Its values have the same form as the first three digits of the
        /// VSSupportedVersions entries, as with 212 and 21203.
        /// </summary>
        public static readonly Dictionary<VsVersion, int> VSFullSupportedMinMajor = new Dictionary<VsVersion, int>();
        public static readonly Dictionary<VsVersion, List<int>> VSSupportedVersions = new Dictionary<VsVersion, List<int>>();
        public static readonly Dictionary<VsVersion, List<string>> VSSupportedVersionsString = new Dictionary<VsVersion, List<string>>();
        /// <summary>
        /// The second alternative describes an assembly display name: a name, a Version of up to
        /// four parts of one or two digits each, a Culture that is neutral or a code such as en-US,
        /// and a 16-hex-digit PublicKeyToken.
        /// </summary>
        public const string AssebmlyPattern = @"(.*\w?\s?)|.*\w?\s?,\s?Version=(\d{1,2}\.?){1,4}\s?,\s?Culture=(neutral|\w{2}-\w{2})\s?,\sPublicKeyToken=[A-Fa-f0-9]{16}.*";
        public const string PrivateRegistryHiveName = "VSPrivateRegistry";
        public const string PrivateregistryBackupFileName = "privateregistryBackup.bin";

        static Dictionary<VsVersion, string> vsVersionsString;
        public static Dictionary<VsVersion, string> VsVersionsString {
            get {
                return vsVersionsString;
            }
        }

        static Dictionary<VsVersion, string> vsFullVersionsString;
        public static Dictionary<VsVersion, string> VsFullVersionsString {
            get {
                return vsFullVersionsString;
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so the three public dictionaries already
        /// exist when it fills them; VSSupportedVersionsString is built last because it converts
        /// the VSSupportedVersions lists.
        /// </summary>
        static ToolboxAnalyzerConsts() {
            //vs installer versions
            vsVersionsString = new Dictionary<VsVersion, string>();
            // Maps each edition to the version string used in registry paths, local data folders
            // and DTE names; any version that callers look up through VsVersionsString must be
            // listed here.
            vsVersionsString.Add(VsVersion.v2022, "17.0");
            vsVersionsString.Add(VsVersion.v2019, "16.0");
            vsVersionsString.Add(VsVersion.v2017, "15.0");
            vsVersionsString.Add(VsVersion.v2015, "14.0");
            vsVersionsString.Add(VsVersion.v2013, "12.0");
            vsVersionsString.Add(VsVersion.v2012, "11.0");
            vsVersionsString.Add(VsVersion.v2010, "10.0");
            vsVersionsString.Add(VsVersion.v2008, "9.0");

            vsFullVersionsString = new Dictionary<VsVersion, string>();
            // Year names used for display, such as "Visual Studio 2010" in VSController.
            vsFullVersionsString.Add(VsVersion.v2022, "2022");
            vsFullVersionsString.Add(VsVersion.v2019, "2019");
            vsFullVersionsString.Add(VsVersion.v2017, "2017");
            vsFullVersionsString.Add(VsVersion.v2015, "2015");
            vsFullVersionsString.Add(VsVersion.v2013, "2013");
            vsFullVersionsString.Add(VsVersion.v2012, "2012");
            vsFullVersionsString.Add(VsVersion.v2010, "2010");
            vsFullVersionsString.Add(VsVersion.v2008, "2008");

            VSFullSupportedMinMajor[VsVersion.v2022] = 212;
            VSFullSupportedMinMajor[VsVersion.v2017] = 171;
            VSFullSupportedMinMajor[VsVersion.v2019] = 191;

            VSSupportedVersions[VsVersion.v2017] = new List<int> {
                16205,
                16111
            };

            VSSupportedVersions[VsVersion.v2019] = new List<int> {
                18110,
                18207
            };

            VSSupportedVersions[VsVersion.v2022] = new List<int> {
                21203
            };
            VSSupportedVersionsString[VsVersion.v2017] = VSSupportedVersions[VsVersion.v2017].ConvertAll(v => GetDXVersionString(v));
            VSSupportedVersionsString[VsVersion.v2019] = VSSupportedVersions[VsVersion.v2019].ConvertAll(v => GetDXVersionString(v));
            VSSupportedVersionsString[VsVersion.v2022] = VSSupportedVersions[VsVersion.v2022].ConvertAll(v => GetDXVersionString(v));
        }
        /// <summary>
        /// The split assumes exactly five digits. The first two and the third become major.minor,
        /// and the last two become the build with one leading zero dropped: 16205 gives "16.2.5",
        /// 18110 gives "18.1.10" and 21203 gives "21.2.3".
        /// </summary>
        public static string GetDXVersionString(int version) {
            string stringVersion = version.ToString();
            string digits = stringVersion.Substring(stringVersion.Length - 2, 2);
            if(digits.StartsWith("0"))
                digits = digits.Remove(0, 1);
            stringVersion = stringVersion.Remove(3).Insert(2, ".");
            return string.Format("{0}.{1}", stringVersion, digits);
        }

        /// <summary>
        /// Reads the part before the first dot, so the "17.0" of v2022 gives 17; a version missing
        /// from VsVersionsString throws KeyNotFoundException.
        /// </summary>
        public static int GetVersionMajor(VsVersion version) {
            string versionString = vsVersionsString[version];
            var strs = versionString.Split('.');
            return int.Parse(strs[0]);
        }
    }
}
