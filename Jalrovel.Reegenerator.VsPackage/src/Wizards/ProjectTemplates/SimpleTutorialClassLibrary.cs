/*
 * Project-template wizard that stores the template's replacement dictionary when a run starts,
 * then, after the base finishing work, opens a tutorial dialog for a solution path built from it.
 */
namespace Jalrovel.Reegenerator.VsPackage.Wizards.ProjectTemplates
{
    using System.Collections.Generic;
    using System.IO;
    using Jalrovel.Reegenerator.VsPackage;
    using Jalrovel.Reegenerator.VsPackage.Wizards;
    using Jalrovel.Reegenerator.Wizards;

    public class SimpleTutorialClassLibrary : BaseWizard
    {
        /// <summary>
        /// Set by OnRunStarted and read by RunFinished, so RunFinished relies on OnRunStarted
        /// having run first.
        /// </summary>
        private Dictionary<string, string> replacementsDictionary;

        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            this.replacementsDictionary = replacementsDictionary;
            return true;
        }

        public override void RunFinished()
        {
            base.RunFinished();
            SaveAndReloadSolution(this.replacementsDictionary);
        }

        /// <summary>
        /// Both keys must exist, or the indexer throws KeyNotFoundException; directory C:\Work and
        /// project Demo give C:\Work\Demo.sln.
        /// </summary>
        private void SaveAndReloadSolution(Dictionary<string, string> replacementsDictionary)
        {
            // The tutorial window's first step saves the solution under this path and reloads it.
            string solutionPath = Path.Combine(replacementsDictionary["$solutiondirectory$"], replacementsDictionary["$projectname$"] + ".sln");
            new SimpleTutorialWindow(DTE, solutionPath).ShowDialog(DTE);
        }
    }
}
