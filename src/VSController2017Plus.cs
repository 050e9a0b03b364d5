using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.VisualStudio.Setup.Configuration;

namespace ToolboxAnalyzer {
    /// <summary>
    /// Visual Studio 2017 and later, found through the setup instances of the Visual Studio
    /// installer. Their registry and local data are named after the edition and the instance ID.
    /// </summary>
    public class VSController2017Plus {
        public List<VsInstanceEasy> GetInstances(VsVersion version) {
            var instances = new List<VsInstanceEasy>();
            foreach (ISetupInstance instance in GetSetupInstances()) {
                if (new Version(instance.GetInstallationVersion()).Major == ToolboxAnalyzerConsts.GetVersionMajor(version)) {
                    instances.Add(new VsInstanceEasy(version, instance.GetDisplayName(0), instance.GetInstanceId()));
                }
            }
            return instances;
        }

        public string GetStudioPath(VsVersion vsVersion, string id) {
            foreach (ISetupInstance instance in GetSetupInstances()) {
                if (instance.GetInstanceId() == id) {
                    return Path.Combine(instance.GetInstallationPath(), @"Common7\IDE\devenv.exe");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// For example Microsoft\VisualStudio\15.0_1a2b3c4d.
        /// </summary>
        public string GetVSLocalDataRelativePath(VsVersion version, string id) {
            return string.Format(ToolboxAnalyzerConsts.VSLocalDataRelativePath_Format, string.Format("{0}_{1}", ToolboxAnalyzerConsts.VsVersionsString[version], id));
        }

        /// <summary>
        /// The IDs of the local data folders of the edition: "15.0_1a2b3c4dExp" gives
        /// "1a2b3c4dExp".
        /// </summary>
        public List<string> FindInstancesInLocalData(VsVersion version) {
            var ids = new List<string>();
            string prefix = string.Format("{0}_", ToolboxAnalyzerConsts.VsVersionsString[version]);
            string localDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format(ToolboxAnalyzerConsts.VSLocalDataRelativePath_Format, string.Empty));
            if (!Directory.Exists(localDataPath)) {
                return ids;
            }
            foreach (string directory in Directory.GetDirectories(localDataPath, prefix + "*")) {
                ids.Add(Path.GetFileName(directory).Substring(prefix.Length));
            }
            return ids;
        }

        /// <summary>
        /// None where the setup configuration COM class cannot be created, as on a machine without
        /// the Visual Studio installer.
        /// </summary>
        List<ISetupInstance> GetSetupInstances() {
            var instances = new List<ISetupInstance>();
            ISetupConfiguration2 configuration;
            try {
                configuration = CreateSetupConfiguration();
            }
            catch (Exception ex) {
                Logger.AddToInternalLog(string.Format("The Visual Studio setup configuration is not available: {0}", ex.Message));
                return instances;
            }
            IEnumSetupInstances enumInstances = configuration.EnumAllInstances();
            var fetchedInstances = new ISetupInstance[1];
            int fetched;
            do {
                enumInstances.Next(1, fetchedInstances, out fetched);
                if (fetched > 0) {
                    instances.Add(fetchedInstances[0]);
                }
            } while (fetched > 0);
            return instances;
        }

        /// <summary>
        /// Kept apart so that a runtime without COM fails here, inside the caller's try.
        /// </summary>
        static ISetupConfiguration2 CreateSetupConfiguration() {
            return (ISetupConfiguration2)new SetupConfiguration();
        }
    }
}
