/*
 * Runs when the web site project template is created. If the base check passes, it shows a form
 * for choosing related solution projects and records each choice as a template replacement value.
 * It then adds a reference to the chosen business project. Finally, it appends a copy step to the
 * post-build events of the database and web service provider projects, so their built output lands
 * in the new site's Bin folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalrovel.Reegenerator.Wrappers;
using Jalrovel.Reegenerator;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	public class UIWebSite : BaseWizard
	{
		#region IWizard Members

		public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
		{
			if (!base.OnRunStarted(replacementsDictionary))
			{
				return false;
			}

			using UIWebSiteWizardForm form = new UIWebSiteWizardForm(DTE.Solution);

			// Cancelling returns false before anything is recorded or any project is changed.
			if (form.ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			AddProjectToReplacementsDictionary(form.BusinessProject, "business", replacementsDictionary);
			AddProjectToReplacementsDictionary(form.DatabaseProviderProject, "databaseProvider", replacementsDictionary);
			AddProjectToReplacementsDictionary(form.WebServicesSiteProject, "webServicesSite", replacementsDictionary);
			AddProjectToReplacementsDictionary(form.WebServiceProviderProject, "webServiceProvider", replacementsDictionary);

			AddReference(form.BusinessProject);

            // Divert DB and Web Service output
            DivertProjectOutput(replacementsDictionary, form.DatabaseProviderProject);
            DivertProjectOutput(replacementsDictionary, form.WebServiceProviderProject);

			return true;
		}

        private void DivertProjectOutput(Dictionary<string, string> replacementsDictionary, string projectUniqueId)
        {
            Project providerProject = Project.FromUniqueName(DTE.Solution, projectUniqueId);

            string postBuildEvent = providerProject.PostBuildEvent;

            // The newline is added only when an earlier event exists, so the new command goes on
            // its own line without a leading blank line.
            if(postBuildEvent.Length > 0)
            {
                postBuildEvent += Environment.NewLine;
            }

            // Indexing throws KeyNotFoundException if the template supplied no destination
            // directory.
            string destinationDirectory = 
                replacementsDictionary["$destinationdirectory$"];

            string localDestination = Solution.CompressPath(null, destinationDirectory, null, DTE.Solution);

            // $(TargetPath) is expanded at build time to the built assembly, so a destination of X
            // gives copy "built.dll" "X\Bin".
            postBuildEvent += String.Format(
                "copy \"$(TargetPath)\" \"{0}\\Bin\"", localDestination);

            providerProject.PostBuildEvent = postBuildEvent;
        }

		#endregion
	}
}
