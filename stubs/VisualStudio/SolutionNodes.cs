// Stand-in for Visual Studio (not a rebuild of it): EnvDTE's Solution, SolutionBuild and solution configurations
// over the stand-in's solution model.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using EnvDTE;

    /// <summary> EnvDTE.Solution / Solution2. </summary>
    public partial class SolutionNode
    {
        private readonly Ide ide;

        public SolutionNode(Ide ide)
        {
            this.ide = ide;
        }

        private SolutionModel Model
        {
            get { return ide.Model; }
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public DTE Parent
        {
            get { return ide.Dte; }
        }

        public string FullName
        {
            get { return Model.FullName; }
        }

        public string FileName
        {
            get { return Model.FullName; }
        }

        /// <summary>
        /// Always true in this stub, whereas Visual Studio's Solution.IsOpen is false while no
        /// solution is open.
        /// </summary>
        public bool IsOpen
        {
            get { return true; }
        }

        /// <summary>
        /// Always reports saved and ignores assignment, whereas Visual Studio tracks unsaved
        /// changes to the solution.
        /// </summary>
        public bool Saved
        {
            get { return true; }
            set { }
        }

        public Projects Projects
        {
            get { return ComProxy.Create<Projects>(new CollectionNode<Project>(ide, this, () => Model.Projects.Select(p => ide.GetProject(p)), p => p.Name)); }
        }

        public int Count
        {
            get { return Model.Projects.Count; }
        }

        public Project Item(object index)
        {
            return Projects.Item(index);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Projects.GetEnumerator();
        }

        public SolutionBuild SolutionBuild
        {
            get { return ide.Facade(Model.Configurations, () => ComProxy.Create<SolutionBuild>(new SolutionBuildNode(ide))); }
        }

        public ProjectItem FindProjectItem(string FileName)
        {
            ItemModel item = Model.FindItem(FileName);
            return item == null ? null : ide.GetProjectItem(item);
        }

        /// <summary>
        /// Exclusive is ignored, so the project always joins the current solution, whereas Visual
        /// Studio first closes the current solution when Exclusive is true.
        /// </summary>
        public Project AddFromFile(string FileName, bool Exclusive)
        {
            return ide.GetProject(Model.AddProject(FileName));
        }

        /// <summary>
        /// The given file name is ignored and the solution is saved where it already is, unlike
        /// Visual Studio, which saves it under the new name.
        /// </summary>
        public void SaveAs(string FileName)
        {
            Model.Save();
        }
    }

    /// <summary> EnvDTE.SolutionBuild: builds projects with the stand-in's builder. </summary>
    public class SolutionBuildNode
    {
        private readonly Ide ide;

        public SolutionBuildNode(Ide ide)
        {
            this.ide = ide;
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        /// <summary> The number of projects that failed in the last build. </summary>
        public int LastBuildInfo { get; private set; }

        /// <summary>
        /// Always done in this stub, since its builds run to the end before returning, whereas
        /// Visual Studio also reports not started and in progress.
        /// </summary>
        public vsBuildState BuildState
        {
            get { return vsBuildState.vsBuildStateDone; }
        }

        public object StartupProjects { get; set; }

        /// <summary> Set by Debug(): what a debugging session would start. </summary>
        public string DebugStarted { get; private set; }

        public SolutionConfiguration ActiveConfiguration
        {
            get { return Configuration(ide.Model.ActiveConfiguration); }
        }

        internal SolutionConfiguration Configuration(string name)
        {
            return ide.Facade(name + "|configuration", () => ComProxy.Create<SolutionConfiguration>(new SolutionConfigurationNode(ide, name)));
        }

        public SolutionConfigurations SolutionConfigurations
        {
            get { return ComProxy.Create<SolutionConfigurations>(new SolutionConfigurationsNode(ide, this)); }
        }

        /// <summary>
        /// WaitForBuildToFinish is ignored because the build always runs synchronously, and the
        /// platform part of a name such as Debug|Any CPU is dropped, whereas Visual Studio builds
        /// for that platform.
        /// </summary>
        public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish)
        {
            ProjectModel project = ide.Model.FindProject(ProjectUniqueName);
            if (project == null)
            {
                throw new ArgumentException(string.Format("The solution has no project {0}.", ProjectUniqueName));
            }
            string configuration = SolutionConfiguration.Split('|')[0];
            ide.EventsTarget.RaiseBuildBegin(vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionBuild);
            LastBuildInfo = new Builder(ide, configuration).Build(project) ? 0 : 1;
        }

        public void Build(bool WaitForBuildToFinish)
        {
            ide.EventsTarget.RaiseBuildBegin(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            var builder = new Builder(ide, ide.Model.ActiveConfiguration);
            LastBuildInfo = ide.Model.Projects
                .Where(p => !ide.Model.NotBuilt.Contains(ide.Model.ActiveConfiguration + "|" + p.UniqueName))
                .Count(p => !builder.Build(p));
        }

        /// <summary> Builds, then starts debugging: the stand-in has no debugger, so it records and prints what would start. </summary>
        public void Debug()
        {
            Build(true);
            if (LastBuildInfo != 0)
            {
                return;
            }
            string startup = StartupProjects is Array ? (string)((Array)StartupProjects).GetValue(0) : (string)StartupProjects;
            ProjectModel project = ide.Model.FindProject(startup) ?? ide.Model.Projects.First();
            string configuration = ide.Model.ActiveConfiguration;
            DebugStarted = string.Format("{0} {1}", project.GetProperty("StartProgram", configuration), project.GetProperty("StartArguments", configuration)).Trim();
            ide.Output.GetPane("Debug").OutputString("Debugging " + project.Name + ": " + DebugStarted + Environment.NewLine);
        }
    }

    /// <summary> EnvDTE.SolutionConfigurations. </summary>
    public class SolutionConfigurationsNode : CollectionNode<SolutionConfiguration>
    {
        private readonly Ide ide;

        public SolutionConfigurationsNode(Ide ide, SolutionBuildNode build)
            : base(ide, build, () => ide.Model.Configurations.Select(c => build.Configuration(c)), c => c.Name)
        {
            this.ide = ide;
        }

        /// <summary> Adds a configuration copied from an existing one, in the solution and (propagated) in its projects. </summary>
        public SolutionConfiguration Add(string NewName, string ExistingName, bool Propagate)
        {
            if (ide.Model.Configurations.Contains(NewName))
            {
                throw new ArgumentException(string.Format("The configuration {0} exists.", NewName));
            }
            ide.Model.Configurations.Add(NewName);
            foreach (string notBuilt in ide.Model.NotBuilt.Where(n => n.StartsWith(ExistingName + "|")).ToList())
            {
                ide.Model.NotBuilt.Add(NewName + notBuilt.Substring(ExistingName.Length));
            }
            if (Propagate)
            {
                foreach (ProjectModel project in ide.Model.Projects)
                {
                    project.AddConfiguration(NewName, ExistingName);
                }
            }
            ide.Model.Save();
            return Item(NewName);
        }
    }

    /// <summary> EnvDTE.SolutionConfiguration. </summary>
    public class SolutionConfigurationNode
    {
        private readonly Ide ide;

        public SolutionConfigurationNode(Ide ide, string name)
        {
            this.ide = ide;
            Name = name;
        }

        public string Name { get; private set; }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public SolutionContexts SolutionContexts
        {
            get
            {
                return ComProxy.Create<SolutionContexts>(new CollectionNode<SolutionContext>(ide, this,
                    () => ide.Model.Projects.Select(p => ComProxy.Create<SolutionContext>(new SolutionContextNode(ide, Name, p))), c => c.ProjectName));
            }
        }

        public void Activate()
        {
            ide.Model.ActiveConfiguration = Name;
        }
    }

    /// <summary> EnvDTE.SolutionContext: whether a project builds in a solution configuration. </summary>
    public class SolutionContextNode
    {
        private readonly Ide ide;
        private readonly string configuration;
        private readonly ProjectModel project;

        public SolutionContextNode(Ide ide, string configuration, ProjectModel project)
        {
            this.ide = ide;
            this.configuration = configuration;
            this.project = project;
        }

        public string ProjectName
        {
            get { return project.UniqueName; }
        }

        /// <summary>
        /// The setter ignores its value in this stub, whereas Visual Studio changes which project
        /// configuration this solution configuration builds.
        /// </summary>
        public string ConfigurationName
        {
            get { return project.Configurations.Contains(configuration) ? configuration : "Debug"; }
            set { }
        }

        /// <summary>
        /// Fixed in this stub, whereas Visual Studio gives the project platform that this solution
        /// configuration maps.
        /// </summary>
        public string PlatformName
        {
            get { return "Any CPU"; }
        }

        public bool ShouldBuild
        {
            get { return !ide.Model.NotBuilt.Contains(configuration + "|" + project.UniqueName); }
            set
            {
                if (value)
                {
                    ide.Model.NotBuilt.Remove(configuration + "|" + project.UniqueName);
                }
                else
                {
                    ide.Model.NotBuilt.Add(configuration + "|" + project.UniqueName);
                }
                ide.Model.Save();
            }
        }

        public bool ShouldDeploy { get; set; }
    }
}
