// Stand-in for Visual Studio's editor (not a rebuild of it): the text model. A buffer holds a chain of immutable
// snapshots, one per edit; a snapshot answers its text and lines; tracking spans and points follow the edits.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Utilities;

    /// <summary> The target of editor proxies; it equals its proxies (a proxy passes Equals to it), so List.Contains works. </summary>
    public abstract class ProxyTarget
    {
        public override bool Equals(object obj)
        {
            return obj != null && ReferenceEquals(ComProxy.TargetOf(obj), this);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }
    }

    /// <summary> ITextBuffer. </summary>
    public class TextBufferNode : ProxyTarget
    {
        public TextBufferNode(string text)
        {
            Proxy = ComProxy.Create<ITextBuffer>(this);
            Current = new SnapshotNode(this, text, null);
        }

        public ITextBuffer Proxy { get; private set; }

        internal SnapshotNode Current { get; private set; }

        public PropertyCollection Properties { get; } = new PropertyCollection();

        public ITextSnapshot CurrentSnapshot
        {
            get { return Current.Proxy; }
        }

        /// <summary>
        /// Only Changed is raised here, after each Replace, while Visual Studio also raises
        /// ChangedHighPriority, ChangedLowPriority and PostChanged, with Changing before the edit.
        /// </summary>
        public event EventHandler<TextContentChangedEventArgs> Changed;

        /// <summary>
        /// This is never raised here: the stub has no read-only regions, and Replace edits any
        /// span.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged;

        /// <summary> Replaces a span of the current text: a new snapshot, then Changed. </summary>
        public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
        {
            // No check is made for an edit in progress or a read-only region, while in Visual
            // Studio a Replace made during an open edit throws InvalidOperationException.
            SnapshotNode before = Current;
            var change = new TextChangeNode(replaceSpan.Start, replaceSpan.Length, replaceWith.Length);
            Current = new SnapshotNode(this, before.Text.Remove(replaceSpan.Start, replaceSpan.Length).Insert(replaceSpan.Start, replaceWith), before.VersionNode);
            before.VersionNode.Change = change;
            before.VersionNode.NextNode = Current.VersionNode;
            Changed?.Invoke(Proxy, new TextContentChangedEventArgs(before.Proxy, Current.Proxy, EditOptions.None, null));
            return Current.Proxy;
        }

        public ITextSnapshot Insert(int position, string text)
        {
            return Replace(new Span(position, 0), text);
        }
    }

    /// <summary> ITextDocument: the file a buffer was read from. </summary>
    public class EditorDocumentNode : ProxyTarget
    {
        public EditorDocumentNode(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Only the path is kept here, while Visual Studio's ITextDocument also knows its encoding
        /// and dirty state and can save and reload.
        /// </summary>
        public string FilePath { get; private set; }
    }

    /// <summary> ITextSnapshot: the text of one version, with its line starts. </summary>
    public class SnapshotNode : ProxyTarget
    {
        private readonly TextBufferNode buffer;
        private readonly List<int> lineStarts = new List<int> { 0 };
        private readonly List<int> lineEnds = new List<int>();

        internal SnapshotNode(TextBufferNode buffer, string text, VersionNode previous)
        {
            this.buffer = buffer;
            Text = text;
            VersionNode = new VersionNode(previous == null ? 0 : previous.VersionNumber + 1);
            Proxy = ComProxy.Create<ITextSnapshot>(this);
            for (int i = 0; i < text.Length; i++)
            {
                // Only \r, \n and \r\n end lines here, while the Visual Studio editor also breaks
                // lines at the next-line, line separator and paragraph separator characters.
                if (text[i] == '\r' || text[i] == '\n')
                {
                    lineEnds.Add(i);
                    i += text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 1 : 0;
                    lineStarts.Add(i + 1);
                }
            }
            lineEnds.Add(text.Length);
        }

        internal string Text { get; private set; }

        internal VersionNode VersionNode { get; private set; }

        internal ITextSnapshot Proxy { get; private set; }

        public ITextBuffer TextBuffer
        {
            get { return buffer.Proxy; }
        }

        public ITextVersion Version
        {
            get { return VersionNode.Proxy; }
        }

        public int Length
        {
            get { return Text.Length; }
        }

        public int LineCount
        {
            get { return lineStarts.Count; }
        }

        public char this[int position]
        {
            get { return Text[position]; }
        }

        public string GetText()
        {
            return Text;
        }

        public string GetText(Span span)
        {
            return Text.Substring(span.Start, span.Length);
        }

        public int GetLineNumberFromPosition(int position)
        {
            if (position < 0 || position > Text.Length)
            {
                throw new ArgumentOutOfRangeException("position");
            }
            int index = lineStarts.BinarySearch(position);
            return index >= 0 ? index : ~index - 1;
        }

        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber)
        {
            if (lineNumber < 0 || lineNumber >= lineStarts.Count)
            {
                throw new ArgumentOutOfRangeException("lineNumber");
            }
            return ComProxy.Create<ITextSnapshotLine>(new LineNode(this, lineNumber));
        }

        public ITextSnapshotLine GetLineFromPosition(int position)
        {
            return GetLineFromLineNumber(GetLineNumberFromPosition(position));
        }

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode)
        {
            return ComProxy.Create<ITrackingSpan>(new TrackingSpanNode(this, span, trackingMode));
        }

        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode)
        {
            return ComProxy.Create<ITrackingPoint>(new TrackingPointNode(this, position, trackingMode));
        }

        internal int LineStart(int line)
        {
            return lineStarts[line];
        }

        /// <summary> The end of a line, its line break excluded. </summary>
        internal int LineEnd(int line)
        {
            return lineEnds[line];
        }

        internal static SnapshotNode Of(ITextSnapshot snapshot)
        {
            return (SnapshotNode)ComProxy.TargetOf(snapshot);
        }

        /// <summary>
        /// Carries a position of this snapshot through the edits up to <paramref name="to"/>: a position inside or at an
        /// edit goes to its end when <paramref name="positive"/>, else to its start.
        /// </summary>
        internal int Track(int position, SnapshotNode to, bool positive)
        {
            for (VersionNode version = VersionNode; version.VersionNumber < to.VersionNode.VersionNumber; version = version.NextNode)
            {
                TextChangeNode change = version.Change;
                if (position > change.OldEnd || (position == change.OldEnd && change.OldLength > 0))
                {
                    position += change.Delta;
                }
                else if (position >= change.OldPosition)
                {
                    position = positive ? change.NewEnd : change.OldPosition;
                }
            }
            return position;
        }
    }

    /// <summary> ITextSnapshotLine. </summary>
    public class LineNode : ProxyTarget
    {
        private readonly SnapshotNode snapshot;

        public LineNode(SnapshotNode snapshot, int lineNumber)
        {
            this.snapshot = snapshot;
            LineNumber = lineNumber;
        }

        public int LineNumber { get; private set; }

        public ITextSnapshot Snapshot
        {
            get { return snapshot.Proxy; }
        }

        public SnapshotPoint Start
        {
            get { return new SnapshotPoint(snapshot.Proxy, snapshot.LineStart(LineNumber)); }
        }

        public SnapshotPoint End
        {
            get { return new SnapshotPoint(snapshot.Proxy, snapshot.LineEnd(LineNumber)); }
        }

        public SnapshotSpan Extent
        {
            get { return new SnapshotSpan(Start, End); }
        }

        public int Length
        {
            get { return End - Start; }
        }

        public string GetText()
        {
            return Extent.GetText();
        }
    }

    /// <summary> ITextVersion: its number and the edit that leads to the next version. </summary>
    public class VersionNode : ProxyTarget
    {
        public VersionNode(int versionNumber)
        {
            VersionNumber = versionNumber;
            Proxy = ComProxy.Create<ITextVersion>(this);
        }

        internal ITextVersion Proxy { get; private set; }

        internal TextChangeNode Change { get; set; }

        internal VersionNode NextNode { get; set; }

        public int VersionNumber { get; private set; }

        public INormalizedTextChangeCollection Changes
        {
            get { return Change == null ? null : ComProxy.Create<INormalizedTextChangeCollection>(new List<ITextChange> { ComProxy.Create<ITextChange>(Change) }); }
        }
    }

    /// <summary> ITextChange: one replacement. </summary>
    public class TextChangeNode
    {
        public TextChangeNode(int position, int oldLength, int newLength)
        {
            OldPosition = NewPosition = position;
            OldLength = oldLength;
            NewLength = newLength;
        }

        public int OldPosition { get; private set; }

        public int NewPosition { get; private set; }

        public int OldLength { get; private set; }

        public int NewLength { get; private set; }

        public int OldEnd
        {
            get { return OldPosition + OldLength; }
        }

        public int NewEnd
        {
            get { return NewPosition + NewLength; }
        }

        public int Delta
        {
            get { return NewLength - OldLength; }
        }
    }

    /// <summary> ITrackingSpan. </summary>
    public class TrackingSpanNode : ProxyTarget
    {
        private readonly SnapshotNode snapshot;
        private readonly Span span;

        public TrackingSpanNode(SnapshotNode snapshot, Span span, SpanTrackingMode trackingMode)
        {
            this.snapshot = snapshot;
            this.span = span;
            TrackingMode = trackingMode;
        }

        public SpanTrackingMode TrackingMode { get; private set; }

        public ITextBuffer TextBuffer
        {
            get { return snapshot.TextBuffer; }
        }

        /// <summary>
        /// The target is not checked to be of this buffer, while Visual Studio throws
        /// ArgumentException for a snapshot of another buffer.
        /// </summary>
        public SnapshotSpan GetSpan(ITextSnapshot target)
        {
            SnapshotNode to = SnapshotNode.Of(target);
            bool startPositive = TrackingMode == SpanTrackingMode.EdgeExclusive || TrackingMode == SpanTrackingMode.EdgePositive;
            bool endPositive = TrackingMode == SpanTrackingMode.EdgeInclusive || TrackingMode == SpanTrackingMode.EdgePositive;
            int start = snapshot.Track(span.Start, to, startPositive);
            int end = Math.Max(start, snapshot.Track(span.End, to, endPositive));
            return new SnapshotSpan(target, start, end - start);
        }

        public string GetText(ITextSnapshot target)
        {
            return GetSpan(target).GetText();
        }
    }

    /// <summary> ITrackingPoint. </summary>
    public class TrackingPointNode : ProxyTarget
    {
        private readonly SnapshotNode snapshot;
        private readonly int position;

        public TrackingPointNode(SnapshotNode snapshot, int position, PointTrackingMode trackingMode)
        {
            this.snapshot = snapshot;
            this.position = position;
            TrackingMode = trackingMode;
        }

        public PointTrackingMode TrackingMode { get; private set; }

        public ITextBuffer TextBuffer
        {
            get { return snapshot.TextBuffer; }
        }

        /// <summary>
        /// As in TrackingSpanNode.GetSpan, the target's buffer is not checked here, unlike in
        /// Visual Studio.
        /// </summary>
        public int GetPosition(ITextSnapshot target)
        {
            return snapshot.Track(position, SnapshotNode.Of(target), TrackingMode == PointTrackingMode.Positive);
        }

        public SnapshotPoint GetPoint(ITextSnapshot target)
        {
            return new SnapshotPoint(target, GetPosition(target));
        }
    }
}
