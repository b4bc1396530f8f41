namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	partial class UIWebSiteWizardForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( UIWebSiteWizardForm ) );
			this._wizard = new Jalrovel.Reegenerator.Wizards.Wizard();
			this.page1 = new Jalrovel.Reegenerator.Wizards.Page();
			this._lblWebServicesSite = new System.Windows.Forms.Label();
			this._ppWebServicesSite = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
			this._lblWebServiceProvider = new System.Windows.Forms.Label();
			this._ppWebServiceProvider = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
			this._lblDatabaseProject = new System.Windows.Forms.Label();
			this._ppDatabase = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
			this._lblBusinessProject = new System.Windows.Forms.Label();
			this._ppBusiness = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
			this._lblTitlePage1 = new System.Windows.Forms.Label();
			this._rtbPage1 = new System.Windows.Forms.RichTextBox();
			this._headerPage1 = new Jalrovel.Reegenerator.Wizards.Header();
			this._wizard.SuspendLayout();
			this.page1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _wizard
			// 
			this._wizard.ActivePage = this.page1;
			this._wizard.ActivePageIndex = 0;
			this._wizard.Controls.Add( this.page1 );
			this._wizard.Dock = System.Windows.Forms.DockStyle.Fill;
			this._wizard.Location = new System.Drawing.Point( 0, 0 );
			this._wizard.Name = "_wizard";
			this._wizard.Pages.Add( this.page1 );
			this._wizard.SetFormButtonDefaults = true;
			this._wizard.Size = new System.Drawing.Size( 642, 373 );
			this._wizard.TabIndex = 23;
			this._wizard.QueryWizardState += new Jalrovel.Reegenerator.Wizards.QueryWizardStateHandler( this._wizard_QueryWizardState );
			// 
			// page1
			// 
			this.page1.Controls.Add( this._lblWebServicesSite );
			this.page1.Controls.Add( this._ppWebServicesSite );
			this.page1.Controls.Add( this._lblWebServiceProvider );
			this.page1.Controls.Add( this._ppWebServiceProvider );
			this.page1.Controls.Add( this._lblDatabaseProject );
			this.page1.Controls.Add( this._ppDatabase );
			this.page1.Controls.Add( this._lblBusinessProject );
			this.page1.Controls.Add( this._ppBusiness );
			this.page1.Controls.Add( this._lblTitlePage1 );
			this.page1.Controls.Add( this._rtbPage1 );
			this.page1.Controls.Add( this._headerPage1 );
			this.page1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.page1.Location = new System.Drawing.Point( 0, 0 );
			this.page1.Name = "page1";
			this.page1.Size = new System.Drawing.Size( 642, 324 );
			this.page1.TabIndex = 2;
			// 
			// _lblWebServicesSite
			// 
			this._lblWebServicesSite.AutoSize = true;
			this._lblWebServicesSite.Location = new System.Drawing.Point( 15, 164 );
			this._lblWebServicesSite.Name = "_lblWebServicesSite";
			this._lblWebServicesSite.Size = new System.Drawing.Size( 95, 13 );
			this._lblWebServicesSite.TabIndex = 35;
			this._lblWebServicesSite.Text = "Web Services Site";
			// 
			// _ppWebServicesSite
			// 
			this._ppWebServicesSite.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._ppWebServicesSite.Location = new System.Drawing.Point( 129, 160 );
			this._ppWebServicesSite.Name = "_ppWebServicesSite";
			this._ppWebServicesSite.ProjectType = "WebServicesSite";
			this._ppWebServicesSite.ShowAll = false;
			this._ppWebServicesSite.Size = new System.Drawing.Size( 501, 21 );
			this._ppWebServicesSite.TabIndex = 3;
			// 
			// _lblWebServiceProvider
			// 
			this._lblWebServiceProvider.AutoSize = true;
			this._lblWebServiceProvider.Location = new System.Drawing.Point( 15, 192 );
			this._lblWebServiceProvider.Name = "_lblWebServiceProvider";
			this._lblWebServiceProvider.Size = new System.Drawing.Size( 111, 13 );
			this._lblWebServiceProvider.TabIndex = 33;
			this._lblWebServiceProvider.Text = "Web Service Provider";
			// 
			// _ppWebServiceProvider
			// 
			this._ppWebServiceProvider.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._ppWebServiceProvider.Location = new System.Drawing.Point( 129, 188 );
			this._ppWebServiceProvider.Name = "_ppWebServiceProvider";
			this._ppWebServiceProvider.ProjectType = "WebServiceProvider";
			this._ppWebServiceProvider.ShowAll = false;
			this._ppWebServiceProvider.Size = new System.Drawing.Size( 501, 21 );
			this._ppWebServiceProvider.TabIndex = 4;
			// 
			// _lblDatabaseProject
			// 
			this._lblDatabaseProject.AutoSize = true;
			this._lblDatabaseProject.Location = new System.Drawing.Point( 15, 137 );
			this._lblDatabaseProject.Name = "_lblDatabaseProject";
			this._lblDatabaseProject.Size = new System.Drawing.Size( 95, 13 );
			this._lblDatabaseProject.TabIndex = 31;
			this._lblDatabaseProject.Text = "Database Provider";
			// 
			// _ppDatabase
			// 
			this._ppDatabase.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._ppDatabase.Location = new System.Drawing.Point( 129, 133 );
			this._ppDatabase.Name = "_ppDatabase";
			this._ppDatabase.ProjectType = "DatabaseProvider";
			this._ppDatabase.ShowAll = false;
			this._ppDatabase.Size = new System.Drawing.Size( 501, 21 );
			this._ppDatabase.TabIndex = 2;
			// 
			// _lblBusinessProject
			// 
			this._lblBusinessProject.AutoSize = true;
			this._lblBusinessProject.Location = new System.Drawing.Point( 15, 110 );
			this._lblBusinessProject.Name = "_lblBusinessProject";
			this._lblBusinessProject.Size = new System.Drawing.Size( 49, 13 );
			this._lblBusinessProject.TabIndex = 29;
			this._lblBusinessProject.Text = "Business";
			// 
			// _ppBusiness
			// 
			this._ppBusiness.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._ppBusiness.Location = new System.Drawing.Point( 129, 106 );
			this._ppBusiness.Name = "_ppBusiness";
			this._ppBusiness.ProjectType = "Business";
			this._ppBusiness.ShowAll = false;
			this._ppBusiness.Size = new System.Drawing.Size( 501, 21 );
			this._ppBusiness.TabIndex = 1;
			// 
			// _lblTitlePage1
			// 
			this._lblTitlePage1.AutoSize = true;
			this._lblTitlePage1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( byte ) ( 0 ) ) );
			this._lblTitlePage1.Location = new System.Drawing.Point( 12, 80 );
			this._lblTitlePage1.Name = "_lblTitlePage1";
			this._lblTitlePage1.Size = new System.Drawing.Size( 307, 13 );
			this._lblTitlePage1.TabIndex = 25;
			this._lblTitlePage1.Text = "What projects implement Business Centric functions?";
			// 
			// _rtbPage1
			// 
			this._rtbPage1.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
			this._rtbPage1.Location = new System.Drawing.Point( 3, 271 );
			this._rtbPage1.Name = "_rtbPage1";
			this._rtbPage1.ReadOnly = true;
			this._rtbPage1.Size = new System.Drawing.Size( 636, 50 );
			this._rtbPage1.TabIndex = 20;
			this._rtbPage1.TabStop = false;
			this._rtbPage1.Text = "Select the projects that implement the indicated Business Centric function.";
			// 
			// _headerPage1
			// 
			this._headerPage1.BackColor = System.Drawing.SystemColors.Window;
			this._headerPage1.Description = "Choose the Business Centric projects";
			this._headerPage1.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPage1.Image = global::Jalrovel.BusinessCentric.Properties.Resources.Renderer48;
			this._headerPage1.Location = new System.Drawing.Point( 0, 0 );
			this._headerPage1.Name = "_headerPage1";
			this._headerPage1.Size = new System.Drawing.Size( 642, 58 );
			this._headerPage1.TabIndex = 21;
			// 
			// UIWebSiteWizardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 642, 373 );
			this.Controls.Add( this._wizard );
			this.Icon = ( ( System.Drawing.Icon ) ( resources.GetObject( "$this.Icon" ) ) );
			this.MinimizeBox = false;
			this.Name = "UIWebSiteWizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web Services Site";
			this._wizard.ResumeLayout( false );
			this.page1.ResumeLayout( false );
			this.page1.PerformLayout();
			this.ResumeLayout( false );

		}

		#endregion

		private Jalrovel.Reegenerator.Wizards.Wizard _wizard;
		private Jalrovel.Reegenerator.Wizards.Page page1;
		private System.Windows.Forms.Label _lblBusinessProject;
		private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppBusiness;
		private System.Windows.Forms.Label _lblTitlePage1;
		private System.Windows.Forms.RichTextBox _rtbPage1;
		private Jalrovel.Reegenerator.Wizards.Header _headerPage1;
		private System.Windows.Forms.Label _lblWebServiceProvider;
		private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppWebServiceProvider;
		private System.Windows.Forms.Label _lblDatabaseProject;
		private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppDatabase;
		private System.Windows.Forms.Label _lblWebServicesSite;
		private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppWebServicesSite;
	}
}
