/*
 * Wizard for a web-service implementation project that asks for a generator project and a business
 * project, puts both into the template's replacement tokens, and adds a reference to the business
 * project.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    public class WebServiceImplementation : BaseWizard
    {
        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            if(!base.OnRunStarted(replacementsDictionary))
            {
                return false;
            }
            using WebServiceImplementationWizardForm wizardForm = new WebServiceImplementationWizardForm(DTE.Solution);
            // A cancelled dialog returns false, so none of the tokens or the reference are added.
            if (wizardForm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            AddProjectToReplacementsDictionary(wizardForm.GeneratorProject, "generator", replacementsDictionary);
            AddProjectToReplacementsDictionary(wizardForm.BusinessProject, "business", replacementsDictionary);
            AddReference(wizardForm.BusinessProject);
            return true;
        }
    }
}
