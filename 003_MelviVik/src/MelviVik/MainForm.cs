/*
 * Builds the main window in code. A device control, created with the saved device IP, fills the
 * form under a menu that opens the other dialogs, and the control is closed along with the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelviVik.SystemConfig;
using MelviVik.TALLALIN;
using MelviVik.Update;
using MelviVik.XML;

namespace MelviVik
{
    /// <summary>
    /// The main window: the device screen, with a menu for the screens it does not hold.
    /// </summary>
    public class MainForm : Form
    {
        private GARRALIA270UserControl m_deviceControl;

        public MainForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            string ip = "";
            new XMLDeviceConnection().LoadGARRALIA270IP(ref ip);
            m_deviceControl = new GARRALIA270UserControl(ip ?? "", null);
            m_deviceControl.Dock = DockStyle.Fill;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
            tools.DropDownItems.Add("&Key upload...", null, (s, e) => new frmKeyUpload().ShowDialog(this));
            tools.DropDownItems.Add("&Software update...", null, (s, e) => UpdateForm.GetInstance().Show(this));
            tools.DropDownItems.Add("S&ettings...", null, (s, e) => new frmDefaultSettings().ShowDialog(this));
            ToolStripMenuItem help = new ToolStripMenuItem("&Help");
            help.DropDownItems.Add("&About...", null, (s, e) => new frmAbout().ShowDialog(this));
            menu.Items.Add(tools);
            menu.Items.Add(help);

            Text = "MelviVik";
            Icon = null;
            BackColor = Color.White;
            ClientSize = new Size(411, 214);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Controls.Add(m_deviceControl);
            Controls.Add(menu);
            MainMenuStrip = menu;
            FormClosing += (s, e) => m_deviceControl.CloseForm_(true);
        }
    }
}
