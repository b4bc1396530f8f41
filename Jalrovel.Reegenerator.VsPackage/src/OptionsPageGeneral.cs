/*
 * Provides the Reegenerator options page for registration and installation details.
 * LoadSettingsFromStorage fills the fields from Constants and the current CustomTool.LicenseInfo.
 * OnApply checks the email and serial pair and may cancel before base.OnApply calls
 * SaveSettingsToStorage, which writes Constants and resets the cached LicenseInfo. OnApply then
 * compares the licence state before and after and reports any change. The installation properties
 * have only getters and are worked out again on every read.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace Jalrovel.Reegenerator.VsPackage
{
    [System.Runtime.InteropServices.GuidAttribute("DACE19EA-8CB0-495C-804A-0AE7E078D0F0")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OptionsPageGeneral : DialogPage
    {
        /// <summary>
        /// Hold the registration shown on the page; they are string.Empty and 0 while unregistered.
        /// </summary>
        private string emailAddress = string.Empty;
        private string serialNumber = string.Empty;
        private ushort licensesNumber = 0;
        /// <summary>
        /// Backs ParticipateExperienceImprovement; read from and written to
        /// Constants.ParticipateExperience.
        /// </summary>
        bool participateExperienceImprovement;

        #region DialogPage oiverride

        /// <summary>
        /// Fields are refreshed from the current licence each load, so unsaved edits are discarded;
        /// an unregistered licence clears all three registration values.
        /// </summary>
        public override void LoadSettingsFromStorage()
        {
            // The opt-in flag is loaded whether or not the licence is registered.
            participateExperienceImprovement = Jalrovel.Reegenerator.Constants.ParticipateExperience;

            Jalrovel.Reegenerator.Generators.LicenseInfo license = Generators.CustomTool.LicenseInfo;
            if (license.IsRegistered)
            {
                this.emailAddress = license.EmailAddress;
                this.serialNumber = license.SerialNumber;
                // LicensesNo is nullable; a registration with no count shows as 0.
                this.licensesNumber = license.LicensesNo.GetValueOrDefault();
            }
            else
            {
                emailAddress = string.Empty;
                serialNumber = string.Empty;
                licensesNumber = 0;
            }
        }

        public override void SaveSettingsToStorage()
        {
            try
            {
                // Only the opt-in flag, email and serial are persisted; the licence count is
                // read-only and recomputed below.
                Jalrovel.Reegenerator.Constants.ParticipateExperience = participateExperienceImprovement;

                Jalrovel.Reegenerator.Constants.RegistrationEmailAddress = this.emailAddress;
                Jalrovel.Reegenerator.Constants.RegistrationSerialNumber = this.serialNumber;
            }
            catch(Exception e)
            {
                // The error is shown and swallowed, so Apply goes on. If an earlier assignment
                // throws, the later ones in the try block are not written.
                System.Windows.Forms.MessageBox.Show(this, e.Message, "Error", 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Setting LicenseInfo to null makes the next read rebuild it from the saved values, so
            // the licence count reflects the new registration.
            Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo = null;
            // Runs even when saving failed above, so the count then reflects whatever registration
            // is still stored.
            this.licensesNumber = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.LicensesNo.GetValueOrDefault();
        }

        #endregion

        #region Properties

        [System.ComponentModel.Category("Registration")]
        [System.ComponentModel.Description("The email address Reegenerator is registered to.")]
        [System.ComponentModel.DisplayName("Email Address")]
        public string EmailAddress
        {
            get { return this.emailAddress; }
            set { this.emailAddress = value; }
        }

        [System.ComponentModel.Category("Registration")]
        [System.ComponentModel.Description("The registration serial number.")]
        [System.ComponentModel.DisplayName("Serial Number")]
        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.serialNumber = value; }
        }

        [System.ComponentModel.Category("Registration Licenses")]
        [System.ComponentModel.Description("The number of licenses.")]
        [System.ComponentModel.DisplayName("Licenses Number")]
        public ushort LicensesNumber
        {
            // There is no setter, so the property grid shows the count as read-only. Only Load and
            // Save change it.
            get { return this.licensesNumber; }
        }

        [System.ComponentModel.Category("Installation")]
        [System.ComponentModel.Description("The path where the binaries and support file are installed.")]
        [System.ComponentModel.DisplayName("Installation Path")]
        [System.ComponentModel.Editor(typeof(InstallationPathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string InstallationPath
        {
            // Read-only; the attached editor adds a UI action on top of the displayed value.
            get { return Jalrovel.Reegenerator.Constants.ReegeneratorDir; }
        }

        [System.ComponentModel.Category("Installation")]
        [System.ComponentModel.Description("The path where the standalone chm help file has been installed.")]
        [System.ComponentModel.DisplayName("Standalone Help Path")]
        [System.ComponentModel.Editor(typeof(StandaloneHelpPathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string StandaloneHelpPath
        {
            // Worked out on every read by MenuCommandStandaloneHelp.GetPath, so it reflects the
            // current install.
            get { return UI.MenuCommandStandaloneHelp.GetPath(); }
        }

        [System.ComponentModel.Category("Installation")]
        [System.ComponentModel.Description("Installs the integrated help using Visual Studio Help Library Manager.")]
        [System.ComponentModel.DisplayName("Integrated Help")]
        [System.ComponentModel.Editor(typeof(IntegratedHelpPathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string IntegratedHelpPath
        {
            // Site is null when the page is not sited, in which case the path is resolved without
            // a DTE.
            get { return UI.MenuCommandInstallIntegratedHelp.GetPath(this.Site != null ? (EnvDTE.DTE)this.Site.GetService(typeof(EnvDTE.DTE)) : null); }
        }

        [System.ComponentModel.Category("Registration")]
        [System.ComponentModel.Description("Join the Reegenerator improvement program and help improve its quality, reliability and performane.")]
        [System.ComponentModel.DisplayName("Join Experience Improvement")]
        [System.ComponentModel.DefaultValue(true)]
        public bool ParticipateExperienceImprovement
        {
            get { return participateExperienceImprovement; }
            set { participateExperienceImprovement = value; }
        }

        #endregion

        /// <summary>
        /// Runs the checks in order: both fields, or neither, must be filled; a filled pair must
        /// validate; a changed registration must have its licence accepted. Only then is the base
        /// apply run, which saves. Any failed step sets Cancel and returns before saving.
        /// </summary>
        protected override void OnApply(DialogPage.PageApplyEventArgs e)
        {
            // Licence state is captured before base.OnApply saves, so the result can be compared
            // afterwards.
            string oldEmailAddress = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.EmailAddress;
            string oldSerialNumber = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.SerialNumber;
            bool wasRegistered = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.IsRegistered;
            // A missing count compares as 0 both here and after the save.
            ushort oldLicensiesNo = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.LicensesNo.GetValueOrDefault();

            // Counts filled fields: 0 means unregister, 1 is rejected, 2 means validate the pair.
            int registeredParamsNo = ((string.IsNullOrEmpty(EmailAddress)) ? 0 : 1) + ((string.IsNullOrEmpty(SerialNumber)) ? 0 : 1);
            if (registeredParamsNo == 1)
            {
                System.Windows.Forms.MessageBox.Show(this, "Cannot register Reegenerator. You must specify both email address and serial number.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                // Cancel keeps the page open with the user's edits and skips saving. For example,
                // an email with an empty serial gives registeredParamsNo 1 and ends here.
                e.ApplyBehavior = ApplyKind.Cancel;
                return;
            }
            else if (registeredParamsNo == 2)
            {
                // Validates the pair before anything is saved; an invalid pair cancels Apply and
                // keeps the old registration.
                Jalrovel.Reegenerator.Generators.LicenseInfo registration = new Generators.LicenseInfo(this.EmailAddress, this.SerialNumber);
                if (!registration.IsRegistered)
                {
                    System.Windows.Forms.MessageBox.Show(this, "Cannot register Reegenerator. Email address or serial number are incorrect.",
                        "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    e.ApplyBehavior = ApplyKind.Cancel;
                    return;
                }
                else if (wasRegistered != registration.IsRegistered ||
                    oldLicensiesNo != registration.LicensesNo.GetValueOrDefault() ||
                    oldEmailAddress != registration.EmailAddress ||
                    oldSerialNumber != registration.SerialNumber)
                {
                    // The licence dialog appears only when the validated pair differs from the
                    // stored registration in state, count, email or serial. Re-applying the same
                    // pair goes straight to the save, and declining the dialog cancels Apply.
                    UI.ShowLicense registerForm = new UI.ShowLicense();
                    if (registerForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        e.ApplyBehavior = ApplyKind.Cancel;
                        return;
                    }
                }
            }
            // base.OnApply triggers SaveSettingsToStorage, which refreshes CustomTool.LicenseInfo
            // used below.
            base.OnApply(e);
            // When both fields were empty (registeredParamsNo 0), the save has just stored empty
            // values. The rebuilt LicenseInfo then reports unregistered, so an earlier
            // registration leads to the un-registered message.
            bool isRegistered = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.IsRegistered;
            ushort licensesNo = Jalrovel.Reegenerator.Generators.CustomTool.LicenseInfo.LicensesNo.GetValueOrDefault();
            // A message appears only when registration state or licence count changed, not for an
            // unchanged re-apply.
            if (isRegistered != wasRegistered || licensesNo != oldLicensiesNo)
            {
                if (isRegistered)
                {
                    System.Windows.Forms.MessageBox.Show(this, string.Format("Reegenerator has been registered for {0} licenses.", licensesNo),
                        "Reegenerator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, "Reegenerator has been un-registered.",
                        "Reegenerator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
        }
    }
}
