namespace VistaGlazz.Diagnostic
{
    partial class DiagForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagForm));
            this.txtLog = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnDiagnose = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.chkAutoFix = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.Location = new System.Drawing.Point(12, 33);
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.Size = new System.Drawing.Size(560, 194);
            this.txtLog.TabIndex = 0;
            this.txtLog.Text = "Click on the diagnose button to start";
            this.txtLog.WordWrap = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Diagnostic results:";
            // 
            // btnDiagnose
            // 
            this.btnDiagnose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDiagnose.Location = new System.Drawing.Point(381, 234);
            this.btnDiagnose.Name = "btnDiagnose";
            this.btnDiagnose.Size = new System.Drawing.Size(191, 52);
            this.btnDiagnose.TabIndex = 2;
            this.btnDiagnose.Text = "Diagnose my system";
            this.btnDiagnose.UseVisualStyleBackColor = true;
            this.btnDiagnose.Click += new System.EventHandler(this.btnDiagnose_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 235);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(345, 26);
            this.label2.TabIndex = 3;
            this.label2.Text = "Use this tool to diagnose any problems you might have with VistaGlazz.\r\nIf you can't resolve the problem, please e-mail us or post on our website.";
            // 
            // chkAutoFix
            // 
            this.chkAutoFix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkAutoFix.AutoSize = true;
            this.chkAutoFix.Checked = true;
            this.chkAutoFix.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoFix.Location = new System.Drawing.Point(12, 270);
            this.chkAutoFix.Name = "chkAutoFix";
            this.chkAutoFix.Size = new System.Drawing.Size(273, 17);
            this.chkAutoFix.TabIndex = 4;
            this.chkAutoFix.Text = "Automatically try to fix problems during the diagnostic";
            this.chkAutoFix.UseVisualStyleBackColor = true;
            // 
            // DiagForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 295);
            this.Controls.Add(this.chkAutoFix);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnDiagnose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtLog);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(600, 320);
            this.Name = "DiagForm";
            this.Text = "VistaGlazz Diagnostic";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RichTextBox txtLog;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnDiagnose;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkAutoFix;
    }
}
