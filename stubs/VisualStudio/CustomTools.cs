// Stand-in for Visual Studio (not a rebuild of it): runs a project item's custom tool as Visual Studio does: the
// class registered under the item's Generator name is created, sited on the item, asked for its extension and
// Generate is called; the output is written beside the item, nested under it, and the generator's errors go to
// the Error List.
namespace VisualStudio
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

    public partial class Ide
    {
        /// <summary> The loaded package object. </summary>
        public object Package { get; private set; }

        /// <summary>
        /// Loads a package as Visual Studio would for the jobs run here: registers the custom tools it declares with
        /// ProvideCodeGenerator (as its pkgdef would), and makes the package object. MPF's package constructor can't
        /// run under Mono, so the object is made without it (FormatterServices.GetUninitializedObject) and set as the
        /// package's static Current, which the package's own start would set.
        /// </summary>
        public void LoadPackage(Type packageType)
        {
            Package = FormatterServices.GetUninitializedObject(packageType);
            packageType.GetField("Current", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, Package);
            foreach (CustomAttributeData attribute in CustomAttributeData.GetCustomAttributes(packageType)
                         .Where(a => a.AttributeType.Name == "ProvideCodeGeneratorAttribute"))
            {
                Generators[(string)attribute.ConstructorArguments[1].Value] = (Type)attribute.ConstructorArguments[0].Value;
            }
        }

        /// <summary> The namespace Visual Studio gives a custom tool: CustomToolNamespace, else the root namespace and folders. </summary>
        public static string DefaultNamespace(ItemModel item)
        {
            string custom = item.GetMetadata("CustomToolNamespace");
            if (!string.IsNullOrEmpty(custom))
            {
                return custom;
            }
            string ns = item.Project.GetProperty("RootNamespace") ?? item.Project.Name;
            for (ItemModel folder = item.Parent; folder != null; folder = folder.Parent)
            {
                if (folder.IsFolder)
                {
                    ns = ns + "." + folder.Name;
                }
            }
            return ns;
        }

        /// <summary> Runs the item's custom tool; false when it reported a failure. </summary>
        public bool RunCustomTool(ItemModel item)
        {
            string name = item.GetMetadata("Generator");
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            Type type;
            if (!Generators.TryGetValue(name, out type))
            {
                AddError(new ErrorEntry { FileName = item.FullPath, Description = string.Format("Cannot find custom tool '{0}' on this system.", name), Project = item.Project.UniqueName });
                return false;
            }

            Errors.RemoveAll(e => e.FileName == item.FullPath);
            object tool = Activator.CreateInstance(type);
            var site = tool as IObjectWithSite;
            if (site != null)
            {
                site.SetSite(ComProxy.Create<IOleServiceProvider>(new GeneratorSite(this, item)));
            }
            var generator = (IVsSingleFileGenerator)tool;
            string extension;
            ErrorHandler.ThrowOnFailure(generator.DefaultExtension(out extension));

            DocumentModel document = OpenDocuments.FirstOrDefault(d => string.Equals(d.FullName, item.FullPath, StringComparison.OrdinalIgnoreCase));
            string contents = document != null ? document.Text : File.ReadAllText(item.FullPath);
            var output = new IntPtr[1];
            uint size;
            var progress = new GeneratorProgress(this, item);
            int hr = generator.Generate(item.FullPath, contents, DefaultNamespace(item), output, out size, ComProxy.Create<IVsGeneratorProgress>(progress));
            byte[] bytes = new byte[size];
            if (output[0] != IntPtr.Zero)
            {
                Marshal.Copy(output[0], bytes, 0, (int)size);
                Marshal.FreeCoTaskMem(output[0]);
            }
            if (ErrorHandler.Failed(hr))
            {
                AddError(new ErrorEntry { FileName = item.FullPath, Description = string.Format("The custom tool '{0}' failed.", name), Project = item.Project.UniqueName });
                return false;
            }

            string outputPath = Path.Combine(Path.GetDirectoryName(item.FullPath), Path.GetFileNameWithoutExtension(item.FullPath) + extension);
            File.WriteAllBytes(outputPath, bytes);
            item.Project.AddFile(outputPath, item);
            item.SetMetadata("LastGenOutput", Path.GetFileName(outputPath));
            Output.GetPane("Build").OutputString(string.Format("{0} -> {1}{2}", name, outputPath, Environment.NewLine));
            return !progress.HadErrors;
        }
    }

    /// <summary> The site of a custom tool: gives the item being generated (EnvDTE.ProjectItem), its hierarchy, and the IDE's services. </summary>
    public class GeneratorSite
    {
        private readonly Ide ide;
        private readonly ItemModel item;

        public GeneratorSite(Ide ide, ItemModel item)
        {
            this.ide = ide;
            this.item = item;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service = null;
            if (guidService == typeof(EnvDTE.ProjectItem).GUID)
            {
                service = ide.GetProjectItem(item);
            }
            else if (guidService == typeof(IVsHierarchy).GUID)
            {
                service = ide.GetHierarchy(item.Project);
            }
            if (service == null)
            {
                return ide.QueryService(ref guidService, ref riid, out ppvObject);
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }
    }

    /// <summary> IVsGeneratorProgress: a generator's errors and warnings go to the Error List (lines and columns 1-based there). </summary>
    public class GeneratorProgress
    {
        private readonly Ide ide;
        private readonly ItemModel item;

        public GeneratorProgress(Ide ide, ItemModel item)
        {
            this.ide = ide;
            this.item = item;
        }

        public bool HadErrors { get; private set; }

        public int GeneratorError(int fWarning, uint dwLevel, string bstrError, uint dwLine, uint dwColumn)
        {
            HadErrors |= fWarning == 0;
            ide.AddError(new ErrorEntry
            {
                FileName = item.FullPath,
                Line = (int)dwLine + 1,
                Column = (int)dwColumn + 1,
                Description = bstrError,
                IsWarning = fWarning != 0,
                Project = item.Project.UniqueName,
            });
            return VSConstants.S_OK;
        }

        public int Progress(uint nComplete, uint nTotal)
        {
            return VSConstants.S_OK;
        }
    }
}
