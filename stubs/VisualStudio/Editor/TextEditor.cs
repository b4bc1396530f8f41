// Stand-in for Visual Studio's editor (not a rebuild of it): opens a file in a code window as Visual Studio's editor
// does. The package's MEF parts are found by their Export attributes and made once each, with their [Import]
// properties set to the stand-in's editor services; the buffer's content type comes from the parts' file extension
// definitions; the parts declared for that content type (and the view's roles) get the buffer and the view.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Editor;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Adornments;
    using Microsoft.VisualStudio.Text.Classification;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Text.Tagging;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Utilities;

    /// <summary> A completion offered by a session: what the list shows and what committing it inserts. </summary>
    public class CompletionOffer
    {
        public string DisplayText;
        public string InsertionText;
    }

    /// <summary> One file open in the editor: its buffer, its view and the parts attached to them. </summary>
    public class TextEditor
    {
        /// <summary> The roles of a code window's view. </summary>
        private static readonly string[] ViewRoles = { "DOCUMENT", "EDITABLE", "INTERACTIVE", "STRUCTURED", "ZOOMABLE", "ANALYZABLE", "PRIMARYDOCUMENT" };

        private readonly List<PartExport> exports = new List<PartExport>();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly Dictionary<Type, object> made = new Dictionary<Type, object>();
        private readonly HashSet<string> contentTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "any" };
        private readonly List<IClassifier> classifiers = new List<IClassifier>();
        private readonly List<ITagger<IOutliningRegionTag>> outliners = new List<ITagger<IOutliningRegionTag>>();
        private readonly Ide ide;
        private readonly TextBufferNode buffer;
        private readonly TextViewNode view;
        private readonly VsTextViewNode vsView;

        private TextEditor(Ide ide, string path, Assembly parts)
        {
            this.ide = ide;
            FilePath = Path.GetFullPath(path);
            foreach (Type type in LoadableTypes(parts))
            {
                AddExports(type);
            }

            var adapters = new EditorAdaptersNode();
            services[typeof(IClassificationTypeRegistryService)] = ComProxy.Create<IClassificationTypeRegistryService>(new ClassificationTypeRegistryNode(
                exports.Where(e => e.Contract == typeof(ClassificationTypeDefinition)).Select(e => e.Attribute<NameAttribute>().Name)));
            services[typeof(SVsServiceProvider)] = ComProxy.Create<IServiceProvider>(ide, typeof(SVsServiceProvider));
            services[typeof(ICompletionBroker)] = ComProxy.Create<ICompletionBroker>(new CompletionBrokerNode(this));
            services[typeof(IVsEditorAdaptersFactoryService)] = ComProxy.Create<IVsEditorAdaptersFactoryService>(adapters);
            services[typeof(IGlyphService)] = ComProxy.Create<IGlyphService>(new GlyphServiceNode());
            services[typeof(IErrorProviderFactory)] = ComProxy.Create<IErrorProviderFactory>(new ErrorProviderFactoryNode());
            services[typeof(ITextMarkerProviderFactory)] = ComProxy.Create<ITextMarkerProviderFactory>(new TextMarkerProviderFactoryNode());
            if (ide.GetService(typeof(SVsErrorList)) == null)
            {
                ide.AddService(typeof(SVsErrorList), ComProxy.Create<IVsTaskList>(new TaskListNode(ide), typeof(IVsErrorList)));
            }

            // The content type of the file's extension, and the types it is based on.
            PartExport extension = exports.FirstOrDefault(e => e.Contract == typeof(FileExtensionToContentTypeDefinition)
                && string.Equals(e.Attribute<FileExtensionAttribute>().FileExtension, Path.GetExtension(path), StringComparison.OrdinalIgnoreCase));
            ContentType = extension == null ? "text" : extension.Attribute<ContentTypeAttribute>().ContentTypes;
            for (var pending = new Stack<string>(new[] { ContentType }); pending.Count > 0;)
            {
                string name = pending.Pop();
                if (contentTypes.Add(name))
                {
                    exports.Where(e => e.Contract == typeof(ContentTypeDefinition) && e.Attribute<NameAttribute>().Name == name)
                        .SelectMany(e => e.Attributes<BaseDefinitionAttribute>()).ToList().ForEach(b => pending.Push(b.BaseDefinition));
                }
            }

            buffer = new TextBufferNode(File.ReadAllText(path));
            buffer.Properties.AddProperty(typeof(ITextDocument), ComProxy.Create<ITextDocument>(new EditorDocumentNode(FilePath)));
            view = new TextViewNode(buffer);
            vsView = new VsTextViewNode(view);
            IVsTextView vsViewProxy = ComProxy.Create<IVsTextView>(vsView);
            adapters.Add(vsViewProxy, view.Proxy);

            foreach (IWpfTextViewCreationListener listener in Parts<IWpfTextViewCreationListener>())
            {
                listener.TextViewCreated(view.Proxy);
            }
            foreach (IIntellisenseControllerProvider provider in Parts<IIntellisenseControllerProvider>())
            {
                provider.TryCreateIntellisenseController(view.Proxy, new List<ITextBuffer> { buffer.Proxy });
            }
            foreach (IVsTextViewCreationListener listener in Parts<IVsTextViewCreationListener>())
            {
                listener.VsTextViewCreated(vsViewProxy);
            }
            classifiers.AddRange(Parts<IClassifierProvider>().Select(p => p.GetClassifier(buffer.Proxy)).Where(c => c != null));
            outliners.AddRange(Parts<ITaggerProvider>(e => e.Attributes<TagTypeAttribute>().Any(t => t.TagTypes == typeof(IOutliningRegionTag)))
                .Select(p => p.CreateTagger<IOutliningRegionTag>(buffer.Proxy)).Where(t => t != null));
        }

        public string FilePath { get; private set; }

        /// <summary> The buffer's content type. </summary>
        public string ContentType { get; private set; }

        public string Text
        {
            get { return buffer.Current.Text; }
        }

        internal CompletionSessionNode LastSession { get; set; }

        /// <summary> Opens a file in the stand-in editor, with the package's editor parts. </summary>
        public static TextEditor Open(Ide ide, string path)
        {
            WpfTypes.Install();
            return new TextEditor(ide, path, typeof(Jalrovel.Reegenerator.VsPackage.LanguageService.RgenContentTypeDefinition).Assembly);
        }

        /// <summary> The extent of each line, its line break excluded. </summary>
        public List<Span> Lines()
        {
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            return Enumerable.Range(0, snapshot.LineCount).Select(i => snapshot.GetLineFromLineNumber(i).Extent.Span).ToList();
        }

        /// <summary> A position as "line:column", both 1-based. </summary>
        public string LineColumn(int position)
        {
            ITextSnapshotLine line = buffer.CurrentSnapshot.GetLineFromPosition(position);
            return string.Format("{0}:{1}", line.LineNumber + 1, position - line.Start.Position + 1);
        }

        /// <summary> The classified spans of a span of the text, as the view asks the classifiers for a line. </summary>
        public List<KeyValuePair<Span, string>> Classify(Span span)
        {
            var snapshotSpan = new SnapshotSpan(buffer.CurrentSnapshot, span);
            return classifiers.SelectMany(c => c.GetClassificationSpans(snapshotSpan))
                .Select(c => new KeyValuePair<Span, string>(c.Span.Span, c.ClassificationType.Classification)).ToList();
        }

        /// <summary> The outlining regions of the whole text. </summary>
        public List<Span> OutliningRegions()
        {
            var all = new NormalizedSnapshotSpanCollection(new SnapshotSpan(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length));
            return outliners.SelectMany(t => t.GetTags(all)).Select(t => t.Span.Span).ToList();
        }

        /// <summary> The Error List entries of this file (line and column 1-based). </summary>
        public List<ErrorEntry> Errors()
        {
            return ide.Errors.Where(e => string.Equals(e.FileName, FilePath, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary> The spans that text markers highlight now (brace matching). </summary>
        public List<Span> MarkedSpans()
        {
            SimpleTagger<TextMarkerTag> markers;
            return buffer.Properties.TryGetProperty(typeof(SimpleTagger<TextMarkerTag>), out markers)
                ? markers.GetTaggedSpans(new SnapshotSpan(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length)).Select(t => t.Span.GetSpan(buffer.CurrentSnapshot).Span).ToList()
                : new List<Span>();
        }

        /// <summary> Puts the caret at a 0-based line and column. </summary>
        public void MoveCaret(int line, int column)
        {
            ITextSnapshotLine textLine = buffer.CurrentSnapshot.GetLineFromLineNumber(line);
            if (column < 0 || column > textLine.Length)
            {
                throw new ArgumentException(string.Format("Line {0} has columns 1 to {1}.", line + 1, textLine.Length + 1));
            }
            view.Caret.MoveTo(textLine.Start + column);
        }

        /// <summary> Types text at the caret as key strokes do: each character through the view's command filters. </summary>
        public void Type(string text)
        {
            IntPtr variant = Marshal.AllocCoTaskMem(32);
            try
            {
                foreach (char c in text)
                {
                    Marshal.GetNativeVariantForObject((ushort)c, variant);
                    vsView.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.TYPECHAR, variant);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(variant);
            }
        }

        /// <summary> Presses Enter: through the view's command filters, as a key stroke does. </summary>
        public void PressEnter()
        {
            vsView.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.RETURN, IntPtr.Zero);
        }

        /// <summary> Closes the view, as closing its window does; the buffer stays. </summary>
        public void CloseView()
        {
            view.Close();
        }

        /// <summary> Presses Ctrl+Space (Complete Word) and gives what the completion session offers; empty when none. </summary>
        public List<CompletionOffer> Complete()
        {
            LastSession = null;
            vsView.Exec(VSConstants.VSStd2K, (uint)VSConstants.VSStd2KCmdID.COMPLETEWORD, IntPtr.Zero);
            return LastSession == null || LastSession.IsDismissed ? new List<CompletionOffer>()
                : LastSession.SelectedCompletionSet.Completions.Select(c => new CompletionOffer { DisplayText = c.DisplayText, InsertionText = c.InsertionText }).ToList();
        }

        /// <summary> The parts exported as T for this buffer's content type and view roles, made once each. </summary>
        internal IEnumerable<T> Parts<T>(Func<PartExport, bool> filter = null)
        {
            foreach (PartExport export in exports.Where(e => e.Contract == typeof(T) && e.Member == null && (filter == null || filter(e))))
            {
                var roles = export.Attributes<TextViewRoleAttribute>().Select(r => r.TextViewRoles).ToList();
                if (export.Attributes<ContentTypeAttribute>().Any(c => contentTypes.Contains(c.ContentTypes)) && (roles.Count == 0 || roles.Any(ViewRoles.Contains)))
                {
                    yield return (T)Make(export.Part);
                }
            }
        }

        /// <summary> Makes a part as MEF does: its constructor, then each import set to the service of its contract. </summary>
        private object Make(Type type)
        {
            object part;
            if (!made.TryGetValue(type, out part))
            {
                made[type] = part = Activator.CreateInstance(type, true);
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    var import = property.GetCustomAttribute<ImportAttribute>();
                    if (import != null)
                    {
                        object service;
                        if (!services.TryGetValue(import.ContractType ?? property.PropertyType, out service))
                        {
                            throw new NotSupportedException(string.Format("The editor stand-in exports no {0} for {1}.", import.ContractType ?? property.PropertyType, type));
                        }
                        property.SetValue(part, service);
                    }
                }
            }
            return part;
        }

        /// <summary> Adds the exports of a type and of its properties. </summary>
        private void AddExports(Type type)
        {
            try
            {
                var found = type.GetCustomAttributes<ExportAttribute>(false).Select(e => new PartExport { Contract = e.ContractType ?? type, Part = type, Provider = type }).ToList();
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    found.AddRange(property.GetCustomAttributes<ExportAttribute>(false)
                        .Select(e => new PartExport { Contract = e.ContractType ?? property.PropertyType, Part = type, Member = property, Provider = property }));
                }
                exports.AddRange(found);
            }
            catch (TypeLoadException)
            {
                // A type that needs what the stand-in lacks (WPF) is no part that the editor stand-in can make.
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary> An export: a part type, or a property of one, with its contract and metadata attributes. </summary>
        internal class PartExport
        {
            public Type Contract;
            public Type Part;
            public PropertyInfo Member;
            public ICustomAttributeProvider Provider;

            public IEnumerable<T> Attributes<T>()
            {
                return Provider.GetCustomAttributes(typeof(T), false).Cast<T>();
            }

            public T Attribute<T>()
            {
                return Attributes<T>().First();
            }
        }
    }
}
