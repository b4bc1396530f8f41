// Stand-in for Visual Studio's editor (not a rebuild of it): the text view of one buffer, its caret and selection,
// its legacy adapter (IVsTextView) with the command filter chain that key strokes and commands go through, and the
// adapter service that links the two.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Editor;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Utilities;

    /// <summary> IWpfTextView (no visual: VisualElement is not answered). </summary>
    public class TextViewNode : ProxyTarget
    {
        public TextViewNode(TextBufferNode buffer)
        {
            Buffer = buffer;
            Proxy = ComProxy.Create<IWpfTextView>(this);
            Caret = ComProxy.Create<ITextCaret>(new CaretNode(this));
            Selection = ComProxy.Create<ITextSelection>(new SelectionNode());
            TextViewModel = ComProxy.Create<ITextViewModel>(new TextViewModelNode(buffer));
        }

        internal TextBufferNode Buffer { get; private set; }

        internal IWpfTextView Proxy { get; private set; }

        public ITextBuffer TextBuffer
        {
            get { return Buffer.Proxy; }
        }

        public ITextSnapshot TextSnapshot
        {
            get { return Buffer.CurrentSnapshot; }
        }

        public ITextCaret Caret { get; private set; }

        public ITextSelection Selection { get; private set; }

        public ITextViewModel TextViewModel { get; private set; }

        public PropertyCollection Properties { get; } = new PropertyCollection();

        public event EventHandler Closed;

        internal void Close()
        {
            Closed?.Invoke(Proxy, EventArgs.Empty);
        }
    }

    /// <summary> ITextCaret: a point that follows edits (it stays after text typed at it). </summary>
    public class CaretNode : ProxyTarget
    {
        private readonly TextViewNode view;
        private ITrackingPoint point;

        public CaretNode(TextViewNode view)
        {
            this.view = view;
            point = view.TextSnapshot.CreateTrackingPoint(0, PointTrackingMode.Positive);
        }

        public CaretPosition Position
        {
            get
            {
                SnapshotPoint bufferPosition = point.GetPoint(view.TextSnapshot);
                return new CaretPosition(new VirtualSnapshotPoint(bufferPosition), ComProxy.Create<IMappingPoint>(new MappingPointNode(bufferPosition)), PositionAffinity.Successor);
            }
        }

        public event EventHandler<CaretPositionChangedEventArgs> PositionChanged;

        public CaretPosition MoveTo(SnapshotPoint bufferPosition)
        {
            CaretPosition old = Position;
            point = bufferPosition.Snapshot.CreateTrackingPoint(bufferPosition.Position, PointTrackingMode.Positive);
            PositionChanged?.Invoke(view.Proxy, new CaretPositionChangedEventArgs(view.Proxy, old, Position));
            return Position;
        }
    }

    /// <summary> ITextSelection: stream selection only. </summary>
    public class SelectionNode
    {
        public TextSelectionMode Mode
        {
            get { return TextSelectionMode.Stream; }
        }
    }

    /// <summary> ITextViewModel: the view shows its buffer as it is (no projection). </summary>
    public class TextViewModelNode
    {
        private readonly TextBufferNode buffer;

        public TextViewModelNode(TextBufferNode buffer)
        {
            this.buffer = buffer;
        }

        public ITextBuffer DataBuffer
        {
            get { return buffer.Proxy; }
        }
    }

    /// <summary> IMappingPoint of a view without projection: the point itself, in its own buffer only. </summary>
    public class MappingPointNode
    {
        private readonly SnapshotPoint point;

        public MappingPointNode(SnapshotPoint point)
        {
            this.point = point;
        }

        public SnapshotPoint? GetPoint(ITextBuffer targetBuffer, PositionAffinity affinity)
        {
            return targetBuffer == point.Snapshot.TextBuffer ? point : (SnapshotPoint?)null;
        }

        public SnapshotPoint? GetPoint(Predicate<ITextBuffer> match, PositionAffinity affinity)
        {
            return match(point.Snapshot.TextBuffer) ? point : (SnapshotPoint?)null;
        }
    }

    /// <summary>
    /// IVsTextView: the legacy adapter of a view. Commands enter at the last filter added; each filter passes what it
    /// does not handle to the target it was given, and the editor's own command handling is the last one.
    /// </summary>
    public class VsTextViewNode : ProxyTarget
    {
        private readonly TextViewNode view;
        private IOleCommandTarget head;

        public VsTextViewNode(TextViewNode view)
        {
            this.view = view;
            head = new EditorCommands(view);
        }

        public int AddCommandFilter(IOleCommandTarget pNewCmdTarg, out IOleCommandTarget ppNextCmdTarg)
        {
            ppNextCmdTarg = head;
            head = pNewCmdTarg;
            return VSConstants.S_OK;
        }

        public int GetCaretPos(out int piLine, out int piColumn)
        {
            SnapshotPoint caret = view.Caret.Position.BufferPosition;
            ITextSnapshotLine line = caret.GetContainingLine();
            piLine = line.LineNumber;
            piColumn = caret.Position - line.Start.Position;
            return VSConstants.S_OK;
        }

        /// <summary> Runs a command as a key stroke or menu would: through the filter chain. </summary>
        internal int Exec(Guid group, uint id, IntPtr input)
        {
            return head.Exec(ref group, id, 0, input, IntPtr.Zero);
        }
    }

    /// <summary> The editor's own command handling: a typed character, or Enter's line break, goes into the buffer at the caret. </summary>
    public class EditorCommands : IOleCommandTarget
    {
        private const int NotSupported = unchecked((int)0x80040100); // OLECMDERR_E_NOTSUPPORTED
        private readonly TextViewNode view;

        public EditorCommands(TextViewNode view)
        {
            this.view = view;
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup == VSConstants.VSStd2K && nCmdID == (uint)VSConstants.VSStd2KCmdID.RETURN)
            {
                view.Buffer.Insert(view.Caret.Position.BufferPosition.Position, "\r\n");
                return VSConstants.S_OK;
            }
            if (pguidCmdGroup != VSConstants.VSStd2K || nCmdID != (uint)VSConstants.VSStd2KCmdID.TYPECHAR)
            {
                return NotSupported;
            }
            char typed = (char)(ushort)Marshal.GetObjectForNativeVariant(pvaIn);
            view.Buffer.Insert(view.Caret.Position.BufferPosition.Position, typed.ToString());
            return VSConstants.S_OK;
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return NotSupported;
        }
    }

    /// <summary> IVsEditorAdaptersFactoryService: the view of each legacy adapter. </summary>
    public class EditorAdaptersNode
    {
        private readonly Dictionary<IVsTextView, IWpfTextView> views = new Dictionary<IVsTextView, IWpfTextView>();

        internal void Add(IVsTextView adapter, IWpfTextView view)
        {
            views[adapter] = view;
        }

        public IWpfTextView GetWpfTextView(IVsTextView viewAdapter)
        {
            IWpfTextView view;
            return views.TryGetValue(viewAdapter, out view) ? view : null;
        }
    }
}
