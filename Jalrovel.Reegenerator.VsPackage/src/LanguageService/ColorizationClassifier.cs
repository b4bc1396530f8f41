/*
 * Colours a Reegenerator text buffer. It maps the atoms of the buffer's parsed script to editor
 * classification types. Each atom's ColorFamily name, with ColorizationClassifierTypes.Prefix in
 * front, gives the type name that ColorizationClassifierDefinitions exports. The classifier
 * listens to the buffer and raises ClassificationChanged so that the editor asks again. After an
 * edit it asks for everything from the first change to the end. After a read-only region change it
 * asks only for that region. GetClassificationSpans always walks the atoms of the whole script and
 * uses the requested span only to decide where to start and stop.
 */
using Jalrovel.Reegenerator.Language;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    internal sealed class ColorizationClassifier : IClassifier
    {
        private readonly ITextBuffer textBuffer;
        private readonly IClassificationTypeRegistryService classificationRegistryService;
        private readonly IServiceProvider serviceProvider;

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        internal ColorizationClassifier(ITextBuffer textBuffer, IClassificationTypeRegistryService classificationRegistryService, IServiceProvider serviceProvider)
        {
            this.textBuffer = textBuffer;
            this.classificationRegistryService = classificationRegistryService;
            this.serviceProvider = serviceProvider;
            this.textBuffer.ReadOnlyRegionsChanged += textBuffer_ReadOnlyRegionsChanged;
            // An edit can change the colour of all the text after it (typing "<%" opens a block),
            // so everything from the first change on is classified again.
            this.textBuffer.Changed += textBuffer_Changed;
        }

        private void textBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            if (e.Changes.Count > 0)
            {
                // The editor's change collection is normalized and sorted by position, so the
                // first change is the earliest. For example, after an edit at 40 in a snapshot now
                // 100 long, the span 40 to 100 (length 60) is reported.
                int start = e.Changes[0].NewPosition;
                OnClassificationChanged(new SnapshotSpan(e.After, start, e.After.Length - start));
            }
        }

        private void textBuffer_ReadOnlyRegionsChanged(object sender, SnapshotSpanEventArgs e)
        {
            // The event's span is put on the current snapshot before it is re-raised.
            OnClassificationChanged(new SnapshotSpan(textBuffer.CurrentSnapshot, e.Span));
        }

        private void OnClassificationChanged(SnapshotSpan changeSpan)
        {
            if (ClassificationChanged != null)
            {
                ClassificationChanged(this, new ClassificationChangedEventArgs(changeSpan));
            }
        }

        private IClassificationType GetClassification(ColorFamily colorFamily)
        {
            // For example, ColorFamily.DirectiveMarker gives "Rgt - DirectiveMarker", which equals
            // ColorizationClassifierTypes.DirectiveMarker. An enum member with no matching
            // exported name is looked up under a name that is not defined here.
            var classificationType = ColorizationClassifierTypes.Prefix + colorFamily.ToString();

            return classificationRegistryService.GetClassificationType(classificationType);
        }

        IList<ClassificationSpan> IClassifier.GetClassificationSpans(SnapshotSpan span)
        {
            List<ClassificationSpan> classificationSpans = new List<ClassificationSpan>();

            var atoms = textBuffer.GetScript().Script.AllAtoms;

            var startPosition = span.Start.Position;
            var length = span.Length;

            // Where the request starts decides the first atom. A None result (no atoms) yields no spans.
            Atom.HitTest hitTest = Language.Atom.GetHitTest(atoms, startPosition);

            if (hitTest.Type != Language.Atom.HitTest.EType.None)
            {
                // A Between result with no following atom means the request starts after the last
                // atom, so there is nothing to classify.
                bool atEnd = (hitTest.Type == Language.Atom.HitTest.EType.Between 
                    && hitTest.Atom2 == null);

                if (!atEnd)
                {
                    int coveredLength = 0;

                    int index = atoms.IndexOf(hitTest.Atom2);

                    if (hitTest.Type == Language.Atom.HitTest.EType.Inner)
                    {
                        // The first span is cut to begin at the request start. Example: an atom at
                        // 10 of length 8 and a request starting at 14 give covered 4, a span of 14
                        // to 18, and a next start of 18.
                        coveredLength = (hitTest.Atom2.Position + hitTest.Atom2.Length) - startPosition;

                        classificationSpans.Add(new ClassificationSpan(
                            new SnapshotSpan(span.Snapshot, new Span(startPosition, coveredLength)), 
                            GetClassification(hitTest.Atom2.ColorFamily)));

                        startPosition += coveredLength;

                        // Continue with the next atom
                        ++index;
                    }

                    // coveredLength counts characters consumed from the request start, gaps
                    // included. The last atom taken may run past the end of the request.
                    while (coveredLength < length && index < atoms.Count)
                    {
                        // Example: the start is 18 and the next atom sits at 21 with length 5. The
                        // gap of 3 is skipped, the span 21 to 26 is added, and covered grows by 8.
                        var atom = atoms[index++];

                        // The gap before the atom is skipped without a classification but still
                        // counts toward coveredLength.
                        var spanLength = atom.Position - startPosition;

                        coveredLength += spanLength;

                        startPosition += spanLength;

                        spanLength = atom.Length;

                        classificationSpans.Add(new ClassificationSpan(
                            new SnapshotSpan(span.Snapshot, new Span(startPosition, spanLength)), 
                            GetClassification(atom.ColorFamily)));

                        coveredLength += spanLength;
                        startPosition += spanLength;
                    }
                }
            }

            return classificationSpans;
        }
    }
}
