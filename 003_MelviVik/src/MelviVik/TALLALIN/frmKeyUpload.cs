/*
 * A dialog that lets the user pick a key file and reads all of its bytes. It rejects files under
 * 120 bytes, then takes the target address either from application settings when the USB option is
 * checked or from a four-field dotted text entry. The bytes go to a TransferForm for upload, and
 * the dialog closes only after that succeeds. Any error shows a message and leaves the dialog
 * open.
 */
using System;
using System.Windows.Forms;

namespace MelviVik.TALLALIN
{
    public partial class frmKeyUpload : Form
    {
        public frmKeyUpload()
        {
            InitializeComponent();
        }

        private void btn_UploadKey_Click(object sender, EventArgs e)
        {
            byte[] KeyBuffer = new Byte[0];

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open TALLALIN key file";
            dlg.Filter = "TALLALIN Key Files|*.garralia270key";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Reads the whole file in one call, and the reader disposes of the stream.
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(System.IO.File.OpenRead(dlg.FileName)))
                    {
                        int length = (int)reader.BaseStream.Length;
                        KeyBuffer = reader.ReadBytes(length);
                    }
                    // The throw lands in the outer catch, which shows the message and skips the
                    // upload.
                    if (KeyBuffer.Length < 120)
                    {
                        throw new Exception("Key size too small. File probably corrupt.\n");
                    }

                    string IPAdr;

                    // check: USB or custom address?
                    if (btn_USB.Checked)
                    {
                        // The USB choice ignores the text box entirely.
                        IPAdr = Properties.Settings.Default.Device_GARRALIA2xx_IPAddress;    // use USB interface always for key-upload
                    }
                    else
                    {
                        try
                        {
                            // split fields
                            string[] fields = txt_UploadIP.Text.Split('.');
                            // Exactly four parts are required; for example, "192.168.1" splits
                            // into three parts and is rejected.
                            if (fields.Length == 4)
                            {
                                // Holds the 1-based number of the field being checked, used in the
                                // error message.
                                int ix = 1;
                                // check if fields between 0 and 255.
                                foreach (string field in fields)
                                {
                                    // Convert.ToByte throws FormatException for empty or
                                    // non-numeric text, which the first handler catches, and
                                    // OverflowException for values outside 0..255, which the
                                    // general handler catches.
                                    byte fb = Convert.ToByte(field);
                                    if (fb >= 255)
                                    {
                                        throw new Exception(string.Format("IP address field {0} may not exceed 255.", ix));
                                    }
                                    ix++;                                    
                                }
                            }
                            else
                            {
                                throw new Exception("No 4 valid fields separated by a point.");
                            }
                        }
                        catch (System.FormatException fe)
                        {
                            // Returning here skips the upload and keeps the dialog open so the
                            // address can be corrected.
                            MessageBox.Show("No correct IP address:\n" + fe.Message, "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("No correct IP address:\n" + ex.Message, "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        // The original text, not the parsed bytes, is used as the address.
                        IPAdr = txt_UploadIP.Text;
                    }

                    Synchronisation.TransferForm tf = new MelviVik.TALLALIN.Synchronisation.TransferForm(IPAdr, true);
                    // Close runs only if UploadKey returns normally; an exception goes to the
                    // outer catch and the dialog stays open.
                    tf.UploadKey(KeyBuffer);
                    // Close dialog
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error uploading key:\n" + ex.Message);
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Closes the dialog without uploading anything.
            this.Close();
        }
    }
}
