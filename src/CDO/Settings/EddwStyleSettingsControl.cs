/*
 * Edits how a well-path domain object is drawn in the active 3D window: whether lines show, their
 * width and pattern, and whether points show and their size. The constructor loads the object's
 * style for the active Window3D and reloads it whenever the active window changes. The control is
 * disabled while no 3D window is active. Apply builds a new style from the combo indices and
 * stores it for that window. It can also push the style to same-type well paths in the scenario or
 * to all well paths in the parent folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TT.Plugins.Properties;
using TT.Util;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Visualization3D;

namespace TT.CDO.Settings {
	public class EddwStyleSettingsControl : UserControl {
		private EdWellPathDomainObject eddw;

		/// <summary>
		/// The two button handlers keep applyType and applyFolder from both being on.
		/// </summary>
		bool applyType = false;
		bool applyFolder = false;
		/// <summary>
		/// True only while OnApply raises the edited object's change notification.
		/// </summary>
		bool changing = false;

		private System.Windows.Forms.Label lineWidthText;
		private Slb.Ocean.Petrel.UI.Controls.BasicButton resetButt;
		private Slb.Ocean.Petrel.UI.Controls.BasicButton typeButt;
		private Slb.Ocean.Petrel.UI.Controls.BasicButton folderButt;
		private Slb.Ocean.Petrel.UI.Controls.ToolTipManager toolTipManager1;
		private Slb.Ocean.Petrel.UI.Controls.ComboBox lineWidthCombo;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox lineShowCheck;
		private Slb.Ocean.Petrel.UI.Controls.ComboBox lineStyleCombo;
		private System.Windows.Forms.Label lineStyleText;
		private System.Windows.Forms.CheckBox pointsShowCheck;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private Slb.Ocean.Petrel.UI.Controls.ComboBox pointsSizeCombo;
		private System.Windows.Forms.Label pointsSizeLabel;
		private System.ComponentModel.IContainer components = null;

		public EddwStyleSettingsControl(EdWellPathDomainObject eddw) {
			this.eddw = eddw;
			InitializeComponent();

			// Dispose removes this subscription. Delegate equality makes the new delegate instance
			// there match this one.
			PetrelProject.ToggleWindows.ActiveWindowChanged += new EventHandler<ActiveWindowChangedEventArgs>(ToggleWindows_ActiveWindowChanged);
			LoadSettings();
		}

		private void LoadSettings() {
			Window3D active = PetrelProject.ToggleWindows.Active as Window3D;
			if (active != null) {
				Enabled = true;

				EdWellPathStyle style = eddw.GetStyle(active);
				UpdateUIFromSettings(style);
			}
			else {
				Enabled = false;
			}
		}

		private void UpdateUIFromSettings(EdWellPathStyle style) {
			// Combo indices are zero-based and sizes start at 1, so a width of 3 selects index 2.
			// OnApply adds the 1 back. LineStyle is used as the index directly.
			lineWidthCombo.SelectedIndex = style.LineWidth - 1;
			lineStyleCombo.SelectedIndex = style.LineStyle;
			lineShowCheck.Checked = style.ShowLines;
			// Called by hand because setting Checked to its current value raises no
			// CheckedChanged, so the dependent controls' enabled state could go stale.
			lineShowCheck_CheckedChanged(lineShowCheck, null);

			pointsSizeCombo.SelectedIndex = style.PointSize-1;
			pointsShowCheck.Checked = style.ShowPoints;
			pointsShowCheck_CheckedChanged(pointsShowCheck, null);
		}

		private bool OnApply() {
			Window3D active = PetrelProject.ToggleWindows.Active as Window3D;
			if (active != null) {
				string droidStr = active.Droid.ToString();

				EdWellPathStyle style = new EdWellPathStyle();
				style.ShowLines = lineShowCheck.Checked;
				style.LineWidth = lineWidthCombo.SelectedIndex + 1;
				style.LineStyle = lineStyleCombo.SelectedIndex;
				style.ShowPoints = pointsShowCheck.Checked;
				style.PointSize = pointsSizeCombo.SelectedIndex + 1;
				eddw.SetStyle(style, active);

				changing = true;
				eddw.OnChanged();
				changing = false;

				List<IIdentifiable> objs = new List<IIdentifiable>();
				if (applyType) {
					EdScenarioDomainObject scenario = eddw.Parent.GetEdScenario();
					// Gathers the scenario's well paths whose Type equals this object's Type.
					scenario.GetEdObjects(objs, (IIdentifiable check) => {
						EdWellPathDomainObject eddw2 = check as EdWellPathDomainObject;
						return (eddw2 != null && eddw2.Type == eddw.Type);
					});
				}
				else if (applyFolder) {
					// With no filter, any non-well-path items returned are dropped by the cast
					// check in the loop.
					eddw.Parent.GetEdObjects(objs, null);
				}

				foreach (IIdentifiable obj in objs) {
					EdWellPathDomainObject eddwp = obj as EdWellPathDomainObject;
					if (eddwp == null) continue;
					// Each target gets the result of style.Clone(), not the instance already set
					// on eddw.
					eddwp.SetStyle(style.Clone() as EdWellPathStyle, active);
					eddwp.OnChanged();
				}
			}

			// Always true, so Apply is never cancelled here.
			return true;
		}

		void ToggleWindows_ActiveWindowChanged(object sender, ActiveWindowChangedEventArgs e) {
			LoadSettings();
		}

		public void ApplyCallback(object sender, CancelEventArgs e) {
			e.Cancel = !OnApply();
		}

		protected override void Dispose(bool disposing) {
			PetrelProject.ToggleWindows.ActiveWindowChanged -= new EventHandler<ActiveWindowChangedEventArgs>(ToggleWindows_ActiveWindowChanged);
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void resetButt_Click(object sender, EventArgs e) {
			// Only the UI is reset to a default-constructed style; nothing is stored until Apply.
			UpdateUIFromSettings(new EdWellPathStyle());
		}

		private void typeButt_Click(object sender, EventArgs e) {
			applyType = !applyType;
			if (applyType)
				typeButt.Image = Resources.winapplytypeon;
			else
				typeButt.Image = Resources.winapplytypeoff;
			// Turning type on while folder is on calls the folder handler, which switches folder
			// off. The nested call stops because the two flags are no longer both set.
			if (applyType && applyFolder)
				folderButt_Click(folderButt, null);
		}

		private void folderButt_Click(object sender, EventArgs e) {
			applyFolder = !applyFolder;
			if (applyFolder)
				folderButt.Image = Resources.winapplyfolderon;
			else
				folderButt.Image = Resources.winapplyfolderoff;
			if (applyType && applyFolder)
				typeButt_Click(typeButt, null);
		}

		private void lineShowCheck_CheckedChanged(object sender, EventArgs e) {
			lineWidthText.Enabled = lineShowCheck.Checked;
			lineWidthCombo.Enabled = lineShowCheck.Checked;
			lineStyleText.Enabled = lineShowCheck.Checked;
			lineStyleCombo.Enabled = lineShowCheck.Checked;
		}

		private void pointsShowCheck_CheckedChanged(object sender, EventArgs e) {
			pointsSizeLabel.Enabled = pointsShowCheck.Checked;
			pointsSizeCombo.Enabled = pointsShowCheck.Checked;
		}

		/// <summary>
		/// Provides ten width items, four line patterns and ten point sizes, matching the
		/// index-plus-one mapping used by load and apply.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			Slb.Ocean.Petrel.UI.Controls.ToolTipInfo toolTipInfo1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo();
			Slb.Ocean.Petrel.UI.Controls.ToolTipItem toolTipItem1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipItem();
			Slb.Ocean.Petrel.UI.Controls.ToolTipInfo toolTipInfo2 = new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo();
			Slb.Ocean.Petrel.UI.Controls.ToolTipItem toolTipItem2 = new Slb.Ocean.Petrel.UI.Controls.ToolTipItem();
			Slb.Ocean.Petrel.UI.Controls.ToolTipInfo toolTipInfo3 = new Slb.Ocean.Petrel.UI.Controls.ToolTipInfo();
			Slb.Ocean.Petrel.UI.Controls.ToolTipItem toolTipItem3 = new Slb.Ocean.Petrel.UI.Controls.ToolTipItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem1 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem2 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem3 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem4 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem5 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem6 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem7 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem8 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem9 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem10 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem11 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem12 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem13 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem14 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem15 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem16 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem17 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem18 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem19 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem20 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem21 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem22 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem23 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			Slb.Ocean.Petrel.UI.Controls.ComboBoxItem comboBoxItem24 = new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem();
			this.lineWidthText = new System.Windows.Forms.Label();
			this.resetButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
			this.typeButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
			this.folderButt = new Slb.Ocean.Petrel.UI.Controls.BasicButton();
			this.toolTipManager1 = new Slb.Ocean.Petrel.UI.Controls.ToolTipManager(this.components);
			this.lineWidthCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.lineShowCheck = new System.Windows.Forms.CheckBox();
			this.lineStyleCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
			this.lineStyleText = new System.Windows.Forms.Label();
			this.pointsShowCheck = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.pointsSizeCombo = new Slb.Ocean.Petrel.UI.Controls.ComboBox();
			this.pointsSizeLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.toolTipManager1)).BeginInit();
			this.SuspendLayout();
			//
			// lineWidthText
			//
			this.lineWidthText.AutoSize = true;
			this.lineWidthText.Location = new System.Drawing.Point(131, 66);
			this.lineWidthText.Name = "lineWidthText";
			this.lineWidthText.Size = new System.Drawing.Size(38, 13);
			this.lineWidthText.TabIndex = 0;
			this.lineWidthText.Text = "Width:";
			//
			// resetButt
			//
			this.resetButt.BackColor = System.Drawing.SystemColors.ControlLight;
			this.resetButt.Image = Resources.winreset;
			this.resetButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.resetButt.Location = new System.Drawing.Point(10, 4);
			this.resetButt.Margin = new System.Windows.Forms.Padding(0);
			this.resetButt.Name = "resetButt";
			this.resetButt.Size = new System.Drawing.Size(25, 25);
			this.resetButt.TabIndex = 12;
			toolTipItem1.Text = "Reset settings to the defaults";
			toolTipInfo1.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] { toolTipItem1 });
			this.toolTipManager1.SetToolTip(this.resetButt, toolTipInfo1);
			this.resetButt.UseVisualStyleBackColor = false;
			this.resetButt.Click += new System.EventHandler(this.resetButt_Click);
			//
			// typeButt
			//
			this.typeButt.BackColor = System.Drawing.SystemColors.ControlLight;
			this.typeButt.Image = Resources.winapplytypeoff;
			this.typeButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.typeButt.Location = new System.Drawing.Point(40, 4);
			this.typeButt.Margin = new System.Windows.Forms.Padding(0);
			this.typeButt.Name = "typeButt";
			this.typeButt.Size = new System.Drawing.Size(25, 25);
			this.typeButt.TabIndex = 13;
			toolTipItem2.Text = "If toggled ON, settings will be applied to all well path objects of the same type in the scenario upon Apply/OK";
			toolTipInfo2.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] { toolTipItem2 });
			this.toolTipManager1.SetToolTip(this.typeButt, toolTipInfo2);
			this.typeButt.UseVisualStyleBackColor = false;
			this.typeButt.Click += new System.EventHandler(this.typeButt_Click);
			//
			// folderButt
			//
			this.folderButt.BackColor = System.Drawing.SystemColors.ControlLight;
			this.folderButt.Image = Resources.winapplyfolderoff;
			this.folderButt.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.folderButt.Location = new System.Drawing.Point(70, 4);
			this.folderButt.Margin = new System.Windows.Forms.Padding(0);
			this.folderButt.Name = "folderButt";
			this.folderButt.Size = new System.Drawing.Size(25, 25);
			this.folderButt.TabIndex = 14;
			toolTipItem3.Text = "If toggled ON, settings will be applied to all well path objects in the folder upon Apply/OK";
			toolTipInfo3.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ToolTipItemBase[] { toolTipItem3 });
			this.toolTipManager1.SetToolTip(this.folderButt, toolTipInfo3);
			this.folderButt.UseVisualStyleBackColor = false;
			this.folderButt.Click += new System.EventHandler(this.folderButt_Click);
			//
			// lineWidthCombo
			//
			this.lineWidthCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lineWidthCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
			comboBoxItem1.Image = Resources.linesize1;
			comboBoxItem1.Text = "1";
			comboBoxItem2.Image = Resources.linesize2;
			comboBoxItem2.Text = "2";
			comboBoxItem3.Image = Resources.linesize3;
			comboBoxItem3.Text = "3";
			comboBoxItem4.Image = Resources.linesize4;
			comboBoxItem4.Text = "4";
			comboBoxItem5.Image = Resources.linesize5;
			comboBoxItem5.Text = "5";
			comboBoxItem6.Image = Resources.linesize6;
			comboBoxItem6.Text = "6";
			comboBoxItem7.Image = Resources.linesize7;
			comboBoxItem7.Text = "7";
			comboBoxItem8.Image = Resources.linesize8;
			comboBoxItem8.Text = "8";
			comboBoxItem9.Image = Resources.linesize9;
			comboBoxItem9.Text = "9";
			comboBoxItem10.Image = Resources.linesize10;
			comboBoxItem10.Text = "10";
			this.lineWidthCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
				comboBoxItem1, comboBoxItem2, comboBoxItem3, comboBoxItem4, comboBoxItem5,
				comboBoxItem6, comboBoxItem7, comboBoxItem8, comboBoxItem9, comboBoxItem10 });
			this.lineWidthCombo.Location = new System.Drawing.Point(172, 63);
			this.lineWidthCombo.Margin = new System.Windows.Forms.Padding(0);
			this.lineWidthCombo.Name = "lineWidthCombo";
			this.lineWidthCombo.Size = new System.Drawing.Size(138, 22);
			this.lineWidthCombo.TabIndex = 15;
			//
			// label8
			//
			this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label8.Location = new System.Drawing.Point(43, 48);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(268, 2);
			this.label8.TabIndex = 247;
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 41);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(27, 13);
			this.label1.TabIndex = 248;
			this.label1.Text = "Line";
			//
			// lineShowCheck
			//
			this.lineShowCheck.AutoSize = true;
			this.lineShowCheck.Checked = true;
			this.lineShowCheck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.lineShowCheck.Location = new System.Drawing.Point(21, 63);
			this.lineShowCheck.Name = "lineShowCheck";
			this.lineShowCheck.Size = new System.Drawing.Size(53, 17);
			this.lineShowCheck.TabIndex = 249;
			this.lineShowCheck.Text = "Show";
			this.lineShowCheck.UseVisualStyleBackColor = true;
			this.lineShowCheck.CheckedChanged += new System.EventHandler(this.lineShowCheck_CheckedChanged);
			//
			// lineStyleCombo
			//
			this.lineStyleCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lineStyleCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
			comboBoxItem11.Image = Resources.linestyle1;
			comboBoxItem12.Image = Resources.linestyle2;
			comboBoxItem13.Image = Resources.linestyle3;
			comboBoxItem14.Image = Resources.linestyle4;
			this.lineStyleCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
				comboBoxItem11, comboBoxItem12, comboBoxItem13, comboBoxItem14 });
			this.lineStyleCombo.Location = new System.Drawing.Point(172, 91);
			this.lineStyleCombo.Margin = new System.Windows.Forms.Padding(0);
			this.lineStyleCombo.Name = "lineStyleCombo";
			this.lineStyleCombo.Size = new System.Drawing.Size(138, 22);
			this.lineStyleCombo.TabIndex = 251;
			//
			// lineStyleText
			//
			this.lineStyleText.AutoSize = true;
			this.lineStyleText.Location = new System.Drawing.Point(131, 94);
			this.lineStyleText.Name = "lineStyleText";
			this.lineStyleText.Size = new System.Drawing.Size(33, 13);
			this.lineStyleText.TabIndex = 250;
			this.lineStyleText.Text = "Style:";
			//
			// pointsShowCheck
			//
			this.pointsShowCheck.AutoSize = true;
			this.pointsShowCheck.Checked = true;
			this.pointsShowCheck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.pointsShowCheck.Location = new System.Drawing.Point(20, 138);
			this.pointsShowCheck.Name = "pointsShowCheck";
			this.pointsShowCheck.Size = new System.Drawing.Size(53, 17);
			this.pointsShowCheck.TabIndex = 256;
			this.pointsShowCheck.Text = "Show";
			this.pointsShowCheck.UseVisualStyleBackColor = true;
			this.pointsShowCheck.CheckedChanged += new System.EventHandler(this.pointsShowCheck_CheckedChanged);
			//
			// label2
			//
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 116);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 13);
			this.label2.TabIndex = 255;
			this.label2.Text = "Points";
			//
			// label3
			//
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(42, 123);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(268, 2);
			this.label3.TabIndex = 254;
			//
			// pointsSizeCombo
			//
			this.pointsSizeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pointsSizeCombo.DropDownStyle = Slb.Ocean.Petrel.UI.Controls.ComboBoxStyle.DropDownList;
			comboBoxItem15.Text = "1";
			comboBoxItem16.Text = "2";
			comboBoxItem17.Text = "3";
			comboBoxItem18.Text = "4";
			comboBoxItem19.Text = "5";
			comboBoxItem20.Text = "6";
			comboBoxItem21.Text = "7";
			comboBoxItem22.Text = "8";
			comboBoxItem23.Text = "9";
			comboBoxItem24.Text = "10";
			this.pointsSizeCombo.Items.AddRange(new Slb.Ocean.Petrel.UI.Controls.ComboBoxItem[] {
				comboBoxItem15, comboBoxItem16, comboBoxItem17, comboBoxItem18, comboBoxItem19,
				comboBoxItem20, comboBoxItem21, comboBoxItem22, comboBoxItem23, comboBoxItem24 });
			this.pointsSizeCombo.Location = new System.Drawing.Point(171, 138);
			this.pointsSizeCombo.Margin = new System.Windows.Forms.Padding(0);
			this.pointsSizeCombo.Name = "pointsSizeCombo";
			this.pointsSizeCombo.Size = new System.Drawing.Size(138, 22);
			this.pointsSizeCombo.TabIndex = 253;
			//
			// pointsSizeLabel
			//
			this.pointsSizeLabel.AutoSize = true;
			this.pointsSizeLabel.Location = new System.Drawing.Point(130, 141);
			this.pointsSizeLabel.Name = "pointsSizeLabel";
			this.pointsSizeLabel.Size = new System.Drawing.Size(30, 13);
			this.pointsSizeLabel.TabIndex = 252;
			this.pointsSizeLabel.Text = "Size:";
			//
			// EddwStyleSettingsControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pointsShowCheck);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pointsSizeCombo);
			this.Controls.Add(this.pointsSizeLabel);
			this.Controls.Add(this.lineStyleCombo);
			this.Controls.Add(this.lineStyleText);
			this.Controls.Add(this.lineShowCheck);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.lineWidthCombo);
			this.Controls.Add(this.folderButt);
			this.Controls.Add(this.typeButt);
			this.Controls.Add(this.resetButt);
			this.Controls.Add(this.lineWidthText);
			this.Name = "EddwStyleSettingsControl";
			this.Size = new System.Drawing.Size(332, 176);
			((System.ComponentModel.ISupportInitialize)(this.toolTipManager1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
