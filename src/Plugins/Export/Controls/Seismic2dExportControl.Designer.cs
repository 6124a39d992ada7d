namespace TT.Plugins.Export.Controls
{
    partial class Seismic2dExportControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Seismic2dExportControl));
            this.seisCheck = new System.Windows.Forms.CheckBox();
            this.seisTip = new System.Windows.Forms.Button();
            this.seisLabel = new System.Windows.Forms.Label();
            this.seisCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.volControl = new TT.Plugins.Export.Controls.VolExportControl();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // seisCheck
            // 
            this.seisCheck.AutoSize = true;
            this.seisCheck.Checked = true;
            this.seisCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.seisCheck.Location = new System.Drawing.Point(6, 6);
            this.seisCheck.Name = "seisCheck";
            this.seisCheck.Size = new System.Drawing.Size(110, 17);
            this.seisCheck.TabIndex = 56;
            this.seisCheck.Text = "Export 2D seismic";
            this.seisCheck.UseVisualStyleBackColor = true;
            this.seisCheck.CheckedChanged += new System.EventHandler(this.seisCheck_CheckedChanged);
            // 
            // seisTip
            // 
            this.seisTip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.seisTip.FlatAppearance.BorderSize = 0;
            this.seisTip.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.seisTip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.seisTip.Image = ((System.Drawing.Image)(resources.GetObject("seisTip.Image")));
            this.seisTip.Location = new System.Drawing.Point(298, 27);
            this.seisTip.Name = "seisTip";
            this.seisTip.Size = new System.Drawing.Size(20, 20);
            this.seisTip.TabIndex = 55;
            this.toolTip1.SetToolTip(this.seisTip, "The settings below correspond to the currently\r\nselected 2D survey in the combination box\r\n");
            this.seisTip.UseVisualStyleBackColor = true;
            // 
            // seisLabel
            // 
            this.seisLabel.AutoSize = true;
            this.seisLabel.Location = new System.Drawing.Point(3, 30);
            this.seisLabel.Name = "seisLabel";
            this.seisLabel.Size = new System.Drawing.Size(60, 13);
            this.seisLabel.TabIndex = 54;
            this.seisLabel.Text = "2D Survey:";
            // 
            // seisCombo
            // 
            this.seisCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.seisCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            this.seisCombo.Location = new System.Drawing.Point(69, 26);
            this.seisCombo.Name = "seisCombo";
            this.seisCombo.Size = new System.Drawing.Size(223, 22);
            this.seisCombo.TabIndex = 53;
            this.seisCombo.SelectedIndexChanged += new System.EventHandler(this.seisCombo_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.volControl);
            this.groupBox1.Location = new System.Drawing.Point(3, 48);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(312, 98);
            this.groupBox1.TabIndex = 57;
            this.groupBox1.TabStop = false;
            // 
            // volControl
            // 
            this.volControl.Location = new System.Drawing.Point(7, 10);
            this.volControl.Name = "volControl";
            this.volControl.Size = new System.Drawing.Size(299, 82);
            this.volControl.TabIndex = 0;
            // 
            // Seismic2dExportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.seisCheck);
            this.Controls.Add(this.seisTip);
            this.Controls.Add(this.seisLabel);
            this.Controls.Add(this.seisCombo);
            this.Name = "Seismic2dExportControl";
            this.Size = new System.Drawing.Size(326, 147);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox seisCheck;
        private System.Windows.Forms.Button seisTip;
        private System.Windows.Forms.Label seisLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox seisCombo;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox groupBox1;
        private VolExportControl volControl;
    }
}
