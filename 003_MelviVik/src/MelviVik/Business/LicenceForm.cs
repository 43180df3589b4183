/*
 * Dialog that takes a serial number, produces a hardware code for this machine, and checks an
 * update licence number against both before saving the details. Each button is enabled only while
 * its text box holds exactly nine characters. The hardware-code button stores the parsed serial
 * and the generated code in fields, and OK verifies the licence against those fields through
 * LicenseEncrypt. On success OK opens the licence XML file, writes the base and update parameters,
 * and closes with DialogResult.OK. A separate key sequence handled in ProcessDialogKey sets a
 * static flag on LicenseLogic and closes the dialog with DialogResult.Ignore.
 */
using MelviVik.XML;
using System;
using System.Windows.Forms;
using MelviVik.License;

namespace MelviVik.Business
{
    public partial class LicenceForm : Form
    {
        private LicenseLogic llogic = new LicenseLogic();
        /// <summary>
        /// Only btn_GenerateHWC_Click sets these, and btn_OK_Click reads them; they stay 0 until
        /// the hardware-code button has succeeded.
        /// </summary>
        private int m_hwc;
        private int m_serial;
        /// <summary>
        /// Each flag latches once its Alt combination passes through ProcessDialogKey. Nothing
        /// resets them, so the three keys may come in any order and with other keys in between.
        /// </summary>
        private bool m_keyU;
        private bool m_keyW;
        private bool m_keyS;

        private int? _BypassKey = null;

        private String _InputKeyforByPass = string.Empty;

        private bool _ShowLanguageList = false;
        public bool ShowLanguageList
        {
            get
            {
                return _ShowLanguageList;
            }
            set { _ShowLanguageList = value; }
        }

        public LicenceForm()
        {
            InitializeComponent();
            // Both buttons start disabled. The TextChanged handlers turn them on once their box
            // holds exactly nine characters.
            btn_OK.Enabled = false;
            btn_GenerateHWC.Enabled = false;
            try
            {
                // Any exception from key generation only appends a marker to the caption; the
                // dialog still opens and works.
                GenerateBypassKey();
            }
            catch (Exception)
            {
                this.Text += " Unlicensed";
            }

        }

        private void GenerateBypassKey()
        {
            int intTWO;
            // The two-digit day, month and year are joined into one string and parsed as an
            // integer, so a leading zero is dropped. That integer is divided by 13, floored and
            // multiplied by 17; for example, 130 gives 10, then 170.
            intTWO = Convert.ToInt32(DateTime.Today.ToString("dd") + DateTime.Today.ToString("MM") + DateTime.Today.ToString("yy"));
            _BypassKey = ((int)Math.Floor((double)(intTWO / 13.0))) * 17;
        }

        private void btn_GenerateHWC_Click(object sender, EventArgs e)
        {
            // Only the length is checked here. Non-digit text passes and then fails in
            // Convert.ToInt32 below, which lands in the catch. Nine digits always fit in an int,
            // because 999,999,999 is less than 2,147,483,647.
            if (txtSerialNr.Text.Length != 9)
            {
                const string c_message = "Serial number must be 9 digits!";
                const string c_caption = "Invalid Serial Number";
                MessageBox.Show(c_message, c_caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtLicenceNr.Enabled = false;
                txtHardwareCode.Enabled = false;
                return;
            }
            try
            {
                m_serial = System.Convert.ToInt32(txtSerialNr.Text);
                LicenseEncrypt li = new LicenseEncrypt();
                // The code comes back as an int through the out parameter. Its box is read-only,
                // so the value shown is exactly the one kept in m_hwc.
                li.GenerateHardwareCode(out m_hwc);
                txtHardwareCode.Text = m_hwc.ToString();
                txtHardwareCode.Enabled = true;
                txtLicenceNr.Enabled = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Could not generate hardware code \n\n" + exc.Message);
            }
        }

        private void txtLicenceNr_TextChanged(object sender, EventArgs e)
        {
            if (txtLicenceNr.Text.Length == 9)
            {
                btn_OK.Enabled = true;
            }
            else
            {
                btn_OK.Enabled = false;
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Company is checked before user name, so only the first empty field is reported.
            if (txtCompany.Text.Length == 0)
            {
                const string c_message = "No valid company name.";
                const string c_caption = "Empty Company Name";
                MessageBox.Show(c_message, c_caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            else if (txtUsername.Text.Length == 0)
            {
                const string c_message = "No valid user name.";
                const string c_caption = "Empty User Name";
                MessageBox.Show(c_message, c_caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            try
            {
                int c_newlic;
                // Text that is not a number throws here. The catch below reports it as a parsing
                // error, but the same catch also receives exceptions from verification and
                // storage.
                c_newlic = System.Convert.ToInt32(txtLicenceNr.Text);

                LicenseEncrypt le = new LicenseEncrypt();
                LicenseInfo li = new LicenseInfo();
                XMLLicenseInfo xmlLI = new XMLLicenseInfo();

                li.p_Company = txtCompany.Text;
                li.p_Username = txtUsername.Text;
                li.p_HardwareCode = txtHardwareCode.Text;
                li.p_SerialNr = txtSerialNr.Text;

                // Verification uses the serial and hardware code captured at the last
                // hardware-code click. The values stored in li are taken from the text boxes as
                // they are now.
                if (le.VerifyUpdateLicenceCode(m_serial, m_hwc, c_newlic))
                {

                    const string c_message = "Valid update licence.";
                    const string c_caption = "Licence validation";
                    MessageBox.Show(c_message, c_caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    // OpenDocument must run first: it loads the file, or creates it when it is
                    // missing. Base parameters are written before p_UpdateLicenseNr is set and
                    // written. Both store methods catch and log their own errors, so this branch
                    // still closes with OK if a write fails.
                    xmlLI.OpenDocument();
                    xmlLI.StoreLicenceParameters(li);
                    li.p_UpdateLicenseNr = c_newlic.ToString();
                    xmlLI.StoreUpdateLicenceParameters(li);
                    
                    DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Invalid license", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                const string c_message = "Error parsing the license code.";
                const string c_caption = "Error";
                MessageBox.Show(c_message + " " + ex.Message, c_caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void txtSerialNr_TextChanged(object sender, EventArgs e)
        {
            if (txtSerialNr.Text.Length == 9)
            {
                btn_GenerateHWC.Enabled = true;
            }
            else
            {
                btn_GenerateHWC.Enabled = false;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Alt+U, Alt+W and Alt+S each arrive here as a single key value with the modifier
            // combined in.
            if (keyData == (Keys.U | Keys.Alt))
                m_keyU = true;
            if (keyData == (Keys.W | Keys.Alt))
                m_keyW = true;
            if (keyData == (Keys.S | Keys.Alt))
                m_keyS = true;
            if (m_keyU && m_keyW && m_keyS)
            {
                // The static flag is set before Close so the caller can read it once ShowDialog
                // returns Ignore.
                LicenseLogic.p_UpdateLicence = true;
                DialogResult = DialogResult.Ignore;
                Close();
            }
            // The base call still runs on every key, so normal dialog keys keep working.
            return base.ProcessDialogKey(keyData);
        }

        private void LicenceForm_Load(object sender, EventArgs e)
        {
        }
    }
}
