/*
 * Reports a fixed valid license state and a zero feature code, and showing the license UI only
 * displays an information message box.
 */
using Valrizo.T4I.Types.Interfaces;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Valrizo.T4I.Labs
{
    class T4IExtensionLicenseInfo : IExtensionLicenseInfo
    {
        public void ShowLicenseUi()
        {
            string message = "There is no license dialog for T4I Labs";
            string caption = "T4I Labs";
            MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
            MessageBoxIcon messageBoxIcon = MessageBoxIcon.Asterisk;

            MessageBox.Show(message, caption, messageBoxButtons, messageBoxIcon);
        }

        public LicenceState LicenseState => LicenceState.T4I_LICENCE_STATE_VALID;

        public int FeatureCode => default;

        /// <summary>
        /// Computed on each read, so the expiry always falls one day after the current date.
        /// </summary>
        public DateTime ExpirationDate => DateTime.Today + TimeSpan.FromDays(1);

        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
