/*
 * Offers to upgrade a Reegenerator project whose ReegeneratorReferenceVersion differs from
 * Constants.CurrentVersion. GetProject decides both visibility and the click target, so the
 * command appears and acts only when exactly one item is selected. The click calls
 * ConfigureAsRendererLibrary on that project.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using EnvDTE;
    using Wrappers;

    #endregion

    internal class MenuCommandUpgrade : MenuCommandBase
    {
        internal MenuCommandUpgrade(VsPackage vsPackage)
            : this(vsPackage, PkgCmdIDList.cmdidUpgrade, false)
        {
        }

        internal MenuCommandUpgrade(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState) : base(vsPackage, commandId, useEnabledState)
        {
        }

        internal override bool QueryVisible(DTE dte, EventArgs args)
        {
            return GetProject(dte) != null;
        }

        internal override void OnClick(DTE dte, EventArgs args)
        {
            // The project is looked up again at click time, so a project that no longer qualifies
            // makes the click do nothing.
            var project = GetProject(dte);
            if (project != null)
            {
                project.ConfigureAsRendererLibrary();
            }
        }

        private Wrappers.Project GetProject(DTE dte)
        {
            if (dte.SelectedItems.Count == 1)
            {
                var project = Wrappers.Project.FromProject(dte.SelectedItems.Item(1).Project);
                if (project.IsReegeneratorProject && project.ReegeneratorReferenceVersion != global::Jalrovel.Reegenerator.Constants.CurrentVersion)
                {
                    return project;
                }
            }

            return null;
        }
    }
}
