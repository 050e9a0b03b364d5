/*
 * Holds an edition's version and instance ID and derives its paths and registry keys from them on
 * each read; only DevenvPath is cached. The two objects passed to the constructor do the lookups:
 * IVSController finds paths, and IGUInterface is asked for devenv.exe only when IVSController has
 * none.
 */
using System;
using System.IO;

namespace ToolboxAnalyzer {
    /// <summary>
    /// One Visual Studio edition, or one instance of it from 2017 on, with its paths and registry
    /// keys.
    /// </summary>
    public class VsInfo {
        IVSController vsController;
        IGUInterface guInterface;
        string devenvPath;
        bool isDevenvPathResolved;

        public VsInfo(VsVersion version, string id, IVSController vsController, IGUInterface guInterface) {
            Version = version;
            ID = id;
            this.vsController = vsController;
            this.guInterface = guInterface;
        }

        public VsVersion Version { get; private set; }
        /// <summary>
        /// Before 2017, VersionString ignores it.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// "14.0" before 2017; from 2017 on the instance ID is added, as in "15.0_1a2b3c4d", the
        /// name of the instance's registry and local data.
        /// </summary>
        public string VersionString {
            get {
                string versionString = ToolboxAnalyzerConsts.VsVersionsString[Version];
                return Version >= VsVersion.v2017 ? string.Format("{0}_{1}", versionString, ID) : versionString;
            }
        }

        public string FullVersion {
            get { return ToolboxAnalyzerConsts.VsFullVersionsString[Version]; }
        }

        public string LocalDataPath {
            // Asked of the controller on every read, not cached.
            get { return vsController.GetVSLocalDataPath(Version, ID); }
        }

        public string LogPath {
            // The same file for every edition: VsLogFileName with its extension changed to .xml,
            // in the app data folder.
            get { return Path.Combine(Helper.GetAppDataFolderPath(), Path.ChangeExtension(ToolboxAnalyzerConsts.VsLogFileName, "xml")); }
        }

        /// <summary>
        /// Resolved on first use, so an instance that is only inspected never asks the user.
        /// </summary>
        public string DevenvPath {
            get {
                if (!isDevenvPathResolved) {
                    devenvPath = vsController.GetStudioPath(Version, ID);
                    if (string.IsNullOrEmpty(devenvPath))
                        devenvPath = guInterface.GetDevenvPath();
                    // Set even when both lookups give an empty path, so the user is asked at most
                    // once per instance.
                    isDevenvPathResolved = true;
                }
                return devenvPath;
            }
        }

        public string KeyToolboxControlsInstallerCacheCU {
            // These keys are built from VersionString, so from 2017 on each instance gets keys of
            // its own.
            get { return string.Format(ToolboxAnalyzerConsts.KeyToolboxControlsInstallerCacheCU_Format, VersionString); }
        }

        public string KeyToolboxControlsInstallerAssemblyFoldersExCacheCU {
            get { return string.Format(ToolboxAnalyzerConsts.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU_Format, VersionString); }
        }

        public string KeyToolboxControlsInstallerLM {
            // On 64-bit Windows "\WOW6432Node" fills the first placeholder, otherwise it is empty;
            // VersionString fills the second.
            get { return string.Format(ToolboxAnalyzerConsts.KeyToolboxControlsInstallerLMFormat, Environment.Is64BitOperatingSystem ? @"\WOW6432Node" : string.Empty, VersionString); }
        }

        public string KeyInstallerPackagesx64 {
            get { return string.Format(ToolboxAnalyzerConsts.KeyInstallerPackagesx64_Format, VersionString); }
        }

        public string KeyInstallerPackagesx32 {
            get { return string.Format(ToolboxAnalyzerConsts.KeyInstallerPackagesx32_Format, VersionString); }
        }
    }
}
