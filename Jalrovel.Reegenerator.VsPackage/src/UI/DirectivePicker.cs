/*
 * A WinForms control that lets the user choose a code generator and turns that choice into an
 * RgenAttachedRenderer directive for the project item it is given. It has three tabs. On the
 * first, a solution project is chosen, built, and its generators listed. On the second, an
 * assembly file is picked through a dialog. The third holds a fixed built-in list. The project
 * list is filled on load or on switching to its tab, guarded by a one-time flag. A double-click or
 * Enter in any generator view raises DirectivePicked, after which the host reads Directive, which
 * reads the tab's selection and makes any path relative to the item's directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using EnvDTE;
using Jalrovel.Reegenerator.Generators;
using IO=System.IO;

using Jalrovel.Reegenerator;


namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// All selection state lives in the child controls, so the only extra fields are the target
    /// project item and the project-list load flag.
    /// </summary>
    public class DirectivePicker : UserControl
    {
        /// <summary>
        /// Owns the image list, timer and tooltip, so Dispose releases them together with this
        /// container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList _imageList;
        private System.Windows.Forms.Timer _timer;
        private System.Windows.Forms.ToolTip _toolTip;
        private System.Windows.Forms.OpenFileDialog _ofdAssembly;
        private System.Windows.Forms.TabControl tcSources;
        private System.Windows.Forms.TabPage tpProjects;
        private System.Windows.Forms.SplitContainer spltProjects;
        private System.Windows.Forms.CheckBox _chkShowAllProjects;
        private System.Windows.Forms.RadioButton rbUseProjectUniqueName;
        private System.Windows.Forms.RadioButton rbUseProjectPath;
        private System.Windows.Forms.SplitContainer spltProjectDetails;
        private System.Windows.Forms.ListView lvProjects;
        private System.Windows.Forms.ColumnHeader chProjectName;
        private System.Windows.Forms.ColumnHeader chProjectDirectory;
        /// <summary>
        /// Tree of generators found in the assembly built from the selected project. It is refilled
        /// or cleared by assigning AssemblyPath.
        /// </summary>
        private Jalrovel.Reegenerator.VsPackage.UI.AssemblyGeneratorsTreeView tvProjectsAssemblyGenerators;
        private System.Windows.Forms.TabPage tpBrowse;
        private System.Windows.Forms.SplitContainer spltAssemblyPath;
        private System.Windows.Forms.TextBox txtTrustWarning;
        private System.Windows.Forms.ComboBox cbChooseAssembly;
        private System.Windows.Forms.Label lblChooseAssembly;
        /// <summary>
        /// Tree of generators in the assembly file chosen in the combo box, also driven through
        /// AssemblyPath.
        /// </summary>
        private Jalrovel.Reegenerator.VsPackage.UI.AssemblyGeneratorsTreeView tvAssemblyGenerators;
        private System.Windows.Forms.TabPage tpBuiltin;
        /// <summary>
        /// Each row holds a display name in column 0 and the full generator class name in column 1,
        /// which Directive reads.
        /// </summary>
        private System.Windows.Forms.ListView builtinGenerators;
        private System.Windows.Forms.ColumnHeader GeneratorColumn;
        private System.Windows.Forms.ColumnHeader ClassNameColumn;

        /// <summary>
        /// The item the directive is for. It supplies the DTE and the directory that paths are made
        /// relative to, and it is left out of the project list.
        /// </summary>
        private ProjectItem _projectItem;
        /// <summary>
        /// Set only at the end of a load that had a DTE, so an early return leaves LoadProjects
        /// free to run again.
        /// </summary>
        private bool _projectsLoaded;

        /// <summary>
        /// Only the components container is disposed here. The child controls are released by the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Tag strings given to the three tab pages here are what CurrentTab switches on. The
        /// combo box starts with a blank entry and the "&lt;Browse...&gt;" sentinel. The
        /// DoubleClick and KeyUp events of all three generator views are routed to the same two
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            System.Windows.Forms.ListViewItem xsdGeneratorItem = new ListViewItem(new[]{"Xsd", "Jalrovel.Reegenerator.Generators.Xsd.CodeRenderer"}, -1);
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._timer = new System.Windows.Forms.Timer(this.components);
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._ofdAssembly = new System.Windows.Forms.OpenFileDialog();
            this.tcSources = new System.Windows.Forms.TabControl();
            this.tpProjects = new System.Windows.Forms.TabPage();
            this.spltProjects = new System.Windows.Forms.SplitContainer();
            this._chkShowAllProjects = new System.Windows.Forms.CheckBox();
            this.rbUseProjectUniqueName = new System.Windows.Forms.RadioButton();
            this.rbUseProjectPath = new System.Windows.Forms.RadioButton();
            this.spltProjectDetails = new System.Windows.Forms.SplitContainer();
            this.lvProjects = new System.Windows.Forms.ListView();
            this.chProjectName = new System.Windows.Forms.ColumnHeader();
            this.chProjectDirectory = new System.Windows.Forms.ColumnHeader();
            this.tvProjectsAssemblyGenerators = new Jalrovel.Reegenerator.VsPackage.UI.AssemblyGeneratorsTreeView();
            this.tpBrowse = new System.Windows.Forms.TabPage();
            this.spltAssemblyPath = new System.Windows.Forms.SplitContainer();
            this.txtTrustWarning = new System.Windows.Forms.TextBox();
            this.cbChooseAssembly = new System.Windows.Forms.ComboBox();
            this.lblChooseAssembly = new System.Windows.Forms.Label();
            this.tvAssemblyGenerators = new Jalrovel.Reegenerator.VsPackage.UI.AssemblyGeneratorsTreeView();
            this.tpBuiltin = new System.Windows.Forms.TabPage();
            this.builtinGenerators = new System.Windows.Forms.ListView();
            this.GeneratorColumn = new System.Windows.Forms.ColumnHeader();
            this.ClassNameColumn = new System.Windows.Forms.ColumnHeader();
            this.tcSources.SuspendLayout();
            this.tpProjects.SuspendLayout();
            this.spltProjects.Panel1.SuspendLayout();
            this.spltProjects.Panel2.SuspendLayout();
            this.spltProjects.SuspendLayout();
            this.spltProjectDetails.Panel1.SuspendLayout();
            this.spltProjectDetails.Panel2.SuspendLayout();
            this.spltProjectDetails.SuspendLayout();
            this.tpBrowse.SuspendLayout();
            this.spltAssemblyPath.Panel1.SuspendLayout();
            this.spltAssemblyPath.Panel2.SuspendLayout();
            this.spltAssemblyPath.SuspendLayout();
            this.tpBuiltin.SuspendLayout();
            this.SuspendLayout();
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            // 
            // _ofdAssembly
            // 
            this._ofdAssembly.DefaultExt = "dll";
            this._ofdAssembly.FileName = "*.dll";
            this._ofdAssembly.Filter = "Assembly files|*.dll|All files|*.*";
            this._ofdAssembly.ReadOnlyChecked = true;
            this._ofdAssembly.RestoreDirectory = true;
            this._ofdAssembly.ShowReadOnly = true;
            this._ofdAssembly.Title = "Select assembly file";
            // 
            // tcSources
            // 
            this.tcSources.Controls.Add(this.tpProjects);
            this.tcSources.Controls.Add(this.tpBrowse);
            this.tcSources.Controls.Add(this.tpBuiltin);
            this.tcSources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcSources.Location = new System.Drawing.Point(0, 0);
            this.tcSources.Name = "tcSources";
            this.tcSources.SelectedIndex = 0;
            this.tcSources.Size = new System.Drawing.Size(675, 309);
            this.tcSources.TabIndex = 0;
            this.tcSources.SelectedIndexChanged += new System.EventHandler(this.tcSources_SelectedIndexChanged);
            // 
            // tpProjects
            // 
            this.tpProjects.Controls.Add(this.spltProjects);
            this.tpProjects.Location = new System.Drawing.Point(4, 22);
            this.tpProjects.Name = "tpProjects";
            this.tpProjects.Padding = new System.Windows.Forms.Padding(3);
            this.tpProjects.Size = new System.Drawing.Size(667, 283);
            this.tpProjects.TabIndex = 1;
            this.tpProjects.Tag = "Projects";
            this.tpProjects.Text = "Project in Solution";
            this.tpProjects.UseVisualStyleBackColor = true;
            // 
            // spltProjects
            // 
            this.spltProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spltProjects.Location = new System.Drawing.Point(3, 3);
            this.spltProjects.Name = "spltProjects";
            this.spltProjects.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spltProjects.Panel1
            // 
            this.spltProjects.Panel1.Controls.Add(this._chkShowAllProjects);
            this.spltProjects.Panel1.Controls.Add(this.rbUseProjectUniqueName);
            this.spltProjects.Panel1.Controls.Add(this.rbUseProjectPath);
            // 
            // spltProjects.Panel2
            // 
            this.spltProjects.Panel2.Controls.Add(this.spltProjectDetails);
            this.spltProjects.Size = new System.Drawing.Size(661, 277);
            this.spltProjects.SplitterDistance = 25;
            this.spltProjects.TabIndex = 0;
            // 
            // _chkShowAllProjects
            // 
            this._chkShowAllProjects.AutoSize = true;
            this._chkShowAllProjects.Location = new System.Drawing.Point(3, 4);
            this._chkShowAllProjects.Name = "_chkShowAllProjects";
            this._chkShowAllProjects.Size = new System.Drawing.Size(106, 17);
            this._chkShowAllProjects.TabIndex = 1;
            this._chkShowAllProjects.Text = "Show all projects";
            this._chkShowAllProjects.UseVisualStyleBackColor = true;
            this._chkShowAllProjects.Visible = false;
            // 
            // rbUseProjectUniqueName
            // 
            this.rbUseProjectUniqueName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rbUseProjectUniqueName.AutoSize = true;
            this.rbUseProjectUniqueName.Location = new System.Drawing.Point(515, 3);
            this.rbUseProjectUniqueName.Name = "rbUseProjectUniqueName";
            this.rbUseProjectUniqueName.Size = new System.Drawing.Size(143, 17);
            this.rbUseProjectUniqueName.TabIndex = 3;
            this.rbUseProjectUniqueName.Text = "Use project unique name";
            this.rbUseProjectUniqueName.UseVisualStyleBackColor = true;
            // 
            // rbUseProjectPath
            // 
            this.rbUseProjectPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rbUseProjectPath.AutoSize = true;
            this.rbUseProjectPath.Checked = true;
            this.rbUseProjectPath.Location = new System.Drawing.Point(406, 3);
            this.rbUseProjectPath.Name = "rbUseProjectPath";
            this.rbUseProjectPath.Size = new System.Drawing.Size(103, 17);
            this.rbUseProjectPath.TabIndex = 2;
            this.rbUseProjectPath.TabStop = true;
            this.rbUseProjectPath.Text = "Use project path";
            this.rbUseProjectPath.UseVisualStyleBackColor = true;
            // 
            // spltProjectDetails
            // 
            this.spltProjectDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spltProjectDetails.Location = new System.Drawing.Point(0, 0);
            this.spltProjectDetails.Name = "spltProjectDetails";
            // 
            // spltProjectDetails.Panel1
            // 
            this.spltProjectDetails.Panel1.Controls.Add(this.lvProjects);
            // 
            // spltProjectDetails.Panel2
            // 
            this.spltProjectDetails.Panel2.Controls.Add(this.tvProjectsAssemblyGenerators);
            this.spltProjectDetails.Size = new System.Drawing.Size(661, 248);
            this.spltProjectDetails.SplitterDistance = 218;
            this.spltProjectDetails.TabIndex = 0;
            // 
            // lvProjects
            // 
            this.lvProjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chProjectName,
            this.chProjectDirectory});
            this.lvProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvProjects.FullRowSelect = true;
            this.lvProjects.HideSelection = false;
            this.lvProjects.Location = new System.Drawing.Point(0, 0);
            this.lvProjects.MultiSelect = false;
            this.lvProjects.Name = "lvProjects";
            this.lvProjects.ShowItemToolTips = true;
            this.lvProjects.Size = new System.Drawing.Size(218, 248);
            this.lvProjects.SmallImageList = this._imageList;
            this.lvProjects.TabIndex = 3;
            this.lvProjects.UseCompatibleStateImageBehavior = false;
            this.lvProjects.View = System.Windows.Forms.View.Details;
            this.lvProjects.SelectedIndexChanged += new System.EventHandler(this.lvProjects_SelectedIndexChanged);
            // 
            // chProjectName
            // 
            this.chProjectName.Text = "Project Name";
            this.chProjectName.Width = 86;
            // 
            // chProjectDirectory
            // 
            this.chProjectDirectory.Text = "Project Directory";
            this.chProjectDirectory.Width = 120;
            // 
            // tvProjectsAssemblyGenerators
            // 
            this.tvProjectsAssemblyGenerators.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvProjectsAssemblyGenerators.HideSelection = false;
            this.tvProjectsAssemblyGenerators.ImageIndex = 0;
            this.tvProjectsAssemblyGenerators.ImageList = this._imageList;
            this.tvProjectsAssemblyGenerators.Location = new System.Drawing.Point(0, 0);
            this.tvProjectsAssemblyGenerators.Name = "tvProjectsAssemblyGenerators";
            this.tvProjectsAssemblyGenerators.SelectedImageIndex = 0;
            this.tvProjectsAssemblyGenerators.Size = new System.Drawing.Size(439, 248);
            this.tvProjectsAssemblyGenerators.TabIndex = 0;
            this.tvProjectsAssemblyGenerators.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.tvProjectsAssemblyGenerators.KeyUp += new System.Windows.Forms.KeyEventHandler(this.enter_KeyUp);
            // 
            // tpBrowse
            // 
            this.tpBrowse.Controls.Add(this.spltAssemblyPath);
            this.tpBrowse.Location = new System.Drawing.Point(4, 22);
            this.tpBrowse.Name = "tpBrowse";
            this.tpBrowse.Size = new System.Drawing.Size(667, 283);
            this.tpBrowse.TabIndex = 2;
            this.tpBrowse.Tag = "Browse";
            this.tpBrowse.Text = "Assembly";
            this.tpBrowse.UseVisualStyleBackColor = true;
            // 
            // spltAssemblyPath
            // 
            this.spltAssemblyPath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spltAssemblyPath.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spltAssemblyPath.IsSplitterFixed = true;
            this.spltAssemblyPath.Location = new System.Drawing.Point(0, 0);
            this.spltAssemblyPath.Name = "spltAssemblyPath";
            this.spltAssemblyPath.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spltAssemblyPath.Panel1
            // 
            this.spltAssemblyPath.Panel1.Controls.Add(this.txtTrustWarning);
            this.spltAssemblyPath.Panel1.Controls.Add(this.cbChooseAssembly);
            this.spltAssemblyPath.Panel1.Controls.Add(this.lblChooseAssembly);
            // 
            // spltAssemblyPath.Panel2
            // 
            this.spltAssemblyPath.Panel2.Controls.Add(this.tvAssemblyGenerators);
            this.spltAssemblyPath.Size = new System.Drawing.Size(667, 283);
            this.spltAssemblyPath.SplitterDistance = 74;
            this.spltAssemblyPath.TabIndex = 0;
            // 
            // txtTrustWarning
            // 
            this.txtTrustWarning.BackColor = System.Drawing.SystemColors.Control;
            this.txtTrustWarning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtTrustWarning.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtTrustWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTrustWarning.ForeColor = System.Drawing.Color.Red;
            this.txtTrustWarning.Location = new System.Drawing.Point(0, 48);
            this.txtTrustWarning.Multiline = true;
            this.txtTrustWarning.Name = "txtTrustWarning";
            this.txtTrustWarning.ReadOnly = true;
            this.txtTrustWarning.Size = new System.Drawing.Size(667, 26);
            this.txtTrustWarning.TabIndex = 3;
            this.txtTrustWarning.TabStop = false;
            this.txtTrustWarning.Text = "The assembly will be loaded and the code will be executed with full trust. \r\nMake sure the assembly you choose is safe.";
            // 
            // cbChooseAssembly
            // 
            this.cbChooseAssembly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbChooseAssembly.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbChooseAssembly.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbChooseAssembly.FormattingEnabled = true;
            this.cbChooseAssembly.Items.AddRange(new object[] {
            "",
            "<Browse...>"});
            this.cbChooseAssembly.Location = new System.Drawing.Point(3, 21);
            this.cbChooseAssembly.Name = "cbChooseAssembly";
            this.cbChooseAssembly.Size = new System.Drawing.Size(661, 21);
            this.cbChooseAssembly.TabIndex = 0;
            this.cbChooseAssembly.SelectedIndexChanged += new System.EventHandler(this.cbChooseAssembly_SelectedIndexChanged);
            // 
            // lblChooseAssembly
            // 
            this.lblChooseAssembly.AutoSize = true;
            this.lblChooseAssembly.Location = new System.Drawing.Point(3, 5);
            this.lblChooseAssembly.Name = "lblChooseAssembly";
            this.lblChooseAssembly.Size = new System.Drawing.Size(104, 13);
            this.lblChooseAssembly.TabIndex = 0;
            this.lblChooseAssembly.Text = "Choose an assembly";
            // 
            // tvAssemblyGenerators
            // 
            this.tvAssemblyGenerators.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvAssemblyGenerators.HideSelection = false;
            this.tvAssemblyGenerators.ImageIndex = 0;
            this.tvAssemblyGenerators.ImageList = this._imageList;
            this.tvAssemblyGenerators.Location = new System.Drawing.Point(0, 0);
            this.tvAssemblyGenerators.Name = "tvAssemblyGenerators";
            this.tvAssemblyGenerators.SelectedImageIndex = 0;
            this.tvAssemblyGenerators.Size = new System.Drawing.Size(667, 205);
            this.tvAssemblyGenerators.TabIndex = 1;
            this.tvAssemblyGenerators.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.tvAssemblyGenerators.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAssemblyGenerators_AfterSelect);
            this.tvAssemblyGenerators.KeyUp += new System.Windows.Forms.KeyEventHandler(this.enter_KeyUp);
            // 
            // tpBuiltin
            // 
            this.tpBuiltin.Controls.Add(this.builtinGenerators);
            this.tpBuiltin.Location = new System.Drawing.Point(4, 22);
            this.tpBuiltin.Name = "tpBuiltin";
            this.tpBuiltin.Padding = new System.Windows.Forms.Padding(3);
            this.tpBuiltin.Size = new System.Drawing.Size(667, 283);
            this.tpBuiltin.TabIndex = 3;
            this.tpBuiltin.Tag = "Builtin";
            this.tpBuiltin.Text = "Builtin";
            this.tpBuiltin.UseVisualStyleBackColor = true;
            // 
            // builtinGenerators
            // 
            this.builtinGenerators.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.GeneratorColumn,
            this.ClassNameColumn});
            this.builtinGenerators.Dock = System.Windows.Forms.DockStyle.Fill;
            this.builtinGenerators.HideSelection = false;
            xsdGeneratorItem.ToolTipText = "Generates serializable classes from XSD schemas";
            this.builtinGenerators.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            xsdGeneratorItem});
            this.builtinGenerators.Location = new System.Drawing.Point(3, 3);
            this.builtinGenerators.MultiSelect = false;
            this.builtinGenerators.Name = "builtinGenerators";
            this.builtinGenerators.Size = new System.Drawing.Size(661, 277);
            this.builtinGenerators.TabIndex = 0;
            this.builtinGenerators.UseCompatibleStateImageBehavior = false;
            this.builtinGenerators.View = System.Windows.Forms.View.Details;
            this.builtinGenerators.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.builtinGenerators.KeyUp += new System.Windows.Forms.KeyEventHandler(this.enter_KeyUp);
            // 
            // GeneratorColumn
            // 
            this.GeneratorColumn.Text = "Generator";
            this.GeneratorColumn.Width = 69;
            // 
            // ClassNameColumn
            // 
            this.ClassNameColumn.Text = "ClassName";
            this.ClassNameColumn.Width = 259;
            // 
            // DirectivePicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tcSources);
            this.Name = "DirectivePicker";
            this.Size = new System.Drawing.Size(675, 309);
            this.tcSources.ResumeLayout(false);
            this.tpProjects.ResumeLayout(false);
            this.spltProjects.Panel1.ResumeLayout(false);
            this.spltProjects.Panel1.PerformLayout();
            this.spltProjects.Panel2.ResumeLayout(false);
            this.spltProjects.ResumeLayout(false);
            this.spltProjectDetails.Panel1.ResumeLayout(false);
            this.spltProjectDetails.Panel2.ResumeLayout(false);
            this.spltProjectDetails.ResumeLayout(false);
            this.tpBrowse.ResumeLayout(false);
            this.spltAssemblyPath.Panel1.ResumeLayout(false);
            this.spltAssemblyPath.Panel1.PerformLayout();
            this.spltAssemblyPath.Panel2.ResumeLayout(false);
            this.spltAssemblyPath.ResumeLayout(false);
            this.tpBuiltin.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Maps the selected tab's Tag ("Projects", "Browse", "Builtin") to a tab kind. A missing
        /// or unknown Tag gives None, so the tab Tags must stay in step with these strings.
        /// </summary>
        private ECurrentTab CurrentTab
        {
            get
            {
                switch (tcSources.SelectedTab.Tag as string) //just to make sure no nulls are around
                {
                    case "Projects":
                        return ECurrentTab.Projects;
                    case "Browse":
                        return ECurrentTab.Browse;
                    case "Builtin":
                        return ECurrentTab.Builtin;
                    default:
                        return ECurrentTab.None;
                }
            }
        }

        /// <summary>
        /// The layout must be built before the tooltip is assigned, because the trees only exist
        /// after InitializeComponent.
        /// </summary>
        public DirectivePicker()
        {
            InitializeComponent();

            // Both generator trees share one tooltip component, which the container disposes along
            // with the rest.
            tvAssemblyGenerators.ToolTip = _toolTip;
            tvProjectsAssemblyGenerators.ToolTip = _toolTip;
        }

        /// <summary>
        /// Projects load on first display, so ProjectItem must be set before the control is shown.
        /// Otherwise the list starts empty until a tab switch.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            LoadProjects();
        }

        #region Public properties
        /// <summary>
        /// Gets the DTE of the project item.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DTE DTE
        {
            get
            {
                // A null here is what makes LoadProjects defer loading until a project item is
                // set.
                if (this._projectItem == null) return null;
                return this._projectItem.DTE;
               
            }
        }

        /// <summary>
        /// Gets or sets the project item.
        /// </summary>
        /// <value>The project item.</value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProjectItem ProjectItem
        {
            get
            {
                return this._projectItem;
            }
            set
            {
                this._projectItem = value;
            }
        }

        /// <summary>
        /// The combo box is a DropDownList, so only its own items can be selected. A load error
        /// from the tree is shown in a message box, and the combo keeps its new selection.
        /// </summary>
        private void cbChooseAssembly_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // "<Browse...>" is a sentinel entry. Picking it opens the file dialog instead of
                // being used as a path.
                if (cbChooseAssembly.SelectedItem.ToString() == "<Browse...>")
                {
                    // On cancel the sentinel stays selected and the tree keeps its previous
                    // assembly.
                    if (this._ofdAssembly.ShowDialog(this) != DialogResult.OK)
                        return;

                    // The full path of the chosen file, which is also the text later read by
                    // Directive for the Browse tab.
                    string fileName = this._ofdAssembly.FileName;
                    if (!this.cbChooseAssembly.Items.Contains(fileName))
                    {
                        // Inserting at index 1 keeps the blank entry first and "<Browse...>" last,
                        // with files in between. A file already present is not added twice.
                        this.cbChooseAssembly.Items.Insert(1, fileName);
                    }
                    // Changing SelectedIndex raises this handler again for the file entry. The
                    // code below then runs with the file selected either way.
                    cbChooseAssembly.SelectedIndex = cbChooseAssembly.Items.IndexOf(fileName);
                }

                // Assigning the path makes the tree load the generators of that assembly. Errors
                // from that load reach the catch below.
                tvAssemblyGenerators.AssemblyPath = cbChooseAssembly.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        #endregion

        private void tvAssemblyGenerators_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                switch(CurrentTab)
                {
                    case ECurrentTab.Projects:
                        if (tvProjectsAssemblyGenerators.RenderTypeInfo == null) return;
                        break;

                    case ECurrentTab.Browse:
                        if (tvAssemblyGenerators.RenderTypeInfo == null) return;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        #region Public properties

        /// <summary>
        /// Builds a directive from the current tab's selection. It returns null when nothing usable
        /// is selected or when any step throws, so callers must treat null as "no pick yet".
        /// </summary>
        internal RgenAttachedRenderer Directive
        {
            get
            {
                try
                {
                    switch (this.CurrentTab)
                    {
                        case ECurrentTab.None:
                            return null; 

                        case ECurrentTab.Projects:                         
                            // Empty until a generator class is selected in the project tree.
                            string generator = tvProjectsAssemblyGenerators.ClassName;
                            // Both a generator class and a project are required. Without a
                            // selected project there is nothing to point the directive at.
                            if (string.IsNullOrEmpty(generator) || lvProjects.SelectedItems.Count == 0) return null;
                            RgenAttachedRenderer directive = new RgenAttachedRenderer();
                            directive.ClassName = generator;
                            // If the tree has a class name but no type info, this throws, and the
                            // outer catch turns the result into null.
                            directive.Extension = tvProjectsAssemblyGenerators.RenderTypeInfo.DefaultExtension;
                            // The Tag holds the Wrappers.Project stored by LoadProjects for this
                            // row.
                            Wrappers.Project proj = (Wrappers.Project)this.lvProjects.SelectedItems[0].Tag;

                            // The radio buttons choose the directive's form. ProjectPath holds the
                            // project path relative to this item's directory, and ProjectName holds
                            // the solution-unique project name.
                            if (this.rbUseProjectPath.Checked)
                            {
                                Wrappers.ProjectItem pwrap = Wrappers.ProjectItem.FromProjectItem(this._projectItem);
                                // The project's full file path, which CompressPath then makes
                                // relative.
                                string path = proj.FullName;
                                // Compressing against the item's own directory keeps the directive
                                // portable when the solution folder moves.
                                path = pwrap.CompressPath(pwrap.Directory, path);
                                directive.ItemElementName = ItemChoiceType.ProjectPath;
                                directive.Item = path;
                            }
                            else
                            {
                                directive.ItemElementName = ItemChoiceType.ProjectName;
                                // The solution-unique name, also shown as the row's tooltip in the
                                // project list.
                                directive.Item = proj.UniqueName;
                            }
                            return directive;
                            

                        case ECurrentTab.Browse:
                            string assemblyGenerator = tvAssemblyGenerators.ClassName;
                            if (string.IsNullOrEmpty(assemblyGenerator)) return null;

                            // The combo text is the full file chosen in the dialog. It is made
                            // relative to the item's directory before it is stored.
                            string assemblyPath = this.cbChooseAssembly.Text; //relative path 
                            Wrappers.ProjectItem pitem = Wrappers.ProjectItem.FromProjectItem(this._projectItem);
                            assemblyPath = pitem.CompressPath(pitem.Directory, assemblyPath);                 
                            // Like the project case, this reads the tree's RenderTypeInfo. A null
                            // there throws and yields null through the catch.
                            return new RgenAttachedRenderer() { ClassName = assemblyGenerator, Extension = tvAssemblyGenerators.RenderTypeInfo.DefaultExtension, ItemElementName = ItemChoiceType.AssemblyPath, Item = assemblyPath };

                        case ECurrentTab.Builtin:
                            if (this.builtinGenerators.SelectedItems.Count == 0) return null;
                            // For the shipped Xsd row this yields
                            // "Jalrovel.Reegenerator.Generators.Xsd.CodeRenderer".
                            string classname = this.builtinGenerators.SelectedItems[0].SubItems[1].Text;
                            // Built-in generators always reference the fixed assembly under the
                            // $(ReegeneratorDir) macro, whatever is selected. Only the class name
                            // comes from the second column of the row.
                            return new RgenAttachedRenderer() { ClassName = classname, ItemElementName = ItemChoiceType.AssemblyPath, Item = @"$(ReegeneratorDir)\Jalrovel.Reegenerator.dll" };

                        default:
                            return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the Projects tab needs work on activation. The other tabs keep whatever state they
        /// had.
        /// </summary>
        private void tcSources_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // load the projects
                switch (CurrentTab)
                {
                    case ECurrentTab.Projects:
                        LoadProjects();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Clearing the tree on a load failure keeps the project tree from showing
                // generators that no longer match the list.
                tvProjectsAssemblyGenerators.AssemblyPath = null;
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        private void LoadProjects() 
        {
            // The project list is built once and tab switches reuse it. Clear _projectsLoaded to
            // force a rebuild, as the show-all handler does.
            if (this._projectsLoaded) return;
            
            // The list is cleared before the DTE check, so with no project item it is left empty.
            this.lvProjects.Items.Clear();
            // Without a project item there is no DTE. The method returns before setting the flag,
            // so a later call retries.
            if (this.DTE == null) return;
            
            // The returned collection exposes Values for iteration and a Count that is used below.
            var projects = Wrappers.Solution.GetSolutionProjects(this.DTE.Solution);
            foreach(Wrappers.Project p in projects.Values)
            {
                // Each project is read in its own try, so one project that throws is skipped and
                // the rest are still listed.
                try
                {
                    // The item being edited is never offered as a generator source.
                    if ((object)p.DteObject == (object)this.ProjectItem) continue;
                    // Only projects the wrapper marks as Reegenerator projects are listed.
                    if (!p.IsReegeneratorProject) continue;

                    ListViewItem item = new ListViewItem(p.Name);
                    item.SubItems.Add(p.FullName);
                    item.ToolTipText = p.DteObject.UniqueName;
                    item.Tag = p;
                    // Both image slots use the same generic project icon, which GetImageIndex
                    // loads only once.
                    item.ImageIndex = item.StateImageIndex  = GetImageIndex("VSProject_genericproject");
                    this.lvProjects.Items.Add(item);
                }
                catch { }
            }
            // Columns fit their content when the solution has projects. Otherwise they fit the
            // header text, so the empty list still shows readable headings.
            if (projects.Count > 0)
            {
                try
                {
                    this.lvProjects.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    this.lvProjects.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
                catch { }
            }
            else
            {
                try
                {
                    this.lvProjects.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    this.lvProjects.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }
                catch { }
            }
            // Reached only when a DTE existed, which marks the list as built for later tab
            // switches.
            this._projectsLoaded = true;
        }

        /// <summary>
        /// Returns the image-list index for a resource key. The image is loaded from resources on
        /// first use and reused afterwards. The resource may be an Icon or a Bitmap; a Bitmap is
        /// converted through an icon handle.
        /// </summary>
        private int GetImageIndex(string key)
        {
            // IndexOfKey gives -1 when no image with this key has been added yet.
            int index = this._imageList.Images.IndexOfKey(key);
            if (index == -1)
            {
                object o = Properties.Resources.ResourceManager.GetObject(key, Properties.Resources.Culture);
                Icon icon = o as Icon;
                if (icon == null)
                {
                    Bitmap bitmap = o as Bitmap;
                    // GetHicon creates an icon handle from the bitmap, so the image list receives
                    // an Icon in both branches.
                    icon = Icon.FromHandle(bitmap.GetHicon());
                }
                this._imageList.Images.Add(key, icon);
                // Images.Add with a key returns nothing, so the new image's index is looked up
                // again by key.
                index = this._imageList.Images.IndexOfKey(key);
            }
            return index;
        }

        private void lvProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The finally block restores the default cursor on every exit, including the early
                // return and a failed build.
                Cursor.Current = Cursors.WaitCursor;
                ListView.SelectedListViewItemCollection items = this.lvProjects.SelectedItems;
                if (items.Count == 0)
                {
                    // Switching from one row to another can raise this event first with nothing
                    // selected, which briefly clears the tree.
                    this.tvProjectsAssemblyGenerators.AssemblyPath = null;
                    return;
                }

                // Selecting a project builds it, which can take a while, hence the wait cursor.
                // The tree then reads generators from the freshly built assembly.
                Wrappers.Project project = (Wrappers.Project)items[0].Tag;
                // Build returns the file name of the compiled assembly, which the tree then loads.
                string compiledAssemblyFileName = project.Build();
                this.tvProjectsAssemblyGenerators.AssemblyPath = compiledAssemblyFileName;
            }
            catch (Exception ex)
            {
                // On a failed build the tree is cleared, so no stale generators from an earlier
                // project stay selectable.
                this.tvProjectsAssemblyGenerators.AssemblyPath = null;
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void _chkShowAllProjects_CheckedChanged(object sender, EventArgs e)
        {
            // The tree is cleared before reloading because the selected project may vanish from
            // the rebuilt list.
            this.tvProjectsAssemblyGenerators.AssemblyPath = null;
            this._projectsLoaded = false;
            LoadProjects();
        }

        /// <summary>
        /// Raised with the tree or list that was activated as sender. Read Directive afterwards to
        /// get the pick.
        /// </summary>
        public event EventHandler DirectivePicked;

        /// <summary>
        /// ClassNameColumn is assigned in InitializeComponent, so after construction only the
        /// subscriber check matters. The event also fires with nothing selected, so handlers must
        /// check Directive for null.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            if (DirectivePicked != null && ClassNameColumn != null)
                DirectivePicked(sender, e);
        }

        /// <summary>
        /// Enter in any generator list acts like a double-click. Marking it handled stops further
        /// processing of the key.
        /// </summary>
        private void enter_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys.Return is the Enter key. The check runs on key release, so one press raises the
            // pick once.
            if (e.KeyCode == Keys.Return)
            {
                this.OnDoubleClick(sender, EventArgs.Empty);
                e.Handled = true;
            }

        }

        /// <summary>
        /// None covers a selected tab whose Tag is missing or does not match one of the known
        /// strings.
        /// </summary>
        private enum ECurrentTab
        {
            None = 0,
            Projects = 1,
            Browse = 2,
            Builtin = 3,
        }
    }
}
