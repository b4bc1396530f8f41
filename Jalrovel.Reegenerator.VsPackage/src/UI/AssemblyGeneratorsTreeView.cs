/*
 * Tree view that lists the renderer types found in an assembly, grouped by namespace. Setting
 * AssemblyPath rebuilds the tree: a RendererTypesLoader created through an AppDomainWrapper
 * returns type infos, and each becomes a leaf under one folder node per namespace segment, with
 * its info in Tag. ClassName and RenderTypeInfo read back the selected leaf's Tag. Mouse moves
 * show its description in an optional ToolTip, and GetImageIndex adds node images to the ImageList
 * on first use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;

using Jalrovel.Reegenerator.DynamicCode;
using TypeConverter = System.ComponentModel.TypeConverter;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	public class AssemblyGeneratorsTreeView : TreeView
	{
		private IContainer components;

		public AssemblyGeneratorsTreeView()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ResumeLayout(false);
		}

		#region Properties

		private string _assemblyPath;

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string AssemblyPath
		{
			get { return _assemblyPath; }
			// Every assignment reloads, even for the same path; a null or empty path leaves the
			// tree empty.
			set {
				_assemblyPath = value;
				Reload();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ClassName
		{
			get {
				// Null when nothing is selected, or when the assembly or a folder node is
				// selected, since only leaves carry a RenderTypeInfo in Tag.
				if (SelectedNode == null) {
					return null;
				}

				RendererTypesLoader.RenderTypeInfo renderTypeInfo = SelectedNode.Tag as RendererTypesLoader.RenderTypeInfo;
				if (renderTypeInfo == null) {
					return null;
				}

				return renderTypeInfo.FullName;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RendererTypesLoader.RenderTypeInfo RenderTypeInfo
		{
			get {
				if (SelectedNode == null) {
					return null;
				}

				return SelectedNode.Tag as RendererTypesLoader.RenderTypeInfo;
			}
		}

		#endregion

		#region Functions

		private void Reload()
		{
			// Cleared first so that an empty path leaves an empty tree rather than the previous
			// assembly's nodes.
			Nodes.Clear();

			if (String.IsNullOrEmpty(_assemblyPath)) {
				return;
			}

			try {
				RendererTypesLoader.RenderTypeInfo[] rendererTypeInfos = null;
				RendererTypesLoader rendererTypesLoader;
				// The loader is used only inside this block; the returned array is what remains
				// after the wrapper is disposed.
				using (AppDomainWrapper appDomainWrapper = new AppDomainWrapper()) {
					rendererTypesLoader = appDomainWrapper.CreateInstanceAndUnwrap<RendererTypesLoader>();
					rendererTypeInfos = rendererTypesLoader.GetRenderTypes(_assemblyPath);
				}

				// Only the assembly's simple name becomes the root label.
				AssemblyName assemblyName = AssemblyName.GetAssemblyName(_assemblyPath);
				TreeNode assemblyNode = new TreeNode(assemblyName.Name);
				assemblyNode.ImageIndex = assemblyNode.SelectedImageIndex = GetImageIndex("VSProject_genericproject");
				Nodes.Add(assemblyNode);

				foreach (RendererTypesLoader.RenderTypeInfo rendererTypeInfo in rendererTypeInfos) {
					// For "A.B.Widget" the loop makes or reuses folders keyed "A." and "A.B.", and
					// the leaf gets the key "A.B.Widget."; keys carry the full path with a
					// trailing dot, while labels show only the segment.
					string[] parts = rendererTypeInfo.FullName.Split('.');
					string part = null;
					string partPath = string.Empty;
					TreeNode node = assemblyNode;
					for (int i = 0; i < parts.Length - 1; i++) {
						part = parts[i];
						partPath += part + '.';
						if (node.Nodes.ContainsKey(partPath)) {
							node = node.Nodes[partPath];
						}
						else {
							// Walks the leading children that have child nodes of their own and
							// stops at the first one that has none, so lastFolderNode ends as the
							// last folder before any leaf.
							TreeNode lastFolderNode = null;
							foreach (TreeNode nodeScanned in node.Nodes) {
								if (nodeScanned.Nodes.Count <= 0) {
									break;
								}
								lastFolderNode = nodeScanned;
							}
							// With no leading folder the new folder goes first; otherwise it takes
							// that folder's index, which keeps folders ahead of the renderer
							// leaves.
							if (lastFolderNode == null) {
								node = node.Nodes.Insert(0, partPath, part);
							}
							else {
								node = node.Nodes.Insert(lastFolderNode.Index, partPath, part);
							}
							node.SelectedImageIndex = node.ImageIndex = GetImageIndex("Folder");
						}
					}

					if (parts.Length <= 0) {
						continue;
					}

					part = parts[parts.Length - 1];
					// A full name ending in a dot leaves an empty last segment, so no leaf is
					// added, though its folders remain.
					if (String.IsNullOrEmpty(part)) {
						continue;
					}

					partPath += part + '.';
					string rendererTypeName = rendererTypeInfo.DisplayName;
					// Falls back to the type's own name when the display name is missing or blank.
					if (String.IsNullOrEmpty(rendererTypeName) || rendererTypeName.Trim().Length == 0) {
						rendererTypeName = part;
					}

					node = node.Nodes.Add(partPath, rendererTypeName);
					node.SelectedImageIndex = node.ImageIndex = GetImageIndex("Renderer16");
					node.Tag = rendererTypeInfo;
				}
			}
			finally {
				// Restores the default cursor whether loading succeeded or threw; any exception
				// still reaches the caller.
				Cursor.Current = Cursors.Default;
			}
		}

		internal ToolTip ToolTip { get; set; }

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (ToolTip != null) {
				TreeNode node = GetNodeAt(e.X, e.Y);

				// Stays empty when the pointer is off every node or over a node without renderer
				// info, which clears the tip.
				String label = String.Empty;
				if (node != null) {
					RendererTypesLoader.RenderTypeInfo rendererTypeInfo = node.Tag as RendererTypesLoader.RenderTypeInfo;
					if (rendererTypeInfo != null) {
						label = rendererTypeInfo.Description;
					}
				}
				// SetToolTip is called only when the text changes, not on every mouse move.
				if (ToolTip.GetToolTip(this) != label) {
					ToolTip.SetToolTip(this, label);
				}
			}
			base.OnMouseMove(e);
		}

		#endregion

		#region Images

		private int GetImageIndex(string key)
		{
			// Without an ImageList, every node uses index 0.
			if (ImageList == null) {
				return 0;
			}

			int index = ImageList.Images.IndexOfKey(key);
			// An unknown key is loaded from the package resources and added under the same key, so
			// later calls find it directly.
			if (index == -1) {
				object imageObject = global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.ResourceManager.GetObject(key, global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.Culture);

				Icon image = imageObject as Icon;
				if (image == null) {
					Bitmap bitmap = imageObject as Bitmap;
					if (bitmap == null) {
						// Throws when the resource is absent or is neither an Icon nor a Bitmap.
						throw new ApplicationException(String.Format("Resource image {0} cannot be found", key));
					}

					// A bitmap resource is turned into an icon through its icon handle.
					image = Icon.FromHandle(bitmap.GetHicon());
				}

				ImageList.Images.Add(key, image);
				index = ImageList.Images.IndexOfKey(key);
			}
			return index;
		}

		#endregion
	}
}
