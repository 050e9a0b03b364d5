namespace ToolboxAnalyzer {
    partial class FormClarifyProbem {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormClarifyProbem));
            this.label1 = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.labelPlatform = new System.Windows.Forms.Label();
            this.labelProblem = new System.Windows.Forms.Label();
            this.labelFramework = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbWin = new System.Windows.Forms.CheckBox();
            this.cbASP = new System.Windows.Forms.CheckBox();
            this.cbWPF = new System.Windows.Forms.CheckBox();
            this.cbSilverlight = new System.Windows.Forms.CheckBox();
            this.cbOther = new System.Windows.Forms.CheckBox();
            this.tbPlatform = new System.Windows.Forms.TextBox();
            this.tbProblem = new System.Windows.Forms.TextBox();
            this.rbProblemAbsent = new System.Windows.Forms.RadioButton();
            this.rbProblemDXAbsent = new System.Windows.Forms.RadioButton();
            this.rbProblemDuplicate = new System.Windows.Forms.RadioButton();
            this.rbProblemOther = new System.Windows.Forms.RadioButton();
            this.rbReproduceOnClear = new System.Windows.Forms.RadioButton();
            this.rbReproduceOnProject = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.comboBoxFramework = new System.Windows.Forms.ComboBox();
            this.labelScope = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(440, 35);
            this.label1.TabIndex = 0;
            this.label1.Text = "To help us assist you precisely, please provide the following information about t" +
                "he issue: ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(81, 0);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 2;
            this.btnSend.Text = "Send...";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // labelPlatform
            // 
            this.labelPlatform.AutoSize = true;
            this.labelPlatform.Location = new System.Drawing.Point(40, 62);
            this.labelPlatform.Name = "labelPlatform";
            this.labelPlatform.Size = new System.Drawing.Size(328, 13);
            this.labelPlatform.TabIndex = 3;
            this.labelPlatform.Text = "1. Specify the platform under which you\'re experiencing the problem:";
            // 
            // labelProblem
            // 
            this.labelProblem.AutoSize = true;
            this.labelProblem.Location = new System.Drawing.Point(40, 139);
            this.labelProblem.Name = "labelProblem";
            this.labelProblem.Size = new System.Drawing.Size(371, 13);
            this.labelProblem.TabIndex = 5;
            this.labelProblem.Text = "2. Which of the problems listed below are you experiencing on your machine?";
            // 
            // labelFramework
            // 
            this.labelFramework.AutoSize = true;
            this.labelFramework.Location = new System.Drawing.Point(40, 264);
            this.labelFramework.Name = "labelFramework";
            this.labelFramework.Size = new System.Drawing.Size(139, 13);
            this.labelFramework.TabIndex = 7;
            this.labelFramework.Text = "3. .NET Framework version:";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(0, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // cbWin
            // 
            this.cbWin.AutoSize = true;
            this.cbWin.Location = new System.Drawing.Point(49, 84);
            this.cbWin.Name = "cbWin";
            this.cbWin.Size = new System.Drawing.Size(129, 17);
            this.cbWin.TabIndex = 10;
            this.cbWin.Text = ".NET Windows Forms";
            this.cbWin.UseVisualStyleBackColor = true;
            this.cbWin.CheckedChanged += new System.EventHandler(this.cbPlatform_CheckedChanged);
            // 
            // cbASP
            // 
            this.cbASP.AutoSize = true;
            this.cbASP.Location = new System.Drawing.Point(184, 84);
            this.cbASP.Name = "cbASP";
            this.cbASP.Size = new System.Drawing.Size(72, 17);
            this.cbASP.TabIndex = 11;
            this.cbASP.Text = "ASP.NET";
            this.cbASP.UseVisualStyleBackColor = true;
            this.cbASP.CheckedChanged += new System.EventHandler(this.cbPlatform_CheckedChanged);
            // 
            // cbWPF
            // 
            this.cbWPF.AutoSize = true;
            this.cbWPF.Location = new System.Drawing.Point(262, 84);
            this.cbWPF.Name = "cbWPF";
            this.cbWPF.Size = new System.Drawing.Size(50, 17);
            this.cbWPF.TabIndex = 12;
            this.cbWPF.Text = "WPF";
            this.cbWPF.UseVisualStyleBackColor = true;
            this.cbWPF.CheckedChanged += new System.EventHandler(this.cbPlatform_CheckedChanged);
            // 
            // cbSilverlight
            // 
            this.cbSilverlight.AutoSize = true;
            this.cbSilverlight.Location = new System.Drawing.Point(318, 84);
            this.cbSilverlight.Name = "cbSilverlight";
            this.cbSilverlight.Size = new System.Drawing.Size(71, 17);
            this.cbSilverlight.TabIndex = 13;
            this.cbSilverlight.Text = "Silverlight";
            this.cbSilverlight.UseVisualStyleBackColor = true;
            this.cbSilverlight.CheckedChanged += new System.EventHandler(this.cbPlatform_CheckedChanged);
            // 
            // cbOther
            // 
            this.cbOther.AutoSize = true;
            this.cbOther.Location = new System.Drawing.Point(49, 107);
            this.cbOther.Name = "cbOther";
            this.cbOther.Size = new System.Drawing.Size(52, 17);
            this.cbOther.TabIndex = 14;
            this.cbOther.Text = "Other";
            this.cbOther.UseVisualStyleBackColor = true;
            this.cbOther.CheckedChanged += new System.EventHandler(this.cbPlatform_CheckedChanged);
            // 
            // tbPlatform
            // 
            this.tbPlatform.Location = new System.Drawing.Point(107, 104);
            this.tbPlatform.Name = "tbPlatform";
            this.tbPlatform.Size = new System.Drawing.Size(304, 20);
            this.tbPlatform.TabIndex = 15;
            this.tbPlatform.TextChanged += new System.EventHandler(this.tbPlatform_TextChanged);
            // 
            // tbProblem
            // 
            this.tbProblem.Location = new System.Drawing.Point(57, 68);
            this.tbProblem.Name = "tbProblem";
            this.tbProblem.Size = new System.Drawing.Size(305, 20);
            this.tbProblem.TabIndex = 19;
            this.tbProblem.TextChanged += new System.EventHandler(this.tbProblem_TextChanged);
            // 
            // rbProblemAbsent
            // 
            this.rbProblemAbsent.AutoSize = true;
            this.rbProblemAbsent.Location = new System.Drawing.Point(0, 0);
            this.rbProblemAbsent.Name = "rbProblemAbsent";
            this.rbProblemAbsent.Size = new System.Drawing.Size(138, 17);
            this.rbProblemAbsent.TabIndex = 20;
            this.rbProblemAbsent.TabStop = true;
            this.rbProblemAbsent.Text = "Certain items are absent";
            this.rbProblemAbsent.UseVisualStyleBackColor = true;
            this.rbProblemAbsent.CheckedChanged += new System.EventHandler(this.rbProblem_CheckedChanged);
            // 
            // rbProblemDXAbsent
            // 
            this.rbProblemDXAbsent.AutoSize = true;
            this.rbProblemDXAbsent.Location = new System.Drawing.Point(0, 23);
            this.rbProblemDXAbsent.Name = "rbProblemDXAbsent";
            this.rbProblemDXAbsent.Size = new System.Drawing.Size(266, 17);
            this.rbProblemDXAbsent.TabIndex = 21;
            this.rbProblemDXAbsent.TabStop = true;
            this.rbProblemDXAbsent.Text = "Toolbox does not contain DevExpress components";
            this.rbProblemDXAbsent.UseVisualStyleBackColor = true;
            this.rbProblemDXAbsent.CheckedChanged += new System.EventHandler(this.rbProblem_CheckedChanged);
            // 
            // rbProblemDuplicate
            // 
            this.rbProblemDuplicate.AutoSize = true;
            this.rbProblemDuplicate.Location = new System.Drawing.Point(0, 46);
            this.rbProblemDuplicate.Name = "rbProblemDuplicate";
            this.rbProblemDuplicate.Size = new System.Drawing.Size(160, 17);
            this.rbProblemDuplicate.TabIndex = 22;
            this.rbProblemDuplicate.TabStop = true;
            this.rbProblemDuplicate.Text = "Toolbox items are duplicated";
            this.rbProblemDuplicate.UseVisualStyleBackColor = true;
            this.rbProblemDuplicate.CheckedChanged += new System.EventHandler(this.rbProblem_CheckedChanged);
            // 
            // rbProblemOther
            // 
            this.rbProblemOther.AutoSize = true;
            this.rbProblemOther.Location = new System.Drawing.Point(0, 69);
            this.rbProblemOther.Name = "rbProblemOther";
            this.rbProblemOther.Size = new System.Drawing.Size(51, 17);
            this.rbProblemOther.TabIndex = 23;
            this.rbProblemOther.TabStop = true;
            this.rbProblemOther.Text = "Other";
            this.rbProblemOther.UseVisualStyleBackColor = true;
            this.rbProblemOther.CheckedChanged += new System.EventHandler(this.rbProblem_CheckedChanged);
            // 
            // rbReproduceOnClear
            // 
            this.rbReproduceOnClear.AutoSize = true;
            this.rbReproduceOnClear.Location = new System.Drawing.Point(0, 23);
            this.rbReproduceOnClear.Name = "rbReproduceOnClear";
            this.rbReproduceOnClear.Size = new System.Drawing.Size(286, 17);
            this.rbReproduceOnClear.TabIndex = 25;
            this.rbReproduceOnClear.TabStop = true;
            this.rbReproduceOnClear.Text = "The problem is reproducible on a brand new application";
            this.rbReproduceOnClear.UseVisualStyleBackColor = true;
            this.rbReproduceOnClear.CheckedChanged += new System.EventHandler(this.rbScope_CheckedChanged);
            // 
            // rbReproduceOnProject
            // 
            this.rbReproduceOnProject.AutoSize = true;
            this.rbReproduceOnProject.Location = new System.Drawing.Point(0, 0);
            this.rbReproduceOnProject.Name = "rbReproduceOnProject";
            this.rbReproduceOnProject.Size = new System.Drawing.Size(243, 17);
            this.rbReproduceOnProject.TabIndex = 24;
            this.rbReproduceOnProject.TabStop = true;
            this.rbReproduceOnProject.Text = "The problem is reproducible only on my project";
            this.rbReproduceOnProject.UseVisualStyleBackColor = true;
            this.rbReproduceOnProject.CheckedChanged += new System.EventHandler(this.rbScope_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbProblemAbsent);
            this.panel1.Controls.Add(this.tbProblem);
            this.panel1.Controls.Add(this.rbProblemDXAbsent);
            this.panel1.Controls.Add(this.rbProblemOther);
            this.panel1.Controls.Add(this.rbProblemDuplicate);
            this.panel1.Location = new System.Drawing.Point(49, 161);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(362, 88);
            this.panel1.TabIndex = 26;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbReproduceOnProject);
            this.panel2.Controls.Add(this.rbReproduceOnClear);
            this.panel2.Location = new System.Drawing.Point(49, 311);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(321, 39);
            this.panel2.TabIndex = 27;
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.btnCancel);
            this.panel3.Controls.Add(this.btnSend);
            this.panel3.Location = new System.Drawing.Point(291, 404);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(156, 23);
            this.panel3.TabIndex = 28;
            // 
            // comboBoxFramework
            // 
            this.comboBoxFramework.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFramework.FormattingEnabled = true;
            this.comboBoxFramework.Items.AddRange(new object[] {
            "3.0",
            "3.5",
            "4.0-4.5.1",
            "4.5.2+"});
            this.comboBoxFramework.Location = new System.Drawing.Point(185, 261);
            this.comboBoxFramework.Name = "comboBoxFramework";
            this.comboBoxFramework.Size = new System.Drawing.Size(226, 21);
            this.comboBoxFramework.TabIndex = 29;
            this.comboBoxFramework.SelectedIndexChanged += new System.EventHandler(this.comboBoxFramework_SelectedIndexChanged);
            // 
            // labelScope
            // 
            this.labelScope.AutoSize = true;
            this.labelScope.Location = new System.Drawing.Point(40, 289);
            this.labelScope.Name = "labelScope";
            this.labelScope.Size = new System.Drawing.Size(53, 13);
            this.labelScope.TabIndex = 30;
            this.labelScope.Text = "4. Scope:";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            this.errorProvider.Icon = ((System.Drawing.Icon)(resources.GetObject("errorProvider.Icon")));
            // 
            // FormClarifyProbem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(459, 439);
            this.Controls.Add(this.labelScope);
            this.Controls.Add(this.comboBoxFramework);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tbPlatform);
            this.Controls.Add(this.cbOther);
            this.Controls.Add(this.cbSilverlight);
            this.Controls.Add(this.cbWPF);
            this.Controls.Add(this.cbASP);
            this.Controls.Add(this.cbWin);
            this.Controls.Add(this.labelFramework);
            this.Controls.Add(this.labelProblem);
            this.Controls.Add(this.labelPlatform);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormClarifyProbem";
            this.Text = "Toolbox Analyzer";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Label labelPlatform;
        private System.Windows.Forms.Label labelProblem;
        private System.Windows.Forms.Label labelFramework;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox cbWin;
        private System.Windows.Forms.CheckBox cbASP;
        private System.Windows.Forms.CheckBox cbWPF;
        private System.Windows.Forms.CheckBox cbSilverlight;
        private System.Windows.Forms.CheckBox cbOther;
        private System.Windows.Forms.TextBox tbPlatform;
        private System.Windows.Forms.TextBox tbProblem;
        private System.Windows.Forms.RadioButton rbProblemAbsent;
        private System.Windows.Forms.RadioButton rbProblemDXAbsent;
        private System.Windows.Forms.RadioButton rbProblemDuplicate;
        private System.Windows.Forms.RadioButton rbProblemOther;
        private System.Windows.Forms.RadioButton rbReproduceOnClear;
        private System.Windows.Forms.RadioButton rbReproduceOnProject;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ComboBox comboBoxFramework;
        private System.Windows.Forms.Label labelScope;
        private System.Windows.Forms.ErrorProvider errorProvider;
    }
}
