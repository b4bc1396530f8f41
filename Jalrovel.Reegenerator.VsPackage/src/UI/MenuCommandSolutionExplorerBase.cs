/*
 * Adapts the DTE-level visibility and click calls to per-item calls for Solution Explorer
 * selections. Both paths accept the selection only when its count fits MultipleSelection and skip
 * selected entries with no ProjectItem. They wrap the rest and ignore any item that
 * Wrappers.ProjectItem.FromPath cannot find in the solution again. Subclasses implement the two
 * abstract per-item methods.
 */
namespace Jalrovel.Reegenerator.VsPackage.UI
{
    #region Usings

    using System;
    using System.Linq;
    using EnvDTE;
    using Generators;

    #endregion

    internal abstract class MenuCommandSolutionExplorerBase : MenuCommandBase
    {
        /// <summary>
        /// True lets any positive number of selected items through; false requires exactly one.
        /// </summary>
        protected internal readonly bool MultipleSelection;

        internal MenuCommandSolutionExplorerBase(VsPackage vsPackage, PkgCmdIDList commandId, bool multipleSelection) : this(vsPackage, commandId, multipleSelection, false)
        {
        }

        internal MenuCommandSolutionExplorerBase(VsPackage vsPackage, PkgCmdIDList commandId, bool multipleSelection, bool useEnabledState = false)
            : base(vsPackage, commandId, useEnabledState)
        {
            MultipleSelection = multipleSelection;
        }

        internal abstract void OnClick(Wrappers.ProjectItem projectItem, EventArgs args);

        internal abstract bool QueryVisible(Wrappers.ProjectItem projectItem, EventArgs args);

        internal override void OnClick(DTE dte, EventArgs args)
        {
            var selectedItemsCount = dte.SelectedItems.Count;
            if ((MultipleSelection && selectedItemsCount > 0)
                || (!MultipleSelection && selectedItemsCount == 1))
            {
                foreach (var projectItem in dte.SelectedItems.OfType<SelectedItem>()
                    .Where(si => si.ProjectItem != null)
                    .Select(si => Wrappers.ProjectItem.FromProjectItem(si.ProjectItem)))
                {
                    // Each item is checked again with the per-item QueryVisible, so a click acts
                    // only on the items the subclass accepts and skips the others.
                    if (Wrappers.ProjectItem.FromPath(dte.Solution, projectItem.FullPath) != null && QueryVisible(projectItem, args))
                    {
                        OnClick(projectItem, args);
                    }
                }
            }
        }

        internal override bool QueryVisible(DTE dte, EventArgs args)
        {
            var visible = false;
            var selectedItemsCount = dte.SelectedItems.Count;
            // Visible only if at least one resolvable item passes and none fails. With three items
            // where two pass and one fails, the result is false, and with no resolvable items it
            // stays false.
            if ((MultipleSelection && selectedItemsCount > 0)
                || (!MultipleSelection && selectedItemsCount == 1))
            {
                foreach (var projectItem in dte.SelectedItems.OfType<SelectedItem>()
                    .Where(si => si.ProjectItem != null)
                    .Select(si => Wrappers.ProjectItem.FromProjectItem(si.ProjectItem)))
                {
                    if (Wrappers.ProjectItem.FromPath(dte.Solution, projectItem.FullPath) != null)
                    {
                        if (QueryVisible(projectItem, args))
                        {
                            visible = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return visible;
        }
    }
}
