/*
 * Gives Reegenerator documents brace matching between directive markers. When the editor opens a
 * document view of Reegenerator content, the exported listener attaches a BraceMatchingPresenter
 * and passes it the imported text marker factory. BraceMatchProvider works from a caret position.
 * It hit-tests the buffer's parsed script and pairs the marker under the caret with its partner
 * inside the same element.
 */
using Jalrovel.Reegenerator.Language;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("Reegenerator")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class BraceMatchingFactory : IWpfTextViewCreationListener
    {
        [Import(typeof(ITextMarkerProviderFactory))]
        ITextMarkerProviderFactory TextMarkerProviderFactory { get; set; }

        void IWpfTextViewCreationListener.TextViewCreated(IWpfTextView textView)
        {
            // The property is keyed by the presenter type, so a view that is reported again keeps
            // its first presenter instead of getting a second one.
            textView.Properties.GetOrCreateSingletonProperty(() => new BraceMatchingPresenter(textView, this.TextMarkerProviderFactory));
        }
    }

    internal sealed class BraceMatchProvider
    {
        /// <summary>
        /// Returns at most one pair. The list is empty when the caret is not inside a directive
        /// marker atom or the marker has no partner.
        /// </summary>
        internal IList<Tuple<SnapshotSpan, SnapshotSpan>> GetBraceMatchingSpans(SnapshotPoint caretLocation)
        {
            var script = caretLocation.Snapshot.TextBuffer.GetScript().Script;

            var result = new List<Tuple<SnapshotSpan, SnapshotSpan>>();

            var hitTest = Language.Atom.GetHitTest(script.AllAtoms, caretLocation.Position);
            var first = hitTest.Atom1;

            // Only a caret strictly inside an atom counts. A caret between atoms, or a script with
            // no atoms, returns the empty list.
            if (hitTest.Type == Language.Atom.HitTest.EType.Inner && first != null)
            {
                if (first.ColorFamily == ColorFamily.DirectiveMarker)
                {
                    // This keeps the element's directive markers in the order the element lists
                    // them. The even/odd pairing below depends on that order.
                    var braces = first.Element.AllAtoms.Where((a) => a.ColorFamily == ColorFamily.DirectiveMarker).ToList();

                    Language.Atom open, close;

                    // If the caret atom were not in the list, IndexOf gives -1. In C# -1 % 2 is
                    // -1, so the else branch runs, idx becomes -2, open is null and nothing is
                    // added.
                    int idx = braces.IndexOf(first);

                    // Directive markers in an element pair up in order: an even index opens and the next
                    // odd index closes. For example, with tags at indices 0 to 3, index 2 pairs
                    // with 3.
                    if (idx % 2 == 0)
                    {
                        open = first;

                        idx = idx + 1;

                        // An unpaired last opener finds no partner. With three markers and the
                        // caret on index 2, idx becomes 3, which equals Count, so close is null.
                        close = idx < braces.Count()? braces[idx] : null;
                    }
                    else
                    {
                        close = first;

                        --idx;

                        open = idx >= 0 ? braces[idx] : null;
                    }

                    if (open != null && close != null)
                    {
                        // Both spans are built on the caret's snapshot from each atom's Position
                        // and Length. The opener always comes first in the tuple.
                        result.Add(new Tuple<SnapshotSpan, SnapshotSpan>(
                            new SnapshotSpan(caretLocation.Snapshot, new Span(open.Position, open.Length)),
                            new SnapshotSpan(caretLocation.Snapshot, new Span(close.Position, close.Length))));
                    }
                }
            }

            return result;
        }
    }
}
