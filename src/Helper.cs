/*
 * Static helpers for the analyzer: starting and talking to an elevated copy of the running
 * executable, exporting and gzip-packing logs and registry snapshots, checking installed component
 * builds against an IDE version, and handing the packed files to a mail dialog. Each privileged
 * wrapper calls TryRunAdminProcess first. The first such call starts the copy with the runas verb,
 * connects to its remoting object over TCP and pings it until it answers; later calls reuse
 * adminProcess and agentAdmin and only ping. PackLogsIfNeed caches its file list after a
 * successful pass, and most of the files it produces live in the app data folder, which
 * FinishAdminProcess deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using ToolboxAnalyzer;
using System.Threading;
using Logify.Alert.Core;
using System.Runtime.Remoting;
using System.Windows;

namespace ToolboxAnalyzer {
    public static class Helper {
        /// <summary>
        /// Set by the first TryRunAdminProcess call and not reset anywhere in this class, so every
        /// later call takes the ping-only path.
        /// </summary>
        static Process adminProcess = null;
        /// <summary>
        /// Remoting proxy to the elevated copy; the wrappers below call it only after
        /// TryRunAdminProcess has returned true.
        /// </summary>
        static ServiceAdmin agentAdmin;

        static bool IsAdmin() {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator)) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Errors while deleting, such as a locked file inside the folder, are logged instead of
        /// thrown, so cleanup does not stop the caller.
        /// </summary>
        public static void DeleteAppFolder() {
            try {
                if (Directory.Exists(GetAppDataFolderPath()))
                    Directory.Delete(GetAppDataFolderPath(), true);
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
            }
        }
        /// <summary>
        /// Finish is sent only while the elevated process is still running. If Finish throws, the
        /// exception is swallowed and DeleteAppFolder is skipped.
        /// </summary>
        public static void FinishAdminProcess() {
            try {
                if (adminProcess != null && !adminProcess.HasExited) {
                    agentAdmin.Finish();
                }
                DeleteAppFolder();
            }
            catch {

            }
        }

        /// <summary>
        /// A remote call that throws, for example because nothing is listening yet or the process
        /// is gone, counts as not reachable and returns false after logging.
        /// </summary>
        static bool PingAdminAgent() {
            try {
                agentAdmin.Ping();
                return true;
            }
            catch {
                Logger.AddToInternalLog("Error: Cannot run admin process.");
                return false;
            }
        }

        /// <summary>
        /// Every wrapper from here on follows one pattern: make sure the elevated agent is up, then
        /// forward the request. The &amp;&amp; short-circuits, so the agent is never called when
        /// startup failed, and hasPrivelegesProblem tells the caller whether startup was the cause.
        /// </summary>
        public static bool UnloadHive(string hiveName, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            return result && agentAdmin.UnloadHive(hiveName);
        }

        public static bool LoadHive(string hivePath, string hiveName, out RegistryKey rootKey, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            // After the agent loads the hive, the key is opened writable under HKEY_USERS by the
            // hive name. On any failure rootKey is null.
            if (result && agentAdmin.LoadHive(hivePath, hiveName)) {
                rootKey = Registry.Users.OpenSubKey(hiveName, true);
                return true;
            }

            rootKey = null;
            return false;
        }

        public static bool UpdateConfiguration(string devenvPath, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            return result && agentAdmin.UpdateConfiguration(devenvPath);
        }

        public static bool ImportKey(string filePath, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            return result && agentAdmin.ImportKey(filePath);
        }

        public static bool ExportKey(string key, string filePath, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            return result && agentAdmin.ExportKey(key, filePath);
        }

        public static bool DeleteRegistryKeysLM(string rootKey, string[] keyNames, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            return result && agentAdmin.DeleteRegistryKeysLM(rootKey, keyNames);
        }
        /// <summary>
        /// Only the agent check goes through the elevated process here; the change itself runs
        /// through the given controller in this process, and version is not read.
        /// </summary>
        public static bool ChangeConfigurationChangedValue(IRegistryController registryController, VsVersion version, out bool hasPrivelegesProblem) {
            var result = TryRunAdminProcess(out hasPrivelegesProblem);
            if (result) {
                registryController.ChangeConfigurationChangedValue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// hasPrivelegesProblem is set true only when starting or connecting fails within this
        /// call. A failed ping on an already started agent returns false with the flag left false.
        /// </summary>
        public static bool TryRunAdminProcess(out bool hasPrivelegesProblem) {
            hasPrivelegesProblem = false;
            if (adminProcess != null) {
                return PingAdminAgent();
            }
            bool isAdmin = IsAdmin();
            Logger.AddToInternalLog(string.Format("Is Admin: {0}", isAdmin.ToString()));
            // The notice is shown only to non-admin users, before the UAC prompt that the runas
            // verb can raise.
            if (!isAdmin) {
                MessageBox.Show("The ToolboxAnalyzer requires administrative rights to analyze and fix a detected problem. This may cause the Windows User Account Control dialog during the operation. Please confirm the operation in case you see such a message.", "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            adminProcess = new Process();
            try {
                var fileName = Assembly.GetExecutingAssembly().Location;
                adminProcess.StartInfo.FileName = fileName;
                adminProcess.StartInfo.Verb = "runas";
                // The helper is this same executable, started with /launcher and the current
                // process id as arguments.
                adminProcess.StartInfo.Arguments = string.Format("/launcher {0}", Process.GetCurrentProcess().Id);
                adminProcess.Start();

                // The address is built from the machine name, a fixed port and the service name.
                // Activator.GetObject only creates a proxy, so nothing is contacted until the
                // first ping.
                var str = string.Format("tcp://{0}:{1}/{2}", Environment.MachineName, 11113, ServiceManager.ServiceName);
                agentAdmin = (ServiceAdmin)Activator.GetObject(typeof(ServiceAdmin), str);
                // The helper opens its channel a moment after it starts, so the first ping is
                // retried while the helper runs, for a bounded time.
                var startDeadline = DateTime.Now.AddSeconds(30);
                // With 500 ms sleeps and a 30 second deadline there are roughly 60 attempts at
                // most; a helper that has exited ends the wait at once and is reported as a
                // privileges problem.
                while (!PingAdminAgent()) {
                    if (adminProcess.HasExited || DateTime.Now > startDeadline) {
                        hasPrivelegesProblem = true;
                        return false;
                    }
                    Thread.Sleep(500);
                }
                return true;
            }
            catch (Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
                hasPrivelegesProblem = true;
                return false;
            }
        }

        /// <summary>
        /// Wraps one key and target file in a one-element batch for SaveRegistryKeys.
        /// </summary>
        public static bool ExportRegistryKey(string keyName, string filePath, out bool hasPrivelegesProblem) {
            return SaveRegistryKeys(new[] { new KeyValuePair<string, string>(keyName, filePath) }, out hasPrivelegesProblem);
        }

        /// <summary>
        /// Empty input returns true without starting the agent. For each pair the target folder is
        /// created, any old file is deleted so the export starts fresh, and the key is exported
        /// through the agent. One failure makes the result false, but the loop still tries the
        /// remaining pairs, and hasPrivelegesProblem ends up holding the last export's value.
        /// </summary>
        static bool SaveRegistryKeys(KeyValuePair<string, string>[] pairs, out bool hasPrivelegesProblem) {
            hasPrivelegesProblem = false;
            if (pairs.Length == 0)
                return true;
            bool success = true;
            foreach (var pair in pairs) {
                string filePath = pair.Value;
                string keyName = pair.Key;

                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                Logger.AddToInternalLog(string.Format("Save registry key: {0}", keyName));

                if (File.Exists(filePath)) {
                    File.Delete(filePath);
                }

                if (ExportKey(keyName, filePath, out hasPrivelegesProblem)) {
                    Logger.AddToInternalLog("Success");
                }
                else {
                    Logger.AddToInternalLog("Failed");
                    success = false;
                }
            }

            return success;
        }
        
        /// <summary>
        /// Gzips the whole file, read into memory, into zipFilePath. The default path is filePath
        /// plus "." plus the extension, so C:\x\log.xml becomes C:\x\log.xml.gz. Returns that path,
        /// or null after removing any partial output when anything fails.
        /// </summary>
        static string PackFile(string filePath, string packExtension, string zipFilePath = null) {
            if (string.IsNullOrEmpty(zipFilePath))
                zipFilePath = string.Format("{0}.{1}", filePath, packExtension);

            try {
                // File.OpenWrite does not truncate, so an old, longer archive would keep stale
                // trailing bytes unless it is deleted first.
                if (File.Exists(zipFilePath)) {
                    File.Delete(zipFilePath);
                }

                using (FileStream fs = File.OpenWrite(zipFilePath)) {
                    using (var gzip = new System.IO.Compression.GZipStream(fs, System.IO.Compression.CompressionMode.Compress)) {
                        var bytes = File.ReadAllBytes(filePath);
                        gzip.Write(bytes, 0, bytes.Length);
                        gzip.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception ex) {
                if (File.Exists(zipFilePath)) {
                    File.Delete(zipFilePath);
                }
                Logger.AddToInternalLog(string.Format("Error: Unable to pack the file {0}.\r\nError Message: \r\n{1}", filePath, ex.ToString()));
                return null;
            }

            return zipFilePath;
        }

        /// <summary>
        /// Result of the last successful pack. Null means nothing has been packed yet or the last
        /// attempt failed, so the next call packs again.
        /// </summary>
        static string[] packedLogs = null;
        const string zipExtension = "gz";
        public static string[] PackLogsIfNeed(RegistryController registryController = null) {
            if (packedLogs != null)
                return packedLogs;

            Logger.AddToInternalLog("Packing log and registry files...");

            List<string> fileNames = new List<string>();

            try {
                // Activity logs are matched by name prefix in the app data folder, and each
                // archive is written beside its original.
                string[] files = Directory.GetFiles(GetAppDataFolderPath(), string.Format("{0}*", "ActivityLog"));
                foreach(string file in files) {
                    if (File.Exists(file)) {
                        string zipFileName = PackFile(file, zipExtension);
                        if(!string.IsNullOrEmpty(zipFileName))
                            fileNames.Add(zipFileName);
                    }
                    else {
                        Logger.AddToInternalLog("Warning: Visual Studio log does not exist. " + file);
                    }
                }

                if (File.Exists(Logger.VsExceptionsLogPath)) {
                    string zipFileName = PackFile(Logger.VsExceptionsLogPath, zipExtension);
                    if (!string.IsNullOrEmpty(zipFileName))
                        fileNames.Add(zipFileName);
                }
                else {
                    Logger.AddToInternalLog("Warning: Visual Studio Exceptions log does not exist");
                }


                // Three registry snapshots are exported: the machine-wide IDE and SDK keys, both
                // under WOW6432Node on a 64-bit OS, and the current user's IDE key, reached
                // through HKEY_USERS by the user's SID.
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

                string filePath = Path.Combine(GetAppDataFolderPath(), "HLMVS.reg");
                var keyVstoHKLM = GetRegistryKeyByCurrentBitOS(@"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Microsoft\VisualStudio");
                pairs.Add(new KeyValuePair<string, string>(keyVstoHKLM, filePath));

                string sid = WindowsIdentity.GetCurrent().User.ToString();

                filePath = Path.Combine(GetAppDataFolderPath(), "HCUVS.reg");
                var keyVstoHKCU = string.Format(@"HKEY_USERS\{0}\Software\Microsoft\VisualStudio", sid);
                pairs.Add(new KeyValuePair<string, string>(keyVstoHKCU, filePath));

                filePath = Path.Combine(GetAppDataFolderPath(), "HLMSDKs.reg");
                var keyNamesSdkHKLM = GetRegistryKeyByCurrentBitOS(@"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Microsoft\Microsoft SDKs");
                pairs.Add(new KeyValuePair<string, string>(keyNamesSdkHKLM, filePath));

                bool hasPrivelegesProblem;
                // The .reg files are packed only when every export succeeded; if any one fails,
                // none of the three is packed.
                if (SaveRegistryKeys(pairs.ToArray(), out hasPrivelegesProblem)) {
                    foreach (var pair in pairs) {
                        string zipFileName = PackFile(pair.Value, zipExtension);
                        if (!string.IsNullOrEmpty(zipFileName))
                            fileNames.Add(zipFileName);
                    }
                }

                // registryController is optional and this step is skipped without it. Errors while
                // copying or packing the private registry file are logged here, so they do not
                // abort the rest of the packing.
                try {
                    if (registryController != null && registryController.CopyPrivateRegistryFileToLocalDataIfNeed()) {
                        string privateRegistryFile = Path.Combine(GetAppDataFolderPath(), "privateregistry.bin");
                        if (File.Exists(privateRegistryFile)) {
                            string zipFileName = PackFile(privateRegistryFile, zipExtension);
                            if (!string.IsNullOrEmpty(zipFileName))
                                fileNames.Add(zipFileName);
                        }
                    }
                }
                catch (Exception ex) {
                    Logger.AddToInternalLog(ex.ToString());
                }

                fileNames.AddRange(SaveDevExpressInstallersLogs());

                Logger.AddToInternalLog("Packing log and registry files - success");


                if (File.Exists(Logger.SelfLogPath)) {
                    string zipFileName = PackFile(Logger.SelfLogPath, zipExtension);
                    if (!string.IsNullOrEmpty(zipFileName))
                        fileNames.Add(zipFileName);
                }

                packedLogs = fileNames.ToArray();
                return packedLogs;
            }
            catch (Exception ex) {
                Logger.AddToInternalLog(string.Format("Error: Unable to save logs:\r\nError Message:\r\n{0}", ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Puts \WOW6432Node into the {0} slot on a 64-bit OS and nothing otherwise. On 64-bit,
        /// HKEY_LOCAL_MACHINE\SOFTWARE{0}\Microsoft\VisualStudio becomes
        /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\VisualStudio.
        /// </summary>
        public static string GetRegistryKeyByCurrentBitOS(string keyFormat) {
            return string.Format(keyFormat, Environment.Is64BitOperatingSystem ? @"\WOW6432Node" : string.Empty);
        }

        /// <summary>
        /// Walks every version subkey under each root format and judges it by the subkey name and
        /// its Build value, which defaults to "0". An unsupported version adds its setup file name
        /// without extension, so C:\Setup\Pkg-16.1.4.exe adds Pkg-16.1.4. hasAnotherVersions
        /// becomes true as soon as one installed version is supported.
        /// </summary>
        public static List<string> FindNotSupportedWithVSDXVersions(VsVersion vsVersion, out bool hasAnotherVersions) {
            List<string> notSupportedVersions = new List<string>();
            hasAnotherVersions = false;
            foreach (string keyFormat in ToolboxAnalyzerConsts.KeysRootDevExpressFormat) {
                string key = GetRegistryKeyByCurrentBitOS(keyFormat);
                var registryKey = Registry.LocalMachine.OpenSubKey(key);
                if (registryKey != null) {
                    foreach (string subkeyName in registryKey.GetSubKeyNames()) {
                        var subkey = registryKey.OpenSubKey(subkeyName);

                        var installedBuild = subkey.GetValue("Build", "0").ToString();
                        if (!IsSupportedByVS(subkeyName, installedBuild, vsVersion)) {
                            var fileName = Path.GetFileName((string)subkey.GetValue("SetupFilePath", string.Empty));
                            fileName = Path.GetFileNameWithoutExtension(fileName);
                            notSupportedVersions.Add(fileName);
                        }
                        else {
                            hasAnotherVersions = true;
                        }
                        subkey.Close();
                    }
                    registryKey.Close();
                }
            }
            return notSupportedVersions;
        }

        public static bool IsSupportedByVS(string installedMajor, string minor, VsVersion vsVersion) {
            // The subkey name loses its "v" and dots, so "v16.1" becomes 161. A major at or above
            // the table's full-support minimum is supported without looking at the build.
            int major = int.Parse(installedMajor.Replace("v", "").Replace(".", ""));
            if (major >= ToolboxAnalyzerConsts.VSFullSupportedMinMajor[vsVersion])
                return true;
            // The build is padded to two digits and appended, so major 161 with build "4" gives
            // 16104. That number is compared with the first table entry whose digits start with
            // the major: with a hypothetical entry 16105 the result is unsupported, and with no
            // entry (0) it is unsupported too.
            minor = minor.Length == 1 ? "0" + minor : minor;
            int installedBuild = int.Parse(major.ToString() + minor);
            int supported = ToolboxAnalyzerConsts.VSSupportedVersions[vsVersion].FirstOrDefault(sv => sv.ToString().StartsWith(major.ToString()));
            if (supported == 0 || installedBuild < supported)
                return false;
            return true;
        }

        /// <summary>
        /// Follows each installed version's SetupFilePath to its folder and packs every log there
        /// whose name starts with the setup file name without extension, so Pkg.exe matches
        /// Pkg*.log. Archives go to the app data folder as the log's file name plus .gz. Missing
        /// values, folders or logs are logged and skipped.
        /// </summary>
        public static string[] SaveDevExpressInstallersLogs() {
            List<string> result = new List<string>();
            foreach (string keyFormat in ToolboxAnalyzerConsts.KeysRootDevExpressFormat) {
                string key = GetRegistryKeyByCurrentBitOS(keyFormat);
                var registryKey = Registry.LocalMachine.OpenSubKey(key);
                if (registryKey != null) {
                    foreach (string subkeyName in registryKey.GetSubKeyNames()) {
                        var subkey_path = registryKey.OpenSubKey(subkeyName);

                        var fileExe = (string)subkey_path.GetValue("SetupFilePath", string.Empty);
                        subkey_path.Close();
                        if (string.IsNullOrEmpty(fileExe)) {
                            Logger.AddToInternalLog(key + @"\" + subkeyName + " - SetupFilePath value not found");
                            continue;
                        }

                        var directory = Path.GetDirectoryName(fileExe);
                        if (!Directory.Exists(directory)) {
                            Logger.AddToInternalLog(string.Format("Directory not found: {0}", directory));
                            continue;
                        }

                        var logName = Path.ChangeExtension(Path.GetFileName(fileExe), null);
                        var logPaths = Directory.GetFiles(directory, string.Format("{0}*.log", logName));
                        if (logPaths.Length == 0) {
                            Logger.AddToInternalLog(string.Format("DevExpressComponents log not found {0}", subkeyName));
                            continue;
                        }

                        foreach (var path in logPaths) {
                            var zipPath = Path.Combine(GetAppDataFolderPath(), Path.GetFileName(path)) + ".gz";
                            if (!string.IsNullOrEmpty(PackFile(path, zipExtension, zipFilePath: zipPath)))
                                result.Add(zipPath);
                        }
                    }
                    registryKey.Close();
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Asks the user to describe the problem first; any dialog result other than OK returns
        /// false before anything is packed. The description is logged, then the cached or freshly
        /// packed files are attached to a mail message built on a separate thread. True means that
        /// thread was started, not that mail was sent.
        /// </summary>
        public static bool SendPackedInfo(RegistryController registryController = null) {
           
            FormClarifyProbem form = new FormClarifyProbem();
            if (form.ShowDialog() != DialogResult.OK)
                return false;
            
            Logger.AddToInternalLog(form.GetClarifyProblem(), true);

            string[] files = PackLogsIfNeed(registryController);
            if (files == null)
                return false;

            try {
                // The mail dialog runs on its own STA thread; the background flag is set before it
                // starts and stays true until the thread ends.
                var mailThread = new Thread(new ParameterizedThreadStart((obj) => {
                    MAPI mailMessage = new MAPI();
                    mailMessage.AddRecipientTo("support@vendor.example");
                    foreach (var file in files)
                        mailMessage.AddAttachment(file);

                    // A SendMailPopup result above 1 is treated as an error, and the object's last
                    // error text is logged.
                    if (mailMessage.SendMailPopup("DevExpress Toolbox Analyzer logs", "") > 1)
                        Logger.AddToInternalLog(mailMessage.GetLastError());
                    
                    EndBackgroundExecution();
                }));

                mailThread.SetApartmentState(ApartmentState.STA);
                mailThread.IsBackground = true;
                BeginBackgroundExecution();
                mailThread.Start(files);

                return true;
            }
            catch(Exception ex) {
                Logger.AddToInternalLog(string.Format("Error: Unable to create a EMail message. \r\nThe error message:\r\n{0}", ex.ToString()));
                return false;
            }
        }

        public static string GetAppDataFolderPath() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                "DX Toolbox Analyzer");
        }

        /// <summary>
        /// Runs reg.exe with the given arguments and waits for it; the result is true only for exit
        /// code 0. Any start failure is shown in a message box and returns false, and the process
        /// object is disposed on every path.
        /// </summary>
        public static bool RunRegedit(string args, bool runas = true) {
            Process proc = new Process();
            try {
                proc.StartInfo.FileName = @"reg.exe";
                proc.StartInfo.Arguments = args;
                if (runas)
                    proc.StartInfo.Verb = "runas";
                proc.StartInfo.UseShellExecute = false;
                proc.Start();

                proc?.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (Exception e) {
                MessageBox.Show(e.ToString());
            }
            finally {
                proc?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Same pattern as RunRegedit, but for the IDE executable at devenvPath.
        /// </summary>
        public static bool RunDevenv(string devenvPath, string args, bool runas = true) {
            Process proc = new Process();
            try {
                proc.StartInfo.FileName = devenvPath;
                proc.StartInfo.Arguments = args;
                if (runas)
                    proc.StartInfo.Verb = "runas";
                proc.StartInfo.UseShellExecute = false;
                proc.Start();

                proc?.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (Exception e) {
                MessageBox.Show(e.ToString());
            }
            finally {
                proc?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// A named mutex, created unowned, so other processes in the same session that open
        /// "MainMutex" share the same lock.
        /// </summary>
        static Mutex syncMutex = new Mutex(false, "MainMutex");
        public static Mutex SyncMutex { get { return syncMutex; } }

        public static void BeginBackgroundExecution() {
            IsBackgroungProcessRunning = true;
        }

        public static void EndBackgroundExecution() {
            IsBackgroungProcessRunning = false;
        }

        /// <summary>
        /// Changed only by BeginBackgroundExecution and EndBackgroundExecution, which bracket the
        /// mail thread's lifetime.
        /// </summary>
        public static bool IsBackgroungProcessRunning { get; private set; }

        public const double PingInterval = 10000f;
    }
}
