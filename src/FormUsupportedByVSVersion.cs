/*
 * Shows the installed component versions that the chosen IDE version does not support, and records
 * whether the user wants to go on with the others. The constructor runs InitializeComponent first
 * and then overwrites the designer's label text with strings built from the version lookup tables
 * keyed by vsVersion. IsContinueResult is set only by the Continue button, so it stays false when
 * the form is closed by Exit or by the window's close box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ToolboxAnalyzer {
    public partial class FormUsupportedByVSVersion : Form {
        const string VersionHistoryLink = @"https://docs.example/?q=Visual%20Studio%20Prerequisites&f=0&m=Documentation";

        public FormUsupportedByVSVersion(List<string> unsupportedVersions, bool hasSupported, VsVersion vsVersion) {
            InitializeComponent();
            
            // Each unsupported version goes on its own line, and the trailing newline adds space
            // below the list; for ["A","B"] the text becomes "A\r\nB\r\n".
            labelInstalledVersions.Text = string.Join(Environment.NewLine, unsupportedVersions);
            labelInstalledVersions.Text += Environment.NewLine;
            // Supported versions for this IDE are joined with " and ", so entries X and Y give "X
            // and Y". That string fills {1} of messageText, and the full IDE version name fills
            // {0}.
            var VSSupportedVersionsString = string.Join(" and ", ToolboxAnalyzerConsts.VSSupportedVersionsString[vsVersion]);
            labelMessage.Text = string.Format(messageText, ToolboxAnalyzerConsts.VsFullVersionsString[vsVersion], VSSupportedVersionsString);

            labelTitle.Text = string.Format(title, ToolboxAnalyzerConsts.VsFullVersionsString[vsVersion]);
            labelContinue.Text = continueText;
            // With no supported version installed there is nothing to continue with, so the
            // Continue button and its prompt are hidden and Exit is the only choice left.
            if (!hasSupported) { 
                btnContinue.Visible = false;
                labelContinue.Text = string.Empty;
            }
        }

        public bool IsContinueResult { get; private set; }

        private string title = "The following DevExpress version(s) installed on your machine don't support Visual Studio {0}:";
        private string continueText = "If you want to process another installed version(s) click Continue";
        private string messageText =
"We\u00A0officially declared\u00A0support for VS {0} (including the\u00A0Community edition) starting with\u00A0versions\u00A0\r\n{1}\u00A0of our .NET components.\r\n\r\nIf you need to develop with previous DevExpress builds, please consider using an older Visual Studio version.";
       
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the link through the shell's default handler; a failure to start it is logged and
        /// swallowed, so the dialog stays open.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                System.Diagnostics.Process.Start(VersionHistoryLink);
            }
            catch (Exception ex) {
                Logger.AddToInternalLog(ex.ToString());
            }
        }

        private void btnContinue_Click(object sender, EventArgs e) {
            IsContinueResult = true;
            Close();
        }

        private void btnExit_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
