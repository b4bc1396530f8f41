/*
 * Collects three choices for a Business Centric database provider: a renderers project, a business
 * project, and whether to create a database project and under what name. The constructor builds
 * the controls, then hands the solution to both project pickers. Callers read the results through
 * properties that go straight to the controls, so the values are only as current as the controls.
 * The wizard raises QueryWizardState, and the handler enables Next on page one and Finish on page
 * two from the live control state.
 */
namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    using System.Windows.Forms;
    using Jalrovel.Reegenerator.Wizards;
    using EnvDTE;

    /// <summary>
    /// Two-page wizard. Page one picks the renderers and business projects; page two decides
    /// whether to create a database project and under what name.
    /// </summary>
    public class DatabaseProviderWizardForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds both pages, in order. Its QueryWizardState event is the only place the form
        /// decides which buttons are enabled.
        /// </summary>
        private Wizard _wizard;
        private Page page1;
        private ProjectPicker _ppBusiness;
        private ProjectPicker _ppRenderers;
        private System.Windows.Forms.Label _lblTitlePage1;
        private System.Windows.Forms.RichTextBox _rtbPage1;
        private Header _headerPage1;
        private System.Windows.Forms.Label _lblBusinessProject;
        private System.Windows.Forms.Label _lblRenderersProject;
        private Page page2;
        private System.Windows.Forms.CheckBox _chkCreateDBProject;
        private Header _headerPage2;
        private System.Windows.Forms.Label _lblTitlePage2;
        private System.Windows.Forms.RichTextBox _rtbPage2;
        private System.Windows.Forms.Label _lblDBProjectName;
        private System.Windows.Forms.TextBox _txtDBProjectName;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit dispose and only when it exists;
            // base.Dispose runs in either case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseProviderWizardForm));
            this._wizard = new Jalrovel.Reegenerator.Wizards.Wizard();
            this.page1 = new Jalrovel.Reegenerator.Wizards.Page();
            this._lblBusinessProject = new System.Windows.Forms.Label();
            this._lblRenderersProject = new System.Windows.Forms.Label();
            this._ppBusiness = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
            this._ppRenderers = new Jalrovel.Reegenerator.Wizards.ProjectPicker();
            this._lblTitlePage1 = new System.Windows.Forms.Label();
            this._rtbPage1 = new System.Windows.Forms.RichTextBox();
            this._headerPage1 = new Jalrovel.Reegenerator.Wizards.Header();
            this.page2 = new Jalrovel.Reegenerator.Wizards.Page();
            this._lblDBProjectName = new System.Windows.Forms.Label();
            this._txtDBProjectName = new System.Windows.Forms.TextBox();
            this._rtbPage2 = new System.Windows.Forms.RichTextBox();
            this._chkCreateDBProject = new System.Windows.Forms.CheckBox();
            this._headerPage2 = new Jalrovel.Reegenerator.Wizards.Header();
            this._lblTitlePage2 = new System.Windows.Forms.Label();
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
            this._wizard.TabIndex = 22;
            this._wizard.QueryWizardState += new Jalrovel.Reegenerator.Wizards.QueryWizardStateHandler(this._wizard_QueryWizardState);
            // 
            // page1
            // 
            this.page1.Controls.Add(this._lblBusinessProject);
            this.page1.Controls.Add(this._lblRenderersProject);
            this.page1.Controls.Add(this._ppBusiness);
            this.page1.Controls.Add(this._ppRenderers);
            this.page1.Controls.Add(this._lblTitlePage1);
            this.page1.Controls.Add(this._rtbPage1);
            this.page1.Controls.Add(this._headerPage1);
            this.page1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page1.Location = new System.Drawing.Point(0, 0);
            this.page1.Name = "page1";
            this.page1.Size = new System.Drawing.Size(642, 324);
            this.page1.TabIndex = 2;
            // 
            // _lblBusinessProject
            // 
            this._lblBusinessProject.AutoSize = true;
            this._lblBusinessProject.Location = new System.Drawing.Point(15, 137);
            this._lblBusinessProject.Name = "_lblBusinessProject";
            this._lblBusinessProject.Size = new System.Drawing.Size(49, 13);
            this._lblBusinessProject.TabIndex = 29;
            this._lblBusinessProject.Text = "Business";
            // 
            // _lblRenderersProject
            // 
            this._lblRenderersProject.AutoSize = true;
            this._lblRenderersProject.Location = new System.Drawing.Point(15, 110);
            this._lblRenderersProject.Name = "_lblRenderersProject";
            this._lblRenderersProject.Size = new System.Drawing.Size(56, 13);
            this._lblRenderersProject.TabIndex = 28;
            this._lblRenderersProject.Text = "Renderers";
            // 
            // _ppBusiness
            // 
            this._ppBusiness.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ppBusiness.Location = new System.Drawing.Point(80, 133);
            this._ppBusiness.Name = "_ppBusiness";
            this._ppBusiness.ProjectType = "Business";
            this._ppBusiness.ShowAll = false;
            this._ppBusiness.Size = new System.Drawing.Size(550, 21);
            this._ppBusiness.TabIndex = 27;
            // 
            // _ppRenderers
            // 
            this._ppRenderers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ppRenderers.Location = new System.Drawing.Point(80, 106);
            this._ppRenderers.Name = "_ppRenderers";
            this._ppRenderers.ProjectType = "RenderersLibrary";
            this._ppRenderers.ShowAll = false;
            this._ppRenderers.Size = new System.Drawing.Size(550, 21);
            this._ppRenderers.TabIndex = 26;
            // 
            // _lblTitlePage1
            // 
            this._lblTitlePage1.AutoSize = true;
            this._lblTitlePage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitlePage1.Location = new System.Drawing.Point(12, 80);
            this._lblTitlePage1.Name = "_lblTitlePage1";
            this._lblTitlePage1.Size = new System.Drawing.Size(307, 13);
            this._lblTitlePage1.TabIndex = 25;
            this._lblTitlePage1.Text = "What projects implement Business Centric functions?";
            // 
            // _rtbPage1
            // 
            this._rtbPage1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
            this._rtbPage1.Location = new System.Drawing.Point(3, 271);
            this._rtbPage1.Name = "_rtbPage1";
            this._rtbPage1.ReadOnly = true;
            this._rtbPage1.Size = new System.Drawing.Size(636, 50);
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
            this._headerPage1.Location = new System.Drawing.Point(0, 0);
            this._headerPage1.Name = "_headerPage1";
            this._headerPage1.Size = new System.Drawing.Size(642, 58);
            this._headerPage1.TabIndex = 21;
            // 
            // page2
            // 
            this.page2.Controls.Add(this._lblDBProjectName);
            this.page2.Controls.Add(this._txtDBProjectName);
            this.page2.Controls.Add(this._rtbPage2);
            this.page2.Controls.Add(this._chkCreateDBProject);
            this.page2.Controls.Add(this._headerPage2);
            this.page2.Controls.Add(this._lblTitlePage2);
            this.page2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page2.Location = new System.Drawing.Point(0, 0);
            this.page2.Name = "page2";
            this.page2.Size = new System.Drawing.Size(642, 324);
            this.page2.TabIndex = 3;
            // 
            // _lblDBProjectName
            // 
            this._lblDBProjectName.AutoSize = true;
            this._lblDBProjectName.Location = new System.Drawing.Point(15, 135);
            this._lblDBProjectName.Name = "_lblDBProjectName";
            this._lblDBProjectName.Size = new System.Drawing.Size(71, 13);
            this._lblDBProjectName.TabIndex = 31;
            this._lblDBProjectName.Text = "Project Name";
            // 
            // _txtDBProjectName
            // 
            this._txtDBProjectName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDBProjectName.Location = new System.Drawing.Point(92, 132);
            this._txtDBProjectName.Name = "_txtDBProjectName";
            this._txtDBProjectName.Size = new System.Drawing.Size(538, 20);
            this._txtDBProjectName.TabIndex = 30;
            this._txtDBProjectName.Text = "Database";
            // 
            // _rtbPage2
            // 
            this._rtbPage2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._rtbPage2.BackColor = System.Drawing.SystemColors.Control;
            this._rtbPage2.Location = new System.Drawing.Point(3, 271);
            this._rtbPage2.Name = "_rtbPage2";
            this._rtbPage2.ReadOnly = true;
            this._rtbPage2.Size = new System.Drawing.Size(636, 50);
            this._rtbPage2.TabIndex = 29;
            this._rtbPage2.TabStop = false;
            this._rtbPage2.Text = "Choose the option of creating a database project. \nIt will be added to the same s" +
                "olution as the database and will contain links to sql files generated in the Da" +
                "tabase Business Provider project.";
            // 
            // _chkCreateDBProject
            // 
            this._chkCreateDBProject.AutoSize = true;
            this._chkCreateDBProject.Checked = true;
            this._chkCreateDBProject.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkCreateDBProject.Location = new System.Drawing.Point(15, 106);
            this._chkCreateDBProject.Name = "_chkCreateDBProject";
            this._chkCreateDBProject.Size = new System.Drawing.Size(294, 17);
            this._chkCreateDBProject.TabIndex = 28;
            this._chkCreateDBProject.Text = "Create a database project with links to generated sql files";
            this._chkCreateDBProject.UseVisualStyleBackColor = true;
            // 
            // _headerPage2
            // 
            this._headerPage2.BackColor = System.Drawing.SystemColors.Window;
            this._headerPage2.Description = "Choose Database project option";
            this._headerPage2.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerPage2.Image = global::Jalrovel.BusinessCentric.Properties.Resources.Info48;
            this._headerPage2.Location = new System.Drawing.Point(0, 0);
            this._headerPage2.Name = "_headerPage2";
            this._headerPage2.Size = new System.Drawing.Size(642, 58);
            this._headerPage2.TabIndex = 27;
            // 
            // _lblTitlePage2
            // 
            this._lblTitlePage2.AutoSize = true;
            this._lblTitlePage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitlePage2.Location = new System.Drawing.Point(12, 80);
            this._lblTitlePage2.Name = "_lblTitlePage2";
            this._lblTitlePage2.Size = new System.Drawing.Size(239, 13);
            this._lblTitlePage2.TabIndex = 26;
            this._lblTitlePage2.Text = "Do you want to create database project?";
            // 
            // DatabaseProviderWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(642, 373);
            this.Controls.Add(this._wizard);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "DatabaseProviderWizardForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Database Business Provider";
            this._wizard.ResumeLayout(false);
            this.page1.ResumeLayout(false);
            this.page1.PerformLayout();
            this.page2.ResumeLayout(false);
            this.page2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Leaves both pickers with a null solution until Solution is assigned.
        /// </summary>
        public DatabaseProviderWizardForm()
            : this(null)
        {
        }

        public DatabaseProviderWizardForm(Solution solution)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the pickers this setter writes to.
            // The parameterless constructor passes null here.
            Solution = solution;
        }

        /// <summary>
        /// Gets or sets the solution
        /// </summary>
        /// <value>The solution.</value>
        public Solution Solution
        {
            get
            {
                // Only the renderers picker is read back. The setter assigns both pickers, so they
                // share one solution.
                return _ppRenderers.Solution;
            }
            set
            {
                _ppRenderers.Solution = value;
                _ppBusiness.Solution = value;
            }
        }

        /// <summary>
        /// Gets the selected generator project
        /// </summary>
        /// <value>The selected generator project.</value>
        public string GeneratorProject
        {
            // There is no setter, so the selection can only come from the renderers picker; an
            // empty or null result keeps Next disabled on page one.
            get
            {
                return _ppRenderers.SelectedProject;
            }
        }

        /// <summary>
        /// Gets the selected business project
        /// </summary>
        /// <value>The selected business project.</value>
        public string BusinessProject
        {
            get
            {
                return _ppBusiness.SelectedProject;
            }
        }


        /// <summary>
        /// Reads and writes the checkbox itself, so the value starts as true from the designer.
        /// Setting it to false also removes the name requirement for Finish.
        /// </summary>
        public bool GenerateDBProject
        {
            get
            {
                return _chkCreateDBProject.Checked;
            }
            set
            {
                _chkCreateDBProject.Checked = value;
            }
        }

        /// <summary>
        /// The designer default is "Database". An empty name is accepted only while the checkbox is
        /// cleared.
        /// </summary>
        public string DbProjectName
        {
            // Returns the text exactly as typed, with no trimming.
            get
            {
                return _txtDBProjectName.Text;
            }
            set
            {
                _txtDBProjectName.Text = value;
            }
        }

        /// <summary>
        /// Both checks run against the current control values each time the wizard asks. Each page
        /// sets only its own flag: NextEnabled on page one and FinishEnabled on page two.
        /// </summary>
        private void _wizard_QueryWizardState(object sender, Jalrovel.Reegenerator.Wizards.QueryWizardStateEventArgs e)
        {
            if (_wizard.ActivePage == page1)
            {
                // Next stays disabled until both pickers report a non-empty selection.
                e.NextEnabled = !string.IsNullOrEmpty(GeneratorProject) &&
                    !string.IsNullOrEmpty(BusinessProject); 
            }

            // Example: box checked and name "" gives !true || 0 > 0, which is false, so Finish is
            // disabled. Box cleared with name "" gives true.
            if (_wizard.ActivePage == page2)
            {
                // A name is required only when a database project is requested. A whitespace-only
                // name passes this check.
                e.FinishEnabled = !_chkCreateDBProject.Checked || _txtDBProjectName.Text.Length > 0;
            }
        }
    }
}
