/*
 * Finds pre-2017 Visual Studio installs through HKLM by reading InstallDir under the edition's
 * VisualStudio key and checking that devenv.exe exists there.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace ToolboxAnalyzer {
    public class VSController2017Under {
        public string GetVSLocalDataRelativePath(VsVersion version) {
            return string.Format(ToolboxAnalyzerConsts.VSLocalDataRelativePath_Format, ToolboxAnalyzerConsts.VsVersionsString[version]);
        }

        public string GetStudioPath(VsVersion vsVersion) {
            string installPath = string.Empty;
            string keyLM = GetVisualStudioLM(ToolboxAnalyzerConsts.VsVersionsString[vsVersion]);
            RegistryKey vsLM = Registry.LocalMachine.OpenSubKey(keyLM);
            if(vsLM == null) {
                return string.Empty;
            }
            try {
                // A non-string value makes the cast throw, which is logged and treated as not
                // installed; finally closes the key on every path.
                installPath = (string)vsLM.GetValue("InstallDir", string.Empty);
            }
            catch(Exception e) {
                Logger.AddToInternalLog(e.ToString());
                return string.Empty;
            }
            finally {
                vsLM.Close();
            }
            if(string.IsNullOrEmpty(installPath)) {
                return string.Empty;
            }
            string vsPath = Path.Combine(installPath, "devenv.exe");
            if(!File.Exists(vsPath)) {
                return string.Empty;
            }
            return vsPath;

        }

        private string GetVisualStudioLM(string version) {
            // On a 64-bit OS the WOW6432Node view is used, so v2010 gives
            // SOFTWARE\WOW6432Node\Microsoft\VisualStudio\10.0, and otherwise
            // SOFTWARE\Microsoft\VisualStudio\10.0.
            var vs = string.Format(ToolboxAnalyzerConsts.KeyVisualStudioLMFormat, Environment.Is64BitOperatingSystem ? @"\WOW6432Node" : string.Empty);
            return string.Format(@"{0}\{1}", vs, version);
        }

        public bool IsVSExists(VsVersion version) {
            // A missing key, an empty InstallDir, a read error or an absent devenv.exe each count
            // as not installed.
            return !string.IsNullOrEmpty(GetStudioPath(version));
        }
    }
}
