/*
 * Tests the repair that runs devenv and then reads its activity log. One test covers the whole
 * AnalyzeController cycle across two passes, and the others give AnalyzeItemAfterVSRunned a
 * prepared log: none at all, one without a package entry, a broken assembly seen twice, and the
 * RIA Services assembly. Each test registers an edition and runs the code. It then checks the
 * messages in gui.UserLog, the order of prompts in gui.Calls and which ToolboxControlsInstaller
 * subkeys remain under HKLM.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ToolboxAnalyzer.Tests {
    public class AnalysisTests : TestBase {
        /// <summary>
        /// This is the same source string Devenv.WriteActivityLog puts in every entry, so logs
        /// written by the helper below look like the ones a real run produces.
        /// </summary>
        const string PackageSource = "Microsoft.VisualStudio.IDE.ToolboxControlsInstaller.ToolboxInstallerPackage";
        const string BrokenAssembly = "broken.assembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>
        /// The registry controller logs through gui.AddToUserLog, so its messages reach the
        /// gui.UserLog that the assertions search.
        /// </summary>
        AnalyzeController CreateAnalyzeController(VsInfo vsInfo) {
            return new AnalyzeController(gui, vsInfo, new VSController(), new FileSystemController(), new RegistryController(vsInfo, Helper.GetAppDataFolderPath(), gui.AddToUserLog));
        }

        [Fact]
        public void AnalysisRemovesTheAssemblyThatBreaksTheRunThenDeletesTheToolboxCache() {
            RegisterEdition(VsVersion.v2015, true, VendorAssembly, AnalyzerOnlyAssembly);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            AnalyzeController controller = CreateAnalyzeController(vsInfo);

            // On the first pass devenv stops at the assembly that fails to load. The controller
            // then backs up that assembly's subkey as a lower-cased .reg file, deletes the subkey
            // and stops without finishing.
            controller.Analyze();

            Assert.Contains(gui.UserLog, line => line.IndexOf("caused by the following assembly: " + AnalyzerOnlyAssembly, StringComparison.OrdinalIgnoreCase) >= 0);
            Assert.Equal(new[] { VendorAssembly }, new RegistryController(vsInfo, "", null).GetTooboxItemsFromStudioRegistrySettings(vsInfo.KeyToolboxControlsInstallerLM), StringComparer.OrdinalIgnoreCase);
            Assert.True(File.Exists(Path.Combine(Helper.GetAppDataFolderPath(), "backup", AnalyzerOnlyAssembly.ToLowerInvariant() + ".reg")));
            // Visual Studio is started twice, each time after a confirmation, before the prompt
            // saying the toolbox is fixed and its .tbd cache will be deleted.
            Assert.Equal(new[] { "ConfirmToStartVisualStudio", "ConfirmToStartVisualStudio", "ShowConfirmToolboxFixedBeforeTBDDeleted" }, gui.Calls);
            Assert.False(controller.IsFinished);

            // This file is written before the second pass to show that the pass deletes other .tbd
            // files as well. After the pass, toolbox.tbd exists again because devenv writes it
            // once every assembly loads.
            string oldCache = WriteFile(vsInfo.LocalDataPath, "old.tbd", "");
            controller.Analyze();

            Assert.False(File.Exists(oldCache));
            Assert.True(File.Exists(Path.Combine(vsInfo.LocalDataPath, "toolbox.tbd")));
            Assert.True(File.Exists(Path.Combine(Helper.GetAppDataFolderPath(), "ActivityLog_1.xml")));
            Assert.Equal("ShowFinalMessage", gui.Calls.Last());
            Assert.True(controller.IsFinished);
            // Devenv never registers a DTE, so the DTE thread is expected to log its failure
            // within 5000 ms rather than keep polling.
            Assert.True(WaitFor(() => File.ReadAllText(Logger.SelfLogPath).Contains("Dte thread failed"), 5000), "the DTE thread still polls after Visual Studio has exited");
        }

        /// <summary>
        /// Backups go to the backup folder under the app data folder, where the first test looks
        /// for the .reg file; the fourth constructor argument is null.
        /// </summary>
        AnalyzeItemAfterVSRunned CreateAfterRunItem(VsInfo vsInfo) {
            var registryController = new RegistryController(vsInfo, Helper.GetAppDataFolderPath(), gui.AddToUserLog);
            var backupController = new BackupRegistryController(Path.Combine(Helper.GetAppDataFolderPath(), "backup"), gui, registryController);
            return new AnalyzeItemAfterVSRunned(vsInfo, gui, registryController, null, new FileSystemController(), backupController);
        }

        /// <summary>
        /// Writes a log with one entry as ActivityLog.xml in the app data folder; only the source
        /// and the description change between tests.
        /// </summary>
        void WriteActivityLog(string source, string description) {
            WriteFile(Helper.GetAppDataFolderPath(), "ActivityLog.xml", string.Format(
                "<activity><entry><record>1</record><time/><type>Information</type><source>{0}</source><description>{1}</description></entry></activity>", source, description));
        }

        [Fact]
        public void AMissingLogIsReportedAndAsksForAnotherRun() {
            RegisterEdition(VsVersion.v2015);

            // Without a log file, Analyze returns false, which asks for another run.
            Assert.False(CreateAfterRunItem(CreateVsInfo(VsVersion.v2015)).Analyze());

            Assert.Contains("Error: Visual Studio log not found", gui.UserLog);
            Assert.Equal(new[] { "ShowActivityLogUnuvailable" }, gui.Calls);
        }

        [Fact]
        public void ALogWithoutThePackageEntryReportsThePackageNotLoaded() {
            RegisterEdition(VsVersion.v2015);
            WriteActivityLog("VisualStudio", "Microsoft Visual Studio");

            // A log with no entry from the installer package ends the step with true and reports
            // that the package problem remains.
            Assert.True(CreateAfterRunItem(CreateVsInfo(VsVersion.v2015)).Analyze());

            Assert.Contains("Error: the ToolboxInstallerPackage loading problem hasn't been fixed", gui.UserLog);
        }

        [Fact]
        public void TheSameBrokenAssemblyTwiceEndsTheRepair() {
            RegisterEdition(VsVersion.v2015, true, VendorAssembly, BrokenAssembly);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            AnalyzeItemAfterVSRunned item = CreateAfterRunItem(vsInfo);
            WriteActivityLog(PackageSource, "Attempting to get Toolbox items from Assembly " + BrokenAssembly);

            // The first time the broken assembly is seen, its subkey is removed while the vendor
            // subkey stays, and false asks for a rerun. Reading the same log again returns true
            // along with the failure message.
            Assert.False(item.Analyze());
            Assert.Equal(new[] { VendorAssembly }, new RegistryController(vsInfo, "", null).GetTooboxItemsFromStudioRegistrySettings(vsInfo.KeyToolboxControlsInstallerLM), StringComparer.OrdinalIgnoreCase);
            Assert.True(item.Analyze());
            Assert.Contains(gui.UserLog, line => line.Contains("Unfortunately, ToolboxAnalyzer has failed to fix this issue"));
        }

        [Fact]
        public void TheRiaServicesAssemblyIsTriedOnceThenReportedAsNotFixable() {
            RegisterEdition(VsVersion.v2015, true, VendorAssembly);
            AnalyzeItemAfterVSRunned item = CreateAfterRunItem(CreateVsInfo(VsVersion.v2015));
            WriteActivityLog(PackageSource, "Attempting to get Toolbox items from Assembly Microsoft.ServiceModel.DomainServices.Tools");

            // The RIA Services assembly follows the same two passes: a warning and false the first
            // time, then true with the message that it cannot be fixed.
            Assert.False(item.Analyze());
            Assert.Contains("Warning: The WCF RIA Services ToolKit problem has been detected", gui.UserLog);
            Assert.True(item.Analyze());
            Assert.Contains("Warning: The problem with WCF RIA Services ToolKit cannot be fixed", gui.UserLog);
        }
    }
}
