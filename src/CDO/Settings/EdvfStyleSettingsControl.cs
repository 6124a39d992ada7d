/*
 * A WinForms panel that edits the drawing style of one vector field object in the active 3D
 * window. The constructor and every change of active window call LoadSettings, which reads that
 * window's style from the object into the combos and factor boxes. ApplyCallback runs OnApply,
 * which builds a new style from the controls and writes it to the object for the active window.
 * Two toggle buttons, which the click handlers keep from both being on, can extend the same style
 * to matching objects in the scenario or in the parent folder.
 */
namespace TT.CDO.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Slb.Ocean.Core;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.UI.Controls;
    using Plugins.Properties;
    using Util;
    using Slb.Ocean.Petrel;

    public class EdvfStyleSettingsControl : UserControl
    {
        #region attributes
        /// <summary>
        /// The object whose per-window style is read and written. Its refIdx and Parent also choose
        /// which other objects an apply reaches.
        /// </summary>
        private EdVectorFieldDomainObject edvf;

        /// <summary>
        /// Starts false. typeButt_Click and folderButt_Click switch the other flag off, so at most
        /// one of applyType and applyFolder is true after any click.
        /// </summary>
        private bool applyType;
        private bool applyFolder;
        #endregion

        #region forms.attributes
        private Label symbolLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox symbolCombo;
        private Label lengthLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox lengthCombo;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox radialCombo;
        private Label radialLabel;
        private Label lengthXLabel;
        private UnitTextBox lengthXText;
        private UnitTextBox radialXText;
        private Label radialXLabel;
        private Slb.Ocean.Petrel.UI.Controls.ComboBox colorCombo;
        private Label colorLabel;

        private System.ComponentModel.IContainer components = null;
        private BasicButton resetButt;
        private BasicButton typeButt;
        private BasicButton folderButt;
        private ToolTipManager toolTipManager1;
        #endregion

        #region constructor
        /// <summary>
        /// InitializeComponent must run before LoadSettings, because LoadSettings writes into the
        /// combos. The static event subscription is removed in Dispose.
        /// </summary>
        public EdvfStyleSettingsControl(EdVectorFieldDomainObject edvf)
        {
            this.edvf = edvf;
            InitializeComponent();
            PetrelProject.ToggleWindows.ActiveWindowChanged += new EventHandler<ActiveWindowChangedEventArgs>(this.ToggleWindows_ActiveWindowChanged);
            LoadSettings();
        }
        #endregion

        #region events
        /// <summary>
        /// The style is stored per window, so with no 3D window active the whole panel is disabled
        /// and the controls keep their old values.
        /// </summary>
        private void LoadSettings()
        {
            Window3D w3d = PetrelProject.ToggleWindows.Active as Window3D;
            if (w3d != null)
            {
                this.Enabled = true;
                EdvfAttrStyle style = this.edvf.GetStyle(w3d);
                UpdateUIFromSettings(style);
            }
            else
            {
                this.Enabled = false;
                return;
            }
        }

        private void UpdateUIFromSettings(EdvfAttrStyle style)
        {
            // tetrahedron has no entry in the list, but is still supported in terms of rendering
            // so don't overwrite it, but show it as entry 1
            int symbol = (style.Symbol == 7) ? 1 : style.Symbol;

            this.symbolCombo.SelectedIndex = symbol;
            this.lengthCombo.SelectedIndex = style.ScaleMode;
            this.lengthXText.Value = (double)style.ScaleValue;
            this.radialCombo.SelectedIndex = style.RadScaleMode;
            this.radialXText.Value = (double)style.RadScaleValue;
            this.colorCombo.SelectedIndex = style.ColorMode;
            // Indices 1 and 3 are Disc and Square in symbolCombo's item list, so length scaling is
            // greyed out for them. A stored 7 is shown as 1, so it greys out too.
            EnableLengthControls(this.symbolCombo.SelectedIndex != 1 && this.symbolCombo.SelectedIndex != 3);
        }

        /// <summary>
        /// The combo indices are stored directly as the integer style codes, so the order of items
        /// in InitializeComponent defines those codes. With no 3D window active nothing is written.
        /// </summary>
        private bool OnApply()
        {
            Window3D w3d = PetrelProject.ToggleWindows.Active as Window3D;
            if (w3d != null)
            {
                string viewDroid = w3d.Droid.ToString();

                // assign settings
                EdvfAttrStyle style = new EdvfAttrStyle();
                style.Symbol = this.symbolCombo.SelectedIndex;
                style.ScaleMode = this.lengthCombo.SelectedIndex;
                style.ScaleValue = (float)this.lengthXText.Value;
                style.RadScaleMode = this.radialCombo.SelectedIndex;
                style.RadScaleValue = (float)this.radialXText.Value;
                style.ColorMode = this.colorCombo.SelectedIndex;
                this.edvf.SetStyle(style, w3d);
                this.edvf.OnChanged();

                #region also apply to other objects
                // Because of the else-if, applyType takes precedence. With both flags off the list
                // stays empty and only edvf changes.
                List<IIdentifiable> objs = new List<IIdentifiable>();
                // same type/refidx in scenario
                if (this.applyType)
                {
                    EdScenarioDomainObject scen = edvf.GetEdRun().GetEdScenario();
                    scen.GetEdObjects(objs, delegate(IIdentifiable check)
                    {
                        EdVectorFieldDomainObject edvf2 = check as EdVectorFieldDomainObject;
                        // Match objects anywhere in the run's scenario that share this object's
                        // refIdx.
                        return edvf2 != null && edvf2.refIdx == this.edvf.refIdx;
                    });
                }
                // everything in folder with type checked again
                else if (this.applyFolder)
                {
                    this.edvf.Parent.GetEdObjects(objs, delegate(IIdentifiable check)
                    {
                        EdVectorFieldDomainObject edvf2 = check as EdVectorFieldDomainObject;
                        // Match any vector field in the parent folder whose refIdx is not -1,
                        // whatever its type.
                        return edvf2 != null && edvf2.refIdx != -1;
                    });
                }
                foreach (IIdentifiable iid in objs)
                {
                    EdVectorFieldDomainObject edvf2 = iid as EdVectorFieldDomainObject;
                    // Each target gets its own result of style.Clone() rather than the instance
                    // just given to edvf.
                    edvf2.SetStyle(style.Clone() as EdvfAttrStyle, w3d);
                    edvf2.OnChanged();
                }
                #endregion
            }
            // Returns true on every path, even when nothing was applied.
            return true;
        }

        private void EnableLengthControls(bool enable)
        {
            this.lengthLabel.Enabled = enable;
            this.lengthCombo.Enabled = enable;
            this.lengthXLabel.Enabled = enable;
            this.lengthXText.Enabled = enable;
        }
        #endregion

        #region form events
        private void ToggleWindows_ActiveWindowChanged(object sender, ActiveWindowChangedEventArgs e)
        {
            LoadSettings();
        }

        public void ApplyCallback(object sender, CancelEventArgs e)
        {
            // OnApply always returns true, so Cancel is always set to false.
            e.Cancel = !OnApply();
        }

        private void symbolCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableLengthControls(this.symbolCombo.SelectedIndex != 1 && this.symbolCombo.SelectedIndex != 3);
        }
        #endregion

        #region component
        protected override void Dispose(bool disposing)
        {
            // This removes the handler added in the constructor. Delegate equality compares target
            // and method, so a new delegate instance matches the subscribed one.
            PetrelProject.ToggleWindows.ActiveWindowChanged -= new EventHandler<ActiveWindowChangedEventArgs>(this.ToggleWindows_ActiveWindowChanged);
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region ui.reset
        private void resetButt_Click(object sender, EventArgs e)
        {
            // Passes null in place of a window. The result only refills the controls, and nothing
            // is stored until the next apply.
            EdvfAttrStyle style = this.edvf.GetStyle(null);
            UpdateUIFromSettings(style);
        }
        #endregion

        #region ui.typeapply
        private void typeButt_Click(object sender, EventArgs e)
        {
            applyType = !applyType;
            if (applyType)
                this.typeButt.Image = Resources.winapplytypeon;
            else
                this.typeButt.Image = Resources.winapplytypeoff;
            // Example: with the folder flag on, clicking type sets applyType true.
            // folderButt_Click then flips applyFolder to false, and its own check fails, so the
            // recursion stops after one step.
            if (applyType && applyFolder)
                this.folderButt_Click(folderButt, null);
        }
        private void folderButt_Click(object sender, EventArgs e)
        {
            applyFolder = !applyFolder;
            if (applyFolder)
                this.folderButt.Image = Resources.winapplyfolderon;
            else
                this.folderButt.Image = Resources.winapplyfolderoff;
            if (applyType && applyFolder)
                this.typeButt_Click(typeButt, null);
        }
        #endregion
        #region form.component
        /// <summary>
        /// Designer layout. The item order of each combo matters because OnApply and
        /// UpdateUIFromSettings treat positions as style codes: Symbol 0 to 6, ScaleMode and
        /// RadScaleMode 0 to 2, ColorMode 0 to 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.symbolLabel = new System.Windows.Forms.Label();
            this.symbolCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.lengthLabel = new System.Windows.Forms.Label();
            this.lengthCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.radialCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.radialLabel = new System.Windows.Forms.Label();
            this.lengthXLabel = new System.Windows.Forms.Label();
            this.lengthXText = new Slb.Ocean.Petrel.UI.Controls.UnitTextBox();
            this.radialXText = new Slb.Ocean.Petrel.UI.Controls.UnitTextBox();
            this.radialXLabel = new System.Windows.Forms.Label();
            this.colorCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
            this.colorLabel = new System.Windows.Forms.Label();
            this.resetButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
            this.typeButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
            this.folderButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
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
            this.symbolCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Arrow (aspect-sensitive)"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Disc"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Tube (aspect-sensitive)"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Square"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Double-Arrow (strain)"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Double-Arrow (stress)"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Double-Tube")});
            this.symbolCombo.Location = new System.Drawing.Point(93, 44);
            this.symbolCombo.Name = "symbolCombo";
            this.symbolCombo.Size = new System.Drawing.Size(151, 22);
            this.symbolCombo.TabIndex = 1;
            this.symbolCombo.SelectedIndexChanged += new System.EventHandler(this.symbolCombo_SelectedIndexChanged);
            // 
            // lengthLabel
            // 
            this.lengthLabel.AutoSize = true;
            this.lengthLabel.Location = new System.Drawing.Point(6, 75);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(79, 13);
            this.lengthLabel.TabIndex = 2;
            this.lengthLabel.Text = "Length scaling:";
            // 
            // lengthCombo
            // 
            this.lengthCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lengthCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            this.lengthCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Fixed size"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Magnitude"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("LOG(magnitude)")});
            this.lengthCombo.Location = new System.Drawing.Point(93, 72);
            this.lengthCombo.Name = "lengthCombo";
            this.lengthCombo.Size = new System.Drawing.Size(151, 22);
            this.lengthCombo.TabIndex = 3;
            // 
            // radialCombo
            // 
            this.radialCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.radialCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            this.radialCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Fixed size"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("Magnitude"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("LOG(magnitude)")});
            this.radialCombo.Location = new System.Drawing.Point(93, 100);
            this.radialCombo.Name = "radialCombo";
            this.radialCombo.Size = new System.Drawing.Size(151, 22);
            this.radialCombo.TabIndex = 5;
            // 
            // radialLabel
            // 
            this.radialLabel.AutoSize = true;
            this.radialLabel.Location = new System.Drawing.Point(6, 103);
            this.radialLabel.Name = "radialLabel";
            this.radialLabel.Size = new System.Drawing.Size(76, 13);
            this.radialLabel.TabIndex = 4;
            this.radialLabel.Text = "Radial scaling:";
            // 
            // lengthXLabel
            // 
            this.lengthXLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lengthXLabel.AutoSize = true;
            this.lengthXLabel.Location = new System.Drawing.Point(254, 75);
            this.lengthXLabel.Name = "lengthXLabel";
            this.lengthXLabel.Size = new System.Drawing.Size(45, 13);
            this.lengthXLabel.TabIndex = 6;
            this.lengthXLabel.Text = "x Factor";
            // 
            // lengthXText
            // 
            this.lengthXText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lengthXText.Location = new System.Drawing.Point(305, 72);
            this.lengthXText.Name = "lengthXText";
            this.lengthXText.Size = new System.Drawing.Size(66, 20);
            this.lengthXText.TabIndex = 7;
            // 
            // radialXText
            // 
            this.radialXText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radialXText.Location = new System.Drawing.Point(305, 100);
            this.radialXText.Name = "radialXText";
            this.radialXText.Size = new System.Drawing.Size(66, 20);
            this.radialXText.TabIndex = 9;
            // 
            // radialXLabel
            // 
            this.radialXLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radialXLabel.AutoSize = true;
            this.radialXLabel.Location = new System.Drawing.Point(254, 103);
            this.radialXLabel.Name = "radialXLabel";
            this.radialXLabel.Size = new System.Drawing.Size(45, 13);
            this.radialXLabel.TabIndex = 8;
            this.radialXLabel.Text = "x Factor";
            // 
            // colorCombo
            // 
            this.colorCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.colorCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
            this.colorCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("As specified"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("By scenario"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("By source"),
            new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem("By magnitude")});
            this.colorCombo.Location = new System.Drawing.Point(93, 128);
            this.colorCombo.Name = "colorCombo";
            this.colorCombo.Size = new System.Drawing.Size(151, 22);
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
            this.toolTipManager1.SetToolTip(this.resetButt, new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] {
            new Slb.Ocean.Petrel.UI.Controls.ToolTipItem("Reset settings to that of the original import")}));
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
            this.toolTipManager1.SetToolTip(this.typeButt, new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] {
            new Slb.Ocean.Petrel.UI.Controls.ToolTipItem("If toggled ON, settings will be applied to all vector field objects of the same type i" +
                        "n the scenario upon Apply/OK")}));
            this.typeButt.UseVisualStyleBackColor = false;
            this.typeButt.Click += new System.EventHandler(this.typeButt_Click);
            // 
            // folderButt
            // 
            this.folderButt.BackColor = System.Drawing.SystemColors.ControlLight;
            this.folderButt.Image = global::TT.Plugins.Properties.Resources.winapplyfolderoff;
            this.folderButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.folderButt.Location = new System.Drawing.Point(70, 4);
            this.folderButt.Margin = new System.Windows.Forms.Padding(0);
            this.folderButt.Name = "folderButt";
            this.folderButt.Size = new System.Drawing.Size(25, 25);
            this.folderButt.TabIndex = 14;
            this.toolTipManager1.SetToolTip(this.folderButt, new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] {
            new Slb.Ocean.Petrel.UI.Controls.ToolTipItem("If toggled ON, settings will be applied to all vector field objects in the folder up" +
                        "on Apply/OK")}));
            this.folderButt.UseVisualStyleBackColor = false;
            this.folderButt.Click += new System.EventHandler(this.folderButt_Click);
            // 
            // EdvfStyleSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.folderButt);
            this.Controls.Add(this.typeButt);
            this.Controls.Add(this.resetButt);
            this.Controls.Add(this.colorCombo);
            this.Controls.Add(this.colorLabel);
            this.Controls.Add(this.radialXText);
            this.Controls.Add(this.radialXLabel);
            this.Controls.Add(this.lengthXText);
            this.Controls.Add(this.lengthXLabel);
            this.Controls.Add(this.radialCombo);
            this.Controls.Add(this.radialLabel);
            this.Controls.Add(this.lengthCombo);
            this.Controls.Add(this.lengthLabel);
            this.Controls.Add(this.symbolCombo);
            this.Controls.Add(this.symbolLabel);
            this.Name = "EdvfStyleSettingsControl";
            this.Size = new System.Drawing.Size(391, 160);
            ((System.ComponentModel.ISupportInitialize)(this.toolTipManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
