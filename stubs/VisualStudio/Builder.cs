// Stand-in for Visual Studio (not a rebuild of it): builds a project the way Visual Studio's build would for the
// project's purpose here: its Compile items compiled with Mono's C# compiler (CSharpCodeProvider) into
// <OutputPath>\<AssemblyName>.dll, references resolved from hint paths, project references (built first),
// the IDE's own folder (as Visual Studio's AssemblyFolders) and the framework, copied beside the output.
namespace VisualStudio
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    public class Builder
    {
        private readonly Ide ide;
        private readonly string configuration;
        private readonly HashSet<ProjectModel> built = new HashSet<ProjectModel>();

        public Builder(Ide ide, string configuration)
        {
            this.ide = ide;
            this.configuration = configuration;
        }

        /// <summary> The IDE's own folder (its code base, also when it runs from a shadow copy), where it takes extra assemblies and templates from. </summary>
        internal static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Builder).Assembly.CodeBase).LocalPath); }
        }

        /// <summary> The file of an assembly reference: its hint path, else the IDE's folder; null for a framework assembly. </summary>
        internal static string ResolveReference(ProjectModel project, XElement reference)
        {
            string hintPath = reference.Element(ProjectModel.MetadataName("HintPath"))?.Value;
            if (hintPath != null)
            {
                return Path.GetFullPath(Path.Combine(project.Directory, hintPath.Replace('\\', Path.DirectorySeparatorChar)));
            }
            string name = new AssemblyName((string)reference.Attribute("Include")).Name;
            string local = Path.Combine(AssemblyFolder, name + ".dll");
            return File.Exists(local) ? local : null;
        }

        public string OutputPath(ProjectModel project)
        {
            string outputPath = project.GetProperty("OutputPath", configuration) ?? (@"bin\" + configuration + @"\");
            return Path.GetFullPath(Path.Combine(project.Directory, outputPath.Replace('\\', Path.DirectorySeparatorChar), project.OutputFileName));
        }

        /// <summary> Builds the project (its referenced projects first); errors go to the Error List. </summary>
        public bool Build(ProjectModel project)
        {
            if (!built.Add(project))
            {
                return true;
            }
            OutputPane pane = ide.Output.GetPane("Build");
            pane.OutputString(string.Format("------ Build started: Project: {0}, Configuration: {1} Any CPU ------{2}", project.Name, configuration, Environment.NewLine));
            ide.Errors.RemoveAll(e => e.Project == project.UniqueName);

            var references = new List<string>();
            var copyLocal = new List<string>();
            foreach (XElement reference in project.ReferenceElements)
            {
                string file = ResolveReference(project, reference);
                if (file != null)
                {
                    references.Add(file);
                    copyLocal.Add(file);
                }
                else
                {
                    references.Add(new AssemblyName((string)reference.Attribute("Include")).Name + ".dll");
                }
            }
            foreach (XElement reference in project.ProjectReferenceElements)
            {
                string path = Path.GetFullPath(Path.Combine(project.Directory, ((string)reference.Attribute("Include")).Replace('\\', Path.DirectorySeparatorChar)));
                ProjectModel referenced = ide.Model.Projects.FirstOrDefault(p => p.FullName == path);
                if (referenced == null || !Build(referenced))
                {
                    Fail(project, string.Format("The referenced project {0} did not build.", reference.Attribute("Include").Value));
                    return false;
                }
                references.Add(OutputPath(referenced));
                copyLocal.Add(OutputPath(referenced));
            }

            string output = OutputPath(project);
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            var parameters = new CompilerParameters(references.Distinct().ToArray(), output)
            {
                GenerateExecutable = !output.EndsWith(".dll", StringComparison.OrdinalIgnoreCase),
                IncludeDebugInformation = true,
            };
            string[] sources = project.AllItems.Where(i => i.ItemType == "Compile").Select(i => i.FullPath).ToArray();

            CompilerResults results;
            using (CodeDomProvider provider = CodeDomProvider.CreateProvider(project.IsVB ? "VisualBasic" : "CSharp"))
            {
                results = provider.CompileAssemblyFromFile(parameters, sources);
            }
            foreach (CompilerError error in results.Errors)
            {
                ide.AddError(new ErrorEntry
                {
                    FileName = error.FileName,
                    Line = error.Line,
                    Column = error.Column,
                    Description = error.ErrorText,
                    IsWarning = error.IsWarning,
                    Project = project.UniqueName,
                });
            }
            if (results.Errors.HasErrors)
            {
                pane.OutputString(string.Format("Build of {0} failed.{1}", project.Name, Environment.NewLine));
                return false;
            }
            foreach (string file in copyLocal.Where(File.Exists))
            {
                string target = Path.Combine(Path.GetDirectoryName(output), Path.GetFileName(file));
                if (!string.Equals(Path.GetFullPath(file), target, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(file, target, true);
                }
            }
            pane.OutputString(string.Format("{0} -> {1}{2}", project.Name, output, Environment.NewLine));
            return true;
        }

        private void Fail(ProjectModel project, string message)
        {
            ide.AddError(new ErrorEntry { FileName = project.FullName, Description = message, Project = project.UniqueName });
        }
    }
}
