/*
 * Registry reads and writes the analysis needs for one edition; RegistryController implements
 * them.
 */
namespace ToolboxAnalyzer {
    public interface IRegistryController {
        bool ClearToolboxRegistryCache(string cacheKey, string assemblyFoldersExCacheKey);
        void SerializeCURegistryKey(string key);
        void RestoreSerializedCURegistryKey();
        string[] GetTooboxItemsFromStudioRegistrySettings(string lmKey);
        bool ExistsKey(string lmKey);
        bool ImportRegistryKey(string filePath, IGUInterface guInterface);
        /// <summary>
        /// In RegistryController, true when the machine and user ConfigurationChanged values are
        /// equal, both missing included.
        /// </summary>
        bool CheckConfigurationChangedDifferent();
        void ChangeConfigurationChangedValue();
        void CheckAndCorrectConfigPkgDefCacheTimestampKey(string id, out bool keyExists, out bool keyValueChanged);
    }
}
