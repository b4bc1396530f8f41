/*
 * Shows the license as RTF from resources in a read-only box when the dialog loads. "I Agree"
 * closes the dialog with OK, and "I Disagree" closes it with Cancel. Enter and Escape map to these
 * buttons through AcceptButton and CancelButton, so the caller reads the answer from DialogResult.
 */
using Jalrovel.Reegenerator.VsPackage.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    public class ShowLicense : Form
    {
        private IContainer components;
        private Button _btnAgree;
        private Button _btnDisagree;
        private RichTextBox _rtbEULA;
        public ShowLicense()
        {
            InitializeComponent();
        }
        private void _btnDisagree_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        private void _btnAgree_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        private void ShowLicense_Load(object sender, EventArgs e)
        {
            // The Rtf setter expects RTF markup, and the RichTextBox rejects text that is not
            // valid RTF.
            _rtbEULA.Rtf = Resources.ReegeneratorEULA;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            _btnAgree = new Button();
            _btnDisagree = new Button();
            _rtbEULA = new RichTextBox();
            SuspendLayout();
            _btnAgree.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            _btnAgree.Location = new Point(630, 531);
            _btnAgree.Name = "_btnAgree";
            _btnAgree.Size = new Size(150, 23);
            _btnAgree.TabIndex = 2;
            _btnAgree.Text = "I Agree";
            _btnAgree.UseVisualStyleBackColor = true;
            _btnAgree.Click += new EventHandler(_btnAgree_Click);
            _btnDisagree.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            _btnDisagree.DialogResult = DialogResult.Cancel;
            _btnDisagree.Location = new Point(474, 531);
            _btnDisagree.Name = "_btnDisagree";
            _btnDisagree.Size = new Size(150, 23);
            _btnDisagree.TabIndex = 1;
            _btnDisagree.Text = "I Disagree";
            _btnDisagree.UseVisualStyleBackColor = true;
            _btnDisagree.Click += new EventHandler(_btnDisagree_Click);
            _rtbEULA.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            _rtbEULA.Location = new Point(13, 13);
            _rtbEULA.Name = "_rtbEULA";
            _rtbEULA.ReadOnly = true;
            _rtbEULA.Size = new Size(767, 512);
            _rtbEULA.TabIndex = 0;
            _rtbEULA.TabStop = false;
            _rtbEULA.Text = "";
            AcceptButton = _btnAgree;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _btnDisagree;
            ClientSize = new Size(792, 566);
            Controls.Add(_rtbEULA);
            Controls.Add(_btnDisagree);
            Controls.Add(_btnAgree);
            MinimizeBox = false;
            Name = "ShowLicense";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Reegenerator License";
            Load += new EventHandler(ShowLicense_Load);
            ResumeLayout(false);
        }
    }
}
