/*
 * Sends Trace text to an Output window pane of its own: the constructor gets the output window
 * service through the DTE and finds the pane by a fixed GUID, creating it if missing; Write and
 * WriteLine pass text on with OutputStringThreadSafe.
 */
namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.Diagnostics;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary> Writes trace text to Reegenerator's pane of Visual Studio's Output window. </summary>
    public class OutputPaneTraceListener : TraceListener
    {
        private static readonly Guid PaneGuid = new Guid("B2D4E6A8-0C1E-4F3A-9B5D-7E9F1A3C5D70");
        private readonly IVsOutputWindowPane pane;

        public OutputPaneTraceListener(EnvDTE.DTE dte)
        {
            var window = Services.Get<IVsOutputWindow>(dte, typeof(SVsOutputWindow));
            Guid guid = PaneGuid;
            // A nonzero HRESULT or a null pane means the pane doesn't exist yet.
            if (window.GetPane(ref guid, out pane) != 0 || pane == null)
            {
                window.CreatePane(ref guid, "Reegenerator", 1, 1);
                window.GetPane(ref guid, out pane);
            }
        }

        public override void Write(string message)
        {
            pane.OutputStringThreadSafe(message);
        }

        public override void WriteLine(string message)
        {
            pane.OutputStringThreadSafe(message + Environment.NewLine);
        }
    }
}
