namespace ethernetipconfigtool
{
    partial class Form1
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.buttonExit = new System.Windows.Forms.Button();
            this.labelGateway1 = new System.Windows.Forms.Label();
            this.labelNetMask1 = new System.Windows.Forms.Label();
            this.labelIpAddress1 = new System.Windows.Forms.Label();
            this.Gateway1 = new IPAddressControlLib.IPAddressControl();
            this.buttonApply = new System.Windows.Forms.Button();
            this.NetworkMask1 = new IPAddressControlLib.IPAddressControl();
            this.ipAddress1 = new IPAddressControlLib.IPAddressControl();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.listBoxResults = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonExit
            // 
            this.buttonExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExit.Location = new System.Drawing.Point(396, 327);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(76, 23);
            this.buttonExit.TabIndex = 4;
            this.buttonExit.Text = "Exit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // labelGateway1
            // 
            this.labelGateway1.AutoSize = true;
            this.labelGateway1.Location = new System.Drawing.Point(23, 76);
            this.labelGateway1.Name = "labelGateway1";
            this.labelGateway1.Size = new System.Drawing.Size(49, 13);
            this.labelGateway1.TabIndex = 44;
            this.labelGateway1.Text = "Gateway";
            // 
            // labelNetMask1
            // 
            this.labelNetMask1.AutoSize = true;
            this.labelNetMask1.Location = new System.Drawing.Point(23, 50);
            this.labelNetMask1.Name = "labelNetMask1";
            this.labelNetMask1.Size = new System.Drawing.Size(53, 13);
            this.labelNetMask1.TabIndex = 43;
            this.labelNetMask1.Text = "Net Mask";
            // 
            // labelIpAddress1
            // 
            this.labelIpAddress1.AutoSize = true;
            this.labelIpAddress1.Location = new System.Drawing.Point(23, 24);
            this.labelIpAddress1.Name = "labelIpAddress1";
            this.labelIpAddress1.Size = new System.Drawing.Size(58, 13);
            this.labelIpAddress1.TabIndex = 42;
            this.labelIpAddress1.Text = "IP Address";
            // 
            // Gateway1
            // 
            this.Gateway1.AllowInternalTab = false;
            this.Gateway1.AutoHeight = true;
            this.Gateway1.BackColor = System.Drawing.SystemColors.Window;
            this.Gateway1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Gateway1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.Gateway1.Location = new System.Drawing.Point(116, 73);
            this.Gateway1.MinimumSize = new System.Drawing.Size(87, 20);
            this.Gateway1.Name = "Gateway1";
            this.Gateway1.ReadOnly = false;
            this.Gateway1.Size = new System.Drawing.Size(99, 20);
            this.Gateway1.TabIndex = 39;
            this.Gateway1.Text = "192.168.0.1";
            // 
            // buttonApply
            // 
            this.buttonApply.Location = new System.Drawing.Point(26, 100);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(76, 23);
            this.buttonApply.TabIndex = 18;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // NetworkMask1
            // 
            this.NetworkMask1.AllowInternalTab = false;
            this.NetworkMask1.AutoHeight = true;
            this.NetworkMask1.BackColor = System.Drawing.SystemColors.Window;
            this.NetworkMask1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.NetworkMask1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.NetworkMask1.Location = new System.Drawing.Point(116, 47);
            this.NetworkMask1.MinimumSize = new System.Drawing.Size(87, 20);
            this.NetworkMask1.Name = "NetworkMask1";
            this.NetworkMask1.ReadOnly = false;
            this.NetworkMask1.Size = new System.Drawing.Size(99, 20);
            this.NetworkMask1.TabIndex = 38;
            this.NetworkMask1.Text = "255.255.255.0";
            // 
            // ipAddress1
            // 
            this.ipAddress1.AllowInternalTab = false;
            this.ipAddress1.AutoHeight = true;
            this.ipAddress1.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddress1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddress1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipAddress1.Location = new System.Drawing.Point(116, 21);
            this.ipAddress1.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipAddress1.Name = "ipAddress1";
            this.ipAddress1.ReadOnly = false;
            this.ipAddress1.Size = new System.Drawing.Size(99, 20);
            this.ipAddress1.TabIndex = 37;
            this.ipAddress1.Text = "192.168.0.254";
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.Location = new System.Drawing.Point(396, 191);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(76, 23);
            this.buttonSearch.TabIndex = 19;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // listBoxResults
            // 
            this.listBoxResults.FormattingEnabled = true;
            this.listBoxResults.Location = new System.Drawing.Point(12, 12);
            this.listBoxResults.Name = "listBoxResults";
            this.listBoxResults.Size = new System.Drawing.Size(460, 173);
            this.listBoxResults.TabIndex = 38;
            this.listBoxResults.SelectedIndexChanged += new System.EventHandler(this.listBoxResults_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelGateway1);
            this.groupBox1.Controls.Add(this.labelNetMask1);
            this.groupBox1.Controls.Add(this.ipAddress1);
            this.groupBox1.Controls.Add(this.labelIpAddress1);
            this.groupBox1.Controls.Add(this.NetworkMask1);
            this.groupBox1.Controls.Add(this.buttonApply);
            this.groupBox1.Controls.Add(this.Gateway1);
            this.groupBox1.Location = new System.Drawing.Point(12, 201);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(238, 154);
            this.groupBox1.TabIndex = 39;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "TCP/IP Settings";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 362);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.listBoxResults);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.buttonExit);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "Form1";
            this.Text = "Obribex EtherNet/IP Configuration Tool (Vx.x.x.x)";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Label labelGateway1;
        private System.Windows.Forms.Label labelNetMask1;
        private System.Windows.Forms.Label labelIpAddress1;
        private IPAddressControlLib.IPAddressControl Gateway1;
        private IPAddressControlLib.IPAddressControl NetworkMask1;
        private IPAddressControlLib.IPAddressControl ipAddress1;
        private System.Windows.Forms.Button buttonSearch;
        private System.Windows.Forms.ListBox listBoxResults;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
