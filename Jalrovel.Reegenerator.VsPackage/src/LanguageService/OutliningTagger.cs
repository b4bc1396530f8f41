/*
 * Provides collapsible outline regions for Reegenerator buffers. The provider creates one
 * OutliningTagger per non-projection buffer and stores it as a singleton property. The tagger
 * reports the whole snapshot as changed on every edit. On GetTags, it reads the cached parsed
 * Script and turns its directives, render method and methods into OutliningRegionTags that are
 * clamped to the current snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Jalrovel.Reegenerator.Language;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    [Export(typeof(ITaggerProvider))]
    [TagType(typeof(IOutliningRegionTag))]
    [ContentType("Reegenerator")]
    internal class OutliningTaggerProvider : ITaggerProvider
    {
        ITagger<T> ITaggerProvider.CreateTagger<T>(ITextBuffer textBuffer)
        {
            // Projection buffers get no tagger at all.
            if (textBuffer is Microsoft.VisualStudio.Text.Projection.IProjectionBuffer)
                return null;

            return textBuffer.Properties.GetOrCreateSingletonProperty<ITagger<T>>(() => new OutliningTagger(textBuffer) as ITagger<T>);
        }
    }

    class OutliningTagger : ITagger<IOutliningRegionTag>
    {
        readonly ITextBuffer textBuffer;

        public OutliningTagger(ITextBuffer textBuffer)
        {
            this.textBuffer = textBuffer;
            this.textBuffer.Changed += new EventHandler<TextContentChangedEventArgs>(textBuffer_Changed);
        }

        void textBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            ITextSnapshot currentSnapshot = textBuffer.CurrentSnapshot;
            // Raising TagsChanged over the full snapshot makes the editor re-query every region,
            // since any edit can shift all of them.
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(currentSnapshot, 0, currentSnapshot.Length)));
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        IEnumerable<ITagSpan<IOutliningRegionTag>> ITagger<IOutliningRegionTag>.GetTags(NormalizedSnapshotSpanCollection spans)
        {
            ITextSnapshot editorSnapshot = textBuffer.CurrentSnapshot;
            // With no requested spans nothing is returned. Otherwise, every region of the script
            // is yielded, whatever spans were requested.
            if (spans.Count == 0)
                yield break;
            SnapshotSpan entire = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End).TranslateTo(editorSnapshot, SpanTrackingMode.EdgeExclusive);
            int startLineNumber = entire.Start.GetContainingLine().LineNumber;
            int endLineNumber = entire.End.GetContainingLine().LineNumber;

            Script script = textBuffer.GetScript().Script;

            foreach (OutlineRegion regionTag in GetOutlines(script))
            {
                // Regions that start past the end of the snapshot are skipped. End is clamped to
                // the end of the snapshot.
                if (regionTag.Start >= editorSnapshot.Length)
                    continue;
                int end = regionTag.End;
                if (end > editorSnapshot.Length)
                    end = editorSnapshot.Length;
                // Example: with snapshot length 100, a region from 80 to 120 becomes 80 to 100,
                // and a region starting at 100 or later is skipped.
                SnapshotPoint start = new SnapshotPoint(editorSnapshot, regionTag.Start);
                SnapshotPoint last = new SnapshotPoint(editorSnapshot, end);
                SnapshotSpan snapSpan = new SnapshotSpan(start, last);
                // Regions start expanded and are not marked as implementation, and "..." is shown
                // both as the collapsed text and as the hint.
                yield return new TagSpan<IOutliningRegionTag>(
                    snapSpan,
                            new OutliningRegionTag(
                                false,
                                false,
                                "...",
                                "..."));
            }
        }

        private IEnumerable<OutlineRegion> GetOutlines(Script script)
        {
            // Start and end track the smallest and largest end offsets of the template and import
            // directives, so this region runs from the end of the first directive to the end of
            // the last. Example: directives ending at 30, 55 and 80 give 30 to 80. With only one
            // directive, start equals end and no region is yielded.
            int start = int.MaxValue;
            int end = int.MinValue;
            if (script.TemplateDirective != null)
            {
                int p = script.TemplateDirective.Position + script.TemplateDirective.Length;
                if (p < start)
                {
                    start = p;
                }
                if (p > end)
                {
                    end = p;
                }
            }
            foreach (Import import in script.ImportDirectives)
            {
                int p = import.Position + import.Length;
                if (p < start)
                {
                    start = p;
                }
                if (p > end)
                {
                    end = p;
                }
            }
            if (start < end)
            {
                yield return new OutlineRegion() { Start = start, End = end };
            }
            if (script.RenderMethod != null)
            {
                // The render method region covers its whole extent, header included.
                yield return new OutlineRegion() { Start = script.RenderMethod.Position, End = script.RenderMethod.Position + script.RenderMethod.Length };
            }
            foreach (Language.MethodBase methodBase in script.Methods)
            {
                Language.Method method = methodBase as Language.Method;
                if (method != null && method.EndHeaderAtom != null)
                {
                    // Method regions begin after the header's end atom, so the header stays
                    // visible when the region is collapsed. Entries that are not Method, or that
                    // lack an EndHeaderAtom, get no region.
                    yield return new OutlineRegion() { Start = method.EndHeaderAtom.Position + method.EndHeaderAtom.Length, End = method.Position + method.Length };
                }
            }
        }

        /// <summary>
        /// These are plain offsets into the script text, which GetTags converts to snapshot points.
        /// </summary>
        internal struct OutlineRegion
        {
            internal int Start;
            internal int End;
        }
    }
}
