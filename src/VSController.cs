/*
 * Routes Visual Studio discovery and path lookups by edition. Version 2017 and later go to
 * VSController2017Plus, which works per instance ID, and earlier editions go to
 * VSController2017Under, which handles one install per version. The >= VsVersion.v2017 tests rely
 * on the enum ordering editions by release. FindBrokenVS2017Instances checks 2017 IDs found in
 * local data against the installed instances and reports the leftovers that still have a
 * devenv.exe on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.VisualStudio.Setup.Configuration;
using Microsoft.Win32;

namespace ToolboxAnalyzer {
    public class VSController : IVSController {
        VSController2017Plus vsController2017Plus;
        VSController2017Under vsController2017Under;
        const string visualStudio2017ErrorMessageFormat = "Error: Visual Studio 2017 (ID:{0}) - Components cannot be properly adjusted because Visual Studio is not completely installed. \r\nReinstall VS in order to resolve the problem.";

        public VSController() {
            vsController2017Plus = new VSController2017Plus();
            vsController2017Under = new VSController2017Under();
        }

        /// <summary>
        /// Walks every edition in VsVersionsString; a newer edition may add several instances, an
        /// older one at most one, named like "Visual Studio 2010" from VsFullVersionsString.
        /// </summary>
        public List<VsInstanceEasy> GetInstalledInstances() {
            var instances = new List<VsInstanceEasy>();
            foreach(var vsversion in ToolboxAnalyzerConsts.VsVersionsString) {
                if(vsversion.Key >= VsVersion.v2017) {
                    instances.AddRange(vsController2017Plus.GetInstances(vsversion.Key));
                } else {
                    if(vsController2017Under.IsVSExists(vsversion.Key)) {
                        instances.Add(new VsInstanceEasy(vsversion.Key, string.Format("Visual Studio {0}", ToolboxAnalyzerConsts.VsFullVersionsString[vsversion.Key])));
                    }
                }
            }
            return instances;
        }

        /// <summary>
        /// id matters only for v2017 and later; older editions ignore it.
        /// </summary>
        public string GetStudioPath(VsVersion vsVersion, string id = null) {
            if(vsVersion >= VsVersion.v2017) {
                return vsController2017Plus.GetStudioPath(vsVersion, id);
            }
            return vsController2017Under.GetStudioPath(vsVersion);
        }

        public string GetVSLocalDataPath(VsVersion version, string id) {
            string relativePath;
            if(version >= VsVersion.v2017) {
                relativePath = vsController2017Plus.GetVSLocalDataRelativePath(version, id);
            } else {
                relativePath = vsController2017Under.GetVSLocalDataRelativePath(version);
            }
            // Joins the per-user LocalApplicationData folder with the relative path, so v2010
            // gives that folder followed by Microsoft\VisualStudio\10.0.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), relativePath);
        }

        public void FindBrokenVS2017Instances(List<VsInstanceEasy> vsInstances, IGUInterface guInterface) {
            var ids2017 = new VSController2017Plus().FindInstancesInLocalData(VsVersion.v2017);
            foreach(var vsInst in vsInstances) {
                if(vsInst.Version == VsVersion.v2017) {
                    // A case-insensitive prefix match: a local-data ID is dropped when it starts
                    // with the ID of a listed 2017 instance, so only IDs with no matching instance
                    // remain.
                    ids2017.RemoveAll(vs=> vs.IndexOf(vsInst.ID,StringComparison.InvariantCultureIgnoreCase) == 0);
                }
            }
            var regNeededVSIds = new List<string>();
            var regNeededVSDevenvPaths = new List<string>();
            // A remaining ID is reported only if the registry still gives an install directory and
            // devenv.exe exists there; otherwise it is skipped without a message. An exception for
            // one ID is logged and the loop moves on.
            foreach(var id in ids2017) {
                guInterface.AddToInternalLog("Checking Visual Studio 2017 ID:" + id + "...");
                var path = GetVSLocalDataPath(VsVersion.v2017, id);
                try {
                    var registryController = new RegistryController(new VsInfo(VsVersion.v2017, id, this, guInterface), Helper.GetAppDataFolderPath(), guInterface.AddToUserLog);
                    var installPath = registryController.GetVSInstallPath2017FromRegistry(id);
                    if(string.IsNullOrEmpty(installPath)) {
                        continue;
                    }
                    guInterface.AddToInternalLog("Checking Visual Studio 2017 ID:" + id + ". InstallDir: "+ installPath);
                    var file = Path.Combine(installPath, "devenv.exe");
                    if(!File.Exists(file)) {
                        continue;
                    }

                    // The internal log also gets the devenv.exe path, while the user log gets the
                    // shorter message.
                    guInterface.AddToInternalLog(string.Format("Error: Visual Studio 2017 (ID:{0}) - Components cannot be properly adjusted because Visual Studio is not completely installed. \r\nReinstall VS in order to resolve the problem.{1}{2}", id, Environment.NewLine, file));
                    guInterface.AddToUserLog(string.Format(visualStudio2017ErrorMessageFormat, id));
                    regNeededVSIds.Add(id);
                    regNeededVSDevenvPaths.Add(file);
                }
                catch(Exception e) {
                    guInterface.AddToInternalLog(e.ToString());
                }
            }
        }
    }
}
