// Stand-in for Visual Studio (not a rebuild of it): the DTE root object, its services (reached through the OLE
// IServiceProvider as in Visual Studio), the selection, open documents, windows, events, output panes and error list.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.Shell.Interop;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

    /// <summary> One error list entry. </summary>
    public class ErrorEntry
    {
        public string FileName;
        public int Line;
        public int Column;
        public string Description;
        public bool IsWarning;
        public string Project;

        public override string ToString()
        {
            return string.Format("{0}({1},{2}): {3}: {4}", FileName, Line, Column, IsWarning ? "warning" : "error", Description);
        }
    }

    /// <summary> The stand-in's IDE: answers as EnvDTE.DTE/DTE2 and as the OLE service provider. </summary>
    public partial class Ide
    {
        private readonly Dictionary<object, object> facades = new Dictionary<object, object>();
        private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();

        public Ide(string solutionPath)
        {
            Dte = ComProxy.Create<DTE>(this, typeof(DTE2), typeof(IOleServiceProvider));
            Output = new OutputWindow(this);
            Model = new SolutionModel(solutionPath);
            AddService(typeof(SVsOutputWindow), ComProxy.Create<IVsOutputWindow>(Output));
            AddService(typeof(SVsShellMonitorSelection), ComProxy.Create<IVsMonitorSelection>(new MonitorSelection(this)));
            AddService(typeof(SVsSolution), SolutionHierarchy);
            AddService(typeof(DTE), Dte);
            AddService(typeof(SDTE), Dte);
        }

        public DTE Dte { get; private set; }

        public SolutionModel Model { get; private set; }

        public OutputWindow Output { get; private set; }

        /// <summary> The Error List's entries. </summary>
        public List<ErrorEntry> Errors { get; } = new List<ErrorEntry>();

        /// <summary> What is selected in Solution Explorer: items (ItemModel) and projects (ProjectModel). </summary>
        public List<object> Selection { get; } = new List<object>();

        public List<DocumentModel> OpenDocuments { get; } = new List<DocumentModel>();

        public DocumentModel ActiveDocumentModel { get; set; }

        /// <summary> The custom tools, by the name that project items give as Generator. </summary>
        public Dictionary<string, Type> Generators { get; } = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public void AddService(Type serviceType, object service)
        {
            services[serviceType.GUID] = service;
        }

        public object GetService(Type serviceType)
        {
            object service;
            return services.TryGetValue(serviceType.GUID, out service) ? service : null;
        }

        /// <summary> One facade per model object, so that the same object always gives the same COM object. </summary>
        internal T Facade<T>(object model, Func<T> create)
        {
            object facade;
            if (!facades.TryGetValue(model, out facade))
            {
                facade = create();
                facades[model] = facade;
            }
            return (T)facade;
        }

        // ---- IServiceProvider (OLE) ----

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service;
            if (!services.TryGetValue(guidService, out service))
            {
                ppvObject = IntPtr.Zero;
                return unchecked((int)0x80004002); // E_NOINTERFACE
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return 0;
        }

        // ---- DTE ----

        public string Name
        {
            get { return "Microsoft Visual Studio"; }
        }

        public string Version
        {
            get { return "17.0"; }
        }

        /// <summary> The IDE's program: the host program of the stand-in. </summary>
        public string FullName
        {
            get { return new Uri(typeof(Ide).Assembly.CodeBase).LocalPath; }
        }

        public string FileName
        {
            get { return FullName; }
        }

        public DTE DTE
        {
            get { return Dte; }
        }

        public EnvDTE.Solution Solution
        {
            get { return Facade(Model, () => ComProxy.Create<EnvDTE.Solution>(new SolutionNode(this), typeof(Solution2))); }
        }

        public SelectedItems SelectedItems
        {
            get
            {
                return ComProxy.Create<SelectedItems>(new CollectionNode<SelectedItem>(this, Dte,
                    () => Selection.Select(s => ComProxy.Create<SelectedItem>(new SelectedItemNode(this, s))), s => s.Name));
            }
        }

        /// <summary> The projects selected, or holding the selected items. </summary>
        public object ActiveSolutionProjects
        {
            get
            {
                return Selection.Select(s => s as ProjectModel ?? ((ItemModel)s).Project).Distinct()
                    .Select(p => GetProject(p)).ToArray();
            }
        }

        public Documents Documents
        {
            get { return ComProxy.Create<Documents>(new CollectionNode<Document>(this, Dte, () => OpenDocuments.Select(d => GetDocument(d)), d => d.Name)); }
        }

        public Document ActiveDocument
        {
            get { return ActiveDocumentModel == null ? null : GetDocument(ActiveDocumentModel); }
        }

        public Window ActiveWindow
        {
            get { return ActiveDocument == null ? null : ActiveDocument.ActiveWindow; }
        }

        public Windows Windows
        {
            get
            {
                return ComProxy.Create<Windows>(new WindowsNode(this));
            }
        }

        public Events Events
        {
            get { return Facade(services, () => ComProxy.Create<Events>(new EventsNode(this), typeof(Events2))); }
        }

        internal EventsNode EventsTarget
        {
            get { return (EventsNode)ComProxy.TargetOf(Events); }
        }

        public UndoContext UndoContext
        {
            get { return Facade(Errors, () => ComProxy.Create<UndoContext>(new UndoContextNode())); }
        }

        public SourceControl SourceControl
        {
            get { return ComProxy.Create<SourceControl>(new SourceControlNode()); }
        }

        public ToolWindows ToolWindows
        {
            get { return ComProxy.Create<ToolWindows>(new ToolWindowsNode(this)); }
        }

        /// <summary> Runs a named IDE command; the stand-in knows the few the project's code calls. </summary>
        public void ExecuteCommand(string commandName, string commandArgs)
        {
            switch (commandName)
            {
                case "Window.CloseAllDocuments":
                    OpenDocuments.Clear();
                    ActiveDocumentModel = null;
                    break;
                case "File.SaveAll":
                    foreach (DocumentModel document in OpenDocuments.ToList())
                    {
                        SaveDocument(document);
                    }
                    break;
                default:
                    throw new NotSupportedException(string.Format("The Visual Studio stand-in has no command {0}.", commandName));
            }
        }

        // ---- facades of the model ----

        public Project GetProject(ProjectModel project)
        {
            return Facade(project, () => ComProxy.Create<Project>(new ProjectNode(this, project)));
        }

        public ProjectItem GetProjectItem(ItemModel item)
        {
            return Facade(item, () => ComProxy.Create<ProjectItem>(new ProjectItemNode(this, item)));
        }

        public Document GetDocument(DocumentModel document)
        {
            return Facade(document, () => ComProxy.Create<Document>(new DocumentNode(this, document)));
        }

        /// <summary> Opens a file in an editor (or gives the editor it is open in) and makes it the active document. </summary>
        public DocumentModel OpenDocument(string path)
        {
            path = Path.GetFullPath(path);
            DocumentModel document = OpenDocuments.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (document == null)
            {
                document = new DocumentModel(path);
                OpenDocuments.Add(document);
            }
            ActiveDocumentModel = document;
            return document;
        }

        /// <summary> Saves a document and raises DocumentSaved, as saving in the editor does. </summary>
        public void SaveDocument(DocumentModel document)
        {
            document.Save();
            EventsTarget.RaiseDocumentSaved(GetDocument(document));
        }

        /// <summary> Writes a line to the Error List and to the Build output pane. </summary>
        public void AddError(ErrorEntry error)
        {
            Errors.Add(error);
            Output.GetPane("Build").OutputString(error + Environment.NewLine);
        }
    }

    /// <summary> EnvDTE.SelectedItem. </summary>
    public class SelectedItemNode
    {
        private readonly Ide ide;
        private readonly object selected;

        public SelectedItemNode(Ide ide, object selected)
        {
            this.ide = ide;
            this.selected = selected;
        }

        public ProjectItem ProjectItem
        {
            get { return selected is ItemModel ? ide.GetProjectItem((ItemModel)selected) : null; }
        }

        public Project Project
        {
            get { return selected is ProjectModel ? ide.GetProject((ProjectModel)selected) : null; }
        }

        public string Name
        {
            get { return selected is ItemModel ? ((ItemModel)selected).Name : ((ProjectModel)selected).Name; }
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }
    }

    /// <summary> EnvDTE.UndoContext: one context open at a time. </summary>
    public class UndoContextNode
    {
        public bool IsOpen { get; private set; }

        /// <summary> The names of the contexts closed so far, in order. </summary>
        public List<string> Closed { get; } = new List<string>();

        private string name;

        public void Open(string Name, bool Strict)
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("An undo context is already open.");
            }
            IsOpen = true;
            name = Name;
        }

        public void Close()
        {
            IsOpen = false;
            Closed.Add(name);
        }
    }

    /// <summary> EnvDTE.SourceControl: nothing is under source control here. </summary>
    public class SourceControlNode
    {
        public bool IsItemUnderSCC(string itemName)
        {
            return false;
        }

        public bool IsItemCheckedOut(string itemName)
        {
            return false;
        }

        public bool CheckOutItem(string itemName)
        {
            return true;
        }
    }

    /// <summary> EnvDTE80.ToolWindows: the Error List. </summary>
    public class ToolWindowsNode
    {
        private readonly Ide ide;

        public ToolWindowsNode(Ide ide)
        {
            this.ide = ide;
        }

        public ErrorList ErrorList
        {
            get { return ComProxy.Create<ErrorList>(new ErrorListNode(ide)); }
        }
    }

    /// <summary> EnvDTE80.ErrorList and ErrorItems. </summary>
    public class ErrorListNode
    {
        private readonly Ide ide;

        public ErrorListNode(Ide ide)
        {
            this.ide = ide;
        }

        public ErrorItems ErrorItems
        {
            get { return ComProxy.Create<ErrorItems>(new CollectionNode<ErrorItem>(ide, this, () => ide.Errors.Select(e => ComProxy.Create<ErrorItem>(new ErrorItemNode(e))), e => e.Description)); }
        }
    }

    /// <summary> EnvDTE80.ErrorItem. </summary>
    public class ErrorItemNode
    {
        private readonly ErrorEntry entry;

        public ErrorItemNode(ErrorEntry entry)
        {
            this.entry = entry;
        }

        public string Description
        {
            get { return entry.Description; }
        }

        public string FileName
        {
            get { return entry.FileName; }
        }

        public int Line
        {
            get { return entry.Line; }
        }

        public int Column
        {
            get { return entry.Column; }
        }

        public string Project
        {
            get { return entry.Project; }
        }

        public vsBuildErrorLevel ErrorLevel
        {
            get { return entry.IsWarning ? vsBuildErrorLevel.vsBuildErrorLevelMedium : vsBuildErrorLevel.vsBuildErrorLevelHigh; }
        }
    }
}
