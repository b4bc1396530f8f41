/*
 * A two-page wizard dialog that asks for a renderers project and an XML namespace. Assigning
 * Solution hands it to the project picker and fills the namespace box with a default built from
 * the solution file name and the constructor's name. The wizard's state query enables Next on the
 * first page only once a project is picked, and Finish on the second. Callers read
 * GeneratorProject and XmlNamespace for the results.
 */
using System;
using System.Windows.Forms;
using System.IO;
using EnvDTE;
using Jalrovel.Reegenerator.Wizards;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	public class BusinessWizardForm : Form
	{
		#region Class members
		private System.ComponentModel.Container components = null;

		private readonly string _name;
		private Wizard _wizard;
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region InitializeComponent
		private Page page1;
		private Header _headerPage1;
		private System.Windows.Forms.RichTextBox _rtbPage1;
		private System.Windows.Forms.Label _lblTitlePage1;
		private ProjectPicker _ppGenerators;
		private Page page2;
		private System.Windows.Forms.TextBox _txtXmlNamespace;
		private System.Windows.Forms.Label _lblTitlePage2;
		private System.Windows.Forms.RichTextBox _rtbPage2;
		private Header _headerPage2;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusinessWizardForm));
			this._wizard = new Jalrovel.Reegenerator.Wizards.Wizard();
			this.page1 = new Jalrovel.Reegenerator.Wizards.Page();
			this._ppGenerators = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
			this._lblTitlePage1 = new System.Windows.Forms.Label();
			this._rtbPage1 = new System.Windows.Forms.RichTextBox();
			this._headerPage1 = new Jalrovel.Reegenerator.Wizards.Header();
			this.page2 = new Jalrovel.Reegenerator.Wizards.Page();
			this._txtXmlNamespace = new System.Windows.Forms.TextBox();
			this._lblTitlePage2 = new System.Windows.Forms.Label();
			this._rtbPage2 = new System.Windows.Forms.RichTextBox();
			this._headerPage2 = new Jalrovel.Reegenerator.Wizards.Header();
			this._wizard.SuspendLayout();
			this.page1.SuspendLayout();
			this.page2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _wizard
			// 
			this._wizard.ActivePage = this.page1;
			this._wizard.ActivePageIndex = 0;
			this._wizard.Controls.Add(this.page1);
			this._wizard.Controls.Add(this.page2);
			this._wizard.Dock = System.Windows.Forms.DockStyle.Fill;
			this._wizard.Location = new System.Drawing.Point(0, 0);
			this._wizard.Name = "_wizard";
			this._wizard.Pages.Add(this.page1);
			this._wizard.Pages.Add(this.page2);
			this._wizard.SetFormButtonDefaults = true;
			this._wizard.Size = new System.Drawing.Size(642, 373);
			this._wizard.TabIndex = 21;
			this._wizard.QueryWizardState += new Jalrovel.Reegenerator.Wizards.QueryWizardStateHandler(this._wizard_QueryWizardState);
			// 
			// page1
			// 
			this.page1.Controls.Add(this._ppGenerators);
			this.page1.Controls.Add(this._lblTitlePage1);
			this.page1.Controls.Add(this._rtbPage1);
			this.page1.Controls.Add(this._headerPage1);
			this.page1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.page1.Location = new System.Drawing.Point(0, 0);
			this.page1.Name = "page1";
			this.page1.Size = new System.Drawing.Size(642, 324);
			this.page1.TabIndex = 2;
			// 
			// _ppGenerators
			// 
			this._ppGenerators.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._ppGenerators.Location = new System.Drawing.Point(15, 106);
			this._ppGenerators.Name = "_ppGenerators";
			this._ppGenerators.ProjectType = "RenderersLibrary";
			this._ppGenerators.ShowAll = false;
			this._ppGenerators.Size = new System.Drawing.Size(615, 21);
			this._ppGenerators.TabIndex = 26;
			// 
			// _lblTitlePage1
			// 
			this._lblTitlePage1.AutoSize = true;
			this._lblTitlePage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblTitlePage1.Location = new System.Drawing.Point(12, 80);
			this._lblTitlePage1.Name = "_lblTitlePage1";
			this._lblTitlePage1.Size = new System.Drawing.Size(316, 13);
			this._lblTitlePage1.TabIndex = 25;
			this._lblTitlePage1.Text = "What project contains the Business Centric renderers?";
			// 
			// _rtbPage1
			// 
			this._rtbPage1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
			this._rtbPage1.Location = new System.Drawing.Point(3, 271);
			this._rtbPage1.Name = "_rtbPage1";
			this._rtbPage1.ReadOnly = true;
			this._rtbPage1.Size = new System.Drawing.Size(636, 50);
			this._rtbPage1.TabIndex = 24;
			this._rtbPage1.TabStop = false;
			this._rtbPage1.Text = "Select the generators code library project containing the Business Centric genera" +
				"tors.\nThis project should normally have been created using the first Business Cen" +
				"tric project type.";
			// 
			// _headerPage1
			// 
			this._headerPage1.BackColor = System.Drawing.SystemColors.Window;
			this._headerPage1.Description = "Choose the Business Centric renderers project";
			this._headerPage1.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPage1.Image = Jalrovel.BusinessCentric.Properties.Resources.Renderer48;
			this._headerPage1.Location = new System.Drawing.Point(0, 0);
			this._headerPage1.Name = "_headerPage1";
			this._headerPage1.Size = new System.Drawing.Size(642, 58);
			this._headerPage1.TabIndex = 21;
			// 
			// page2
			// 
			this.page2.Controls.Add(this._txtXmlNamespace);
			this.page2.Controls.Add(this._lblTitlePage2);
			this.page2.Controls.Add(this._rtbPage2);
			this.page2.Controls.Add(this._headerPage2);
			this.page2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.page2.Location = new System.Drawing.Point(0, 0);
			this.page2.Name = "page2";
			this.page2.Size = new System.Drawing.Size(642, 324);
			this.page2.TabIndex = 3;
			// 
			// _txtXmlNamespace
			// 
			this._txtXmlNamespace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._txtXmlNamespace.Location = new System.Drawing.Point(15, 106);
			this._txtXmlNamespace.Name = "_txtXmlNamespace";
			this._txtXmlNamespace.Size = new System.Drawing.Size(615, 20);
			this._txtXmlNamespace.TabIndex = 29;
			// 
			// _lblTitlePage2
			// 
			this._lblTitlePage2.AutoSize = true;
			this._lblTitlePage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblTitlePage2.Location = new System.Drawing.Point(12, 80);
			this._lblTitlePage2.Name = "_lblTitlePage2";
			this._lblTitlePage2.Size = new System.Drawing.Size(384, 13);
			this._lblTitlePage2.TabIndex = 28;
			this._lblTitlePage2.Text = "What is the XML namespace to be used as root for XML schemas?";
			// 
			// _rtbPage2
			// 
			this._rtbPage2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this._rtbPage2.BackColor = System.Drawing.SystemColors.Control;
			this._rtbPage2.Location = new System.Drawing.Point(3, 271);
			this._rtbPage2.Name = "_rtbPage2";
			this._rtbPage2.ReadOnly = true;
			this._rtbPage2.Size = new System.Drawing.Size(636, 50);
			this._rtbPage2.TabIndex = 27;
			this._rtbPage2.TabStop = false;
			this._rtbPage2.Text = "Select the generators code library project containing the Business Centric genera" +
				"tors.\nThis project should normally have been created using the first Business Cen" +
				"tric project type.";
			// 
			// _headerPage2
			// 
			this._headerPage2.BackColor = System.Drawing.SystemColors.Window;
			this._headerPage2.Description = "Choose the XML namespace";
			this._headerPage2.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPage2.Image = Jalrovel.BusinessCentric.Properties.Resources.Info48;
			this._headerPage2.Location = new System.Drawing.Point(0, 0);
			this._headerPage2.Name = "_headerPage2";
			this._headerPage2.Size = new System.Drawing.Size(642, 58);
			this._headerPage2.TabIndex = 26;
			// 
			// BusinessWizardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(642, 373);
			this.Controls.Add(this._wizard);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "BusinessWizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Business";
			this._wizard.ResumeLayout(false);
			this.page1.ResumeLayout(false);
			this.page1.PerformLayout();
			this.page2.ResumeLayout(false);
			this.page2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Constructors
		public BusinessWizardForm() : this( null, null) {}
		public BusinessWizardForm(Solution solution, string name )
		{
			// A null name becomes empty, so the default namespace ends in a bare colon.
			_name = name ?? string.Empty;

			// Must precede the Solution assignment, whose setter writes to controls created here.
			InitializeComponent();
			Solution = solution;
		}
		#endregion

		#region Properties
		public Solution Solution
		{
			get { return _ppGenerators.Solution; }
			set 
			{ 
				_ppGenerators.Solution = value;
				// A null solution leaves the namespace text as it was.
				if( value != null )
				{
					string solutionName = Path.GetFileNameWithoutExtension( value.FullName );
					// For example, a solution file Shop.sln with name "Orders" gives
					// "urn:Shop:Orders".
					_txtXmlNamespace.Text = string.Format( "urn:{0}:{1}", solutionName, _name );
				}
			}
		}

		public string GeneratorProject
		{
			get { return _ppGenerators.SelectedProject; }
		}

		public string XmlNamespace
		{
			get { return _txtXmlNamespace.Text; }
		}
		#endregion

		#region Event handlers
		
		private void _wizard_QueryWizardState(
			object sender, 
			QueryWizardStateEventArgs e)
		{
			if( _wizard.ActivePage == page1 )
			{
				e.NextEnabled = ! string.IsNullOrEmpty( GeneratorProject );
			}
			else if( _wizard.ActivePage == page2 )
			{
				e.FinishEnabled = true;
			}
		}
		#endregion
	}
}
