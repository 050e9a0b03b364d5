namespace ToolboxAnalyzer {
    /// <summary>
    /// An entry of the edition list; editions before 2017 have no instance ID.
    /// </summary>
    public class VsInstanceEasy {
        public VsInstanceEasy(VsVersion version, string displayName)
            : this(version, displayName, null) {
        }

        public VsInstanceEasy(VsVersion version, string displayName, string id) {
            Version = version;
            DisplayName = displayName;
            ID = id;
        }

        public VsVersion Version { get; private set; }
        public string DisplayName { get; private set; }
        public string ID { get; private set; }
    }
}
