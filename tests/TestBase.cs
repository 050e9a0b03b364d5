/*
 * Shared setup and cleanup for every test class. The static constructor runs once before any test.
 * It points the registry at a new folder, puts the test folder first on PATH, registers the
 * remoting client channel, waits for any old helper to free the port and writes two empty
 * assemblies. During a test, the helpers record each user key and folder they create, and Dispose
 * deletes those together with the machine keys. Parallel runs are turned off because all tests
 * share one registry folder, one app data folder and one helper port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToolboxAnalyzer.Tests {
    /// <summary>
    /// The machine registry of a test run is a new folder (MONO_REGISTRY_PATH, which the helper
    /// process and the stand-ins inherit); reg.exe is found through PATH; the process has the
    /// Remoting client channel that Program.Main registers. Each test removes the editions,
    /// folders and user keys it made.
    /// </summary>
    public abstract class TestBase : IDisposable {
        /// <summary>
        /// Saved as an empty dll both in BaseDirectory and in the InstallDir of each edition that
        /// RegisterEdition creates.
        /// </summary>
        public const string VendorAssembly = "devexpress.toolbox.sample, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
        /// <summary>
        /// Beside the tests, so it loads here, but not beside the devenv.exe stand-in.
        /// </summary>
        public const string AnalyzerOnlyAssembly = "toolbox.analyzeronly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "ToolboxAnalyzer.Tests." + Guid.NewGuid().ToString("N"));
        public static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// These lists are filled by RegisterEdition and WriteFile. Entries may repeat, and Dispose
        /// copes with that because missing keys and folders are skipped.
        /// </summary>
        readonly List<string> userKeys = new List<string>();
        readonly List<string> folders = new List<string>();
        protected readonly FakeGUInterface gui = new FakeGUInterface();

        static TestBase() {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TempRoot, "registry"));
            // BaseDirectory is put ahead of the existing PATH, so its reg.exe is found before any
            // other.
            Environment.SetEnvironmentVariable("PATH", BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            ServiceManager.RegisterClientChannel();
            // TempRoot, including the registry folder, is deleted only when the domain unloads,
            // not after each test.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Directory.Delete(TempRoot, true);
            // A helper left by an earlier run holds the port until it sees that its parent has
            // ended, within Helper.PingInterval.
            WaitFor(() => !PingServiceAdmin(), 30000);
            SaveAssembly(VendorAssembly, BaseDirectory);
            SaveAssembly(AnalyzerOnlyAssembly, BaseDirectory);
        }

        static void SaveAssembly(string fullName, string folder) {
            var name = new AssemblyName(fullName);
            // An existing dll is kept as it is, so a file saved by an earlier run, or already
            // loaded, is not overwritten.
            if (File.Exists(Path.Combine(folder, name.Name + ".dll")))
                return;
            // Save access with a target folder produces an assembly that is only written to disk.
            // It has one module and no types.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name.Name, name.Name + ".dll");
            builder.Save(name.Name + ".dll");
        }

        public static string MachineVisualStudioKey(string versionString) {
            // Appends the version string, for example 10.0, to the Visual Studio machine key for
            // the current OS bitness. That key holds InstallDir.
            return Helper.GetRegistryKeyByCurrentBitOS(ToolboxAnalyzerConsts.KeyVisualStudioLMFormat) + "\\" + versionString;
        }

        /// <summary>
        /// Registers an edition whose InstallDir holds the devenv.exe stand-in and the vendor's
        /// assembly, with the toolbox installer package and the given toolbox references; returns
        /// the path of devenv.exe.
        /// </summary>
        protected string RegisterEdition(VsVersion version, bool withPackage = true, params string[] toolboxAssemblies) {
            string versionString = ToolboxAnalyzerConsts.VsVersionsString[version];
            // Each version gets its own folder under TempRoot, named "vs" plus its version string.
            string installDir = Path.Combine(TempRoot, "vs" + versionString);
            Directory.CreateDirectory(installDir);
            // Overwriting is allowed, so registering the same version in another test does not
            // fail on the existing copy.
            File.Copy(Path.Combine(BaseDirectory, "devenv.exe"), Path.Combine(installDir, "devenv.exe"), true);
            SaveAssembly(VendorAssembly, installDir);
            // The user key and the local data folder are only recorded here, not created, so that
            // Dispose removes whatever the code under test writes there.
            userKeys.Add(ToolboxAnalyzerConsts.KeyVisualStudioCU + "\\" + versionString);
            folders.Add(Path.Combine(LocalAppData, string.Format(ToolboxAnalyzerConsts.VSLocalDataRelativePath_Format, versionString)));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MachineVisualStudioKey(versionString))) {
                key.SetValue("InstallDir", installDir + Path.DirectorySeparatorChar);
                // Without this subkey the edition has no toolbox installer package. Close releases
                // the new subkey at once.
                if (withPackage)
                    key.CreateSubKey(@"Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}").Close();
                // Each toolbox reference gets a subkey named after the assembly, and its Codebase
                // value is that same name.
                foreach (string assembly in toolboxAssemblies) {
                    using (RegistryKey toolboxKey = key.CreateSubKey(@"ToolboxControlsInstaller\" + assembly))
                        toolboxKey.SetValue("Codebase", assembly);
                }
            }
            return Path.Combine(installDir, "devenv.exe");
        }

        protected VsInfo CreateVsInfo(VsVersion version, string id = null) {
            // A new VSController is made on every call, but the shared gui keeps its records, so
            // tests can assert on all calls made through any VsInfo.
            return new VsInfo(version, id, new VSController(), gui);
        }

        protected string WriteFile(string folder, string fileName, string text) {
            Directory.CreateDirectory(folder);
            // The folder is recorded for Dispose, so writing into a folder that already existed
            // gets the whole folder deleted afterwards.
            folders.Add(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        public static object GetMachineValue(string keyName, string valueName) {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                return key == null ? null : key.GetValue(valueName);
        }

        public static void SetValue(RegistryKey root, string keyName, string valueName, object value, RegistryValueKind kind) {
            // CreateSubKey creates any missing keys along the path, then opens the last one for
            // writing.
            using (RegistryKey key = root.CreateSubKey(keyName))
                key.SetValue(valueName, value, kind);
        }

        public static ServiceAdmin GetServiceAdmin() {
            // Activator.GetObject only builds a remoting proxy and connects to nothing.
            // Reachability is known only once a method such as Ping is called.
            return (ServiceAdmin)Activator.GetObject(typeof(ServiceAdmin), string.Format("tcp://{0}:11113/{1}", Environment.MachineName, ServiceManager.ServiceName));
        }

        public static bool PingServiceAdmin() {
            try {
                GetServiceAdmin().Ping();
                return true;
            }
            catch {
                return false;
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds) {
            var stopwatch = Stopwatch.StartNew();
            // The condition is checked before the first sleep, so one that is already true returns
            // at once. With polling every 200 ms, the wait can run past the limit by one interval
            // plus the time the condition takes.
            while (!condition()) {
                if (stopwatch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public virtual void Dispose() {
            using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", true)) {
                // With format "{0}", Helper gives the bitness-specific root it puts in front of
                // machine keys. That root and SOFTWARE\Microsoft are deleted whole, and the false
                // argument skips keys that do not exist.
                machineKey.DeleteSubKeyTree(Helper.GetRegistryKeyByCurrentBitOS("{0}").TrimStart('\\'), false);
                machineKey.DeleteSubKeyTree("Microsoft", false);
            }
            foreach (string keyName in userKeys)
                Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
            foreach (string folder in folders) {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            // The app data folder holds the logs and the packed files, and it is removed after
            // every test.
            Helper.DeleteAppFolder();
        }
    }

    /// <summary>
    /// The window's side of the analysis: the logs are kept, and the answers are the test's.
    /// </summary>
    public class FakeGUInterface : IGUInterface {
        /// <summary>
        /// UserLog and InternalLog are added to under a lock. Calls is added to without one.
        /// </summary>
        public readonly List<string> UserLog = new List<string>();
        public readonly List<string> InternalLog = new List<string>();
        public readonly List<string> Calls = new List<string>();
        public bool ExitOnUnsupportedVersions;
        public string DevenvPath;

        public void AddToUserLog(string text) { lock (UserLog) UserLog.Add(text); }
        /// <summary>
        /// Written to the analyzer's log too, as the window does.
        /// </summary>
        public void AddToInternalLog(string text) {
            lock (InternalLog)
                InternalLog.Add(text);
            Logger.AddToInternalLog(text);
        }
        /// <summary>
        /// Always agrees to start Visual Studio, so tests that reach this prompt take the branch
        /// that starts it.
        /// </summary>
        public bool ConfirmToStartVisualStudio(bool isFirstConfirmToStartVisualStudio) { Calls.Add("ConfirmToStartVisualStudio"); return true; }
        public void ShowConfirmToolboxFixedBeforeTBDDeleted() { Calls.Add("ShowConfirmToolboxFixedBeforeTBDDeleted"); }
        public void ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed() { Calls.Add("ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed"); }
        /// <summary>
        /// Always answers false to the final message.
        /// </summary>
        public bool ShowFinalMessage() { Calls.Add("ShowFinalMessage"); return false; }
        public void CollectAndSendPackedInfo() { Calls.Add("CollectAndSendPackedInfo"); }
        public void SetTopMost(bool isTop) { }
        public void RiseAdminPrivelegesProblem() { Calls.Add("RiseAdminPrivelegesProblem"); }
        public void ShowActivityLogUnuvailable() { Calls.Add("ShowActivityLogUnuvailable"); }
        public void ShowToolboxReferencesToItemsAbsent() { Calls.Add("ShowToolboxReferencesToItemsAbsent"); }
        public void ShowCloseVSInstancess() { Calls.Add("ShowCloseVSInstancess"); }
        /// <summary>
        /// The answer comes only from ExitOnUnsupportedVersions, which the test sets. The arguments
        /// are ignored.
        /// </summary>
        public bool IsExitByNotSupportedByVS(List<string> notSupportedByVS2017InstalledVersions, bool hasSupportedVersions, VsVersion vsVersion) {
            Calls.Add("IsExitByNotSupportedByVS");
            return ExitOnUnsupportedVersions;
        }
        /// <summary>
        /// Returns whatever the test put in DevenvPath, null by default, and records the call.
        /// </summary>
        public string GetDevenvPath() { Calls.Add("GetDevenvPath"); return DevenvPath; }
    }
}
