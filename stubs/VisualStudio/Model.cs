// Stand-in for Visual Studio (not a rebuild of it): the solution as Visual Studio holds it, read from and written
// back to a solution folder on disk: a .sln file listing classic (non-SDK) .csproj/.vbproj project files.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary> A solution file and its projects. </summary>
    public class SolutionModel
    {
        internal const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        internal const string VBKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";

        public SolutionModel(string fullName)
        {
            FullName = Path.GetFullPath(fullName);
            Configurations = new List<string> { "Debug", "Release" };
            ActiveConfiguration = "Debug";
            if (File.Exists(FullName))
            {
                Load();
            }
        }

        public string FullName { get; private set; }

        public string Directory
        {
            get { return Path.GetDirectoryName(FullName); }
        }

        public List<ProjectModel> Projects { get; } = new List<ProjectModel>();

        /// <summary> The solution configurations (platform Any CPU). </summary>
        public List<string> Configurations { get; private set; }

        public string ActiveConfiguration { get; set; }

        /// <summary> Project unique names left out of the build, per solution configuration. </summary>
        public HashSet<string> NotBuilt { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private void Load()
        {
            string text = File.ReadAllText(FullName);
            foreach (Match m in Regex.Matches(text, "Project\\(\"(?<kind>[^\"]+)\"\\)\\s*=\\s*\"(?<name>[^\"]+)\",\\s*\"(?<path>[^\"]+)\",\\s*\"(?<guid>[^\"]+)\""))
            {
                string path = Path.Combine(Directory, m.Groups["path"].Value.Replace('\\', Path.DirectorySeparatorChar));
                // Entries whose project file is missing are dropped from the model entirely.
                // Visual Studio keeps such projects in the solution and shows them as unavailable.
                if (File.Exists(path))
                {
                    Projects.Add(new ProjectModel(this, path, m.Groups["name"].Value, m.Groups["kind"].Value.ToUpperInvariant(), m.Groups["guid"].Value));
                }
            }
            // Only Any CPU solution platforms are recognised; configurations listed under any
            // other platform are never read.
            var configurations = Regex.Matches(text, @"^\s*(\w+)\|Any CPU = \1\|Any CPU\s*$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            if (configurations.Count > 0)
            {
                Configurations = configurations;
                ActiveConfiguration = configurations[0];
            }
            foreach (ProjectModel project in Projects)
            {
                foreach (string configuration in Configurations)
                {
                    if (text.Contains(project.Guid + "." + configuration + "|Any CPU.ActiveCfg") && !text.Contains(project.Guid + "." + configuration + "|Any CPU.Build.0"))
                    {
                        NotBuilt.Add(configuration + "|" + project.UniqueName);
                    }
                }
            }
        }

        /// <summary> Writes the solution file. </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            // The whole file is rebuilt from the model. Anything else the read file held, such as
            // other platforms or other global sections, is not written back, whereas Visual Studio
            // keeps such sections when it saves a solution.
            sb.Append("\r\nMicrosoft Visual Studio Solution File, Format Version 12.00\r\n# Visual Studio Version 17\r\n");
            foreach (ProjectModel p in Projects)
            {
                sb.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"\r\nEndProject\r\n", p.Kind, p.Name, p.UniqueName, p.Guid);
            }
            sb.Append("Global\r\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\r\n");
            foreach (string c in Configurations)
            {
                sb.AppendFormat("\t\t{0}|Any CPU = {0}|Any CPU\r\n", c);
            }
            sb.Append("\tEndGlobalSection\r\n\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\r\n");
            foreach (ProjectModel p in Projects)
            {
                foreach (string c in Configurations)
                {
                    string projectConfiguration = p.Configurations.Contains(c) ? c : "Debug";
                    sb.AppendFormat("\t\t{0}.{1}|Any CPU.ActiveCfg = {2}|Any CPU\r\n", p.Guid, c, projectConfiguration);
                    if (!NotBuilt.Contains(c + "|" + p.UniqueName))
                    {
                        sb.AppendFormat("\t\t{0}.{1}|Any CPU.Build.0 = {2}|Any CPU\r\n", p.Guid, c, projectConfiguration);
                    }
                }
            }
            sb.Append("\tEndGlobalSection\r\nEndGlobal\r\n");
            File.WriteAllText(FullName, sb.ToString(), new UTF8Encoding(true));
        }

        /// <summary> Adds an existing project file to the solution. </summary>
        public ProjectModel AddProject(string path)
        {
            path = Path.GetFullPath(path);
            ProjectModel existing = Projects.FirstOrDefault(p => p.FullName == path);
            if (existing != null)
            {
                return existing;
            }
            string kind = path.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? VBKind : CSharpKind;
            var project = new ProjectModel(this, path, Path.GetFileNameWithoutExtension(path), kind, null);
            Projects.Add(project);
            Save();
            return project;
        }

        public ProjectModel FindProject(string uniqueName)
        {
            return Projects.FirstOrDefault(p => string.Equals(p.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary> The item of any project whose file is at this path, or null. </summary>
        public ItemModel FindItem(string path)
        {
            path = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return Projects.SelectMany(p => p.AllItems).FirstOrDefault(i => !i.IsFolder && string.Equals(i.FullPath, path, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary> A classic project file: properties, references and items, read from and written to disk. </summary>
    public class ProjectModel
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        private static readonly string[] notFiles = { "Reference", "ProjectReference", "Folder", "BootstrapperPackage", "WCFMetadata", "Service" };
        private XDocument document;
        private uint nextId = 1;

        internal ProjectModel(SolutionModel solution, string fullName, string name, string kind, string guid)
        {
            Solution = solution;
            FullName = fullName;
            Name = name;
            Kind = kind;
            Load();
            Guid = guid ?? GetProperty("ProjectGuid") ?? System.Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public SolutionModel Solution { get; private set; }

        public string FullName { get; private set; }

        public string Name { get; private set; }

        public string Kind { get; private set; }

        public string Guid { get; private set; }

        public string Directory
        {
            get { return Path.GetDirectoryName(FullName); }
        }

        /// <summary> The project file's path relative to the solution folder, with '\' as Visual Studio gives it. </summary>
        public string UniqueName
        {
            get { return RelativePath(Solution.Directory, FullName); }
        }

        public bool IsVB
        {
            get { return Kind == SolutionModel.VBKind; }
        }

        /// <summary> The items at the project's top level. </summary>
        public List<ItemModel> Items { get; } = new List<ItemModel>();

        public IEnumerable<ItemModel> AllItems
        {
            get { return Items.SelectMany(i => i.SelfAndDescendants); }
        }

        public ItemModel FindItem(uint id)
        {
            return AllItems.FirstOrDefault(i => i.Id == id);
        }

        public IEnumerable<string> Configurations
        {
            get
            {
                return document.Root.Elements(ns + "PropertyGroup")
                    .Select(g => Regex.Match((string)g.Attribute("Condition") ?? string.Empty, @"==\s*'(\w+)\|"))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value).Distinct();
            }
        }

        internal static string RelativePath(string directory, string path)
        {
            var from = new Uri(directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(from.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', '\\');
        }

        private void Load()
        {
            document = XDocument.Load(FullName);
            Items.Clear();
            foreach (XElement element in document.Root.Elements(ns + "ItemGroup").Elements())
            {
                string include = (string)element.Attribute("Include");
                if (include == null || element.Name.Namespace != ns || element.Name.LocalName == "Reference" || element.Name.LocalName == "ProjectReference")
                {
                    continue;
                }
                bool isFolder = element.Name.LocalName == "Folder";
                if (!isFolder && notFiles.Contains(element.Name.LocalName))
                {
                    continue;
                }
                string[] parts = include.TrimEnd('\\').Split('\\');
                ItemModel folder = GetFolder(parts.Take(isFolder ? parts.Length : parts.Length - 1));
                if (isFolder)
                {
                    folder.Element = element;
                    continue;
                }
                var item = new ItemModel(this, nextId++, parts.Last(), element, false);
                Attach(item, folder);
            }
            // Dependent files are nested under the file they depend upon.
            foreach (ItemModel item in AllItems.ToList())
            {
                string dependentUpon = item.GetMetadata("DependentUpon");
                ItemModel parent = dependentUpon == null ? null : (item.Parent == null ? Items : item.Parent.Children).FirstOrDefault(i => !i.IsFolder && i.Name.Equals(dependentUpon, StringComparison.OrdinalIgnoreCase));
                if (parent != null && parent != item)
                {
                    (item.Parent == null ? Items : item.Parent.Children).Remove(item);
                    item.Parent = parent;
                    parent.Children.Add(item);
                }
            }
        }

        private void Attach(ItemModel item, ItemModel folder)
        {
            item.Parent = folder;
            (folder == null ? Items : folder.Children).Add(item);
        }

        private ItemModel GetFolder(IEnumerable<string> path)
        {
            ItemModel folder = null;
            foreach (string name in path)
            {
                List<ItemModel> siblings = folder == null ? Items : folder.Children;
                ItemModel next = siblings.FirstOrDefault(i => i.IsFolder && i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                {
                    next = new ItemModel(this, nextId++, name, null, true);
                    Attach(next, folder);
                }
                folder = next;
            }
            return folder;
        }

        /// <summary> Writes the project file. </summary>
        public void Save()
        {
            document.Save(FullName);
        }

        private IEnumerable<XElement> UnconditionalGroups
        {
            get { return document.Root.Elements(ns + "PropertyGroup").Where(g => g.Attribute("Condition") == null); }
        }

        private XElement ConfigurationGroup(string configuration)
        {
            return document.Root.Elements(ns + "PropertyGroup")
                .FirstOrDefault(g => Regex.IsMatch((string)g.Attribute("Condition") ?? string.Empty, "==\\s*'" + Regex.Escape(configuration) + "\\|"));
        }

        /// <summary> A property of the project, or of one configuration when one is named; null when unset. </summary>
        public string GetProperty(string name, string configuration = null)
        {
            IEnumerable<XElement> groups = configuration == null ? UnconditionalGroups : new[] { ConfigurationGroup(configuration) }.Where(g => g != null);
            XElement element = groups.Elements(ns + name).LastOrDefault();
            return element == null ? null : element.Value;
        }

        /// <summary> Sets a property (null removes it) and writes the project file. </summary>
        public void SetProperty(string name, string value, string configuration = null)
        {
            XElement group = configuration == null ? UnconditionalGroups.FirstOrDefault() : ConfigurationGroup(configuration);
            if (group == null)
            {
                group = new XElement(ns + "PropertyGroup");
                if (configuration != null)
                {
                    group.SetAttributeValue("Condition", string.Format(" '$(Configuration)|$(Platform)' == '{0}|AnyCPU' ", configuration));
                }
                XElement last = document.Root.Elements(ns + "PropertyGroup").LastOrDefault();
                if (last != null)
                {
                    last.AddAfterSelf(group);
                }
                else
                {
                    document.Root.AddFirst(group);
                }
            }
            XElement element = group.Element(ns + name);
            if (value == null)
            {
                element?.Remove();
            }
            else if (element == null)
            {
                group.Add(new XElement(ns + name, value));
            }
            else
            {
                element.Value = value;
            }
            // Each change writes the project file at once. The other changers of this class and
            // ItemModel.SetMetadata do the same. In Visual Studio, such changes leave the project
            // dirty until it is saved.
            Save();
        }

        /// <summary> Copies a configuration's properties to a new configuration. </summary>
        public void AddConfiguration(string name, string existing)
        {
            XElement source = ConfigurationGroup(existing);
            if (ConfigurationGroup(name) == null && source != null)
            {
                var copy = new XElement(source);
                copy.SetAttributeValue("Condition", ((string)source.Attribute("Condition")).Replace("'" + existing + "|", "'" + name + "|"));
                source.AddAfterSelf(copy);
                Save();
            }
        }

        public string AssemblyName
        {
            get { return GetProperty("AssemblyName") ?? Path.GetFileNameWithoutExtension(FullName); }
        }

        public string OutputFileName
        {
            get { return AssemblyName + ((GetProperty("OutputType") ?? "Library").Equals("Library", StringComparison.OrdinalIgnoreCase) ? ".dll" : ".exe"); }
        }

        /// <summary> The Reference elements: the name part of Include and the hint path (full), if any. </summary>
        public IEnumerable<XElement> ReferenceElements
        {
            get { return document.Root.Elements(ns + "ItemGroup").Elements(ns + "Reference"); }
        }

        public IEnumerable<XElement> ProjectReferenceElements
        {
            get { return document.Root.Elements(ns + "ItemGroup").Elements(ns + "ProjectReference"); }
        }

        private XElement ItemGroupOf(string itemType)
        {
            XElement group = document.Root.Elements(ns + "ItemGroup").FirstOrDefault(g => g.Elements(ns + itemType).Any());
            if (group == null)
            {
                group = new XElement(ns + "ItemGroup");
                XElement last = document.Root.Elements().LastOrDefault(e => e.Name == ns + "ItemGroup" || e.Name == ns + "PropertyGroup");
                last.AddAfterSelf(group);
            }
            return group;
        }

        /// <summary> Adds a reference to an assembly (name, or path of a file) and writes the project file. </summary>
        public void AddReference(string include, string hintPath)
        {
            var element = new XElement(ns + "Reference", new XAttribute("Include", include));
            if (hintPath != null)
            {
                element.Add(new XElement(ns + "HintPath", RelativePath(Directory, hintPath)));
            }
            ItemGroupOf("Reference").Add(element);
            Save();
        }

        public void AddProjectReference(ProjectModel project)
        {
            ItemGroupOf("ProjectReference").Add(new XElement(ns + "ProjectReference",
                new XAttribute("Include", RelativePath(Directory, project.FullName)),
                new XElement(ns + "Project", project.Guid),
                new XElement(ns + "Name", project.Name)));
            Save();
        }

        /// <summary> Adds a file below a folder item or, nested, below a file item; Compile for code files, else None. </summary>
        public ItemModel AddFile(string fullPath, ItemModel parent)
        {
            fullPath = Path.GetFullPath(fullPath);
            ItemModel existing = AllItems.FirstOrDefault(i => string.Equals(i.FullPath, fullPath, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (parent != null && !parent.IsFolder && existing.Parent != parent && existing != parent)
                {
                    // A file already in the project, added below another file, is nested under it.
                    (existing.Parent == null ? Items : existing.Parent.Children).Remove(existing);
                    Attach(existing, parent);
                    existing.SetMetadata("DependentUpon", parent.Name);
                }
                return existing;
            }
            string extension = Path.GetExtension(fullPath);
            string type = extension.Equals(IsVB ? ".vb" : ".cs", StringComparison.OrdinalIgnoreCase) ? "Compile" : "None";
            var element = new XElement(ns + type, new XAttribute("Include", RelativePath(Directory, fullPath)));
            ItemGroupOf(type).Add(element);
            ItemModel folder = parent;
            if (parent != null && !parent.IsFolder)
            {
                element.Add(new XElement(ns + "DependentUpon", parent.Name));
            }
            else
            {
                string[] parts = RelativePath(Directory, fullPath).Split('\\');
                folder = GetFolder(parts.Take(parts.Length - 1));
            }
            var item = new ItemModel(this, nextId++, Path.GetFileName(fullPath), element, false);
            Attach(item, folder);
            Save();
            return item;
        }

        /// <summary> Takes an item (and its nested items) out of the project and writes the project file. </summary>
        public void Remove(ItemModel item)
        {
            foreach (ItemModel i in item.SelfAndDescendants.ToList())
            {
                i.Element?.Remove();
            }
            (item.Parent == null ? Items : item.Parent.Children).Remove(item);
            Save();
        }

        internal void SetItemType(ItemModel item, string type)
        {
            item.Element.Name = ns + type;
            Save();
        }

        internal static XName MetadataName(string name)
        {
            return ns + name;
        }
    }

    /// <summary> A file or folder of a project. </summary>
    public class ItemModel
    {
        internal ItemModel(ProjectModel project, uint id, string name, XElement element, bool isFolder)
        {
            Project = project;
            Id = id;
            Name = name;
            Element = element;
            IsFolder = isFolder;
        }

        public ProjectModel Project { get; private set; }

        /// <summary> The item's id in its project's hierarchy. </summary>
        public uint Id { get; private set; }

        public string Name { get; private set; }

        public XElement Element { get; internal set; }

        public bool IsFolder { get; private set; }

        public ItemModel Parent { get; internal set; }

        public List<ItemModel> Children { get; } = new List<ItemModel>();

        public IEnumerable<ItemModel> SelfAndDescendants
        {
            get { return new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants)); }
        }

        public string FullPath
        {
            get
            {
                if (!IsFolder)
                {
                    return Path.GetFullPath(Path.Combine(Project.Directory, ((string)Element.Attribute("Include")).Replace('\\', Path.DirectorySeparatorChar)));
                }
                string parent = Parent == null ? Project.Directory : Parent.FullPath;
                return Path.Combine(parent, Name) + Path.DirectorySeparatorChar;
            }
        }

        /// <summary> The item type: Compile, None, Content, EmbeddedResource ... </summary>
        public string ItemType
        {
            get { return Element == null ? "Folder" : Element.Name.LocalName; }
        }

        public string GetMetadata(string name)
        {
            XElement element = Element?.Element(ProjectModel.MetadataName(name));
            return element == null ? null : element.Value;
        }

        /// <summary> Sets a metadata value (null or empty removes it) and writes the project file. </summary>
        public void SetMetadata(string name, string value)
        {
            if (Element == null)
            {
                throw new InvalidOperationException("A folder has no metadata.");
            }
            XElement element = Element.Element(ProjectModel.MetadataName(name));
            if (string.IsNullOrEmpty(value))
            {
                element?.Remove();
            }
            else if (element == null)
            {
                Element.Add(new XElement(ProjectModel.MetadataName(name), value));
            }
            else
            {
                element.Value = value;
            }
            Project.Save();
        }
    }
}
