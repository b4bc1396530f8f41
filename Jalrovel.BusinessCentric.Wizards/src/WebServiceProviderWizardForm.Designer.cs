namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    partial class WebServiceProviderWizardForm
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
            if ( disposing && ( components != null ) )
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( WebServiceProviderWizardForm ) );
            this._wizard = new Jalrovel.Reegenerator.Wizards.Wizard();
            this.page1 = new Jalrovel.Reegenerator.Wizards.Page();
            this._lblWebServiceImplementation = new System.Windows.Forms.Label();
            this._ppWebServiceImplementation = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
            this._lblBusinessProject = new System.Windows.Forms.Label();
            this._lblRenderersProject = new System.Windows.Forms.Label();
            this._ppBusiness = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
            this._ppRenderers = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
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
            this._wizard.TabIndex = 24;
            this._wizard.QueryWizardState += new Jalrovel.Reegenerator.Wizards.QueryWizardStateHandler( _wizard_QueryWizardState );
            // 
            // page1
            // 
            this.page1.Controls.Add( this._lblWebServiceImplementation );
            this.page1.Controls.Add( this._ppWebServiceImplementation );
            this.page1.Controls.Add( this._lblBusinessProject );
            this.page1.Controls.Add( this._lblRenderersProject );
            this.page1.Controls.Add( this._ppBusiness );
            this.page1.Controls.Add( this._ppRenderers );
            this.page1.Controls.Add( this._lblTitlePage1 );
            this.page1.Controls.Add( this._rtbPage1 );
            this.page1.Controls.Add( this._headerPage1 );
            this.page1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page1.Location = new System.Drawing.Point( 0, 0 );
            this.page1.Name = "page1";
            this.page1.Size = new System.Drawing.Size( 642, 324 );
            this.page1.TabIndex = 2;
            // 
            // _lblWebServiceImplementation
            // 
            this._lblWebServiceImplementation.AutoSize = true;
            this._lblWebServiceImplementation.Location = new System.Drawing.Point( 15, 164 );
            this._lblWebServiceImplementation.Name = "_lblWebServiceImplementation";
            this._lblWebServiceImplementation.Size = new System.Drawing.Size( 140, 13 );
            this._lblWebServiceImplementation.TabIndex = 33;
            this._lblWebServiceImplementation.Text = "WebService Implementation";
            // 
            // _ppWebServiceImplementation
            // 
            this._ppWebServiceImplementation.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this._ppWebServiceImplementation.Location = new System.Drawing.Point( 161, 160 );
            this._ppWebServiceImplementation.Name = "_ppWebServiceImplementation";
            this._ppWebServiceImplementation.ProjectType = "WebServiceImplementation";
            this._ppWebServiceImplementation.ShowAll = false;
            this._ppWebServiceImplementation.Size = new System.Drawing.Size( 469, 21 );
            this._ppWebServiceImplementation.TabIndex = 32;
            // 
            // _lblBusinessProject
            // 
            this._lblBusinessProject.AutoSize = true;
            this._lblBusinessProject.Location = new System.Drawing.Point( 15, 137 );
            this._lblBusinessProject.Name = "_lblBusinessProject";
            this._lblBusinessProject.Size = new System.Drawing.Size( 49, 13 );
            this._lblBusinessProject.TabIndex = 29;
            this._lblBusinessProject.Text = "Business";
            // 
            // _lblRenderersProject
            // 
            this._lblRenderersProject.AutoSize = true;
            this._lblRenderersProject.Location = new System.Drawing.Point( 15, 110 );
            this._lblRenderersProject.Name = "_lblRenderersProject";
            this._lblRenderersProject.Size = new System.Drawing.Size( 56, 13 );
            this._lblRenderersProject.TabIndex = 28;
            this._lblRenderersProject.Text = "Renderers";
            // 
            // _ppBusiness
            // 
            this._ppBusiness.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this._ppBusiness.Location = new System.Drawing.Point( 161, 133 );
            this._ppBusiness.Name = "_ppBusiness";
            this._ppBusiness.ProjectType = "Business";
            this._ppBusiness.ShowAll = false;
            this._ppBusiness.Size = new System.Drawing.Size( 469, 21 );
            this._ppBusiness.TabIndex = 27;
            // 
            // _ppRenderers
            // 
            this._ppRenderers.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this._ppRenderers.Location = new System.Drawing.Point( 161, 106 );
            this._ppRenderers.Name = "_ppRenderers";
            this._ppRenderers.ProjectType = "RenderersLibrary";
            this._ppRenderers.ShowAll = false;
            this._ppRenderers.Size = new System.Drawing.Size( 469, 21 );
            this._ppRenderers.TabIndex = 26;
            // 
            // _lblTitlePage1
            // 
            this._lblTitlePage1.AutoSize = true;
            this._lblTitlePage1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this._lblTitlePage1.Location = new System.Drawing.Point( 12, 80 );
            this._lblTitlePage1.Name = "_lblTitlePage1";
            this._lblTitlePage1.Size = new System.Drawing.Size( 307, 13 );
            this._lblTitlePage1.TabIndex = 25;
            this._lblTitlePage1.Text = "What projects implement Business Centric functions?";
            // 
            // _rtbPage1
            // 
            this._rtbPage1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
            this._rtbPage1.Location = new System.Drawing.Point( 3, 271 );
            this._rtbPage1.Name = "_rtbPage1";
            this._rtbPage1.ReadOnly = true;
            this._rtbPage1.Size = new System.Drawing.Size( 636, 50 );
            this._rtbPage1.TabIndex = 24;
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
            // WebServiceProviderWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 642, 373 );
            this.Controls.Add( this._wizard );
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MinimizeBox = false;
            this.Name = "WebServiceProviderWizardForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Web Service Business Provider";
            this._wizard.ResumeLayout( false );
            this.page1.ResumeLayout( false );
            this.page1.PerformLayout();
            this.ResumeLayout( false );

        }

        #endregion

        private Jalrovel.Reegenerator.Wizards.Wizard _wizard;
        private Jalrovel.Reegenerator.Wizards.Page page1;
        private System.Windows.Forms.Label _lblWebServiceImplementation;
        private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppWebServiceImplementation;
        private System.Windows.Forms.Label _lblBusinessProject;
        private System.Windows.Forms.Label _lblRenderersProject;
        private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppBusiness;
        private Jalrovel.Reegenerator.Wizards.ProjectPicker _ppRenderers;
        private System.Windows.Forms.Label _lblTitlePage1;
        private System.Windows.Forms.RichTextBox _rtbPage1;
        private Jalrovel.Reegenerator.Wizards.Header _headerPage1;
    }
}
