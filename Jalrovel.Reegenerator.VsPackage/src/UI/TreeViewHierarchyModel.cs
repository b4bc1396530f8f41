using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// A node of the renderers manager's solution tree that holds others: the solution, a project, a folder. It is
    /// shown when one of its files is.
    /// </summary>
    internal class TreeViewHierarchyModel : TreeViewModelBase
    {
        public TreeViewHierarchyModel(RenderersManagerModel model, TreeViewHierarchyModel parent, IVsHierarchy inner, UInt32 itemId, String hierarchyPath)
            : base(model, parent, inner, itemId, hierarchyPath)
        {
            ProjectItems = new List<TreeViewProjectItemModel>();
            SubHierarchies = new List<TreeViewHierarchyModel>();
        }

        public List<TreeViewProjectItemModel> ProjectItems { get; private set; }

        public List<TreeViewHierarchyModel> SubHierarchies { get; private set; }

        public override IEnumerable<TreeViewModelBase> AllChildren
        {
            get { return SubHierarchies.Cast<TreeViewModelBase>().Concat(ProjectItems); }
        }

        /// <summary> The children the filter shows, for the view. </summary>
        public List<TreeViewModelBase> Children
        {
            get { return AllChildrenMatching.ToList(); }
        }

        public override Boolean MatchesFilter
        {
            get { return AllChildrenMatching.Any(); }
        }

        /// <summary> Drops the nodes below this one that hold no file, at any depth. </summary>
        internal void Cleanup()
        {
            SubHierarchies.ForEach(h => h.Cleanup());
            SubHierarchies.RemoveAll(h => h.ProjectItems.Count == 0 && h.SubHierarchies.Count == 0);
        }

        /// <summary>
        /// Sets each node's check mark from the files under it that the filter shows (all, none or some checked), and
        /// tells the view that the shown children may have changed.
        /// </summary>
        internal void RefreshIsChecked()
        {
            SubHierarchies.ForEach(h => h.RefreshIsChecked());
            var children = AllChildrenMatching.ToList();
            SetIsChecked(children.Count == 0 ? false : GetChecked(children), true, false, false);
            OnPropertyChanged("Children");
        }
    }

    internal class TreeViewFolderModel : TreeViewHierarchyModel
    {
        public TreeViewFolderModel(RenderersManagerModel model, TreeViewHierarchyModel parent, IVsHierarchy inner, UInt32 itemId, String hierarchyPath, EnvDTE.ProjectItem folder)
            : base(model, parent, inner, itemId, hierarchyPath)
        {
            Folder = folder;
        }

        public EnvDTE.ProjectItem Folder { get; private set; }
    }

    internal class TreeViewProjectModel : TreeViewHierarchyModel
    {
        public TreeViewProjectModel(RenderersManagerModel model, TreeViewHierarchyModel parent, IVsHierarchy inner, UInt32 itemId, String hierarchyPath, EnvDTE.Project project)
            : base(model, parent, inner, itemId, hierarchyPath)
        {
            Project = project;
        }

        public EnvDTE.Project Project { get; private set; }
    }

    /// <summary> A file of the solution tree, which the actions run on. </summary>
    internal class TreeViewProjectItemModel : TreeViewModelBase
    {
        internal enum EProcessingState
        {
            Queued,
            Processing,
            Success,
            Error,
        }

        private EProcessingState processingState;

        public TreeViewProjectItemModel(RenderersManagerModel model, TreeViewHierarchyModel parent, IVsHierarchy inner, UInt32 itemId, String hierarchyPath, EnvDTE.ProjectItem projectItem)
            : base(model, parent, inner, itemId, hierarchyPath)
        {
            // One wrapper for the node's life: the attach model finds its items by reference.
            ProjectItem = Wrappers.ProjectItem.FromProjectItem(projectItem);
        }

        public Wrappers.ProjectItem ProjectItem { get; private set; }

        /// <summary> With "attached only", only files that have renderers attached are shown. </summary>
        public override Boolean MatchesFilter
        {
            get { return !Model.AttachedOnly || ProjectItem.DirectivesManager.SafeGetDirectives(false) != null; }
        }

        public EProcessingState ProcessingState
        {
            get { return processingState; }
            set
            {
                processingState = value;
                OnPropertyChanged("ProcessingState");
            }
        }
    }
}
