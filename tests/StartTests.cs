/*
 * These tests cover three things: which registered Visual Studio editions are listed as installed,
 * which keys and paths a VsInfo reports for an edition and for an instance, and how long the admin
 * helper process lives. Each test creates machine registry keys through the TestBase helpers, and
 * TestBase.Dispose deletes them afterwards. The helper test depends on the single fixed port. It
 * stops any helper that is running, starts one tied to a short-lived process, and then leaves one
 * tied to the test process so the tests after it can still reach it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ToolboxAnalyzer.Tests {
    public class StartTests : TestBase {
        [Fact]
        public void ListsTheRegisteredEditionsThatHoldDevenv() {
            // Only the 2015 edition gets a devenv.exe copied into its InstallDir. The 12.0 key
            // points at TempRoot, which has no devenv.exe, so exactly one listed instance shows
            // that the 12.0 edition is left out.
            RegisterEdition(VsVersion.v2015);
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(MachineVisualStudioKey("12.0")))
                key.SetValue("InstallDir", TempRoot);

            var instance = Assert.Single(new VSController().GetInstalledInstances());

            Assert.Equal(VsVersion.v2015, instance.Version);
            Assert.Equal("Visual Studio 2015", instance.DisplayName);
        }

        [Fact]
        public void ListsNoEditionWhenNoneIsRegistered() {
            // The Dispose of each earlier test has deleted the machine keys, so no edition is
            // registered here.
            Assert.Empty(new VSController().GetInstalledInstances());
        }

        [Fact]
        public void VsInfoNamesTheKeysAndPathsOfAnEditionAndOfAnInstance() {
            string devenvPath = RegisterEdition(VsVersion.v2010);
            VsInfo edition = CreateVsInfo(VsVersion.v2010);
            // Giving an id turns the version string 15.0 into 15.0_1a2b3c4d, and that string is
            // then used in the local data path and in the cache key name.
            VsInfo instance = CreateVsInfo(VsVersion.v2017, "1a2b3c4d");

            Assert.Equal("10.0", edition.VersionString);
            Assert.Equal(devenvPath, edition.DevenvPath);
            Assert.Equal(Path.Combine(LocalAppData, @"Microsoft\VisualStudio\10.0"), edition.LocalDataPath);
            // The log path sits in the analyzer's app data folder, not in the edition's local data
            // folder.
            Assert.Equal(Path.Combine(Helper.GetAppDataFolderPath(), "ActivityLog.xml"), edition.LogPath);
            Assert.Equal(@"Software\Microsoft\VisualStudio\10.0\ToolboxControlsInstallerCache", edition.KeyToolboxControlsInstallerCacheCU);
            Assert.Equal(@"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\10.0\ToolboxControlsInstaller", edition.KeyToolboxControlsInstallerLM);
            Assert.Equal(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}", edition.KeyInstallerPackagesx64);
            Assert.Equal("15.0_1a2b3c4d", instance.VersionString);
            Assert.Equal("2017", instance.FullVersion);
            Assert.Equal(Path.Combine(LocalAppData, @"Microsoft\VisualStudio\15.0_1a2b3c4d"), instance.LocalDataPath);
            Assert.Equal(@"Software\Microsoft\VisualStudio\15.0_1a2b3c4d\ToolboxControlsInstaller_AssemblyFoldersExCache", instance.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU);
            // DevenvPath of an instance is not read from the registry but asked of the GUI. There
            // is no call before the property is read, exactly one GetDevenvPath call after it, and
            // the result is null because gui.DevenvPath was never set.
            Assert.Empty(gui.Calls);
            Assert.Null(instance.DevenvPath);
            Assert.Equal(new[] { "GetDevenvPath" }, gui.Calls);
        }

        /// <summary>
        /// A helper that an earlier test started for this process is finished first, since the
        /// port is fixed; one is started again at the end for the tests after this one.
        /// </summary>
        [Fact]
        public void AdminHelperServesWhileItsParentRunsAndEndsAfter() {
            if (PingServiceAdmin())
                GetServiceAdmin().Finish();
            // The ping must fail before a new helper starts, which confirms the port is free.
            Assert.True(WaitFor(() => !PingServiceAdmin(), 20000));

            // The sleep process ends by itself after about four seconds, which gives the helper a
            // parent that dies on its own.
            using (Process parent = Process.Start("sleep", "4"))
            using (Process helper = StartHelper(parent.Id)) {
                Assert.True(WaitFor(PingServiceAdmin, 20000));
                parent.WaitForExit();
                // The helper has to exit within 20 seconds of its parent ending, which shows that
                // it watches the parent.
                Assert.True(helper.WaitForExit(20000));
            }

            // Disposing the Process object only releases its handle, so the new helper keeps
            // running, now tied to the test process.
            StartHelper(Process.GetCurrentProcess().Id).Dispose();
            Assert.True(WaitFor(PingServiceAdmin, 20000));
        }

        static Process StartHelper(int parentId) {
            return Process.Start(new ProcessStartInfo(Path.Combine(BaseDirectory, "ToolboxAnalyzer.exe"), "/launcher " + parentId) { UseShellExecute = false });
        }
    }
}
