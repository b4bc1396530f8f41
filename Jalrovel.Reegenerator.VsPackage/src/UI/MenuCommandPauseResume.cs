/*
 * Enables or disables the directives of selected project items, with one instance for each
 * direction. The isEnabled flag picks both the registered command id and whether OnClick calls
 * Enable or Disable on a DirectivesManager built for the item. The base class is given multiple
 * selection, so each selected item is queried and handled on its own.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using Generators.Renderer;
    using Wrappers;

    #endregion

    internal class MenuCommandPauseResume : MenuCommandSolutionExplorerBase
    {
        private readonly bool isEnabled;

        internal MenuCommandPauseResume(VsPackage vsPackage, bool isEnabled)
            : this(vsPackage, isEnabled ? PkgCmdIDList.cmdidEnable : PkgCmdIDList.cmdidDisable, isEnabled, false)
        {
        }

        internal MenuCommandPauseResume(VsPackage vsPackage, PkgCmdIDList commandId, bool isEnabled, bool useEnabledState) : base(vsPackage, commandId, true, useEnabledState)
        {
            this.isEnabled = isEnabled;
        }

        internal override void OnClick(Wrappers.ProjectItem projectItem, EventArgs args)
        {
            var directivesManager = new DirectivesManager(projectItem);
            if (isEnabled)
            {
                directivesManager.Enable();
            }
            else
            {
                directivesManager.Disable();
            }
        }

        internal override bool QueryVisible(Wrappers.ProjectItem projectItem, EventArgs args)
        {
            var directiveManager = new DirectivesManager(projectItem);
            // The Disable command shows only where DisablePossible holds, and the Enable command
            // only where EnablePossible holds.
            return !isEnabled ? directiveManager.DisablePossible : directiveManager.EnablePossible;
        }
    }
}
