// Stand-in for Visual Studio's editor (not a rebuild of it): the editor services that parts import (classification
// type registry, error and text marker taggers, glyphs) and the Error List's task list, which reads the error tasks
// of each task provider into the IDE's Error List when the provider asks for a refresh.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Adornments;
    using Microsoft.VisualStudio.Text.Classification;
    using Microsoft.VisualStudio.Text.Tagging;

    /// <summary> IClassificationTypeRegistryService: the types that the parts' ClassificationTypeDefinition exports name. </summary>
    public class ClassificationTypeRegistryNode
    {
        private readonly Dictionary<string, IClassificationType> types = new Dictionary<string, IClassificationType>(StringComparer.OrdinalIgnoreCase);

        public ClassificationTypeRegistryNode(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                types[name] = ComProxy.Create<IClassificationType>(new ClassificationTypeNode(name));
            }
        }

        /// <summary> The type of this name; null when no part defines it. </summary>
        public IClassificationType GetClassificationType(string type)
        {
            IClassificationType classificationType;
            return types.TryGetValue(type, out classificationType) ? classificationType : null;
        }
    }

    /// <summary> IClassificationType. </summary>
    public class ClassificationTypeNode
    {
        public ClassificationTypeNode(string classification)
        {
            Classification = classification;
        }

        public string Classification { get; private set; }
    }

    /// <summary> IErrorProviderFactory: one squiggle tagger per buffer. </summary>
    public class ErrorProviderFactoryNode
    {
        public SimpleTagger<ErrorTag> GetErrorTagger(ITextBuffer textBuffer)
        {
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new SimpleTagger<ErrorTag>(textBuffer));
        }
    }

    /// <summary> ITextMarkerProviderFactory: one text marker tagger per buffer. </summary>
    public class TextMarkerProviderFactoryNode
    {
        public SimpleTagger<TextMarkerTag> GetTextMarkerTagger(ITextBuffer textBuffer)
        {
            return textBuffer.Properties.GetOrCreateSingletonProperty(() => new SimpleTagger<TextMarkerTag>(textBuffer));
        }
    }

    /// <summary> IGlyphService: the stand-in has no images, so every glyph is none. </summary>
    public class GlyphServiceNode
    {
        public object GetGlyph(StandardGlyphGroup group, StandardGlyphItem item)
        {
            return null;
        }
    }

    /// <summary>
    /// IVsTaskList (SVsErrorList): task providers register here and ask for refreshes; each refresh replaces the
    /// provider's entries in the IDE's Error List by the tasks it enumerates now (line and column shown 1-based).
    /// </summary>
    public class TaskListNode
    {
        private readonly Ide ide;
        private readonly Dictionary<uint, IVsTaskProvider> providers = new Dictionary<uint, IVsTaskProvider>();
        private readonly Dictionary<uint, List<ErrorEntry>> entries = new Dictionary<uint, List<ErrorEntry>>();
        private uint lastCookie;

        public TaskListNode(Ide ide)
        {
            this.ide = ide;
        }

        public int RegisterTaskProvider(IVsTaskProvider pProvider, out uint pdwProviderCookie)
        {
            pdwProviderCookie = ++lastCookie;
            providers[pdwProviderCookie] = pProvider;
            entries[pdwProviderCookie] = new List<ErrorEntry>();
            return VSConstants.S_OK;
        }

        public int RefreshTasks(uint dwProviderCookie)
        {
            Clear(dwProviderCookie);
            IVsEnumTaskItems items;
            ErrorHandler.ThrowOnFailure(providers[dwProviderCookie].EnumTaskItems(out items));
            var item = new IVsTaskItem[1];
            var fetched = new uint[1];
            while (items.Next(1, item, fetched) == VSConstants.S_OK && fetched[0] == 1)
            {
                string document, text;
                int line, column;
                item[0].Document(out document);
                item[0].Line(out line);
                item[0].Column(out column);
                item[0].get_Text(out text);
                var entry = new ErrorEntry { FileName = document, Line = line + 1, Column = column + 1, Description = text };
                entries[dwProviderCookie].Add(entry);
                ide.Errors.Add(entry);
            }
            return VSConstants.S_OK;
        }

        public int UnregisterTaskProvider(uint dwProviderCookie)
        {
            Clear(dwProviderCookie);
            providers.Remove(dwProviderCookie);
            entries.Remove(dwProviderCookie);
            return VSConstants.S_OK;
        }

        private void Clear(uint cookie)
        {
            entries[cookie].ForEach(e => ide.Errors.Remove(e));
            entries[cookie].Clear();
        }
    }
}
