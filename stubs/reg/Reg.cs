// Stand-in for Windows' reg.exe, working on this machine's registry (Mono's, kept in files):
//   reg IMPORT file            imports a .reg file
//   reg EXPORT key file        writes the key's tree to a .reg file
//   reg LOAD HKU\name hivefile loads a hive file under HKEY_USERS\name
//   reg UNLOAD HKU\name        writes the loaded tree back to its hive file and removes it
// The .reg text holds strings, dwords and qwords. A hive file is kept in the same text form, its key
// paths relative to the hive's root. Exits with 0 on success and 1 on failure.
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Main picks an operation from args[0] and turns it into Microsoft.Win32 calls: GetRoot splits
/// each key name into a root key and a subkey path, Import writes .reg text into keys, and Export
/// writes keys back out as .reg text. Unlike reg.exe, LOAD reads this text form instead of a binary
/// hive and accepts any root key, whereas reg.exe allows only HKLM and HKU.
/// </summary>
static class Reg {
    const string Header = "Windows Registry Editor Version 5.00";
    /// <summary>
    /// Beside the loaded hives: the file of each, by its name, for UNLOAD to write it back.
    /// </summary>
    const string HiveFilesKeyName = "reg-loaded-hive-files";

    static int Main(string[] args) {
        try {
            string subKeyName;
            switch (args[0].ToUpperInvariant()) {
                case "IMPORT":
                    Import(File.ReadAllLines(args[1]), null);
                    break;
                case "EXPORT":
                    RegistryKey exportRoot = GetRoot(args[1], out subKeyName);
                    using (RegistryKey key = exportRoot.OpenSubKey(subKeyName)) {
                        if (key == null)
                            throw new ArgumentException("The system was unable to find the specified registry key: " + args[1]);
                        using (var writer = new StreamWriter(args[2], false, Encoding.Unicode)) {
                            writer.WriteLine(Header);
                            Export(writer, key, key.Name);
                        }
                    }
                    break;
                case "LOAD":
                    RegistryKey loadRoot = GetRoot(args[1], out subKeyName);
                    using (RegistryKey loaded = loadRoot.OpenSubKey(subKeyName)) {
                        if (loaded != null)
                            throw new InvalidOperationException("A hive is already loaded as " + args[1]);
                    }
                    string[] lines = File.ReadAllLines(args[2]);
                    using (RegistryKey hive = loadRoot.CreateSubKey(subKeyName)) {
                        Import(lines, hive);
                    }
                    using (RegistryKey hiveFiles = loadRoot.CreateSubKey(HiveFilesKeyName)) {
                        hiveFiles.SetValue(subKeyName, Path.GetFullPath(args[2]));
                    }
                    break;
                case "UNLOAD":
                    RegistryKey unloadRoot = GetRoot(args[1], out subKeyName);
                    using (RegistryKey hiveFiles = unloadRoot.OpenSubKey(HiveFilesKeyName, true))
                    using (RegistryKey hive = unloadRoot.OpenSubKey(subKeyName)) {
                        if (hive == null)
                            throw new InvalidOperationException("No hive is loaded as " + args[1]);
                        using (var writer = new StreamWriter((string)hiveFiles.GetValue(subKeyName), false, Encoding.Unicode)) {
                            writer.WriteLine(Header);
                            Export(writer, hive, string.Empty);
                        }
                        hiveFiles.DeleteValue(subKeyName);
                    }
                    unloadRoot.DeleteSubKeyTree(subKeyName);
                    break;
                default:
                    throw new ArgumentException("Unknown operation: " + args[0]);
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }
        catch (Exception ex) {
            Console.Error.WriteLine("ERROR: " + ex.Message);
            return 1;
        }
    }


    static RegistryKey GetRoot(string keyName, out string subKeyName) {
        int separator = keyName.IndexOf('\\');
        subKeyName = separator < 0 ? string.Empty : keyName.Substring(separator + 1);
        switch ((separator < 0 ? keyName : keyName.Substring(0, separator)).ToUpperInvariant()) {
            case "HKLM":
            case "HKEY_LOCAL_MACHINE":
                return Registry.LocalMachine;
            case "HKCU":
            case "HKEY_CURRENT_USER":
                return Registry.CurrentUser;
            case "HKU":
            case "HKEY_USERS":
                return Registry.Users;
            case "HKCR":
            case "HKEY_CLASSES_ROOT":
                return Registry.ClassesRoot;
        }
        throw new ArgumentException("Invalid key name: " + keyName);
    }

    /// <summary>
    /// With a hive, the section names are relative to it ("[]" is the hive itself); without one
    /// they are full key names.
    /// </summary>
    static void Import(string[] lines, RegistryKey hive) {
        RegistryKey current = null;
        bool ownsCurrent = false;
        try {
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].Trim();
                while (line.EndsWith("\\") && line.Contains("=hex") && i + 1 < lines.Length)
                    line = line.Substring(0, line.Length - 1) + lines[++i].Trim();
                if (line.Length == 0 || line == Header || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[")) {
                    if (ownsCurrent)
                        current.Close();
                    string keyName = line.Substring(1, line.Length - 2);
                    bool delete = keyName.StartsWith("-");
                    if (delete)
                        keyName = keyName.Substring(1);
                    string subKeyName = keyName;
                    RegistryKey parent = hive ?? GetRoot(keyName, out subKeyName);
                    ownsCurrent = subKeyName.Length > 0 && !delete;
                    if (delete)
                        parent.DeleteSubKeyTree(subKeyName, false);
                    current = delete ? null : ownsCurrent ? parent.CreateSubKey(subKeyName) : parent;
                    continue;
                }
                if (current == null)
                    throw new FormatException("A value outside of a key: " + line);
                string name, data;
                SplitValue(line, out name, out data);
                if (data == "-")
                    current.DeleteValue(name, false);
                else if (data.StartsWith("\""))
                    current.SetValue(name, Unescape(data.Substring(1, data.Length - 2)), RegistryValueKind.String);
                else if (data.StartsWith("dword:"))
                    current.SetValue(name, unchecked((int)Convert.ToUInt32(data.Substring(6), 16)), RegistryValueKind.DWord);
                else if (data.StartsWith("hex(b):"))
                    current.SetValue(name, BitConverter.ToInt64(Array.ConvertAll(data.Substring(7).Split(','), b => Convert.ToByte(b, 16)), 0), RegistryValueKind.QWord);
                else
                    throw new FormatException("Unsupported value: " + line);
            }
        }
        finally {
            if (ownsCurrent)
                current.Close();
        }
    }

    /// <summary>
    /// Splits "name"=data or @=data; @ is the key's default value.
    /// </summary>
    static void SplitValue(string line, out string name, out string data) {
        if (line.StartsWith("@=")) {
            name = string.Empty;
            data = line.Substring(2);
            return;
        }
        int end = 1;
        while (line[end] != '"')
            end += line[end] == '\\' ? 2 : 1;
        name = Unescape(line.Substring(1, end - 1));
        data = line.Substring(end + 2);
    }

    static string Unescape(string text) {
        var result = new StringBuilder();
        for (int i = 0; i < text.Length; i++) {
            if (text[i] == '\\' && i + 1 < text.Length)
                i++;
            result.Append(text[i]);
        }
        return result.ToString();
    }

    static string Quote(string text) {
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    static void Export(TextWriter writer, RegistryKey key, string keyName) {
        writer.WriteLine();
        writer.WriteLine("[{0}]", keyName);
        foreach (string valueName in key.GetValueNames()) {
            string name = valueName.Length == 0 ? "@" : Quote(valueName);
            object value = key.GetValue(valueName);
            switch (key.GetValueKind(valueName)) {
                case RegistryValueKind.DWord:
                    writer.WriteLine("{0}=dword:{1:x8}", name, (int)value);
                    break;
                case RegistryValueKind.QWord:
                    writer.WriteLine("{0}=hex(b):{1}", name, BitConverter.ToString(BitConverter.GetBytes((long)value)).Replace('-', ',').ToLowerInvariant());
                    break;
                // Binary, multi-string and expandable values come out here as plain quoted strings
                // through Convert.ToString, whereas reg.exe writes them as hex:, hex(7): and
                // hex(2): data.
                default:
                    writer.WriteLine("{0}={1}", name, Quote(Convert.ToString(value)));
                    break;
            }
        }
        foreach (string subKeyName in key.GetSubKeyNames()) {
            using (RegistryKey subKey = key.OpenSubKey(subKeyName)) {
                Export(writer, subKey, keyName.Length == 0 ? subKeyName : keyName + "\\" + subKeyName);
            }
        }
    }
}
