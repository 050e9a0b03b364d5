/*
 * These tests cover the clarify-problem dialog's checks and the summary it builds, the gzip
 * packing of the vendor's installer logs, and where Logger writes its two logs. The dialog test
 * reaches private controls and the send handler by reflection, so renaming those fields or
 * btnSend_Click breaks the test. Registry values and files are created through the TestBase
 * helpers, and TestBase.Dispose removes them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ToolboxAnalyzer.Tests {
    public class SupportTests : TestBase {
        static T Control<T>(Form form, string name) {
            // Reads a private instance field by its name. A wrong name makes GetField return null,
            // and the GetValue call then throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void ClickSend(Form form) {
            // Invokes the click handler directly with a null sender and empty args, so the form
            // never has to be shown.
            form.GetType().GetMethod("btnSend_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void ClarifyDialogClosesOnlyWhenAllFourQuestionsAreAnswered() {
            using (var form = new FormClarifyProbem()) {
                var errorProvider = Control<ErrorProvider>(form, "errorProvider");
                // Three of the four questions are answered here. The framework combo box is left
                // with no selection.
                Control<RadioButton>(form, "rbProblemAbsent").Checked = true;
                Control<CheckBox>(form, "cbWin").Checked = true;
                Control<TextBox>(form, "tbPlatform").Text = "Console";
                Control<RadioButton>(form, "rbReproduceOnClear").Checked = true;

                ClickSend(form);
                // With the framework question unanswered, the dialog result is not OK. Only the
                // framework label gets an error text, and the answered platform label gets none.
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                Assert.NotEmpty(errorProvider.GetError(Control<Label>(form, "labelFramework")));
                Assert.Empty(errorProvider.GetError(Control<Label>(form, "labelPlatform")));

                // Index 3 is the entry that the summary below shows as 4.5.2+.
                Control<ComboBox>(form, "comboBoxFramework").SelectedIndex = 3;
                ClickSend(form);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The summary has one line per question, joined by Environment.NewLine. The
                // checked Windows box and the typed platform text are combined into the single
                // Platform line.
                Assert.Equal(new[] {
                    "Problem: Certain items are absent",
                    "Platform: .NET Windows Forms, Console",
                    "The problem is reproducible on a brand new application",
                    ".Net Framework version: 4.5.2+" }, form.GetClarifyProblem().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
        }

        [Fact]
        public void InstallersLogsArePackedFromTheFoldersOfTheirSetupFiles() {
            string setupFolder = Path.Combine(TempRoot, "setup");
            // The setup file is Setup-21.2.3.exe, and only the log that starts with its base name
            // is expected to be packed. Other.log in the same folder shows that unrelated files
            // are skipped.
            WriteFile(setupFolder, "Setup-21.2.3_001.log", "installer log");
            WriteFile(setupFolder, "Other.log", "another program's log");
            string componentsKey = Helper.GetRegistryKeyByCurrentBitOS(ToolboxAnalyzerConsts.KeysRootDevExpressFormat[0]);
            SetValue(Registry.LocalMachine, componentsKey + @"\v21.2", "SetupFilePath", Path.Combine(setupFolder, "Setup-21.2.3.exe"), RegistryValueKind.String);
            // v20.1 has no SetupFilePath, so it adds no folder to search and no log.
            SetValue(Registry.LocalMachine, componentsKey + @"\v20.1", "Build", "1", RegistryValueKind.String);
            // The packed file is written into the app data folder, so that folder has to exist
            // first.
            Directory.CreateDirectory(Helper.GetAppDataFolderPath());

            string packedLog = Assert.Single(Helper.SaveDevExpressInstallersLogs());

            // The packed file keeps the log's full name with .gz added and sits in the app data
            // folder.
            Assert.Equal(Path.Combine(Helper.GetAppDataFolderPath(), "Setup-21.2.3_001.log.gz"), packedLog);
            using (var reader = new StreamReader(new GZipStream(File.OpenRead(packedLog), CompressionMode.Decompress)))
                Assert.Equal("installer log", reader.ReadToEnd());
        }

        /// <summary>
        /// Packing takes the ActivityLog* files on their own, so neither log may be named so.
        /// </summary>
        [Fact]
        public void LoggerWritesBothLogsInTheAppDataFolderInBlocks() {
            // The flag on the second call is expected to put an empty line before its text. That
            // empty line is the block separator checked below.
            Logger.AddToInternalLog("first");
            Logger.AddToInternalLog("problem description", true);
            Logger.AppendVisualStudioLogException("exception", true);

            foreach (string logPath in new[] { Logger.SelfLogPath, Logger.VsExceptionsLogPath }) {
                Assert.Equal(Helper.GetAppDataFolderPath(), Path.GetDirectoryName(logPath));
                Assert.DoesNotContain(Path.GetFileName(logPath), Directory.GetFiles(Helper.GetAppDataFolderPath(), "ActivityLog*").Select(Path.GetFileName));
            }
            string[] lines = File.ReadAllLines(Logger.SelfLogPath);
            // Only the last three lines are checked, because the log may already hold lines from
            // earlier calls.
            lines = lines.Skip(lines.Length - 3).ToArray();
            Assert.EndsWith("first", lines[0]);
            Assert.Equal("", lines[1]);
            Assert.EndsWith("problem description", lines[2]);
            // The exception text goes to the separate exceptions log, not to the analyzer's own
            // log.
            Assert.EndsWith("exception", File.ReadAllLines(Logger.VsExceptionsLogPath).Last());
        }
    }
}
