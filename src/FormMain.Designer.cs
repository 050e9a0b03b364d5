namespace ToolboxAnalyzer {
    partial class FormMain {
        System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.bRestoreToolbox = new System.Windows.Forms.Button();
            this.bAnalyzeToolbox = new System.Windows.Forms.Button();
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.panelRichBorder = new System.Windows.Forms.Panel();
            this.bSaveLog = new System.Windows.Forms.Button();
            this.cbVSVersion = new System.Windows.Forms.ComboBox();
            this.panelRichBorder.SuspendLayout();
            this.SuspendLayout();
            // 
            // bRestoreToolbox
            // 
            this.bRestoreToolbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bRestoreToolbox.Location = new System.Drawing.Point(12, 206);
            this.bRestoreToolbox.Name = "bRestoreToolbox";
            this.bRestoreToolbox.Size = new System.Drawing.Size(200, 30);
            this.bRestoreToolbox.TabIndex = 4;
            this.bRestoreToolbox.Text = "Restore initial Toolbox state";
            this.bRestoreToolbox.UseVisualStyleBackColor = true;
            this.bRestoreToolbox.Click += new System.EventHandler(this.bRestoreToolbox_Click);
            // 
            // bAnalyzeToolbox
            // 
            this.bAnalyzeToolbox.Location = new System.Drawing.Point(12, 39);
            this.bAnalyzeToolbox.Name = "bAnalyzeToolbox";
            this.bAnalyzeToolbox.Size = new System.Drawing.Size(200, 72);
            this.bAnalyzeToolbox.TabIndex = 1;
            this.bAnalyzeToolbox.Text = "Test Toolbox\r\nand attempt to repair it";
            this.bAnalyzeToolbox.UseVisualStyleBackColor = true;
            this.bAnalyzeToolbox.Click += new System.EventHandler(this.bAnalyzeToolbox_Click);
            // 
            // rtbLog
            // 
            this.rtbLog.BackColor = System.Drawing.SystemColors.Window;
            this.rtbLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbLog.Location = new System.Drawing.Point(0, 0);
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.ReadOnly = true;
            this.rtbLog.Size = new System.Drawing.Size(403, 258);
            this.rtbLog.TabIndex = 5;
            this.rtbLog.Text = "";
            // 
            // panelRichBorder
            // 
            this.panelRichBorder.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRichBorder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelRichBorder.Controls.Add(this.rtbLog);
            this.panelRichBorder.Location = new System.Drawing.Point(224, 12);
            this.panelRichBorder.Name = "panelRichBorder";
            this.panelRichBorder.Size = new System.Drawing.Size(405, 260);
            this.panelRichBorder.TabIndex = 23;
            // 
            // bSaveLog
            // 
            this.bSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bSaveLog.Location = new System.Drawing.Point(12, 242);
            this.bSaveLog.Name = "bSaveLog";
            this.bSaveLog.Size = new System.Drawing.Size(200, 30);
            this.bSaveLog.TabIndex = 3;
            this.bSaveLog.Text = "Save Logs...";
            this.bSaveLog.UseVisualStyleBackColor = true;
            this.bSaveLog.Click += new System.EventHandler(this.bSaveLog_Click);
            // 
            // cbVSVersion
            // 
            this.cbVSVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVSVersion.FormattingEnabled = true;
            this.cbVSVersion.Location = new System.Drawing.Point(12, 12);
            this.cbVSVersion.Name = "cbVSVersion";
            this.cbVSVersion.Size = new System.Drawing.Size(200, 21);
            this.cbVSVersion.TabIndex = 6;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(641, 284);
            this.Controls.Add(this.cbVSVersion);
            this.Controls.Add(this.bAnalyzeToolbox);
            this.Controls.Add(this.bSaveLog);
            this.Controls.Add(this.panelRichBorder);
            this.Controls.Add(this.bRestoreToolbox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(581, 322);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Toolbox Analyzer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.panelRichBorder.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        System.Windows.Forms.Button bRestoreToolbox;
        System.Windows.Forms.Button bAnalyzeToolbox;
        System.Windows.Forms.RichTextBox rtbLog;
        System.Windows.Forms.Panel panelRichBorder;
        System.Windows.Forms.Button bSaveLog;
        System.Windows.Forms.ComboBox cbVSVersion;
    }
}
