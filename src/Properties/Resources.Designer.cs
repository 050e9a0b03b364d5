namespace ToolboxAnalyzer.Properties {
    using System;

    /// <summary>
    /// Strongly typed access to the resources of Resources.resx.
    /// </summary>
    internal class Resources {
        static global::System.Resources.ResourceManager resourceMan;
        static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ToolboxAnalyzer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// MDbg, the debugger engine for the runtime 2.0 editions; not shipped.
        /// </summary>
        internal static byte[] MdbgCore_v2 {
            get { return (byte[])ResourceManager.GetObject("MdbgCore_v2", resourceCulture); }
        }

        /// <summary>
        /// MDbg, the debugger engine for the runtime 4.0 editions; not shipped.
        /// </summary>
        internal static byte[] MdbgCore_v4 {
            get { return (byte[])ResourceManager.GetObject("MdbgCore_v4", resourceCulture); }
        }

        /// <summary>
        /// A .reg file that registers the toolbox installer package.
        /// </summary>
        internal static string PackageRegTemplate {
            get { return ResourceManager.GetString("PackageRegTemplate", resourceCulture); }
        }
    }
}
