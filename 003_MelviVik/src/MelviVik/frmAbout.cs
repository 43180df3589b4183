/*
 * Builds the About dialog. Once InitializeComponent has created the controls, the constructor
 * fills the title and labels from the shared assembly information.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace MelviVik
{
    internal partial class frmAbout : Form
    {
        public frmAbout()
        {
            this.InitializeComponent();
            Infragistics.Win.Office2010ColorTable.ColorScheme = Infragistics.Win.Office2010ColorScheme.Silver;
            // The title set from resources is used as a format string, so a {0} placeholder in it
            // receives the product name.
            this.Text = String.Format(this.Text, MelviVik.Shared.AssemblyInformation.AssemblyProduct);
            this.labelProductName.Text = MelviVik.Shared.AssemblyInformation.AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", MelviVik.Shared.AssemblyInformation.AssemblyVersion);
            this.labelCopyright.Text = MelviVik.Shared.AssemblyInformation.AssemblyCopyright;
            this.labelCompanyName.Text = MelviVik.Shared.AssemblyInformation.AssemblyCompany;
            this.textBoxDescription.Text = MelviVik.Shared.AssemblyInformation.AssemblyDescription;
        }
    }
}
