namespace Jalrovel.Reegenerator.Generators.Renderer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Jalrovel.Reegenerator.DynamicCode;
    using VSLangProj;

    /// <summary>
    /// Keeps the renderers attached to one project item (its <see cref="RgenAttachInfo"/>), in the project file with
    /// the item or in the solution's RgenAttachedRenderers.xml, and runs them.
    /// </summary>
    public class DirectivesManager
    {
        /// <summary> Where the attach info is kept. </summary>
        public enum EDirectivesStorageType
        {
            /// <summary> Not kept yet: saving takes the project file when it can, else the solution file. </summary>
            Undefined,

            /// <summary> In the project file, as metadata of the item. </summary>
            ProjectFile,

            /// <summary> In RgenAttachedRenderers.xml in the solution's folder. </summary>
            SolutionAdditionalFile,
        }

        internal const string RendererToolName = "RgenRenderer";
        private const string MetadataName = "RgenAttachInfo";
        private const string SolutionFileName = "RgenAttachedRenderers.xml";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(RgenAttachInfo));
        private static readonly Dictionary<string, Tuple<DateTime, Assembly>> loadedAssemblies = new Dictionary<string, Tuple<DateTime, Assembly>>(StringComparer.OrdinalIgnoreCase);

        private readonly Wrappers.ProjectItem projectItem;
        private RgenAttachInfo directives;
        private EDirectivesStorageType loaderType;
        private bool loaded;

        static DirectivesManager()
        {
            // The dependencies of a renderer library loaded from its bytes are looked for beside it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string name = new AssemblyName(args.Name).Name + ".dll";
                lock (loadedAssemblies)
                {
                    string candidate = loadedAssemblies.Keys.Select(p => Path.Combine(Path.GetDirectoryName(p), name)).FirstOrDefault(File.Exists);
                    return candidate == null ? null : Assembly.LoadFrom(candidate);
                }
            };
        }

        public DirectivesManager(Wrappers.ProjectItem projectItem)
        {
            this.projectItem = projectItem;
        }

        /// <summary> Where the attach info was found, or is to be saved. </summary>
        public EDirectivesStorageType LoaderType
        {
            get
            {
                Load();
                return loaderType;
            }
            set
            {
                Load();
                loaderType = value;
            }
        }

        /// <summary> The item's attach info, null when nothing is attached. </summary>
        public RgenAttachInfo Directives
        {
            get
            {
                Load();
                return directives;
            }
            set
            {
                Load();
                directives = value;
            }
        }

        /// <summary> The attach info, read again when asked; null when it cannot be read. </summary>
        public RgenAttachInfo SafeGetDirectives(bool reload)
        {
            try
            {
                if (reload)
                {
                    loaded = false;
                }
                return Directives;
            }
            catch
            {
                return null;
            }
        }

        public bool AttachPossible
        {
            get
            {
                try
                {
                    string tool = projectItem.CustomTool;
                    return string.IsNullOrEmpty(tool) || tool == RendererToolName || Directives != null;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool DetachPossible
        {
            get { return SafeGetDirectives(false) != null; }
        }

        public bool EnablePossible
        {
            get { return DetachPossible && !Directives.IsEnabled; }
        }

        public bool DisablePossible
        {
            get { return DetachPossible && Directives.IsEnabled; }
        }

        public bool RunPossible
        {
            get { return DisablePossible; }
        }

        private string SolutionFilePath
        {
            get { return Path.Combine(Wrappers.Solution.SolutionDir(projectItem.Solution), SolutionFileName); }
        }

        private string SolutionFileKey
        {
            get { return Wrappers.Solution.CompressPath(Wrappers.Solution.SolutionDir(projectItem.Solution), projectItem.FullPath, new Dictionary<string, string>(), projectItem.Solution); }
        }

        private void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            directives = null;
            loaderType = EDirectivesStorageType.Undefined;

            string text = null;
            try
            {
                projectItem.CustomProperties.TryGetValue(MetadataName, out text);
            }
            catch (NotSupportedException)
            {
            }
            if (!string.IsNullOrEmpty(text))
            {
                directives = (RgenAttachInfo)serializer.Deserialize(new StringReader(text));
                loaderType = EDirectivesStorageType.ProjectFile;
                return;
            }
            XElement entry = SolutionFileEntry(LoadSolutionFile());
            if (entry != null)
            {
                directives = (RgenAttachInfo)serializer.Deserialize(entry.Elements().First().CreateReader());
                loaderType = EDirectivesStorageType.SolutionAdditionalFile;
            }
        }

        private XDocument LoadSolutionFile()
        {
            return File.Exists(SolutionFilePath) ? XDocument.Load(SolutionFilePath) : new XDocument(new XElement("RgenAttachedRenderers"));
        }

        private XElement SolutionFileEntry(XDocument document)
        {
            return document.Root.Elements("Item").FirstOrDefault(e => ((string)e.Attribute("Path")).EqualsCI(SolutionFileKey));
        }

        private static string Serialize(RgenAttachInfo info)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.Serialize(writer, info, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the attach info to its storage (Undefined: the project file when the item can keep it, else the
        /// solution file) and takes it out of the other one. With the custom tool trigger the item's custom tool becomes
        /// RgenRenderer, its former tool kept; with another trigger the former tool comes back.
        /// </summary>
        public void Save()
        {
            Load();
            string tool = projectItem.CustomTool;
            if (directives != null && directives.ExecutionTrigger == ExecutionTrigger.CustomTool && tool != RendererToolName && !string.IsNullOrEmpty(tool))
            {
                directives.OldCustomTool = tool;
            }
            if (loaderType == EDirectivesStorageType.Undefined)
            {
                loaderType = projectItem.InProjectFileCapable ? EDirectivesStorageType.ProjectFile : EDirectivesStorageType.SolutionAdditionalFile;
            }
            WriteProjectFile(loaderType == EDirectivesStorageType.ProjectFile ? directives : null);
            WriteSolutionFile(loaderType == EDirectivesStorageType.SolutionAdditionalFile ? directives : null);

            if (directives != null && directives.ExecutionTrigger == ExecutionTrigger.CustomTool)
            {
                if (tool != RendererToolName)
                {
                    projectItem.CustomTool = RendererToolName;
                }
            }
            else if (tool == RendererToolName)
            {
                projectItem.CustomTool = directives == null ? null : directives.OldCustomTool;
            }
        }

        private void WriteProjectFile(RgenAttachInfo info)
        {
            Wrappers.CustomProperties properties;
            try
            {
                properties = projectItem.CustomProperties;
            }
            catch (NotSupportedException)
            {
                return;
            }
            if (info != null)
            {
                projectItem.Project.CheckOut();
                properties[MetadataName] = Serialize(info);
            }
            else if (properties.ContainsKey(MetadataName))
            {
                projectItem.Project.CheckOut();
                properties.Remove(MetadataName);
            }
        }

        private void WriteSolutionFile(RgenAttachInfo info)
        {
            XDocument document = LoadSolutionFile();
            XElement entry = SolutionFileEntry(document);
            if (info == null && entry == null)
            {
                return;
            }
            entry?.Remove();
            if (info != null)
            {
                document.Root.Add(new XElement("Item", new XAttribute("Path", SolutionFileKey), XElement.Parse(Serialize(info))));
            }
            Wrappers.Solution.CheckOut(projectItem.Solution, SolutionFilePath);
            document.Save(SolutionFilePath);
        }

        /// <summary> Attaches renderers to the item, saves, and runs them when they are enabled. </summary>
        public void Attach(RgenAttachInfo attachInfo)
        {
            Directives = attachInfo;
            Save();
            if (attachInfo.IsEnabled)
            {
                Run();
            }
        }

        /// <summary> Takes the attach info away (the item's former custom tool comes back) and, when asked, deletes the generated files. </summary>
        public void Detach(bool deleteGeneratedFiles)
        {
            Load();
            if (directives == null)
            {
                return;
            }
            List<EnvDTE.ProjectItem> generated = deleteGeneratedFiles ? GeneratedItems().ToList() : new List<EnvDTE.ProjectItem>();
            RgenAttachInfo former = directives;
            directives = null;
            WriteProjectFile(null);
            WriteSolutionFile(null);
            if (projectItem.CustomTool == RendererToolName)
            {
                projectItem.CustomTool = former.OldCustomTool;
            }
            foreach (EnvDTE.ProjectItem item in generated)
            {
                item.Delete();
            }
            if (generated.Count > 0)
            {
                projectItem.CustomProperties.Remove("LastGenOutput");
            }
            loaderType = EDirectivesStorageType.Undefined;
        }

        /// <summary> The items the attached renderers write. </summary>
        private IEnumerable<EnvDTE.ProjectItem> GeneratedItems()
        {
            for (int i = 0; i < directives.AttachedRenderers.Count; i++)
            {
                EnvDTE.ProjectItem item = Wrappers.ProjectItem.FindDteObject(projectItem.Solution, OutputPath(i), false);
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        public void Enable()
        {
            SetEnabled(true);
        }

        public void Disable()
        {
            SetEnabled(false);
        }

        private void SetEnabled(bool enabled)
        {
            if (Directives == null)
            {
                throw new InvalidOperationException(string.Format("No renderers are attached to {0}.", projectItem.Name));
            }
            directives.IsEnabled = enabled;
            Save();
        }

        /// <summary> Runs the attached renderers: through the item's custom tool when it is RgenRenderer, else directly. </summary>
        public void Run()
        {
            if (Directives == null)
            {
                throw new InvalidOperationException(string.Format("No renderers are attached to {0}.", projectItem.Name));
            }
            if (projectItem.CustomTool == RendererToolName)
            {
                ((VSProjectItem)projectItem.DteObject.Object).RunCustomTool();
            }
            else
            {
                Render(true);
            }
        }

        /// <summary> The extension of the first renderer's output: its own, else the project's designer extension. </summary>
        internal string FirstExtension
        {
            get
            {
                RgenAttachedRenderer first = Directives == null ? null : Directives.AttachedRenderers.FirstOrDefault();
                return first == null || global::Jalrovel.Reegenerator.Extensions.ExtensionIsEmpty(first.Extension)
                    ? projectItem.Project.DefaultDesignerExtension
                    : global::Jalrovel.Reegenerator.Extensions.ExtensionRationalize(first.Extension);
            }
        }

        private string OutputPath(int index)
        {
            string extension = index == 0 ? FirstExtension : global::Jalrovel.Reegenerator.Extensions.ExtensionRationalize(directives.AttachedRenderers[index].Extension);
            if (extension.Length == 0)
            {
                throw new InvalidOperationException(string.Format("The renderer {0} attached to {1} has no extension for its output.", directives.AttachedRenderers[index].ClassName, projectItem.Name));
            }
            return Path.Combine(projectItem.Directory, Path.GetFileNameWithoutExtension(projectItem.FullPath) + extension);
        }

        /// <summary>
        /// Runs each enabled renderer. Each renderer but the first writes its output beside the item and adds it to the
        /// project; the first one's output is written too when asked, else given back (the custom tool's output).
        /// A disabled first renderer gives its output unchanged.
        /// </summary>
        internal byte[] Render(bool writeFirst)
        {
            RgenAttachInfo info = Directives;
            if (info == null || info.AttachedRenderers == null || info.AttachedRenderers.Count == 0)
            {
                throw new InvalidOperationException(string.Format("No renderers are attached to {0}.", projectItem.Name));
            }
            byte[] first = null;
            for (int i = 0; i < info.AttachedRenderers.Count; i++)
            {
                RgenAttachedRenderer renderer = info.AttachedRenderers[i];
                string path = OutputPath(i);
                if (!info.IsEnabled || !renderer.IsEnabled)
                {
                    if (i == 0)
                    {
                        first = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                    }
                    continue;
                }
                RenderResults results = Render(projectItem, renderer);
                byte[] bytes = results.Encoding.GetPreamble().Concat(results.GeneratedCode).ToArray();
                if (i == 0 && !writeFirst)
                {
                    first = bytes;
                    continue;
                }
                Wrappers.Solution.CheckOut(projectItem.Solution, path);
                File.WriteAllBytes(path, bytes);
                if (Wrappers.ProjectItem.FindDteObject(projectItem.Solution, path, false) == null)
                {
                    projectItem.DteObject.ProjectItems.AddFromFile(path);
                }
            }
            return first;
        }

        /// <summary> Runs one renderer on an item: finds its assembly and class, sets its properties and renders. </summary>
        internal static RenderResults Render(Wrappers.ProjectItem item, RgenAttachedRenderer renderer)
        {
            string assemblyPath = ResolveAssembly(item, renderer);
            using (var domain = new AppDomainWrapper())
            using (var loader = domain.CreateInstanceAndUnwrap<RendererTypesLoader>())
            {
                if (!loader.GetRenderTypes(assemblyPath).Any(t => t.FullName == renderer.ClassName))
                {
                    throw new InvalidOperationException(string.Format("Renderer class {0} cannot be found in {1}.", renderer.ClassName, assemblyPath));
                }
            }

            Type type = LoadAssembly(assemblyPath).GetType(renderer.ClassName, true);
            var instance = (CodeRenderer)Activator.CreateInstance(type);
            instance.ProjectItem = item;
            foreach (RgenAttachedRendererProperty property in renderer.Properties ?? new List<RgenAttachedRendererProperty>())
            {
                PropertyInfo info = type.GetProperty(property.Name);
                if (info == null)
                {
                    throw new InvalidOperationException(string.Format("Renderer {0} has no property {1}.", renderer.ClassName, property.Name));
                }
                if (property.Value != null)
                {
                    info.SetValue(instance, TypeDescriptor.GetConverter(info.PropertyType).ConvertFromInvariantString(property.Value));
                }
            }
            Trace.WriteLine(string.Format("Rendering {0} with {1}", item.Name, renderer.ClassName));
            return instance.Render();
        }

        /// <summary> The file of the renderer's assembly; a project is built first. </summary>
        private static string ResolveAssembly(Wrappers.ProjectItem item, RgenAttachedRenderer renderer)
        {
            switch (renderer.ItemElementName)
            {
                case ItemChoiceType.ProjectName:
                    return Wrappers.Project.FromUniqueName(item.Solution, renderer.Item).Build();
                case ItemChoiceType.ProjectPath:
                    return Wrappers.Project.FromPath(item.Solution, item.ExpandPath(renderer.Item)).Build();
                case ItemChoiceType.AssemblyPath:
                    return item.ExpandPath(renderer.Item);
                case ItemChoiceType.AssemblyName:
                    return Assembly.Load(renderer.Item).Location;
                default:
                    throw new NotSupportedException(string.Format("Renderers from a {0} cannot be run; attach the renderer from its project or assembly.", renderer.ItemElementName));
            }
        }

        /// <summary> Loads a renderer library from its bytes, so that its file stays free to be rebuilt; once per build of it. </summary>
        private static Assembly LoadAssembly(string path)
        {
            path = Path.GetFullPath(path);
            if (string.Equals(path, typeof(CodeRenderer).Assembly.Location, StringComparison.OrdinalIgnoreCase))
            {
                return typeof(CodeRenderer).Assembly;
            }
            lock (loadedAssemblies)
            {
                DateTime written = File.GetLastWriteTimeUtc(path);
                Tuple<DateTime, Assembly> loaded;
                if (!loadedAssemblies.TryGetValue(path, out loaded) || loaded.Item1 != written)
                {
                    loaded = Tuple.Create(written, Assembly.Load(File.ReadAllBytes(path)));
                    loadedAssemblies[path] = loaded;
                }
                return loaded.Item2;
            }
        }
    }
}
