/*
 * A white WinForms panel with two check boxes where a caller picks whether to export bulk seismic
 * data and whether to downscale it to 8-bit, then reads the choices through ExportSeis and
 * BGL8Bit. The 8-bit box is enabled only while the seismic box is checked.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TT.Plugins.Export.Controls
{
    public class SeisExportControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        public SeisExportControl()
        {
            InitializeComponent();
        }

        public SeisExportControl(bool exportSeis, bool bgl8Bit) : this()
        {
            seisCheck.Checked = exportSeis;
            bglCheck.Checked = bgl8Bit;
            // Needed when exportSeis is false: Checked stays at its default, no CheckedChanged
            // fires, and bglCheck would otherwise stay enabled.
            bglCheck.Enabled = seisCheck.Checked;
        }

        public bool ExportSeis
        {
            get { return seisCheck.Checked; }
        }

        public bool BGL8Bit
        {
            // Reports the checked state even while the box is disabled.
            get { return bglCheck.Checked; }
        }

        private void CubeExportControl_ParentChanged(object sender, EventArgs e)
        {
            // Parent becomes null when the control is removed from its container.
            if (this.Parent != null)
            {
                this.Parent.Text = "Seismic";
            }
        }

        private void seisCheck_CheckedChanged(object sender, EventArgs e)
        {
            bglCheck.Enabled = seisCheck.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.seisCheck = new System.Windows.Forms.CheckBox();
            this.bglCheck = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // seisCheck
            // 
            this.seisCheck.AutoSize = true;
            this.seisCheck.Location = new System.Drawing.Point(10, 18);
            this.seisCheck.Name = "seisCheck";
            this.seisCheck.Size = new System.Drawing.Size(140, 17);
            this.seisCheck.TabIndex = 1;
            this.seisCheck.Text = "Export bulk seismic data";
            this.seisCheck.UseVisualStyleBackColor = true;
            this.seisCheck.CheckedChanged += new System.EventHandler(this.seisCheck_CheckedChanged);
            // 
            // bglCheck
            // 
            this.bglCheck.AutoSize = true;
            this.bglCheck.Location = new System.Drawing.Point(10, 41);
            this.bglCheck.Name = "bglCheck";
            this.bglCheck.Size = new System.Drawing.Size(176, 17);
            this.bglCheck.TabIndex = 2;
            this.bglCheck.Text = "Downscale to 8-bit (BGL) format";
            this.bglCheck.UseVisualStyleBackColor = true;
            // 
            // CubeExportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bglCheck);
            this.Controls.Add(this.seisCheck);
            this.Name = "SeisExportControl";
            this.Size = new System.Drawing.Size(239, 188);
            this.ParentChanged += new System.EventHandler(this.CubeExportControl_ParentChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox seisCheck;
        private System.Windows.Forms.CheckBox bglCheck;
    }
}
