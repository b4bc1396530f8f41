/*
 * Drives a window for managing and running the generator's renderers over the project items of the
 * open solution. It exposes a tree of the solution, the items the user has ticked or selected, and
 * a state machine that gates which actions are enabled. Load must be called first: it walks the
 * solution hierarchy into model nodes and leaves the state at ManageSelecting, or at LoadingError
 * on failure. ExecuteAction then processes a snapshot of the current selection item by item and
 * can be cancelled between items through the Stop methods. Almost every change is published
 * through PropertyChanged so that WPF bindings re-read the derived flags, lists and counts.
 */
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using Jalrovel.Reegenerator.Wrappers;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Text;
using Task = System.Threading.Tasks.Task;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using System.Drawing.Imaging;
    using System.IO;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Operations;
    using System.Collections;
    using System.Windows.Forms;

    internal class RenderersManagerModel : INotifyPropertyChanged
    {
        #region enums

        /// <summary>
        /// Declaration order matters: several getters test "greater than Loading", so LoadingError
        /// and every Manage and Run state count as loaded, while Initializing and Loading do not.
        /// </summary>
        internal enum State
        {
            Initializing,
            Loading,
            LoadingError,
            ManageSelecting,
            ManageExecutingAction,
            ManageCancelling,
            ManageFinished,
            RunSelecting,
            RunExecutingAction,
            RunCancelling,
            RunFinished
        }

        internal enum Action
        {
            Attach,
            Detach,
            Disable,
            Enable,
            Run,
        }

        #endregion

        #region ctor

        /// <summary>
        /// Nothing is loaded here; the state stays Initializing until Load reads Root.
        /// </summary>
        public RenderersManagerModel(DTE dte)
        {
            Dte = dte;
        }

        #endregion

        #region Dte

        public DTE Dte { get; private set; }

        #endregion
        
        #region AttachRenderersModel

        /// <summary>
        /// Built lazily from the selection at first access and discarded by
        /// OnAttachRenderersModelChanged, so the next access rebuilds it from the current
        /// SelectedProjectItems.
        /// </summary>
        private AttachRenderersModel attachRenderersModel;

        public AttachRenderersModel AttachRenderersModel
        {
            get
            {
                if (this.attachRenderersModel == null)
                {
                    this.attachRenderersModel = new AttachRenderersModel(Dte, this.SelectedProjectItems.Select(tpi => tpi.ProjectItem).ToList());
                    this.attachRenderersModel.PropertyChanged += this.attachRenderersModel_PropertyChanged;
                }
                return this.attachRenderersModel;
            }
        }

        /// <summary>
        /// Forwards only the IsValid change, because IsEnabledAttach ends by returning
        /// AttachRenderersModel.IsValid and bindings would otherwise keep a stale value.
        /// </summary>
        void attachRenderersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                this.OnPropertyChanged("IsEnabledAttach");
            }
        }

        #endregion

        #region SelectedTabIndex

        private int selectedTabIndex;

        /// <summary>
        /// Tab 1 is treated as the run tab; any other index selects the manage workflow.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }
            set
            {
                if (this.selectedTabIndex != value)
                {
                    this.selectedTabIndex = value;
                    // The state is switched first so that the refresh and the selection rebuild
                    // below see the new tab's state.
                    this.CurrentState = value == 1 ? RenderersManagerModel.State.RunSelecting : RenderersManagerModel.State.ManageSelecting;
                    this.Root?.RefreshIsChecked();
                    this.OnPropertyChanged("RootItems");
                    this.OnSelectedProjectItemsChanged();
                    // Clearing the processed list and the log resets the results view left over
                    // from the other tab.
                    this.ItemsBeingProcessed = null;
                    this.TraceLoggerText = null;
                }
            }
        }

        #endregion

        #region CurrentState

        private State currentState;

        public State CurrentState
        {
            get
            {
                return this.currentState;
            }
            set
            {
                // No equality check: every assignment raises all the flags below, since each
                // IsEnabled property and IsActionListViewEnabled depends on the state.
                this.currentState = value;
                this.OnPropertyChanged("CurrentState");
                this.OnPropertyChanged("IsEnabledAttach");
                this.OnPropertyChanged("IsEnabledDetach");
                this.OnPropertyChanged("IsEnabledDisable");
                this.OnPropertyChanged("IsEnabledEnable");
                this.OnPropertyChanged("IsEnabledRun");
                this.OnPropertyChanged("IsActionListViewEnabled");
            }
        }

        #endregion

        #region LoggerTextBox

        private StringBuilder logger = new StringBuilder();

        /// <summary>
        /// Reading returns a snapshot of the shared buffer; assigning replaces its contents, and
        /// null or empty simply leaves it cleared.
        /// </summary>
        public string TraceLoggerText
        {
            get
            {
                return this.logger.ToString();
            }
            set
            {
                this.logger.Clear();
                if (!String.IsNullOrEmpty(value))
                {
                    this.logger.Append(value);
                }
                this.OnPropertyChanged("TraceLoggerText");
            }
        }

        private StringBuilderTraceListener traceListener;

        /// <summary>
        /// Created once and writes into the same StringBuilder that TraceLoggerText reads, and its
        /// callback raises TraceLoggerText so the bound text box re-reads the buffer after each
        /// write.
        /// </summary>
        public StringBuilderTraceListener TraceListener
        {
            get
            {
                if (this.traceListener == null)
                {
                    this.traceListener = new StringBuilderTraceListener(
                        this.logger,
                        () =>
                        {
                            this.OnPropertyChanged("TraceLoggerText");
                        }
                    );
                }
                return this.traceListener;
            }
        }
        #endregion

        #region Root

        /// <summary>
        /// Guards the one-time load in Root and the tree walk in SelectedProjectItems.
        /// </summary>
        object lockObject = new Object();
        /// <summary>
        /// Lets RootItems run the first-display refresh only once.
        /// </summary>
        Boolean firstRoot = true;
        private String loadError;
        TreeViewHierarchyModel root;
        /// <summary>
        /// Paths to pre-check, set only for the duration of Load.
        /// </summary>
        List<String> selectedItems;

        // Typed loosely and made on first use (GetImage), so that the model loads where WPF's imaging is missing.
        internal Object imagesCache;
        
        /// <summary>
        /// Loads the tree only when the state is still Initializing; otherwise it returns the
        /// cached root. newState starts equal to the current state, so on later reads the final
        /// comparison fails and no notification is raised.
        /// </summary>
        private TreeViewHierarchyModel Root
        {
            get
            {
                var newState = this.currentState;

                lock (lockObject)
                {
                    if (this.currentState == State.Initializing)
                    {
                        // Set inside the lock so a second reader sees Loading and skips the load
                        // instead of walking the solution again.
                        this.CurrentState = State.Loading;
                        try
                        {
                            List<TreeViewHierarchyModel> rootContext = new List<TreeViewHierarchyModel>();

                            // Only the node callback is given (called for every node, files without
                            // children too). It builds the model tree; the first node it makes
                            // becomes the root through rootContext.
                            Jalrovel.Reegenerator.Wrappers.Solution.TraverseHierarchy(
                                this.Dte.Solution,
                                this.BeforeProcessingChildren,
                                null,
                                null, 
                                rootContext);

                            if (rootContext.Count > 0)
                            {
                                root = rootContext[0];
                                // Cleanup is applied to the finished tree once, before any
                                // pre-check.
                                root.Cleanup();
                            }
                            else
                            {
                                root = null;
                            }

                            // Only the local is changed here; the public state is assigned after
                            // the lock is released, together with the RootItems notification.
                            newState = State.ManageSelecting;
                        }
                        catch (Exception e)
                        {
                            // Only the message is kept; RootItems shows it in place of the tree.
                            this.loadError = e.Message;
                            this.root = null;
                            newState = State.LoadingError;
                        }

                        if (newState != State.LoadingError)
                        {
                            // Declared null first so the lambda can call itself for each
                            // sub-hierarchy.
                            Action<TreeViewHierarchyModel> check = null;
                            check = (TreeViewHierarchyModel h) =>
                            {
                                if (h != null)
                                {
                                    // Prefix match on HierarchyPath: a selected path such as
                                    // "\Sln\Proj" ticks every item whose path begins with it, for
                                    // example "\Sln\Proj\A.cs".
                                    foreach (var tpi in h.ProjectItems.Where(i => this.selectedItems.Any(si => i.HierarchyPath.StartsWith(si))))
                                    {
                                        // Sets the flag silently, with no notification and no
                                        // propagation; RootItems later calls RefreshIsChecked on
                                        // its first display.
                                        tpi.SetIsChecked(true, false, false, false);
                                    }
                                    h.SubHierarchies.ForEach(check);
                                }
                            };
                            try
                            {
                                check(root);
                            }
                            catch
                            { }
                        }
                    }
                }

                if (newState != this.currentState)
                {
                    this.CurrentState = newState;
                    this.OnPropertyChanged("RootItems");
                }

                return root;
            }
        }

        public IEnumerable<Object> RootItems
        {
            get
            {
                // Only a loaded state reads Root, so binding to this property never starts the
                // load; Load does.
                if (this.currentState > RenderersManagerModel.State.Loading)
                {
                    var r = Root;
                    if (r != null)
                    {
                        // The first time a tree is shown, the check marks set during the load are
                        // refreshed and the selection is recomputed from them.
                        if (this.firstRoot)
                        {
                            this.root.RefreshIsChecked();
                            this.OnSelectedProjectItemsChanged();
                            this.firstRoot = false;
                        }
                        yield return r;
                    }
                    else if (!String.IsNullOrEmpty(this.loadError))
                    {
                        // With no tree and no error message, nothing is yielded and the view shows
                        // an empty list.
                        yield return this.loadError;
                    }
                }
                else
                {
                    yield return "Loading...";
                }
            }
        }

        /// <summary>
        /// Triggers the one-time load through Root, with the given paths pre-checked; null is
        /// treated as "nothing pre-checked".
        /// </summary>
        internal void Load(List<String> selectedItems)
        {
            try
            {
                this.selectedItems = selectedItems != null ? selectedItems : new List<string>();
                var r = Root;
                if (r != null)
                {
                    r.IsExpanded = true;
                }
            }
            finally
            {
                // Cleared in finally so the paths are used only by this load, even when Root
                // throws.
                this.selectedItems = null;
            }
        }

        public Boolean attachedOnly = true;

        public Boolean AttachedOnly
        {
            get
            {
                return this.attachedOnly;
            }
            // No equality check: every assignment refreshes the check marks and rebuilds the
            // selection, since the tree's contents and check state depend on this value.
            set
            {
                this.attachedOnly = value;
                this.Root?.RefreshIsChecked();
                this.OnPropertyChanged("AttachedOnly");
                this.OnPropertyChanged("RootItems");
                this.OnSelectedProjectItemsChanged();
            }
        }

        #endregion
        
        #region processing solution, once it ended, for reegenerator items

        /// <summary>
        /// Node callback for the hierarchy walk. Its return value becomes the context passed for
        /// that node's children, so a list context means the solution root and a hierarchy model
        /// context means a container that new children are appended to.
        /// </summary>
        private Object BeforeProcessingChildren(IVsHierarchy vsHierarchy, UInt32 itemId, String hierarchyPath, Object context)
        {
            try
            {
                List<TreeViewHierarchyModel> rootContext = context as List<TreeViewHierarchyModel>;
                if (rootContext != null)
                {
                    // The first node visited becomes the root and is returned so that its children
                    // attach to it.
                    var r = new TreeViewHierarchyModel(this, null, vsHierarchy, itemId, hierarchyPath);
                    rootContext.Add(r);
                    return r;
                }

                // Children below a file node (for example nested files) get the file node back, so
                // no separate model nodes are made for them.
                if (context is TreeViewProjectItemModel)
                {
                    return context;
                }

                var parentHierarchyContext = context as TreeViewHierarchyModel;
                if (parentHierarchyContext != null)
                {
                    Object extObject;
                    // The automation object decides the node kind: physical file, physical folder,
                    // project, or, failing all these, a plain hierarchy node.
                    if (ErrorHandler.Succeeded(vsHierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject)))
                    {
                        var projectItem = extObject as EnvDTE.ProjectItem;
                        if (projectItem != null)
                        {
                            // Kind is a GUID string; if it cannot be parsed, the exception is
                            // swallowed below and the parent context is returned.
                            var itemType = new Guid(projectItem.Kind);
                            if (itemType == VSConstants.GUID_ItemType_PhysicalFile)
                            {
                                var tpi = new TreeViewProjectItemModel(parentHierarchyContext.Model, parentHierarchyContext, vsHierarchy, itemId, hierarchyPath, projectItem);
                                parentHierarchyContext.ProjectItems.Add(tpi);
                                return tpi;
                            }

                            if (itemType == VSConstants.GUID_ItemType_PhysicalFolder)
                            {
                                var tfm = new TreeViewFolderModel(parentHierarchyContext.Model, parentHierarchyContext, vsHierarchy, itemId, hierarchyPath, projectItem);
                                parentHierarchyContext.SubHierarchies.Add(tfm);
                                return tfm;
                            }
                        }

                        var project = extObject as EnvDTE.Project;
                        if (project != null)
                        {
                            var tpm = new TreeViewProjectModel(parentHierarchyContext.Model, parentHierarchyContext, vsHierarchy, itemId, hierarchyPath, project);
                            parentHierarchyContext.SubHierarchies.Add(tpm);
                            return tpm;
                        }
                    }

                    // Reached when the property call fails or the object is neither a recognised
                    // item nor a project, so solution folders and similar nodes still appear as
                    // containers.
                    var tm = new TreeViewHierarchyModel(parentHierarchyContext.Model, parentHierarchyContext, vsHierarchy, itemId, hierarchyPath);
                    parentHierarchyContext.SubHierarchies.Add(tm);
                    return tm;
                }
            }
            catch
            { }
            // On any exception the parent context is returned, so the node's children hang under
            // the parent instead of being lost.
            return context;
        }

        #endregion

        #region IsEnabledAttach

        public Boolean IsEnabledAttach
        {
            get
            {
                // Each action flag needs the manage selection state and a non-empty selection; All
                // then requires every selected item to allow the action.
                if (this.currentState == State.ManageSelecting && this.HasSelectedProjectItems)
                {
                    // Items whose custom tool is "RgenXsd" block attaching even if the directives
                    // allow it.
                    if (this.SelectedProjectItems.All(pi => pi.ProjectItem.DirectivesManager.AttachPossible && pi.ProjectItem.CustomTool != "RgenXsd"))
                    {
                        // Reading this creates AttachRenderersModel when it is missing, so the
                        // flag also reflects that model's own validation.
                        return this.AttachRenderersModel.IsValid;
                    }
                }
                return false;
            }
        }

        #endregion

        #region IsEnabledDetach

        public Boolean IsEnabledDetach
        {
            get
            {
                if (this.currentState == State.ManageSelecting && this.HasSelectedProjectItems)
                {
                    return this.SelectedProjectItems.All(pi => pi.ProjectItem.DirectivesManager.DetachPossible);
                }
                return false;
            }
        }

        #endregion

        #region IsEnabledEnable

        public Boolean IsEnabledEnable
        {
            get
            {
                if (this.currentState == State.ManageSelecting && this.HasSelectedProjectItems)
                {
                    return this.SelectedProjectItems.All(pi => pi.ProjectItem.DirectivesManager.EnablePossible);
                }
                return false;
            }
        }

        #endregion

        #region IsEnabledDisable

        public Boolean IsEnabledDisable
        {
            get
            {
                if (this.currentState == State.ManageSelecting && this.HasSelectedProjectItems)
                {
                    return this.SelectedProjectItems.All(pi => pi.ProjectItem.DirectivesManager.DisablePossible);
                }
                return false;
            }
        }

        #endregion

        #region SelectedActionProjectItem

        TreeViewProjectItemModel selectedActionProjectItem;

        public TreeViewProjectItemModel SelectedActionProjectItem
        {
            get
            {
                return this.selectedActionProjectItem;
            }
            set
            {
                this.selectedActionProjectItem = value;
                this.OnPropertyChanged("SelectedActionProjectItem");
            }
        }

        #endregion

        #region ExecuteAction

        /// <summary>
        /// Runs the action on each item of a snapshot of the selection, marking each one
        /// Processing, then Success or Error. context is used only by Detach and must then be a
        /// boxed Boolean.
        /// </summary>
        public void ExecuteAction(Action action, Object context)
        {
            // The final state is fixed before the loop, so a cancelled run also ends in the
            // Finished state.
            var nextState = action == Action.Run ? State.RunFinished : State.ManageFinished;

            this.CurrentState = action == Action.Run ? State.RunExecutingAction : State.ManageExecutingAction;
            // Resetting the cache makes the next enumeration take a fresh snapshot of
            // SelectedProjectItems and mark it Queued; the state has to be an executing one first,
            // or the getter yields nothing.
            this.ItemsBeingProcessed = null;

            foreach (var tpi in ItemsBeingProcessed)
            {
                // Cancellation is checked only between items; the item in progress always
                // completes. The Stop methods are what put the state into Cancelling.
                if (CurrentState == State.ManageCancelling) break;
                if (CurrentState == State.RunCancelling) break;

                Trace.WriteLine(String.Format("Processing {0}", tpi.FullName));

                // Highlights the current item in the bound action list.
                this.SelectedActionProjectItem = tpi;

                try
                {
                    tpi.ProcessingState = TreeViewProjectItemModel.EProcessingState.Processing;

                    // The DTE and directive calls are sent through InvokeInVisualStudioUIThread;
                    // the dummy true return satisfies its result-returning signature.
                    Jalrovel.Reegenerator.Wrappers.Solution.InvokeInVisualStudioUIThread(
                        () =>
                        {
                            switch (action)
                            {
                                case Action.Run:
                                    tpi.ProjectItem.RunCustomTool();
                                    break;

                                case Action.Disable:
                                    tpi.ProjectItem.DirectivesManager.Disable();
                                    break;

                                case Action.Enable:
                                    tpi.ProjectItem.DirectivesManager.Enable();
                                    break;

                                case Action.Detach:
                                    tpi.ProjectItem.DirectivesManager.Detach((Boolean)context);
                                    break;

                                case Action.Attach:
                                    // Attach applies the AttachRenderersModel built from the same
                                    // selection that produced the snapshot.
                                    AttachRenderersModel.Save(tpi.ProjectItem);
                                    break;
                            }
                            return true;
                        });

                    tpi.ProcessingState = TreeViewProjectItemModel.EProcessingState.Success;
                    this.OnPropertyChanged("SuccessCount");
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                    tpi.ProcessingState = TreeViewProjectItemModel.EProcessingState.Error;
                    this.OnPropertyChanged("ErrorCount");
                }
            }

            this.CurrentState = nextState;

            // The actions can change which items are attached or enabled, so check marks, tree and
            // selection are all refreshed; this also discards AttachRenderersModel.
            this.Root.RefreshIsChecked();
            this.OnPropertyChanged("RootItems");
            this.OnSelectedProjectItemsChanged();
        }

        #endregion

        #region ItemsBeingProcessed

        public List<TreeViewProjectItemModel> itemsBeingProcessed;

        /// <summary>
        /// Yields only in the executing, cancelling and finished states, so the list and counts are
        /// empty while selecting. Being an iterator, it snapshots and queues the selection when
        /// enumerated, not when the property is read.
        /// </summary>
        public IEnumerable<TreeViewProjectItemModel> ItemsBeingProcessed
        {
            get
            {
                if (this.currentState == RenderersManagerModel.State.ManageCancelling ||
                    this.currentState == RenderersManagerModel.State.ManageExecutingAction ||
                    this.currentState == RenderersManagerModel.State.ManageFinished ||
                    this.currentState == RenderersManagerModel.State.RunCancelling ||
                    this.currentState == RenderersManagerModel.State.RunExecutingAction ||
                    this.currentState == RenderersManagerModel.State.RunFinished)
                {
                    if (this.itemsBeingProcessed == null)
                    {
                        this.itemsBeingProcessed = this.SelectedProjectItems.ToList();
                        this.itemsBeingProcessed.ForEach(tpi => tpi.ProcessingState = TreeViewProjectItemModel.EProcessingState.Queued);
                    }

                    foreach (var item in itemsBeingProcessed)
                    {
                        yield return item;
                    }
                }
            }
            set
            {
                // Assigning null clears the cached list so the next enumeration takes a new
                // snapshot; the dependent counts and buttons are raised as well.
                this.itemsBeingProcessed = value == null ? null : value.ToList();
                this.OnPropertyChanged("ItemsBeingProcessed");
                this.OnPropertyChanged("ErrorCount");
                this.OnPropertyChanged("SuccessCount");
                this.OnPropertyChanged("IsEnabledStopAction");
                this.OnPropertyChanged("IsEnabledBackAction");
                this.SelectedActionProjectItem = null;
            }
        }

        /// <summary>
        /// Each Stop and Back method acts only in its matching state and does nothing otherwise;
        /// Back returns to selecting and leaves the processed list cached but hidden by the getter.
        /// </summary>
        internal void ManageExecutingAction_Stop()
        {
            if (this.CurrentState == State.ManageExecutingAction)
            {
                this.CurrentState = State.ManageCancelling;
            }
        }

        internal void RunExecutingAction_Stop()
        {
            if (this.CurrentState == State.RunExecutingAction)
            {
                this.CurrentState = State.RunCancelling;
            }
        }

        internal void ManageExecutingAction_Back()
        {
            if (this.CurrentState == State.ManageFinished)
            {
                this.CurrentState = State.ManageSelecting;
            }
        }

        internal void RunExecutingAction_Back()
        {
            if (this.CurrentState == State.RunFinished)
            {
                this.CurrentState = State.RunSelecting;
            }
        }

        #endregion

        #region SuccessCount

        /// <summary>
        /// Counts over ItemsBeingProcessed, so it is 0 outside the executing, cancelling and
        /// finished states.
        /// </summary>
        public Int32 SuccessCount
        {
            get
            {
                return this.ItemsBeingProcessed.Count(tpi => tpi.ProcessingState == TreeViewProjectItemModel.EProcessingState.Success);
            }
        }

        #endregion

        #region ErrorCount

        public Int32 ErrorCount
        {
            get
            {
                return this.ItemsBeingProcessed.Count(tpi => tpi.ProcessingState == TreeViewProjectItemModel.EProcessingState.Error);
            }
        }

        #endregion

        #region IsActionListViewEnabled

        /// <summary>
        /// The action list is usable after either workflow finishes and while choosing items to
        /// run, but not while choosing manage actions or during processing.
        /// </summary>
        public Boolean IsActionListViewEnabled
        {
            get
            {
                switch (this.CurrentState)
                {
                    case State.ManageFinished:
                    case State.RunFinished:
                        return true;

                    case State.RunSelecting:
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region HasSelectedProjectItems

        /// <summary>
        /// Reading this builds SelectedProjectItems if it is not cached.
        /// </summary>
        public Boolean HasSelectedProjectItems { get { return this.SelectedProjectItems.Count > 0; } }

        #endregion

        #region IsEnabledRun

        public Boolean IsEnabledRun
        {
            get
            {
                if (this.currentState == State.RunSelecting || this.currentState == State.RunFinished)
                {
                    if (this.HasSelectedProjectItems)
                    {
                        return this.SelectedProjectItems.All(pi => pi.ProjectItem.DirectivesManager.RunPossible && pi.ProjectItem.CustomTool != "RgenXsd");
                    }
                }
                return false;
            }
        }

        #endregion

        #region SelectedProjectItems

        public List<TreeViewProjectItemModel> selectedProjectItems;

        /// <summary>
        /// Cached until OnSelectedProjectItemsChanged clears it. Ticked items win over highlighted
        /// ones: with two ticked and one highlighted the two ticked are returned; with none ticked
        /// the highlighted one is returned. Before loading, an empty list is cached.
        /// </summary>
        public List<TreeViewProjectItemModel> SelectedProjectItems
        {
            get
            {
                if (this.selectedProjectItems == null)
                {
                    var chk = new List<TreeViewProjectItemModel>();
                    var sel = new List<TreeViewProjectItemModel>();

                    lock (this.lockObject)
                    {
                        if (this.currentState > State.Loading)
                        {
                            Action<TreeViewHierarchyModel> collect = null;
                            collect = (TreeViewHierarchyModel h) =>
                            {
                                if (h != null)
                                {
                                    // Sub-hierarchies are visited before the node's own items, so
                                    // nested items come first in the result.
                                    h.SubHierarchies.ForEach(collect);
                                    h.ProjectItems.ForEach(
                                        pi =>
                                        {
                                            // Items outside the filter are ignored whether or not
                                            // they are ticked or highlighted.
                                            if (pi.MatchesFilter)
                                            {
                                                // Compared with true because IsChecked is nullable;
                                                // only a definite tick counts.
                                                if (pi.IsChecked == true)
                                                {
                                                    chk.Add(pi);
                                                }
                                                if (pi.IsSelected)
                                                {
                                                    sel.Add(pi);
                                                }
                                            }
                                        });
                                }
                            };
                            collect(this.Root);
                        }
                    }
                    this.selectedProjectItems = chk.Count > 0 ? chk : sel;
                }
                return this.selectedProjectItems;
            }
        }

        /// <summary>
        /// Called by tree nodes whenever a tick or highlight changes; drops the cached selection
        /// and the AttachRenderersModel built from it, and re-raises every flag that depends on
        /// them.
        /// </summary>
        internal void OnSelectedProjectItemsChanged()
        {
            this.selectedProjectItems = null;
            this.OnPropertyChanged("SelectedProjectItems");
            this.OnPropertyChanged("HasSelectedProjectItems");

            this.OnAttachRenderersModelChanged();
        }

        #endregion
        
        #region OnAttachRenderersModelChanged
        internal void OnAttachRenderersModelChanged()
        {
            this.attachRenderersModel = null;
            this.OnPropertyChanged("AttachRenderersModel");
            this.OnPropertyChanged("IsEnabledAttach");
            this.OnPropertyChanged("IsEnabledDetach");
            this.OnPropertyChanged("IsEnabledDisable");
            this.OnPropertyChanged("IsEnabledEnable");
            this.OnPropertyChanged("IsEnabledRun");
        }

        #endregion

        #region SolutionExplorerIcons

        /// <summary>
        /// Converts Solution Explorer icons into WPF bitmaps inside InvokeInVisualStudioUIThread.
        /// The icon list is fetched once per hierarchy and each item's bitmap is kept by item id,
        /// so repeated bindings reuse the same BitmapImage.
        /// </summary>
        internal BitmapImage GetImage(IVsHierarchy vsHierarchy, UInt32 itemId)
        {
            return Jalrovel.Reegenerator.Wrappers.Solution.InvokeInVisualStudioUIThread(
                () =>
                {
                    var imagesCache = (Dictionary<IVsHierarchy, Tuple<ImageList, Dictionary<uint, BitmapImage>>>)(this.imagesCache ?? (this.imagesCache = new Dictionary<IVsHierarchy, Tuple<ImageList, Dictionary<uint, BitmapImage>>>()));
                    Tuple<System.Windows.Forms.ImageList, Dictionary<UInt32, BitmapImage>> icons;
                    if (!imagesCache.TryGetValue(vsHierarchy, out icons))
                    {
                        icons = new Tuple<ImageList, Dictionary<uint, BitmapImage>>(vsHierarchy.GetSolutionExplorerIcons(), new Dictionary<uint, BitmapImage>());
                        imagesCache.Add(vsHierarchy, icons);
                    }

                    BitmapImage bmp;
                    if (!icons.Item2.TryGetValue(itemId, out bmp))
                    {
                        var img = vsHierarchy
                                .GetSolutionExplorerIcon(() => icons.Item1, itemId);
                        // The WinForms image is written as PNG into memory and rewound so
                        // BitmapImage can decode it from the start.
                        var mem = new MemoryStream();
                        img.Save(mem, ImageFormat.Png);
                        mem.Seek(0, SeekOrigin.Begin);
                        bmp = new System.Windows.Media.Imaging.BitmapImage();
                        bmp.BeginInit();
                        bmp.StreamSource = mem;
                        bmp.EndInit();
                        icons.Item2.Add(itemId, bmp);
                    }

                    return bmp;
                });
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            // Copying the delegate first means a handler removed between the null test and the
            // call cannot cause a null dereference.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
