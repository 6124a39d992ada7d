namespace TT.Plugins.Export.Controls {
    partial class HattExportControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (HattExportControl));
            this.selNoneButt = new System.Windows.Forms.Button();
            this.selAllButt = new System.Windows.Forms.Button();
            this.listView = new System.Windows.Forms.ListView();
            this.logHeader = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.destInfoButt = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            base.SuspendLayout();
            this.selNoneButt.Location = new System.Drawing.Point(0xf1, 0x41);
            this.selNoneButt.Name = "selNoneButt";
            this.selNoneButt.Size = new System.Drawing.Size(75, 0x17);
            this.selNoneButt.TabIndex = 5;
            this.selNoneButt.Text = "Select None";
            this.selNoneButt.UseVisualStyleBackColor = true;
            this.selNoneButt.Click += new System.EventHandler(this.select_ButtonClick);
            this.selAllButt.Location = new System.Drawing.Point(0xf1, 0x24);
            this.selAllButt.Name = "selAllButt";
            this.selAllButt.Size = new System.Drawing.Size(75, 0x17);
            this.selAllButt.TabIndex = 4;
            this.selAllButt.Text = "Select All";
            this.selAllButt.UseVisualStyleBackColor = true;
            this.selAllButt.Click += new System.EventHandler(this.select_ButtonClick);
            this.listView.CheckBoxes = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                    this.logHeader});
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(10, 0x24);
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.Size = new System.Drawing.Size(0xe1, 0xb5);
            this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView.TabIndex = 3;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_ItemChecked);
            this.logHeader.Text = "Log";
            this.logHeader.Width = 200;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0xda, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Specify additonal horizon attributes to export:";
            this.destInfoButt.FlatAppearance.BorderSize = 0;
            this.destInfoButt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.destInfoButt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.destInfoButt.Image = (System.Drawing.Image)resources.GetObject("destInfoButt.Image");
            this.destInfoButt.Location = new System.Drawing.Point(0xe3, 8);
            this.destInfoButt.Name = "destInfoButt";
            this.destInfoButt.Size = new System.Drawing.Size(20, 20);
            this.destInfoButt.TabIndex = 0x2e;
            this.toolTip.SetToolTip(this.destInfoButt, "Attributes exported from this list are created\r\nas T7 horizon volume data-types.");
            this.destInfoButt.UseVisualStyleBackColor = true;
            this.toolTip.AutomaticDelay = 0;
            this.toolTip.AutoPopDelay = 0x7530;
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.UseAnimation = false;
            this.toolTip.UseFading = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            base.Controls.Add(this.destInfoButt);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.selNoneButt);
            base.Controls.Add(this.selAllButt);
            base.Controls.Add(this.listView);
            base.Name = "HattExportControl";
            base.Size = new System.Drawing.Size(0x15d, 0xe5);
            base.ParentChanged += new System.EventHandler(this.NameExportControl_ParentChanged);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Button selNoneButt;
        private System.Windows.Forms.Button selAllButt;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader logHeader;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button destInfoButt;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
