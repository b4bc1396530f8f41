/*
 * Collects project choices before a template expands. Once the base step succeeds, a modal form
 * over the current solution supplies the generator and business projects; these go into the
 * replacements under "generator" and "business", and a reference to the business project is added.
 */
using System.Collections.Generic;
using Jalrovel.BusinessCentric.Wizards.ProjectTemplates;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    public class WcfImplementation : BaseWizard
    {
        #region Wizard methods

        public override bool OnRunStarted( Dictionary<string, string> replacementsDictionary )
        {
            if ( !base.OnRunStarted( replacementsDictionary ) )
                return false;

            using WcfImplementationWizardForm form = new WcfImplementationWizardForm( DTE.Solution );

            // Cancelling the dialog stops the run before the dictionary changes.
            if ( form.ShowDialog() != DialogResult.OK )
                return false;

            AddProjectToReplacementsDictionary( form.GeneratorProject, "generator", replacementsDictionary );
            AddProjectToReplacementsDictionary( form.BusinessProject, "business", replacementsDictionary );

            AddReference( form.BusinessProject );
            
            return true;
        }

        #endregion


    }
}
