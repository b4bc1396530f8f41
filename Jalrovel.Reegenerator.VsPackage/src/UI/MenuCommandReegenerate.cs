/*
 * Menu command that opens the BulkRender dialog for the current solution. Add registers it with
 * the package's command service. Before each display, OnBeforeQueryStatus shows it only for a
 * saved solution with selected items, and OnClick passes the DTE solution to the dialog.
 */
using System;
using System.ComponentModel.Design;

using Microsoft.VisualStudio.Shell;

using Jalrovel.Reegenerator.Wrappers;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	class MenuCommandReegenerate : OleMenuCommand
	{
		internal readonly VsPackage VsPackage;

		internal MenuCommandReegenerate(VsPackage vsPackage, CommandID commandId)
			: base(OnClick, null, OnBeforeQueryStatus, commandId)
		{
			VsPackage = vsPackage;
		}

		private static void OnClick(object sender, EventArgs args)
		{
			MenuCommandReegenerate command = (MenuCommandReegenerate)sender;
			EnvDTE.DTE dte = command.VsPackage.GetService<EnvDTE.DTE>();
			// A closed or unsaved solution has no full name, so no dialog is opened.
			if (dte.Solution == null || String.IsNullOrEmpty(dte.Solution.FullName)) {
				return;
			}

			BulkRender bulkRender = new BulkRender
			{
				Solution = dte.Solution,
			};
			bulkRender.ShowDialog();
		}

		private static void OnBeforeQueryStatus(object sender, EventArgs args)
		{
			MenuCommandReegenerate command = (MenuCommandReegenerate)sender;
			bool visible = false;
			// Any exception while querying the IDE leaves the command hidden.
			try {
				EnvDTE.DTE dte = command.VsPackage.GetService<EnvDTE.DTE>();
				visible = (dte.Solution != null)
					&& !String.IsNullOrEmpty(dte.Solution.FullName)
					&& (Solution.GetDTESelectedItemsCount(dte) > 0);
			}
			catch {
			}
			command.Visible = visible;
		}

		internal static void Add(VsPackage vsPackage)
		{
			OleMenuCommandService commandService = vsPackage.GetService<OleMenuCommandService, IMenuCommandService>();
			if (commandService == null) {
				// Without the command service, the command is not registered at all.
				return;
			}
			commandService.AddCommand(new MenuCommandReegenerate(vsPackage, new CommandID(Constants.guidCommandSet, 256)));
		}
	}
}
