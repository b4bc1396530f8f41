/*
 * Wires up the items produced by an item template. Each generated .rgt file gets the
 * "RgenTemplate" custom tool and build action None. Any other generated item is kept as the
 * code-behind. When the run finishes, that code-behind file is added under the .rgt item so it
 * nests beneath it.
 */
using Jalrovel.Reegenerator.Wrappers;

namespace Jalrovel.Reegenerator.VsPackage.Wizards.ItemTemplates
{
    public class Template : BaseItemWizard
    {
        private ProjectItem _rgtProjectItem;
        private ProjectItem _codeBehindProjectItem;

        public override void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem)
        {
            var projectItemW = ProjectItem.FromProjectItem(projectItem);

            if (projectItemW.Extension.ExtensionEquivalent(".rgt"))
            {
                projectItemW.CustomTool = "RgenTemplate";
                projectItemW.BuildAction = VSLangProj.prjBuildAction.prjBuildActionNone;
                this._rgtProjectItem = projectItemW;
            }
            else
            {
                // If several non-.rgt items are generated, only the last one is kept as the
                // code-behind.
                this._codeBehindProjectItem = projectItemW;
            }
        }

        public override void RunFinished()
        {
            // This needs both items to have been generated first. AddFromFile on the .rgt item's
            // ProjectItems makes the code-behind a child of the template.
            this._rgtProjectItem.DteObject.ProjectItems.AddFromFile(this._codeBehindProjectItem.FullPath);
        }
    }
}
