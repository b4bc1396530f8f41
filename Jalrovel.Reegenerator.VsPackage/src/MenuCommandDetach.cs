/*
 * Adds a Solution Explorer menu command that detaches renderers from a project item. The command
 * appears only when a DirectivesManager built for the item reports DetachPossible, and a click
 * asks a Yes/No/Cancel question before detaching.
 */
using System;
using System.Windows.Forms;
using Jalrovel.Reegenerator.Wrappers;
using Jalrovel.Reegenerator.VsPackage.UI;
using Jalrovel.Reegenerator.Generators.Renderer;

namespace Jalrovel.Reegenerator.VsPackage
{
	class MenuCommandDetach : MenuCommandSolutionExplorerBase
	{
		internal MenuCommandDetach(VsPackage vsPackage) : this(vsPackage, PkgCmdIDList.cmdidDetach, false)
		{
		}

		internal MenuCommandDetach(
			VsPackage vsPackage, PkgCmdIDList commandId,  bool useEnabledState) : base(vsPackage, commandId,true, useEnabledState)
		{
		}

		internal override void OnClick(ProjectItem projectItem, EventArgs args)
		{
			DialogResult result = MessageBox.Show(
				"This will detach all attached renderers from the project item(s).\r\nDo you also want to delete the generated files?",
				 "Reegenerator",
				MessageBoxButtons.YesNoCancel,
				MessageBoxIcon.Question);
			// Cancel returns before any DirectivesManager is created, so nothing is detached.
			if (result == DialogResult.Cancel)
			{
				return;
			}
			DirectivesManager directivesManager = new DirectivesManager(projectItem);
			// Yes detaches and also deletes generated files; No detaches but keeps them.
			directivesManager.Detach(result == DialogResult.Yes);
		}

		internal override bool QueryVisible(Wrappers.ProjectItem projectItem, EventArgs args)
		{
			return new DirectivesManager(projectItem).DetachPossible;

		}
	}
}
