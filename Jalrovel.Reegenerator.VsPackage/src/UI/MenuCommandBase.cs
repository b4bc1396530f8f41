/*
 * Wires Visual Studio menu commands to per-command QueryVisible and OnClick overrides through
 * static shell callbacks. AddToVisualStudioAsync must run first. It fetches the menu command
 * service and the DTE automation object, stores the DTE in a field both callbacks read, and
 * registers the command. Status queries turn the command on only when a solution with a non-empty
 * path is open and the subclass agrees. Clicks re-check QueryVisible and show any exception in a
 * message box.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    abstract class MenuCommandBase : OleMenuCommand
    {
        protected internal readonly VsPackage VsPackage;
        /// <summary>
        /// When true, the status result toggles Enabled and leaves Visible untouched; when false,
        /// it toggles Visible.
        /// </summary>
        protected internal readonly bool UseEnabledState;
        /// <summary>
        /// Null until AddToVisualStudioAsync obtains the DTE service.
        /// </summary>
        internal EnvDTE.DTE dte;

        /// <summary>
        /// The callbacks are static, so each one recovers its command instance from the sender
        /// argument.
        /// </summary>
        internal MenuCommandBase(VsPackage vsPackage, PkgCmdIDList commandId, bool useEnabledState = false) : base(OnClick, null, OnBeforeQueryStatus,
            new CommandID(Constants.guidCommandSet, (int)commandId))
        {
            VsPackage = vsPackage;
            UseEnabledState = useEnabledState;
        }

        static void OnBeforeQueryStatus(object sender, EventArgs args)
        {
            var command = sender as MenuCommandBase;
            Debug.Assert(command != null, "Incorrect command type");

            // Starts false, so the command stays off if no solution is open or if any check below
            // throws, including when dte is still null.
            var isVisible = false;
            try
            {
                if (command.dte.Solution != null &&
                    !string.IsNullOrEmpty(command.dte.Solution.FullName))
                {
                    isVisible = command.QueryVisible(command.dte, args);
                }
            }
            catch
            {
                
            }

            if (command.UseEnabledState) 
            {
                command.Enabled = isVisible;
            }
            else
            {
                command.Visible = isVisible;
            }
        }

        static void OnClick(object sender, EventArgs args)
        {
            var command = sender as MenuCommandBase;
            Debug.Assert(command != null, "Incorrect command type");

            if (command == null)
            {
                return;
            }

            try
            {
                // The action runs only if QueryVisible still returns true at click time.
                if (command.QueryVisible(command.dte, args))
                {
                    command.OnClick(command.dte, args);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", 
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        internal abstract bool QueryVisible(EnvDTE.DTE dte, EventArgs args);
        internal abstract void OnClick(EnvDTE.DTE dte, EventArgs args); 

        internal async Task AddToVisualStudioAsync()
        {
            var mcs = await VsPackage.GetServiceAsync<OleMenuCommandService, IMenuCommandService>();
            // If the service is unavailable, the DTE is not fetched and the command is never
            // registered.
            if (mcs != null)
            {
                dte = await VsPackage.GetServiceAsync<EnvDTE.DTE>();
                mcs.AddCommand(this);
            }
        }
    }
}
