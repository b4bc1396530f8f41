// Stand-in for Visual Studio (not a rebuild of it): the Output window (IVsOutputWindow) and its panes; what a pane
// is given is kept and printed on the console.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary> IVsOutputWindow. </summary>
    public class OutputWindow
    {
        private readonly Ide ide;
        private readonly Dictionary<Guid, OutputPane> panes = new Dictionary<Guid, OutputPane>();

        public OutputWindow(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary> Whether pane text is printed on the console as it comes. </summary>
        public bool Echo { get; set; }

        /// <summary> The pane of this name, made on first use. </summary>
        public OutputPane GetPane(string name)
        {
            foreach (OutputPane pane in panes.Values)
            {
                if (pane.Name == name)
                {
                    return pane;
                }
            }
            Guid guid = Guid.NewGuid();
            CreatePane(ref guid, name, 1, 0);
            return panes[guid];
        }

        public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
        {
            OutputPane pane;
            ppPane = panes.TryGetValue(rguidPane, out pane) ? ComProxy.Create<IVsOutputWindowPane>(pane) : null;
            return ppPane == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
        {
            // fInitVisible and fClearWithSolution are ignored in this stub, while in Visual Studio
            // they decide whether the pane starts visible and whether closing the solution clears
            // it.
            if (!panes.ContainsKey(rguidPane))
            {
                panes[rguidPane] = new OutputPane(this, pszPaneName);
            }
            return VSConstants.S_OK;
        }
    }

    /// <summary> IVsOutputWindowPane. </summary>
    public class OutputPane
    {
        private readonly OutputWindow window;
        private readonly StringBuilder text = new StringBuilder();

        public OutputPane(OutputWindow window, string name)
        {
            this.window = window;
            Name = name;
        }

        public string Name { get; private set; }

        public string Text
        {
            get
            {
                lock (text)
                {
                    return text.ToString();
                }
            }
        }

        public bool Activated { get; private set; }

        public int OutputString(string pszOutputString)
        {
            lock (text)
            {
                text.Append(pszOutputString);
            }
            if (window.Echo)
            {
                Console.Write(pszOutputString);
            }
            return VSConstants.S_OK;
        }

        public int OutputStringThreadSafe(string pszOutputString)
        {
            return OutputString(pszOutputString);
        }

        public int Activate()
        {
            // Activate only sets a flag here, while Visual Studio brings the pane to the front of
            // the Output window.
            Activated = true;
            return VSConstants.S_OK;
        }

        public int Hide()
        {
            // Hide only returns S_OK in this stub, unlike Visual Studio, which hides the pane.
            return VSConstants.S_OK;
        }

        public int Clear()
        {
            lock (text)
            {
                text.Clear();
            }
            return VSConstants.S_OK;
        }

        public int GetName(out string pbstrPaneName)
        {
            pbstrPaneName = Name;
            return VSConstants.S_OK;
        }

        public int SetName(string pszPaneName)
        {
            Name = pszPaneName;
            return VSConstants.S_OK;
        }
    }
}
