/*
 * Drives a Visual Studio toolbox diagnosis. AnalyzeController runs a list of pre-launch checks,
 * then repeatedly resets toolbox caches, launches Visual Studio with an activity log and runs
 * post-launch checks until none asks for another launch. Every check derives from AnalyzeItemBase,
 * whose IsNeedAnalyze gates it by a Visual Studio version range and, for one-shot checks, by
 * whether it has already been called once. A check returning false halts the pre-launch phase,
 * while in the post-launch phase it requests another Visual Studio run. When a pass succeeds
 * before TBD files have been deleted, the controller only flags TBD removal and leaves IsFinished
 * false, so a later Analyze call launches again with those files deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ToolboxAnalyzer.Properties;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;

namespace ToolboxAnalyzer {
    /// <summary>
    /// Holds the state that survives between Analyze calls: the two check lists, the TBD flags and
    /// the log counter. Calling Analyze again therefore continues the same diagnosis instead of
    /// starting over.
    /// </summary>
    public class AnalyzeController {
        /// <summary>
        /// While true, Visual Studio is launched under the debugger, and a run that does not end OK
        /// is retried. Analyze drops the flag after any non-OK run, so the retry goes without the
        /// debugger.
        /// </summary>
        bool needRunWithDebug = false;
        /// <summary>
        /// Set as soon as a TBD deletion is attempted, whether or not it succeeds. Once true, a
        /// clean pass ends the diagnosis instead of asking for the TBD-deletion run.
        /// </summary>
        bool areTBDsDeleted = false;
        IVSController vsController;
        IFileSystemController fileSystemController;
        IRegistryController registryController;
        VsInfo vsInfo;
        string backupDirPath;
        string appDataFolderPath;
        IGUInterface guInterface;
        BackupRegistryController backupController;
        protected List<IAnalyzeItem> analyzeItems = new List<IAnalyzeItem>();
        protected List<IAnalyzeItem> analyzeItemsAfterVSRunned = new List<IAnalyzeItem>();
        protected IVisualStudioRunner visualStudioRunner;
        /// <summary>
        /// Becomes true after the first clean pass and is passed to TryResetCaches on later
        /// launches, so TBD files are deleted before each of those launches.
        /// </summary>
        bool removeTBD = false;
        /// <summary>
        /// Suffix for renamed activity logs, advanced once per launch so logs from earlier runs sit
        /// side by side, e.g. ActivityLog_0.xml and ActivityLog_1.xml.
        /// </summary>
        int vsLogPathCounter = 0;
        /// <summary>
        /// Virtual factory for the runner, called from the constructor. An override runs before a
        /// derived class's constructor body and before the controllers below are assigned, so it
        /// should rely only on its parameter.
        /// </summary>
        protected virtual IVisualStudioRunner CreateVisualStudioRunner(IGUInterface guInterface) {
            return new VisualStudioRunner(guInterface);
        }
        /// <summary>
        /// The same BackupRegistryController instance is shared with AnalyzeItemAfterVSRunned,
        /// which backs up registry keys through it before deleting them.
        /// </summary>
        public AnalyzeController(IGUInterface guInterface, VsInfo vsInfo, IVSController vsController, IFileSystemController fileSystemController, IRegistryController registryController) {
            this.vsInfo = vsInfo;
            this.guInterface = guInterface;
            this.visualStudioRunner = CreateVisualStudioRunner(guInterface);
            this.vsController = vsController;
            this.fileSystemController = fileSystemController;
            this.registryController = registryController;
            this.appDataFolderPath = Helper.GetAppDataFolderPath();
            backupDirPath = Path.Combine(appDataFolderPath, "backup");
            this.backupController = new BackupRegistryController(backupDirPath, guInterface, registryController);
            InitAnalyzeItems();
        }
        /// <summary>
        /// Order matters: the running-instance check comes first, so a live devenv stops analysis
        /// before the later checks change anything, and the backup check runs before the registry
        /// clean-up check removes keys. The second list holds only checks that read the outcome of
        /// a Visual Studio run.
        /// </summary>
        void InitAnalyzeItems() {
            analyzeItems.Add(new AnalyzeItemVSProcesses(vsInfo, guInterface, registryController, visualStudioRunner));
            analyzeItems.Add(new AnalyzeItemConfigPkgDefCacheTimestamp(vsInfo, guInterface, registryController, visualStudioRunner));
            analyzeItems.Add(new AnalyzeItemNotSupportedByVSInstalledVersions(vsInfo, guInterface, registryController, visualStudioRunner));
            analyzeItems.Add(new AnalyzeItemVSBackup(vsInfo, guInterface, registryController, visualStudioRunner, fileSystemController));
            analyzeItems.Add(new AnalyzeItemToolboxItmesFromRegistry(vsInfo, guInterface, registryController, visualStudioRunner));
            analyzeItemsAfterVSRunned.Add(new AnalyzeItemAfterVSRunned(vsInfo, guInterface, registryController, visualStudioRunner, fileSystemController, backupController));
            analyzeItemsAfterVSRunned.Add(new AnalyzeItemConfigurationChanged(vsInfo, guInterface, registryController, visualStudioRunner));
        }
        /// <summary>
        /// Set only when a pass succeeds after TBD files were deleted. It stays false when Analyze
        /// returns early on a rejected launch, a failing pre-launch check or the TBD-deletion
        /// prompt.
        /// </summary>
        public bool IsFinished { get; private set; }
        /// <summary>
        /// Pre-launch checks run on every call, but one-shot checks skip themselves after their
        /// first call. Any check returning false ends this call with nothing launched.
        /// </summary>
        public void Analyze() {
            guInterface.AddToInternalLog("Start analyzing toolbox settings...");
            foreach (var item in analyzeItems) {
                if (!item.Analyze())
                    return;
            }
            // Each loop pass is one Visual Studio launch; only the first asks the user with the
            // first-time wording.
            bool vsFinishedWithoutProblem = false;
            bool needConfirmToStartVisualStudio = true;
            while (!vsFinishedWithoutProblem) {
                VSRunResult vsRunResult = TryRunVisualStudio(needRunWithDebug, removeTBD, needConfirmToStartVisualStudio);
                // A declined prompt leaves all state as it is, so a later call resumes from the
                // same point.
                if (vsRunResult == VSRunResult.Reject)
                    return;
                needConfirmToStartVisualStudio = false;
                guInterface.AddToUserLog("Visual Studio has been closed");
                guInterface.AddToInternalLog("Visual Studio has been closed");
                bool runVSAgain = false;
                if (vsRunResult == VSRunResult.OK) {
                    // Every post-run check runs even after an earlier one asks for a rerun,
                    // because the compound or does not short-circuit; each check keeps its own
                    // progress state across runs.
                    foreach (var item in analyzeItemsAfterVSRunned) {
                        runVSAgain |= !item.Analyze();
                    }
                }
                // && binds tighter than ||, so an Error run forces a rerun only when the debugger
                // was in use. With needRunWithDebug false, an Error run skips the post-run checks
                // and is treated as a clean pass.
                runVSAgain = runVSAgain || vsRunResult != VSRunResult.OK && needRunWithDebug;
                // After an Error run under the debugger this turns debugging off, so the retry
                // launches plainly; an OK run keeps the current setting.
                needRunWithDebug = needRunWithDebug && vsRunResult == VSRunResult.OK;
                if (!runVSAgain) {
                    // First clean pass: schedule TBD deletion and tell the user. The loop then
                    // ends with IsFinished false, so the TBD-deleting launch happens on a later
                    // Analyze call.
                    if (!this.areTBDsDeleted) {
                        this.removeTBD = true;
                        guInterface.ShowConfirmToolboxFixedBeforeTBDDeleted();
                    }
                    else {
                        guInterface.AddToUserLog("The ToolboxAnalyzer has finished the diagnostic process.");
                        guInterface.AddToInternalLog("The analyzing process is completed.");
                        this.IsFinished = true;
                        // When ShowFinalMessage returns true the collected diagnostic info is
                        // sent; either way Analyze returns with IsFinished already set.
                        if (guInterface.ShowFinalMessage()) {
                            guInterface.CollectAndSendPackedInfo();
                            return;
                        }
                        else {
                            guInterface.AddToUserLog("Done");
                            return;
                        }
                    }
                }
                guInterface.SetTopMost(false);
                // Reaching here with runVSAgain false only happens after the TBD prompt, which
                // ends the loop; otherwise the loop launches again.
                vsFinishedWithoutProblem = !runVSAgain;
            }
        }
        /// <summary>
        /// Returns Reject when the user declines the launch. Returns OK without launching when the
        /// cache reset fails on access or timeout. Otherwise it returns Error or OK from the
        /// runner's result.
        /// </summary>
        VSRunResult TryRunVisualStudio(bool runWithDebugger, bool removeTBD, bool isFirstConfirmToStartVisualStudio) {
            guInterface.AddToUserLog("Request to start Visual Studio");
            guInterface.AddToInternalLog("Request to start Visual Studio");
            if (!guInterface.ConfirmToStartVisualStudio(isFirstConfirmToStartVisualStudio))
                return VSRunResult.Reject;
            // A failed reset skips the launch but still reports OK, so Analyze runs the post-run
            // checks against whatever activity log is already on disk.
            if (!TryResetCaches(removeTBD)) {
                Helper.EndBackgroundExecution();
                return VSRunResult.OK;
            }
            guInterface.AddToInternalLog("Starting Visual Studio... ");
            // ActivityLog files already in the app data folder are renamed before the launch
            // instead of being left under their original names.
            RenameLastVsLogs();
            Helper.BeginBackgroundExecution();
            bool result;
            // The finally block restores the window state and ends background mode even if the
            // runner throws; the exception itself still propagates to Analyze.
            try {
                result = this.visualStudioRunner.RunVisualStudioWithLog(vsInfo.DevenvPath, runWithDebugger, vsInfo.Version);
            }
            finally {
                guInterface.SetTopMost(false);
                Helper.EndBackgroundExecution();
            }
            if (!result)
                return VSRunResult.Error;
            else
                return VSRunResult.OK;
        }
        /// <summary>
        /// All files matching ActivityLog.* share one numbered base name and keep their own
        /// extensions. With the counter at 3, ActivityLog.xml and ActivityLog.xsl become
        /// ActivityLog_3.xml and ActivityLog_3.xsl. The counter advances even when no file matches.
        /// A failed move is only logged, and the remaining files are still tried.
        /// </summary>
        private void RenameLastVsLogs() {
            string[] files = this.fileSystemController.DirectoryGetFiles(appDataFolderPath, string.Format("{0}.*", "ActivityLog"));
            string nwePath = GetNewVSLogPath();
            foreach (string file in files) {
                try {
                    nwePath = Path.ChangeExtension(nwePath, Path.GetExtension(file));
                    this.fileSystemController.FileMove(file, nwePath);
                }
                catch (Exception ex) {
                    guInterface.AddToInternalLog(string.Format("Cannot rename vsLog file: {0}", ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Post-increment: the path uses the current counter and the field is advanced for the next
        /// launch, e.g. counter 0 gives ActivityLog_0.xml and leaves 1.
        /// </summary>
        private string GetNewVSLogPath() {
            return Path.Combine(appDataFolderPath, Path.ChangeExtension(string.Format("{0}_{1}", "ActivityLog", vsLogPathCounter++), "xml"));
        }

        /// <summary>
        /// The flag is set before deleting, so a failed deletion still counts as done and the next
        /// clean pass finishes the diagnosis.
        /// </summary>
        bool DeleteTBDFiles(string path) {
            this.areTBDsDeleted = true;
            return fileSystemController.DeleteTBDFiles(path);
        }
        /// <summary>
        /// Returns false only for access-denied or timeout while clearing the registry cache. Other
        /// registry errors and TBD deletion failures are logged or suppressed and still return
        /// true; they only withhold the success message.
        /// </summary>
        bool TryResetCaches(bool removeTBD) {
            guInterface.AddToInternalLog("Resetting the toolbox...");
            bool tbdFilesErrorOccurred = false;
            // TBD files are deleted from the Visual Studio local data folder for this version and
            // instance ID, and only after removeTBD has been switched on.
            if (removeTBD) {
                tbdFilesErrorOccurred = !DeleteTBDFiles(vsController.GetVSLocalDataPath(vsInfo.Version, vsInfo.ID));
            }
            bool toolboxRegistryErrorOccurred = false;
            try {
                toolboxRegistryErrorOccurred = !registryController.ClearToolboxRegistryCache(vsInfo.KeyToolboxControlsInstallerCacheCU, vsInfo.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU);
            }
            catch (UnauthorizedAccessException) {
                // Reports the need for administrator rights through the GUI and aborts this
                // launch.
                guInterface.RiseAdminPrivelegesProblem();
                return false;
            }
            catch (TimeoutException ex) {
                guInterface.AddToInternalLog(string.Format("Clear toolbox registry failed: {0}", ex.ToString()));
                return false;
            }
            catch (Exception ex) {
                toolboxRegistryErrorOccurred = true;
                guInterface.AddToInternalLog(string.Format("Clear toolbox registry failed: {0}", ex.ToString()));
            }
            // The success line needs both steps to have succeeded; the version is turned into its
            // display name through the constants table.
            if (!toolboxRegistryErrorOccurred && !tbdFilesErrorOccurred)
                guInterface.AddToUserLog(string.Format("The Visual Studio {0} toolbox has been reset successfully", ToolboxAnalyzerConsts.VsFullVersionsString[vsInfo.Version]));
            return true;
        }
        public void RestoreRegistryToolbox() {
            backupController.RestoreRegistryToolbox();
        }
    }
    /// <summary>
    /// Reads the activity log of the finished run and finds the last ToolboxInstallerPackage entry.
    /// When that entry names an assembly that failed to load, it tries to disable that assembly and
    /// asks for another run. It remembers the last handled assembly and whether a RIA problem was
    /// seen, so repeated failures end in a give-up message.
    /// </summary>
    public class AnalyzeItemAfterVSRunned : AnalyzeItemBase {
        /// <summary>
        /// Assembly handled on the previous run; seeing it again means the removal did not help.
        /// </summary>
        string lastBrokenAssembly = string.Empty;
        IFileSystemController fileSystemController;
        BackupRegistryController backupRegistryController;
        /// <summary>
        /// Makes sure the ConfigurationChanged comparison is logged at most once for this item.
        /// </summary>
        bool configurationChangedChecked = false;
        /// <summary>
        /// Set after the first RIA detection on versions before 2017; the second detection gives
        /// up.
        /// </summary>
        bool checkedRIAProblemInLog = false;
        public AnalyzeItemAfterVSRunned(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner, IFileSystemController fileSystemController, BackupRegistryController backupRegistryController)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
            this.fileSystemController = fileSystemController;
            this.backupRegistryController = backupRegistryController;
        }
        /// <summary>
        /// Returns false to ask the controller for another launch: on a missing or empty log, or
        /// after a broken-assembly removal has been attempted.
        /// </summary>
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            XmlDocument logXml = ReadLog();
            // An empty document counts the same as a missing one and requests another run.
            if (logXml == null || !logXml.HasChildNodes) {
                guInterface.ShowActivityLogUnuvailable();
                return false;
            }
            string lastDescriprion = GetLastDescriptionOfInstallerPackageEntry(logXml);
            // Applies only to versions from 2012 up to but not including 2017, and only on the
            // first call. It only logs and never changes the result.
            if (!configurationChangedChecked && vsInfo.Version >= VsVersion.v2012 && vsInfo.Version < VsVersion.v2017) {
                configurationChangedChecked = true;
                if (!registryController.CheckConfigurationChangedDifferent())
                    guInterface.AddToInternalLog("Error: ConfigurationChanged value are different");
            }
            // Before 2017, an empty description is reported as unfixed. The run is not repeated
            // for it, because ProcessBrokenAssembly returns true for empty input.
            if (vsInfo.Version < VsVersion.v2017 && string.IsNullOrEmpty(lastDescriprion)) {
                guInterface.AddToUserLog("Error: the ToolboxInstallerPackage loading problem hasn't been fixed");
                guInterface.AddToInternalLog("Error: the ToolboxInstallerPackage loading problem hasn't been fixed");
            }
            return ProcessBrokenAssembly(lastDescriprion);
        }
        /// <summary>
        /// Returns null when the log file is missing and the parsed document otherwise, even if it
        /// has no nodes; the caller treats both as unavailable.
        /// </summary>
        protected virtual XmlDocument ReadLog() {
            if (!fileSystemController.FileExists(vsInfo.LogPath)) {
                guInterface.AddToUserLog("Error: Visual Studio log not found");
                guInterface.AddToInternalLog(string.Format("Error: Visual Studio log ({0}) not found", vsInfo.LogPath));
                return null;
            }
            XmlDocument logXml = fileSystemController.ReadXml(vsInfo.LogPath);
            if (!logXml.HasChildNodes) {
                guInterface.AddToInternalLog(string.Format("Error: failed to read the Visual Studio log ({0})", vsInfo.LogPath));
                guInterface.AddToUserLog("Error: failed to read the Visual Studio log");
            }
            return logXml;
        }
        /// <summary>
        /// Returns null when no matching entry exists. Otherwise it returns the inner XML of the
        /// entry's fifth child node, which the caller treats as the description text.
        /// </summary>
        protected virtual string GetLastDescriptionOfInstallerPackageEntry(XmlDocument logXml) {
            XmlNode lastInstallerPackageEntry = GetLastEntryInstallerPackage(logXml);
            if (lastInstallerPackageEntry == null)
                return null;
            return lastInstallerPackageEntry.ChildNodes[4].InnerXml;
        }
        /// <summary>
        /// Scans backward so the most recent matching entry wins; the fourth child node's text is
        /// compared case-insensitively with the package's full type name.
        /// </summary>
        XmlNode GetLastEntryInstallerPackage(XmlDocument logXml) {
            XmlNodeList entryList = logXml.GetElementsByTagName("entry");
            for (int i = entryList.Count - 1; i >= 0; i--) {
                if (entryList[i].ChildNodes[3].InnerText.Equals("Microsoft.VisualStudio.IDE.ToolboxControlsInstaller.ToolboxInstallerPackage", StringComparison.InvariantCultureIgnoreCase)) {
                    return entryList[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true to stop rerunning and false after a removal attempt. A non-RIA assembly
        /// gets one attempt: if run 1 names Foo, it is stored and removed, and if run 2 names Foo
        /// again, the user is told to repair it. RIA Services assemblies on 2017 and later give up
        /// at once. Earlier versions try one removal, then give up on the next detection.
        /// </summary>
        protected virtual bool ProcessBrokenAssembly(string lastDescription) {
            string assembly = null;
            if (IsGetToolboxItemsFromAssemblyPartInDescription(lastDescription, out assembly)) {
                if (IsRIAServicesAssembly(assembly)) {
                    if (vsInfo.Version >= VsVersion.v2017) {
                        guInterface.AddToInternalLog(string.Format("Warning: The WCF RIA Services ToolKit problem has been detected"));
                        guInterface.AddToUserLog(string.Format("Warning: The WCF RIA Services ToolKit problem has been detected"));
                        guInterface.AddToInternalLog(string.Format("Warning: The problem with WCF RIA Services ToolKit cannot be fixed"));
                        guInterface.AddToUserLog(string.Format("Warning: The problem with WCF RIA Services ToolKit cannot be fixed"));
                        return true;
                    }
                    else if (!checkedRIAProblemInLog) {
                        guInterface.AddToInternalLog(string.Format("Warning: The WCF RIA Services ToolKit problem has been detected"));
                        guInterface.AddToUserLog(string.Format("Warning: The WCF RIA Services ToolKit problem has been detected"));
                        checkedRIAProblemInLog = true;
                    }
                    else {
                        guInterface.AddToInternalLog(string.Format("Warning: The problem with WCF RIA Services ToolKit cannot be fixed"));
                        guInterface.AddToUserLog(string.Format("Warning: The problem with WCF RIA Services ToolKit cannot be fixed"));
                        return true;
                    }
                }
                else {
                    guInterface.AddToInternalLog(string.Format("Found problem with the {0} assembly", assembly));
                    // From 2017 on, no removal is tried for ordinary assemblies either.
                    if (lastBrokenAssembly == assembly || vsInfo.Version >= VsVersion.v2017) {
                        guInterface.AddToUserLog(string.Format("ToolboxAnalyser has detected that the toolbox items loading problem is caused by the following assembly: {0}\r\nUnfortunately, ToolboxAnalyzer has failed to fix this issue. Please try to fix this assembly loading issue by uninstalling/repairing the corresponding software. After that restart the Analyzer.", assembly));
                        return true;
                    }
                    else {
                        lastBrokenAssembly = assembly;
                        guInterface.AddToUserLog(string.Format("ToolboxAnalyser has detected that the toolbox items loading problem is caused by the following assembly: {0}\r\nTrying to disable this assembly's loading mechanism", assembly));
                    }
                }
                // Reached for a new non-RIA assembly and for the first RIA detection before 2017.
                TryRemoveBrokenToolboxAssembly(assembly);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Case-insensitive prefix test; the assembly name is the rest of the text with surrounding
        /// whitespace trimmed. For example, 'attempting to get toolbox items from assembly  Foo,
        /// Version=1.0 ' yields 'Foo, Version=1.0'. Null or empty input yields false with an empty
        /// name.
        /// </summary>
        bool IsGetToolboxItemsFromAssemblyPartInDescription(string description, out string assembly) {
            assembly = string.Empty;
            if (string.IsNullOrEmpty(description))
                return false;
            if (description.StartsWith("Attempting to get Toolbox items from Assembly", StringComparison.InvariantCultureIgnoreCase)) {
                assembly = description.Remove(0, "Attempting to get Toolbox items from Assembly".Length).Trim();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Matches the namespace prefix anywhere in the name, ignoring case.
        /// </summary>
        bool IsRIAServicesAssembly(string assembly) {
            if (assembly.IndexOf("Microsoft.ServiceModel.DomainServices.", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;
            return false;
        }
        /// <summary>
        /// First looks for a key named exactly after the assembly under the machine-wide installer
        /// key; if found, that key is backed up and deleted. Otherwise each user cache entry is
        /// checked for a subkey containing the assembly name. The entry's own name is then resolved
        /// back to a real registry key, whose toolbox subkey is backed up and deleted. Any
        /// exception ends the attempt with a log entry and skips the success message.
        /// </summary>
        void TryRemoveBrokenToolboxAssembly(string problemAssembly) {
            guInterface.AddToInternalLog(string.Format("Trying to remove the assembly reference: {0}", problemAssembly));
            RegistryKey lmKey = null;
            try {
                lmKey = Registry.LocalMachine.OpenSubKey(vsInfo.KeyToolboxControlsInstallerLM, true);
                RegistryKey key = lmKey.OpenSubKey(problemAssembly, true);
                if (key != null) {
                    backupRegistryController.TryBackupKey(key.Name);
                    TryRemoveToolboxRegistryKeys(vsInfo.KeyToolboxControlsInstallerLM, new string[] { problemAssembly });
                }
                else {
                    // The code treats each subkey name here as a full registry path that starts
                    // with a root hive name, with underscores that may stand for path separators.
                    RegistryKey assemlbyFoldersKey = Registry.CurrentUser.OpenSubKey(vsInfo.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU);
                    if (assemlbyFoldersKey != null) {
                        foreach (string keyName in assemlbyFoldersKey.GetSubKeyNames()) {
                            RegistryKey current = assemlbyFoldersKey.OpenSubKey(keyName);
                            bool isFound = false;
                            foreach (string subKeyName in current.GetSubKeyNames()) {
                                // Case-sensitive substring match, unlike the case-insensitive
                                // comparisons elsewhere in this class.
                                if (subKeyName.IndexOf(problemAssembly) > -1) {
                                    isFound = true;
                                    break;
                                }
                            }
                            if (isFound) {
                                RegistryKey parentKey = null;
                                string seachKeyName = keyName;
                                if (keyName.StartsWith(Registry.LocalMachine.Name)) {
                                    parentKey = Registry.LocalMachine;
                                }
                                if (keyName.StartsWith(Registry.CurrentUser.Name)) {
                                    parentKey = Registry.CurrentUser;
                                }
                                // Drops the hive name and the one separator character after it,
                                // e.g. HKEY_LOCAL_MACHINE_SOFTWARE_Foo_Bar leaves
                                // SOFTWARE_Foo_Bar.
                                seachKeyName = keyName.Remove(0, parentKey.Name.Length + 1);
                                // Walks the rest greedily: at each underscore or at the end, the
                                // prefix so far is tried as a subkey of the current key, and on
                                // success it is consumed and the walk restarts below it. For
                                // SOFTWARE_Foo_Bar, SOFTWARE opens; if Foo does not, the
                                // underscore is kept and Foo_Bar opens at the end, leaving an
                                // empty name. If the end is reached without a match, the loop
                                // stops with text left over.
                                int i = 0;
                                while (true) {
                                    if (i == seachKeyName.Length || seachKeyName[i] == '_') {
                                        RegistryKey subKey = parentKey.OpenSubKey(seachKeyName.Substring(0, i), true);
                                        if (subKey != null) {
                                            seachKeyName = seachKeyName.Remove(0, i);
                                            if (seachKeyName.Length > 0)
                                                seachKeyName = seachKeyName.Remove(0, 1);
                                            parentKey = subKey;
                                            i = 0;
                                        }
                                    }
                                    if (i == seachKeyName.Length)
                                        break;
                                    i++;
                                }
                                // Only a fully resolved path that has a toolbox subkey is touched;
                                // partial matches are left alone.
                                if (seachKeyName == string.Empty && parentKey != null && parentKey.OpenSubKey("toolbox", true) != null) {
                                    backupRegistryController.TryBackupKey(parentKey.Name);
                                    TryRemoveToolboxRegistryKeys(parentKey.Name, new string[] { "toolbox" });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                guInterface.AddToInternalLog("The problem assembly reference cannot be removed");
                guInterface.AddToInternalLog(string.Format("Exception: {0}", ex.ToString()));
                return;
            }
            finally {
                if (lmKey != null)
                    lmKey.Close();
            }
            guInterface.AddToInternalLog("The problem assembly refernce has been removed");
        }
        /// <summary>
        /// An access-denied result is reported as an admin-rights problem and counts as failure,
        /// whatever the delete result was.
        /// </summary>
        bool TryRemoveToolboxRegistryKeys(string rootKey, string[] keyNames) {
            bool accessDenied;
            bool success = Helper.DeleteRegistryKeysLM(rootKey, keyNames, out accessDenied);
            if (accessDenied) {
                guInterface.RiseAdminPrivelegesProblem();
                return false;
            }
            return success;
        }
    }
    /// <summary>
    /// Runs after each launch on versions up to 2015 as a small state machine. On its first call it
    /// checks the ConfigurationChanged value; if the value is wrong, it rewrites it and asks for
    /// another run. On the next call it re-checks, reports whether the rewrite held, and then
    /// finishes.
    /// </summary>
    public class AnalyzeItemConfigurationChanged : AnalyzeItemBase {
        protected override VsVersion? MaxVersion {
            get {
                return VsVersion.v2015;
            }
        }
        ConfigurationChangedProcessStates configurationChangedProcessStates;
        public AnalyzeItemConfigurationChanged(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
            this.configurationChangedProcessStates = new ConfigurationChangedProcessStates();
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            if (configurationChangedProcessStates.Finish)
                return true;
            if (!configurationChangedProcessStates.ProblemAnalyzed) {
                // CheckConfigurationChangedDifferent returning false is what marks a problem here.
                configurationChangedProcessStates.DetectedProplem = !registryController.CheckConfigurationChangedDifferent();
                configurationChangedProcessStates.ProblemAnalyzed = true;
                if (configurationChangedProcessStates.DetectedProplem) {
                    guInterface.AddToUserLog("Check for Visual Studio configuration fixed");
                    guInterface.AddToInternalLog("Check for Visual Studio configuration fixed");
                    bool accessDenied;
                    Helper.ChangeConfigurationChangedValue(registryController, vsInfo.Version, out accessDenied);
                    // On access denied the step still returns false, so Visual Studio is launched
                    // again. ProblemAnalyzed is already set, so the next call goes straight to the
                    // re-check.
                    if (accessDenied) {
                        guInterface.RiseAdminPrivelegesProblem();
                        return false;
                    }
                    guInterface.AddToInternalLog("Visual Studio ConfigurationChanged value changed");
                    return false;
                }
                else {
                    // No problem found: later calls land in the else branch with DetectedProplem
                    // false and simply return true.
                    return true;
                }
            }
            else {
                if (configurationChangedProcessStates.DetectedProplem) {
                    // Finish is set before the re-check so the verdict is reported only once.
                    configurationChangedProcessStates.Finish = true;
                    if (registryController.CheckConfigurationChangedDifferent()) {
                        guInterface.AddToUserLog("Visual Studio configuration fixed.");
                        guInterface.AddToInternalLog("Visual Studio configuration fixed.");
                    }
                    else {
                        guInterface.AddToUserLog("Visual Studio configuration mechanism can't be fixed.");
                        guInterface.AddToInternalLog("Visual Studio configuration mechanism can't be fixed.");
                    }
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Progress flags for AnalyzeItemConfigurationChanged, kept across calls; each one only moves
    /// from false to true.
    /// </summary>
    class ConfigurationChangedProcessStates {
        public bool DetectedProplem = false;
        public bool ProblemAnalyzed = false;
        public bool Finish = false;
    }
    /// <summary>
    /// One-shot pre-launch check for 2017 and later. If the timestamp key exists, an exception
    /// report is sent. If the key's value was corrected, the configuration is updated and analysis
    /// stops after asking the user to confirm the toolbox is fixed.
    /// </summary>
    public class AnalyzeItemConfigPkgDefCacheTimestamp : AnalyzeItemBase {
        protected override VsVersion? MinVersion {
            get {
                return VsVersion.v2017;
            }
        }

        protected override bool IsAnalyzeOnce {
            get {
                return true;
            }
        }

        public AnalyzeItemConfigPkgDefCacheTimestamp(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            bool keyExists, keyValueChanged;
            registryController.CheckAndCorrectConfigPkgDefCacheTimestampKey(vsInfo.ID, out keyExists, out keyValueChanged);
            if (keyExists) {
                new LogifyController().SendException(new Exception("ConfigPkgDefCacheTimestamp Detected"));
                if (keyValueChanged) {
                    guInterface.AddToUserLog(string.Format("ConfigPkgDefCacheTimestamp registry key value has been updated because it was invalid"));
                    guInterface.AddToInternalLog(string.Format("ConfigPkgDefCacheTimestamp resolved"));
                    guInterface.AddToUserLog(string.Format("Updating Visual Studio configuration..."));
                    bool accessDenied;
                    visualStudioRunner.UpdateConfiguration(vsInfo.DevenvPath, out accessDenied);
                    // Access denied is reported but returns true, so analysis continues with the
                    // next check.
                    if (accessDenied) {
                        guInterface.RiseAdminPrivelegesProblem();
                        return true;
                    }
                    guInterface.AddToUserLog(string.Format("Visual Studio Configuration has been updated"));
                    guInterface.ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed();
                    // False ends this Analyze call before Visual Studio is launched.
                    return false;
                }
                else {
                    new LogifyController().SendException(new Exception("ConfigPkgDefCacheTimestamp not solved"));
                    guInterface.AddToInternalLog(string.Format("ConfigPkgDefCacheTimestamp not resolved"));
                }
            }
            return true;
        }
    }
    /// <summary>
    /// One-shot pre-launch check for 2017 and later. It passes the packages reported by Helper for
    /// this version to the GUI, and a GUI answer to exit makes it return false, which stops
    /// analysis. Errors are only logged, and analysis continues.
    /// </summary>
    public class AnalyzeItemNotSupportedByVSInstalledVersions : AnalyzeItemBase {
        protected override VsVersion? MinVersion {
            get {
                return VsVersion.v2017;
            }
        }

        protected override bool IsAnalyzeOnce {
            get {
                return true;
            }
        }

        public AnalyzeItemNotSupportedByVSInstalledVersions(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            try {
                bool isSupported = true;
                List<string> dxPackages = Helper.FindNotSupportedWithVSDXVersions(vsInfo.Version, out isSupported);

                if (dxPackages.Count > 0) {
                    bool isExit = !guInterface.IsExitByNotSupportedByVS(dxPackages, isSupported, vsInfo.Version);
                    return isExit;
                }
            }
            catch (Exception ex) {
                guInterface.AddToInternalLog(ex.ToString());
            }
            return true;
        }
    }
    /// <summary>
    /// One-shot pre-launch check for versions up to 2015. On 2010 and older it re-registers the
    /// installer package when its key is missing. It then removes toolbox registry entries whose
    /// assemblies fail to load, and stops analysis if no remaining entry mentions DevExpress.
    /// </summary>
    public class AnalyzeItemToolboxItmesFromRegistry : AnalyzeItemBase {
        string appDataFolderPath;
        protected override bool IsAnalyzeOnce {
            get {
                return true;
            }
        }

        protected override VsVersion? MaxVersion {
            get {
                return VsVersion.v2015;
            }
        }
        public AnalyzeItemToolboxItmesFromRegistry(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
            this.appDataFolderPath = Helper.GetAppDataFolderPath();
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            string logMessage = "Start analyzing settings";
            guInterface.AddToUserLog(logMessage);
            guInterface.AddToInternalLog(logMessage);
            if (vsInfo.Version <= VsVersion.v2010) {
                FlushToolboxPackageIfNeed();
            }
            try {
                RemoveBrokenAssebmliesToolboxControlsInstaller();
                bool devexpressFound = false;
                guInterface.AddToInternalLog("Checking DevExpress toolbox item references");
                // The list is read again after removal, so only surviving entries count. ToUpper
                // makes the match case-insensitive, and the loop stops at the first hit, so the
                // flag ends true when any name matches.
                foreach (string assembly in registryController.GetTooboxItemsFromStudioRegistrySettings(vsInfo.KeyToolboxControlsInstallerLM)) {
                    devexpressFound = assembly.ToUpper().Contains("DEVEXPRESS.");
                    if (devexpressFound)
                        break;
                }
                guInterface.AddToInternalLog("DevExpress toolbox item references are " + (devexpressFound ? "present" : "absent"));
                if (!devexpressFound) {
                    guInterface.ShowToolboxReferencesToItemsAbsent();
                    return false;
                }
            }
            catch (Exception ex) {
                // Errors here are logged and analysis continues as if references were present.
                guInterface.AddToInternalLog(string.Format("Get broken assemblies failed: {0}", ex.ToString()));
            }
            return true;
        }
        /// <summary>
        /// The 64-bit or 32-bit key path is picked from the OS bitness, and the package is only
        /// re-registered when that key is absent.
        /// </summary>
        bool FlushToolboxPackageIfNeed() {
            string path = Environment.Is64BitOperatingSystem ?
                vsInfo.KeyInstallerPackagesx64 : vsInfo.KeyInstallerPackagesx32;
            if (!registryController.ExistsKey(path)) {
                guInterface.AddToInternalLog(string.Format("The ToolboxControlsInstaller package's registry key {0} is absent",
                    path));
                FlushToolboxPackage();
                guInterface.AddToUserLog("ToolboxControlsInstaller package's settings has been patched");
                return true;
            }
            guInterface.AddToInternalLog(string.Format("The ToolboxControlsInstaller package's registry key {0} is present",
                 path));
            return false;
        }
        /// <summary>
        /// Fills the .reg template with the version string, the 32-bit system folder with
        /// backslashes doubled as .reg string values require, and the Wow6432Node segment on 64-bit
        /// systems. It writes the result as script.reg in the app data folder and imports it; an
        /// import failure is only logged.
        /// </summary>
        void FlushToolboxPackage() {
            string content = string.Format(Resources.PackageRegTemplate,
                ToolboxAnalyzerConsts.VsVersionsString[vsInfo.Version],
                Environment.GetFolderPath(Environment.SpecialFolder.SystemX86).Replace("\\", "\\\\"),
                Environment.Is64BitOperatingSystem ? "\\Wow6432Node" : string.Empty);
            string filePath = Path.Combine(appDataFolderPath, "script.reg");
            File.WriteAllText(filePath, content);
            if (registryController.ImportRegistryKey(filePath, guInterface)) {
                guInterface.AddToInternalLog(string.Format("flushToolboxPackage finish"));
                guInterface.AddToUserLog("ToolboxControlCreator package has been activated");
            }
            else {
                guInterface.AddToInternalLog(string.Format("flushToolboxPackage failed"));
                guInterface.AddToUserLog("Activating ToolboxControlCreator package failed");
            }
        }
        /// <summary>
        /// Every name that Assembly.Load cannot load, for any reason, counts as broken, and names
        /// that do load are loaded into this process. All broken names are removed in one call, and
        /// a failure, including access denied, is only logged.
        /// </summary>
        void RemoveBrokenAssebmliesToolboxControlsInstaller() {
            string[] toolboxItemAssemblies = registryController.GetTooboxItemsFromStudioRegistrySettings(vsInfo.KeyToolboxControlsInstallerLM);
            List<string> brokenAssemblies = new List<string>();
            foreach (string assembly in toolboxItemAssemblies) {
                try {
                    Assembly.Load(assembly);
                }
                catch {
                    brokenAssemblies.Add(assembly);
                }
            }
            if (brokenAssemblies.Count == 0)
                return;
            string brokenAssembliesString = string.Join(Environment.NewLine, brokenAssemblies.ToArray());
            string logMessage = string.Format("ToolboxAnalyzer has detected broken assembly references. \r\nRegistryPath: {0}\r\nAssemblies:\r\n{1}",
                vsInfo.KeyToolboxControlsInstallerLM, brokenAssembliesString);
            guInterface.AddToUserLog(logMessage);
            guInterface.AddToInternalLog(logMessage);
            if (!TryRemoveToolboxRegistryKeys(vsInfo.KeyToolboxControlsInstallerLM, brokenAssemblies.ToArray())) {
                guInterface.AddToInternalLog("Deleting broken assembly references failed");
                guInterface.AddToUserLog("Deleting broken assembly references failed");
                return;
            }
            guInterface.AddToInternalLog("Broken assembly references have been removed");
            guInterface.AddToUserLog("Broken assembly references have been removed");
        }
        bool TryRemoveToolboxRegistryKeys(string rootKey, string[] keyNames) {
            bool accessDenied;
            bool success = Helper.DeleteRegistryKeysLM(rootKey, keyNames, out accessDenied);
            if (accessDenied) {
                guInterface.RiseAdminPrivelegesProblem();
                return false;
            }
            return success;
        }
    }
    /// <summary>
    /// One-shot pre-launch step that saves the user toolbox cache key and copies TBD files from the
    /// local data folder into the backup folder. Failures are logged but never stop analysis, so
    /// the run continues without a backup.
    /// </summary>
    public class AnalyzeItemVSBackup : AnalyzeItemBase {
        IFileSystemController fileSystemController;
        string backupDirPath;

        protected override bool IsAnalyzeOnce {
            get {
                return true;
            }
        }

        public AnalyzeItemVSBackup(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner, IFileSystemController fileSystemController)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
            this.fileSystemController = fileSystemController;
            this.backupDirPath = Path.Combine(Helper.GetAppDataFolderPath(), "backup");
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            try {
                registryController.SerializeCURegistryKey(vsInfo.KeyToolboxControlsInstallerCacheCU);
                fileSystemController.CopyTBDFiles(vsInfo.LocalDataPath, backupDirPath);
            }
            catch (Exception ex) {
                guInterface.AddToUserLog("Creating backup failed: " + ex.Message);
                guInterface.AddToInternalLog("Creating backup failed: " + ex.ToString());
            }
            return true;
        }
    }
    /// <summary>
    /// Runs on every Analyze call, since it is not one-shot, and stops analysis while any process
    /// path contains the devenv path.
    /// </summary>
    public class AnalyzeItemVSProcesses : AnalyzeItemBase {
        public AnalyzeItemVSProcesses(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner)
            : base(vsInfo, guInterface, registryController, visualStudioRunner) {
        }
        public override bool Analyze() {
            if (!IsNeedAnalyze())
                return true;
            foreach (Process process in Process.GetProcesses()) {
                string processPath;
                try {
                    // Reading MainModule can throw for processes this one cannot inspect; those
                    // count as non-matching.
                    processPath = process.MainModule.FileName;
                }
                catch {
                    processPath = string.Empty;
                }
                if (processPath.IndexOf(vsInfo.DevenvPath, StringComparison.InvariantCultureIgnoreCase) != -1) {
                    guInterface.ShowCloseVSInstancess();
                    guInterface.AddToInternalLog("A Visual Studio instance is already running");
                    guInterface.AddToUserLog("A Visual Studio instance is already running");
                    return false;
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Common gate for all checks: each Analyze override calls IsNeedAnalyze first and returns true
    /// when it says no, so a skipped check never blocks the flow.
    /// </summary>
    public abstract class AnalyzeItemBase : IAnalyzeItem {
        bool isAlreadyProcessed;
        protected VsInfo vsInfo;
        protected IGUInterface guInterface;
        protected IRegistryController registryController;
        protected IVisualStudioRunner visualStudioRunner;
        protected virtual bool IsAnalyzeOnce {
            get {
                return false;
            }
        }
        /// <summary>
        /// Both bounds are inclusive and null means unbounded; for example, MaxVersion v2015 lets
        /// v2015 through and blocks v2017.
        /// </summary>
        protected virtual VsVersion? MinVersion {
            get {
                return null;
            }
        }
        protected virtual VsVersion? MaxVersion {
            get {
                return null;
            }
        }
        /// <summary>
        /// Contract used by the controller: true means nothing more to do, while false stops the
        /// pre-launch phase or, after a run, asks for another launch.
        /// </summary>
        public abstract bool Analyze();
        public AnalyzeItemBase(VsInfo vsInfo, IGUInterface guInterface, IRegistryController registryController, IVisualStudioRunner visualStudioRunner) {
            this.vsInfo = vsInfo;
            this.guInterface = guInterface;
            this.registryController = registryController;
            this.visualStudioRunner = visualStudioRunner;
        }
        bool IsVersionCompatible() {
            if ((MinVersion != null && vsInfo.Version < MinVersion) || 
                (MaxVersion != null && vsInfo.Version > MaxVersion))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Marks the item processed on every call, even when the version check fails. For a
        /// one-shot item, the first call decides by version and every later call returns false;
        /// other items depend only on the version.
        /// </summary>
        protected bool IsNeedAnalyze() {
            bool result = (!IsAnalyzeOnce || (IsAnalyzeOnce && !isAlreadyProcessed)) && 
                IsVersionCompatible();
            isAlreadyProcessed = true;
            return result;
        }
    }
}
