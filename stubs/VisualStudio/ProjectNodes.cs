// Stand-in for Visual Studio (not a rebuild of it): EnvDTE's Project, ProjectItems, ProjectItem and configurations,
// and VSLangProj's VSProject, References and VSProjectItem, over the stand-in's project model.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using EnvDTE;
    using VSLangProj;
    using VSLangProj80;

    /// <summary> EnvDTE.Project. </summary>
    public partial class ProjectNode
    {
        private readonly Ide ide;

        public ProjectNode(Ide ide, ProjectModel model)
        {
            this.ide = ide;
            Model = model;
        }

        public ProjectModel Model { get; private set; }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public string Name
        {
            get { return Model.Name; }
        }

        public string FullName
        {
            get { return Model.FullName; }
        }

        public string FileName
        {
            get { return Model.FullName; }
        }

        public string UniqueName
        {
            get { return Model.UniqueName; }
        }

        public string Kind
        {
            get { return Model.Kind; }
        }

        public bool Saved
        {
            // Saved always reads true here and the setter drops its value, while in Visual Studio
            // it reports and sets whether the project has unsaved changes.
            get { return true; }
            set { }
        }

        public ProjectItem ParentProjectItem
        {
            // ParentProjectItem is always null in this stub, even for a project nested in a
            // solution folder, where Visual Studio returns the folder's item.
            get { return null; }
        }

        public ProjectItems ProjectItems
        {
            get { return ide.Facade(Model.Items, () => ComProxy.Create<ProjectItems>(new ProjectItemsNode(ide, Model, null))); }
        }

        public Properties Properties
        {
            get
            {
                // This stub has only these property names, while the Visual Studio project
                // Properties collection holds many more.
                return ComProxy.Create<Properties>(new PropertiesNode(ide, this, new Dictionary<string, Tuple<Func<object>, Action<object>>>
                {
                    { "FullPath", Tuple.Create<Func<object>, Action<object>>(() => Model.Directory + Path.DirectorySeparatorChar, null) },
                    { "FileName", Tuple.Create<Func<object>, Action<object>>(() => Path.GetFileName(Model.FullName), null) },
                    { "DefaultNamespace", Property("RootNamespace") },
                    { "RootNamespace", Property("RootNamespace") },
                    { "AssemblyName", Property("AssemblyName") },
                    { "OutputFileName", Tuple.Create<Func<object>, Action<object>>(() => Model.OutputFileName, null) },
                    { "PostBuildEvent", Tuple.Create<Func<object>, Action<object>>(() => Model.GetProperty("PostBuildEvent") ?? string.Empty, v => Model.SetProperty("PostBuildEvent", (string)v)) },
                    { "PreBuildEvent", Property("PreBuildEvent") },
                }));
            }
        }

        private Tuple<Func<object>, Action<object>> Property(string name)
        {
            return Tuple.Create<Func<object>, Action<object>>(() => Model.GetProperty(name), v => Model.SetProperty(name, (string)v));
        }

        public object Object
        {
            get { return ide.Facade(Model.FullName, () => ComProxy.Create<VSProject>(new VSProjectNode(ide, Model), typeof(VSProject2))); }
        }

        public ConfigurationManager ConfigurationManager
        {
            get { return ComProxy.Create<ConfigurationManager>(new ConfigurationManagerNode(ide, Model)); }
        }

        /// <summary>
        /// FileName is ignored and the project is saved in place, while Visual Studio saves to
        /// FileName when one is given.
        /// </summary>
        public void Save(string FileName)
        {
            Model.Save();
        }
    }

    /// <summary> EnvDTE.ConfigurationManager of a project. </summary>
    public class ConfigurationManagerNode : CollectionNode<Configuration>
    {
        private readonly Ide ide;
        private readonly ProjectModel project;

        public ConfigurationManagerNode(Ide ide, ProjectModel project)
            : base(ide, project, () => project.Configurations.Select(c => ComProxy.Create<Configuration>(new ConfigurationNode(ide, project, c))), c => c.ConfigurationName)
        {
            this.ide = ide;
            this.project = project;
        }

        public Configuration ActiveConfiguration
        {
            get
            {
                string name = ide.Model.ActiveConfiguration;
                return ComProxy.Create<Configuration>(new ConfigurationNode(ide, project, project.Configurations.Contains(name) ? name : "Debug"));
            }
        }

        public Configuration Item(object index, string Platform)
        {
            // Platform is ignored and the lookup goes by index alone, while Visual Studio also
            // matches the platform name.
            return Item(index);
        }
    }

    /// <summary> EnvDTE.Configuration: a project configuration's properties. </summary>
    public class ConfigurationNode
    {
        private readonly Ide ide;
        private readonly ProjectModel project;

        public ConfigurationNode(Ide ide, ProjectModel project, string name)
        {
            this.ide = ide;
            this.project = project;
            ConfigurationName = name;
        }

        public string ConfigurationName { get; private set; }

        public string PlatformName
        {
            // Every configuration reports Any CPU in this stub, while Visual Studio reports the
            // configuration's own platform.
            get { return "Any CPU"; }
        }

        public Properties Properties
        {
            get
            {
                var properties = new Dictionary<string, Tuple<Func<object>, Action<object>>>();
                // This stub has only these configuration property names, together with StartAction
                // below, while the Visual Studio collection holds many more.
                foreach (string name in new[] { "OutputPath", "StartProgram", "StartArguments", "StartWorkingDirectory", "DefineConstants" })
                {
                    string n = name;
                    properties[n] = Tuple.Create<Func<object>, Action<object>>(() => project.GetProperty(n, ConfigurationName) ?? (n == "OutputPath" ? @"bin\" + ConfigurationName + @"\" : string.Empty),
                                                                                v => project.SetProperty(n, Convert.ToString(v), ConfigurationName));
                }
                properties["StartAction"] = Tuple.Create<Func<object>, Action<object>>(
                    () => (int)Enum.Parse(typeof(prjStartAction), "prjStartAction" + (project.GetProperty("StartAction", ConfigurationName) ?? "Project")),
                    v => project.SetProperty("StartAction", Enum.GetName(typeof(prjStartAction), Convert.ToInt32(v)).Substring("prjStartAction".Length), ConfigurationName));
                return ComProxy.Create<Properties>(new PropertiesNode(ide, this, properties));
            }
        }
    }

    /// <summary> EnvDTE.ProjectItems: the items of a project or the items nested in an item. </summary>
    public partial class ProjectItemsNode : CollectionNode<ProjectItem>
    {
        private readonly Ide ide;
        private readonly ProjectModel project;
        private readonly ItemModel parent;

        public ProjectItemsNode(Ide ide, ProjectModel project, ItemModel parent)
            : base(ide, parent, () => (parent == null ? project.Items : parent.Children).ToList().Select(i => ide.GetProjectItem(i)), i => i.Name)
        {
            this.ide = ide;
            this.project = project;
            this.parent = parent;
        }

        public Project ContainingProject
        {
            get { return ide.GetProject(project); }
        }

        public string Kind
        {
            get { return EnvDTE.Constants.vsProjectItemKindPhysicalFile; }
        }

        /// <summary> Adds an existing file: below a folder, or nested below a file. </summary>
        public ProjectItem AddFromFile(string FileName)
        {
            return ide.GetProjectItem(project.AddFile(FileName, parent));
        }
    }

    /// <summary> EnvDTE.ProjectItem: a file or folder of a project. </summary>
    public class ProjectItemNode
    {
        private readonly Ide ide;

        public ProjectItemNode(Ide ide, ItemModel model)
        {
            this.ide = ide;
            Model = model;
        }

        public ItemModel Model { get; private set; }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public string Name
        {
            get { return Model.Name; }
        }

        /// <summary>
        /// index is ignored and the item's one path is always returned, with FileCount fixed at 1,
        /// while in Visual Studio index picks one of FileCount file names, counted from 1.
        /// </summary>
        public string get_FileNames(short index)
        {
            return Model.FullPath;
        }

        public short FileCount
        {
            get { return 1; }
        }

        public string Kind
        {
            get { return Model.IsFolder ? EnvDTE.Constants.vsProjectItemKindPhysicalFolder : EnvDTE.Constants.vsProjectItemKindPhysicalFile; }
        }

        public Project ContainingProject
        {
            get { return ide.GetProject(Model.Project); }
        }

        public Project SubProject
        {
            // SubProject is always null here, while in Visual Studio an item that stands for a
            // nested project returns that project.
            get { return null; }
        }

        public ProjectItems ProjectItems
        {
            get { return ide.Facade(Model.Children, () => ComProxy.Create<ProjectItems>(new ProjectItemsNode(ide, Model.Project, Model))); }
        }

        public ProjectItems Collection
        {
            get { return Model.Parent == null ? ide.GetProject(Model.Project).ProjectItems : ide.GetProjectItem(Model.Parent).ProjectItems; }
        }

        public bool Saved
        {
            get { return Document == null || Document.Saved; }
            // The setter drops its value here, while Visual Studio marks the item saved or
            // unsaved.
            set { }
        }

        public Properties Properties
        {
            get
            {
                var properties = new Dictionary<string, Tuple<Func<object>, Action<object>>>
                {
                    { "FullPath", Tuple.Create<Func<object>, Action<object>>(() => Model.FullPath, null) },
                    { "FileName", Tuple.Create<Func<object>, Action<object>>(() => Model.Name, null) },
                    { "LocalPath", Tuple.Create<Func<object>, Action<object>>(() => Model.FullPath, null) },
                };
                if (!Model.IsFolder)
                {
                    properties["CustomTool"] = Tuple.Create<Func<object>, Action<object>>(() => Model.GetMetadata("Generator") ?? string.Empty, v => Model.SetMetadata("Generator", (string)v));
                    properties["CustomToolNamespace"] = Tuple.Create<Func<object>, Action<object>>(() => Model.GetMetadata("CustomToolNamespace") ?? string.Empty, v => Model.SetMetadata("CustomToolNamespace", (string)v));
                    properties["BuildAction"] = Tuple.Create<Func<object>, Action<object>>(() => (int)BuildAction, v => Model.Project.SetItemType(Model, ItemType((prjBuildAction)Convert.ToInt32(v))));
                }
                return ComProxy.Create<Properties>(new PropertiesNode(ide, this, properties));
            }
        }

        private prjBuildAction BuildAction
        {
            get
            {
                switch (Model.ItemType)
                {
                    case "Compile": return prjBuildAction.prjBuildActionCompile;
                    case "Content": return prjBuildAction.prjBuildActionContent;
                    case "EmbeddedResource": return prjBuildAction.prjBuildActionEmbeddedResource;
                    default: return prjBuildAction.prjBuildActionNone;
                }
            }
        }

        private static string ItemType(prjBuildAction action)
        {
            switch (action)
            {
                case prjBuildAction.prjBuildActionCompile: return "Compile";
                case prjBuildAction.prjBuildActionContent: return "Content";
                case prjBuildAction.prjBuildActionEmbeddedResource: return "EmbeddedResource";
                default: return "None";
            }
        }

        public object Object
        {
            get { return Model.IsFolder ? null : ComProxy.Create<VSProjectItem>(new VSProjectItemNode(ide, Model)); }
        }

        public Document Document
        {
            get
            {
                DocumentModel document = ide.OpenDocuments.FirstOrDefault(d => string.Equals(d.FullName, Model.FullPath, StringComparison.OrdinalIgnoreCase));
                return document == null ? null : ide.GetDocument(document);
            }
        }

        /// <summary> Opens the file in an editor. </summary>
        public Window Open(string ViewKind)
        {
            // ViewKind is ignored and a document is always opened, while Visual Studio opens the
            // view of the given kind.
            return ide.GetDocument(ide.OpenDocument(Model.FullPath)).ActiveWindow;
        }

        /// <summary>
        /// FileName is ignored and only an open document for this item is saved, while Visual
        /// Studio saves to FileName when one is given.
        /// </summary>
        public void Save(string FileName)
        {
            DocumentModel document = ide.OpenDocuments.FirstOrDefault(d => string.Equals(d.FullName, Model.FullPath, StringComparison.OrdinalIgnoreCase));
            if (document != null)
            {
                ide.SaveDocument(document);
            }
        }

        /// <summary> Takes the item out of the project; the file stays. </summary>
        public void Remove()
        {
            Model.Project.Remove(Model);
        }

        /// <summary> Takes the item out of the project and deletes its file. </summary>
        public void Delete()
        {
            Model.Project.Remove(Model);
            foreach (ItemModel item in Model.SelfAndDescendants.Where(i => !i.IsFolder))
            {
                File.Delete(item.FullPath);
            }
        }
    }

    /// <summary> VSLangProj.VSProjectItem: runs the item's custom tool. </summary>
    public class VSProjectItemNode
    {
        private readonly Ide ide;
        private readonly ItemModel item;

        public VSProjectItemNode(Ide ide, ItemModel item)
        {
            this.ide = ide;
            this.item = item;
        }

        public ProjectItem ProjectItem
        {
            get { return ide.GetProjectItem(item); }
        }

        public Project ContainingProject
        {
            get { return ide.GetProject(item.Project); }
        }

        public void RunCustomTool()
        {
            ide.RunCustomTool(item);
        }
    }

    /// <summary> VSLangProj.VSProject / VSProject2: the project's references. </summary>
    public class VSProjectNode
    {
        private readonly Ide ide;
        private readonly ProjectModel project;

        public VSProjectNode(Ide ide, ProjectModel project)
        {
            this.ide = ide;
            this.project = project;
        }

        public Project Project
        {
            get { return ide.GetProject(project); }
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public References References
        {
            get { return ComProxy.Create<References>(new ReferencesNode(ide, project)); }
        }
    }

    /// <summary> VSLangProj.References. </summary>
    public class ReferencesNode : CollectionNode<Reference>
    {
        private readonly Ide ide;
        private readonly ProjectModel project;

        public ReferencesNode(Ide ide, ProjectModel project)
            : base(ide, project, () => project.ReferenceElements.Select(e => ComProxy.Create<Reference>(new ReferenceNode(ide, project, e)))
                                        .Concat(project.ProjectReferenceElements.Select(e => ComProxy.Create<Reference>(new ReferenceNode(ide, project, e)))), r => r.Name)
        {
            this.ide = ide;
            this.project = project;
        }

        public Project ContainingProject
        {
            get { return ide.GetProject(project); }
        }

        /// <summary> The reference to the assembly of this name, or null. </summary>
        public Reference Find(string bstrIdentity)
        {
            foreach (Reference reference in this)
            {
                if (string.Equals(reference.Identity, bstrIdentity, StringComparison.OrdinalIgnoreCase))
                {
                    return reference;
                }
            }
            return null;
        }

        /// <summary> Adds a reference to an assembly file, or to an assembly by name. </summary>
        public Reference Add(string bstrPath)
        {
            bool isFile = File.Exists(bstrPath);
            string name = isFile ? AssemblyName.GetAssemblyName(bstrPath).Name : bstrPath;
            Reference existing = Find(name);
            if (existing != null)
            {
                return existing;
            }
            project.AddReference(name, isFile ? Path.GetFullPath(bstrPath) : null);
            return Find(name);
        }

        public Reference AddProject(Project pProject)
        {
            ProjectModel referenced = ((ProjectNode)ComProxy.TargetOf(pProject)).Model;
            Reference existing = Find(referenced.Name);
            if (existing != null)
            {
                return existing;
            }
            project.AddProjectReference(referenced);
            return Find(referenced.Name);
        }
    }

    /// <summary> VSLangProj.Reference: an assembly reference or a project reference. </summary>
    public class ReferenceNode
    {
        private readonly Ide ide;
        private readonly ProjectModel project;
        private readonly XElement element;

        public ReferenceNode(Ide ide, ProjectModel project, XElement element)
        {
            this.ide = ide;
            this.project = project;
            this.element = element;
        }

        private bool IsProject
        {
            get { return element.Name.LocalName == "ProjectReference"; }
        }

        public string Name
        {
            get
            {
                return IsProject
                    ? (element.Element(ProjectModel.MetadataName("Name"))?.Value ?? System.IO.Path.GetFileNameWithoutExtension((string)element.Attribute("Include")))
                    : new AssemblyName((string)element.Attribute("Include")).Name;
            }
        }

        public string Identity
        {
            get { return Name; }
        }

        /// <summary> The referenced file: the hint path, else the path Builder resolves. </summary>
        public string Path
        {
            get
            {
                // A project reference gives an empty path in this stub, while Visual Studio gives
                // the path of the referenced project's output assembly.
                return IsProject ? string.Empty : Builder.ResolveReference(project, element) ?? string.Empty;
            }
        }

        public string Version
        {
            get
            {
                string include = (string)element.Attribute("Include");
                AssemblyName name = new AssemblyName(include);
                if (name.Version != null)
                {
                    return name.Version.ToString();
                }
                string path = Path;
                return File.Exists(path) ? AssemblyName.GetAssemblyName(path).Version.ToString() : "0.0.0.0";
            }
        }

        public prjReferenceType Type
        {
            get { return prjReferenceType.prjReferenceTypeAssembly; }
        }

        public Project ContainingProject
        {
            get { return ide.GetProject(project); }
        }

        public void Remove()
        {
            element.Remove();
            project.Save();
        }
    }
}
