namespace TT.Plugins.Export.Controls
{
    partial class Seismic3dExportControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Seismic3dExportControl));
            this.seisLabel = new System.Windows.Forms.Label();
            this.seisCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.seisTip = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.seisCheck = new System.Windows.Forms.CheckBox();
            this.linkCheck = new System.Windows.Forms.CheckBox();
            this.cubeControl = new TT.Plugins.Export.Controls.CubeExportControl();
            this.SuspendLayout();
            // 
            // seisLabel
            // 
            this.seisLabel.AutoSize = true;
            this.seisLabel.Location = new System.Drawing.Point(2, 29);
            this.seisLabel.Name = "seisLabel";
            this.seisLabel.Size = new System.Drawing.Size(63, 13);
            this.seisLabel.TabIndex = 25;
            this.seisLabel.Text = "3D Seismic:";
            // 
            // seisCombo
            // 
            this.seisCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.seisCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            this.seisCombo.Location = new System.Drawing.Point(68, 25);
            this.seisCombo.Name = "seisCombo";
            this.seisCombo.Size = new System.Drawing.Size(223, 22);
            this.seisCombo.TabIndex = 24;
            this.seisCombo.SelectedIndexChanged += new System.EventHandler(this.seisCombo_SelectedIndexChanged);
            // 
            // seisTip
            // 
            this.seisTip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.seisTip.FlatAppearance.BorderSize = 0;
            this.seisTip.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.seisTip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.seisTip.Image = ((System.Drawing.Image)(resources.GetObject("seisTip.Image")));
            this.seisTip.Location = new System.Drawing.Point(297, 26);
            this.seisTip.Name = "seisTip";
            this.seisTip.Size = new System.Drawing.Size(20, 20);
            this.seisTip.TabIndex = 51;
            this.toolTip1.SetToolTip(this.seisTip, "The settings below correspond to the currently\r\nselected 3D seismic in the combination box");
            this.seisTip.UseVisualStyleBackColor = true;
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 20000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
            this.button1.Location = new System.Drawing.Point(297, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(20, 20);
            this.button1.TabIndex = 54;
            this.toolTip1.SetToolTip(this.button1, resources.GetString("button1.ToolTip"));
            this.button1.UseVisualStyleBackColor = true;
            // 
            // seisCheck
            // 
            this.seisCheck.AutoSize = true;
            this.seisCheck.Checked = true;
            this.seisCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.seisCheck.Location = new System.Drawing.Point(5, 5);
            this.seisCheck.Name = "seisCheck";
            this.seisCheck.Size = new System.Drawing.Size(110, 17);
            this.seisCheck.TabIndex = 52;
            this.seisCheck.Text = "Export 3D seismic";
            this.seisCheck.UseVisualStyleBackColor = true;
            this.seisCheck.CheckedChanged += new System.EventHandler(this.seisCheck_CheckedChanged);
            // 
            // linkCheck
            // 
            this.linkCheck.AutoSize = true;
            this.linkCheck.Location = new System.Drawing.Point(132, 5);
            this.linkCheck.Name = "linkCheck";
            this.linkCheck.Size = new System.Drawing.Size(165, 17);
            this.linkCheck.TabIndex = 53;
            this.linkCheck.Text = "Link directly to Petrel ZGY file";
            this.linkCheck.UseVisualStyleBackColor = true;
            this.linkCheck.CheckedChanged += new System.EventHandler(this.linkCheck_CheckedChanged);
            // 
            // cubeControl
            // 
            this.cubeControl.Location = new System.Drawing.Point(1, 49);
            this.cubeControl.Name = "cubeControl";
            this.cubeControl.Size = new System.Drawing.Size(327, 212);
            this.cubeControl.TabIndex = 26;
            // 
            // Seismic3dExportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.linkCheck);
            this.Controls.Add(this.seisCheck);
            this.Controls.Add(this.seisTip);
            this.Controls.Add(this.cubeControl);
            this.Controls.Add(this.seisLabel);
            this.Controls.Add(this.seisCombo);
            this.Name = "Seismic3dExportControl";
            this.Size = new System.Drawing.Size(333, 271);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label seisLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox seisCombo;
        private CubeExportControl cubeControl;
        private System.Windows.Forms.Button seisTip;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox seisCheck;
        private System.Windows.Forms.CheckBox linkCheck;
        private System.Windows.Forms.Button button1;
    }
}
