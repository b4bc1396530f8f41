/*
 * Shows the code generators attached to a project item in a grid and lets the user add, replace,
 * delete and reorder them, edit each generator's settings in a property grid, and then save them
 * and set the item's custom tool. Setting ProjectItem wraps the item and calls BindGridView, which
 * builds a DataTable from the DirectivesManager's attached renderers, with a hidden "order" column
 * that drives sorting and dragging. LoadRow resolves each row's generator type through a separate
 * AppDomain once and stores a RendererCustomTypeDescriptor, which feeds pgSettings through
 * RendererPropertyDescriptor objects that read and write the renderer's properties. On save,
 * AreGeneratorsValid checks the rows and CurrentDirectives turns them back into an RgenAttachInfo
 * in "order" order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Generators;
using Jalrovel.Reegenerator.Generators.Renderer;
using Jalrovel.Reegenerator.VsPackage.Properties;
using Jalrovel.Reegenerator.Wrappers;

#pragma warning disable 169, 414

namespace Jalrovel.Reegenerator.VsPackage.UI {
	public partial class AttachInfo : Form
	{
		/// <summary>
		/// Square the size of SystemInformation.DragSize centred on the mouse-down point. A drag
		/// starts only once the pointer leaves it, and Rectangle.Empty means no row was under the
		/// press.
		/// </summary>
		private Rectangle dragBoxFromMouseDown;
		/// <summary>
		/// Row hit at mouse-down, or -1. The drag handlers treat it as an index into the rows
		/// sorted by "order".
		/// </summary>
		private int rowIndexFromMouseDown;
		private int rowIndexOfItemUnderMouseToDrop;
		/// <summary>
		/// Blank image written into image cells to hide the delete or warning icon.
		/// </summary>
		private Bitmap _nullImage;
		private Wrappers.ProjectItem _projectItem;
		/// <summary>
		/// Set through Loader, which BindGridView reads, so btnSave_Click can use the field only
		/// after ProjectItem has been set.
		/// </summary>
		private DirectivesManager _loader;

		/// <summary>
		/// Row that RowPostPaint marks with the drop line; -1 means no row is marked.
		/// </summary>
		private int rowIndexHighlighted = -1;

		public AttachInfo () {
			InitializeComponent ();
		}

		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);

			// Built here rather than in the designer, so each dialog instance has its own bitmap.
			_nullImage = new Bitmap (16, 16);
			using (var g = Graphics.FromImage (_nullImage))
				g.FillRectangle (Brushes.Transparent, 0, 0, 20, 20);

			// Fits the two visible data columns to their content once the rows bound by
			// BindGridView exist.
			dgvAttachedRenderers.AutoResizeColumn (dgvAttachedRenderers.Columns ["CodeGenerator"].Index,
			                                       DataGridViewAutoSizeColumnMode.AllCells);
			dgvAttachedRenderers.AutoResizeColumn (dgvAttachedRenderers.Columns ["Extension"].Index,
			                                       DataGridViewAutoSizeColumnMode.AllCells);
		}

        /// <summary>
        /// Hidden from design-time property browsing.
        /// </summary>
        [Browsable(false)]
        public EnvDTE.ProjectItem ProjectItem
        {
            // Gives back the DTE object behind the wrapper, or null before any item is set.
            get { return _projectItem != null ? _projectItem.DteObject : null; }
            // Wraps and saves the item, then rebuilds the grid; the finally block restores the
            // cursor even when wrapping or saving throws.
            set
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    _projectItem = Wrappers.ProjectItem.FromProjectItem(value);
                    _projectItem.Save();

                    BindGridView();
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Created on first read for the current _projectItem and then kept, so it stays bound to
        /// that item.
        /// </summary>
        public DirectivesManager Loader
        {
            get { return _loader ?? (_loader = new DirectivesManager(_projectItem)); }
        }

		private void BindGridView ()
		{
			var ds = new DataSet ();

			var dt = ds.Tables.Add ();
			// These names match the DataPropertyName values of the designer's grid columns, which
			// is how the grid binds them. All but the first two are hidden columns.
			dt.Columns.Add ("CodeGenerator", typeof (string));
			dt.Columns.Add ("Extension", typeof (string));
			dt.Columns.Add ("attachedRenderer", typeof (RgenAttachedRenderer));
			dt.Columns.Add ("rctd", typeof (RendererCustomTypeDescriptor));
			dt.Columns.Add ("loaded", typeof (bool));
			dt.Columns.Add ("errorMessage", typeof (string));
			dt.Columns.Add ("order", typeof (int));

			// Renumbers "order" after a delete so the values stay 0..n-1, which the drag handlers
			// rely on when they use grid positions as list indexes.
			dt.RowDeleted += (sender, e) => { PutOrderOnRows (); };

            // When nothing is loaded the table stays empty and the grid shows only its new row.
            if (Loader != null && Loader.Directives != null  && Loader.Directives.AttachedRenderers != null)
                for (var i = 0; i < Loader.Directives.AttachedRenderers.Count; i++)
                {
                    var ar = Loader.Directives.AttachedRenderers[i];

                    var dr = dt.NewRow ();
                    InitRowFromAttachedRenderer (dr, ar);
                    dr ["Extension"] = ar.Extension;
                    // The list position becomes the sort key, so the third renderer gets order 2.
                    dr ["order"] = i;
                    dt.Rows.Add (dr);
                }

			dt.DefaultView.Sort = "order";

			dgvAttachedRenderers.DataSource = dt;

			// Every row is resolved right away, which can build projects, so binding may be slow.
			foreach (DataRowView r in dt.DefaultView)
				LoadRow (r);
		}

		/// <summary>
		/// Sorts the rows by their current "order" and numbers them from zero. For example, orders
		/// 0, 2, 3 become 0, 1, 2.
		/// </summary>
		private void PutOrderOnRows ()
		{
			var dt = (DataTable) dgvAttachedRenderers.DataSource;
			var allRows = dt.Rows.Cast<DataRow> ().OrderBy (r => (int) r ["order"]).ToList ();
			for (var i = 0; i < allRows.Count; i++)
				allRows [i] ["order"] = i;
		}

		/// <summary>
		/// Resets a row to an unresolved state: rctd null and loaded false make the next LoadRow
		/// resolve the type again. Extension and order are left for the caller to set.
		/// </summary>
		private static void InitRowFromAttachedRenderer (DataRow row, RgenAttachedRenderer ar)
		{
			row ["attachedRenderer"] = ar;
			// Example: ProjectPath="Gen\Gen.csproj" class="Gen.MyRenderer".
			row ["CodeGenerator"] = string.Format ("{0}=\"{1}\" class=\"{2}\"", ar.ItemElementName, ar.Item, ar.ClassName);
			row ["rctd"] = null;
			row ["loaded"] = false;
			row ["errorMessage"] = string.Empty;
		}

		/// <summary>
		/// A click in the Delete column deletes the bound row. A click in the CodeGenerator column
		/// opens the picker and either replaces the renderer on an existing row or, on the grid's
		/// new row, appends a row. Any exception is shown in a message box.
		/// </summary>
		private void dgvAttachedRenderers_CellClick (object sender, DataGridViewCellEventArgs e)
		{
			try
			{
				// Header clicks report index -1 and are ignored.
				if (e.ColumnIndex < 0 || e.ColumnIndex >= dgvAttachedRenderers.Columns.Count ||
				    e.RowIndex < 0 || e.RowIndex >= dgvAttachedRenderers.Rows.Count)
					return;

				var r = dgvAttachedRenderers.Rows [e.RowIndex];
				var dt = (DataTable) dgvAttachedRenderers.DataSource;
				// The grid's new row has no bound item, so row is null there and the click adds a
				// row.
				var row = r.DataBoundItem == null ? null : ((DataRowView) r.DataBoundItem).Row;

				switch (dgvAttachedRenderers.Columns [e.ColumnIndex].Name)
				{
					case "Delete":
						if (row != null)
							row.Delete ();

						break;

					case "CodeGenerator":
						var crp = new CodeRendererPicker {ProjectItem = ProjectItem};
						if (crp.ShowDialog (this) != DialogResult.OK)
							break;

						if (row != null)
						{
							// The reset row is loaded again by the call to the CurrentCellChanged
							// handler, which also refreshes the property grid.
							InitRowFromAttachedRenderer (row, crp.Directive);
							r.Cells [dgvAttachedRenderers.Columns ["errorMessageInfo"].Index].Value = _nullImage;
							dgvAttachedRenderers_CurrentCellChanged (sender, EventArgs.Empty);
							break;
						}
						else
						{
							row = dt.NewRow ();
							row ["Extension"] = crp.Directive.Extension;
							// Order equal to the row count puts the new row last.
							row ["order"] = dt.Rows.Count;
							InitRowFromAttachedRenderer (row, crp.Directive);

							btnSave.Focus ();
							dt.Rows.Add (row);
							// The view is sorted by order and the new row has the largest value,
							// so the last view entry is the row just added.
							LoadRow (dt.DefaultView [dt.Rows.Count - 1]);
							dgvAttachedRenderers.Focus ();

							// After loading, each attached property takes the default value of the
							// generator type's property with the same name.
							var rctd = (RendererCustomTypeDescriptor) row ["rctd"];
							if (rctd.RgenAttachedRenderer.Properties != null && rctd.RenderTypeInfo != null)
								rctd.RgenAttachedRenderer.Properties.ForEach (p =>
								                                              	{
								                                              		var prop =
								                                              			rctd.RenderTypeInfo.Properties.FirstOrDefault (
								                                              				rtip => rtip.Name == p.Name);
								                                              		p.ValueAsObject = prop.DefaultValue;
								                                              	});
						}

						// Moves the current cell to the grid's new row and clears the selection on
						// all other rows.
						var newRow = dgvAttachedRenderers.Rows [dgvAttachedRenderers.NewRowIndex];
						dgvAttachedRenderers.CurrentCell = newRow.Cells [e.ColumnIndex];
						foreach (DataGridViewRow gridRow in dgvAttachedRenderers.Rows)
							if (gridRow != newRow)
								gridRow.Selected = false;

						r.Cells [dgvAttachedRenderers.Columns ["Delete"].Index].Value = _nullImage;

						break;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show (this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// When the user starts a row, the grid adds a fresh new row below it. The row just above,
		/// which CellFormatting had shown without its icon, gets the delete image back.
		/// </summary>
		private void dgvAttachedRenderers_UserAddedRow (object sender, DataGridViewRowEventArgs e)
		{
			var dgvi = (DataGridViewImageColumn) dgvAttachedRenderers.Columns ["Delete"];
			dgvAttachedRenderers [dgvi.Index, e.Row.Index - 1].Value = dgvi.Image;
		}

		/// <summary>
		/// Gives a row the user adds directly the row count as its order, so it sorts last.
		/// </summary>
		private void dgvAttachedRenderers_DefaultValuesNeeded (object sender, DataGridViewRowEventArgs e)
		{
			var dt = (DataTable) dgvAttachedRenderers.DataSource;
			e.Row.Cells [dgvAttachedRenderers.Columns ["order"].Index].Value = dt.Rows.Count;
		}

		/// <summary>
		/// Starts a move drag of the pressed row once the left button has left the drag box.
		/// </summary>
		private void dgvAttachedRenderers_MouseMove (object sender, MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left
			    && dragBoxFromMouseDown != Rectangle.Empty
			    && !dragBoxFromMouseDown.Contains (e.X, e.Y))
				dgvAttachedRenderers.DoDragDrop (dgvAttachedRenderers.Rows [rowIndexFromMouseDown],
				                                 DragDropEffects.Move);
		}

		private void dgvAttachedRenderers_MouseDown (object sender, MouseEventArgs e)
		{
			rowIndexFromMouseDown = dgvAttachedRenderers.HitTest (e.X, e.Y).RowIndex;
			if (rowIndexFromMouseDown != -1)
			{
				var dragSize = SystemInformation.DragSize;
				// With a 4x4 DragSize and a press at (100, 50), the box runs from (98, 48) with
				// size 4x4.
				dragBoxFromMouseDown = new Rectangle (new Point (e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
			}
			else
				dragBoxFromMouseDown = Rectangle.Empty;
		}

		/// <summary>
		/// Hides the delete icon on the new row. Hides the warning icon unless the bound row has an
		/// errorMessage, whose text then becomes the cell's tooltip.
		/// </summary>
		private void dgvAttachedRenderers_CellFormatting (object sender, DataGridViewCellFormattingEventArgs e)
		{
			var r = dgvAttachedRenderers.Rows [e.RowIndex];
			var cell = dgvAttachedRenderers [e.ColumnIndex, e.RowIndex];

			var deleteIndex = dgvAttachedRenderers.Columns ["Delete"].Index;
			if (e.ColumnIndex == deleteIndex && Equals (cell.Value, cell.DefaultNewRowValue))
				e.Value = _nullImage; // Make the delete image disappear in the new row.

			// errorMessageInfo has no data column, so the row's hidden errorMessage decides what
			// it shows.
			var errorMessageInfoIndex = dgvAttachedRenderers.Columns ["errorMessageInfo"].Index;
			if (e.ColumnIndex == errorMessageInfoIndex)
			{
				if (Equals (cell.Value, cell.DefaultNewRowValue))
					e.Value = _nullImage;

				var row = r.DataBoundItem as DataRowView;
				if (row != null)
				{
					var errMsg = row ["errorMessage"];
					if (DBNull.Value.Equals (errMsg) || string.IsNullOrEmpty ((string) errMsg))
					{
						e.Value = _nullImage;
						cell.ToolTipText = string.Empty;
					}
					else
						cell.ToolTipText = errMsg.ToString ();
				}
			}
		}

		/// <summary>
		/// Resolves the file to scan, then lists the generator types it contains using a
		/// RendererTypesLoader created in a temporary AppDomain.
		/// </summary>
		private static RendererTypesLoader.RenderTypeInfo [] GetCodeGeneratorsTypeInfo (
			Wrappers.ProjectItem projectItem, RgenAttachedRenderer rar)
		{
			// Resolves which file to scan for generator types. ProjectPath and ProjectName build a project and
			// use its build output, AssemblyPath uses the expanded path directly, and AssemblyName uses the
			// file of the assembly loaded by that name. Any other choice leaves the file null.
			string fileTocheck = null;
			switch (rar.ItemElementName)
			{
				case ItemChoiceType.ProjectPath:
					var expandedPath = projectItem.ExpandPath (rar.Item);
					var project = Wrappers.Project.FromPath (projectItem.Solution, expandedPath);

					// Build gives back the path of the built output, and that output is scanned.
					fileTocheck = project.Build ();

					break;
				case ItemChoiceType.ProjectName:
					var projectByName = Wrappers.Project.FromUniqueName (projectItem.Solution, rar.Item);

					fileTocheck = projectByName.Build ();

					break;
				case ItemChoiceType.AssemblyPath:
					fileTocheck = projectItem.ExpandPath (rar.Item);

					break;
				case ItemChoiceType.AssemblyName:
					var a = new System.Reflection.AssemblyName (rar.Item);
					// Assembly.Load throws when the name cannot be resolved; LoadRow catches this
					// and records the message.
					fileTocheck = System.Reflection.Assembly.Load (a).Location;

					break;
			}

			// The wrapper is disposed once the types are read.
			using (var adw = new AppDomainWrapper ())
			{
				var rtl = adw.CreateInstanceAndUnwrap<RendererTypesLoader> ();
				return rtl.GetRenderTypes (fileTocheck);
			}
		}

		/// <summary>
		/// Loads the current row if needed and shows its descriptor in pgSettings. On the new row
		/// rctd stays null, which clears the property grid.
		/// </summary>
		private void dgvAttachedRenderers_CurrentCellChanged (object sender, EventArgs e)
		{
			RendererCustomTypeDescriptor rctd = null;

			if (dgvAttachedRenderers.CurrentRow != null)
			{
				var r = dgvAttachedRenderers.CurrentRow.DataBoundItem as DataRowView;
				if (r != null)
				{
					LoadRow (r);
					rctd = (RendererCustomTypeDescriptor) r ["rctd"];
				}
			}

			pgSettings.SelectedObject = rctd;
		}

		/// <summary>
		/// Resolves a row's generator type once. The loaded flag is set even after a failure, so
		/// errors are not retried until InitRowFromAttachedRenderer resets the row. A row that
		/// reaches the try always ends with a descriptor in rctd.
		/// </summary>
		private void LoadRow (DataRowView row)
		{
			if (row == null)
				return;

			var rar = row ["attachedRenderer"] as RgenAttachedRenderer;
			if (rar == null)
				return;

			var loaded = (bool) row ["loaded"];
			if (loaded)
				return;

			try
			{
				Cursor = Cursors.WaitCursor;

				var projectItem = Wrappers.ProjectItem.FromProjectItem (ProjectItem);
				var allTypes = GetCodeGeneratorsTypeInfo (projectItem, rar);

				// The class is matched by exact full name. With no match, rti is null, the
				// descriptor exposes no properties and the row is in error.
				var rti = allTypes != null ? allTypes.FirstOrDefault (t => t.FullName == rar.ClassName) : null;
				if (rti == null)
					row ["errorMessage"] = "Renderer class cannot be found";

				// The descriptor is built even when rti is null; it then exposes no properties.
				row ["rctd"] = new RendererCustomTypeDescriptor (rti, rar);
			}
			catch (Exception ex)
			{
				// The exception text becomes the row's error, and the descriptor without type info
				// leaves the settings grid empty.
				row ["errorMessage"] = ex.Message;
				row ["rctd"] = new RendererCustomTypeDescriptor (null, rar);
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			row ["loaded"] = true;
		}

		/// <summary>
		/// Moves the drop highlight to the row under the pointer when it is a valid target other
		/// than the dragged row.
		/// </summary>
		private void dgvAttachedRenderers_DragOver (object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;

			// Drag event coordinates are screen coordinates and must be converted before hit
			// testing.
			var clientPoint = dgvAttachedRenderers.PointToClient (new Point (e.X, e.Y));
			var rowIndex = dgvAttachedRenderers.HitTest (clientPoint.X, clientPoint.Y).RowIndex;

			var dt = (DataTable) dgvAttachedRenderers.DataSource;
			var allRows = dt.Rows.Cast<DataRow> ().OrderBy (r => (int) r ["order"]).ToList ();

			// Clears the old highlight when the pointer has moved to another row or off the rows.
			if (rowIndexHighlighted != -1 && rowIndexHighlighted != rowIndex)
			{
				ShowDropHighlight (allRows, rowIndexHighlighted, false);
				rowIndexHighlighted = -1;
			}

			if (rowIndexFromMouseDown >= 0 && rowIndexFromMouseDown < allRows.Count &&
			    rowIndex >= 0 && rowIndex < allRows.Count && rowIndex != rowIndexFromMouseDown)
			{
				rowIndexHighlighted = rowIndex;
				ShowDropHighlight (allRows, rowIndexHighlighted, true);
			}
		}

		/// <summary>
		/// Also called at the end of DragDrop to remove the drop line.
		/// </summary>
		private void dgvAttachedRenderers_DragLeave (object sender, EventArgs e)
		{
			ShowDropHighlight (null, rowIndexHighlighted, false);
			rowIndexHighlighted = -1;
		}

		/// <summary>
		/// Checks the index against the row list and repaints the grid, so RowPostPaint draws the
		/// line for whatever rowIndexHighlighted now holds.
		/// </summary>
		private void ShowDropHighlight (List<DataRow> allRows, int index, bool show)
		{
			// DragLeave passes null, so the sorted list is built here.
			if (allRows == null)
			{
				var dt = (DataTable) dgvAttachedRenderers.DataSource;
				allRows = dt.Rows.Cast<DataRow> ().OrderBy (r => (int) r ["order"]).ToList ();
			}

			if (index < 0 || index >= allRows.Count)
				return;

			var row = dgvAttachedRenderers.Rows [index];

			dgvAttachedRenderers.Invalidate ();
		}

		/// <summary>
		/// Draws a 2-pixel dark blue line just above the highlighted row to mark where the drop
		/// will land.
		/// </summary>
		private void dgvAttachedRenderers_RowPostPaint (object sender, DataGridViewRowPostPaintEventArgs e)
		{
			if (e.RowIndex == rowIndexHighlighted)
			{
				using var p = new Pen (Color.DarkBlue, 2);
				e.Graphics.DrawLine (p, e.RowBounds.Left, e.RowBounds.Top - 1, e.RowBounds.Right, e.RowBounds.Top - 1);
			}
		}

		/// <summary>
		/// Moves the dragged row to the target position by rewriting "order", shifting every row in
		/// between by one step.
		/// </summary>
		private void dgvAttachedRenderers_DragDrop (object sender, DragEventArgs e)
		{
			var clientPoint = dgvAttachedRenderers.PointToClient (new Point (e.X, e.Y));
			rowIndexOfItemUnderMouseToDrop = dgvAttachedRenderers.HitTest (clientPoint.X, clientPoint.Y).RowIndex;

			if (e.Effect == DragDropEffects.Move)
			{
				var dt = (DataTable) dgvAttachedRenderers.DataSource;
				var allRows = dt.Rows.Cast<DataRow> ().OrderBy (r => (int) r ["order"]).ToList ();

				if (rowIndexFromMouseDown >= 0 && rowIndexFromMouseDown < allRows.Count &&
				    rowIndexOfItemUnderMouseToDrop >= 0 && rowIndexOfItemUnderMouseToDrop < allRows.Count &&
				    rowIndexOfItemUnderMouseToDrop != rowIndexFromMouseDown)
				{
					// Source 3 to target 1: the source gets 1, then row 1 gets 2 and row 2 gets 3,
					// giving 0, 3, 1, 2 in display order. Source 1 to target 3 uses step -1
					// instead: row 3 gets 2 and row 2 gets 1.
					allRows [rowIndexFromMouseDown] ["order"] = rowIndexOfItemUnderMouseToDrop;

					var increment = rowIndexFromMouseDown >= rowIndexOfItemUnderMouseToDrop ? 1 : -1;

					var i = rowIndexOfItemUnderMouseToDrop;
					while (i != rowIndexFromMouseDown)
					{
						allRows [i] ["order"] = i + increment;
						i += increment;
					}

					// The view sorts again by order, so the target index now holds the moved row.
					dgvAttachedRenderers.Rows [rowIndexOfItemUnderMouseToDrop].Selected = true;
				}
			}

			dgvAttachedRenderers_DragLeave (sender, EventArgs.Empty);
		}

		/// <summary>
		/// Validates, stores the directives in the project file, sets or reruns the RgenRenderer
		/// custom tool, records the expected output name in LastGenOutput and closes with OK. On
		/// any exception the message is shown and the dialog stays open.
		/// </summary>
		private void btnSave_Click (object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				var error = AreGeneratorsValid ();
				if (!string.IsNullOrEmpty (error))
					throw new Exception (error);

				_loader.LoaderType = DirectivesManager.EDirectivesStorageType.ProjectFile;
				_loader.Directives = CurrentDirectives;

				// Keeps a previous custom tool in OldCustomTool unless it is empty or already
				// RgenRenderer.
				if (!string.IsNullOrEmpty (_projectItem.CustomTool) && _projectItem.CustomTool != "RgenRenderer")
					_loader.Directives.OldCustomTool = _projectItem.CustomTool;

				_loader.Save ();

				// The custom tool is run explicitly only when it was already RgenRenderer.
				if (_projectItem.CustomTool != "RgenRenderer")
					_projectItem.CustomTool = "RgenRenderer";
				else
					_projectItem.RunCustomTool ();

				// The output name follows the first renderer; validation guarantees at least one.
				var genExtension = _loader.Directives.AttachedRenderers [0].Extension;
				if (string.IsNullOrEmpty (genExtension))
				{
					// With no extension and a provider extension of "cs", this gives
					// "Designer.cs". A given ".txt" becomes "txt".
					genExtension = _projectItem.Project.CodeDomProvider.FileExtension;
					if (genExtension != null && genExtension.Length > 0)
						genExtension = "Designer." + genExtension.TrimStart (".".ToCharArray ());
				}
				else
					genExtension = genExtension.TrimStart (".".ToCharArray ());

				// For example, Model.xml with "Designer.cs" gives "Model.Designer.cs".
				var generatedItemFileName = Path.GetFileNameWithoutExtension (_projectItem.FullPath) + "." + genExtension;

				if (_projectItem.CustomProperties.ContainsKey ("LastGenOutput"))
					_projectItem.CustomProperties ["LastGenOutput"] = generatedItemFileName;
				else
					_projectItem.CustomProperties.Add ("LastGenOutput", generatedItemFileName);

				DialogResult = DialogResult.OK;
				Close ();
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show (this, ex.Message, "Reegenerator", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Builds the directives from the rows in "order" order. It updates the
		/// RgenAttachedRenderer objects held in the rows and adds those same objects to the list.
		/// </summary>
		private RgenAttachInfo CurrentDirectives
		{
			get
			{
				var dt = (DataTable) dgvAttachedRenderers.DataSource;
                var activeRows = dt.Rows.Cast<DataRow>().OrderBy(r => (int)r["order"]).ToList();

				var directives =
					new RgenAttachInfo {AttachedRenderers = new List<RgenAttachedRenderer> ()};

				foreach (var row in activeRows)
				{
					var rar = row ["attachedRenderer"] as RgenAttachedRenderer;
					// DBNull in the Extension cell becomes null.
					rar.Extension = row ["Extension"] == DBNull.Value ? null : (string) row ["Extension"];

					if (rar.Properties != null)
						foreach (var rarp in rar.Properties)
							rarp.Value = rarp.ValueAsObject == null ? null : rarp.ValueAsObject.ToString ();

					directives.AttachedRenderers.Add (rar);
				}

				return directives;
			}
		}

		/// <summary>
		/// Applies the rules in order and gives back the first failing message, or null when every
		/// rule passes.
		/// </summary>
		private string AreGeneratorsValid ()
		{
			// The call to this function is performing an evaluation
			// in every request to "Save" the item being edited.
			// If performance is bad, it can be optimized checking every
			// row "on change" event and storing the result in memory
			// (and compute it here only when it has changed).

			var dt = (DataTable) dgvAttachedRenderers.DataSource;
			// Sorting first makes Skip(1) below skip the first row in display order.
			var activeRows = dt.Rows.Cast<DataRow> ().OrderBy (r => (int) r ["order"]).ToList ();

			// Don't allow more renderers when any has invalid properties.
			if (activeRows.Where (r => r ["errorMessage"] != DBNull.Value && ((string) r ["errorMessage"]).Length > 0).Count () > 0)
				return "You must fix the code generators errors first";

			// At least one generator has been attached
			if (activeRows.Count <= 0)
				return "You need to attach at least one generator";

			// All generators everybut the first must have specified an extension.
			if (activeRows.Skip (1).Where (r => string.IsNullOrEmpty (r ["Extension"] == DBNull.Value ? null : (string) r ["Extension"])).Count () > 0)
				return "You must specify the extension except for the first generator";

			// Generator extensions don't have the same value as the source
			var sourceExtension = Path.GetExtension (ProjectItem.Name).TrimStart (".".ToCharArray ());
			// Both sides are compared case-insensitively without leading dots, so an extension of
			// ".XML" matches source Model.xml.
			if (activeRows.Where (r => string.Compare (r ["Extension"] == DBNull.Value ? String.Empty : ((string) r ["Extension"]).TrimStart (".".ToCharArray ()),
			                                           sourceExtension, true) == 0)
			    .Count () > 0)
				return "Generated project items cannot have the same extension as the source project item";

			// All generators have different extension
			var duplicatedExtensions =
				activeRows.Select (r => r ["Extension"] == DBNull.Value ? String.Empty : ((string) r ["Extension"]).TrimStart (".".ToCharArray ()))
					.GroupBy (ext => ext, StringComparer.OrdinalIgnoreCase)
					.Where (g => g.Count () > 1)
					.Select (g => g.Key);

			// Grouping ignores case, so "cs" and ".CS" count as one extension, giving "cs
			// extension is duplicated".
			if (duplicatedExtensions.Count () > 0)
				return string.Join (",", duplicatedExtensions) + " extension" + (duplicatedExtensions.Count () > 1 ? "s are" : " is") +
				       " duplicated";

			// Pairs each row's type properties with its attached properties of the same name,
			// ignoring case, and keeps those ObservableProperty.IsUnspecified reports as unset.
			// Rows with no type info already carry an error from LoadRow and are stopped by the
			// first check.
			var unmetProperties = activeRows.SelectMany (row => ((RendererCustomTypeDescriptor) row ["rctd"]).RenderTypeInfo.Properties,
			                                             (row, property) => new {row, property})
				.SelectMany (a => ((RendererCustomTypeDescriptor) a.row ["rctd"]).RgenAttachedRenderer.Properties,
				             (a, rar) => new {er = a, rar})
				.Where (a => string.Compare (a.er.property.Name, a.rar.Name, true) == 0 &&
				            ObservableProperty.IsUnspecified (a.er.property, a.rar.ValueAsObject))
				.Select (a => a.er.property.Name);

			if (unmetProperties.Count () > 0)
				return string.Join (",", unmetProperties) + " must be specified";

			return null;
		}

		#region Nested type: RendererCustomTypeDescriptor

		/// <summary>
		/// The object pgSettings edits. It exposes one property per property of the generator type,
		/// backed by the attached renderer. Everything else comes from TypeDescriptor with
		/// noCustomTypeDesc true, which keeps those calls from coming back into this class.
		/// </summary>
		internal class RendererCustomTypeDescriptor : ICustomTypeDescriptor
		{
			internal RendererCustomTypeDescriptor (RendererTypesLoader.RenderTypeInfo rti, RgenAttachedRenderer rar)
			{
				RenderTypeInfo = rti;
				RgenAttachedRenderer = rar;

				// Called on every construction, including when rti is null.
				rar.SetValues (rti);
			}

			internal RgenAttachedRenderer RgenAttachedRenderer { get; private set; }

			internal RendererTypesLoader.RenderTypeInfo RenderTypeInfo { get; private set; }

			AttributeCollection ICustomTypeDescriptor.GetAttributes ()
			{
				return new AttributeCollection (null);
			}

			string ICustomTypeDescriptor.GetClassName ()
			{
				return TypeDescriptor.GetClassName (this, true);
			}

			string ICustomTypeDescriptor.GetComponentName ()
			{
				return TypeDescriptor.GetComponentName (this, true);
			}

			TypeConverter ICustomTypeDescriptor.GetConverter ()
			{
				return TypeDescriptor.GetConverter (this, true);
			}

			EventDescriptor ICustomTypeDescriptor.GetDefaultEvent ()
			{
				return TypeDescriptor.GetDefaultEvent (this, true);
			}

			PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty ()
			{
				return TypeDescriptor.GetDefaultProperty (this, true);
			}

			object ICustomTypeDescriptor.GetEditor (Type editorBaseType)
			{
				return TypeDescriptor.GetEditor (this, editorBaseType, true);
			}

			EventDescriptorCollection ICustomTypeDescriptor.GetEvents (Attribute [] attributes)
			{
				return TypeDescriptor.GetEvents (this, attributes, true);
			}

			EventDescriptorCollection ICustomTypeDescriptor.GetEvents ()
			{
				return TypeDescriptor.GetEvents (this, true);
			}

			PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties (Attribute [] attributes)
			{
				// The attribute filter is ignored, so callers always see the full set.
				return ((ICustomTypeDescriptor) this).GetProperties ();
			}

			PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties ()
			{
				// Empty when the generator type could not be resolved.
				var pds = new PropertyDescriptorCollection (null);

				if (RenderTypeInfo != null && RenderTypeInfo.Properties != null)
					RenderTypeInfo.Properties.ForEach (rtiProperty =>
					                                   	{
					                                   		var pd = new RendererPropertyDescriptor (rtiProperty, RgenAttachedRenderer);
					                                   		pds.Add (pd);
					                                   	});

				return pds;
			}

			object ICustomTypeDescriptor.GetPropertyOwner (PropertyDescriptor pd)
			{
				return this;
			}
		}

		#endregion

		#region Nested type: RendererPropertyDescriptor

		/// <summary>
		/// Maps one generator-type property onto the entry with the same name in the attached
		/// renderer's Properties, creating that entry on first access.
		/// </summary>
		internal class RendererPropertyDescriptor : PropertyDescriptor
		{
			private readonly RendererTypesLoader.RenderTypeInfo.Property RenderTypeInfoProperty;
			private readonly RgenAttachedRenderer RgenAttachedRenderer;
			private readonly TypeConverter converter;

			private RgenAttachedRendererProperty _attachedProperty;

			internal RendererPropertyDescriptor (RendererTypesLoader.RenderTypeInfo.Property renderTypeInfoProperty,
			                                     RgenAttachedRenderer rgenAttachedRenderer)
				: base (renderTypeInfoProperty.Name, null)
			{
				RenderTypeInfoProperty = renderTypeInfoProperty;
				RgenAttachedRenderer = rgenAttachedRenderer;

				// ValuesList is comma-separated. "A, B,,C" becomes a drop-down of A, B and C.
				if (!string.IsNullOrEmpty (RenderTypeInfoProperty.ValuesList))
				{
					var values = RenderTypeInfoProperty.ValuesList.Split (new [] {','}, StringSplitOptions.RemoveEmptyEntries);
					converter = new ValuesEnumConverter (values.Select (v => (v ?? string.Empty).Trim ()).ToList ());
				}
				else
					converter = null;
			}

			/// <summary>
			/// Matches names exactly, with case, unlike the case-insensitive check in
			/// AreGeneratorsValid. When no entry matches, one is added to the renderer's list, so
			/// just showing a property can make the list longer.
			/// </summary>
			private RgenAttachedRendererProperty AttachedProperty
			{
				get
				{
					if (_attachedProperty == null)
					{
						_attachedProperty = RgenAttachedRenderer.Properties != null
						                    	? RgenAttachedRenderer.Properties.FirstOrDefault (p => p.Name == RenderTypeInfoProperty.Name)
						                    	: null;

						if (_attachedProperty == null)
						{
							// Fill it with default
							_attachedProperty = new RgenAttachedRendererProperty {Name = RenderTypeInfoProperty.Name, Value = null};
							if (RgenAttachedRenderer.Properties == null)
								RgenAttachedRenderer.Properties = new List<RgenAttachedRendererProperty> ();
							RgenAttachedRenderer.Properties.Add (_attachedProperty);
						}
					}

					return _attachedProperty;
				}
			}

			public override bool CanResetValue (object component)
			{
				return true;
			}

			public override Type ComponentType
			{
				get { return typeof (RendererCustomTypeDescriptor); }
			}

			public override object GetValue (object component)
			{
				return AttachedProperty.ValueAsObject;
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override Type PropertyType
			{
				// A type name that Type.GetType cannot resolve, such as one that needs assembly
				// qualification, falls back to string.
				get { return Type.GetType (RenderTypeInfoProperty.TypeFullName, false) ?? typeof (string); }
			}

			/// <summary>
			/// Reset clears the value to null.
			/// </summary>
			public override void ResetValue (object component)
			{
				AttachedProperty.ValueAsObject = null;
			}

			public override void SetValue (object component, object value)
			{
				AttachedProperty.ValueAsObject = value;
			}

			public override bool ShouldSerializeValue (object component)
			{
				return true;
			}

			public override string Category
			{
				get { return RenderTypeInfoProperty.Category; }
			}

			public override string Description
			{
				get { return RenderTypeInfoProperty.Description; }
			}

			public override string DisplayName
			{
				get { return RenderTypeInfoProperty.Name; }
			}

			public override string Name
			{
				get { return RenderTypeInfoProperty.Name; }
			}

			public override TypeConverter Converter
			{
				// A ValuesList drop-down converter takes precedence over the type's default
				// converter.
				get { return converter ?? base.Converter; }
			}
		}

		#endregion
	}
}
