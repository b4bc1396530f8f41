namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary> The solution: its projects, its hierarchy, the selection and the paths stored relative to it. </summary>
    public static class Solution
    {
        private const string SolutionFolderKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";

        /// <summary> Called on a hierarchy node before its children; gives the context for the node. </summary>
        public delegate object StartProcessingNode(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context);

        /// <summary> Called on a node that has children, before them; gives the context for the children. </summary>
        public delegate object BeforeProcessingChildren(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context);

        /// <summary> Called on a node after its children, with the node's context. </summary>
        public delegate void EndProcessingNode(IVsHierarchy vsHierarchy, uint itemId, string hierarchyPath, object context);

        /// <summary> Work done on one item of a list; false stops the list. </summary>
        public delegate bool AsyncExecute(object item);

        public static string SolutionDir(EnvDTE.Solution solution)
        {
            return Path.GetDirectoryName(solution.FullName);
        }

        /// <summary> The solution's projects, solution folders searched too, keyed by unique name. </summary>
        public static Dictionary<string, Project> GetSolutionProjects(EnvDTE.Solution solution)
        {
            var projects = new Dictionary<string, Project>(StringComparer.OrdinalIgnoreCase);
            foreach (EnvDTE.Project project in solution.Projects)
            {
                AddProjects(project, projects);
            }
            return projects;
        }

        private static void AddProjects(EnvDTE.Project project, Dictionary<string, Project> projects)
        {
            if (project == null)
            {
                return;
            }
            if (project.Kind == SolutionFolderKind)
            {
                foreach (EnvDTE.ProjectItem item in project.ProjectItems)
                {
                    AddProjects(item.SubProject, projects);
                }
                return;
            }
            projects[project.UniqueName] = Project.FromProject(project);
        }

        /// <summary> The solution's projects that can hold renderers, keyed by unique name. </summary>
        public static Dictionary<string, Project> GetSolutionReegeneratorProjects(EnvDTE.Solution solution)
        {
            return GetSolutionProjects(solution).Where(p => p.Value.IsReegeneratorProject).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> GetMacros(Dictionary<string, string> macros, EnvDTE.Solution solution)
        {
            var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (macros != null)
            {
                foreach (var macro in macros)
                {
                    all[macro.Key] = macro.Value;
                }
            }
            all["ReegeneratorDir"] = global::Jalrovel.Reegenerator.Constants.ReegeneratorDir;
            if (solution != null && !string.IsNullOrEmpty(solution.FullName))
            {
                all["SolutionDir"] = SolutionDir(solution);
            }
            return all;
        }

        /// <summary>
        /// Expands a stored path: $(Name) macros (SolutionDir, ReegeneratorDir and the given ones) are replaced, and a
        /// path still relative is taken against <paramref name="baseDirectory"/>, else against the solution's folder.
        /// </summary>
        public static string ExpandPath(string baseDirectory, string path, Dictionary<string, string> macros, EnvDTE.Solution solution)
        {
            Dictionary<string, string> all = GetMacros(macros, solution);
            string expanded = Regex.Replace(path, @"\$\((\w+)\)", m =>
            {
                string value;
                if (!all.TryGetValue(m.Groups[1].Value, out value))
                {
                    throw new ArgumentException(string.Format("Unknown macro {0} in path {1}.", m.Value, path));
                }
                return value;
            });
            expanded = expanded.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(expanded))
            {
                expanded = Path.Combine(baseDirectory ?? SolutionDir(solution), expanded);
            }
            return Path.GetFullPath(expanded);
        }

        /// <summary>
        /// Compresses a full path to store it: below a macro's folder it becomes "$(Name)\rest" (the given macros and
        /// ReegeneratorDir), else it is made relative to <paramref name="baseDirectory"/>, else to the solution's
        /// folder. Stored paths use '\'. <see cref="ExpandPath"/> with the same base gives the path back.
        /// </summary>
        public static string CompressPath(string baseDirectory, string fullPath, Dictionary<string, string> macros, EnvDTE.Solution solution)
        {
            fullPath = Path.GetFullPath(fullPath);
            Dictionary<string, string> all = GetMacros(macros, solution);
            all.Remove("SolutionDir");
            foreach (var macro in all)
            {
                string relative = GetRelativePath(macro.Value, fullPath);
                if (relative != null && !relative.StartsWith(".."))
                {
                    return "$(" + macro.Key + ")" + (relative.Length == 0 ? string.Empty : @"\" + relative);
                }
            }
            return GetRelativePath(baseDirectory ?? SolutionDir(solution), fullPath) ?? fullPath;
        }

        /// <summary> The path relative to a folder, with '\', or null when they share no root. </summary>
        private static string GetRelativePath(string directory, string fullPath)
        {
            string[] from = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] to = fullPath.Split(Path.DirectorySeparatorChar);
            int common = 0;
            while (common < from.Length && common < to.Length && from[common].EqualsCI(to[common]))
            {
                common++;
            }
            if (common == 0)
            {
                return null;
            }
            return string.Join(@"\", Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common)));
        }

        /// <summary> Checks a file out of source control when it is under it and not checked out. </summary>
        public static void CheckOut(EnvDTE.Solution solution, string path)
        {
            EnvDTE.SourceControl sourceControl = solution.DTE.SourceControl;
            if (sourceControl != null && sourceControl.IsItemUnderSCC(path) && !sourceControl.IsItemCheckedOut(path))
            {
                sourceControl.CheckOutItem(path);
            }
        }

        /// <summary> The solution's hierarchy. </summary>
        public static IVsHierarchy GetHierarchy(EnvDTE.Solution solution)
        {
            return (IVsHierarchy)Services.GetSolution(solution.DTE);
        }

        public static int GetDTESelectedItemsCount(EnvDTE.DTE dte)
        {
            return dte.SelectedItems.Count;
        }

        /// <summary>
        /// Gives the items selected in the IDE. A null pHier in an entry means the hierarchy in
        /// <paramref name="hierarchyPointer"/>; the caller releases the pointers.
        /// </summary>
        public static void GetDTESelectedItems(EnvDTE.DTE dte, ref IntPtr hierarchyPointer, ref VSITEMSELECTION[] selection)
        {
            var monitor = Services.Get<IVsMonitorSelection>(dte, typeof(SVsShellMonitorSelection));
            uint itemId;
            IVsMultiItemSelect multiSelect;
            IntPtr container;
            ErrorHandler.ThrowOnFailure(monitor.GetCurrentSelection(out hierarchyPointer, out itemId, out multiSelect, out container));
            if (container != IntPtr.Zero)
            {
                Marshal.Release(container);
            }

            if (multiSelect == null)
            {
                selection = itemId == VSConstants.VSITEMID_NIL
                    ? new VSITEMSELECTION[0]
                    : new[] { new VSITEMSELECTION { pHier = null, itemid = itemId } };
                return;
            }

            uint count;
            int singleHierarchy;
            ErrorHandler.ThrowOnFailure(multiSelect.GetSelectionInfo(out count, out singleHierarchy));
            selection = new VSITEMSELECTION[count];
            ErrorHandler.ThrowOnFailure(multiSelect.GetSelectedItems(0, count, selection));
        }

        /// <summary> Walks a hierarchy depth first, nested project hierarchies included. </summary>
        public static void TraverseHierarchy(IVsHierarchy vsHierarchy, StartProcessingNode startProcessingNode, BeforeProcessingChildren beforeProcessingChildren,
                                             EndProcessingNode endProcessingNode, object context)
        {
            Traverse(vsHierarchy, VSConstants.VSITEMID_ROOT, VSConstants.VSITEMID_ROOT.ToString(), startProcessingNode, beforeProcessingChildren, endProcessingNode, context);
        }

        /// <summary> Walks the solution's hierarchy. </summary>
        public static void TraverseHierarchy(EnvDTE.Solution solution, StartProcessingNode startProcessingNode, BeforeProcessingChildren beforeProcessingChildren,
                                             EndProcessingNode endProcessingNode, object context)
        {
            TraverseHierarchy(GetHierarchy(solution), startProcessingNode, beforeProcessingChildren, endProcessingNode, context);
        }

        private static void Traverse(IVsHierarchy hierarchy, uint itemId, string path, StartProcessingNode start, BeforeProcessingChildren beforeChildren,
                                     EndProcessingNode end, object context)
        {
            // A node holding a nested hierarchy (a project in the solution) is reported in its parent, under its id
            // there, so that sibling projects keep distinct paths; its children come from the nested hierarchy.
            IVsHierarchy childHierarchy = GetNestedHierarchy(hierarchy, itemId) ?? hierarchy;
            uint childParentId = childHierarchy == hierarchy ? itemId : VSConstants.VSITEMID_ROOT;

            object nodeContext = start != null ? start(hierarchy, itemId, path, context) : context;

            uint child = GetItemId(childHierarchy, childParentId, __VSHPROPID.VSHPROPID_FirstChild);
            if (child != VSConstants.VSITEMID_NIL)
            {
                object childrenContext = beforeChildren != null ? beforeChildren(hierarchy, itemId, path, nodeContext) : nodeContext;
                for (; child != VSConstants.VSITEMID_NIL; child = GetItemId(childHierarchy, child, __VSHPROPID.VSHPROPID_NextSibling))
                {
                    Traverse(childHierarchy, child, path + @"\" + child, start, beforeChildren, end, childrenContext);
                }
            }

            if (end != null)
            {
                end(hierarchy, itemId, path, nodeContext);
            }
        }

        private static IVsHierarchy GetNestedHierarchy(IVsHierarchy hierarchy, uint itemId)
        {
            IntPtr nested;
            uint nestedId;
            Guid iid = typeof(IVsHierarchy).GUID;
            if (hierarchy.GetNestedHierarchy(itemId, ref iid, out nested, out nestedId) != VSConstants.S_OK || nested == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.GetObjectForIUnknown(nested) as IVsHierarchy;
            }
            finally
            {
                Marshal.Release(nested);
            }
        }

        private static uint GetItemId(IVsHierarchy hierarchy, uint itemId, __VSHPROPID property)
        {
            object value;
            if (hierarchy.GetProperty(itemId, (int)property, out value) != VSConstants.S_OK || value == null)
            {
                return VSConstants.VSITEMID_NIL;
            }
            return Convert.ToUInt32(value is int ? unchecked((uint)(int)value) : value);
        }

        /// <summary>
        /// The path of a node as <see cref="TraverseHierarchy(IVsHierarchy, StartProcessingNode, BeforeProcessingChildren, EndProcessingNode, object)"/>
        /// reports it from the solution: the '\'-joined item ids from the top node down.
        /// </summary>
        public static string GetHierarchyPath(IVsHierarchy vsHierarchy, uint itemId)
        {
            var ids = new List<uint>();
            while (true)
            {
                for (uint id = itemId; id != VSConstants.VSITEMID_ROOT && id != VSConstants.VSITEMID_NIL; id = GetItemId(vsHierarchy, id, __VSHPROPID.VSHPROPID_Parent))
                {
                    ids.Insert(0, id);
                }

                object parent;
                if (vsHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ParentHierarchy, out parent) != VSConstants.S_OK || !(parent is IVsHierarchy))
                {
                    ids.Insert(0, VSConstants.VSITEMID_ROOT);
                    return string.Join(@"\", ids);
                }
                itemId = GetItemId(vsHierarchy, VSConstants.VSITEMID_ROOT, __VSHPROPID.VSHPROPID_ParentHierarchyItemid);
                vsHierarchy = (IVsHierarchy)parent;
            }
        }

        /// <summary> Orders items so that templates (RgenTemplate) come first: the renderers they make are used by the others. </summary>
        public static List<ProjectItem> RgenFirst(List<ProjectItem> items)
        {
            return items.OrderBy(item =>
            {
                try
                {
                    return item.CustomTool == "RgenTemplate" ? 0 : 1;
                }
                catch
                {
                    return 1;
                }
            }).ToList();
        }

        private static readonly Queue<Action> uiWork = new Queue<Action>();
        private static Thread uiThread;

        /// <summary>
        /// Runs work on Visual Studio's UI thread: at once when called on it (or before Visual Studio has given idle
        /// time, so none is known), else queued for the UI thread's idle time and waited for.
        /// </summary>
        public static T InvokeInVisualStudioUIThread<T>(Func<T> work)
        {
            if (uiThread == null || uiThread == Thread.CurrentThread)
            {
                return work();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                lock (uiWork)
                {
                    uiWork.Enqueue(() =>
                    {
                        try
                        {
                            result = work();
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        done.Set();
                    });
                }
                done.WaitOne();
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
            return result;
        }

        /// <summary> Runs the work queued for the UI thread; called there on idle time. True while more work waits. </summary>
        internal static bool RunQueuedWork()
        {
            uiThread = Thread.CurrentThread;
            Action next;
            lock (uiWork)
            {
                next = uiWork.Count > 0 ? uiWork.Dequeue() : null;
            }
            if (next != null)
            {
                next();
            }
            lock (uiWork)
            {
                return uiWork.Count > 0;
            }
        }

        /// <summary> Starts a thread that executes the work on each item in turn until the work gives false. </summary>
        public static Thread AsyncExecuteList(List<ProjectItem> items, AsyncExecute execute)
        {
            var thread = new Thread(() =>
            {
                foreach (ProjectItem item in items)
                {
                    if (!execute(item))
                    {
                        break;
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
    }
}
