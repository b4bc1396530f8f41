using Jalrovel.Reegenerator.Wizards;
using Jalrovel.Reegenerator.VsPackage.Properties;

namespace Jalrovel.Reegenerator.VsPackage.UI {
	partial class AttachInfo
	{
		private System.ComponentModel.IContainer components;
		private Header header;
		private System.Windows.Forms.SplitContainer spltRenderers;
		private System.Windows.Forms.RichTextBox _rtbPage1;
		private System.Windows.Forms.DataGridView dgvAttachedRenderers;
		private System.Windows.Forms.PropertyGrid pgSettings;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.DataGridViewImageColumn Delete;
		private System.Windows.Forms.DataGridViewLinkColumn CodeGenerator;
		private System.Windows.Forms.DataGridViewTextBoxColumn Extension;
		private System.Windows.Forms.DataGridViewCheckBoxColumn IsDisabled;
		private System.Windows.Forms.DataGridViewImageColumn errorMessageInfo;
		private System.Windows.Forms.DataGridViewTextBoxColumn attachedRenderer;
		private System.Windows.Forms.DataGridViewTextBoxColumn rctd;
		private System.Windows.Forms.DataGridViewCheckBoxColumn loaded;
		private System.Windows.Forms.DataGridViewTextBoxColumn errorMessage;
		private System.Windows.Forms.DataGridViewTextBoxColumn order;

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}

		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			System.Windows.Forms.DataGridViewCellStyle columnHeadersStyle = new System.Windows.Forms.DataGridViewCellStyle ();
			System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle ();
			System.Windows.Forms.DataGridViewCellStyle rowHeadersStyle = new System.Windows.Forms.DataGridViewCellStyle ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (AttachInfo));
			this.spltRenderers = new System.Windows.Forms.SplitContainer ();
			this.dgvAttachedRenderers = new System.Windows.Forms.DataGridView ();
			this.pgSettings = new System.Windows.Forms.PropertyGrid ();
			this._rtbPage1 = new System.Windows.Forms.RichTextBox ();
			this.toolTip = new System.Windows.Forms.ToolTip (this.components);
			this.btnCancel = new System.Windows.Forms.Button ();
			this.btnSave = new System.Windows.Forms.Button ();
			this.header = new Header ();
			this.Delete = new System.Windows.Forms.DataGridViewImageColumn ();
			this.CodeGenerator = new System.Windows.Forms.DataGridViewLinkColumn ();
			this.Extension = new System.Windows.Forms.DataGridViewTextBoxColumn ();
			this.IsDisabled = new System.Windows.Forms.DataGridViewCheckBoxColumn ();
			this.errorMessageInfo = new System.Windows.Forms.DataGridViewImageColumn ();
			this.attachedRenderer = new System.Windows.Forms.DataGridViewTextBoxColumn ();
			this.rctd = new System.Windows.Forms.DataGridViewTextBoxColumn ();
			this.loaded = new System.Windows.Forms.DataGridViewCheckBoxColumn ();
			this.errorMessage = new System.Windows.Forms.DataGridViewTextBoxColumn ();
			this.order = new System.Windows.Forms.DataGridViewTextBoxColumn ();
			this.spltRenderers.Panel1.SuspendLayout ();
			this.spltRenderers.Panel2.SuspendLayout ();
			this.spltRenderers.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize) (this.dgvAttachedRenderers)).BeginInit ();
			this.SuspendLayout ();
			//
			// spltRenderers
			//
			this.spltRenderers.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
			                            | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.spltRenderers.Location = new System.Drawing.Point (6, 64);
			this.spltRenderers.Name = "spltRenderers";
			this.spltRenderers.Panel1.Controls.Add (this.dgvAttachedRenderers);
			this.spltRenderers.Panel2.Controls.Add (this.pgSettings);
			this.spltRenderers.Size = new System.Drawing.Size (898, 396);
			this.spltRenderers.SplitterDistance = 657;
			this.spltRenderers.TabIndex = 28;
			//
			// dgvAttachedRenderers
			//
			this.dgvAttachedRenderers.AllowDrop = true;
			this.dgvAttachedRenderers.AllowUserToResizeRows = false;
			columnHeadersStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			columnHeadersStyle.BackColor = System.Drawing.SystemColors.Control;
			columnHeadersStyle.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			columnHeadersStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			columnHeadersStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			columnHeadersStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			columnHeadersStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgvAttachedRenderers.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
			this.dgvAttachedRenderers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvAttachedRenderers.Columns.AddRange (new System.Windows.Forms.DataGridViewColumn [] {
				this.Delete,
				this.CodeGenerator,
				this.Extension,
				this.IsDisabled,
				this.errorMessageInfo,
				this.attachedRenderer,
				this.rctd,
				this.loaded,
				this.errorMessage,
				this.order});
			defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
			defaultCellStyle.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dgvAttachedRenderers.DefaultCellStyle = defaultCellStyle;
			this.dgvAttachedRenderers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgvAttachedRenderers.Location = new System.Drawing.Point (0, 0);
			this.dgvAttachedRenderers.Name = "dgvAttachedRenderers";
			rowHeadersStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			rowHeadersStyle.BackColor = System.Drawing.SystemColors.Control;
			rowHeadersStyle.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			rowHeadersStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			rowHeadersStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			rowHeadersStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			rowHeadersStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgvAttachedRenderers.RowHeadersDefaultCellStyle = rowHeadersStyle;
			this.dgvAttachedRenderers.Size = new System.Drawing.Size (657, 396);
			this.dgvAttachedRenderers.TabIndex = 1;
			this.dgvAttachedRenderers.MouseDown += new System.Windows.Forms.MouseEventHandler (this.dgvAttachedRenderers_MouseDown);
			this.dgvAttachedRenderers.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler (this.dgvAttachedRenderers_UserAddedRow);
			this.dgvAttachedRenderers.MouseMove += new System.Windows.Forms.MouseEventHandler (this.dgvAttachedRenderers_MouseMove);
			this.dgvAttachedRenderers.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler (this.dgvAttachedRenderers_RowPostPaint);
			this.dgvAttachedRenderers.DragOver += new System.Windows.Forms.DragEventHandler (this.dgvAttachedRenderers_DragOver);
			this.dgvAttachedRenderers.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler (this.dgvAttachedRenderers_CellFormatting);
			this.dgvAttachedRenderers.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler (this.dgvAttachedRenderers_CellClick);
			this.dgvAttachedRenderers.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler (this.dgvAttachedRenderers_DefaultValuesNeeded);
			this.dgvAttachedRenderers.CurrentCellChanged += new System.EventHandler (this.dgvAttachedRenderers_CurrentCellChanged);
			this.dgvAttachedRenderers.DragLeave += new System.EventHandler (this.dgvAttachedRenderers_DragLeave);
			this.dgvAttachedRenderers.DragDrop += new System.Windows.Forms.DragEventHandler (this.dgvAttachedRenderers_DragDrop);
			//
			// pgSettings
			//
			this.pgSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgSettings.Location = new System.Drawing.Point (0, 0);
			this.pgSettings.Name = "pgSettings";
			this.pgSettings.Size = new System.Drawing.Size (237, 396);
			this.pgSettings.TabIndex = 2;
			//
			// _rtbPage1
			//
			this._rtbPage1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left
			                        | System.Windows.Forms.AnchorStyles.Right;
			this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
			this._rtbPage1.Location = new System.Drawing.Point (6, 466);
			this._rtbPage1.Name = "_rtbPage1";
			this._rtbPage1.ReadOnly = true;
			this._rtbPage1.Size = new System.Drawing.Size (898, 51);
			this._rtbPage1.TabIndex = 32;
			this._rtbPage1.TabStop = false;
			this._rtbPage1.Text = "Use this screen to attach code generators to the project item. They will be executed when the file is saved  or the associated custom tool is manually launched.";
			//
			// btnCancel
			//
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point (817, 531);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size (75, 23);
			this.btnCancel.TabIndex = 101;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			// btnSave
			//
			this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnSave.Location = new System.Drawing.Point (736, 531);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size (75, 23);
			this.btnSave.TabIndex = 100;
			this.btnSave.Text = "&Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler (this.btnSave_Click);
			//
			// header
			//
			this.header.BackColor = System.Drawing.SystemColors.Window;
			this.header.Description = "Attached Code Generators";
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Image = Resources.Renderer48;
			this.header.Location = new System.Drawing.Point (0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size (904, 58);
			this.header.TabIndex = 1;
			//
			// Delete
			//
			this.Delete.Frozen = true;
			this.Delete.HeaderText = "";
			this.Delete.Image = Resources.Error16;
			this.Delete.MinimumWidth = 22;
			this.Delete.Name = "Delete";
			this.Delete.ReadOnly = true;
			this.Delete.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.Delete.ToolTipText = "Detach the code generator";
			this.Delete.Width = 22;
			//
			// CodeGenerator
			//
			this.CodeGenerator.ActiveLinkColor = System.Drawing.Color.White;
			this.CodeGenerator.DataPropertyName = "CodeGenerator";
			this.CodeGenerator.HeaderText = "Code Generator";
			this.CodeGenerator.LinkColor = System.Drawing.Color.Blue;
			this.CodeGenerator.MinimumWidth = 200;
			this.CodeGenerator.Name = "CodeGenerator";
			this.CodeGenerator.ToolTipText = "Code generator attached to the project item";
			this.CodeGenerator.TrackVisitedState = false;
			this.CodeGenerator.VisitedLinkColor = System.Drawing.Color.Blue;
			this.CodeGenerator.Width = 300;
			//
			// Extension
			//
			this.Extension.DataPropertyName = "Extension";
			this.Extension.HeaderText = "Extension";
			this.Extension.MinimumWidth = 60;
			this.Extension.Name = "Extension";
			this.Extension.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Extension.ToolTipText = "The extension of the generated file";
			this.Extension.Width = 60;
			//
			// IsDisabled
			//
			this.IsDisabled.DataPropertyName = "IsDisabled";
			this.IsDisabled.HeaderText = "Disabled";
			this.IsDisabled.MinimumWidth = 54;
			this.IsDisabled.Name = "IsDisabled";
			this.IsDisabled.ToolTipText = "If disabled, the code generation does not happen and the previous results are kept";
			this.IsDisabled.Width = 54;
			this.IsDisabled.Visible = false;
			//
			// errorMessageInfo
			//
			this.errorMessageInfo.HeaderText = "";
			this.errorMessageInfo.Image = Resources.Warning;
			this.errorMessageInfo.MinimumWidth = 22;
			this.errorMessageInfo.Name = "errorMessageInfo";
			this.errorMessageInfo.ReadOnly = true;
			this.errorMessageInfo.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.errorMessageInfo.ToolTipText = "Generators errors";
			this.errorMessageInfo.Width = 22;
			//
			// attachedRenderer
			//
			this.attachedRenderer.DataPropertyName = "attachedRenderer";
			this.attachedRenderer.HeaderText = "attachedRenderer";
			this.attachedRenderer.Name = "attachedRenderer";
			this.attachedRenderer.ReadOnly = true;
			this.attachedRenderer.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.attachedRenderer.Visible = false;
			//
			// rctd
			//
			this.rctd.DataPropertyName = "rctd";
			this.rctd.HeaderText = "rctd";
			this.rctd.Name = "rctd";
			this.rctd.ReadOnly = true;
			this.rctd.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.rctd.Visible = false;
			//
			// loaded
			//
			this.loaded.DataPropertyName = "loaded";
			this.loaded.HeaderText = "loaded";
			this.loaded.Name = "loaded";
			this.loaded.ReadOnly = true;
			this.loaded.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.loaded.Visible = false;
			//
			// errorMessage
			//
			this.errorMessage.DataPropertyName = "errorMessage";
			this.errorMessage.HeaderText = "errorMessage";
			this.errorMessage.Name = "errorMessage";
			this.errorMessage.ReadOnly = true;
			this.errorMessage.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.errorMessage.Visible = false;
			//
			// order
			//
			this.order.DataPropertyName = "order";
			this.order.HeaderText = "order";
			this.order.Name = "order";
			this.order.ReadOnly = true;
			this.order.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.order.Visible = false;
			// Sized once every column is named: Mono sizes it at once, formatting cells whose handler finds columns by name.
			this.Delete.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			//
			// AttachInfo
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size (904, 566);
			this.Controls.Add (this.btnCancel);
			this.Controls.Add (this.btnSave);
			this.Controls.Add (this._rtbPage1);
			this.Controls.Add (this.spltRenderers);
			this.Controls.Add (this.header);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "AttachInfo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Attached Code Generators";
			this.spltRenderers.Panel1.ResumeLayout (false);
			this.spltRenderers.Panel2.ResumeLayout (false);
			this.spltRenderers.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize) (this.dgvAttachedRenderers)).EndInit ();
			this.ResumeLayout (false);
		}
	}
}
