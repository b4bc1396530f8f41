// Stand-in for Visual Studio (not a rebuild of it): the solution and project hierarchies (IVsSolution,
// IVsHierarchy, IVsBuildPropertyStorage) and the Solution Explorer selection (IVsMonitorSelection).
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    public partial class Ide
    {
        /// <summary> The solution's hierarchy, which is also IVsSolution. </summary>
        public IVsSolution SolutionHierarchy
        {
            get { return Facade(Model.Projects, () => ComProxy.Create<IVsSolution>(new SolutionHierarchyNode(this), typeof(IVsHierarchy))); }
        }

        /// <summary> A project's hierarchy, which is also its IVsBuildPropertyStorage. </summary>
        public IVsHierarchy GetHierarchy(ProjectModel project)
        {
            return Facade(project.Guid, () => ComProxy.Create<IVsHierarchy>(new ProjectHierarchyNode(this, project), typeof(IVsBuildPropertyStorage)));
        }
    }

    /// <summary> Hierarchy properties common to the solution and the projects. </summary>
    public abstract class HierarchyNodeBase
    {
        protected const int S_OK = VSConstants.S_OK;
        protected const int E_FAIL = VSConstants.E_FAIL;
        protected const int E_NOTIMPL = VSConstants.E_NOTIMPL;
        protected static readonly int Nil = unchecked((int)VSConstants.VSITEMID_NIL);

        protected HierarchyNodeBase(Ide ide)
        {
            Ide = ide;
        }

        protected Ide Ide { get; private set; }

        public int SetProperty(uint itemid, int propid, object var)
        {
            return E_NOTIMPL;
        }

        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            IVsHierarchy nested = Nested(itemid);
            ppHierarchyNested = nested == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(nested);
            pitemidNested = nested == null ? VSConstants.VSITEMID_NIL : VSConstants.VSITEMID_ROOT;
            return nested == null ? E_FAIL : S_OK;
        }

        protected virtual IVsHierarchy Nested(uint itemid)
        {
            return null;
        }

        /// <summary>
        /// Every advise gets cookie 1, and the sink is neither kept nor ever called, so no
        /// hierarchy events reach it. Visual Studio's hierarchies, in contrast, notify advised
        /// sinks when items are added, removed or changed.
        /// </summary>
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            pdwCookie = 1;
            return S_OK;
        }

        public int UnadviseHierarchyEvents(uint dwCookie)
        {
            return S_OK;
        }

        protected static int Id(uint itemid)
        {
            return unchecked((int)itemid);
        }
    }

    /// <summary> The solution as IVsSolution and IVsHierarchy: its root, then one node per project (ids 1..n). </summary>
    public class SolutionHierarchyNode : HierarchyNodeBase
    {
        public SolutionHierarchyNode(Ide ide) : base(ide)
        {
        }

        private List<ProjectModel> Projects
        {
            get { return Ide.Model.Projects; }
        }

        private ProjectModel ProjectOf(uint itemid)
        {
            return itemid >= 1 && itemid <= Projects.Count ? Projects[(int)itemid - 1] : null;
        }

        /// <summary> The project's node id in the solution hierarchy. </summary>
        internal uint IdOf(ProjectModel project)
        {
            return (uint)(Projects.IndexOf(project) + 1);
        }

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            ProjectModel project = ProjectOf(itemid);
            if (itemid != VSConstants.VSITEMID_ROOT && project == null)
            {
                return E_FAIL;
            }
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_Name:
                case __VSHPROPID.VSHPROPID_Caption:
                case __VSHPROPID.VSHPROPID_SaveName:
                    pvar = project == null ? Path.GetFileNameWithoutExtension(Ide.Model.FullName) : project.Name;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_ExtObject:
                    pvar = project == null ? (object)Ide.Dte.Solution : Ide.GetProject(project);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_Parent:
                    pvar = project == null ? Nil : Id(VSConstants.VSITEMID_ROOT);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_FirstChild:
                case __VSHPROPID.VSHPROPID_FirstVisibleChild:
                    // The projects are the solution's only children and sit flat under its root.
                    // Solution folders, which Visual Studio shows as nested hierarchies of their
                    // own, never occur in this stub.
                    pvar = project == null && Projects.Count > 0 ? 1 : Nil;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_NextSibling:
                case __VSHPROPID.VSHPROPID_NextVisibleSibling:
                    pvar = project != null && itemid < Projects.Count ? (int)itemid + 1 : Nil;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_IconIndex:
                    pvar = project == null ? 0 : 1;
                    return S_OK;
                default:
                    return E_NOTIMPL;
            }
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            return E_NOTIMPL;
        }

        protected override IVsHierarchy Nested(uint itemid)
        {
            ProjectModel project = ProjectOf(itemid);
            return project == null ? null : Ide.GetHierarchy(project);
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            ProjectModel project = ProjectOf(itemid);
            pbstrName = project == null ? Ide.Model.FullName : project.FullName;
            return S_OK;
        }

        public int ParseCanonicalName(string pszName, out uint pitemid)
        {
            ProjectModel project = Projects.FirstOrDefault(p => string.Equals(p.FullName, Path.GetFullPath(pszName), StringComparison.OrdinalIgnoreCase));
            pitemid = project == null ? VSConstants.VSITEMID_NIL : IdOf(project);
            return project == null ? E_FAIL : S_OK;
        }

        // ---- IVsSolution ----

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            ProjectModel project = Ide.Model.FindProject(pszUniqueName);
            ppHierarchy = project == null ? null : Ide.GetHierarchy(project);
            return project == null ? E_FAIL : S_OK;
        }
    }

    /// <summary> A project as IVsHierarchy (its root, then one node per item) and IVsBuildPropertyStorage. </summary>
    public class ProjectHierarchyNode : HierarchyNodeBase
    {
        public ProjectHierarchyNode(Ide ide, ProjectModel project) : base(ide)
        {
            Project = project;
        }

        public ProjectModel Project { get; private set; }

        private List<ItemModel> Siblings(ItemModel item)
        {
            return item.Parent == null ? Project.Items : item.Parent.Children;
        }

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            bool root = itemid == VSConstants.VSITEMID_ROOT;
            ItemModel item = root ? null : Project.FindItem(itemid);
            if (!root && item == null)
            {
                return E_FAIL;
            }
            List<ItemModel> children = root ? Project.Items : item.Children;
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_Name:
                case __VSHPROPID.VSHPROPID_Caption:
                case __VSHPROPID.VSHPROPID_SaveName:
                    pvar = root ? Project.Name : item.Name;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_ExtObject:
                    pvar = root ? (object)Ide.GetProject(Project) : Ide.GetProjectItem(item);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_Parent:
                    pvar = root ? Nil : Id(item.Parent == null ? VSConstants.VSITEMID_ROOT : item.Parent.Id);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_FirstChild:
                case __VSHPROPID.VSHPROPID_FirstVisibleChild:
                    pvar = children.Count > 0 ? Id(children[0].Id) : Nil;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_NextSibling:
                case __VSHPROPID.VSHPROPID_NextVisibleSibling:
                    if (root)
                    {
                        pvar = Nil;
                        return S_OK;
                    }
                    List<ItemModel> siblings = Siblings(item);
                    int index = siblings.IndexOf(item);
                    pvar = index + 1 < siblings.Count ? Id(siblings[index + 1].Id) : Nil;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_ParentHierarchy:
                    if (!root)
                    {
                        return E_FAIL;
                    }
                    pvar = Ide.SolutionHierarchy;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_ParentHierarchyItemid:
                    if (!root)
                    {
                        return E_FAIL;
                    }
                    pvar = Id(((SolutionHierarchyNode)ComProxy.TargetOf(Ide.SolutionHierarchy)).IdOf(Project));
                    return S_OK;
                case __VSHPROPID.VSHPROPID_IconIndex:
                    pvar = root ? 1 : (item.IsFolder ? 2 : 3);
                    return S_OK;
                default:
                    // Among others VSHPROPID_IconImgList: the stand-in has no native image lists.
                    return E_NOTIMPL;
            }
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            if (propid != (int)__VSHPROPID.VSHPROPID_TypeGuid)
            {
                return E_NOTIMPL;
            }
            ItemModel item = Project.FindItem(itemid);
            if (item == null)
            {
                pguid = new Guid(Project.Kind);
                return itemid == VSConstants.VSITEMID_ROOT ? S_OK : E_FAIL;
            }
            pguid = item.IsFolder ? VSConstants.GUID_ItemType_PhysicalFolder : VSConstants.GUID_ItemType_PhysicalFile;
            return S_OK;
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            ItemModel item = Project.FindItem(itemid);
            pbstrName = item == null ? Project.FullName : item.FullPath;
            return S_OK;
        }

        public int ParseCanonicalName(string pszName, out uint pitemid)
        {
            string path = Path.GetFullPath(pszName.Replace('\\', Path.DirectorySeparatorChar));
            ItemModel item = Project.AllItems.FirstOrDefault(i => string.Equals(i.FullPath.TrimEnd(Path.DirectorySeparatorChar), path.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase));
            pitemid = item == null ? VSConstants.VSITEMID_NIL : item.Id;
            return item == null ? E_FAIL : S_OK;
        }

        // ---- IVsBuildPropertyStorage ----

        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            // The storage argument is ignored here, so values are always read from and written to
            // the project file itself. In Visual Studio, a user-file storage type goes to the
            // project's .user file instead. Of the configuration name, only the part before '|' is
            // used, so any platform is dropped.
            pbstrPropValue = Project.GetProperty(pszPropName, string.IsNullOrEmpty(pszConfigName) ? null : pszConfigName.Split('|')[0]);
            return pbstrPropValue == null ? E_FAIL : S_OK;
        }

        public int SetPropertyValue(string pszPropName, string pszConfigName, uint storage, string pszPropValue)
        {
            Project.SetProperty(pszPropName, pszPropValue, string.IsNullOrEmpty(pszConfigName) ? null : pszConfigName.Split('|')[0]);
            return S_OK;
        }

        public int RemoveProperty(string pszPropName, string pszConfigName, uint storage)
        {
            Project.SetProperty(pszPropName, null, string.IsNullOrEmpty(pszConfigName) ? null : pszConfigName.Split('|')[0]);
            return S_OK;
        }

        public int GetItemAttribute(uint item, string pszAttributeName, out string pbstrAttributeValue)
        {
            ItemModel model = Project.FindItem(item);
            pbstrAttributeValue = model == null ? null : model.GetMetadata(pszAttributeName);
            return pbstrAttributeValue == null ? E_FAIL : S_OK;
        }

        public int SetItemAttribute(uint item, string pszAttributeName, string pszAttributeValue)
        {
            ItemModel model = Project.FindItem(item);
            if (model == null || model.IsFolder)
            {
                return E_FAIL;
            }
            model.SetMetadata(pszAttributeName, pszAttributeValue);
            return S_OK;
        }
    }

    /// <summary> IVsMonitorSelection over the stand-in's Solution Explorer selection. </summary>
    public class MonitorSelection
    {
        private readonly Ide ide;

        public MonitorSelection(Ide ide)
        {
            this.ide = ide;
        }

        private IVsHierarchy HierarchyOf(object selected)
        {
            return ide.GetHierarchy(selected as ProjectModel ?? ((ItemModel)selected).Project);
        }

        private static uint IdOf(object selected)
        {
            return selected is ItemModel ? ((ItemModel)selected).Id : VSConstants.VSITEMID_ROOT;
        }

        /// <summary>
        /// No selection container is ever returned here, while Visual Studio hands back the active
        /// window's ISelectionContainer when it has one.
        /// </summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
        {
            ppSC = IntPtr.Zero;
            ppMIS = null;
            List<object> selection = ide.Selection;
            if (selection.Count == 0)
            {
                ppHier = IntPtr.Zero;
                pitemid = VSConstants.VSITEMID_NIL;
                return VSConstants.S_OK;
            }
            List<IVsHierarchy> hierarchies = selection.Select(HierarchyOf).Distinct().ToList();
            ppHier = hierarchies.Count == 1 ? Marshal.GetIUnknownForObject(hierarchies[0]) : IntPtr.Zero;
            if (selection.Count == 1)
            {
                pitemid = IdOf(selection[0]);
                return VSConstants.S_OK;
            }
            pitemid = VSConstants.VSITEMID_SELECTION;
            ppMIS = ComProxy.Create<IVsMultiItemSelect>(new MultiItemSelect(selection.Select(s => Tuple.Create(HierarchyOf(s), IdOf(s))).ToList(), hierarchies.Count == 1));
            return VSConstants.S_OK;
        }
    }

    /// <summary> IVsMultiItemSelect: a selection of several items. </summary>
    public class MultiItemSelect
    {
        private readonly List<Tuple<IVsHierarchy, uint>> items;
        private readonly bool singleHierarchy;

        public MultiItemSelect(List<Tuple<IVsHierarchy, uint>> items, bool singleHierarchy)
        {
            this.items = items;
            this.singleHierarchy = singleHierarchy;
        }

        public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
        {
            pcItems = (uint)items.Count;
            pfSingleHierarchy = singleHierarchy ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary> Fills the entries; pHier is null in each when the items share one hierarchy. </summary>
        public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        {
            for (int i = 0; i < cItems && i < items.Count; i++)
            {
                rgItemSel[i].pHier = singleHierarchy ? null : items[i].Item1;
                rgItemSel[i].itemid = items[i].Item2;
            }
            return VSConstants.S_OK;
        }
    }
}
