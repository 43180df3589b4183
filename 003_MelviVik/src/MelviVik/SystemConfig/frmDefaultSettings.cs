/*
 * Edits proxy and update options. On Load, the stored ProxySetting and OptionsSetting are copied
 * from one SysConfigBusinessLogic instance into the controls. Save or Enter builds new setting
 * objects from the controls, passes them to that same instance to save, and closes the form.
 * Escape closes without saving. Two CheckedChanged handlers keep the proxy and authentication
 * group boxes enabled only while their checkboxes are checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.Misc;
using MelviVik.Shared;

namespace MelviVik.SystemConfig
{
    public class frmDefaultSettings : Form
    {
        #region Private Members
        /// <summary>
        /// One instance serves both loading and saving, so the form reads and writes through the
        /// same object.
        /// </summary>
        private SysConfigBusinessLogic _ConfigManager = new SysConfigBusinessLogic();
        #endregion
        #region Public Methods
        public frmDefaultSettings()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The designer starts both proxy checkboxes as checked, so loading false changes their
        /// state and lets the CheckedChanged handlers disable the matching groups; loading true
        /// leaves the groups enabled.
        /// </summary>
        private void LoadDefaultSettings()
        {
            //check to see if we have proxy settings and load if not null
            if (_ConfigManager.ProxySetting != null)
            {
                ucApplyProxySettings.Checked = _ConfigManager.ProxySetting.ProxySettingsEnabled;
                txtAddress.Text = _ConfigManager.ProxySetting.Address;
                // txtPort is a numeric editor limited to 0 to 65535, yet the port is stored and
                // restored as text.
                txtPort.Text = _ConfigManager.ProxySetting.Port;
                ceEnableProxyAuth.Checked = _ConfigManager.ProxySetting.AuthenticationEnabled;
                txtUserName.Text = _ConfigManager.ProxySetting.UserName;
                txtPassword.Text = _ConfigManager.ProxySetting.Password;
                txtDomain.Text = _ConfigManager.ProxySetting.Domain;
            }
            else
            {
                //no proxy setting exists so we default to unchecked - still need to correctly enable controls
                ceEnableProxyAuth.Checked = false;
                ucApplyProxySettings.Checked = false;
            }

            // With no stored options, the forced update stays off.
            if (_ConfigManager.OptionsSetting != null)
            {
                chkForceUpdate.Checked = _ConfigManager.OptionsSetting.ForceUpdate;
            }
            else
            {
                chkForceUpdate.Checked = false;
            }
        }
        #endregion

        #region Private Methods
        private void SaveSettings()
        {
            #region Save Proxy Settings
            // Fresh objects are built from the controls rather than changing the loaded ones, so
            // every field is written from what the form currently shows.
            ProxySetting proxySettings = new ProxySetting();
            proxySettings.ProxySettingsEnabled = ucApplyProxySettings.Checked;
            proxySettings.Address = txtAddress.Text;
            proxySettings.Port = txtPort.Text;
            proxySettings.AuthenticationEnabled = ceEnableProxyAuth.Checked;
            // With authentication off, any text still in the credential boxes is dropped, and
            // empty strings are saved in its place.
            if (ceEnableProxyAuth.Checked)
            {
                //get auth values only.  Otherwise set to empty string
                proxySettings.UserName = txtUserName.Text;
                proxySettings.Password = txtPassword.Text;
                proxySettings.Domain = txtDomain.Text;
            }
            else
            {
                proxySettings.UserName = string.Empty;
                proxySettings.Password = string.Empty;
                proxySettings.Domain = string.Empty;
            }
            //save to disk
            _ConfigManager.SaveProxySetting(proxySettings);
            #endregion

            #region Save Options Settings
            // Proxy settings are saved before options, and the form only closes after both saves
            // have been called.
            OptionsSetting options = new OptionsSetting();
            options.ForceUpdate = chkForceUpdate.Checked;
            _ConfigManager.SaveOptionsSetting(options);
            #endregion

            //close our settings form
            Close();
        }

        #endregion
        #region Event Handlers

        private void ceEnableProxyAuth_CheckedChanged(object sender, EventArgs e)
        {
            // ugAuth sits inside ugProxySettings, so it is also unusable whenever the proxy group
            // is disabled.
            ugAuth.Enabled = ceEnableProxyAuth.Checked;
        }
        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form gets these keys before the focused
        /// control does, and Return saves from any field.
        /// </summary>
        private void frmDefaultSettings_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
            else if (e.KeyCode == Keys.Return)
                this.SaveSettings();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void frmDefaultSettings_Load(object sender, EventArgs e)
        {
            LoadDefaultSettings();
        }

        private void ucApplyProxySettings_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling this off leaves the field values untouched. SaveSettings still stores them
            // along with the disabled flag.
            ugProxySettings.Enabled = ucApplyProxySettings.Checked;
        }
        #endregion
        #region Windows Form Designer generated code

        /// <summary>
        /// The null check lets Dispose run safely when no component container was created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The settings pages are two tabs, Connection and Options. The Options tab and shared page
        /// are placed off-screen until the tab control shows them.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            UltraTab ultraTab1 = new UltraTab();
            UltraTab ultraTab2 = new UltraTab();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmDefaultSettings));
            this.ultraTabPageControl1 = new UltraTabPageControl();
            this.ucApplyProxySettings = new UltraCheckEditor();
            this.ugProxySettings = new UltraGroupBox();
            this.ugAuth = new UltraGroupBox();
            this.txtDomain = new UltraTextEditor();
            this.txtPassword = new UltraTextEditor();
            this.txtUserName = new UltraTextEditor();
            this.lblDomain = new Label();
            this.lblPassword = new Label();
            this.lblUserName = new Label();
            this.ceEnableProxyAuth = new UltraCheckEditor();
            this.txtPort = new UltraNumericEditor();
            this.txtAddress = new UltraTextEditor();
            this.lblPort = new Label();
            this.lblAddress = new Label();
            this.ultraTabPageControl2 = new UltraTabPageControl();
            this.label1 = new Label();
            this.label2 = new Label();
            this.pictureBox1 = new PictureBox();
            this.chkForceUpdate = new CheckBox();
            this.ultraTabControl1 = new UltraTabControl();
            this.ultraTabSharedControlsPage1 = new UltraTabSharedControlsPage();
            this.btnSave = new UltraButton();
            this.ultraTabPageControl1.SuspendLayout();
            ((ISupportInitialize)(this.ucApplyProxySettings)).BeginInit();
            ((ISupportInitialize)(this.ugProxySettings)).BeginInit();
            this.ugProxySettings.SuspendLayout();
            ((ISupportInitialize)(this.ugAuth)).BeginInit();
            this.ugAuth.SuspendLayout();
            ((ISupportInitialize)(this.txtDomain)).BeginInit();
            ((ISupportInitialize)(this.txtPassword)).BeginInit();
            ((ISupportInitialize)(this.txtUserName)).BeginInit();
            ((ISupportInitialize)(this.ceEnableProxyAuth)).BeginInit();
            ((ISupportInitialize)(this.txtPort)).BeginInit();
            ((ISupportInitialize)(this.txtAddress)).BeginInit();
            this.ultraTabPageControl2.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.ucApplyProxySettings);
            this.ultraTabPageControl1.Controls.Add(this.ugProxySettings);
            this.ultraTabPageControl1.Location = new Point(1, 20);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            this.ultraTabPageControl1.Size = new Size(463, 277);
            // 
            // ucApplyProxySettings
            // 
            this.ucApplyProxySettings.Checked = true;
            this.ucApplyProxySettings.CheckState = CheckState.Checked;
            this.ucApplyProxySettings.Location = new Point(10, 14);
            this.ucApplyProxySettings.Name = "ucApplyProxySettings";
            this.ucApplyProxySettings.Size = new Size(120, 20);
            this.ucApplyProxySettings.TabIndex = 1;
            this.ucApplyProxySettings.Text = "Use Proxy Settings";
            this.ucApplyProxySettings.CheckedChanged += new EventHandler(this.ucApplyProxySettings_CheckedChanged);
            // 
            // ugProxySettings
            // 
            this.ugProxySettings.Controls.Add(this.ugAuth);
            this.ugProxySettings.Controls.Add(this.ceEnableProxyAuth);
            this.ugProxySettings.Controls.Add(this.txtPort);
            this.ugProxySettings.Controls.Add(this.txtAddress);
            this.ugProxySettings.Controls.Add(this.lblPort);
            this.ugProxySettings.Controls.Add(this.lblAddress);
            this.ugProxySettings.Location = new Point(10, 46);
            this.ugProxySettings.Name = "ugProxySettings";
            this.ugProxySettings.Size = new Size(440, 216);
            this.ugProxySettings.TabIndex = 0;
            this.ugProxySettings.Text = "Proxy Settings";
            // 
            // ugAuth
            // 
            this.ugAuth.Controls.Add(this.txtDomain);
            this.ugAuth.Controls.Add(this.txtPassword);
            this.ugAuth.Controls.Add(this.txtUserName);
            this.ugAuth.Controls.Add(this.lblDomain);
            this.ugAuth.Controls.Add(this.lblPassword);
            this.ugAuth.Controls.Add(this.lblUserName);
            this.ugAuth.Location = new Point(23, 128);
            this.ugAuth.Name = "ugAuth";
            this.ugAuth.Size = new Size(412, 79);
            this.ugAuth.TabIndex = 12;
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new Point(77, 45);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new Size(119, 21);
            this.txtDomain.TabIndex = 15;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(279, 13);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(128, 21);
            this.txtPassword.TabIndex = 14;
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new Point(77, 13);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(119, 21);
            this.txtUserName.TabIndex = 13;
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new Point(4, 49);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Size = new Size(43, 13);
            this.lblDomain.TabIndex = 12;
            this.lblDomain.Text = "Domain";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(221, 17);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(53, 13);
            this.lblPassword.TabIndex = 11;
            this.lblPassword.Text = "Password";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new Point(4, 17);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new Size(60, 13);
            this.lblUserName.TabIndex = 10;
            this.lblUserName.Text = "User Name";
            // 
            // ceEnableProxyAuth
            // 
            this.ceEnableProxyAuth.ButtonStyle = (UIElementButtonStyle)16;
            this.ceEnableProxyAuth.Checked = true;
            this.ceEnableProxyAuth.CheckState = CheckState.Checked;
            this.ceEnableProxyAuth.Location = new Point(23, 106);
            this.ceEnableProxyAuth.Name = "ceEnableProxyAuth";
            this.ceEnableProxyAuth.Size = new Size(189, 20);
            this.ceEnableProxyAuth.TabIndex = 11;
            this.ceEnableProxyAuth.Text = "Enable Proxy Authentication";
            this.ceEnableProxyAuth.CheckedChanged += new EventHandler(this.ceEnableProxyAuth_CheckedChanged);
            // 
            // txtPort
            // 
            appearance1.TextHAlignAsString = "Left";
            this.txtPort.Appearance = appearance1;
            this.txtPort.Location = new Point(93, 71);
            this.txtPort.MaxValue = 65535;
            this.txtPort.MinValue = 0;
            this.txtPort.Name = "txtPort";
            this.txtPort.Nullable = true;
            this.txtPort.PromptChar = ' ';
            this.txtPort.Size = new Size(58, 21);
            this.txtPort.TabIndex = 10;
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new Point(93, 33);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new Size(119, 21);
            this.txtAddress.TabIndex = 5;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new Point(21, 73);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new Size(26, 13);
            this.lblPort.TabIndex = 1;
            this.lblPort.Text = "Port";
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.Location = new Point(21, 35);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new Size(45, 13);
            this.lblAddress.TabIndex = 0;
            this.lblAddress.Text = "Address";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.label1);
            this.ultraTabPageControl2.Controls.Add(this.label2);
            this.ultraTabPageControl2.Controls.Add(this.pictureBox1);
            this.ultraTabPageControl2.Controls.Add(this.chkForceUpdate);
            this.ultraTabPageControl2.Location = new Point(-10000, -10000);
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            this.ultraTabPageControl2.Size = new Size(463, 277);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.DodgerBlue;
            this.label1.Location = new Point(47, 38);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Note:";
            // 
            // label2
            // 
            this.label2.Location = new Point(84, 38);
            this.label2.Name = "label2";
            this.label2.Size = new Size(376, 43);
            this.label2.TabIndex = 3;
            this.label2.Text = "Updating a device with this setting enabled will cause the device database(s) to be updated. You will be prompted before this occurs and offered the choice to continue or cancel the update.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = MelviVik.Properties.Resources.icoNote;
            this.pictureBox1.Location = new Point(34, 37);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(21, 25);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // chkForceUpdate
            // 
            this.chkForceUpdate.AutoSize = true;
            this.chkForceUpdate.Location = new Point(10, 16);
            this.chkForceUpdate.Name = "chkForceUpdate";
            this.chkForceUpdate.Size = new Size(240, 17);
            this.chkForceUpdate.TabIndex = 0;
            this.chkForceUpdate.Text = "Force update the device to the latest version.";
            this.chkForceUpdate.UseVisualStyleBackColor = true;
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Location = new Point(0, 0);
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Size = new Size(465, 298);
            this.ultraTabControl1.Style = (UltraTabControlStyle)7;
            this.ultraTabControl1.TabIndex = 0;
            ultraTab1.Key = "kConnection";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            ultraTab1.Text = "Connection";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            ultraTab2.Text = "Options";
            this.ultraTabControl1.Tabs.AddRange(new UltraTab[] { ultraTab1, ultraTab2 });
            this.ultraTabControl1.UseOsThemes = DefaultableBoolean.False;
            // 
            // ultraTabSharedControlsPage1
            // 
            this.ultraTabSharedControlsPage1.Location = new Point(-10000, -10000);
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.ultraTabSharedControlsPage1.Size = new Size(463, 277);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSave.Location = new Point(380, 313);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // frmDefaultSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(467, 347);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.ultraTabControl1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new Size(483, 386);
            this.MinimumSize = new Size(483, 386);
            this.Name = "frmDefaultSettings";
            this.Text = "Default settings";
            this.Load += new EventHandler(this.frmDefaultSettings_Load);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.frmDefaultSettings_KeyDown);
            this.ultraTabPageControl1.ResumeLayout(false);
            ((ISupportInitialize)(this.ucApplyProxySettings)).EndInit();
            ((ISupportInitialize)(this.ugProxySettings)).EndInit();
            this.ugProxySettings.ResumeLayout(false);
            this.ugProxySettings.PerformLayout();
            ((ISupportInitialize)(this.ugAuth)).EndInit();
            this.ugAuth.ResumeLayout(false);
            this.ugAuth.PerformLayout();
            ((ISupportInitialize)(this.txtDomain)).EndInit();
            ((ISupportInitialize)(this.txtPassword)).EndInit();
            ((ISupportInitialize)(this.txtUserName)).EndInit();
            ((ISupportInitialize)(this.ceEnableProxyAuth)).EndInit();
            ((ISupportInitialize)(this.txtPort)).EndInit();
            ((ISupportInitialize)(this.txtAddress)).EndInit();
            this.ultraTabPageControl2.ResumeLayout(false);
            this.ultraTabPageControl2.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private IContainer components;
        private UltraTabControl ultraTabControl1;
        private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private UltraTabPageControl ultraTabPageControl1;
        private UltraGroupBox ugProxySettings;
        private Label lblPort;
        private Label lblAddress;
        private UltraTextEditor txtAddress;
        /// <summary>
        /// Nullable with MinValue 0 and MaxValue 65535, so the port box may be left empty.
        /// </summary>
        private UltraNumericEditor txtPort;
        private UltraCheckEditor ceEnableProxyAuth;
        private UltraGroupBox ugAuth;
        private UltraTextEditor txtDomain;
        private UltraTextEditor txtPassword;
        private UltraTextEditor txtUserName;
        private Label lblDomain;
        private Label lblPassword;
        private Label lblUserName;
        private UltraButton btnSave;
        private UltraCheckEditor ucApplyProxySettings;
        private UltraTabPageControl ultraTabPageControl2;
        /// <summary>
        /// Its checked state is the only value saved in OptionsSetting.
        /// </summary>
        private CheckBox chkForceUpdate;
        private Label label1;
        private PictureBox pictureBox1;
        private Label label2;
        #endregion
    }
}
