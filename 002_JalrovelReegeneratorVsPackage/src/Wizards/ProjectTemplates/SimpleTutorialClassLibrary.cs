namespace Jalrovel.Reegenerator.VsPackage.Wizards.ProjectTemplates
{
    using System.Collections.Generic;
    using Jalrovel.Reegenerator.VsPackage;
    using Jalrovel.Reegenerator.VsPackage.Wizards;

    public class SimpleTutorialClassLibrary : BaseWizard
    {
        private Dictionary<string, string> replacementsDictionary;

        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            // The dictionary reference is kept as given, so later edits to it by this wizard or
            // the template engine are seen through the same object.
            this.replacementsDictionary = replacementsDictionary;
            // Returning true lets project creation continue.
            return true;
        }

        public override void RunFinished()
        {
            base.RunFinished();
        }

        private void SaveAndReloadSolution(Dictionary<string, string> replacementsDictionary)
        {
        }
    }
}
