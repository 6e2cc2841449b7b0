using System;
using System.Windows.Forms;

namespace RotViewer
{
    public class frmSelOutFile : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpData;
        private System.Windows.Forms.RadioButton rbTGA;
        private System.Windows.Forms.RadioButton rbDDS;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// true when the user pressed OK, false when the dialog was cancelled or closed
        /// </summary>
        public static bool res = false;
        /// <summary>
        /// true - ROT file gets TGA data, false - DDS (DXT) data
        /// </summary>
        public static bool istga = true;

        #region Standard win form procs

        public frmSelOutFile()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Form resources
        private void InitializeComponent()
        {
            this.grpData = new System.Windows.Forms.GroupBox();
            this.rbTGA = new System.Windows.Forms.RadioButton();
            this.rbDDS = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpData.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpData
            // 
            this.grpData.Controls.Add(this.rbTGA);
            this.grpData.Controls.Add(this.rbDDS);
            this.grpData.Location = new System.Drawing.Point(12, 12);
            this.grpData.Name = "grpData";
            this.grpData.Size = new System.Drawing.Size(214, 72);
            this.grpData.TabIndex = 0;
            this.grpData.TabStop = false;
            this.grpData.Text = "ROT file contains";
            // 
            // rbTGA
            // 
            this.rbTGA.AutoSize = true;
            this.rbTGA.Checked = true;
            this.rbTGA.Location = new System.Drawing.Point(12, 20);
            this.rbTGA.Name = "rbTGA";
            this.rbTGA.Size = new System.Drawing.Size(72, 17);
            this.rbTGA.TabIndex = 0;
            this.rbTGA.TabStop = true;
            this.rbTGA.Text = "TGA data";
            this.rbTGA.UseVisualStyleBackColor = true;
            // 
            // rbDDS
            // 
            this.rbDDS.AutoSize = true;
            this.rbDDS.Location = new System.Drawing.Point(12, 43);
            this.rbDDS.Name = "rbDDS";
            this.rbDDS.Size = new System.Drawing.Size(107, 17);
            this.rbDDS.TabIndex = 1;
            this.rbDDS.Text = "DDS (DXT) data";
            this.rbDDS.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(70, 94);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(151, 94);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSelOutFile
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(238, 129);
            this.Controls.Add(this.grpData);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelOutFile";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save ROT file as...";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmSelOutFile_FormClosed);
            this.grpData.ResumeLayout(false);
            this.grpData.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        //OK sets res, any other close is cancel
        private void frmSelOutFile_FormClosed(object sender, FormClosedEventArgs e)
        {
            res = (this.DialogResult == DialogResult.OK);
            istga = rbTGA.Checked;
        }
    }
}
