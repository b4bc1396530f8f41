/*
 * Adds a menu command that opens the RenderersManager dialog. Visibility and click both go through
 * CanManageRenderers, so the dialog opens only when the open solution has a non-empty path and at
 * least one item is selected.
 */
using System;
using EnvDTE;
using Jalrovel.Reegenerator.Wrappers;
using Jalrovel.Reegenerator.VsPackage.UI;

namespace Jalrovel.Reegenerator.VsPackage
{
	class MenuCommandManageRenderers : MenuCommandBase
	{
		internal MenuCommandManageRenderers(VsPackage vsPackage)
			: this(vsPackage, PkgCmdIDList.cmdidManageRenderers, false)
		{
		}

        internal MenuCommandManageRenderers(VsPackage vsPackage, PkgCmdIDList commandId,  bool useEnabledState)
			: base(vsPackage, commandId, useEnabledState) 
		{
		}

		internal override bool QueryVisible(DTE dte, EventArgs args)
		{
			return CanManageRenderers(dte);
		}
        internal override void OnClick(DTE dte, EventArgs args)
		{
			if (CanManageRenderers(dte))
			{
				RenderersManager frm = new RenderersManager(dte);
				frm.ShowDialog(dte);
			}
		}

		private bool CanManageRenderers(DTE dte)
		{
			// The null check comes first, so FullName is read only when a solution object exists.
			return dte.Solution != null && !string.IsNullOrEmpty(dte.Solution.FullName) &&
                Wrappers.Solution.GetDTESelectedItemsCount(dte) > 0;
		}
	}
}
