// Stand-in for Visual Studio's devenv.exe, for the editions before 2017. Its edition is the
// ...\Microsoft\VisualStudio\<version> machine key whose InstallDir is this program's folder.
//   devenv /updateconfiguration        exits
//   devenv /ResetSkipPkgs /log <file>  if the toolbox installer package is registered, loads the
//     assemblies of the edition's ToolboxControlsInstaller key one by one, logging each attempt,
//     and stops at the first that fails; when all load, it logs that and writes toolbox.tbd into
//     the edition's local data folder. It then copies a newer machine ConfigurationChanged to the
//     user's key (the rebuild of the user's configuration) and exits, registering no DTE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

static class Devenv {
    const string PackageKeyName = @"Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}";
    const string PackageSource = "Microsoft.VisualStudio.IDE.ToolboxControlsInstaller.ToolboxInstallerPackage";

    static int Main(string[] args) {
        if (Array.Exists(args, arg => arg.Equals("/updateconfiguration", StringComparison.OrdinalIgnoreCase)))
            return 0;
        string visualStudioKeyName = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\Microsoft\VisualStudio" : @"SOFTWARE\Microsoft\VisualStudio";
        string version = FindOwnVersion(visualStudioKeyName);
        if (version == null) {
            Console.Error.WriteLine("devenv: no Visual Studio edition has this folder as its InstallDir");
            return 1;
        }
        int logIndex = Array.FindIndex(args, arg => arg.Equals("/log", StringComparison.OrdinalIgnoreCase));
        var descriptions = new List<string>();
        string editionKeyName = visualStudioKeyName + "\\" + version;
        if (ExistsKey(editionKeyName + "\\" + PackageKeyName))
            LoadToolboxItems(editionKeyName, version, descriptions);
        if (logIndex >= 0)
            WriteActivityLog(args[logIndex + 1], descriptions);
        RebuildConfiguration(editionKeyName, version);
        return 0;
    }

    static string FindOwnVersion(string visualStudioKeyName) {
        string ownFolder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\');
        using (RegistryKey visualStudioKey = Registry.LocalMachine.OpenSubKey(visualStudioKeyName)) {
            if (visualStudioKey == null)
                return null;
            foreach (string version in visualStudioKey.GetSubKeyNames()) {
                using (RegistryKey editionKey = visualStudioKey.OpenSubKey(version)) {
                    string installDir = editionKey.GetValue("InstallDir") as string;
                    if (installDir != null && Path.GetFullPath(installDir).TrimEnd('/', '\\').Equals(ownFolder, StringComparison.OrdinalIgnoreCase))
                        return version;
                }
            }
        }
        return null;
    }

    static bool ExistsKey(string keyName) {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName)) {
            return key != null;
        }
    }

    static void LoadToolboxItems(string editionKeyName, string version, List<string> descriptions) {
        string[] assemblies;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(editionKeyName + @"\ToolboxControlsInstaller")) {
            assemblies = key == null ? new string[0] : key.GetSubKeyNames();
        }
        foreach (string assembly in assemblies) {
            descriptions.Add("Attempting to get Toolbox items from Assembly " + assembly);
            try {
                Assembly.Load(assembly);
            }
            catch (Exception) {
                return;
            }
        }
        descriptions.Add(string.Format("The toolbox items of {0} assemblies have been loaded", assemblies.Length));
        string localDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\VisualStudio\" + version);
        Directory.CreateDirectory(localDataPath);
        File.WriteAllLines(Path.Combine(localDataPath, "toolbox.tbd"), assemblies);
    }

    /// <summary>
    /// Entries are record, time, type, source and description, in this order, as Visual Studio
    /// writes them.
    /// </summary>
    static void WriteActivityLog(string filePath, List<string> descriptions) {
        using (XmlWriter writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true })) {
            writer.WriteStartElement("activity");
            for (int i = 0; i < descriptions.Count; i++) {
                writer.WriteStartElement("entry");
                writer.WriteElementString("record", (i + 1).ToString());
                writer.WriteElementString("time", DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                writer.WriteElementString("type", "Information");
                writer.WriteElementString("source", PackageSource);
                writer.WriteElementString("description", descriptions[i]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    static void RebuildConfiguration(string editionKeyName, string version) {
        using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(editionKeyName))
        using (RegistryKey userKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\" + version)) {
            object machineTime = machineKey.GetValue("ConfigurationChanged");
            object userTime = userKey.GetValue("ConfigurationChanged");
            if (machineTime != null && (userTime == null || Convert.ToInt64(machineTime) > Convert.ToInt64(userTime)))
                userKey.SetValue("ConfigurationChanged", machineTime, RegistryValueKind.QWord);
        }
    }
}
