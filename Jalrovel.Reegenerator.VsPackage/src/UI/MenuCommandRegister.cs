namespace Jalrovel.Reegenerator.VsPackage.UI
{
	using System;
	using System.ComponentModel.Design;

	using Jalrovel.Reegenerator.Wizards.Register;
	using Jalrovel.Reegenerator.VsPackage;

	using Microsoft.VisualStudio.Shell;

	/// <summary>
	/// Registers the menu command with visual studio
	/// </summary>
	internal class MenuCommandRegister : OleMenuCommand
	{
		internal readonly VsPackage VsPackage;

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuCommandRegister"/> class.
		/// </summary>
		/// <param name="vsPackage">The vs package.</param>
		/// <param name="commandId">The command id.</param>
		internal MenuCommandRegister(VsPackage vsPackage, CommandID commandId)
			: base(OnClick, null, OnBeforeQueryStatus, commandId)
		{
			this.VsPackage = vsPackage;
		}

		/// <summary>
		/// Called when [click].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private static void OnClick(object sender, EventArgs args)
		{
            // Shown modally, so the shell waits until the dialog closes.
            Register regiterForm = new Register();
            regiterForm.ShowDialog();
		}

		/// <summary>
		/// Called when [before query status].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private static void OnBeforeQueryStatus(object sender, EventArgs args)
		{
			// The cast holds only because this handler is passed to the base constructor of this
			// class alone, so the sender is always a MenuCommandRegister.
			MenuCommandRegister myMenuCommand = (MenuCommandRegister)sender;
            // Runs each time the shell queries status, so the command stays hidden on every query
            // and can be reached only by invoking its id directly.
            myMenuCommand.Visible = false;
		}

		/// <summary>
		/// Adds the specified visual studio service provider.
		/// </summary>
		/// <param name="vsPackage">The vs package.</param>
		internal static void Add(VsPackage vsPackage)
		{
			// Add command to the menu:
			// - define the internal ID of the command,
			// - define the event that will be raised when the user selects the command in the menu,
			// - define the event that will be raised before it is displayed,
			// - add the command to the menu (OleMenuCommandService object).
			var oleMenuCommandService = vsPackage.GetService<OleMenuCommandService, IMenuCommandService>();

			// No command service means there is nowhere to register, so the command is silently
			// not added rather than failing package load.
			if (oleMenuCommandService == null)
			{
				return;
			}

			// Id 304 within the package command set must match the id declared for this command in
			// the command table.
			var cmdId = new CommandID(Constants.guidCommandSet, 304);
            oleMenuCommandService.AddCommand(new MenuCommandRegister(vsPackage, cmdId));
		}
	}
}
