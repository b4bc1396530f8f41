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
            // A change to read-only regions raises ClassificationChanged for that span, so the
            // editor asks for its classifications again.
            this.textBuffer.ReadOnlyRegionsChanged += textBuffer_ReadOnlyRegionsChanged;
        }

        private void textBuffer_ReadOnlyRegionsChanged(object sender, SnapshotSpanEventArgs e)
        {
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
            // Builds names such as "Rgt - Script" from ColorFamily.Script. These must equal the
            // constants in ColorizationClassifierTypes.
            var classificationType = ColorizationClassifierTypes.Prefix + colorFamily.ToString();

            return classificationRegistryService.GetClassificationType(classificationType);
        }

        IList<ClassificationSpan> IClassifier.GetClassificationSpans(SnapshotSpan span)
        {
            List<ClassificationSpan> classificationSpans = new List<ClassificationSpan>();

            var atoms = textBuffer.GetScript().Script.AllAtoms;

            var startPosition = span.Start.Position;
            var length = span.Length;

            // Where the request starts decides the first atom. An Outer result yields no spans.
            Atom.HitTest hitTest = Language.Atom.GetHitTest(atoms, startPosition);

            if (hitTest.Type != Language.Atom.HitTest.EType.Outer)
            {
                // Between with no following atom means the start lies after the last atom, so
                // there is nothing to colour.
                bool atEnd = (hitTest.Type == Language.Atom.HitTest.EType.Between 
                    && hitTest.Atom2 == null);

                if (!atEnd)
                {
                    int scriptLength = 0;

                    int index = atoms.IndexOf(hitTest.Atom2);

                    // If the start falls inside an atom, only its remainder is classified. An atom
                    // at 10 with length 5 and a request starting at 12 gives a span of 3 at 12.
                    if (hitTest.Type == Language.Atom.HitTest.EType.Inner)
                    {
                        scriptLength = (hitTest.Atom2.Position + hitTest.Atom2.Length) - startPosition;

                        // Hidden atoms get no span, but their length still moves the position
                        // forward.
                        if (hitTest.Atom2.ColorFamily != ColorFamily.Hidden)
                        {
                            classificationSpans.Add(new ClassificationSpan(
                                new SnapshotSpan(span.Snapshot, new Span(startPosition, scriptLength)), 
                                GetClassification(hitTest.Atom2.ColorFamily)));
                        }

                        startPosition += scriptLength;

                        // Continue with the next atom
                        ++index;
                    }

                    // scriptLength counts characters consumed from the request start, gaps
                    // included. The last atom taken may run past the end of the request.
                    while (scriptLength < length && index < atoms.Count)
                    {
                        var atom = atoms[index++];

                        // The gap before the atom is skipped without a classification but still
                        // counts toward scriptLength.
                        var directiveLength = atom.Position - startPosition;

                        scriptLength += directiveLength;

                        startPosition += directiveLength;

                        directiveLength = atom.Length;

                        if (atom.ColorFamily != ColorFamily.Hidden)
                        {
                            classificationSpans.Add(new ClassificationSpan(
                                new SnapshotSpan(span.Snapshot, new Span(startPosition, directiveLength)), 
                                GetClassification(atom.ColorFamily)));
                        }

                        scriptLength += directiveLength;
                        startPosition += directiveLength;
                    }
                }
            }

            return classificationSpans;
        }
    }
}
