namespace TT.Plugins.Export.Wizard
{
    partial class GeneralWizPage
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralWizPage));
            this.fileRadio = new System.Windows.Forms.RadioButton();
            this.serverRadio = new System.Windows.Forms.RadioButton();
            this.destPanel = new System.Windows.Forms.Panel();
            this.destInfoButt = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // fileRadio
            // 
            this.fileRadio.Appearance = System.Windows.Forms.Appearance.Button;
            this.fileRadio.Location = new System.Drawing.Point(173, 14);
            this.fileRadio.Name = "fileRadio";
            this.fileRadio.Size = new System.Drawing.Size(50, 20);
            this.fileRadio.TabIndex = 47;
            this.fileRadio.TabStop = true;
            this.fileRadio.Text = "File";
            this.fileRadio.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.fileRadio.UseVisualStyleBackColor = true;
            this.fileRadio.Click += new System.EventHandler(this.destRadio_CheckedChanged);
            // 
            // serverRadio
            // 
            this.serverRadio.Appearance = System.Windows.Forms.Appearance.Button;
            this.serverRadio.Location = new System.Drawing.Point(118, 14);
            this.serverRadio.Name = "serverRadio";
            this.serverRadio.Size = new System.Drawing.Size(50, 20);
            this.serverRadio.TabIndex = 46;
            this.serverRadio.TabStop = true;
            this.serverRadio.Text = "Server";
            this.serverRadio.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.serverRadio.UseVisualStyleBackColor = true;
            this.serverRadio.Click += new System.EventHandler(this.destRadio_CheckedChanged);
            // 
            // destPanel
            // 
            this.destPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.destPanel.BackColor = System.Drawing.SystemColors.Control;
            this.destPanel.Location = new System.Drawing.Point(15, 45);
            this.destPanel.Name = "destPanel";
            this.destPanel.Size = new System.Drawing.Size(284, 169);
            this.destPanel.TabIndex = 45;
            // 
            // destInfoButt
            // 
            this.destInfoButt.FlatAppearance.BorderSize = 0;
            this.destInfoButt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.destInfoButt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.destInfoButt.Image = ((System.Drawing.Image)(resources.GetObject("destInfoButt.Image")));
            this.destInfoButt.Location = new System.Drawing.Point(230, 14);
            this.destInfoButt.Name = "destInfoButt";
            this.destInfoButt.Size = new System.Drawing.Size(20, 20);
            this.destInfoButt.TabIndex = 44;
            this.toolTip.SetToolTip(this.destInfoButt, resources.GetString("destInfoButt.ToolTip"));
            this.destInfoButt.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(94, 13);
            this.label1.TabIndex = 48;
            this.label1.Text = "Export destination:";
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 0;
            this.toolTip.AutoPopDelay = 30000;
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.UseAnimation = false;
            this.toolTip.UseFading = false;
            // 
            // GeneralWizPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fileRadio);
            this.Controls.Add(this.serverRadio);
            this.Controls.Add(this.destPanel);
            this.Controls.Add(this.destInfoButt);
            this.Name = "GeneralWizPage";
            this.ParentChanged += new System.EventHandler(this.GeneralWizPage_ParentChanged);
            this.Controls.SetChildIndex(this.optionsTab, 0);
            this.Controls.SetChildIndex(this.destInfoButt, 0);
            this.Controls.SetChildIndex(this.destPanel, 0);
            this.Controls.SetChildIndex(this.serverRadio, 0);
            this.Controls.SetChildIndex(this.fileRadio, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton fileRadio;
        private System.Windows.Forms.RadioButton serverRadio;
        private System.Windows.Forms.Panel destPanel;
        private System.Windows.Forms.Button destInfoButt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
