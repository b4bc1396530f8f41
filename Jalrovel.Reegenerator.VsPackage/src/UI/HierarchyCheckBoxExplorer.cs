/*
 * Extends the hierarchy tree with three-state check boxes drawn from its own state image list
 * instead of native TreeView check boxes. Each node's StateImageIndex holds its CheckState as an
 * integer (0 unchecked, 1 checked, 2 indeterminate), matching the image order. Setting a node
 * pushes its state down to all descendants, then recomputes each ancestor from its children. A
 * click on the state image or the space key toggles a node through that same path, and
 * CheckedNodes collects the project items of checked leaves.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

	using EnvDTE;

	using Jalrovel.Reegenerator;
	using Jalrovel.Reegenerator.Generators;
    
	/// <summary>
	/// Summary description for HierarchyCheckBoxExplorer.
	/// </summary>
	public class HierarchyCheckBoxExplorer: HierarchyExplorer
	{
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ImageList _checkImageList;

        /// <summary>
        /// Set by a left double click on a state image so that the next OnBeforeExpand is
        /// cancelled; cleared on every mouse down and by that cancel.
        /// </summary>
        private bool _doubleClick = false;
        /// <summary>
        /// Node whose state image was under the pointer at button down; a toggle happens only if
        /// button up lands on the same node's state image.
        /// </summary>
        private TreeNode _mouseDownNode;

		public HierarchyCheckBoxExplorer()
        {
            InitializeComponent();

            // Native check boxes stay off, and the state column shows _checkImageList, so check
            // state is drawn from its three images.
            base.CheckBoxes = false;
            base.StateImageList = _checkImageList;
        }

        protected override void OnAddNode(CancelAddNodeArgs cancelAddNodeArgs)
        {
            // Every new node starts unchecked before AddNode subscribers see it, so they can still
            // change the state or cancel the add.
            cancelAddNodeArgs.TreeNode.StateImageIndex = (int) CheckState.Unchecked;
            base.OnAddNode(cancelAddNodeArgs);
        }

		//---------------------------------------------------------------------
		#region Properties.
        [ Browsable(false), EditorBrowsable(EditorBrowsableState.Never)  , DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden) ]
        public new bool CheckBoxes
        {
            // Redeclared get-only and hidden from designers, so through a reference of this type
            // native check boxes cannot be switched back on.
            get { return base.CheckBoxes; }
        }

		[ Browsable(false), EditorBrowsable(EditorBrowsableState.Never)  , DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden) ]
		public new ImageList StateImageList
		{
			get { return base.StateImageList; }
		}
		#endregion

		//---------------------------------------------------------------------
		#region Operations.
		public CheckState GetNodeState(TreeNode treeNode)
		{
			// Turns the integer index into text and back. Enum.Parse accepts any numeric string,
			// so an index with no matching name gives an unnamed CheckState value instead of
			// failing.
			return (CheckState) Enum.Parse(typeof(CheckState), treeNode.StateImageIndex.ToString(), false);
		}

        public void SetNodeState(TreeNode treeNode, CheckState checkState)
        {
            if (treeNode == null)
            {
                throw new ArgumentNullException("treeNode");
            }

            // Indeterminate is refused because it only ever comes from mixed children, computed in
            // UpdateStateUp.
            if (checkState == CheckState.Indeterminate)
            {
                throw new ArgumentException("checkState");
            }

            // Suppresses repainting while many nodes change; finally makes sure EndUpdate runs
            // even if the traversal throws.
            this.BeginUpdate();
            try
            {
                // Order matters: the children must hold their new state before UpdateStateUp
                // starts at the parent and reads them.
                BubbleStateDown(treeNode, checkState);
                UpdateStateUp(treeNode.Parent);
            }
            finally
            {
                this.EndUpdate();
            }
        }

        #region Interface IVsHierarchy
        public void SetNodeState(IVsHierarchy vsHierarchy, uint itemId, CheckState checkState)
        {
            // Turns the hierarchy item into its backslash-separated node path and resolves it
            // through the path overload.
            SetNodeState(Wrappers.Solution.GetHierarchyPath(vsHierarchy, itemId), checkState);
        }

        public void SetNodeState(string nodePath, CheckState checkState)
        {
            // A path with no matching node is ignored without error.
            TreeNode treeNode = FindNodeFromPath(nodePath);
            if (treeNode != null)
            {
                SetNodeState(treeNode, checkState);
            }
        }
        #endregion

        public void ExpandSelected()
        {
            ExpandSelected(this.Nodes);
        }
        #endregion

        //---------------------------------------------------------------------
        #region Implementation.

        // Expand the checked nodes
        private void ExpandSelected(TreeNodeCollection nodes)
        {
            // Recursive: checked or indeterminate nodes are expanded, unchecked ones are
            // collapsed, and every subtree is still visited.
            foreach (TreeNode node in nodes)
            {
                if (GetNodeState(node) != CheckState.Unchecked)
                {
                    node.Expand();
                }
                else
                {
                    node.Collapse(false);
                }

                ExpandSelected(node.Nodes);
            }
        }

		private void BubbleStateDown(TreeNode treeNode, CheckState checkState)
		{
			if (treeNode == null)
            {
                return;
            }

			// Depth first: the node itself, then every descendant, receives the same state.
			treeNode.StateImageIndex = (int) checkState;
			foreach (TreeNode child in treeNode.Nodes)
			{
                BubbleStateDown(child, checkState);
			}
		}

		private void UpdateStateUp(TreeNode treeNode)
		{
			if (treeNode == null)
            {
                return;
            }

			// Example: children Checked and Checked give Checked; Checked and Unchecked give
			// Indeterminate; any Indeterminate child forces Indeterminate. A node with no children
			// keeps both flags true and becomes Checked.
			bool allCheck = true;
			bool allUncheck = true;

			foreach (TreeNode child in treeNode.Nodes)
			{
				switch (GetNodeState(child))
				{
					case CheckState.Checked:
                        allUncheck = false;
                        break;

					case CheckState.Unchecked:
                        allCheck = false;
                        break;

					default:
						allCheck = allUncheck = false;
						break;
				}
			}

            if (allCheck)
            {
                treeNode.StateImageIndex = (int) CheckState.Checked;
            }
            else if (allUncheck)
            {
                treeNode.StateImageIndex = (int) CheckState.Unchecked;
            }
            else
            {
                treeNode.StateImageIndex = (int) CheckState.Indeterminate;
            }
 
            // Continues up to the root, because one change can alter every ancestor.
            UpdateStateUp(treeNode.Parent);
		}

		private TreeNode HitTestCheckBox(int x, int y)
		{
			TreeViewHitTestInfo info = this.HitTest(x, y);
			// Only a hit on the state image counts; a click on the label or icon returns null and
			// never toggles.
			if (info.Location == TreeViewHitTestLocations.StateImage)
			{
				return info.Node;
			}
			return null;
		}
		#endregion

		//---------------------------------------------------------------------
		#region Overrides.
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			// Perform click action on the check box.
			if (_mouseDownNode != null)
			{
				// Down and up must hit the same node's box, so dragging off the box before release
				// cancels the toggle.
				if (_mouseDownNode == HitTestCheckBox(e.X, e.Y))
				{
                    ToggleTreeNode(_mouseDownNode);
				}
				_mouseDownNode = null;
			}
		}

		/// <summary>
		/// We close this because we are handling the check itself in a sense of double click
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			_doubleClick = false;
			_mouseDownNode = HitTestCheckBox(e.X, e.Y);
			// e.Clicks >= 2 marks a left double click on a state image; the flag lets
			// OnBeforeExpand block the expansion a double click would otherwise cause.
			if (_mouseDownNode != null && e.Button == MouseButtons.Left && e.Clicks >= 2)
			{
				_doubleClick = true;
			}
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			// Ignore double clicks for expanding the node, the node should be selected only.
			// The double click will select/deselect the node so is OK
			if (_doubleClick)
			{
				// Resetting the flag means only one expansion is blocked per double click.
				e.Cancel = true;
				_doubleClick = false;
                return;
			}
			
			base.OnBeforeExpand (e);
		}

		/// <summary>
		/// End up here when the user pressed he key while the control has the focus
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);

			// Ignores Alt or Ctrl combinations and the case with no selection; Space alone or with
			// Shift still toggles.
			if (this.SelectedNode == null || e.Alt || e.Control)
			{
				return;
			}
			
			if (e.KeyCode == Keys.Space)
			{
				ToggleTreeNode(this.SelectedNode);
			}
		}

        /// <summary>
        /// Select or unselect a node
        /// </summary>
        /// <param name="treeNode"></param>
        private void ToggleTreeNode(System.Windows.Forms.TreeNode treeNode)
        {
			CheckState nodeState = GetNodeState(treeNode);
            // Checked and Indeterminate both become Unchecked; only Unchecked becomes Checked.
            SetNodeState(treeNode, nodeState == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked);
        }
        #endregion

        //---------------------------------------------------------------------
        public List<Wrappers.ProjectItem> CheckedNodes
        {
            get
            {
                List<Wrappers.ProjectItem> checkedNodes = new List<Wrappers.ProjectItem>();
                // Results come in depth-first tree order, starting from each root in turn.
                foreach (TreeNode treeNode in this.Nodes)
                {
                    AddCheckedNodes(treeNode, checkedNodes);
                }
                return checkedNodes;
            }
        }

        //---------------------------------------------------------------------
        private void AddCheckedNodes(TreeNode treeNode, List<Wrappers.ProjectItem> checkedNodes)
        {
            if (treeNode == null)
            {
                return;
            }

            // Only leaves are collected, so a checked folder contributes through its leaves. The
            // base explorer adds a childless node only when its Tag is set, and that Tag is the
            // wrapper cast below.
            if (treeNode.Nodes.Count == 0)
            {
                if (GetNodeState(treeNode) == CheckState.Checked)
                {
                    checkedNodes.Add((Wrappers.ProjectItem) treeNode.Tag);
                }
                return;
            }

            foreach (TreeNode child in treeNode.Nodes)
            {
                AddCheckedNodes(child, checkedNodes);
            }
        }

		#region Designer, standard .Net code.
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns _checkImageList, so disposing it also releases the image list.
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HierarchyCheckBoxExplorer));
            this._checkImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // _checkImageList
            // 
            this._checkImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_checkImageList.ImageStream")));
            this._checkImageList.TransparentColor = System.Drawing.Color.Magenta;
            this._checkImageList.Images.SetKeyName(0, "Unchecked.bmp");
            this._checkImageList.Images.SetKeyName(1, "Checked.bmp");
            this._checkImageList.Images.SetKeyName(2, "Indeterminate.bmp");
            this.ResumeLayout(false);

        }
		#endregion
		#endregion
	}
}
