/*
 * Main window of a Windows Forms tool that lists installed Visual Studio instances, lets the user
 * pick one, and runs an analysis-and-repair pass through AnalyzeController, which calls back into
 * this form through IGUInterface for prompts, confirmations and log lines. The constructor wires
 * up assembly resolution and the file-system controller. The Shown handler disables the buttons
 * and fills the instance list, and a background check for broken VS2017 instances enables the
 * buttons again when it ends. The first Analyze click builds vsInfo, registryController and
 * analyzeController from the selected entry, and restoring, log saving and info sending all work
 * on those shared objects. Much of the work runs on pool or background threads, so UI updates go
 * through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;

using Microsoft.Win32;
using Logify.Alert;

namespace ToolboxAnalyzer {
    public partial class FormMain : Form, IGUInterface {
        /// <summary>
        /// Set in FormInit to a "backup" folder under the app-data path; restore copies the
        /// backed-up TBD files from here into the instance's local data folder.
        /// </summary>
        string backupDirPath;
        /// <summary>
        /// Maps a combo box item index to its instance; CollectInitialVSSettings looks entries up
        /// by SelectedIndex, so keys must match item positions.
        /// </summary>
        Dictionary<int, VsInstanceEasy> comboboxItemsVersions;
        VSController vsController;
        TaskFactory taskFactory = new TaskFactory();
		RegistryController registryController;

        FileSystemController fileSystemController;

        AnalyzeController analyzeController;

        string appDataFolderPath;

        /// <summary>
        /// Null until the first Analyze click runs CollectInitialVSSettings; the assembly resolver,
        /// restore and ShowCloseVSInstancess read its members, so they depend on that having
        /// happened.
        /// </summary>
        VsInfo vsInfo;

        bool needRunWithDebug;

		/// <summary>
		/// Makes CollectInitialVSSettings run once, so later Analyze clicks reuse the same VsInfo
		/// and controllers; the combo box is disabled at the same point, so the selection cannot
		/// drift from them.
		/// </summary>
		bool isVSSelectedAndInitialized;
        /// <summary>
        /// The first-run or retry text is picked in ConfirmToStartVisualStudio and always followed
        /// by VSRunCrashNotation.
        /// </summary>
        const string VSRunFirstTryMessage = "To collect information about your Visual Studio settings ToolboxAnalyzer will start Visual Studio and then automatically close it. This may take a few minutes.";
        const string VSRunReTryMessage = "The ToolboxAnalyzer has detected one or more problems with tool box registration mechanism and patched them. To check whether or not Visual Studio still has problems, it is necessary to run Visual Studio once again and collect activity information. This may take a few minutes.";
        const string VSRunCrashNotation = "\r\nIf Visual Studio crashes for some reason, please manually close it and continue the analysis process. If a dialog message appears during the diagnostic process, bypass it by clicking an appropriate button.";

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent and the event wiring run
        /// before the flag is stored.
        /// </summary>
        public FormMain(bool needRunWithDebug)
            : this() {
            this.needRunWithDebug = needRunWithDebug;
        }

        public FormMain() {
            InitializeComponent();

            // Done on Shown rather than in the constructor because the window handle must exist
            // for the Invoke calls in SetAllControlsEnabled and for the message box owner; buttons
            // are disabled before FormInit so nothing can be clicked while instances are still
            // being examined.
            Shown += (s, e) => {
                SetAllControlsEnabled(false);
                FormInit();
            };

            // Registered for the whole AppDomain, so any later failed load in the process passes
            // through the handler below.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            vsController = new VSController();

            fileSystemController = new FileSystemController();
            // Routes the controller's internal log messages into the same marshalled logging path
            // the form uses.
            fileSystemController.onAddToInternalLog += AddToInternalLog;
        }

        /// <summary>
        /// Computes the backup path, puts the assembly version in the title and fills the instance
        /// list. When no instance is found it warns and returns; the background task still
        /// re-enables controls, but with zero items and no analysis every button stays disabled.
        /// </summary>
        void FormInit() {
            appDataFolderPath = Helper.GetAppDataFolderPath();
            backupDirPath = Path.Combine(appDataFolderPath, "backup");

            this.Text = string.Format("{0} ({1})", "DevExpress Toolbox Analyzer", Assembly.GetAssembly(typeof(FormMain)).GetName().Version.ToString());

            InitVSInstalled();

			if (cbVSVersion.Items.Count == 0) {
                MessageBox.Show(this, "Visual Studio not found", "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Stop);

                AddToUserLog("Visual Studio installation is not found");
                AddToInternalLog("Visual Studio installation is not found");

                return;
            }

            // Selects the first instance in the order GetInstalledInstances returned them.
            cbVSVersion.SelectedIndex = 0;
        }

        void InitVSInstalled() {
            comboboxItemsVersions = new Dictionary<int, VsInstanceEasy>();

            List<VsInstanceEasy> vsInstances = vsController.GetInstalledInstances();
            for (int i = 0; i < vsInstances.Count; i++) {
                VsInstanceEasy inst = vsInstances[i];

                cbVSVersion.Items.Add(inst.DisplayName);
                // Keyed by Items.Count - 1 right after Add, which is the new item's index;
                // starting from an empty combo, three instances give keys 0, 1 and 2.
                comboboxItemsVersions[cbVSVersion.Items.Count - 1] = inst;
            }

            // Detection of broken VS2017 instances runs off the UI thread; the controls stay
            // disabled from the Shown handler until it returns or fails, so the user cannot start
            // analysis on a half-examined list.
            taskFactory.StartNew(() => {
                try {
                    vsController.FindBrokenVS2017Instances(vsInstances, this);
                }
                catch (Exception err) {
                    // A failed check is only written to the internal log; the controls are enabled
                    // below either way.
                    AddToInternalLog(string.Format("Error: the detection of broken Visual Studio 2017 instances has failed:\r\n{0}", err.ToString()));
                }

                SetAllControlsEnabled(true);
            });
        }

        /// <summary>
        /// Handles only names starting with Microsoft.VisualStudio.Shell, loading the Shell
        /// assembly from the PrivateAssemblies folder beside the selected devenv.exe; for example
        /// C:\VS\IDE\devenv.exe gives C:\VS\IDE\PrivateAssemblies\Microsoft.VisualStudio.Shell.dll.
        /// Returning null leaves the load to fail normally.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            AddToInternalLog("CurrentDomain_AssemblyResolve: trying to load assembly: " + args.Name);

            if (args.Name.StartsWith("Microsoft.VisualStudio.Shell", StringComparison.InvariantCultureIgnoreCase)) {

                AddToInternalLog(string.Format("CurrentDomain_AssemblyResolve: {0}", args.Name));
                
                string assemblyPath = Path.Combine(Path.GetDirectoryName(vsInfo.DevenvPath), "PrivateAssemblies\\Microsoft.VisualStudio.Shell.dll");

                if (File.Exists(assemblyPath)) {
                    Assembly loadedAssembly = Assembly.LoadFile(assemblyPath);
                    if (loadedAssembly != null) {
                        AddToInternalLog(string.Format("CurrentDomain_AssemblyResolve: load assembly {0}", loadedAssembly.FullName));
                        return loadedAssembly;
                    }
                    else {
                        AddToInternalLog("CurrentDomain_AssemblyResolve: assembly can't load from file");
                    }
                }
                else {
                    AddToInternalLog(string.Format("CurrentDomain_AssemblyResolve: file does't extist {0}", assemblyPath));
                }

            }
            
            return null;
        }

        /// <summary>
        /// Marshals to the UI thread, so worker threads can call it. When enabling, the state
        /// follows the analysis: before a finished analysis only Analyze is on (and only if
        /// instances exist); after it finishes Restore and Save Logs are on and Analyze stays off.
        /// </summary>
        void SetAllControlsEnabled(bool isEnabled) {
            this.Invoke((MethodInvoker)(() => {
                if (isEnabled) {
                    bSaveLog.Enabled = true;

					bool isAnalysisFinished = analyzeController != null && analyzeController.IsFinished;

					bRestoreToolbox.Enabled = bSaveLog.Enabled = isAnalysisFinished;

					bAnalyzeToolbox.Enabled = !isAnalysisFinished && cbVSVersion.Items.Count > 0;
                }
                else {
                    bAnalyzeToolbox.Enabled = bSaveLog.Enabled = bRestoreToolbox.Enabled = false;
                }
            }));
        }

        /// <summary>
        /// Asks for confirmation, then restores on a background thread: the registry part for older
        /// versions and then the TBD file copy, re-enabling controls on success or failure.
        /// </summary>
        void bRestoreToolbox_Click(object sender, EventArgs e) {
            if (MessageBox.Show(this, "This operation will restore toolbox settings that were before starting the ToolboxAnalyzer", "Restore initial settings", MessageBoxButtons.OKCancel) == DialogResult.Cancel) {
                return;
            }

            AddToInternalLog("RestoreToolbox clicked");

            if (!analyzeController.IsFinished) {
                SetAllControlsEnabled(true);
            }

            // IsBackground keeps this thread from holding the process open if the form closes
            // during a restore.
            new Thread(() => {
                try {
                    SetAllControlsEnabled(false);

                    AddToInternalLog("Restoring toolbox settings...");
                    
                    // Registry restoring applies only when the version's enum value is below 5;
                    // all versions get the file copy below.
                    if ((int)vsInfo.Version < 5) {
                        analyzeController.RestoreRegistryToolbox();
                    }

					fileSystemController.CopyTBDFiles(backupDirPath, vsInfo.LocalDataPath);

					SetAllControlsEnabled(true);
                    AddToUserLog("The toolbox settings restoring operation has completed");
                }
                catch (Exception err) {
                    AddToInternalLog(string.Format("Error: the Restoring toolbox operation has failed:\r\nError Message:\r\n{0}", err.ToString()));

                    // Any exception is shown to the user as missing settings; the actual exception
                    // text goes only to the internal log.
                    MessageBox.Show(this, "Toolbox settings were not found", "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    AddToUserLog("The Restoring toolbox operation has failed");
                    SetAllControlsEnabled(true);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Appends a line and moves the caret to just before the trailing newline, so the box
        /// scrolls to the newest entry; Invoke lets any thread call it.
        /// </summary>
        public void AddToUserLog(string text) {
            this.Invoke((MethodInvoker)(() =>
             {
                 rtbLog.Text += string.Format("{0}{1}", text, Environment.NewLine);
                 rtbLog.SelectionStart = rtbLog.Text.Length - 1;
                 rtbLog.ScrollToCaret();
             }));
        }

        /// <summary>
        /// Re-enters itself on the UI thread when called from a worker, so every write to Logger
        /// happens on the UI thread.
        /// </summary>
        public void AddToInternalLog(string text) {
            if (InvokeRequired) {
                Invoke((Action<string>)(x => AddToInternalLog(x)), text);
            }
            else {
                Logger.AddToInternalLog(text, false);
            }
        }

        /// <summary>
        /// The continuation runs when Analyze completes, whether or not it threw, and
        /// SetAllControlsEnabled then reads IsFinished to choose which buttons come back on.
        /// </summary>
        void bAnalyzeToolbox_Click(object sender, EventArgs e) {
            SetAllControlsEnabled(false);

			if (!isVSSelectedAndInitialized) {
				isVSSelectedAndInitialized = true;

				CollectInitialVSSettings();
			}

            taskFactory.StartNew(analyzeController.Analyze).ContinueWith((t) => {
                SetAllControlsEnabled(true);
            });
        }

        /// <summary>
        /// "Done" is written from finally, so after a failed send the user log shows the failure
        /// line followed by "Done".
        /// </summary>
        public void CollectAndSendPackedInfo() {
            try {
                Logger.AddToInternalLog("Sending analyzer info...", false);

                Helper.SendPackedInfo(registryController);
            }
            catch (Exception err) {
                AddToInternalLog(string.Format("Error Message:\r\n{0}", err.ToString()));
                AddToUserLog("The sending analyzer info has failed");
            }
            finally {
                AddToUserLog("Done");
            }
        }


        /// <summary>
        /// Returns true only when the user answers Yes.
        /// </summary>
        public bool ShowFinalMessage() {
            string message = "Please start Visual Studio, create a brand new project and check toolbox items presence. " +
                             "If the problem is still there, ToolboxAnalyzer will collect information about your Visual Studio registry settings and activity logs. Information about these settings will not be disclosed to third-parties in any way." +
                             Environment.NewLine +
                             "By clicking \"Yes\" you confirm that you allow us to collect this information." +
                             Environment.NewLine +
                             "If a new EMail message does not appear a few seconds after you clicked the Yes button, please manually save logs and send them to us (support@vendor.example)";

            MessageBoxIcon msgIcon = MessageBoxIcon.Warning;

            return MessageBox.Show(message, "DevExpress Toolbox Analyzer", MessageBoxButtons.YesNo, msgIcon) == DialogResult.Yes;
        }

        public void ShowConfirmToolboxFixedBeforeTBDDeleted() {
            string message = "Please start Visual Studio, create a brand new project and check toolbox items presence. " +
                             "If the problem is still present, close Visual Studio, and restart the diagnostic process once again. This will reset the toolbox cache.";

            MessageBoxIcon msgIcon = MessageBoxIcon.Information;

            MessageBox.Show(message, "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, msgIcon);
        }

        public void ShowToolboxReferencesToItemsAbsent() {
            MessageBox.Show(this, "ToolboxAnalyzer has not found references to DevExpress toolbox items in this Visual Studio version. Please run the installation in \"Repair\" mode and check toolbox items once again.", "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            // Closes the main window right after the message, ending the session.
            Close();
        }


		/// <summary>
		/// Shows the dialog listing installed versions that do not support VS2017; returns true and
		/// closes the form when the user chose not to continue, so the caller must stop on true.
		/// </summary>
		public bool IsExitByNotSupportedByVS(List<string> notSupportedByVS2017InstalledVersions, bool hasSupportedVersions, VsVersion vsVersion) {
			FormUsupportedByVSVersion form = new FormUsupportedByVSVersion(notSupportedByVS2017InstalledVersions, hasSupportedVersions, vsVersion);
			form.ShowDialog(this);

			string lowerVersions = string.Join(Environment.NewLine, notSupportedByVS2017InstalledVersions);
            AddToInternalLog("Don't support Visual Studio 2017:" + Environment.NewLine + lowerVersions);

			if (form.IsContinueResult == false) {
				Close();
				return true;
			}

			return false;
		}

		public void ShowCloseVSInstancess() {
            // Reads vsInfo.FullVersion, so it is only valid after CollectInitialVSSettings.
            MessageBox.Show(this, string.Format("Please close all Visual Studio {0} processes.", vsInfo.FullVersion), "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// Returns null when the user declines, cancels the file dialog or picks a path that does
        /// not exist; devenvPath starts empty so File.Exists rejects the first two cases too.
        /// </summary>
        public string GetDevenvPath() {
            string devenvPath = string.Empty;

            AddToInternalLog("Trying to obtain VS path");
            AddToUserLog("ToolboxAnalyzer has failed to allocate devenv.exe");
            AddToInternalLog("Failed to obtain VS path");

            if (MessageBox.Show("The ToolboxAnalyzer was unable to allocate the Visual Studio executable file (devenv.exe).\r\nWould you like to select it manually?", "DevExpress Toolbox Analyzer", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.FileName = "devenv.exe";
                ofd.Filter = "devenv.exe|devenv.exe";

                if (ofd.ShowDialog(this) == DialogResult.OK) {
                    devenvPath = ofd.FileName;
                }
            }

            if (!File.Exists(devenvPath)) {
                AddToUserLog("The user hasn't selected devenv.exe file");
                AddToInternalLog("The user hasn't selected devenv.exe file");

                return null;
            }

            AddToInternalLog("The VS path has been successfully obtained");

            return devenvPath;
        }

		/// <summary>
		/// Order matters: vsInfo is built first from the selected entry, RegistryController takes
		/// vsInfo, and AnalyzeController takes all three controllers.
		/// </summary>
		void CollectInitialVSSettings() {
			vsInfo = new VsInfo(comboboxItemsVersions[cbVSVersion.SelectedIndex].Version, comboboxItemsVersions[cbVSVersion.SelectedIndex].ID, vsController, this);

            AddToUserLog(string.Format("Prepare the analyzing process for {0}", comboboxItemsVersions[cbVSVersion.SelectedIndex].DisplayName));
            AddToInternalLog(string.Format("Prepare the analyzing process for {0}", vsInfo.VersionString));

			cbVSVersion.Enabled = false;

			registryController = new RegistryController(vsInfo, Helper.GetAppDataFolderPath(), AddToUserLog);

			analyzeController = new AnalyzeController(this, vsInfo, vsController, fileSystemController, registryController);
		}

        /// <summary>
        /// Closes the form and then ends the process with exit code 0, so callers do not get
        /// control back.
        /// </summary>
        public void RiseAdminPrivelegesProblem() {
            MessageBox.Show("The ToolboxAnalyzer cannot access administrative rights that are required to update Visual Studio settings. Please make sure that the administrative privileges are accessible for you and the admin process is started correctly.", "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            Close();
            Environment.Exit(0);
        }

        public void SetTopMost(bool isTop) {
            this.Invoke((MethodInvoker)(() =>
            {
                // Setting true first lifts the window above others; the next assignment leaves it
                // at the requested state.
                TopMost = true;
                TopMost = isTop;
            }));
        }

        /// <summary>
        /// Loops only to retry after an access-denied error; a cancelled folder dialog, a null
        /// result from PackLogsIfNeed or any other exception ends it. Example: choosing a protected
        /// folder fails, answering Yes reopens the dialog at Documents, answering No reopens it at
        /// the same starting folder.
        /// </summary>
        void bSaveLog_Click(object sender, EventArgs e) {
            bool hasException = true;
            string initialPath = Environment.CurrentDirectory;
            while (hasException) {
                hasException = false;

                FolderBrowserDialog fbd = new FolderBrowserDialog();
                fbd.Description = "Select folder for save log files:";
                fbd.SelectedPath = initialPath;
                if (fbd.ShowDialog(this) != DialogResult.OK) {
                    break;
                }

                AddToInternalLog("SaveLog clicked");

                if (!Directory.Exists(fbd.SelectedPath)) {
                    Directory.CreateDirectory(fbd.SelectedPath);
                }

                SetAllControlsEnabled(false);

                // Controls are disabled while logs are packed and enabled again before copying
                // starts.
                string[] filesPaths = Helper.PackLogsIfNeed(registryController);

                SetAllControlsEnabled(true);

                if (filesPaths == null) {
                    break;
                }

                try {
                    foreach (string filePath in filesPaths) {
                        string destFilePath = Path.Combine(fbd.SelectedPath, Path.GetFileName(filePath));

                        // Overwrites files of the same name already in the chosen folder.
                        File.Copy(filePath, destFilePath, true);
                        AddToUserLog(string.Format("Save file: {0}", destFilePath));
                    }

                    AddToUserLog(string.Format("Save logs complete"));
                }
                catch (UnauthorizedAccessException) {
                    AddToInternalLog(string.Format("Access to the path \"{0}\" is denied", fbd.SelectedPath));

                    string message = string.Format("{0}{1}You don't have permission to save in this location.{1}Would you like to save in the Documents folder instead?", fbd.SelectedPath, Environment.NewLine);
                    if (MessageBox.Show(this, message, "DevExpress Toolbox Analyzer", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                        AddToInternalLog(string.Format("Retry to save in the Documents folder.", fbd.SelectedPath));
                        initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }

                    hasException = true;
                }
                catch (Exception err) {
                    AddToUserLog(string.Format("Save logs failed: {0}", err.ToString()));
                    AddToInternalLog(string.Format("Save logs failed: {0}", err.ToString()));
                    break;
                }
            }
        }

        /// <summary>
        /// Stops the admin process and, if an analysis was ever started, any registry work still
        /// running.
        /// </summary>
        void FormMain_FormClosed(object sender, FormClosedEventArgs e) {
			Helper.FinishAdminProcess();

			if (registryController != null) {
				registryController.StopAllWorks();
			}
        }

        void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
            // Closing is refused while the helper reports a background process, and the user is
            // told to wait.
            e.Cancel = Helper.IsBackgroungProcessRunning;
            
            if (e.Cancel) {
                MessageBox.Show("A background toolbox analyzing process is running and the ToolboxAnalyzer cannot be closed at this moment. Please wait a few minutes until the validation is completed");
            }
        }

        /// <summary>
        /// Returns false and logs the cancellation unless the user presses OK.
        /// </summary>
        public bool ConfirmToStartVisualStudio(bool isFirstConfirmToStartVisualStudio) {
            if (MessageBox.Show(((isFirstConfirmToStartVisualStudio) ? VSRunFirstTryMessage : VSRunReTryMessage) + VSRunCrashNotation,
                "DevExpress Toolbox Analyzer", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK) {
                AddToUserLog("Visual Studio hasn't been started");
                AddToInternalLog("Canceled");

                return false;
            }

            return true;
        }

        public void ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed() {
            string message = "Please start Visual Studio, create a brand new project and check toolbox items presence. " +
                             "If the problem is still present, close Visual Studio, and restart the diagnostic process once again.";

            MessageBoxIcon msgIcon = MessageBoxIcon.Information;

            MessageBox.Show(message, "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, msgIcon);
        }

        public void ShowActivityLogUnuvailable() {
            string message = "The Visual Studio log cannot be accessed. Please make sure that it is not locked by another application and run the analyzing process again.";

            MessageBoxIcon msgIcon = MessageBoxIcon.Stop;

            MessageBox.Show(message, "DevExpress Toolbox Analyzer", MessageBoxButtons.OK, msgIcon);
        }
    }
}
