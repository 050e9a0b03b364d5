/*
 * Runs privileged registry and Visual Studio maintenance for another process: as a
 * MarshalByRefObject it is used by reference across a remoting boundary, and most calls become a
 * regedit command line or a devenv switch handed to Helper. Import, export, hive load and unload,
 * and the configuration update share one pattern: build the command, run it, log any exception and
 * treat it as failure, log the outcome, and return a bool. Deleting HKLM keys goes through the
 * Registry API directly instead and lets exceptions through. Finish sets the static Program.Finish
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace ToolboxAnalyzer {
    public class ServiceAdmin : MarshalByRefObject{
        /// <summary>
        /// Only sets the static Program.Finish flag to true; it stops nothing by itself.
        /// </summary>
        public void Finish() {
            Program.Finish = true;
        }
        /// <summary>
        /// Has no body, so a call that succeeds only shows that the remote object answers.
        /// </summary>
        public void Ping() { }
        public bool ImportKey(string filePath) {
            Logger.AddToInternalLog(string.Format("AdminProcess: Trying to import the registry key - {0}", filePath));
            bool result;
            try {
                // Quotes are stripped from both ends and exactly one pair is put back, so a path
                // given as "C:\x.reg" or as C:\x.reg both yield IMPORT "C:\x.reg".
                result = Helper.RunRegedit(string.Format("IMPORT \"{0}\"", filePath.Trim(new char[] { '\"' })), true);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                result = false;
            }
            if(result) {
                Logger.AddToInternalLog(string.Format("AdminProcess: The registry key has been imported", new object[0]));
            } else {
                Logger.AddToInternalLog(string.Format("AdminProcess: Failed to import the registry key", new object[0]));
            }
            return result;
        }

        public bool UpdateConfiguration(string devenvPath) {
            Logger.AddToInternalLog(string.Format("AdminProcess: Trying to UpdateConfiguration", string.Format("AdminProcess: Trying to UpdateConfiguration")));
            bool result;
            try {
                // Runs devenv.exe at devenvPath with the /updateconfiguration switch; an exception
                // is logged and reported as false, the same as a failed run.
                result = Helper.RunDevenv(devenvPath, "/updateconfiguration", true);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                result = false;
            }
            if(result) {
                Logger.AddToInternalLog(string.Format("AdminProcess: UpdateConfiguration complete", new object[0]));
            } else {
                Logger.AddToInternalLog(string.Format("AdminProcess: Failed to UpdateConfiguration", new object[0]));
            }
            return result;
        }

        public bool ExportKey(string key, string filePath) {
            bool result;
            try {
                // Both the key and the target path are unquoted and requoted, so
                // HKEY_CURRENT_USER\Software\X and out.reg become EXPORT
                // "HKEY_CURRENT_USER\Software\X" "out.reg".
                result = Helper.RunRegedit(string.Format("EXPORT \"{0}\" \"{1}\"", key.Trim(new char[] { '\"' }), filePath.Trim(new char[] { '\"' })), true);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                result = false;
            }
            if(result) {
                Logger.AddToInternalLog(string.Format("AdminProcess: The registry key {0} has been exported", key));
                return true;
            }
            Logger.AddToInternalLog(string.Format("AdminProcess: The registry key {0} hasn't been exported", key));
            return false;
        }

        public bool LoadHive(string hivePath, string hiveName) {
            bool result;
            try {
                // Mounts the hive file under HKEY_USERS with hiveName as the subkey, so hiveName
                // VSPrivateRegistry gives LOAD "HKU\VSPrivateRegistry" followed by the quoted
                // path; only the path is unquoted, and hiveName is used as given.
                result = Helper.RunRegedit(string.Format("LOAD \"HKU\\{0}\" \"{1}\"", hiveName, hivePath.Trim(new char[] { '\"' })), false);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                result = false;
            }
            if(result) {
                Logger.AddToInternalLog(string.Format("AdminProcess: The registry key HKU\\{0} has been loaded", hiveName));
                return true;
            }
            Logger.AddToInternalLog(string.Format("AdminProcess: The registry key HKU\\{0} hasn't been loaded", hiveName));
            return false;
        }

        public bool UnloadHive(string hiveName) {
            bool result;
            try {
                // The command addresses HKU\{hiveName}, so this must get the same hiveName that
                // LoadHive was given.
                result = Helper.RunRegedit(string.Format("UNLOAD \"HKU\\{0}\"", hiveName), false);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                result = false;
            }
            if(result) {
                Logger.AddToInternalLog(string.Format("AdminProcess: The registry key HKU\\{0} has been unloaded", hiveName));
                return true;
            }
            Logger.AddToInternalLog(string.Format("AdminProcess: The registry key HKU\\{0} hasn't been unloaded", hiveName));
            return false;
        }

        /// <summary>
        /// Deletes each named subkey tree under an HKLM key; rootKey may come with or without the
        /// HKEY_LOCAL_MACHINE prefix and surrounding quotes.
        /// </summary>
        public bool DeleteRegistryKeysLM(string rootKey, string[] keyNames) {
            string hkLMPath;
            if(rootKey.Trim(new char[] { '\"' }).StartsWith(Microsoft.Win32.Registry.LocalMachine.Name)) {
                // Drops the root name and the backslash after it: "HKEY_LOCAL_MACHINE\SOFTWARE\X"
                // loses 18 + 1 characters and leaves "SOFTWARE\X".
                hkLMPath = rootKey.Trim(new char[] { '\"' }).Remove(0, Microsoft.Win32.Registry.LocalMachine.Name.Length + 1);
            } else {
                hkLMPath = rootKey.Trim(new char[] { '\"' });
            }
            RegistryKey parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(hkLMPath, true);
            // When the parent key cannot be opened, the method returns true without deleting
            // anything.
            if(parentKey == null) {
                return true;
            }
            using(parentKey) {
                // There is no try here: an exception from DeleteSubKeyTree, such as for a subkey
                // that does not exist, reaches the caller and the remaining names are skipped,
                // while the using block still closes parentKey.
                foreach(string keyName in keyNames) {
                    parentKey.DeleteSubKeyTree(keyName.Trim(new char[] { '\"' }));
                    Logger.AddToInternalLog(string.Format("AdminProcess: Delete registry key {0}\\{1}", parentKey.Name, keyName));
                }
            }
            return true;
        }
    }
}
