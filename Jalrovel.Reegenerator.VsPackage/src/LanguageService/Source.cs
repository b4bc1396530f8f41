/*
 * Parses the buffer text into a Script tree and answers completion requests from it. Completion
 * walks from the element under the caret through a static tree of DeclarationProvider nodes keyed
 * by element type, and calls the deepest matching provider method. The class also hosts an
 * embedded code language. It builds a secondary buffer and a buffer coordinator, gets a language
 * factory from the project's intellisense manager, and fills the secondary buffer with code
 * assembled from the script. Span mappings link each replaced range back to the template text.
 * InitIVsContainedLanguageHost must run before SetSpanMappings, SecondaryText or
 * StartContainedIntellisense, because only it sets the buffers, coordinator and language those
 * members use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Jalrovel.Reegenerator.Generators;
using Jalrovel.Reegenerator.Language;
using Jalrovel.Reegenerator.Wrappers;
using HitTest = Jalrovel.Reegenerator.Language.Atom.HitTest;
using Attribute = Jalrovel.Reegenerator.Language.Attribute;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
	/// <summary>
	/// The base package Source supplies GetText, ChangeCount, GetTextLines and GetFilePath. Many
	/// IVsContainedLanguageHost members below return E_NOTIMPL, and the rest answer from the state
	/// built by InitIVsContainedLanguageHost and SetSpanMappings.
	/// </summary>
	public class Source : Microsoft.VisualStudio.Package.Source, IVsContainedLanguageHost
	{
        /// <summary>
        /// A node in the provider tree. A node with a null GetDeclarationsMethod only routes the
        /// search to its SubProviders and never yields completions itself.
        /// </summary>
        private class DeclarationProvider
        {
            /// <summary>
            /// May return null, which GetDeclarations treats the same as an empty list.
            /// </summary>
            internal delegate IList<Declaration> GetDeclarationsDelegate(Script script, HitTest hitTest);

            /// <summary>
            /// Matched by exact runtime type equality, so an element whose class derives from this
            /// Type does not match.
            /// </summary>
            internal readonly Type Type;
            internal readonly GetDeclarationsDelegate GetDeclarationsMethod;
            /// <summary>
            /// Filled from a params argument, so a node built with no children gets an empty array
            /// rather than null, and the search simply stops below it.
            /// </summary>
            internal readonly DeclarationProvider[] SubProviders;

            public DeclarationProvider(Type type, GetDeclarationsDelegate getDeclarationsMethod, params DeclarationProvider[] subProviders)
            {
                Type = type;
                GetDeclarationsMethod = getDeclarationsMethod;
                SubProviders = subProviders;
            }

            /// <summary>
            /// Returns the deepest node on the element's ancestor path that matches level by level
            /// and has a method. For a MethodParameter under MethodParameters under Method under
            /// Script, the path matches root, then DPMethod, then the MethodParameters router, and
            /// returns DPMethodParameter. If an element below a matched level has no matching node,
            /// the nearest matched ancestor with a method wins instead.
            /// </summary>
            internal static DeclarationProvider GetElementDeclarationProvider(Element element)
            {
                if (element == null)
                    throw new ArgumentNullException("element");

                // Pushing from the element up to the top ancestor lets the pops below run from the
                // outermost element inward, in the same order as the tree.
                var ancestors = new Stack<Element>();

                for (; element != null; element = element.Parent)
                    ancestors.Push(element);

                // The outermost ancestor must be a Script to match root. Otherwise the first pass
                // finds no match and null is returned.
                var candidateProviders = new DeclarationProvider[] { root };
                var ret = (DeclarationProvider)null;

                while (ancestors.Count > 0)
                {
                    element = ancestors.Pop();

                    var provider = (DeclarationProvider)null;

                    for (int i = 0; i < candidateProviders.Length; i++)
                    {
                        if (candidateProviders[i].Type == element.GetType())
                        {
                            provider = candidateProviders[i];
                            break;
                        }
                    }

                    // Stops at the first level with no match and keeps the best provider found so
                    // far, which may still be null.
                    if (provider == null)
                        return ret;

                    // Router nodes such as Script, RenderMethod and MethodParameters leave ret
                    // unchanged. An element that is itself a RenderMethod therefore yields null.
                    if (provider.GetDeclarationsMethod != null)
                        ret = provider;

                    // The next ancestor is looked up only among the children of the node just
                    // matched. This is how the same element type can map to different providers
                    // under different parents.
                    candidateProviders = provider.SubProviders;
                }

                return ret;
            }
        }

        internal readonly LanguageService Service;

		/// <summary>
		/// The parse cache, replaced by the Script getter whenever the buffer's change count
		/// advances.
		/// </summary>
		private Script _script;
        /// <summary>
        /// Holds the script as it was before the most recent reparse, so callers can ask for
        /// completions against the earlier text. It is null until a second parse happens.
        /// </summary>
        private Script _previousScript;
        private IVsHierarchy _hierarchy;
        private IVsContainedLanguage _containedLanguage;
        private LanguageService.ContainedLanguage _containedLanguageSettings;
        /// <summary>
        /// The last primary text seen by EnsureSecondaryBufferReady. It is compared by value so
        /// that an unchanged buffer returns early.
        /// </summary>
        private string _primaryText;
        internal DateTime LastIncrement = DateTime.MinValue;
        /// <summary>
        /// Starts below any real change count, so the first read of Script always parses, as
        /// _script is also null then.
        /// </summary>
        private int _lastChangeCount = -1;
        /// <summary>
        /// Rebuilt by SetSpanMappings and searched in order by GetNearestVisibleToken, so the first
        /// containing mapping wins there.
        /// </summary>
        private List<NewSpanMapping> _mappings = new List<NewSpanMapping>();

		internal Source(LanguageService service, IVsTextLines textLines, Microsoft.VisualStudio.Package.Colorizer colorizer)
            : base(service, textLines, colorizer)
		{
			Service = service;
		}

        /// <summary>
        /// Creates a COM object through the package, using T's GUID as the class id and I's GUID as
        /// the interface id. It sites the object when it supports IObjectWithSite, so the new
        /// object can reach the IDE's services.
        /// </summary>
        private I CreateAndSite<T, I>()
        {
            var clsId = typeof(T).GUID; // CLSID_VsSolution is defined to be the same as the type GUID for VsSolution
            var riid = typeof(I).GUID; // IID_IVsSolution is defined to be the same as the interface GUID for IVsSolution

            var ret = (I)Service.VsPackage.CreateInstance(ref clsId, ref riid, typeof(I));

            var siteable = ret as IObjectWithSite;

            if (siteable != null)
                siteable.SetSite(Service.Site);

            return ret;
        }

        #region Support classes / functions

        /// <summary>
        /// The returned Point carries the line in X and the column in Y, not pixel coordinates. It
        /// throws when the offset cannot be converted.
        /// </summary>
        public System.Drawing.Point GetPositionPoint(int position)
        {
            int line, col;

            ErrorHandler.ThrowOnFailure(Script.AnLex.GetLineIndexOfPosition(position, out line, out col));

            return new System.Drawing.Point(line, col);
        }


        /// <summary>
        /// Try to get Reegenerator AST for the current text.
        /// </summary>
		public Script Script
		{
			get
			{
                // Reparses the whole text whenever edits happened since the last parse. With
                // ChangeCount 5 and _lastChangeCount 4, the text is parsed again, the old tree
                // moves to _previousScript, and 5 is recorded.
                if (_script == null || ChangeCount > _lastChangeCount)
                {
                    _previousScript = _script;
                    _script = Script.FromTemplate(GetText());
                    _lastChangeCount = base.ChangeCount;
                }

                return _script;
			}

            set
            {
                // The setter does not touch _lastChangeCount, so an assigned script lasts only
                // until the next read that sees a higher change count.
                _script = value;
            }
		}

        internal List<Declaration> GetDeclarations(int line, int col, TokenInfo info, bool usePreviousScript)
        {
            // Reading the Script property here may trigger a reparse, which happens before the
            // declarations are computed.
            return GetDeclarations(line, col, info, usePreviousScript ? _previousScript : Script);
        }


        /// <summary>
        /// Converts the line and column to an offset and hit-tests the script's atoms there. It
        /// then delegates to the provider chosen for the element of the atom before the caret. The
        /// result is always a non-null list.
        /// </summary>
        private List<Declaration> GetDeclarations(int line, int col, TokenInfo info, Script script)
		{
			var ret = new List<Declaration>();

			if (script == null)
				return ret;

			int pos;
			// A line and column outside the text gives an empty list rather than an exception.
			if (ErrorHandler.Failed(Script.AnLex.GetPositionOfLineIndex(line, col, out pos)))
				return ret;

			var hitTest = Atom.GetHitTest(script.AllAtoms, pos);

			// Outside any atom, the only suggestion is the Template directive snippet, and only
			// while the script has no Template directive yet.
			if (hitTest.Type == HitTest.EType.Null || hitTest.Atom1 == null)
			{
				if (script.TemplateDirective == null)
					ret.Add(new Declaration(Declaration.EType.Directive, "<%@ Template", @"<%@ Template Language="""" ClassName="""" %>", "Template"));
				
				return ret;
			}

			Element element = hitTest.Atom1.Element;

            var declarationProvider = DeclarationProvider.GetElementDeclarationProvider(element);

            // The provider is null when the element's ancestor path does not start at Script or
            // holds no provider with a method.
            if (declarationProvider != null && declarationProvider.GetDeclarationsMethod != null)
            {
                var declarations = declarationProvider.GetDeclarationsMethod(script, hitTest);

                if (declarations != null)
                    ret.AddRange(declarations);
            }
			
			return ret;
		}

        internal IVsTextLines SecondaryBuffer { get; private set; }
        internal IVsIntellisenseProjectManager IntellisenseProjectManager { get; private set; }
        internal IVsTextBufferCoordinator BufferCoordinator { get; private set; }
        internal IVsContainedLanguage ContainedLanguage
        {
            get { return _containedLanguage; }
        }

        /// <summary>
        /// Order matters. The secondary buffer must exist and carry the embedded language's service
        /// GUID before the coordinator binds it to the primary buffer. The hierarchy and item id
        /// must be known before the item context can be queried. The factory then creates the
        /// language over that coordinator.
        /// </summary>
        private void InitIVsContainedLanguageHost()
        {
            SecondaryBuffer = CreateAndSite<VsTextBufferClass, IVsTextLines>();

            var languageGuid = ContainedLanguageSettings.Guid;
            SecondaryBuffer.SetLanguageServiceID(ref languageGuid);

            BufferCoordinator = CreateAndSite<VsTextBufferCoordinatorClass, IVsTextBufferCoordinator>();

            BufferCoordinator.SetBuffers(GetTextLines(), SecondaryBuffer);

            var itemContextSvc = (IWebApplicationCtxSvc)Service.GetService(typeof(IWebApplicationCtxSvc));

            uint itemId;
            IntPtr docData = IntPtr.Zero;
            uint _;

            // Get the item ID and hierarchy
            var runningDocumentTable = (IVsRunningDocumentTable)Service.GetService(typeof(SVsRunningDocumentTable));
            // RDT_NoLock looks the document up without holding a lock. The docData pointer it
            // hands back carries a COM reference, which is released at once because only the
            // hierarchy and item id are kept.
            runningDocumentTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, GetFilePath(), out _hierarchy, out itemId, out docData, out _);
            if (docData != IntPtr.Zero)
            {
                Marshal.Release(docData);
            }

            Microsoft.VisualStudio.OLE.Interop.IServiceProvider itemContextSp;
            // The item context service provider is specific to this file's project item. The
            // intellisense project manager is obtained through it.
            itemContextSvc.GetItemContext(_hierarchy, itemId, out itemContextSp);
            
            var sidType = typeof(SVsIntellisenseProjectManager).GUID;
            var iidType = typeof(IVsIntellisenseProjectManager).GUID;
            IntPtr unknownPtr;

            itemContextSp.QueryService(ref sidType, ref iidType, out unknownPtr);
            // GetObjectForIUnknown takes its own reference for the runtime wrapper, so the raw
            // pointer from QueryService is released right after.
            IntellisenseProjectManager = (IVsIntellisenseProjectManager) Marshal.GetObjectForIUnknown(unknownPtr);
            Marshal.Release(unknownPtr);

            IVsContainedLanguageFactory factory;

            IntellisenseProjectManager.GetContainedLanguageFactory(ContainedLanguageSettings.FactoryName, out factory);

            // The contained language is created for this file's hierarchy item and reads through
            // BufferCoordinator. SetHost then routes its host callbacks to this object.
            factory.GetLanguage(_hierarchy, itemId, BufferCoordinator, out _containedLanguage);
            
            ContainedLanguage.SetHost(this);
        }

        internal LanguageService.ContainedLanguage ContainedLanguageSettings
        {
            get 
            {
                // The language is resolved once from the Template directive (C# when absent, empty
                // or not supported) and cached; later edits to the Language attribute do not change it.
                if (_containedLanguageSettings == null)
                {
                    // Uppercasing lets Language="c#" or "vb" match keys such as "C#" or "VB". Any
                    // unmatched name falls back to the "C#" entry.
                    var language = (Script.TemplateDirective == null || string.IsNullOrEmpty(Script.TemplateDirective.Language) ? "C#" : Script.TemplateDirective.Language.ToUpper());
                    if (!Service.ContainedLanguages.TryGetValue(language, out _containedLanguageSettings))
                    {
                        _containedLanguageSettings = Service.ContainedLanguages["C#"];
                    }
                }
                return _containedLanguageSettings;
            }
        }

        private string SecondaryText
        {
            get
            {
                int line, col;

                SecondaryBuffer.GetLastLineIndex(out line, out col);

                string ret;

                SecondaryBuffer.GetLineText(0, 0, line, col, out ret);

                return ret;
            }
            set
            {
                int line = 0;
                int col = 0;

                SecondaryBuffer.GetLastLineIndex(out line, out col);

                string oldText;

                SecondaryBuffer.GetLineText(0, 0, line, col, out oldText);

                // Skipping identical text avoids a buffer edit, and the change notifications it
                // would raise, when nothing differs.
                if (oldText == value)
                    return;

                var replaced = new TextSpan[1];

                // ReplaceLines takes unmanaged text, so the string is copied into a BSTR, passed
                // with its character count, and freed after the call.
                IntPtr buffer = Marshal.StringToBSTR(value);

                SecondaryBuffer.ReplaceLines(0, 0, line, col, buffer, value.Length, replaced);

                Marshal.FreeBSTR(buffer);
            }
        }

        /// <summary>
        /// No event sinks are accepted. The cookie is set to 0 and E_NOTIMPL is returned.
        /// </summary>
        int IVsContainedLanguageHost.Advise(IVsContainedLanguageHostEvents pHost, out uint pvsCookie)
        {
            pvsCookie = 0;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Always reports that reformatting is allowed.
        /// </summary>
        int IVsContainedLanguageHost.CanReformatCode(out int pfCanReformat)
        {
            pfCanReformat = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Only records the current primary text and returns S_OK on both paths. The secondary
        /// buffer's content is written by SetSpanMappings through SecondaryText.
        /// </summary>
        int IVsContainedLanguageHost.EnsureSecondaryBufferReady()
        {
            string text = GetText();

            if (_primaryText == text)
                return VSConstants.S_OK;

            _primaryText = text;
            
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Update language service that generated code has changed
        /// </summary>
        private void SetSpanMappings()
        {
            // The DTE solution is used to wrap the project item for this file, which
            // AssembleScript receives.
            var dte = Service.VsPackage.GetService<DTE>();
            var solution = dte.Solution;
            var item = Jalrovel.Reegenerator.Wrappers.ProjectItem.FromPath(solution, GetFilePath());

            List < Script.ElementReplaceEventArgs.ElementReplace > replaces = null;
            // The handler is attached only for the AssembleScript call, so the replaced-element
            // list captured comes from this one assembly run.
            Script.ElementReplaceHandler replaceHandler = (eventArgs) => replaces = eventArgs.ReplacedElements;
            Script.ReplaceHandler += replaceHandler;
            string assemblyCode = Script.AssembleScript(item, typeof(RenderResults));
            Script.ReplaceHandler -= replaceHandler;

            // The generated code has to be in the secondary buffer before the loop below. The
            // Position2 offsets are turned into line and index values against that buffer's
            // current text.
            SecondaryText = assemblyCode;

            var wrappers = Script.GetElementsOfType<Code>();

            _mappings.Clear();

            // Each replace pairs a range in the template text (Position1) with its range in the
            // assembled code (Position2). These become span1 (primary) and span2 (secondary) of
            // one mapping.
            foreach (var replace in replaces)
            {
                var map = new NewSpanMapping();

                Script.AnLex.GetLineIndexOfPosition(replace.StartPosition1, out map.tspSpans.span1.iStartLine, out map.tspSpans.span1.iStartIndex);
                Script.AnLex.GetLineIndexOfPosition(replace.EndPosition1, out map.tspSpans.span1.iEndLine, out map.tspSpans.span1.iEndIndex);

                SecondaryBuffer.GetLineIndexOfPosition(replace.StartPosition2, out map.tspSpans.span2.iStartLine, out map.tspSpans.span2.iStartIndex);
                SecondaryBuffer.GetLineIndexOfPosition(replace.EndPosition2, out map.tspSpans.span2.iEndLine, out map.tspSpans.span2.iEndIndex);


                _mappings.Add(map);
            }

            // Passes the complete rebuilt set to the coordinator, so mappings from the previous
            // assembly are dropped.
            BufferCoordinator.SetSpanMappings(_mappings.Count, _mappings.ToArray());
        }

        /// <summary>
        /// Not supported; returns E_NOTIMPL.
        /// </summary>
        int IVsContainedLanguageHost.EnsureSpanVisible(TextSpan tsPrimary)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Reports no task provider: null name, Guid.Empty and E_NOTIMPL.
        /// </summary>
        int IVsContainedLanguageHost.GetErrorProviderInformation(out string pbstrTaskProviderName, out Guid pguidTaskProviderGuid)
        {
            pbstrTaskProviderName = null;
            pguidTaskProviderGuid = Guid.Empty;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Fills the outputs with a two-space indent, no tabs and a tab size of 4, but returns
        /// E_NOTIMPL.
        /// </summary>
        int IVsContainedLanguageHost.GetLineIndent(int lLineNumber, out string pbstrIndentString, out int plParentIndentLevel, out int plIndentSize, out int pfTabs, out int plTabSize)
        {
            pbstrIndentString = "  "; // Stand-in
            plParentIndentLevel = 0;
            plIndentSize = 2;
            pfTabs = 0;
            plTabSize = 4;

            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Maps a secondary-buffer token to the primary buffer through the first mapping that
        /// wholly contains it. Columns are shifted only when the token starts on the mapping's first
        /// line; otherwise the column is kept as is. When no mapping contains it, ptsPrimaryToken
        /// is left untouched and S_OK is still returned.
        /// </summary>
        int IVsContainedLanguageHost.GetNearestVisibleToken(TextSpan tsSecondaryToken, TextSpan[] ptsPrimaryToken)
        {
            foreach (var map in _mappings)
            {
                // First test: the token starts at or after the mapping's secondary start,
                // comparing line first and then index.
                if ((tsSecondaryToken.iStartLine > map.tspSpans.span2.iStartLine)
                    || (tsSecondaryToken.iStartLine == map.tspSpans.span2.iStartLine && tsSecondaryToken.iStartIndex >= map.tspSpans.span2.iStartIndex))
                {
                    // Second test: the token ends at or before the mapping's secondary end.
                    // Together the two tests mean the token lies wholly inside span2.
                    if ((tsSecondaryToken.iEndLine < map.tspSpans.span2.iEndLine)
                        || (tsSecondaryToken.iEndLine == map.tspSpans.span2.iEndLine && tsSecondaryToken.iEndIndex <= map.tspSpans.span2.iEndIndex))
                    {
                        // For span2 starting at (10,4) and span1 at (3,12), the token
                        // (10,8)-(10,13) maps to (3,16)-(3,21). A token at (11,2)-(12,5) maps to
                        // (4,2)-(5,5), because its start column is kept.
                        ptsPrimaryToken[0].iStartLine = map.tspSpans.span1.iStartLine + (tsSecondaryToken.iStartLine - map.tspSpans.span2.iStartLine);

                        if (tsSecondaryToken.iStartLine == map.tspSpans.span2.iStartLine)
                            ptsPrimaryToken[0].iStartIndex = map.tspSpans.span1.iStartIndex + (tsSecondaryToken.iStartIndex - map.tspSpans.span2.iStartIndex);
                        else
                            ptsPrimaryToken[0].iStartIndex = tsSecondaryToken.iStartIndex;

                        ptsPrimaryToken[0].iEndLine = ptsPrimaryToken[0].iStartLine + (tsSecondaryToken.iEndLine - tsSecondaryToken.iStartLine);
                        // The end index is the mapped start index plus the token's index
                        // difference. For a multi-line token, this difference mixes columns from
                        // two different lines.
                        ptsPrimaryToken[0].iEndIndex = ptsPrimaryToken[0].iStartIndex + (tsSecondaryToken.iEndIndex - tsSecondaryToken.iStartIndex);

                        break;
                    }
                }
            }
            return VSConstants.S_OK;
        }

        int IVsContainedLanguageHost.GetVSHierarchy(out IVsHierarchy ppVsHierarchy)
        {
            // Null until InitIVsContainedLanguageHost has found the hierarchy in the running
            // document table.
            ppVsHierarchy = _hierarchy;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// This member and the following host members through Unadvise do nothing and return
        /// E_NOTIMPL.
        /// </summary>
        int IVsContainedLanguageHost.InsertControl(string pwcFullType, string pwcID)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.InsertImportsDirective(ref ushort __MIDL_0011)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.InsertReference(ref ushort __MIDL_0010)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.OnContainedLanguageEditorSettingsChange()
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.OnRenamed(ContainedLanguageRenameType clrt, string bstrOldID, string bstrNewID)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.QueryEditFile()
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsContainedLanguageHost.Unadvise(uint vsCookie)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Requires InitIVsContainedLanguageHost to have run, because it uses BufferCoordinator,
        /// ContainedLanguage and IntellisenseProjectManager. The view creates an intellisense host
        /// over the coordinator, and the contained language wraps textViewFilter in its own filter.
        /// That filter is added to the view's command chain before the project manager is told the
        /// editor is ready.
        /// </summary>
        internal void StartContainedIntellisense(IVsTextView textView, ViewFilter textViewFilter)
        {
            var provider = (IVsTextViewIntellisenseHostProvider)textView;

            var iidHost = typeof(IVsTextViewIntellisenseHost).GUID;

            IntPtr unknownPtr;
            ErrorHandler.ThrowOnFailure(provider.CreateIntellisenseHost(BufferCoordinator, ref iidHost, out unknownPtr));

            var intellisenseHost = (IVsTextViewIntellisenseHost)Marshal.GetObjectForIUnknown(unknownPtr);
            // The runtime wrapper holds its own reference, so the raw pointer from
            // CreateIntellisenseHost is released.
            Marshal.Release(unknownPtr);

            IVsTextViewFilter filter;

            ErrorHandler.ThrowOnFailure(ContainedLanguage.GetTextViewFilter(intellisenseHost, textViewFilter, out filter));

            var commandFilter = (IOleCommandTarget)filter;

            IOleCommandTarget pNext;
            // Any failing call throws here, and nothing after it runs. The project manager is then
            // not notified.
            ErrorHandler.ThrowOnFailure(textView.AddCommandFilter(commandFilter, out pNext));

            IntellisenseProjectManager.OnEditorReady();
            IntellisenseProjectManager.CompleteIntellisenseProjectLoad();
        }
        #endregion


        #region DeclarationProviders
        /// <summary>
        /// The attribute names each directive may carry. AddAttributesWithQuotes offers them in
        /// array order.
        /// </summary>
        private static readonly string[] TemplateAttributes = { "Language", "ClassName", "ParentClass", "DefaultExtension", "DisplayName", "Description", "HideInDialog" };
        private static readonly string [] ImportAttributes = { "Namespace" };
        private static readonly string [] ReferenceAttributes = { "Assembly" };
        private static readonly string [] IncludeAttributes = { "Path" };
        private static readonly string [] MethodAttributes = {"Name", "ReturnType", "EndsWithNewLine" };
        private static readonly string [] MethodParameterAttributes = { "Name", "Type" };

        /// <summary>
        /// The Template node's provider. When the directive's last atom has a non-Null color
        /// family, it offers "%&gt;" only if the caret lies past the end of Atom1. Otherwise it
        /// offers what may follow the directive. Attribute names are added last, from the
        /// directive's first child.
        /// </summary>
        private static IList<Declaration> DPTemplate(Script script, HitTest hitTest)
        {
            var template = hitTest.Atom1.Element.GetElementOfType<Template>();

            if (template == null)
                return null;

            var declarations = new List<Declaration>();

            if (template.Atoms[template.Atoms.Count - 1].ColorFamily != ColorFamily.Null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));
            }
            else
                AddDirectives<Template>(declarations, hitTest);

            AddAttributesWithQuotes(declarations, TemplateAttributes, template.Children[0], hitTest);

            return declarations;
        }


        /// <summary>
        /// Acts only when the caret sits between two atoms (hit type Both). Directive snippets are
        /// offered when no atom follows, or the next atom lies outside a T, or in a different T
        /// instance than the atom before. The Method snippet is added when nothing follows or the
        /// next atom is a Method. Body snippets are added when the next atom's parent is the render
        /// method.
        /// </summary>
        private static void AddDirectives<T>(List<Declaration> declarations, HitTest hitTest) where T : Element
        {
            if (hitTest.Type == HitTest.EType.Both)
            {
                if (hitTest.Atom2 == null || hitTest.Atom2.Element.GetElementOfType<T>() == null || hitTest.Atom1.Element.GetElementOfType<T>() != hitTest.Atom2.Element.GetElementOfType<T>())
                {
                    declarations.Add(new Declaration(Declaration.EType.Directive, "<%@ " + "Import", "<%@ " + "Import" + " Namespace=\"\" %>", "Import"));
                    declarations.Add(new Declaration(Declaration.EType.Directive, "<%@ " + "Reference", "<%@ " + "Reference" + " Assembly=\"\" %>", "Reference"));
                    declarations.Add(new Declaration(Declaration.EType.Directive, "<%@ " + "Include", "<%@ " + "Include" + " Path=\"\" %>", "Include"));

                    if (hitTest.Atom2 == null || hitTest.Atom2.Element is Method)
                        AddMethodSnippet(declarations);

                    if (hitTest.Atom2 != null && hitTest.Atom2.Element.Parent is RenderMethod)
                        AddMethodBodyScriptSnippets(declarations);
                }
            }
        }

        /// <summary>
        /// The same as DPTemplate, but the attribute names come first in the list, ahead of "%&gt;"
        /// or the directive snippets.
        /// </summary>
        private static IList<Declaration> DPImport(Script script, HitTest hitTest)
        {
            var import = hitTest.Atom1.Element.GetElementOfType<Import>();

            if (import == null)
                return null;

            var declarations = new List<Declaration>();

            AddAttributesWithQuotes(declarations, ImportAttributes, import.Children[0], hitTest);

            if (import.Atoms[import.Atoms.Count - 1].ColorFamily != ColorFamily.Null )
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));
            }
            else
                AddDirectives<Import>(declarations, hitTest);

            return declarations;
        }

        private static IList<Declaration> DPReference(Script script, HitTest hitTest)
        {
            var reference = hitTest.Atom1.Element.GetElementOfType<Reference>();

            if (reference == null)
                return null;

            var declarations = new List<Declaration>();

            AddAttributesWithQuotes(declarations, ReferenceAttributes, reference.Children[0], hitTest);

            if (reference.Atoms[reference.Atoms.Count - 1].ColorFamily != ColorFamily.Null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));
            }
            else
                AddDirectives<Reference>(declarations, hitTest);

            return declarations;
        }

        private static IList<Declaration> DPInclude(Script script, HitTest hitTest)
        {
            var include = hitTest.Atom1.Element.GetElementOfType<Include>();

            if (include == null)
                return null;

            var declarations = new List<Declaration>();

            AddAttributesWithQuotes(declarations, IncludeAttributes, include.Children[0], hitTest);

            if (include.Atoms[include.Atoms.Count - 1].ColorFamily != ColorFamily.Null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));
            }
            else
                AddDirectives<Include>(declarations, hitTest);

            return declarations;
        }

        /// <summary>
        /// Runs only when the caret is inside the directive's second atom, past its first
        /// character. For a name atom at 20 with length 6, positions 21 to 26 qualify. The
        /// directive names offered depend on where the directive sits relative to the Template
        /// directive and the render method.
        /// </summary>
        private static IList<Declaration> DPUnexpectedDirectiveInScript(Script script, HitTest hitTest)
        {
            if (hitTest.Atom1 == null)
                return null;

            var directive = hitTest.Atom1.Element.GetElementOfType<UnexpectedDirective>();

            if (directive == null)
                return null;

            if (directive.Atoms.Count <= 1)
                return null;

            var directiveNameAtom = directive.Atoms[1];

            if (hitTest.Position <= directiveNameAtom.Position || hitTest.Position > directiveNameAtom.Position + directiveNameAtom.Length)
                return null;

            var declarations = new List<Declaration>();

            // With no Template directive yet, Template is the only name offered.
            if (script.TemplateDirective == null)
                declarations.Add(new Declaration(Declaration.EType.Directive, "Template", null, "Template"));
            else
            {
                if (script.RenderMethod == null || hitTest.Position < script.RenderMethod.Position)
                {
                    declarations.Add(new Declaration(Declaration.EType.Directive, "Import"));
                    declarations.Add(new Declaration(Declaration.EType.Directive, "Reference"));
                    declarations.Add(new Declaration(Declaration.EType.Directive, "Include"));

                    // Method is offered before the body only when this directive is the script's
                    // last child and there is no render method.
                    if (script.Children.IndexOf(directive) == script.Children.Count - 1 && script.RenderMethod == null)
                        declarations.Add(new Declaration(Declaration.EType.Directive, "Method"));
                }

                // After the render method ends, only Method is offered. The earlier branch needs
                // the caret before the render method, so the two branches never both add entries.
                if (script.RenderMethod != null && hitTest.Position > script.RenderMethod.Position + script.RenderMethod.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "Method"));
            }

            return declarations;
        }

        /// <summary>
        /// Offers attribute names first. While the header is unclosed (EndHeaderAtom is null), it
        /// adds only "%&gt;", and only when the caret is past the end of Atom1. Otherwise the
        /// entries depend on what the caret sits between, as the conditions below set out.
        /// </summary>
        private static IList<Declaration> DPMethod(Script script, HitTest hitTest)
        {
            var method = hitTest.Atom1.Element.GetElementOfType<Method>();

            if (method == null)
                return null;

            var declarations = new List<Declaration>();

            AddAttributesWithQuotes(declarations, MethodAttributes, method.Children[0], hitTest);

            if (method.EndHeaderAtom == null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));

                return declarations;
            }

            else if ((
                        (method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position)
                        && (hitTest.Atom2 == null && method.EndHeaderAtom == method.AllAtoms[method.AllAtoms.Count - 1])
                    )
                    || (hitTest.Atom2 != null)
                        && (hitTest.Atom2.Element is MethodParameter || hitTest.Atom2.Element is Code || hitTest.Atom2.Element is CodeExpression || hitTest.Atom2.Element is BodyScript)
                    || (hitTest.Atom2 != null
                        && hitTest.Atom2.Element is Method
                        && method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position
                        && method.BeginFooterAtom != null && hitTest.Position < method.BeginFooterAtom.Position)
                )
            {
                AddMethodParameterSnippet(script, declarations, hitTest);

                // Body snippets are left out when the next atom is a parameter, since only another
                // parameter belongs before it.
                if (hitTest.Atom2 == null || hitTest.Atom2.Element is MethodParameter == false)
                    AddMethodBodyScriptSnippets(declarations);
            }

            if (hitTest.Atom2 != null)
            {
                // A next atom outside this method means the caret is between two methods, so a new
                // Method snippet fits there.
                var afterMethod = hitTest.Atom2.Element.GetElementOfType<Method>();
                if (method != afterMethod)
                    AddMethodSnippet(declarations);
            }
            else if (method.EndFooterAtom != null)
                AddMethodSnippet(declarations);

            // An open header with no footer yet and nothing after the caret gets the closing tag
            // offered.
            if (method.EndHeaderAtom != null && method.BeginFooterAtom == null
                    && hitTest.Atom2 == null)
                declarations.Add(new Declaration(Declaration.EType.Directive, "<%/ Method %>"));

            return declarations;
        }

        private static void AddMethodParameterSnippet(Script script, IList<Declaration> declarations, HitTest hitTest)
        {
            declarations.Add(new Declaration(Declaration.EType.Directive, "<%@ " + "Parameter",
                "<%@ " + "Parameter" + @" Name="""" Type="""" %>", "Parameter"));
        }

        /// <summary>
        /// Always offers the Parameter name, whatever the caret position.
        /// </summary>
        private static IList<Declaration> DPUnexpectedDirectiveInMethod(Script script, HitTest hitTest)
        {
            return new List<Declaration>() { new Declaration(Declaration.EType.Directive, "Parameter")};
        }

        /// <summary>
        /// Follows DPMethod. It offers attributes and, while the parameter is unclosed, "%&gt;".
        /// Once closed, it offers Parameter and body snippets by the same position rules, using the
        /// enclosing method's header and footer.
        /// </summary>
        private static IList<Declaration> DPMethodParameter(Script script, HitTest hitTest)
        {
            var param = hitTest.Atom1.Element.GetElementOfType<MethodParameter>();

            if (param == null)
                return null;

            var declarations = new List<Declaration>();

            AddAttributesWithQuotes(declarations, MethodParameterAttributes, param.Children[0], hitTest);

            if (param.EndMarkerAtom == null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                    declarations.Add(new Declaration(Declaration.EType.Directive, "%>"));

                return declarations;
            }

            var method = param.GetElementOfType<Method>();

            if (
                (
                    (hitTest.Position > param.EndMarkerAtom.Position && hitTest.Atom2 == null && param.EndMarkerAtom == method.AllAtoms[method.AllAtoms.Count - 1])
                )
                || (hitTest.Atom2 != null)
                    && (hitTest.Atom2.Element is Code || hitTest.Atom2.Element is CodeExpression || hitTest.Atom2.Element is BodyScript        )
                || (hitTest.Atom2 != null
                        && hitTest.Atom2.Element is Method
                        && method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position
                        && method.BeginFooterAtom != null && hitTest.Position < method.BeginFooterAtom.Position)
            )
            {
                AddMethodParameterSnippet(script, declarations, hitTest);

                if (hitTest.Atom2 == null || !(hitTest.Atom2.Element is MethodParameter))
                    AddMethodBodyScriptSnippets(declarations);
            }

            if (method.EndHeaderAtom != null && method.BeginFooterAtom == null && hitTest.Atom2 == null)
                declarations.Add(new Declaration(Declaration.EType.Directive, "<%/ Method %>"));

            return declarations;
        }

        private static void AddMethodSnippet(IList<Declaration> declarations)
        {
            // The inserted text holds a method header with an empty Name, a CRLF, and the matching
            // footer.
            declarations.Add(new Declaration(Declaration.EType.Directive, "<%@ " + "Method", "<%@ " + "Method" + @" Name="""" %>" + "\r\n<%/ " + "Method" + @" %>", "Method"));
        }

        private static void AddMethodBodyScriptSnippets(IList<Declaration> declarations)
        {
            // Both entries are built with null as the third constructor argument, where the other
            // snippets pass their full insertion text.
            declarations.Add(new Declaration(Declaration.EType.Directive, "<% %>", null, "Code block"));
            declarations.Add(new Declaration(Declaration.EType.Directive, "<%= %>", null, "Expression result"));
        }

        /// <summary>
        /// For render-method content, it adds body snippets inside a body script or between atoms.
        /// It adds the Method snippet when nothing follows or a Method comes next.
        /// </summary>
        private static IList<Declaration> DPRenderMethodBody(Script script, HitTest hitTest)
        {
            var declarations = new List<Declaration>();

            if (hitTest.Atom1.Element is BodyScript || hitTest.Type == HitTest.EType.Both)
                AddMethodBodyScriptSnippets(declarations);

            if (hitTest.Atom2 == null || hitTest.Atom2.Element is Method)
                AddMethodSnippet(declarations);

            return declarations;
        }

        /// <summary>
        /// Like DPRenderMethodBody, but a named method's body ends in a footer, so "&lt;%/ Method
        /// %&gt;" is offered instead of the Method snippet when nothing follows.
        /// </summary>
        private static IList<Declaration> DPMethodBody(Script script, HitTest hitTest)
        {
            var declarations = new List<Declaration>();

            if (hitTest.Atom1.Element is BodyScript || hitTest.Type == HitTest.EType.Both)
                AddMethodBodyScriptSnippets(declarations);

            if (hitTest.Atom2 == null)
                declarations.Add(new Declaration(Declaration.EType.Directive, "<%/ Method %>"));

            return declarations;
        }

        /// <summary>
        /// True only when the caret lies inside the first atom of the enclosing Attribute (its
        /// name), past that atom's first character.
        /// </summary>
        private static bool ShouldProvideAttributeIntellisense(HitTest hitTest)
        {
            if (hitTest.Atom1 == null)
                return false;

            var attribute = hitTest.Atom1.Element.GetElementOfType<Attribute>();

            if (attribute == null)
                return false;

            var nameAtom = attribute.Atoms[0];

            return hitTest.Position > nameAtom.Position && hitTest.Position <= nameAtom.Position + nameAtom.Length;
        }

        /// <summary>
        /// Covers two cases. After a literal or whitespace atom, it offers only names not yet
        /// present, with Name="" as the insertion text. Inside an attribute name, it offers every
        /// name except those used by other attributes. With Language and ClassName present and the
        /// caret in "Language", ClassName is dropped, while Language and the other five names are
        /// offered.
        /// </summary>
        private static void AddAttributesWithQuotes(List<Declaration> declarations, IList<string> attributeNames, Attributes attributes, HitTest hitTest)
        {
            if (hitTest.Type == HitTest.EType.Both && hitTest.Atom1 != null && (hitTest.Atom1.ColorFamily == ColorFamily.Literal || hitTest.Atom1.ColorFamily == ColorFamily.Whitespace))
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    foreach (var attributeName in attributeNames)
                    {
                        if (!attributes.ContainsKey(attributeName))
                            declarations.Add(new Declaration(Declaration.EType.Attribute, attributeName, attributeName + "=\"\"", attributeName + " attribute"));
                    }
                }
            }

            if (ShouldProvideAttributeIntellisense(hitTest))
            {
                var hitAttribute = (Attribute)hitTest.Atom1.Element;
                foreach (var attributeName in attributeNames)
                {
                    // The attribute being edited keeps its own name in the list, so completing
                    // over an existing name still works.
                    if (hitAttribute.Name != attributeName && attributes.ContainsKey(attributeName))
                        continue;

                    declarations.Add(new Declaration(Declaration.EType.Attribute, attributeName, null, attributeName + " attribute"));
                }

            }
        }


		/// <summary>
		/// The tree follows element nesting under Script. UnexpectedDirective, BodyScript, Code and
		/// CodeExpression each appear at more than one level with different providers, and the
		/// parent chain decides which one applies.
		/// </summary>
		private static DeclarationProvider root = new DeclarationProvider
            (
                typeof(Script), null,
                    new DeclarationProvider(typeof(Template), DPTemplate),
                    new DeclarationProvider(typeof(Import), DPImport),
                    new DeclarationProvider(typeof(Reference), DPReference),
                    new DeclarationProvider(typeof(Include), DPInclude),
                    new DeclarationProvider(typeof(UnexpectedDirective), DPUnexpectedDirectiveInScript),
                    new DeclarationProvider(typeof(RenderMethod), null,
                        new DeclarationProvider(typeof(BodyScript), DPRenderMethodBody),
                        new DeclarationProvider(typeof(Code), DPRenderMethodBody),
                        new DeclarationProvider(typeof(CodeExpression), DPRenderMethodBody)
                    ),
                    new DeclarationProvider(typeof(Method), DPMethod, 
                        new DeclarationProvider(typeof(MethodParameters), null,
                            new DeclarationProvider(typeof(UnexpectedDirective), DPUnexpectedDirectiveInMethod),
                            new DeclarationProvider(typeof(MethodParameter), DPMethodParameter)
                        ),
                        new DeclarationProvider(typeof(BodyScript), DPMethodBody),
                        new DeclarationProvider(typeof(Code), DPMethodBody),
                        new DeclarationProvider(typeof(CodeExpression), DPMethodBody)
                    )
            );

        #endregion

    }
}
