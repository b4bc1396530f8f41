/*
 * Sets up a web services site project from a wizard: the user picks the business, web service
 * implementation and database provider projects in a form, and those choices go into the template
 * replacements. The database provider project then gets a post-build step that copies its build
 * output into the new site's Bin folder.
 */
namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Jalrovel.Reegenerator.Wrappers;

    /// <summary>
    /// WebServicesSite class that derives from BaseWizard to create
    /// a WebServicesSite project that can be picked by the user.
    /// </summary>
    public class WebServicesSite : BaseWizard
    {
        #region Overridden methods

        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            // First call the method in the base class to initialize the
            // base Wizard class.
            if (!base.OnRunStarted(replacementsDictionary))
            {
                return false;
            }

            // The form is built from the current solution; any dialog result other than OK aborts
            // the wizard by returning false.
            using var form = new WebServicesSiteWizardForm(DTE.Solution);
            if (form.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            AddProjectToReplacementsDictionary(
                form.BusinessProject, "business", replacementsDictionary);

            AddProjectToReplacementsDictionary(
                form.WebServiceImplementationProject, "webServiceImplementation", replacementsDictionary);

            AddProjectToReplacementsDictionary(
                form.DatabaseProviderProject, "databaseProvider", replacementsDictionary);

            // Only these two projects get references; the database provider reaches the site
            // through the post-build copy instead.
            AddReference(form.BusinessProject);
            AddReference(form.WebServiceImplementationProject);

            Project databaseProviderProject = Project.FromUniqueName(DTE.Solution, form.DatabaseProviderProject);

            string postBuildEvent = databaseProviderProject.PostBuildEvent;
            // A newline is added only after an existing event, so an empty event gets just the
            // copy command.
            if (postBuildEvent.Length > 0)
            {
                postBuildEvent += System.Environment.NewLine;
            }

            var destinationDirectory = replacementsDictionary["$destinationdirectory$"];
            var compressedProjectPath = Solution.CompressPath(null, destinationDirectory, null, DTE.Solution);

            // $(TargetPath) is expanded by MSBuild at build time, while the destination is fixed
            // now from the compressed destination directory.
            postBuildEvent += string.Format("copy \"$(TargetPath)\" \"{0}\\Bin\"", compressedProjectPath);

            databaseProviderProject.PostBuildEvent = postBuildEvent;

            return true;
        }

        #endregion
    }
}
