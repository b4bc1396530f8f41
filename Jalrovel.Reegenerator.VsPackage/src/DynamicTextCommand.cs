using Microsoft.VisualStudio;
using System;
using System.ComponentModel.Design;

namespace Jalrovel.Reegenerator.VsPackage
{
    #region DynamicTextCommand

    /// <summary>
    /// An OleMenuCommand that provides supports for uppdating the text from the updated event.  Since
    /// setting the text is likely to be expensive, only do this in the BeforeQueryStatus callback.
    /// </summary>
    internal class DynamicTextCommand : Microsoft.VisualStudio.Shell.OleMenuCommand
    {
        /// <summary>
        /// Counts invocations only; the text shown is not derived from it.
        /// </summary>
        int clickCount;

        private static void ClickCallback(object sender, EventArgs args)
        {
            // The callback is static and passed to the base constructor, so the instance arrives
            // through sender.
            DynamicTextCommand command = sender as DynamicTextCommand;
            if (command != null)
            {
                command.clickCount++;
            }
            return;
        }

        public DynamicTextCommand(CommandID id, string text)
            : base(ClickCallback, id, text)
        {
            return;
        }

        /// <summary>
        /// This text can be updated for every BeforeQueryStatus event
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
    }

    #endregion
}
