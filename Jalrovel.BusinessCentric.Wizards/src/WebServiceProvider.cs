/*
 * Runs when the web service provider project template is created. If the base check passes, it
 * shows a form for choosing the generator, business and web service implementation projects. It
 * stores them as replacement values and then adds a reference to the business project.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	public class WebServiceProvider : BaseWizard
	{
		#region IWizard Members

		public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
		{
			if (!base.OnRunStarted(replacementsDictionary))
			{
				return false;
			}

			using WebServiceProviderWizardForm form = new WebServiceProviderWizardForm(DTE.Solution);

			// Any result other than OK stops the template run, with nothing recorded.
			if (form.ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			AddProjectToReplacementsDictionary(form.GeneratorProject, "generator", replacementsDictionary);
			AddProjectToReplacementsDictionary(form.BusinessProject, "business", replacementsDictionary);
			AddProjectToReplacementsDictionary(form.WebServiceImplementationProject, "webServiceImplementation", replacementsDictionary);

			AddReference(form.BusinessProject);

			return true;
		}

		#endregion
	}
}
