/*
 * Highlights the directive-marker pair at the caret of one text view. Every caret move or buffer
 * edit first removes the markers this presenter placed and then asks BraceMatchProvider for the
 * pairs at the caret, or at the position just before it. It tags both spans of each pair through
 * the buffer's text-marker tagger and records them in markedSpans. Clear relies on that record,
 * which keeps it able to remove exactly its own tags; closing the view clears them for good.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using System;
using System.Collections.Generic;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    /// <summary>
    /// Follows the caret of one view and marks the directive marker under it, or just before it, and its
    /// partner with the "Rgt - DirectiveMarkerHighlighted" format.
    /// </summary>
    internal sealed class BraceMatchingPresenter
    {
        private readonly IWpfTextView textView;
        private readonly SimpleTagger<TextMarkerTag> markerTagger;
        private readonly BraceMatchProvider braceMatchProvider = new BraceMatchProvider();
        /// <summary>
        /// The tracking spans this presenter has tagged. Clear removes tags by matching against
        /// these, so tags the tagger holds for anything else are left alone.
        /// </summary>
        private readonly List<ITrackingSpan> markedSpans = new List<ITrackingSpan>();

        internal BraceMatchingPresenter(IWpfTextView textView, ITextMarkerProviderFactory textMarkerProviderFactory)
        {
            this.textView = textView;
            this.markerTagger = textMarkerProviderFactory.GetTextMarkerTagger(textView.TextBuffer);
            this.textView.Caret.PositionChanged += (sender, e) => Update();
            this.textView.TextBuffer.Changed += (sender, e) => Update();
            this.textView.Closed += (sender, e) => Clear();
            // The first Update highlights a pair the caret already sits on when the view opens,
            // before any caret or buffer event fires.
            Update();
        }

        private void Update()
        {
            // Clearing first stops highlights from piling up, since each update marks the pair
            // afresh rather than adjusting the old marks.
            Clear();
            SnapshotPoint caret = textView.Caret.Position.BufferPosition;
            // A caret right after "%>" marks the pair as well as one on its first character.
            var pairs = braceMatchProvider.GetBraceMatchingSpans(caret);
            if (pairs.Count == 0 && caret.Position > 0)
            {
                pairs = braceMatchProvider.GetBraceMatchingSpans(caret - 1);
            }
            foreach (var pair in pairs)
            {
                foreach (SnapshotSpan span in new[] { pair.Item1, pair.Item2 })
                {
                    // EdgeExclusive keeps text typed at either edge of a marker out of the
                    // highlighted span.
                    ITrackingSpan trackingSpan = span.Snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive);
                    markerTagger.CreateTagSpan(trackingSpan, new TextMarkerTag(ColorizationClassifierTypes.DirectiveMarkerHighlighted));
                    markedSpans.Add(trackingSpan);
                }
            }
        }

        private void Clear()
        {
            if (markedSpans.Count > 0)
            {
                // Matching is by tracking-span reference, so only the exact spans added in Update
                // are removed.
                markerTagger.RemoveTagSpans(t => markedSpans.Contains(t.Span));
                markedSpans.Clear();
            }
        }
    }
}
