// Stand-in for Visual Studio's editor (not a rebuild of it): the completion broker and its sessions. A session asks
// every completion source of the buffer's content type for its completion sets at the trigger point, selects the
// best match of the first set, and on commit replaces the set's applicable span by the selected insertion text.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;

    /// <summary> ICompletionBroker. </summary>
    public class CompletionBrokerNode
    {
        private readonly TextEditor editor;

        public CompletionBrokerNode(TextEditor editor)
        {
            this.editor = editor;
        }

        /// <summary> Starts a session at the caret; it is dismissed at once when no source offers a set. </summary>
        public ICompletionSession TriggerCompletion(ITextView textView)
        {
            SnapshotPoint caret = textView.Caret.Position.BufferPosition;
            var session = new CompletionSessionNode(editor, textView, caret.Snapshot.CreateTrackingPoint(caret.Position, PointTrackingMode.Negative));
            editor.LastSession = session;
            session.Start();
            return session.Proxy;
        }
    }

    /// <summary> ICompletionSession. </summary>
    public class CompletionSessionNode : ProxyTarget
    {
        private readonly TextEditor editor;
        private readonly ITrackingPoint triggerPoint;
        private readonly ObservableCollection<CompletionSet> sets = new ObservableCollection<CompletionSet>();

        public CompletionSessionNode(TextEditor editor, ITextView textView, ITrackingPoint triggerPoint)
        {
            this.editor = editor;
            this.triggerPoint = triggerPoint;
            TextView = textView;
            CompletionSets = new ReadOnlyObservableCollection<CompletionSet>(sets);
            Proxy = ComProxy.Create<ICompletionSession>(this);
        }

        internal ICompletionSession Proxy { get; private set; }

        public ITextView TextView { get; private set; }

        public ReadOnlyObservableCollection<CompletionSet> CompletionSets { get; private set; }

        public CompletionSet SelectedCompletionSet { get; set; }

        public bool IsDismissed { get; private set; }

        public event EventHandler Dismissed;

        public event EventHandler Committed;

        public ITrackingPoint GetTriggerPoint(ITextBuffer textBuffer)
        {
            return textBuffer == triggerPoint.TextBuffer ? triggerPoint : null;
        }

        public SnapshotPoint? GetTriggerPoint(ITextSnapshot textSnapshot)
        {
            return textSnapshot.TextBuffer == triggerPoint.TextBuffer ? triggerPoint.GetPoint(textSnapshot) : (SnapshotPoint?)null;
        }

        public void Start()
        {
            var found = new List<CompletionSet>();
            foreach (ICompletionSourceProvider provider in editor.Parts<ICompletionSourceProvider>())
            {
                ICompletionSource source = provider.TryCreateCompletionSource(TextView.TextBuffer);
                if (source != null)
                {
                    source.AugmentCompletionSession(Proxy, found);
                    source.Dispose();
                }
            }
            found.ForEach(sets.Add);
            if (sets.Count == 0)
            {
                Dismiss();
                return;
            }
            SelectedCompletionSet = sets[0];
            SelectedCompletionSet.SelectBestMatch();
        }

        public void Commit()
        {
            Completion completion = SelectedCompletionSet == null ? null : SelectedCompletionSet.SelectionStatus.Completion;
            if (completion != null)
            {
                ITextSnapshot snapshot = TextView.TextBuffer.CurrentSnapshot;
                ((TextBufferNode)ComProxy.TargetOf(TextView.TextBuffer)).Replace(SelectedCompletionSet.ApplicableTo.GetSpan(snapshot), completion.InsertionText);
            }
            Committed?.Invoke(Proxy, EventArgs.Empty);
            Dismiss();
        }

        public void Dismiss()
        {
            if (!IsDismissed)
            {
                IsDismissed = true;
                Dismissed?.Invoke(Proxy, EventArgs.Empty);
            }
        }
    }
}
