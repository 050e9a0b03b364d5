/*
 * Gathers a support request through a dialog of check boxes, radio buttons, two free-text boxes
 * and a framework drop-down, and turns the answers into text. The four Get helpers build the text
 * returned by GetClarifyProblem and also act as validation in btnSend_Click, where an empty result
 * marks that section as missing and puts an error icon on its label. Any change within a section
 * clears that section's icon. The dialog closes with OK only when all four sections are answered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ToolboxAnalyzer {
    public partial class FormClarifyProbem : Form {
        const string errorMessage = "This is a required parameter.\r\nPlease specify one of the options below to proceed.";
        public FormClarifyProbem() {
            InitializeComponent();
        }
        public string GetClarifyProblem() {
            // {0} is the newline and the sections follow in the order problem, platform, scope,
            // framework; a section that returns empty leaves a blank line.
            return String.Format("{1}{0}{2}{0}{3}{0}{4}", Environment.NewLine,
                GetProblem(), GetPlatform(), GetScope(), GetFramework());
        }
        string GetProblem() {
            string problemText = String.Empty;
            // With Other selected but tbProblem empty, problemText stays empty, so Send reports
            // the problem section as missing.
            if(rbProblemAbsent.Checked)
                problemText = rbProblemAbsent.Text;
            else if(rbProblemDuplicate.Checked)
                problemText = rbProblemDuplicate.Text;
            else if(rbProblemDXAbsent.Checked)
                problemText = rbProblemDXAbsent.Text;
            else if(rbProblemOther.Checked)
                problemText = tbProblem.Text;
            return string.IsNullOrEmpty(problemText) ? string.Empty : string.Format("Problem: {0}", problemText);
        }
        string GetFramework() {
            // With nothing selected, SelectedItem is null and the cast yields null, which maps to
            // an empty result.
            string result = comboBoxFramework.SelectedItem as string;
            return string.IsNullOrEmpty(result) ? string.Empty : string.Format(".Net Framework version: {0}", result);
        }
        string GetPlatform() {
            List<string> list = new List<string>();
            if(cbWin.Checked)
                list.Add(cbWin.Text);
            if(cbASP.Checked)
                list.Add(cbASP.Text);
            if(cbSilverlight.Checked)
                list.Add(cbSilverlight.Text);
            if(cbWPF.Checked)
                list.Add(cbWPF.Text);
            // With Other ticked but its text box empty, nothing is added for it.
            if(cbOther.Checked && !string.IsNullOrEmpty(tbPlatform.Text))
                list.Add(tbPlatform.Text);
            // E.g. Windows Forms and WPF ticked gives "Platform: .NET Windows Forms, WPF"; the
            // list follows the check order here, not the on-screen order.
            return list.Count == 0 ? string.Empty : string.Format("Platform: {0}", string.Join(", ", list));
        }
        string GetScope() {
            if(rbReproduceOnClear.Checked)
                return rbReproduceOnClear.Text;
            // Unlike the other sections, scope is returned as the bare radio text with no label
            // prefix.
            return rbReproduceOnProject.Checked ? rbReproduceOnProject.Text : string.Empty;
        }
        void tbPlatform_TextChanged(object sender, EventArgs e) {
            // Typing into the box ticks Other, and when it was unticked this also raises
            // CheckedChanged, which clears the platform error.
            cbOther.Checked = true;
        }
        void tbProblem_TextChanged(object sender, EventArgs e) {
            rbProblemOther.Checked = true;
        }
        void btnSend_Click(object sender, EventArgs e) {
            // Every section is checked without stopping early, so one click marks all missing
            // sections at once.
            errorProvider.Clear();
            bool hasError = false;
            if(String.IsNullOrEmpty(GetProblem())) {
                hasError = true;
                ShowError(labelProblem);
            }
            if(String.IsNullOrEmpty(GetPlatform())) {
                hasError = true;
                ShowError(labelPlatform);
            }
            if(String.IsNullOrEmpty(GetFramework())) {
                hasError = true;
                ShowError(labelFramework);
            }
            if(String.IsNullOrEmpty(GetScope())) {
                hasError = true;
                ShowError(labelScope);
            }
            if(!hasError) {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }
        void ShowError(Control control) {
            errorProvider.SetIconAlignment(control, ErrorIconAlignment.MiddleLeft);
            errorProvider.SetError(control, errorMessage);
        }
        void HideError(Control control) {
            // Setting an empty message removes the icon from that control.
            errorProvider.SetError(control, string.Empty);
        }
        void cbPlatform_CheckedChanged(object sender, EventArgs e) {
            HideError(labelPlatform);
        }
        void rbProblem_CheckedChanged(object sender, EventArgs e) {
            HideError(labelProblem);
        }
        void comboBoxFramework_SelectedIndexChanged(object sender, EventArgs e) {
            HideError(labelFramework);
        }
        void rbScope_CheckedChanged(object sender, EventArgs e) {
            HideError(labelScope);
        }
    }
}
