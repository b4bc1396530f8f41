namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Linq;
    using EnvDTE80;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;
    using VSLangProj;

    /// <summary> A project of the solution, wrapping its EnvDTE.Project. </summary>
    public class Project
    {
        private const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        private const string ReegeneratorAssemblyName = "Jalrovel.Reegenerator";

        private Project(EnvDTE.Project project)
        {
            DteObject = project;
        }

        public static Project FromProject(EnvDTE.Project project)
        {
            return project == null ? null : new Project(project);
        }

        /// <summary> Gives the solution's project with this unique name, or at this full or $(SolutionDir) path; throws if there is none. </summary>
        public static Project FromUniqueName(EnvDTE.Solution solution, string uniqueName)
        {
            Project project = Wrappers.Solution.GetSolutionProjects(solution).Values.FirstOrDefault(p => p.UniqueName.EqualsCI(uniqueName));
            if (project == null && (uniqueName.Contains("$(") || Path.IsPathRooted(uniqueName)))
            {
                return FromPath(solution, uniqueName);
            }
            if (project == null)
            {
                throw new ArgumentException(string.Format("The solution has no project {0}.", uniqueName));
            }
            return project;
        }

        /// <summary> Gives the solution's project whose project file is at this path; throws if there is none. </summary>
        public static Project FromPath(EnvDTE.Solution solution, string path)
        {
            string fullPath = Wrappers.Solution.ExpandPath(null, path, null, solution);
            Project project = Wrappers.Solution.GetSolutionProjects(solution).Values.FirstOrDefault(p => p.FullName.EqualsCI(fullPath));
            if (project == null)
            {
                throw new ArgumentException(string.Format("The solution has no project at {0}.", path));
            }
            return project;
        }

        public EnvDTE.Project DteObject { get; private set; }

        public EnvDTE.Solution Solution
        {
            get { return DteObject.DTE.Solution; }
        }

        public string Name
        {
            get { return DteObject.Name; }
        }

        /// <summary> The project file's full path. </summary>
        public string FullName
        {
            get { return DteObject.FullName; }
        }

        public string UniqueName
        {
            get { return DteObject.UniqueName; }
        }

        /// <summary> The project's folder, ending with a separator. </summary>
        public string FullPath
        {
            get { return Path.GetDirectoryName(FullName) + Path.DirectorySeparatorChar; }
        }

        /// <summary> The project file's path relative to the solution's folder, as $(SolutionDir)\..., which expands alike from any folder. </summary>
        public string RelativePathToSolution
        {
            get
            {
                string relative = Wrappers.Solution.CompressPath(null, FullName, null, Solution);
                return relative.StartsWith("$(") || Path.IsPathRooted(relative) ? relative : @"$(SolutionDir)\" + relative;
            }
        }

        /// <summary> The project's image in Solution Explorer. </summary>
        public System.Drawing.Image SolutionExplorerIcon
        {
            get
            {
                IVsHierarchy hierarchy = Services.GetHierarchy(DteObject);
                return hierarchy == null ? null : hierarchy.GetSolutionExplorerIcon(hierarchy.GetSolutionExplorerIcons, VSConstants.VSITEMID_ROOT);
            }
        }

        public string DefaultNamespace
        {
            get { return (string)DteObject.Properties.Item("DefaultNamespace").Value; }
        }

        /// <summary> The code provider of the project's language. </summary>
        public CodeDomProvider CodeDomProvider
        {
            get { return CodeDomProvider.CreateProvider(DteObject.Kind.EqualsCI(VBProjectKind) ? "VisualBasic" : "CSharp"); }
        }

        /// <summary> The extension of generated code files: ".Designer." and the language's extension. </summary>
        public string DefaultDesignerExtension
        {
            get { return ".Designer." + CodeDomProvider.FileExtension; }
        }

        public string PostBuildEvent
        {
            get { return (string)DteObject.Properties.Item("PostBuildEvent").Value; }
            set { DteObject.Properties.Item("PostBuildEvent").Value = value; }
        }

        /// <summary> Properties of the project kept in its project file. </summary>
        public CustomProperties CustomProperties
        {
            get { return new CustomProperties(Services.GetHierarchy(DteObject) as IVsBuildPropertyStorage, VSConstants.VSITEMID_ROOT, false); }
        }

        /// <summary> True when the project references Reegenerator, so that it can hold renderers. </summary>
        public bool IsReegeneratorProject
        {
            get { return ReegeneratorReference != null; }
        }

        /// <summary> The version of Reegenerator the project references, or null. </summary>
        public Version ReegeneratorReferenceVersion
        {
            get
            {
                Reference reference = ReegeneratorReference;
                return reference == null ? null : new Version(reference.Version);
            }
        }

        private Reference ReegeneratorReference
        {
            get
            {
                var project = DteObject.Object as VSProject;
                return project == null ? null : project.References.Find(ReegeneratorAssemblyName);
            }
        }

        /// <summary> Makes the project reference this version of Reegenerator. </summary>
        public void ConfigureAsRendererLibrary()
        {
            CheckOut();
            var project = (VSProject)DteObject.Object;
            Reference reference = project.References.Find(ReegeneratorAssemblyName);
            if (reference != null)
            {
                reference.Remove();
            }
            project.References.Add(typeof(global::Jalrovel.Reegenerator.Constants).Assembly.Location);
            DteObject.Save(string.Empty);
        }

        /// <summary> Checks the project file out of source control when it is under it. </summary>
        public void CheckOut()
        {
            Wrappers.Solution.CheckOut(Solution, FullName);
        }

        /// <summary> Runs the custom tool of each item that has one; only Reegenerator's tools when asked. </summary>
        public void RunCustomTools(bool reegeneratorToolsOnly)
        {
            foreach (ProjectItem item in ProjectItem.GetAll(DteObject.ProjectItems))
            {
                string tool;
                try
                {
                    tool = item.CustomTool;
                }
                catch
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tool) && (!reegeneratorToolsOnly || tool.StartsWith("Rgen", StringComparison.OrdinalIgnoreCase)))
                {
                    item.RunCustomTool();
                }
            }
        }

        /// <summary> Builds the project in the active configuration and gives the path of the built assembly. </summary>
        public string Build()
        {
            EnvDTE.SolutionBuild build = Solution.SolutionBuild;
            build.BuildProject(build.ActiveConfiguration.Name, UniqueName, true);
            if (build.LastBuildInfo != 0)
            {
                throw new InvalidOperationException(string.Format("Project {0} failed to build.{1}", Name, BuildErrors()));
            }

            string outputPath = (string)DteObject.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value;
            string outputFileName = (string)DteObject.Properties.Item("OutputFileName").Value;
            return Path.GetFullPath(Path.Combine(FullPath, outputPath.Replace('\\', Path.DirectorySeparatorChar), outputFileName));
        }

        private string BuildErrors()
        {
            try
            {
                EnvDTE80.ErrorItems items = ((DTE2)DteObject.DTE).ToolWindows.ErrorList.ErrorItems;
                string errors = string.Empty;
                for (int i = 1; i <= items.Count; i++)
                {
                    EnvDTE80.ErrorItem item = items.Item(i);
                    if (item.ErrorLevel == vsBuildErrorLevel.vsBuildErrorLevelHigh)
                    {
                        errors += string.Format("{0}{1}({2}): {3}", Environment.NewLine, item.FileName, item.Line, item.Description);
                    }
                }
                return errors;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
