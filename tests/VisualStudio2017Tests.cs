/*
 * These tests cover Visual Studio 2017 instances. They check finding local data that has no
 * registered instance, resetting a ConfigPkgDefCacheTimestamp that lies in the future, and
 * handling vendor versions that do not support the edition. An instance's private registry is
 * written as a text file in its local data folder. The code under test mounts it as a hive under
 * Registry.Users and is expected to remove the hive afterwards. FakeGUInterface records which
 * prompts were shown, and its preset answers choose the branch the analysis takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace ToolboxAnalyzer.Tests {
    public class VisualStudio2017Tests : TestBase {
        /// <summary>
        /// The private registry of an instance, in the text form that the reg.exe stand-in keeps
        /// hives in.
        /// </summary>
        void WritePrivateRegistry(string id, string valueName, string value) {
            string localDataPath = Path.Combine(LocalAppData, @"Microsoft\VisualStudio\15.0_" + id);
            // For id abc the file goes into LocalAppData\Microsoft\VisualStudio\15.0_abc and holds
            // one value under the key Software\Microsoft\VisualStudio\15.0_abc_Config. The value
            // must already be in .reg syntax, with quotes for a string.
            WriteFile(localDataPath, "privateregistry.bin", string.Format("Windows Registry Editor Version 5.00\r\n\r\n[Software\\Microsoft\\VisualStudio\\15.0_{0}_Config]\r\n\"{1}\"={2}\r\n", id, valueName, value));
        }

        static string QWord(long value) {
            // Writes the eight bytes of the value in machine byte order as two-digit hex, which is
            // the .reg form of a QWORD. On a little-endian host, 1 gives
            // hex(b):01,00,00,00,00,00,00,00.
            return "hex(b):" + string.Join(",", BitConverter.GetBytes(value).Select(b => b.ToString("x2")));
        }

        RegistryController CreateController(VsInfo vsInfo) {
            return new RegistryController(vsInfo, Helper.GetAppDataFolderPath(), gui.AddToUserLog);
        }

        [Fact]
        public void BrokenInstancesAreReportedForLocalDataWithoutARegisteredInstance() {
            // broken1 points at a folder that holds devenv.exe but is not in the list. registered
            // is in the list. nodevenv points at TempRoot, which has no devenv.exe. Only broken1
            // should be reported.
            string installDir = Path.GetDirectoryName(RegisterEdition(VsVersion.v2015));
            WritePrivateRegistry("broken1", "InstallDir", "\"" + installDir + "\"");
            WritePrivateRegistry("registered", "InstallDir", "\"" + installDir + "\"");
            WritePrivateRegistry("nodevenv", "InstallDir", "\"" + TempRoot + "\"");
            var instances = new List<VsInstanceEasy> { new VsInstanceEasy(VsVersion.v2017, "Visual Studio 2017", "registered") };

            new VSController().FindBrokenVS2017Instances(instances, gui);

            string report = Assert.Single(gui.UserLog);
            Assert.StartsWith("Error: Visual Studio 2017 (ID:broken1)", report);
            // The private registry hive must be unloaded again once the search is done.
            Assert.Null(Registry.Users.OpenSubKey(ToolboxAnalyzerConsts.PrivateRegistryHiveName));
        }

        [Fact]
        public void ATimestampLaterThanNowIsResetAndTheConfigurationUpdated() {
            // The instance's DevenvPath is asked of the GUI, so setting it here gives the analysis
            // a real devenv.exe path.
            gui.DevenvPath = RegisterEdition(VsVersion.v2015);
            // The timestamp is one day ahead, stored as a FILETIME.
            WritePrivateRegistry("abc", "ConfigPkgDefCacheTimestamp", QWord(DateTime.Now.AddDays(1).ToFileTime()));
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2017, "abc");
            RegistryController controller = CreateController(vsInfo);

            // When the timestamp had to be reset, Analyze returns false.
            Assert.False(new AnalyzeItemConfigPkgDefCacheTimestamp(vsInfo, gui, controller, new VisualStudioRunner(gui)).Analyze());

            // The devenv path is looked up before the user is told the fix is done.
            Assert.Equal(new[] { "GetDevenvPath", "ShowConfirmToolboxFixedAfterConfigPkgDefCacheTimestampFixed" }, gui.Calls);
            Assert.Contains("Visual Studio Configuration has been updated", gui.UserLog);
            bool keyExists, keyValueChanged;
            // A second check finds the key still present but no longer in the future, so this time
            // it changes nothing.
            controller.CheckAndCorrectConfigPkgDefCacheTimestampKey("abc", out keyExists, out keyValueChanged);
            Assert.True(keyExists);
            Assert.False(keyValueChanged);
        }

        [Fact]
        public void ATimestampEarlierThanNowIsLeft() {
            // The timestamp is one day in the past, which is accepted as it is.
            WritePrivateRegistry("abc", "ConfigPkgDefCacheTimestamp", QWord(DateTime.Now.AddDays(-1).ToFileTime()));
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2017, "abc");

            Assert.True(new AnalyzeItemConfigPkgDefCacheTimestamp(vsInfo, gui, CreateController(vsInfo), new VisualStudioRunner(gui)).Analyze());

            Assert.Contains("ConfigPkgDefCacheTimestamp not resolved", gui.InternalLog);
            // With nothing to fix, no prompt is shown and the devenv path is never asked for.
            Assert.Empty(gui.Calls);
        }

        void RegisterVendorVersions() {
            string componentsKey = Helper.GetRegistryKeyByCurrentBitOS(ToolboxAnalyzerConsts.KeysRootDevExpressFormat[0]);
            // v16.1 and v17.1 each have a build and a setup file. A found version is listed by its
            // setup file's name without the extension.
            SetValue(Registry.LocalMachine, componentsKey + @"\v16.1", "Build", "4", RegistryValueKind.String);
            SetValue(Registry.LocalMachine, componentsKey + @"\v16.1", "SetupFilePath", Path.Combine(TempRoot, "Setup-16.1.4.exe"), RegistryValueKind.String);
            SetValue(Registry.LocalMachine, componentsKey + @"\v17.1", "Build", "5", RegistryValueKind.String);
            SetValue(Registry.LocalMachine, componentsKey + @"\v17.1", "SetupFilePath", Path.Combine(TempRoot, "Setup-17.1.5.exe"), RegistryValueKind.String);
        }

        /// <summary>
        /// A version without its setup file is listed with an empty name.
        /// </summary>
        [Fact]
        public void VendorVersionsThatDoNotSupportTheEditionAreFound() {
            RegisterVendorVersions();
            // v16.2 has a build but no SetupFilePath, so it is listed as the empty string.
            SetValue(Registry.LocalMachine, Helper.GetRegistryKeyByCurrentBitOS(ToolboxAnalyzerConsts.KeysRootDevExpressFormat[0]) + @"\v16.2", "Build", "0", RegistryValueKind.String);
            bool hasAnotherVersions;

            // The names are sorted because the order they come back in is not asserted. v17.1 is
            // not listed, and hasAnotherVersions is true while it is registered.
            Assert.Equal(new[] { "", "Setup-16.1.4" }, Helper.FindNotSupportedWithVSDXVersions(VsVersion.v2017, out hasAnotherVersions).OrderBy(name => name));
            Assert.True(hasAnotherVersions);
        }

        [Fact]
        public void UnsupportedVersionsEndTheAnalysisOnExitAndNotOnContinue() {
            RegisterVendorVersions();
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2017, "abc");

            gui.ExitOnUnsupportedVersions = true;
            // The controller and the runner are null, so neither branch of this analysis item may
            // use them. Only the GUI's answer decides the result.
            Assert.False(new AnalyzeItemNotSupportedByVSInstalledVersions(vsInfo, gui, null, null).Analyze());
            gui.ExitOnUnsupportedVersions = false;
            Assert.True(new AnalyzeItemNotSupportedByVSInstalledVersions(vsInfo, gui, null, null).Analyze());
            // The GUI is asked exactly once for each Analyze call.
            Assert.Equal(new[] { "IsExitByNotSupportedByVS", "IsExitByNotSupportedByVS" }, gui.Calls);
        }
    }
}
