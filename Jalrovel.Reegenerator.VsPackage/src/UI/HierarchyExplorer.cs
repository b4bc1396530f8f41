namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using System;
    using System.IO;
	using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

	using EnvDTE;

	using Jalrovel.Reegenerator;
    
    /// <summary>
	/// Tree view displaying the items of a hierarchy.
	/// </summary>
	public class HierarchyExplorer: System.Windows.Forms.TreeView
    {
        private IVsHierarchy _vsHierarchy;

        private const int MAX_PATH = 260;
        // The max length of the type name.
        private const int MAX_TYPE = 80;

        /// <summary>
        /// Passed through the hierarchy traversal. It holds the collection a node goes into and the
        /// node being built, or null where no node is built.
        /// </summary>
        private class HierarchyContext
        {
            internal readonly TreeNodeCollection Nodes;
            internal readonly TreeNode Node;

            internal HierarchyContext(TreeNodeCollection nodes, TreeNode node)
            {
                this.Nodes = nodes;
                this.Node = node;
            }
        }

        public class CancelAddNodeArgs : System.ComponentModel.CancelEventArgs
        {
            public readonly TreeNode TreeNode;

            internal CancelAddNodeArgs(TreeNode treeNode)
                : base()
            {
                this.TreeNode = treeNode;
            }

            internal CancelAddNodeArgs(TreeNode treeNode, bool cancel) 
                : base(cancel)
            {
                this.TreeNode = treeNode;
            }
        }

        /// <summary>
        /// Contains information about file object.
        /// </summary>
        private struct SHFILEINFO
        {
            /// <summary>Handle to the icon that represents the file. You must call DestroyIcon to destroy the icon when you are done with it.</summary>
            public IntPtr hIcon;
            /// <summary>Index of the icon image within the system image list. </summary>
            public int iIcon;
            /// <summary>Array of values that indicates the attributes of the file object.</summary>
            public uint dwAttributes;
            /// <summary>String that contains the display name of the file as it appears in the Shell or the Windows File Manager.</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=MAX_PATH)]
            public string szDisplayName;
            /// <summary>String that describes the type of file.</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=MAX_TYPE)]
            public string szTypeName;

            public SHFILEINFO(uint attributes)
            {
                this.hIcon = IntPtr.Zero;
                this.iIcon = 0;
                this.dwAttributes = attributes;
                this.szDisplayName = String.Empty;
                this.szTypeName = String.Empty;
            }
        }

        /// <summary>
        /// Records where one hierarchy's images start in this control's ImageList. The start is -1
        /// when that hierarchy supplies no image list.
        /// </summary>
        private class HierarchyImagesIndex
        {
            public readonly int Start;
            public readonly IVsHierarchy VSHierarchy;

            public HierarchyImagesIndex(IVsHierarchy vsHierarchy, int start)
            {
                this.VSHierarchy = vsHierarchy;
                this.Start = start;
            }
        }

		#region SHFileInfo flags
		[Flags]
		private enum SHGFI
		{
			/// <summary>get icon</summary>
			Icon = 0x000000100,
			/// <summary>get small icon</summary>
			SmallIcon = 0x000000001,
			/// <summary>get file attributes</summary>
			UseFileAttributes = 0x000000010
		}
		#endregion

		#region External calls
		/// <summary>Returns information about the specified file.</summary>
		/// <param name="pszPath">A pointer to a null-terminated string of 
		/// maximum length MAX_PATH that contains the full path and file name of 
		/// the file to query.</param>
		/// <param name="dwFileAttributes">Flags that specify the file attributes to display. </param>
		/// <param name="psfi">A pointer to a SHFILEINFO structure to receive the file information.</param>
		/// <param name="cbfileInfo">The size of the SHFILEINFO structure pointed to by the psfi parameter.</param>
		/// <param name="uFlags">Flags that specify the file information to retrieve.</param>
        /// <returns></returns>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		private static extern int SHGetFileInfo(string pszPath, 
			int dwFileAttributes, 
			out SHFILEINFO psfi, 
			uint cbfileInfo,
			SHGFI uFlags);

		/// <summary>
		/// Returns the number of images contained in an image list
		/// </summary>
		/// <param name="himl">The image list handle</param>
		/// <returns>The count</returns>
		[DllImport("Comctl32.dll", CharSet=CharSet.Auto)]
		private static extern int ImageList_GetImageCount(HandleRef himl);

		/// <summary>
		/// Renders an image contained in an image list
		/// </summary>
		/// <param name="himl">The image list handle</param>
		/// <param name="i">The image index (0 based)</param>
		/// <param name="hdcDst">The destination device context</param>
		/// <param name="x">X destination</param>
		/// <param name="y">Y destination</param>
		/// <param name="fStyle">The image style</param>
		/// <returns></returns>
		[DllImport("Comctl32.dll", CharSet=CharSet.Auto)]  
		private static extern bool ImageList_Draw(HandleRef himl, int i, HandleRef hdcDst, int x, int y, int fStyle);

		/// <summary>
		/// Destroys an icon handle that the shell handed out
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
		#endregion

        public HierarchyExplorer()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        //---------------------------------------------------------------------
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IVsHierarchy VsHierarchy
        {
            get
            {
                return _vsHierarchy;
            }

            set
            {
                // Assigning the same hierarchy does nothing. Any other value rebuilds the tree,
                // and null leaves it empty.
                if (_vsHierarchy != value)
                {
                   _vsHierarchy = value;
                   Reload();
                }
            }
        }

        private void Reload()
        {
            this.Nodes.Clear();

            if (_vsHierarchy == null)
            {
                return;
            }

            this.BeginUpdate();
            try
            {
                // The per-hierarchy image offsets are rebuilt on every reload, so each hierarchy's
                // images are copied again.
                _hierarchyImagesIndexes = new List<HierarchyImagesIndex>();
                Wrappers.Solution.TraverseHierarchy(_vsHierarchy, 
                                                    new Wrappers.Solution.StartProcessingNode(this.BeforeProcessingNode),
                                                    new Wrappers.Solution.BeforeProcessingChildren(this.BeforeProcessingChildren),
                                                    new Wrappers.Solution.EndProcessingNode(this.AfterProcessingNode),
                                                    new HierarchyContext(this.Nodes, null));
            }
            finally
            {
                this.EndUpdate();
                // This scrolls to the top after EndUpdate, and also after a failed traversal, as
                // long as some nodes were added.
                if (this.Nodes.Count > 0)
                {
                    this.Nodes[0].EnsureVisible();
                }
            }
        }

        //---------------------------------------------------------------------
        public TreeNode FindNodeFromPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }

            TreeNode node = null;
            TreeNodeCollection nodes = this.Nodes;
            // Segments are matched against node keys, which are item IDs as strings, not the
            // display text.
            string[] names = path.Split(new char[] { '\\' });
            foreach (string name in names)
            {
                node = nodes[name];
                if (node == null)
                {
                    return null;
                }
                nodes = node.Nodes;
            }

            return node;
        }

		//---------------------------------------------------------------------
		#region Implementation.
        private object BeforeProcessingNode(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context)
        {
            object name;
            // An item whose name cannot be read gets no node. Because the context passes through
            // unchanged, its children land one level up in the same collection.
            if (ErrorHandler.Failed(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Name, out name)))
            {
                return (context);
            }

            TreeNode treeNode = new TreeNode((string)name);
            // The node key is the item ID, which is what FindNodeFromPath matches on.
            treeNode.Name = itemId.ToString();

            object projectItem;
            // A node is tagged only when the item exposes an EnvDTE ProjectItem with properties.
            // An untagged node survives only if it ends up with children.
            if (ErrorHandler.Succeeded(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out projectItem))
                &&
                projectItem is ProjectItem
                &&
                ((ProjectItem)projectItem).Properties != null)
            {
                treeNode.Tag = Wrappers.ProjectItem.FromProjectItem((ProjectItem)projectItem);
            }

            // The node is not attached yet. AfterProcessingNode adds it once its children are
            // known, so empty untagged folders are dropped.
            return (new HierarchyContext(((HierarchyContext)context).Nodes, treeNode));
        }

        private object BeforeProcessingChildren(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context)
        {
            HierarchyContext hc = (HierarchyContext)context;

            if (hc.Node == null)
            {
                return (context);
            }
            return (new HierarchyContext(hc.Node.Nodes, null));
        }

        public event CancelAddNodeHandler AddNode;

        public delegate void CancelAddNodeHandler(object sender, CancelAddNodeArgs cancelAddNodeArgs);

        //---------------------------------------------------------------------
        protected virtual void OnAddNode(CancelAddNodeArgs cancelAddNodeArgs)
        {
            if (AddNode != null)
            {
                AddNode(this, cancelAddNodeArgs);
            }
        }

        private void AfterProcessingNode(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context)
        {
            HierarchyContext hc = (HierarchyContext)context;
            if (hc.Node == null)
            {
                return;
            }

            // This runs after the children are processed. A cancelled node is never added, and the
            // children already placed under it go with it.
            if ((hc.Node.Nodes != null && hc.Node.Nodes.Count > 0) || hc.Node.Tag != null)
            {
                TreeNode treeNode = hc.Node;
                CancelAddNodeArgs cancelAddNodeArgs = new CancelAddNodeArgs(treeNode);

                OnAddNode(cancelAddNodeArgs);
                if (!cancelAddNodeArgs.Cancel)
                {
                    hc.Nodes.Add(treeNode);
                    // The image index is assigned only after the node has been added.
                    int imageIndex = GetImageIndex(vsHierarchy, itemId);
                    treeNode.ImageIndex = treeNode.SelectedImageIndex = imageIndex;
                }
            }
        }

		private int GetImageIndex(IVsHierarchy vsHierarchy, uint itemId)
		{
			object imageIndex;
            // If we cannot get the image index of the node, use the associated shell icon
			if (ErrorHandler.Failed(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_IconIndex, out imageIndex)))
			{
                // Retrieve the file name
                if (ErrorHandler.Failed(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Name, out imageIndex)))
                {
                    return (-1);
                }

                // Convert the name to an icon
                string fileName = (string)imageIndex;

                // Retrieve the small cion
				SHFILEINFO shinfo = new SHFILEINFO(0);
				int shinfoSize = Marshal.SizeOf(shinfo);
				SHGFI flags = SHGFI.Icon | SHGFI.SmallIcon | SHGFI.UseFileAttributes;
				// UseFileAttributes lets the shell pick an icon from the name alone, so the file
				// does not have to exist. Every fallback call appends one more image.
				SHGetFileInfo(fileName, 256, out shinfo, (uint)shinfoSize, flags);

				// Add the icon using the standard way; the list keeps its own copy, so the shell's
				// handle is destroyed.
				Icon icon = Icon.FromHandle(shinfo.hIcon);
				ImageList.Images.Add(icon);
				DestroyIcon(shinfo.hIcon);

				// Return the index
				return (ImageList.Images.Count - 1);
			}

            // If we could retrieve the image index use this approach
			int index = (int) imageIndex;

            // Build the indexes
			HierarchyImagesIndex hierarchyImagesIndex = null;
			// A linear search ensures each hierarchy's image list is copied only once per reload.
			foreach (HierarchyImagesIndex hii in _hierarchyImagesIndexes)
			{
				if (hii.VSHierarchy == vsHierarchy)
				{
					hierarchyImagesIndex = hii;
					break;
				}
			}

			if (hierarchyImagesIndex == null)
			{
				ImageList imageList = GetHierarchyImageList(vsHierarchy);
				if (imageList != null)
				{
					foreach (Image image in imageList.Images)
					{
						ImageList.Images.Add(image);
					}

					// The start is the count after copying minus the copied count. For example, 3
					// existing images plus 10 copied give a start of 3, so hierarchy icon 4 maps
					// to 7.
					hierarchyImagesIndex = new HierarchyImagesIndex(vsHierarchy, ImageList.Images.Count - imageList.Images.Count);
				}
				else
				{
					hierarchyImagesIndex = new HierarchyImagesIndex(vsHierarchy, -1);
				}
				
				_hierarchyImagesIndexes.Add(hierarchyImagesIndex);
			}

			if (hierarchyImagesIndex.Start != -1)
			{
				// Return the adjusted index
				return(hierarchyImagesIndex.Start + index);
			}

			return (-1);
		}

		private ImageList GetHierarchyImageList(IVsHierarchy vsHierarchy)
		{
			object imageList;
			if (ErrorHandler.Failed(vsHierarchy.GetProperty(VSConstants.VSITEMID_ROOT,
				(int) __VSHPROPID.VSHPROPID_IconImgList, 
				out imageList)) || imageList == null)
			{
				return (null);
			}

			// Create a handle ref to the image list handle
			IntPtr imageListHandle = new IntPtr((int) imageList);
			HandleRef handleRef = new HandleRef(null, imageListHandle);

			// Retrieve the number of images and generate a long bitmap
			int nbImages = ImageList_GetImageCount(handleRef);
			if (nbImages <= 0)
			{
				return (null);
			}

			// Images are drawn side by side into one strip, so 5 images make an 80x16 bitmap.
			// AddStrip then splits it by the 16x16 ImageSize.
			Bitmap bitmap = new Bitmap(nbImages * 16, 16);

			// Store the images into an image
			Graphics graphics = Graphics.FromImage(bitmap);
			IntPtr graphicsHandle = graphics.GetHdc();
			try
			{
				for (int i=0; i < nbImages; i++)
				{
					HandleRef handleRefGraphics = new HandleRef(null, graphicsHandle);
					ImageList_Draw(handleRef, i, handleRefGraphics, i * 16, 0, ILD_NORMAL);
				}
			}
			finally
			{
				// The device context is released even if a draw call throws, and before the bitmap
				// is read by AddStrip.
				graphics.ReleaseHdc(graphicsHandle);
				graphics.Dispose();
			}

			ImageList tempImageList = new ImageList();
			tempImageList.ColorDepth = ColorDepth.Depth24Bit;
			tempImageList.ImageSize = new Size(16, 16);
            tempImageList.Images.AddStrip(bitmap);

			return (tempImageList);
		}
		#endregion

        #region Fields
        private List<HierarchyImagesIndex> _hierarchyImagesIndexes;

        private const int ILD_NORMAL = 0;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ImageList _imageList;
        #endregion

        //---------------------------------------------------------------------
		#region Designer, standard .Net code.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // HierarchyExplorer
            // 
            this.ImageIndex = 0;
            this.ImageList = this._imageList;
            this.SelectedImageIndex = 0;
            this.ResumeLayout(false);
		}
		#endregion
        #endregion
    }
}
