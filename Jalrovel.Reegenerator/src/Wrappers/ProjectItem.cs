namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;
    using VSLangProj;

    /// <summary> A file of a project, wrapping its EnvDTE.ProjectItem. </summary>
    public class ProjectItem
    {
        private ProjectItem(EnvDTE.ProjectItem projectItem)
        {
            DteObject = projectItem;
        }

        public static ProjectItem FromProjectItem(EnvDTE.ProjectItem projectItem)
        {
            return projectItem == null ? null : new ProjectItem(projectItem);
        }

        /// <summary> Gives the solution's item for this file, or null (or throws, when asked) if there is none. </summary>
        public static ProjectItem FromPath(EnvDTE.Solution solution, string path, bool throwIfNotFound = false)
        {
            return FromProjectItem(FindDteObject(solution, path, throwIfNotFound));
        }

        /// <summary> Gives the solution's EnvDTE item for this file, or null (or throws, when asked) if there is none. </summary>
        public static EnvDTE.ProjectItem FindDteObject(EnvDTE.Solution solution, string path, bool throwIfNotFound)
        {
            EnvDTE.ProjectItem item = null;
            try
            {
                item = solution.FindProjectItem(path);
            }
            catch
            {
            }
            if (item == null && throwIfNotFound)
            {
                throw new FileNotFoundException(string.Format("The solution has no item {0}.", path), path);
            }
            return item;
        }

        /// <summary> Every item below these items, nested ones included. </summary>
        internal static IEnumerable<ProjectItem> GetAll(EnvDTE.ProjectItems items)
        {
            if (items == null)
            {
                yield break;
            }
            foreach (EnvDTE.ProjectItem item in items)
            {
                yield return new ProjectItem(item);
                foreach (ProjectItem child in GetAll(item.ProjectItems))
                {
                    yield return child;
                }
            }
        }

        public EnvDTE.ProjectItem DteObject { get; private set; }

        public EnvDTE.Solution Solution
        {
            get { return DteObject.DTE.Solution; }
        }

        public Project Project
        {
            get { return Project.FromProject(DteObject.ContainingProject); }
        }

        public string Name
        {
            get { return DteObject.Name; }
        }

        public string FullPath
        {
            get { return DteObject.FileNames[1]; }
        }

        public string Extension
        {
            get { return Path.GetExtension(FullPath); }
        }

        public string Directory
        {
            get { return Path.GetDirectoryName(FullPath); }
        }

        /// <summary> The namespace of code generated for the item: the project's default namespace and the item's folders. </summary>
        internal string Namespace
        {
            get
            {
                Project project = Project;
                var segments = new List<string>();
                if (!string.IsNullOrEmpty(project.DefaultNamespace))
                {
                    segments.Add(project.DefaultNamespace);
                }
                string root = project.FullPath.Replace('\\', '/').TrimEnd('/') + "/";
                string folder = Directory.Replace('\\', '/').TrimEnd('/') + "/";
                if (folder.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    segments.AddRange(folder.Substring(root.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Identifier));
                }
                return string.Join(".", segments);
            }
        }

        private static string Identifier(string name)
        {
            var identifier = new string(name.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
            return char.IsDigit(identifier[0]) ? "_" + identifier : identifier;
        }

        /// <summary> The item's custom tool; throws for items that cannot have one, such as folders. </summary>
        public string CustomTool
        {
            get { return (string)DteObject.Properties.Item("CustomTool").Value; }
            set { DteObject.Properties.Item("CustomTool").Value = value ?? string.Empty; }
        }

        public prjBuildAction BuildAction
        {
            get { return (prjBuildAction)Convert.ToInt32(DteObject.Properties.Item("BuildAction").Value); }
            set { DteObject.Properties.Item("BuildAction").Value = value; }
        }

        /// <summary> True when the item's project keeps item metadata in its project file and runs custom tools. </summary>
        public bool InProjectFileCapable
        {
            get
            {
                uint itemId;
                return DteObject.ContainingProject.Object is VSProject && GetStorage(out itemId) != null;
            }
        }

        /// <summary> The item's metadata in the project file. </summary>
        public CustomProperties CustomProperties
        {
            get
            {
                uint itemId;
                IVsBuildPropertyStorage storage = GetStorage(out itemId);
                return new CustomProperties(storage, itemId, true);
            }
        }

        private IVsBuildPropertyStorage GetStorage(out uint itemId)
        {
            itemId = VSConstants.VSITEMID_NIL;
            IVsHierarchy hierarchy = Services.GetHierarchy(DteObject.ContainingProject);
            if (hierarchy == null || hierarchy.ParseCanonicalName(FullPath, out itemId) != 0)
            {
                return null;
            }
            return hierarchy as IVsBuildPropertyStorage;
        }

        /// <summary> Expands a path stored for this item: macros, and relative paths against the item's folder. </summary>
        public string ExpandPath(string path)
        {
            return Wrappers.Solution.ExpandPath(Directory, path, null, Solution);
        }

        /// <summary> Compresses a path to store it for this item: macros, else relative to the item's folder. </summary>
        public string CompressPath(string fullPath)
        {
            return CompressPath(Directory, fullPath);
        }

        public string CompressPath(string baseDirectory, string fullPath)
        {
            return Wrappers.Solution.CompressPath(baseDirectory, fullPath, null, Solution);
        }

        /// <summary> The item's text: the open document's when it is open in an editor, else the file's. </summary>
        public string GetCurrentContentAsString()
        {
            EnvDTE.TextDocument text = TextDocument;
            if (text != null)
            {
                return text.StartPoint.CreateEditPoint().GetText(text.EndPoint);
            }
            return File.ReadAllText(FullPath);
        }

        /// <summary> Replaces the item's text: in the open document when it is open, else in the file. </summary>
        public void SetCurrentContent(string content)
        {
            Wrappers.Solution.CheckOut(Solution, FullPath);
            EnvDTE.TextDocument text = TextDocument;
            if (text != null)
            {
                text.StartPoint.CreateEditPoint().ReplaceText(text.EndPoint, content, (int)EnvDTE.vsEPReplaceTextOptions.vsEPReplaceTextKeepMarkers);
            }
            else
            {
                File.WriteAllText(FullPath, content);
            }
        }

        /// <summary> Saves the item's open document, if any. </summary>
        public void Save()
        {
            if (DteObject.Document != null)
            {
                DteObject.Document.Save(string.Empty);
            }
        }

        private EnvDTE.TextDocument TextDocument
        {
            get
            {
                EnvDTE.Document document = DteObject.Document;
                return document == null ? null : document.Object("TextDocument") as EnvDTE.TextDocument;
            }
        }

        /// <summary> Keeps and runs the renderers attached to the item. </summary>
        public Generators.Renderer.DirectivesManager DirectivesManager
        {
            get { return directivesManager ?? (directivesManager = new Generators.Renderer.DirectivesManager(this)); }
        }

        private Generators.Renderer.DirectivesManager directivesManager;

        /// <summary>
        /// Runs the item's custom tool; an item without one has its attached renderers run directly. Work from another
        /// thread is done on Visual Studio's UI thread.
        /// </summary>
        public void RunCustomTool()
        {
            Wrappers.Solution.InvokeInVisualStudioUIThread(() =>
            {
                if (string.IsNullOrEmpty(CustomTool))
                {
                    DirectivesManager.Run();
                }
                else
                {
                    ((VSProjectItem)DteObject.Object).RunCustomTool();
                }
                return true;
            });
        }

        /// <summary> Runs one renderer on the item and gives its output. </summary>
        public Generators.RenderResults RunDirective(Generators.RgenAttachedRenderer renderer)
        {
            return Generators.Renderer.DirectivesManager.Render(this, renderer);
        }
    }
}
