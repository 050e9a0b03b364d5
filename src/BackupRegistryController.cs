/*
 * Backs up registry keys to .reg files in one directory and restores them later. TryBackupKey
 * records in registryKeysBackuped the file each key was exported to. RestoreRegistryToolbox reads
 * that map back, so the import step covers only keys passed to TryBackupKey on this same instance.
 * Results and failures are written to the IGUInterface log instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace ToolboxAnalyzer {
    public class BackupRegistryController {

        private string backupDirPath;
        private IGUInterface guInterface;
        private IRegistryController registryController;
        /// <summary>
        /// Maps each key name passed to TryBackupKey to its .reg path. The path is fixed on the
        /// first call for that key and reused afterwards.
        /// </summary>
        private Dictionary<string, string> registryKeysBackuped = new Dictionary<string, string>();

        public BackupRegistryController(string backupDirPath,IGUInterface guInterface,IRegistryController registryController) {
            this.backupDirPath = backupDirPath;
            this.guInterface = guInterface;
            this.registryController = registryController;
        }

        public void TryBackupKey(string keyName) {
            // The file name is the last segment after the final backslash, e.g.
            // "HKEY_CURRENT_USER\Software\X\Toolbox" gives "Toolbox.reg"; a key whose last
            // segment another key already has gets a numbered file of its own.
            string fileName = keyName.Remove(0, keyName.LastIndexOf('\\') + 1);
            string backupKey = Path.Combine(backupDirPath, string.Format("{0}.reg", fileName));
            if (!registryKeysBackuped.ContainsKey(keyName))
            {
                // The clash check ignores case, and the suffix is the entry count at that moment.
                // For example, with one entry already holding Toolbox.reg, a second key ending in
                // Toolbox gets Toolbox_1.reg.
                registryKeysBackuped[keyName] = registryKeysBackuped.Values.Contains(backupKey, StringComparer.OrdinalIgnoreCase) ? Path.Combine(backupDirPath, string.Format("{0}_{1}.reg", fileName, registryKeysBackuped.Count)) : backupKey;
            }
            // A later call for the same key exports again into the same file and replaces it.
            backupKey = registryKeysBackuped[keyName];

            bool notEnoughPrivelegesException = false;
            if (Helper.ExportRegistryKey(keyName, backupKey, out notEnoughPrivelegesException)) {
                guInterface.AddToInternalLog(string.Format("Export registry key {0} success", keyName));
                return;
            }

            guInterface.AddToInternalLog(string.Format("Error: Export registry key {0} filed", keyName));
            // The admin-privilege problem is raised only when the export failed and the helper set
            // the privilege flag.
            if (notEnoughPrivelegesException) {
                guInterface.RiseAdminPrivelegesProblem();
            }
        }

        public void RestoreRegistryToolbox() {
            try {
                // The current-user key is restored first. An exception there skips the .reg
                // imports and is logged below, and an exception thrown during the imports stops
                // the remaining ones.
                registryController.RestoreSerializedCURegistryKey();
                TryRestoreLMExportedRegistryKeys();
            } catch (Exception e) {
                guInterface.AddToInternalLog(string.Format("Restore toolbox failed: {0}", e.ToString()));
            }
        }

        private void TryRestoreLMExportedRegistryKeys() {
            if (registryKeysBackuped.Count == 0) {
                return;
            }

            // Each import result is logged, and a failed import does not stop the loop.
            foreach (string registryKey in registryKeysBackuped.Keys) {
                if (registryController.ImportRegistryKey(registryKeysBackuped[registryKey],guInterface))
                {
                    guInterface.AddToInternalLog(string.Format("Restore registry key: {0}", registryKey));
                }
                else
                {
                    guInterface.AddToInternalLog(string.Format("Error: Restore registry key: {0} filed", registryKey));
                }
            }
        }

    }
}
