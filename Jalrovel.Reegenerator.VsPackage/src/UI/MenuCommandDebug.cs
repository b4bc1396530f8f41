/*
 * Sets up and starts a debug session for the one selected Reegenerator project. Both the
 * visibility query and the click go through GetProject, so the command shows and acts only when
 * exactly one item is selected and its project passes IsReegeneratorProject. On click it finds or
 * creates a solution configuration named Reegenerator and makes the selected project the only one
 * built and the startup project. It then activates that configuration, points the project's active
 * configuration at the running IDE with the solution as argument, and starts debugging.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using System.Linq;
    using EnvDTE;
    using Wrappers;

    #endregion

    internal class MenuCommandDebug : MenuCommandBase
    {
        internal MenuCommandDebug(VsPackage vsPackage)
            : this(vsPackage, PkgCmdIDList.cmdidDebug, false)
        {
        }

        internal MenuCommandDebug(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) : base(vsPackage, commandId, useEnabledState)
        {
        }

        internal override bool QueryVisible(DTE dte, EventArgs args)
        {
            return GetProject(dte) != null;
        }

        internal override void OnClick(DTE dte, EventArgs args)
        {
            var project = GetProject(dte);
            if (project == null)
            {
                return;
            }

            // Names are compared with EqualsCI, so an existing configuration spelled in any letter
            // case is reused and no second one is added.
            var solutionConfiguration =
                project.Solution.SolutionBuild.SolutionConfigurations.OfType<SolutionConfiguration>()
                .FirstOrDefault(sc => sc.Name.EqualsCI("Reegenerator"));
            if (solutionConfiguration == null)
            {
                Wrappers.Solution.CheckOut(project.Solution, project.Solution.FullName);
                var debugConfiguration =
                    project.Solution.SolutionBuild.SolutionConfigurations.OfType<SolutionConfiguration>()
                        .FirstOrDefault(sc => sc.Name.EqualsCI("Debug"));
                // When Debug exists, the new configuration copies it and propagates project
                // configurations. Otherwise the base name is null and propagate is false.
                solutionConfiguration = project.Solution.SolutionBuild.SolutionConfigurations.Add(
                    "Reegenerator",
                    debugConfiguration == null ? null : debugConfiguration.Name,
                    debugConfiguration != null);
            }

            foreach (SolutionContext solutionContext in solutionConfiguration.SolutionContexts)
            {
                // Only the selected project's context gets ShouldBuild true, and every other
                // project in this configuration is switched off. project.CheckOut runs only before
                // an actual change.
                var shouldBuild = solutionContext.ProjectName == project.UniqueName;
                if (solutionContext.ShouldBuild != shouldBuild)
                {
                    project.CheckOut();
                    solutionContext.ShouldBuild = shouldBuild;
                }
            }

            Wrappers.Solution.CheckOut(project.Solution, project.Solution.FullName);
            project.Solution.SolutionBuild.StartupProjects = project.UniqueName;

            solutionConfiguration.Activate();

            // These properties are read after Activate, so they come from the project
            // configuration active under the newly activated solution configuration. An exception
            // on one property is caught, and the loop moves on to the next one.
            foreach (Property property in project.DteObject.ConfigurationManager.ActiveConfiguration.Properties)
            {
                try
                {
                    // Check start program
                    if (property.Name.EqualsCI("StartProgram"))
                    {
                        var oldValue = (string)property.Value;
                        // DTE.FullName is the path of the running IDE executable, so debugging
                        // launches that program.
                        var newValue = project.DteObject.DTE.FullName;
                        if (!oldValue.EqualsCI(newValue))
                        {
                            project.CheckOut();
                            property.Value = newValue;
                        }
                    }

                    // Check solution path
                    if (property.Name.EqualsCI("StartArguments"))
                    {
                        var oldValue = (string)property.Value;
                        // The quotes keep a solution path that contains spaces together as one
                        // argument.
                        var newValue = string.Format("\"{0}\"", project.Solution.FullName);
                        if (!oldValue.EqualsCI(newValue))
                        {
                            project.CheckOut();
                            property.Value = newValue;
                        }
                    }

                    // Check start action
                    if (property.Name.EqualsCI("StartAction"))
                    {
                        var oldValue = (int)property.Value;
                        var newValue = 1; // program
                        if (oldValue != newValue)
                        {
                            project.CheckOut();
                            property.Value = newValue;
                        }
                    }
                }
                catch
                {
                }
            }

            project.Solution.SolutionBuild.Debug();
        }

        /// <summary>
        /// Returns null unless exactly one item is selected; SelectedItems is indexed from 1.
        /// </summary>
        private Wrappers.Project GetProject(DTE dte)
        {
            if (dte.SelectedItems.Count == 1)
            {
                var project = Wrappers.Project.FromProject(dte.SelectedItems.Item(1).Project);
                if (project.IsReegeneratorProject)
                {
                    return project;
                }
            }

            return null;
        }
    }
}
