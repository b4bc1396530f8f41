/*
 * Handles registration from a standalone dialog. The Register button's handler steps through the
 * checks in order: both trimmed fields must be non-empty, LicenseInfo must accept the pair, and
 * the licence dialog must return OK. Only then does it write the pair to Constants, reset the
 * cached CustomTool.LicenseInfo and set DialogResult. Each early return leaves the form open with
 * its input; Cancel closes it without saving.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalrovel.Reegenerator.VsPackage.Properties;

namespace Jalrovel.Reegenerator.Wizards.Register
{
    /// <summary>
    /// Registration dialog: an email address and a serial number. The pair is checked by
    /// <see cref="Generators.LicenseInfo"/>; a refused pair is reported and the dialog stays open,
    /// nothing saved. An accepted pair needs the licence agreed to (ShowLicense) before it is
    /// saved, as on the options page.
    /// </summary>
    public class Register : Form
    {
        private Header _header;
        private Label _lblEmail;
        private TextBox _txtEmail;
        private Label _lblSerial;
        private TextBox _txtSerial;
        private Button _btnRegister;
        private Button _btnCancel;

        public Register()
        {
            InitializeComponent();
        }

        private void _btnRegister_Click(object sender, EventArgs e)
        {
            // Trimming makes whitespace-only input count as empty and keeps surrounding spaces out
            // of the validation.
            string email = _txtEmail.Text.Trim();
            string serial = _txtSerial.Text.Trim();
            if (email.Length == 0 || serial.Length == 0)
            {
                MessageBox.Show(this, "Cannot register Reegenerator. You must specify both email address and serial number.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Generators.LicenseInfo registration = new Generators.LicenseInfo(email, serial);
            if (!registration.IsRegistered)
            {
                MessageBox.Show(this, "Cannot register Reegenerator. Email address or serial number are incorrect.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The licence dialog is disposed once it closes, whatever the user chose.
            using (VsPackage.UI.ShowLicense license = new VsPackage.UI.ShowLicense())
            {
                if (license.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }
            // The values saved are the ones the validated registration reports, not the raw text.
            Constants.RegistrationEmailAddress = registration.EmailAddress;
            Constants.RegistrationSerialNumber = registration.SerialNumber;
            // Read again from the saved values on next use.
            Generators.CustomTool.LicenseInfo = null;
            // The count comes from the validated registration; a missing count is shown as 0.
            MessageBox.Show(this, string.Format("Reegenerator has been registered for {0} licenses.", registration.LicensesNo.GetValueOrDefault()),
                "Reegenerator", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult closes the modal form and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// AcceptButton makes Enter run the register handler; CancelButton and the Cancel button's
        /// DialogResult make Escape or Cancel close the form with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            _header = new Header();
            _lblEmail = new Label();
            _txtEmail = new TextBox();
            _lblSerial = new Label();
            _txtSerial = new TextBox();
            _btnRegister = new Button();
            _btnCancel = new Button();
            SuspendLayout();
            _header.Description = "Register Reegenerator";
            _header.Dock = DockStyle.Top;
            _header.Image = Resources.Register128;
            _header.Name = "_header";
            _lblEmail.AutoSize = true;
            _lblEmail.Location = new Point(12, 75);
            _lblEmail.Name = "_lblEmail";
            _lblEmail.Text = "Email address:";
            _txtEmail.Location = new Point(110, 72);
            _txtEmail.Name = "_txtEmail";
            _txtEmail.Size = new Size(270, 20);
            _txtEmail.TabIndex = 0;
            _lblSerial.AutoSize = true;
            _lblSerial.Location = new Point(12, 105);
            _lblSerial.Name = "_lblSerial";
            _lblSerial.Text = "Serial number:";
            _txtSerial.Location = new Point(110, 102);
            _txtSerial.Name = "_txtSerial";
            _txtSerial.Size = new Size(270, 20);
            _txtSerial.TabIndex = 1;
            _btnRegister.Location = new Point(224, 140);
            _btnRegister.Name = "_btnRegister";
            _btnRegister.Size = new Size(75, 23);
            _btnRegister.TabIndex = 2;
            _btnRegister.Text = "Register";
            _btnRegister.Click += new EventHandler(_btnRegister_Click);
            _btnCancel.DialogResult = DialogResult.Cancel;
            _btnCancel.Location = new Point(305, 140);
            _btnCancel.Name = "_btnCancel";
            _btnCancel.Size = new Size(75, 23);
            _btnCancel.TabIndex = 3;
            _btnCancel.Text = "Cancel";
            AcceptButton = _btnRegister;
            CancelButton = _btnCancel;
            ClientSize = new Size(392, 175);
            Controls.AddRange(new Control[] { _header, _lblEmail, _txtEmail, _lblSerial, _txtSerial, _btnRegister, _btnCancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Register";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Reegenerator Registration";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
