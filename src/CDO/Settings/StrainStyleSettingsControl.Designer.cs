namespace TT.CDO.Settings {
    partial class StrainStyleSettingsControl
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
            Slb.Ocean.Petrel.PetrelProject.ToggleWindows.ActiveWindowChanged -= ToggleWindows_ActiveWindowChanged;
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
            Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem1 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
            Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem2 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
            Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem3 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
            Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem4 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
            Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem5 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
            Slb.Ocean.Petrel.UI.Controls.ToolTipInfo toolTipInfo2 = new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo();
            Slb.Ocean.Petrel.UI.Controls.ToolTipItem toolTipItem1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipItem();
            Slb.Ocean.Petrel.UI.Controls.ToolTipInfo toolTipInfo1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo();
            Slb.Ocean.Petrel.UI.Controls.ToolTipItem toolTipItem2 = new Slb.Ocean.Petrel.UI.Controls.ToolTipItem();
            this.symbolLabel = new System.Windows.Forms.Label();
            this.symbolCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.lengthXLabel = new System.Windows.Forms.Label();
            this.exagText = new Slb.Ocean.Petrel.UI.Controls.UnitTextBox();
            this.scalingText = new Slb.Ocean.Petrel.UI.Controls.UnitTextBox();
            this.radialXLabel = new System.Windows.Forms.Label();
            this.colorCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.colorLabel = new System.Windows.Forms.Label();
            this.resetButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
            this.typeButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
            this.toolTipManager1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.toolTipManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // symbolLabel
            // 
            this.symbolLabel.AutoSize = true;
            this.symbolLabel.Location = new System.Drawing.Point(6, 47);
            this.symbolLabel.Name = "symbolLabel";
            this.symbolLabel.Size = new System.Drawing.Size(44, 13);
            this.symbolLabel.TabIndex = 0;
            this.symbolLabel.Text = "Symbol:";
            // 
            // symbolCombo
            // 
            this.symbolCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.symbolCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            comboBoxItem1.Text = "Ellipsoid";
            comboBoxItem2.Text = "Cuboid";
            this.symbolCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            comboBoxItem1,
            comboBoxItem2});
            this.symbolCombo.Location = new System.Drawing.Point(152, 44);
            this.symbolCombo.Name = "symbolCombo";
            this.symbolCombo.Size = new System.Drawing.Size(152, 22);
            this.symbolCombo.TabIndex = 1;
            // 
            // lengthXLabel
            // 
            this.lengthXLabel.AutoSize = true;
            this.lengthXLabel.Location = new System.Drawing.Point(6, 75);
            this.lengthXLabel.Name = "lengthXLabel";
            this.lengthXLabel.Size = new System.Drawing.Size(131, 13);
            this.lengthXLabel.TabIndex = 6;
            this.lengthXLabel.Text = "Strain exaggeration factor:";
            // 
            // exagText
            // 
            this.exagText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.exagText.Location = new System.Drawing.Point(153, 72);
            this.exagText.Name = "exagText";
            this.exagText.Size = new System.Drawing.Size(66, 20);
            this.exagText.TabIndex = 7;
            // 
            // scalingText
            // 
            this.scalingText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.scalingText.Location = new System.Drawing.Point(153, 100);
            this.scalingText.Name = "scalingText";
            this.scalingText.Size = new System.Drawing.Size(66, 20);
            this.scalingText.TabIndex = 9;
            // 
            // radialXLabel
            // 
            this.radialXLabel.AutoSize = true;
            this.radialXLabel.Location = new System.Drawing.Point(5, 103);
            this.radialXLabel.Name = "radialXLabel";
            this.radialXLabel.Size = new System.Drawing.Size(106, 13);
            this.radialXLabel.TabIndex = 8;
            this.radialXLabel.Text = "Radial scaling factor:";
            // 
            // colorCombo
            // 
            this.colorCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.colorCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            comboBoxItem3.Text = "As specified";
            comboBoxItem4.Text = "By scenario";
            comboBoxItem5.Text = "By source";
            this.colorCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            comboBoxItem3,
            comboBoxItem4,
            comboBoxItem5});
            this.colorCombo.Location = new System.Drawing.Point(152, 128);
            this.colorCombo.Name = "colorCombo";
            this.colorCombo.Size = new System.Drawing.Size(152, 22);
            this.colorCombo.TabIndex = 11;
            // 
            // colorLabel
            // 
            this.colorLabel.AutoSize = true;
            this.colorLabel.Location = new System.Drawing.Point(6, 131);
            this.colorLabel.Name = "colorLabel";
            this.colorLabel.Size = new System.Drawing.Size(34, 13);
            this.colorLabel.TabIndex = 10;
            this.colorLabel.Text = "Color:";
            // 
            // resetButt
            // 
            this.resetButt.BackColor = System.Drawing.SystemColors.ControlLight;
            this.resetButt.Image = global::TT.Plugins.Properties.Resources.winreset;
            this.resetButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.resetButt.Location = new System.Drawing.Point(10, 4);
            this.resetButt.Margin = new System.Windows.Forms.Padding(0);
            this.resetButt.Name = "resetButt";
            this.resetButt.Size = new System.Drawing.Size(25, 25);
            this.resetButt.TabIndex = 12;
            toolTipItem1.Text = "Reset settings to that of the original import";
            toolTipInfo2.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] {
            toolTipItem1});
            this.toolTipManager1.SetToolTip(this.resetButt, toolTipInfo2);
            this.resetButt.UseVisualStyleBackColor = false;
            this.resetButt.Click += new System.EventHandler(this.resetButt_Click);
            // 
            // typeButt
            // 
            this.typeButt.BackColor = System.Drawing.SystemColors.ControlLight;
            this.typeButt.Image = global::TT.Plugins.Properties.Resources.winapplytypeoff;
            this.typeButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.typeButt.Location = new System.Drawing.Point(40, 4);
            this.typeButt.Margin = new System.Windows.Forms.Padding(0);
            this.typeButt.Name = "typeButt";
            this.typeButt.Size = new System.Drawing.Size(25, 25);
            this.typeButt.TabIndex = 13;
            toolTipItem2.Text = "If toggled ON, settings will be applied to all \'E1,E2,E3 strain ellipsoid\' attrib" +
    "utes in the scenario upon Apply/OK";
            toolTipInfo1.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] {
            toolTipItem2});
            this.toolTipManager1.SetToolTip(this.typeButt, toolTipInfo1);
            this.typeButt.UseVisualStyleBackColor = false;
            this.typeButt.Click += new System.EventHandler(this.typeButt_Click);
            // 
            // StrainStyleSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.typeButt);
            this.Controls.Add(this.resetButt);
            this.Controls.Add(this.colorCombo);
            this.Controls.Add(this.colorLabel);
            this.Controls.Add(this.scalingText);
            this.Controls.Add(this.radialXLabel);
            this.Controls.Add(this.exagText);
            this.Controls.Add(this.lengthXLabel);
            this.Controls.Add(this.symbolCombo);
            this.Controls.Add(this.symbolLabel);
            this.Name = "StrainStyleSettingsControl";
            this.Size = new System.Drawing.Size(320, 160);
            ((System.ComponentModel.ISupportInitialize)(this.toolTipManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label symbolLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox symbolCombo;
        private System.Windows.Forms.Label lengthXLabel;
        private Slb.Ocean.Petrel.UI.Controls.UnitTextBox exagText;
        private Slb.Ocean.Petrel.UI.Controls.UnitTextBox scalingText;
        private System.Windows.Forms.Label radialXLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox colorCombo;
        private System.Windows.Forms.Label colorLabel;
        private Slb.Ocean.Petrel.UI.Controls.BasicButton resetButt;
        private Slb.Ocean.Petrel.UI.Controls.BasicButton typeButt;
        private Slb.Ocean.Petrel.UI.Controls.ToolTipManager toolTipManager1;
    }
}
