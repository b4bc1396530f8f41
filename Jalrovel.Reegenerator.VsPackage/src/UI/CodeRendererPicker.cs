using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalrovel.Reegenerator.Generators;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Modal dialog around a <see cref="DirectivePicker"/>: OK (or a double click / Enter on a
    /// renderer) closes it with the picked renderer in <see cref="Directive"/>; with nothing picked
    /// it says so and stays open.
    /// </summary>
    public class CodeRendererPicker : Form
    {
        private DirectivePicker _picker;
        private Button _btnOK;
        private Button _btnCancel;
        private RgenAttachedRenderer _directive;

        public CodeRendererPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The item the renderer is picked for; set before the dialog is shown.
        /// </summary>
        [Browsable(false)]
        public EnvDTE.ProjectItem ProjectItem
        {
            set { _picker.ProjectItem = value; }
        }

        /// <summary>
        /// The renderer picked; null until the dialog closed with OK.
        /// </summary>
        [Browsable(false)]
        public RgenAttachedRenderer Directive
        {
            get { return _directive; }
        }

        private void Pick(object sender, EventArgs e)
        {
            _directive = _picker.Directive;
            if (_directive == null)
            {
                MessageBox.Show(this, "Select a renderer first.", "Reegenerator", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            _picker = new DirectivePicker();
            _btnOK = new Button();
            _btnCancel = new Button();
            SuspendLayout();
            _picker.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _picker.Location = new Point(6, 6);
            _picker.Name = "_picker";
            _picker.Size = new Size(675, 309);
            _picker.TabIndex = 0;
            _picker.DirectivePicked += new EventHandler(Pick);
            _btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btnOK.Location = new Point(525, 323);
            _btnOK.Name = "_btnOK";
            _btnOK.Size = new Size(75, 23);
            _btnOK.TabIndex = 1;
            _btnOK.Text = "OK";
            _btnOK.Click += new EventHandler(Pick);
            _btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btnCancel.DialogResult = DialogResult.Cancel;
            _btnCancel.Location = new Point(606, 323);
            _btnCancel.Name = "_btnCancel";
            _btnCancel.Size = new Size(75, 23);
            _btnCancel.TabIndex = 2;
            _btnCancel.Text = "Cancel";
            CancelButton = _btnCancel;
            ClientSize = new Size(687, 352);
            Controls.Add(_picker);
            Controls.Add(_btnOK);
            Controls.Add(_btnCancel);
            MinimizeBox = false;
            Name = "CodeRendererPicker";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Choose Code Renderer";
            ResumeLayout(false);
        }
    }
}
