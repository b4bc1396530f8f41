// Stand-in for Visual Studio (not a rebuild of it): open documents and their text (EnvDTE Document, TextDocument,
// EditPoint/TextPoint/VirtualPoint, TextSelection), windows, and the IDE events the project's code hooks.
namespace VisualStudio
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using EnvDTE;

    /// <summary> A file open in an editor: its text, whether it is saved, and the selection (start and end offsets). </summary>
    public class DocumentModel
    {
        public DocumentModel(string fullName)
        {
            FullName = fullName;
            Text = File.Exists(fullName) ? File.ReadAllText(fullName) : string.Empty;
            Saved = true;
        }

        public string FullName { get; private set; }

        public string Text { get; private set; }

        public bool Saved { get; set; }

        /// <summary> The selection's anchor and active (caret) offsets, 0-based. </summary>
        public int Anchor { get; set; }

        public int Active { get; set; }

        /// <summary> Replaces text; the selection moves with the text after the change. </summary>
        public void Replace(int start, int length, string text)
        {
            Text = Text.Substring(0, start) + text + Text.Substring(start + length);
            Saved = false;
            Anchor = Shift(Anchor, start, length, text.Length);
            Active = Shift(Active, start, length, text.Length);
        }

        private static int Shift(int offset, int start, int length, int inserted)
        {
            if (offset <= start)
            {
                return offset;
            }
            return offset >= start + length ? offset - length + inserted : start + inserted;
        }

        public void Save()
        {
            // This always writes UTF-8 with a byte order mark, whatever encoding the file had,
            // while Visual Studio keeps the file's own encoding.
            File.WriteAllText(FullName, Text, new UTF8Encoding(true));
            Saved = true;
        }

        /// <summary> The lines' start offsets. </summary>
        public int[] LineStarts
        {
            get
            {
                return new[] { 0 }.Concat(Text.Select((c, i) => new { c, i }).Where(x => x.c == '\n').Select(x => x.i + 1)).ToArray();
            }
        }

        /// <summary> The offset of a 1-based line and line offset. </summary>
        public int OffsetOf(int line, int lineCharOffset)
        {
            int[] starts = LineStarts;
            line = Math.Max(1, Math.Min(line, starts.Length));
            return Math.Min(starts[line - 1] + lineCharOffset - 1, LineEnd(line));
        }

        /// <summary> The offset of the end of a 1-based line, before its line break. </summary>
        public int LineEnd(int line)
        {
            int[] starts = LineStarts;
            int end = line < starts.Length ? starts[line] - 1 : Text.Length;
            return end > starts[line - 1] && Text[end - 1] == '\r' && line < starts.Length ? end - 1 : end;
        }

        public int LineOf(int offset)
        {
            return LineStarts.Count(s => s <= offset);
        }
    }

    /// <summary> EnvDTE.Document. </summary>
    public class DocumentNode
    {
        private readonly Ide ide;
        private readonly DocumentModel model;

        public DocumentNode(Ide ide, DocumentModel model)
        {
            this.ide = ide;
            this.model = model;
        }

        public string FullName
        {
            get { return model.FullName; }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(model.FullName); }
        }

        public string Path
        {
            get { return System.IO.Path.GetDirectoryName(model.FullName) + System.IO.Path.DirectorySeparatorChar; }
        }

        public string Kind
        {
            get { return "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}"; }
        }

        public bool Saved
        {
            get { return model.Saved; }
            set { model.Saved = value; }
        }

        public bool ReadOnly
        {
            // This is always false here, even for a read-only file, while Visual Studio reports
            // whether the document can be written.
            get { return false; }
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public ProjectItem ProjectItem
        {
            get
            {
                ItemModel item = ide.Model.FindItem(model.FullName);
                return item == null ? null : ide.GetProjectItem(item);
            }
        }

        public Window ActiveWindow
        {
            get { return ComProxy.Create<Window>(new WindowNode(ide, Name, "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}", model)); }
        }

        public object Selection
        {
            get { return ComProxy.Create<TextSelection>(new TextSelectionNode(ide, model)); }
        }

        /// <summary>
        /// ModelKind is ignored and a TextDocument always comes back, while in Visual Studio the
        /// argument picks which object is returned.
        /// </summary>
        public object Object(string ModelKind)
        {
            return ComProxy.Create<TextDocument>(new TextDocumentNode(ide, model));
        }

        public void Activate()
        {
            ide.ActiveDocumentModel = model;
        }

        /// <summary>
        /// FileName is ignored and success is always reported, while in Visual Studio a file name
        /// saves the document under that name.
        /// </summary>
        public vsSaveStatus Save(string FileName)
        {
            ide.SaveDocument(model);
            return vsSaveStatus.vsSaveSucceeded;
        }

        /// <summary>
        /// Only vsSaveChangesYes saves here, and a prompt is treated as no without asking, while
        /// Visual Studio asks the user.
        /// </summary>
        public void Close(vsSaveChanges Save)
        {
            if (Save == vsSaveChanges.vsSaveChangesYes)
            {
                ide.SaveDocument(model);
            }
            ide.OpenDocuments.Remove(model);
            if (ide.ActiveDocumentModel == model)
            {
                ide.ActiveDocumentModel = ide.OpenDocuments.LastOrDefault();
            }
        }
    }

    /// <summary> EnvDTE.TextDocument. </summary>
    public class TextDocumentNode
    {
        private readonly Ide ide;
        private readonly DocumentModel model;

        public TextDocumentNode(Ide ide, DocumentModel model)
        {
            this.ide = ide;
            this.model = model;
        }

        public TextPoint StartPoint
        {
            get { return PointNode.Create(ide, model, 0); }
        }

        public TextPoint EndPoint
        {
            get { return PointNode.Create(ide, model, model.Text.Length); }
        }

        public TextSelection Selection
        {
            get { return ComProxy.Create<TextSelection>(new TextSelectionNode(ide, model)); }
        }

        public EditPoint CreateEditPoint(TextPoint TextPoint)
        {
            return PointNode.Create(ide, model, TextPoint == null ? 0 : PointNode.OffsetOf(TextPoint));
        }

        /// <summary>
        /// This gives the file extension here, not a language name such as Visual Studio's
        /// "CSharp", and its setter ignores the value.
        /// </summary>
        public string Language
        {
            get { return System.IO.Path.GetExtension(model.FullName).TrimStart('.'); }
            set { }
        }
    }

    /// <summary> EnvDTE.EditPoint, TextPoint and VirtualPoint: a position in a document's text. </summary>
    public class PointNode
    {
        private readonly Ide ide;
        private readonly DocumentModel model;
        private int offset;

        private PointNode(Ide ide, DocumentModel model, int offset)
        {
            this.ide = ide;
            this.model = model;
            this.offset = offset;
        }

        internal static EditPoint Create(Ide ide, DocumentModel model, int offset)
        {
            return ComProxy.Create<EditPoint>(new PointNode(ide, model, Math.Max(0, Math.Min(offset, model.Text.Length))), typeof(VirtualPoint), typeof(TextPoint));
        }

        internal static int OffsetOf(TextPoint point)
        {
            return ((PointNode)ComProxy.TargetOf(point)).offset;
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public TextDocument Parent
        {
            get { return ComProxy.Create<TextDocument>(new TextDocumentNode(ide, model)); }
        }

        public int Line
        {
            get { return model.LineOf(offset); }
        }

        public int LineCharOffset
        {
            get { return offset - model.LineStarts[Line - 1] + 1; }
        }

        public int AbsoluteCharOffset
        {
            get { return offset + 1; }
        }

        public EditPoint CreateEditPoint()
        {
            return Create(ide, model, offset);
        }

        public void StartOfLine()
        {
            offset = model.LineStarts[Line - 1];
        }

        public void EndOfLine()
        {
            offset = model.LineEnd(Line);
        }

        public void LineDown(int Count)
        {
            offset = model.OffsetOf(Line + Count, 1);
        }

        public void MoveToPoint(TextPoint Point)
        {
            offset = OffsetOf(Point);
        }

        public void MoveToLineAndOffset(int Line, int Offset)
        {
            offset = model.OffsetOf(Line, Offset);
        }

        /// <summary> The end offset of a point or a character count from here. </summary>
        private int EndOf(object pointOrCount)
        {
            return pointOrCount is TextPoint ? OffsetOf((TextPoint)pointOrCount) : Math.Max(0, Math.Min(model.Text.Length, offset + Convert.ToInt32(pointOrCount)));
        }

        public string GetText(object PointOrCount)
        {
            int end = EndOf(PointOrCount);
            return model.Text.Substring(Math.Min(offset, end), Math.Abs(end - offset));
        }

        /// <summary> The text of lines Start to ExclusiveEnd - 1, each with its line break. </summary>
        public string GetLines(int Start, int ExclusiveEnd)
        {
            int start = model.OffsetOf(Start, 1);
            int end = ExclusiveEnd > model.LineStarts.Length ? model.Text.Length : model.OffsetOf(ExclusiveEnd, 1);
            return model.Text.Substring(start, end - start);
        }

        public void Insert(string Text)
        {
            model.Replace(offset, 0, Text);
            offset += Text.Length;
        }

        public void Delete(object PointOrCount)
        {
            int end = EndOf(PointOrCount);
            int start = Math.Min(offset, end);
            model.Replace(start, Math.Abs(end - offset), string.Empty);
            offset = start;
        }

        /// <summary>
        /// Flags are ignored here, so no vsEPReplaceTextOptions apply, while in Visual Studio they
        /// can keep markers or normalize line breaks and tabs.
        /// </summary>
        public void ReplaceText(object PointOrCount, string Text, int Flags)
        {
            Delete(PointOrCount);
            Insert(Text);
        }
    }

    /// <summary> EnvDTE.TextSelection: the document's selection. </summary>
    public class TextSelectionNode
    {
        private readonly Ide ide;
        private readonly DocumentModel model;

        public TextSelectionNode(Ide ide, DocumentModel model)
        {
            this.ide = ide;
            this.model = model;
        }

        public DTE DTE
        {
            get { return ide.Dte; }
        }

        public bool IsEmpty
        {
            get { return model.Anchor == model.Active; }
        }

        public string Text
        {
            get { return model.Text.Substring(Math.Min(model.Anchor, model.Active), Math.Abs(model.Active - model.Anchor)); }
            set { Insert(value, (int)vsInsertFlags.vsInsertFlagsContainNewText); }
        }

        public VirtualPoint ActivePoint
        {
            get { return (VirtualPoint)PointNode.Create(ide, model, model.Active); }
        }

        public VirtualPoint AnchorPoint
        {
            get { return (VirtualPoint)PointNode.Create(ide, model, model.Anchor); }
        }

        public VirtualPoint TopPoint
        {
            get { return (VirtualPoint)PointNode.Create(ide, model, Math.Min(model.Anchor, model.Active)); }
        }

        public VirtualPoint BottomPoint
        {
            get { return (VirtualPoint)PointNode.Create(ide, model, Math.Max(model.Anchor, model.Active)); }
        }

        public void MoveToLineAndOffset(int Line, int Offset, bool Extend)
        {
            model.Active = model.OffsetOf(Line, Offset);
            if (!Extend)
            {
                model.Anchor = model.Active;
            }
        }

        public void MoveToPoint(TextPoint Point, bool Extend)
        {
            model.Active = PointNode.OffsetOf(Point);
            if (!Extend)
            {
                model.Anchor = model.Active;
            }
        }

        /// <summary>
        /// The flags argument is ignored, so the selection always collapses to the end of the new
        /// text, and setting Text collapses it too. In Visual Studio the flags can keep the new
        /// text selected or collapse to its start.
        /// </summary>
        public void Insert(string Text, int vsInsertFlagsCollapseToEndValue)
        {
            int start = Math.Min(model.Anchor, model.Active);
            model.Replace(start, Math.Abs(model.Active - model.Anchor), Text);
            model.Anchor = model.Active = start + Text.Length;
        }
    }

    /// <summary> EnvDTE.Windows: the document windows and the tool windows the code activates. </summary>
    public class WindowsNode
    {
        private readonly Ide ide;

        public WindowsNode(Ide ide)
        {
            this.ide = ide;
        }

        public int Count
        {
            get { return ide.OpenDocuments.Count + 1; }
        }

        public Window Item(object index)
        {
            string kind = Convert.ToString(index);
            return ComProxy.Create<Window>(new WindowNode(ide, kind, kind, null));
        }
    }

    /// <summary> EnvDTE.Window. </summary>
    public class WindowNode
    {
        private readonly Ide ide;
        private readonly DocumentModel document;

        public WindowNode(Ide ide, string caption, string kind, DocumentModel document)
        {
            this.ide = ide;
            Caption = caption;
            ObjectKind = kind;
            this.document = document;
        }

        public string Caption { get; set; }

        public string ObjectKind { get; private set; }

        public string Kind
        {
            get { return document == null ? "Tool" : "Document"; }
        }

        public bool Visible { get; set; } = true;

        public Document Document
        {
            get { return document == null ? null : ide.GetDocument(document); }
        }

        /// <summary> The stand-in tells which window was activated. </summary>
        public void Activate()
        {
            if (document != null)
            {
                ide.ActiveDocumentModel = document;
            }
            ide.ActivatedWindows.Add(document == null ? ObjectKind : document.FullName);
        }

        public void Close(vsSaveChanges SaveChanges)
        {
            if (document != null)
            {
                ide.GetDocument(document).Close(SaveChanges);
            }
        }
    }

    public partial class Ide
    {
        /// <summary> The windows activated so far: document paths and tool window kinds. </summary>
        public System.Collections.Generic.List<string> ActivatedWindows { get; } = new System.Collections.Generic.List<string>();
    }

    /// <summary> EnvDTE.Events: the document and build events the stand-in raises. </summary>
    public class EventsNode
    {
        private readonly Ide ide;
        private readonly DocumentEventsNode documentEvents = new DocumentEventsNode();
        private readonly BuildEventsNode buildEvents = new BuildEventsNode();

        public EventsNode(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary>
        /// Document is ignored, so handlers hear the saves of every document, while in Visual
        /// Studio a document limits the events to that one.
        /// </summary>
        public DocumentEvents get_DocumentEvents(Document Document)
        {
            return ComProxy.Create<DocumentEvents>(documentEvents);
        }

        public BuildEvents BuildEvents
        {
            get { return ComProxy.Create<BuildEvents>(buildEvents); }
        }

        internal void RaiseDocumentSaved(Document document)
        {
            documentEvents.Raise(document);
        }

        internal void RaiseBuildBegin(vsBuildScope scope, vsBuildAction action)
        {
            buildEvents.RaiseBegin(scope, action);
        }
    }

    /// <summary> EnvDTE.DocumentEvents. </summary>
    public class DocumentEventsNode
    {
        /// <summary>
        /// Only DocumentSaved is raised here, through RaiseDocumentSaved, while Visual Studio also
        /// raises DocumentOpening, DocumentOpened and DocumentClosing.
        /// </summary>
        public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;

        internal void Raise(Document document)
        {
            DocumentSaved?.Invoke(document);
        }
    }

    /// <summary> EnvDTE.BuildEvents. </summary>
    public class BuildEventsNode
    {
        /// <summary>
        /// Only OnBuildBegin is raised here, while Visual Studio also raises OnBuildDone and the
        /// per-project build events.
        /// </summary>
        public event _dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;

        internal void RaiseBegin(vsBuildScope scope, vsBuildAction action)
        {
            OnBuildBegin?.Invoke(scope, action);
        }
    }
}
