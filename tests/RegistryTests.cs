/*
 * Tests RegistryController and the analysis steps built on it against the 14.0 keys of the 2015
 * edition, adding a 2013 or 2010 edition where a test needs one. The tests cover serializing and
 * restoring the user cache key, clearing the cache, comparing and setting ConfigurationChanged,
 * backing up, deleting and restoring HKLM subkeys, and pruning broken toolbox references. Each
 * test writes values directly with SetValue, calls the controller or step, and reads the registry
 * back to check the result.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace ToolboxAnalyzer.Tests {
    public class RegistryTests : TestBase {
        /// <summary>
        /// These HKCU paths must match the ones VsInfo builds for v2015, because the tests write
        /// here while the controller reads through vsInfo's properties.
        /// </summary>
        const string CacheKey = @"Software\Microsoft\VisualStudio\14.0\ToolboxControlsInstallerCache";
        const string FoldersCacheKey = @"Software\Microsoft\VisualStudio\14.0\ToolboxControlsInstaller_AssemblyFoldersExCache";
        const string UserKey = @"Software\Microsoft\VisualStudio\14.0";

        RegistryController CreateController(VsInfo vsInfo) {
            return new RegistryController(vsInfo, Helper.GetAppDataFolderPath(), gui.AddToUserLog);
        }

        [Fact]
        public void SerializedUserKeyIsRestoredWithItsValuesAndKinds() {
            RegisterEdition(VsVersion.v2015);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            RegistryController controller = CreateController(vsInfo);
            // The values cover five kinds and sit two subkey levels deep, so the restore is
            // checked for both value kinds and nesting.
            SetValue(Registry.CurrentUser, CacheKey, "", "default", RegistryValueKind.String);
            SetValue(Registry.CurrentUser, CacheKey, "DWord", 7, RegistryValueKind.DWord);
            SetValue(Registry.CurrentUser, CacheKey, "QWord", 1L << 40, RegistryValueKind.QWord);
            SetValue(Registry.CurrentUser, CacheKey + @"\Sub\Deeper", "Binary", new byte[] { 1, 2 }, RegistryValueKind.Binary);
            SetValue(Registry.CurrentUser, CacheKey + @"\Sub", "Multi", new[] { "a", "b" }, RegistryValueKind.MultiString);

            controller.SerializeCURegistryKey(vsInfo.KeyToolboxControlsInstallerCacheCU);
            // After serializing, one subkey is added and another is deleted. The restore must
            // remove Added and bring Sub back with its values, which is why only Sub is expected
            // below.
            SetValue(Registry.CurrentUser, CacheKey + @"\Added", "DWord", 1, RegistryValueKind.DWord);
            Registry.CurrentUser.DeleteSubKeyTree(CacheKey + @"\Sub");
            controller.RestoreSerializedCURegistryKey();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CacheKey)) {
                Assert.Equal(new[] { "Sub" }, key.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
                Assert.Equal("default", key.GetValue(""));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("DWord"));
                // 1L << 40 is 1099511627776, which does not fit in 32 bits, so a value restored as
                // a dword would fail this check.
                Assert.Equal(1L << 40, key.GetValue("QWord"));
                Assert.Equal(RegistryValueKind.QWord, key.GetValueKind("QWord"));
                using (RegistryKey sub = key.OpenSubKey("Sub")) {
                    Assert.Equal(new[] { "a", "b" }, (string[])sub.GetValue("Multi"));
                    Assert.Equal(RegistryValueKind.MultiString, sub.GetValueKind("Multi"));
                }
                using (RegistryKey deeper = key.OpenSubKey(@"Sub\Deeper"))
                    Assert.Equal(new byte[] { 1, 2 }, (byte[])deeper.GetValue("Binary"));
            }
        }

        [Fact]
        public void ClearingTheCacheDeletesItsKeysAndPassesWithoutThem() {
            RegisterEdition(VsVersion.v2015);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            RegistryController controller = CreateController(vsInfo);
            SetValue(Registry.CurrentUser, CacheKey + @"\Item", "Value", "1", RegistryValueKind.String);
            SetValue(Registry.CurrentUser, FoldersCacheKey, "Value", "1", RegistryValueKind.String);

            Assert.True(controller.ClearToolboxRegistryCache(vsInfo.KeyToolboxControlsInstallerCacheCU, vsInfo.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU));
            Assert.Null(Registry.CurrentUser.OpenSubKey(CacheKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(FoldersCacheKey));
            // Calling clear a second time, with both keys already gone, must still return true.
            Assert.True(controller.ClearToolboxRegistryCache(vsInfo.KeyToolboxControlsInstallerCacheCU, vsInfo.KeyToolboxControlsInstallerAssemblyFoldersExCacheCU));
        }

        [Fact]
        public void ConfigurationChangedIsComparedAndChangedToNow() {
            RegisterEdition(VsVersion.v2015);
            RegistryController controller = CreateController(CreateVsInfo(VsVersion.v2015));
            SetValue(Registry.LocalMachine, MachineVisualStudioKey("14.0"), "ConfigurationChanged", 100L, RegistryValueKind.QWord);
            SetValue(Registry.CurrentUser, UserKey, "ConfigurationChanged", 100L, RegistryValueKind.QWord);
            // With machine and user both at 100 the check returns true; once the user's copy drops
            // to 50 it returns false.
            Assert.True(controller.CheckConfigurationChangedDifferent());

            SetValue(Registry.CurrentUser, UserKey, "ConfigurationChanged", 50L, RegistryValueKind.QWord);
            Assert.False(controller.CheckConfigurationChangedDifferent());

            // ChangeConfigurationChangedValue writes the current time as a FILETIME into the
            // machine key, so the value must fall between the readings taken before and after the
            // call. Being newer than the user's 50, it makes the check return false again.
            long before = DateTime.Now.ToFileTime();
            controller.ChangeConfigurationChangedValue();
            Assert.InRange((long)GetMachineValue(MachineVisualStudioKey("14.0"), "ConfigurationChanged"), before, DateTime.Now.ToFileTime());
            Assert.False(controller.CheckConfigurationChangedDifferent());
        }

        /// <summary>
        /// The first pass changes the machine's value through the helper and asks for a run; after
        /// the run has rebuilt the user's copy, the second pass reports the configuration fixed.
        /// </summary>
        [Fact]
        public void ConfigurationChangedStepChangesTheValueThenChecksItAfterTheRun() {
            string devenvPath = RegisterEdition(VsVersion.v2015);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            var item = new AnalyzeItemConfigurationChanged(vsInfo, gui, CreateController(vsInfo), new VisualStudioRunner(gui));
            // Machine 100 against user 50 is the out-of-date case that makes the step act on its
            // first pass.
            SetValue(Registry.LocalMachine, MachineVisualStudioKey("14.0"), "ConfigurationChanged", 100L, RegistryValueKind.QWord);
            SetValue(Registry.CurrentUser, UserKey, "ConfigurationChanged", 50L, RegistryValueKind.QWord);

            Assert.False(item.Analyze());
            Assert.Contains("Visual Studio ConfigurationChanged value changed", gui.InternalLog);
            // Running devenv with /ResetSkipPkgs is what copies the newer machine
            // ConfigurationChanged into the user key before the second pass.
            Assert.True(Helper.RunDevenv(devenvPath, "/ResetSkipPkgs", false));
            Assert.True(item.Analyze());
            Assert.Contains("Visual Studio configuration fixed.", gui.UserLog);
        }

        /// <summary>
        /// The backup folder's name holds braces, and the key of another edition has the same
        /// last name; that one is deleted under its quoted full name.
        /// </summary>
        [Fact]
        public void MachineKeysAreBackedUpDeletedAndRestored() {
            RegisterEdition(VsVersion.v2015, true, VendorAssembly);
            RegisterEdition(VsVersion.v2013, true, VendorAssembly);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            string otherRoot = CreateVsInfo(VsVersion.v2013).KeyToolboxControlsInstallerLM;
            RegistryController controller = CreateController(vsInfo);
            var backup = new BackupRegistryController(Path.Combine(Helper.GetAppDataFolderPath(), "{backup}"), gui, controller);
            string keyName = vsInfo.KeyToolboxControlsInstallerLM + "\\" + VendorAssembly;
            string otherKeyName = otherRoot + "\\" + VendorAssembly;
            controller.SerializeCURegistryKey(vsInfo.KeyToolboxControlsInstallerCacheCU);

            // TryBackupKey is given full names starting with HKEY_LOCAL_MACHINE, the value of
            // Registry.LocalMachine.Name.
            backup.TryBackupKey(Registry.LocalMachine.Name + "\\" + keyName);
            backup.TryBackupKey(Registry.LocalMachine.Name + "\\" + otherKeyName);
            bool hasPrivelegesProblem;
            // The first deletion takes a key path relative to HKLM; the second takes a quoted full
            // name, and both must succeed.
            Assert.True(Helper.DeleteRegistryKeysLM(vsInfo.KeyToolboxControlsInstallerLM, new[] { VendorAssembly }, out hasPrivelegesProblem));
            Assert.True(Helper.DeleteRegistryKeysLM("\"" + Registry.LocalMachine.Name + "\\" + otherRoot + "\"", new[] { VendorAssembly }, out hasPrivelegesProblem));
            Assert.False(controller.ExistsKey(keyName));
            Assert.False(controller.ExistsKey(otherKeyName));
            // The restore must bring back the Codebase value of both editions from the braced
            // folder without prompting the gui once.
            backup.RestoreRegistryToolbox();

            Assert.Equal(VendorAssembly, GetMachineValue(keyName, "Codebase"));
            Assert.Equal(VendorAssembly, GetMachineValue(otherKeyName, "Codebase"));
            Assert.Empty(gui.Calls);
        }

        [Fact]
        public void BrokenReferencesAreRemovedAndTheAnalysisStopsWithoutVendorReferences() {
            RegisterEdition(VsVersion.v2015, true, VendorAssembly, "missing.assembly");
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2015);
            RegistryController controller = CreateController(vsInfo);

            // The missing.assembly subkey is removed as broken while the vendor subkey stays, and
            // true lets the analysis continue.
            Assert.True(new AnalyzeItemToolboxItmesFromRegistry(vsInfo, gui, controller, null).Analyze());
            Assert.Equal(new[] { VendorAssembly }, controller.GetTooboxItemsFromStudioRegistrySettings(vsInfo.KeyToolboxControlsInstallerLM), StringComparer.OrdinalIgnoreCase);
            Assert.Contains("Broken assembly references have been removed", gui.UserLog);
            Assert.Empty(gui.Calls);

            bool hasPrivelegesProblem;
            Helper.DeleteRegistryKeysLM(vsInfo.KeyToolboxControlsInstallerLM, new[] { VendorAssembly }, out hasPrivelegesProblem);
            // With the vendor key deleted as well, no references remain, so Analyze returns false
            // and shows the message that toolbox references are absent.
            Assert.False(new AnalyzeItemToolboxItmesFromRegistry(vsInfo, gui, controller, null).Analyze());
            Assert.Equal(new[] { "ShowToolboxReferencesToItemsAbsent" }, gui.Calls);
        }

        [Fact]
        public void ToolboxInstallerPackageIsRegisteredFor2010WhenItsKeyIsMissing() {
            // The edition is registered with false where the other tests pass true. After Analyze,
            // the package key under KeyInstallerPackagesx64 must exist and the activation message
            // must be logged.
            RegisterEdition(VsVersion.v2010, false, VendorAssembly);
            VsInfo vsInfo = CreateVsInfo(VsVersion.v2010);
            RegistryController controller = CreateController(vsInfo);

            Assert.True(new AnalyzeItemToolboxItmesFromRegistry(vsInfo, gui, controller, null).Analyze());

            Assert.True(controller.ExistsKey(vsInfo.KeyInstallerPackagesx64));
            Assert.Contains("ToolboxControlCreator package has been activated", gui.UserLog);
        }
    }
}
