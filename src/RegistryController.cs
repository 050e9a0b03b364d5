/*
 * Reads and writes the registry keys of one edition for the analysis. Every access to the user
 * part runs as an action through WithUserRegistry, which loads and unloads the private hive around
 * the action where there is one; machine keys are opened directly. SerializeCURegistryKey and
 * RestoreSerializedCURegistryKey work as a pair over one XML backup file, and
 * SerializedRegistryKey copies a key tree out of the registry and back. isHiveLoaded lets
 * StopAllWorks unload a hive that an earlier unload left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ToolboxAnalyzer {
    /// <summary>
    /// The registry of one edition. Its user part is HKEY_CURRENT_USER before 2017; from 2017 on
    /// it is the instance's private registry, loaded through the helper around each operation,
    /// since Visual Studio cannot start while its hive is loaded elsewhere. Machine keys are read
    /// from HKEY_LOCAL_MACHINE.
    /// </summary>
    public class RegistryController : IRegistryController {
        /// <summary>
        /// The hive is looked for inside the instance's local data folder. There is a single backup
        /// file, so each SerializeCURegistryKey call overwrites the previous one.
        /// </summary>
        const string PrivateRegistryFileName = "privateregistry.bin";
        const string SerializedKeyFileName = "ToolboxControlsInstallerCache.xml";
        const string ConfigurationChangedValueName = "ConfigurationChanged";
        const string ConfigPkgDefCacheTimestampValueName = "ConfigPkgDefCacheTimestamp";
        VsInfo vsInfo;
        string appDataFolderPath;
        AddToLogEventHandler addToUserLog;
        /// <summary>
        /// Set once a hive load succeeds and cleared only when an unload succeeds, so a failed
        /// unload leaves it true for StopAllWorks.
        /// </summary>
        bool isHiveLoaded;

        public RegistryController(VsInfo vsInfo, string appDataFolderPath, AddToLogEventHandler addToUserLog) {
            this.vsInfo = vsInfo;
            this.appDataFolderPath = appDataFolderPath;
            this.addToUserLog = addToUserLog;
        }

        string SerializedKeyFilePath {
            get { return Path.Combine(Path.Combine(appDataFolderPath, ToolboxAnalyzerConsts.BackupFolderName), SerializedKeyFileName); }
        }

        /// <summary>
        /// The edition's key under HKEY_LOCAL_MACHINE, for example
        /// SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0.
        /// </summary>
        string MachineKeyName {
            get { return string.Format(@"{0}\{1}", Helper.GetRegistryKeyByCurrentBitOS(ToolboxAnalyzerConsts.KeyVisualStudioLMFormat), vsInfo.VersionString); }
        }

        /// <summary>
        /// Built from the given id rather than vsInfo.ID: for "15.0" and id "1a2b3c4d" it gives
        /// KeyVisualStudioCU\15.0_1a2b3c4d_Config.
        /// </summary>
        string ConfigKeyName(string id) {
            return string.Format(@"{0}\{1}_{2}_Config", ToolboxAnalyzerConsts.KeyVisualStudioCU, ToolboxAnalyzerConsts.VsVersionsString[vsInfo.Version], id);
        }

        /// <summary>
        /// Runs the action against the root of the user registry. Before 2017 that root is
        /// HKEY_CURRENT_USER, which is not closed. From 2017 on the hive is loaded just for this
        /// call and unloaded afterwards, even when the action throws.
        /// </summary>
        void WithUserRegistry(Action<RegistryKey> action) {
            if (vsInfo.Version < VsVersion.v2017) {
                action(Registry.CurrentUser);
                return;
            }
            string hivePath = Path.Combine(vsInfo.LocalDataPath, PrivateRegistryFileName);
            RegistryKey rootKey;
            bool hasPrivelegesProblem;
            // After the user log is told, a privileges problem becomes UnauthorizedAccessException
            // and any other failure InvalidOperationException; the action does not run.
            if (!Helper.LoadHive(hivePath, ToolboxAnalyzerConsts.PrivateRegistryHiveName, out rootKey, out hasPrivelegesProblem)) {
                addToUserLog("Error: the Visual Studio private registry cannot be loaded");
                if (hasPrivelegesProblem)
                    throw new UnauthorizedAccessException(string.Format("The private registry {0} cannot be loaded", hivePath));
                throw new InvalidOperationException(string.Format("The private registry {0} cannot be loaded", hivePath));
            }
            isHiveLoaded = true;
            try {
                action(rootKey);
            }
            finally {
                // The root key is closed before the unload, since Windows will not unload a hive
                // while handles into it are open.
                rootKey.Close();
                UnloadHive();
            }
        }

        void UnloadHive() {
            bool hasPrivelegesProblem;
            if (Helper.UnloadHive(ToolboxAnalyzerConsts.PrivateRegistryHiveName, out hasPrivelegesProblem))
                isHiveLoaded = false;
        }

        /// <summary>
        /// DeleteSubKeyTree with false ignores missing keys, so clearing an already empty cache
        /// still returns true; a failure throws instead of returning false.
        /// </summary>
        public bool ClearToolboxRegistryCache(string cacheKey, string assemblyFoldersExCacheKey) {
            WithUserRegistry(root => {
                root.DeleteSubKeyTree(cacheKey, false);
                root.DeleteSubKeyTree(assemblyFoldersExCacheKey, false);
            });
            return true;
        }

        /// <summary>
        /// A key that does not exist is saved as absent, and is deleted again on restore.
        /// </summary>
        public void SerializeCURegistryKey(string key) {
            // Exists defaults to true, so it is set here from whether the key opens; nested keys
            // filled by Read keep the default.
            var serializedKey = new SerializedRegistryKey { Name = key };
            WithUserRegistry(root => {
                using (RegistryKey registryKey = root.OpenSubKey(key)) {
                    serializedKey.Exists = registryKey != null;
                    if (registryKey != null)
                        serializedKey.Read(registryKey);
                }
            });
            // The XML is written after the hive has been unloaded; StreamWriter replaces any
            // earlier backup.
            Directory.CreateDirectory(Path.GetDirectoryName(SerializedKeyFilePath));
            using (var writer = new StreamWriter(SerializedKeyFilePath)) {
                new XmlSerializer(typeof(SerializedRegistryKey)).Serialize(writer, serializedKey);
            }
        }

        /// <summary>
        /// Needs a backup written by SerializeCURegistryKey; without the file, StreamReader throws
        /// before the registry is touched.
        /// </summary>
        public void RestoreSerializedCURegistryKey() {
            SerializedRegistryKey serializedKey;
            using (var reader = new StreamReader(SerializedKeyFilePath)) {
                serializedKey = (SerializedRegistryKey)new XmlSerializer(typeof(SerializedRegistryKey)).Deserialize(reader);
            }
            WithUserRegistry(root => {
                // The key is removed first, so values and subkeys added since the backup do not
                // survive; a key saved as absent is only deleted.
                root.DeleteSubKeyTree(serializedKey.Name, false);
                if (serializedKey.Exists) {
                    using (RegistryKey registryKey = root.CreateSubKey(serializedKey.Name))
                        serializedKey.Write(registryKey);
                }
            });
        }

        /// <summary>
        /// Reads HKEY_LOCAL_MACHINE directly, without the hive; a missing key gives an empty array
        /// rather than null.
        /// </summary>
        public string[] GetTooboxItemsFromStudioRegistrySettings(string lmKey) {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(lmKey)) {
                return key == null ? new string[0] : key.GetSubKeyNames();
            }
        }

        public bool ExistsKey(string lmKey) {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(lmKey)) {
                return key != null;
            }
        }

        public bool ImportRegistryKey(string filePath, IGUInterface guInterface) {
            bool hasPrivelegesProblem;
            bool result = Helper.ImportKey(filePath, out hasPrivelegesProblem);
            if (hasPrivelegesProblem)
                guInterface.RiseAdminPrivelegesProblem();
            return result;
        }

        /// <summary>
        /// Visual Studio rebuilds the user's configuration when the machine's ConfigurationChanged
        /// time differs from the user's copy. False when they differ, true when they are the same.
        /// </summary>
        public bool CheckConfigurationChangedDifferent() {
            object machineValue;
            // The machine value is read outside WithUserRegistry, so the hive is loaded only for
            // the user half.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MachineKeyName)) {
                machineValue = key == null ? null : key.GetValue(ConfigurationChangedValueName);
            }
            object userValue = null;
            WithUserRegistry(root => {
                using (RegistryKey key = root.OpenSubKey(string.Format(@"{0}\{1}", ToolboxAnalyzerConsts.KeyVisualStudioCU, vsInfo.VersionString))) {
                    userValue = key == null ? null : key.GetValue(ConfigurationChangedValueName);
                }
            });
            // object.Equals compares the boxed values: 5 and 5 give true, 5 and a missing user
            // value give false, and both missing give true.
            return Equals(machineValue, userValue);
        }

        /// <summary>
        /// Sets the machine's time to now, so that Visual Studio rebuilds the user's configuration
        /// at its next start.
        /// </summary>
        public void ChangeConfigurationChangedValue() {
            // CreateSubKey opens the key or creates it. ToFileTime counts 100-nanosecond ticks
            // since 1601 in UTC, stored as a QWord.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MachineKeyName)) {
                key.SetValue(ConfigurationChangedValueName, DateTime.Now.ToFileTime(), RegistryValueKind.QWord);
            }
        }

        /// <summary>
        /// The value is the file time of the last build of the configuration cache; a time later
        /// than now keeps the cache from ever looking stale, so it is set to 0.
        /// </summary>
        public void CheckAndCorrectConfigPkgDefCacheTimestampKey(string id, out bool keyExists, out bool keyValueChanged) {
            // Locals stand in for the out parameters, which C# does not allow inside a lambda;
            // they are copied out once the hive is unloaded.
            bool exists = false, changed = false;
            WithUserRegistry(root => {
                using (RegistryKey key = root.OpenSubKey(ConfigKeyName(id), true)) {
                    object value = key == null ? null : key.GetValue(ConfigPkgDefCacheTimestampValueName);
                    exists = value != null;
                    // Convert.ToInt64 accepts both DWord and QWord data. For example, a stored
                    // time one hour ahead of now is reset to 0 and marked changed, while a time in
                    // the past is left alone.
                    if (exists && Convert.ToInt64(value) > DateTime.Now.ToFileTime()) {
                        key.SetValue(ConfigPkgDefCacheTimestampValueName, 0L, RegistryValueKind.QWord);
                        changed = true;
                    }
                }
            });
            keyExists = exists;
            keyValueChanged = changed;
        }

        /// <summary>
        /// Returns the InstallDir value of the instance's _Config key, or an empty string when
        /// either the key or the value is missing.
        /// </summary>
        public string GetVSInstallPath2017FromRegistry(string id) {
            string installPath = string.Empty;
            WithUserRegistry(root => {
                using (RegistryKey key = root.OpenSubKey(ConfigKeyName(id))) {
                    if (key != null)
                        installPath = (string)key.GetValue("InstallDir", string.Empty);
                }
            });
            return installPath;
        }

        /// <summary>
        /// From 2017 on, copies the instance's hive file into the app data folder, overwriting an
        /// earlier copy; before 2017 nothing is copied and the result is false.
        /// </summary>
        public bool CopyPrivateRegistryFileToLocalDataIfNeed() {
            if (vsInfo.Version < VsVersion.v2017)
                return false;
            File.Copy(Path.Combine(vsInfo.LocalDataPath, PrivateRegistryFileName), Path.Combine(appDataFolderPath, PrivateRegistryFileName), true);
            return true;
        }

        /// <summary>
        /// Unloads a hive that a failed unload left loaded; when nothing is loaded it does nothing.
        /// </summary>
        public void StopAllWorks() {
            if (isHiveLoaded)
                UnloadHive();
        }
    }

    /// <summary>
    /// A registry key's tree as it is saved to the backup folder: subkeys, values and their kinds.
    /// </summary>
    public class SerializedRegistryKey {
        /// <summary>
        /// For the top key, Name is the path under the user root; for nested keys it is the bare
        /// subkey name.
        /// </summary>
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public bool Exists = true;
        public List<SerializedRegistryValue> Values = new List<SerializedRegistryValue>();
        public List<SerializedRegistryKey> SubKeys = new List<SerializedRegistryKey>();

        /// <summary>
        /// Copies the values, then recurses into each subkey, depth first.
        /// DoNotExpandEnvironmentNames keeps %VAR% text unexpanded, so Write stores the same string
        /// back.
        /// </summary>
        public void Read(RegistryKey key) {
            foreach (string valueName in key.GetValueNames()) {
                Values.Add(new SerializedRegistryValue {
                    Name = valueName,
                    Kind = key.GetValueKind(valueName),
                    Data = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames)
                });
            }
            foreach (string subKeyName in key.GetSubKeyNames()) {
                var subKey = new SerializedRegistryKey { Name = subKeyName };
                using (RegistryKey registrySubKey = key.OpenSubKey(subKeyName)) {
                    subKey.Read(registrySubKey);
                }
                SubKeys.Add(subKey);
            }
        }

        /// <summary>
        /// Values are set before subkeys, and a value that already exists under the same name is
        /// overwritten. CreateSubKey opens an existing subkey or creates it.
        /// </summary>
        public void Write(RegistryKey key) {
            foreach (SerializedRegistryValue value in Values) {
                key.SetValue(value.Name, value.Data, value.Kind);
            }
            foreach (SerializedRegistryKey subKey in SubKeys) {
                using (RegistryKey registrySubKey = key.CreateSubKey(subKey.Name)) {
                    subKey.Write(registrySubKey);
                }
            }
        }
    }

    /// <summary>
    /// Data is typed as object, so XmlInclude lets the serializer write the string[] data of
    /// multi-string values.
    /// </summary>
    [XmlInclude(typeof(string[]))]
    public class SerializedRegistryValue {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public RegistryValueKind Kind;
        public object Data;
    }
}
