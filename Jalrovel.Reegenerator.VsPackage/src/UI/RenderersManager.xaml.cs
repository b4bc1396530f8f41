/*
 * Code-behind for the renderers manager window, which forwards the user's choices to a
 * RenderersManagerModel built from the DTE object. The constructor registers the model's trace
 * listener, and the window removes it again when it closes. When the tree view loads, the current
 * selection is read through COM and turned into a list of hierarchy paths, the COM references are
 * released, and the model is loaded with those paths on a thread-pool thread. Each action button
 * clears the trace text and passes one Action value to the model; Detach first asks whether
 * generated files should also be deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalrovel.Reegenerator;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using System.Threading;
using Jalrovel.Reegenerator.Wrappers;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextTemplating.VSHost;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Interaction logic for RenderersManager.xaml
    /// </summary>
    internal partial class RenderersManager : WpfFormBase
    {
        public RenderersManagerModel Model { get; private set; }

        internal RenderersManager(EnvDTE.DTE dte)
        {
            this.Model = new UI.RenderersManagerModel(dte);
            
            InitializeComponent();
                        
            Trace.Add(this.Model.TraceListener);
            // Removing the listener on Closed means it stays registered only while this window
            // exists.
            this.Closed += (sender, e) => Trace.Remove(this.Model.TraceListener);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DisableMinimize comes from the WpfFormBase base class.
            DisableMinimize();
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr selectionPointer = IntPtr.Zero;
            VSITEMSELECTION[] selectedHierarchyItems = null;
            List<string> selectedItems = null;
            try
            {
                // The call fills both ref arguments: selectionPointer for a single selected
                // hierarchy, and one VSITEMSELECTION per selected item.
                Solution.GetDTESelectedItems(this.Model.Dte, ref selectionPointer, ref selectedHierarchyItems);

                IVsHierarchy singleHierarchy = null;
                if (selectionPointer != IntPtr.Zero)
                {
                    // A non-zero pointer is wrapped as an IVsHierarchy so that items without their
                    // own pHier can use it.
                    singleHierarchy = (IVsHierarchy)Marshal.GetObjectForIUnknown(selectionPointer);
                }

                // An entry with a null pHier falls back to singleHierarchy; each entry becomes a
                // path string for the model.
                selectedItems = selectedHierarchyItems.Select(s => Solution.GetHierarchyPath(s.pHier ?? singleHierarchy, s.itemid)).ToList();
            }
            finally
            {
                if (selectionPointer != IntPtr.Zero)
                {
                    // The finally block releases COM references even if building the paths throws.
                    Marshal.Release(selectionPointer);
                }

                if (selectedHierarchyItems != null)
                {
                    foreach (VSITEMSELECTION s in selectedHierarchyItems)
                    {
                        if (s.pHier != null)
                        {
                            Marshal.ReleaseComObject(s.pHier);
                        }
                    }
                }
            }

            // The paths are copied into a local list before the COM objects are released, and
            // loading runs on a thread-pool thread rather than the UI thread.
            ThreadPool.QueueUserWorkItem(a =>
            {
                this.Model.Load(selectedItems);
            });
        }

        private void CheckBox_StateChanged(object sender, RoutedEventArgs e)
        {
        }

        private void ExecuteAction(RenderersManagerModel.Action action, object context = null)
        {
            // Clearing the text first makes the log show only the output of the action about to
            // run.
            this.Model.TraceLoggerText = null;
            this.Model.ExecuteAction(action, context);
        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
            ExecuteAction(RenderersManagerModel.Action.Run);
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            ExecuteAction(RenderersManagerModel.Action.Enable);
        }

        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            ExecuteAction(RenderersManagerModel.Action.Disable);
        }

        private void Detach_Click(object sender, RoutedEventArgs e)
        {
            // Cancel aborts the detach. Yes means detach and delete the generated files, and No
            // means detach but keep them.
            var result = System.Windows.Forms.MessageBox.Show("This will detach all attached renderers from the project item(s).\r\nDo you also want to delete the generated files?", "Reegenerator", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
            if(result == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            bool deleteFiles = result == System.Windows.Forms.DialogResult.Yes;

            // The bool is passed as the action's context object.
            ExecuteAction(RenderersManagerModel.Action.Detach, deleteFiles);
        }

        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            ExecuteAction(RenderersManagerModel.Action.Attach);
        }

        private void ManageExecutingAction_Stop_Click(object sender, RoutedEventArgs e)
        {
            this.Model.ManageExecutingAction_Stop();
        }

        private void RunExecutingAction_Stop_Click(object sender, RoutedEventArgs e)
        {
            this.Model.RunExecutingAction_Stop();
        }

        private void ManageExecutingAction_Back_Click(object sender, RoutedEventArgs e)
        {
            this.Model.ManageExecutingAction_Back();
        }

        private void ActionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListView;
            if(list != null)
            {
                // Keeps the model's selected action item scrolled into view as the selection
                // changes.
                list.ScrollIntoView(this.Model.SelectedActionProjectItem);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if(tb != null)
            {
                // Scrolls to the end so the newest trace output stays visible as text is added.
                tb.ScrollToEnd();
            }
        }
    }
}
