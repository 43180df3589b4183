namespace MelviVik.TALLALIN
{
    partial class GARRALIA270UserControl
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            this.btn_Custom = new System.Windows.Forms.RadioButton();
            this.btn_USB = new System.Windows.Forms.RadioButton();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.txtIPAddress = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlConnectionConfig = new System.Windows.Forms.Panel();
            this.lbl_UpdateStatus = new Infragistics.Win.Misc.UltraLabel();
            this.btn_Offline = new System.Windows.Forms.RadioButton();
            this.btn_Online = new System.Windows.Forms.RadioButton();
            this.main = new System.Windows.Forms.Panel();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.pnlOnlineOffline = new System.Windows.Forms.Panel();
            this.garraLia2xxDriverCheckPanel1 = new GARRALIA2xxDriverInstallation.UIControls.GARRALIA2xxDriverCheckPanel();
            this.pnlConnectionConfig.SuspendLayout();
            this.main.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.pnlOnlineOffline.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_Custom
            // 
            this.btn_Custom.AutoSize = true;
            this.btn_Custom.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_Custom.Location = new System.Drawing.Point(169, 13);
            this.btn_Custom.Name = "btn_Custom";
            this.btn_Custom.Size = new System.Drawing.Size(60, 17);
            this.btn_Custom.TabIndex = 15;
            this.btn_Custom.Text = "Custom";
            this.btn_Custom.UseVisualStyleBackColor = true;
            // 
            // btn_USB
            // 
            this.btn_USB.AutoSize = true;
            this.btn_USB.Checked = true;
            this.btn_USB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_USB.Location = new System.Drawing.Point(101, 13);
            this.btn_USB.Name = "btn_USB";
            this.btn_USB.Size = new System.Drawing.Size(47, 17);
            this.btn_USB.TabIndex = 14;
            this.btn_USB.TabStop = true;
            this.btn_USB.Text = "USB";
            this.btn_USB.UseVisualStyleBackColor = true;
            this.btn_USB.CheckedChanged += new System.EventHandler(this.btn_USB_CheckedChanged);
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar.Location = new System.Drawing.Point(0, 44);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(411, 16);
            this.progressBar.TabIndex = 11;
            this.progressBar.Visible = false;
            // 
            // txtIPAddress
            // 
            this.txtIPAddress.Location = new System.Drawing.Point(232, 11);
            this.txtIPAddress.Name = "txtIPAddress";
            this.txtIPAddress.Size = new System.Drawing.Size(94, 20);
            this.txtIPAddress.TabIndex = 9;
            this.txtIPAddress.Text = "192.168.200.1";
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(-1000, 52);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(315, 98);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 89);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(2);
            this.panel1.Size = new System.Drawing.Size(411, 40);
            this.panel1.TabIndex = 16;
            // 
            // pnlConnectionConfig
            // 
            this.pnlConnectionConfig.AutoSize = true;
            this.pnlConnectionConfig.Controls.Add(this.btn_Custom);
            this.pnlConnectionConfig.Controls.Add(this.btn_USB);
            this.pnlConnectionConfig.Controls.Add(this.txtIPAddress);
            this.pnlConnectionConfig.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlConnectionConfig.Location = new System.Drawing.Point(0, 52);
            this.pnlConnectionConfig.Name = "pnlConnectionConfig";
            this.pnlConnectionConfig.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.pnlConnectionConfig.Size = new System.Drawing.Size(411, 37);
            this.pnlConnectionConfig.TabIndex = 17;
            // 
            // lbl_UpdateStatus
            // 
            appearance1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(178)))), ((int)(((byte)(247)))));
            appearance1.TextVAlignAsString = "Bottom";
            this.lbl_UpdateStatus.Appearance = appearance1;
            this.lbl_UpdateStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_UpdateStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_UpdateStatus.Location = new System.Drawing.Point(0, 0);
            this.lbl_UpdateStatus.Name = "lbl_UpdateStatus";
            this.lbl_UpdateStatus.Padding = new System.Drawing.Size(3, 3);
            this.lbl_UpdateStatus.Size = new System.Drawing.Size(411, 44);
            this.lbl_UpdateStatus.TabIndex = 17;
            // 
            // btn_Offline
            // 
            this.btn_Offline.AutoSize = true;
            this.btn_Offline.Location = new System.Drawing.Point(232, 0);
            this.btn_Offline.Name = "btn_Offline";
            this.btn_Offline.Size = new System.Drawing.Size(55, 17);
            this.btn_Offline.TabIndex = 18;
            this.btn_Offline.Text = "Offline";
            this.btn_Offline.UseVisualStyleBackColor = true;
            this.btn_Offline.Visible = false;
            // 
            // btn_Online
            // 
            this.btn_Online.AutoSize = true;
            this.btn_Online.Location = new System.Drawing.Point(131, 0);
            this.btn_Online.Name = "btn_Online";
            this.btn_Online.Size = new System.Drawing.Size(55, 17);
            this.btn_Online.TabIndex = 17;
            this.btn_Online.Text = "Online";
            this.btn_Online.UseVisualStyleBackColor = true;
            this.btn_Online.Visible = false;
            this.btn_Online.CheckedChanged += new System.EventHandler(this.btn_Online_CheckedChanged);
            // 
            // main
            // 
            this.main.Controls.Add(this.panel1);
            this.main.Controls.Add(this.pnlConnectionConfig);
            this.main.Controls.Add(this.groupBox1);
            this.main.Controls.Add(this.pnlFooter);
            this.main.Controls.Add(this.pnlOnlineOffline);
            this.main.Controls.Add(this.garraLia2xxDriverCheckPanel1);
            this.main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main.Location = new System.Drawing.Point(0, 0);
            this.main.Name = "main";
            this.main.Size = new System.Drawing.Size(411, 190);
            this.main.TabIndex = 18;
            // 
            // pnlFooter
            // 
            this.pnlFooter.Controls.Add(this.lbl_UpdateStatus);
            this.pnlFooter.Controls.Add(this.progressBar);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlFooter.Location = new System.Drawing.Point(0, 130);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(411, 60);
            this.pnlFooter.TabIndex = 18;
            // 
            // pnlOnlineOffline
            // 
            this.pnlOnlineOffline.AutoSize = true;
            this.pnlOnlineOffline.Controls.Add(this.btn_Offline);
            this.pnlOnlineOffline.Controls.Add(this.btn_Online);
            this.pnlOnlineOffline.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOnlineOffline.Location = new System.Drawing.Point(0, 32);
            this.pnlOnlineOffline.Name = "pnlOnlineOffline";
            this.pnlOnlineOffline.Size = new System.Drawing.Size(411, 20);
            this.pnlOnlineOffline.TabIndex = 18;
            // 
            // garraLia2xxDriverCheckPanel1
            // 
            this.garraLia2xxDriverCheckPanel1.AutoSize = true;
            this.garraLia2xxDriverCheckPanel1.BackColor = System.Drawing.Color.White;
            this.garraLia2xxDriverCheckPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.garraLia2xxDriverCheckPanel1.Location = new System.Drawing.Point(0, 0);
            this.garraLia2xxDriverCheckPanel1.Name = "garraLia2xxDriverCheckPanel1";
            this.garraLia2xxDriverCheckPanel1.Size = new System.Drawing.Size(411, 32);
            this.garraLia2xxDriverCheckPanel1.TabIndex = 18;
            // 
            // GARRALIA270UserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.main);
            this.Name = "GARRALIA270UserControl";
            this.Size = new System.Drawing.Size(411, 190);
            this.pnlConnectionConfig.ResumeLayout(false);
            this.pnlConnectionConfig.PerformLayout();
            this.main.ResumeLayout(false);
            this.main.PerformLayout();
            this.pnlFooter.ResumeLayout(false);
            this.pnlOnlineOffline.ResumeLayout(false);
            this.pnlOnlineOffline.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton btn_Custom;
        private System.Windows.Forms.RadioButton btn_USB;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox txtIPAddress;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton btn_Offline;
        private System.Windows.Forms.RadioButton btn_Online;
        public Infragistics.Win.Misc.UltraLabel lbl_UpdateStatus;
        private GARRALIA2xxDriverInstallation.UIControls.GARRALIA2xxDriverCheckPanel garraLia2xxDriverCheckPanel1;
        private System.Windows.Forms.Panel main;
        private System.Windows.Forms.Panel pnlOnlineOffline;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Panel pnlConnectionConfig;
    }
}
