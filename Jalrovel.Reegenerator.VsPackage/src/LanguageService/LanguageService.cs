namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.TextManager.Interop;
	using Microsoft.VisualStudio.OLE.Interop;
	using IOService = System.IServiceProvider;
	using Jalrovel.Reegenerator.Language;

	// --------------------------------------------------------------------------------
	/// <summary>
	/// This is the main class for the LanguageService.
	/// </summary>
	// --------------------------------------------------------------------------------
	[global::System.ComponentModel.DesignerCategory("Code")]
	internal class LanguageService : Microsoft.VisualStudio.Package.LanguageService {
		/// <summary>Reference to the VsPackage.</summary>
		internal readonly VsPackage VsPackage;

		/// <summary>Colorizer instances.</summary>
		private List<Colorizer> colorizers = new List<Colorizer>();

		/// <summary>Language preferences.</summary>
		private LanguagePreferences _languagePreferences;

		/// <summary>Initializes a new instance of the LanguageService class.</summary>
		/// <param name="package">The package that owns the language service.</param>
		internal LanguageService(VsPackage package) {
			// The package is kept so the service can reach its owner; it is not null-checked here.
			this.VsPackage = package;
		} // LanguageService()

		/// <summary>Information about the PageLanguages.</summary>
		internal class ContainedLanguageSettings {
			/// <summary>Factory of the view filter.</summary>
			internal readonly string			FactoryName;
			/// <summary>Guid of the language service.</summary>
			internal readonly Guid				Guid;
			/// <summary>Initializes settings of another language embedded to an entity of the current language.</summary>
			/// <param name="guid">Guid of the language service.</param>
			/// <param name="factoryName">Factory of the view filter.</param>
			internal ContainedLanguageSettings(string guid, string factoryName) {
				// new Guid throws FormatException when the string is not a valid GUID, so bad
				// settings fail at construction.
				Guid		= new Guid(guid);
				FactoryName = factoryName;
			}
		} // class ContainedLanguageSettings

		/// <summary>Information about embedded languages.</summary>
		internal class ContainedLanguage : ContainedLanguageSettings {
			/// <summary>IVsProvideColorableItems interface.</summary>
			internal readonly IVsProvideColorableItems	ProvideColorableItems;
			/// <summary>
			/// Local copy of the total number of colorable items provided by
			/// the contained language.
			/// </summary>
			internal readonly int						StartingIndex;

			/// <summary>Initializes a new instance of the ConatainedLanguageSettings class.</summary>
			/// <param name="settings">Language settings</param>
			/// <param name="provideColorableItems">IVsProvideColorableItems interface.</param>
			/// <param name="startingIndex">
			/// Local copy of the total number of colorable items provided by
			/// the contained language.
			/// </param>
			internal ContainedLanguage(ContainedLanguageSettings settings, IVsProvideColorableItems provideColorableItems, int startingIndex) : base(settings.Guid.ToString(), settings.FactoryName) {
				ProvideColorableItems = provideColorableItems;
				StartingIndex		  = startingIndex;
			} // ContainedLanguage()

			/// <summary>Number of coloring items.</summary>
			internal int Count {
				get {
					// The item count is asked for once and cached; a later change in the contained
					// language's count is not seen.
					if (!_count.HasValue) {
						int count;
						ErrorHandler.ThrowOnFailure(ProvideColorableItems.GetItemCount(out count));
						_count = count;
					}
					return _count.Value;
				} // get
			} // Count()
			int? _count = null;
		} // class ContainedLanguage

		/// <summary>Dictionary of contained languages.</summary>
		private static	Dictionary<string, ContainedLanguageSettings> _containedLanguagesSettings = new Dictionary<string, ContainedLanguageSettings>();
		/// <summary>Dictionary of contained languages.</summary>
		private			Dictionary<string, ContainedLanguage>		  _containedLanguages;

		/// <summary>This function returns a service of the specified type.</summary>
		/// <param name="clsid">The GUID of the package that exposes the service.</param>
		internal I QueryService<I>(Guid clsid) {
			IntPtr	rSvc;
			Guid	iid = typeof(I).GUID;
			QueryService(ref clsid, ref iid, out rSvc);
			// The raw interface pointer becomes a managed object; the cast throws
			// InvalidCastException if it does not implement I.
			I result = (I)Marshal.GetObjectForIUnknown(rSvc);
			Marshal.Release(rSvc);
			return result;
		} // QueryService<>()

		/// <summary>This function returns a service of the specified type.</summary>
		internal I QueryService<I>() {
			return QueryService<I>(typeof(I).GUID);
		} // QueryService()

		/// <summary>Dictionary of contained languages.</summary>
		internal Dictionary<string, ContainedLanguage> ContainedLanguages {
			get {
				// Built once, on first use. Each contained language gets an index range after this
				// service's own items. With 6 own items and contained languages of 10 and 4 items,
				// they start at 6 and 16.
				if (_containedLanguages == null) {
					_containedLanguages	   = new Dictionary<string, ContainedLanguage>();
					int				start  = colorableItems.Length;
					foreach (string key in _containedLanguagesSettings.Keys) {
						ContainedLanguageSettings	  settings			= _containedLanguagesSettings[key];
						IVsProvideColorableItems	  provideColorItemsService
											= QueryService<IVsProvideColorableItems>(settings.Guid);
						// A language whose service cannot be obtained is left out and takes no
						// index range.
						if (provideColorItemsService != null) {
							ContainedLanguage containedLanguage
											= new ContainedLanguage(settings, provideColorItemsService, start);
							_containedLanguages.Add(key, containedLanguage);
							start += containedLanguage.Count;
						} // if
					} // foreach
				} // if
				return _containedLanguages;
			} // get
		} // _containedLanguages()

		/// <summary>
		/// Get the number of items to be colored. If the part of the
		/// language supports more than 15 colorable items(Normal)
		/// VS needs the items to declared sequentially. 
		/// </summary>
		public override int GetItemCount(out int count) {
			// The total must agree with the ranges that GetColorableItem maps, or the editor asks
			// for indexes nobody answers.
			count  = colorableItems.Length;
			foreach (ContainedLanguage language in ContainedLanguages.Values) {
				count  += language.Count;
			} // foreach
			return VSConstants.S_OK;
		} // GetItemCount()

		/// <summary>This function returns the information about colorable items.</summary>
		public override int GetColorableItem(int index, out IVsColorableItem item) {
			// Indexes are 1-based. With 6 own items, indexes 1 to 6 map to colorableItems[0] to
			// [5].
			if (index <= colorableItems.Length) {
				// Those are ours
				item = colorableItems[index-1];
				return VSConstants.S_OK;
			} else {
				// The index is rebased so each contained language sees its own 1-based index.
				// Index 7 becomes index 1 of the first contained language.
				index -= colorableItems.Length;
				foreach (ContainedLanguage language in ContainedLanguages.Values) {
					if (index <= language.Count) {
						return language.ProvideColorableItems.GetColorableItem(index, out item);
					} // if
					index -= language.Count;
				} // foreach
				item = null;
				// An index past every range is rejected, and item is set so the out parameter is
				// always assigned.
				return VSConstants.E_INVALIDARG;
			} // else
		} // GetColorableItem()

		/// <summary>Slow part of the colorizator.</summary>
		/// <param name="periodic">false if we are called by the Source._idleTimer_Tick</param>
		public override void OnIdle(bool periodic) {
			Microsoft.VisualStudio.Package.Source source = GetSource(LastActiveTextView);
			if (source != null) {
				// Relies on GetLanguagePreferences having already created the preferences. It is
				// set before base.OnIdle, which reads the source's parse time.
				source.LastParseTime = _languagePreferences.CodeSenseDelay;
			} // if
			base.OnIdle(periodic);
		} // OnIdle()

		/// <summary>This method is called when Visual Studio wants a colorizer.</summary>
		public override Microsoft.VisualStudio.Package.Colorizer GetColorizer(IVsTextLines buffer) {
			// One colorizer per buffer, reused on later calls. Entries are only added, never
			// removed.
			foreach (Colorizer colorizer in colorizers) {
				if (colorizer.Buffer == buffer) {
					return colorizer;
				} // if
			} // foreach
			Colorizer newColorizer = new Colorizer(this, buffer);
			colorizers.Add(newColorizer);
			return newColorizer;
		} // GetColorizer()

		/// <summary>Language callback function on setting.</summary>
		public override LanguagePreferences GetLanguagePreferences() {
			// Created once and shared. MaxRegionTime is in milliseconds, so 10000 is ten seconds.
			if (_languagePreferences == null) {
				// Call preferences function after source's didn't exist.
				_languagePreferences				= new LanguagePreferences(
													  base.Site
													, typeof(LanguageService).GUID
													, Name);
				_languagePreferences.MaxErrorMessages		= 20;
				_languagePreferences.AutoOutlining			= true;
				_languagePreferences.MaxRegionTime			= 10000;
				_languagePreferences.EnableCodeSense			= true;
				_languagePreferences.AutoListMembers			= true;
				_languagePreferences.EnableMatchBraces		= true;
				_languagePreferences.EnableMatchBracesAtCaret= true;
				_languagePreferences.EnableQuickInfo			= true;
				_languagePreferences.EnableShowMatchingBrace	= true;
				_languagePreferences.LineNumbers				= true;
				_languagePreferences.ShowNavigationBar		= true;

				// Necessary to initialaze these values
				_languagePreferences.Init();
			} // if
			return _languagePreferences;
		} // GetLanguagePreferences()

		/// <summary>Scanner singleton.</summary>
		TemplateScanner _scanner;

		/// <summary>Get the scanner singletonoar.</summary>
		public override IScanner GetScanner(IVsTextLines buffer) {
			// One scanner serves every buffer; the buffer argument is not used.
			if (_scanner == null) {
				_scanner = new TemplateScanner();
			}
			return _scanner;
		} // GetScanner()

		/// <summary>Language name.</summary>
		public override string Name {
			get {
				return "Reegenerator";
			} // get
		} // Name{}

		/// <summary>
		/// MD file supports Metadata for Auto lists (they all are forms of MD, this should match the Colorizer casing info)
		/// </summary>
		public override string GetFormatFilterList() {
			// Yields "Reegenerator File (*.rgt)\r\n*.rgt", a description and a pattern separated
			// by CRLF.
			return string.Format("Reegenerator File (*{0})\r\n*{0}", ".rgt");
		} // GetFormatFilterList()

		/// <summary>Source factory.</summary>
		public override Microsoft.VisualStudio.Package.Source CreateSource(IVsTextLines buffer) {
			// An existing source is returned so one buffer never gets two sources.
			return GetSource(buffer) ?? new Source(this, buffer, GetColorizer(buffer));
		} // CreateSource()

		/// <summary>Creates a CodeWindowManager.</summary>
		/// <param name="codeWindow">IVsCodeWindow</param>
		/// <param name="source">Source</param>
		/// <returns>A CodeWindowManager object.</returns>
		public override Microsoft.VisualStudio.Package.CodeWindowManager CreateCodeWindowManager(IVsCodeWindow codeWindow, Microsoft.VisualStudio.Package.Source source) {
			return new CodeWindowManager(this, codeWindow, source);
		} // CreateCodeWindowManager()

		/// <summary>
		/// Entry point for parsing and validation. This method is guarranteed to be called on the background thread.
		/// </summary>
		public override Microsoft.VisualStudio.Package.AuthoringScope ParseSource(Microsoft.VisualStudio.Package.ParseRequest req) {
			Source source = GetSource(req.FileName) as Source;
			// A request for a file closed meanwhile, or for another kind of source, has nothing to parse.
			if (source == null) {
				return null;
			} // if

			// The script is replaced before outlining and error reporting, which both read the new
			// one. It runs on the background parse thread.
			source.Script = Script.FromTemplate(req.Text);
			// Any exception while outlining or reporting is swallowed. Errors already added stay,
			// and a scope is still returned.
			try {
				AddOutline(req, source);

				foreach (SyntaxError error in source.Script.AllErrors) {
					TextSpan	span = new TextSpan();
					int			startLine;
					int			startIndex;
					// An error is reported only when both its start and its end offsets map to a
					// line and column; otherwise it is skipped silently.
					if (!ErrorHandler.Failed(source.Script.AnLex.GetLineIndexOfPosition(error.Position, out startLine, out startIndex))) {
						int		endLine;
						int		endIndex;
						if (!ErrorHandler.Failed(source.Script.AnLex.GetLineIndexOfPosition(error.Position + error.Length, out endLine, out endIndex))) {
							span.iStartLine	 = startLine;
							span.iEndLine	 = endLine;
							span.iStartIndex = startIndex;
							span.iEndIndex	 = endIndex;
							req.Sink.AddError(req.FileName, error.Message, span, Microsoft.VisualStudio.Package.Severity.Error);
						} // if
					} // if
				} // foreach
			} catch {
			} // try
			return new AuthoringScope(source);
		} // ParseSource()

		/// <summary>AddOutline</summary>
		static private void AddOutline(Microsoft.VisualStudio.Package.ParseRequest req, Source source) {
			// Scan only on full parse.
			if (req.Reason != ParseReason.Check || !req.Sink.HiddenRegions) {
				return;
			} // if

			// Hide the directives.
			int		hiddenTop	= int.MaxValue;
			int		hiddenEnd	= int.MinValue;
			if (source.Script.TemplateDirective != null) {
				int len	= source.Script.TemplateDirective.Position +
						  source.Script.TemplateDirective.Length;
				if (len < hiddenTop) {
					hiddenTop	= len;
				} // if
				if (len > hiddenEnd) {
					hiddenEnd	= len;
				} // if
			} // if
			foreach (Import import in source.Script.ImportDirectives) {
				int len	= import.Position + import.Length;
				if (len < hiddenTop) {
					hiddenTop	= len;
				} // if
				if (len > hiddenEnd) {
					hiddenEnd	= len;
				} // if
			} // foreach
			foreach (Reference reference in source.Script.ReferenceDirectives.Values) {
				int len	= reference.Position + reference.Length;
				if (len < hiddenTop) {
					hiddenTop	= len;
				} // if
				if (len > hiddenEnd) {
					hiddenEnd	= len;
				} // if
			} // foreach
			foreach (Include include in source.Script.IncludeDirectives.Values) {
				int len	= include.Position + include.Length;
				if (len < hiddenTop) {
					hiddenTop	= len;
				} // if
				if (len > hiddenEnd) {
					hiddenEnd	= len;
				} // if
			} // foreach
			// With one directive, or none, the bounds are equal or still inverted and no region is
			// added.
			if (hiddenTop < hiddenEnd) {
				AddHiddenRegion(req, source, hiddenTop, hiddenEnd);
			} // if

			// Hide the parameters that's not methods.
			if (source.Script.RenderMethod != null) {
				AddHiddenRegion(req, source, source.Script.RenderMethod.Position
										   , source.Script.RenderMethod.Position + source.Script.RenderMethod.Length);
			} // if

			// Hide the methods.
			foreach (MethodBase method in source.Script.Methods) {
				Method methodDefinition = method as Method;
				if (methodDefinition != null) {
					// The region runs from just after the method header to one character before
					// the method's end, so that last character stays visible when folded.
					AddHiddenRegion(req, source, methodDefinition.EndHeaderAtom.Position + methodDefinition.EndHeaderAtom.Length
											   , methodDefinition.Position			   + methodDefinition.Length - 1);
				} // if
			} // foreach
			// Set only after all regions are added, and only on a full check parse with hidden
			// regions enabled.
			req.Sink.ProcessHiddenRegions	= true;
		} // AddOutline()

		/// <summary>Adds new hidden region.</summary>
		static private void AddHiddenRegion(
							  Microsoft.VisualStudio.Package.ParseRequest req
							, Source source
							, int startPosition
							, int endPosition
							) {
			// Empty or reversed ranges are dropped.
			if (startPosition >= endPosition) {
				return;
			} // if
			// X holds the line and Y the column, as the span assignments below show.
			Point start = source.GetPositionPoint(startPosition);
			Point end	= source.GetPositionPoint(endPosition);

			// no need to setup if inside the same line
			if (start.X == end.X) {
				return;
			} // if
			TextSpan span		= new TextSpan();
			span.iStartLine	= start.X;
			span.iStartIndex	= start.Y;
			span.iEndLine		= end.X;
			span.iEndIndex      = end.Y;
			// Add the region to the sink.
			req.Sink.AddHiddenRegion(span);
		} // AddHiddenRange()

		/// <summary>The method is called typically when the user
		///			 puts a breapoint in the debugger display.</summary>
		public override int ValidateBreakpointLocation(IVsTextBuffer buffer, int line, int col, TextSpan[] pCodeSpan) {
			// 1 is S_FALSE. It is returned for every location without setting the span.
			return 1;
		} // ValidateBreakpointLocation()

		/// <summary>
		/// The Dispose() method is the final opportunity to the language service to clean up
		/// all resources. It's essential that any unmanaged resources are released here
		/// </summary>
		public override void Dispose() {
			// base.Dispose runs even if disposing the preferences or the scanner throws. Fields
			// are nulled so a second call does nothing.
			try {
				if (_languagePreferences != null) {
					_languagePreferences.Dispose();
					_languagePreferences = null;
				} // if
				if (_scanner != null) {
					_scanner.Dispose();
					_scanner = null;
				} // if
			} finally {
				base.Dispose();
			} // try
		} // Dispose()

		/// <summary>
		/// Order sets the 1-based colour index: item 1 is Attribute, item 6 is Text. The colorizer
		/// writes 1 + atom ColorIndex, so this order must match ColorFamily.
		/// </summary>
		private static ColorableItem[] colorableItems = new ColorableItem[] { 
			  new ColorableItem(ColorFamily.Attribute		, COLORINDEX.CI_BLACK	 , COLORINDEX.CI_YELLOW		, 0            )
			, new ColorableItem(ColorFamily.Comment			, COLORINDEX.CI_MAROON	 , COLORINDEX.CI_USERTEXT_BK, 0            )
			, new ColorableItem(ColorFamily.Directive		, COLORINDEX.CI_RED		 , COLORINDEX.CI_USERTEXT_BK, 0            )
			, new ColorableItem(ColorFamily.MethodDialect	, COLORINDEX.CI_BLUE	 , COLORINDEX.CI_USERTEXT_BK, 0            )
			, new ColorableItem(ColorFamily.String			, COLORINDEX.CI_LIGHTGRAY, COLORINDEX.CI_USERTEXT_BK, FONTFLAGS.FF_BOLD)
			, new ColorableItem(ColorFamily.Text			, COLORINDEX.CI_BLACK	 , COLORINDEX.CI_USERTEXT_BK, 0            )
		}; // colorableItems
	} // class LanguageService


	// --------------------------------------------------------------------------------
	/// <summary>
	/// Implementation of IVsColorableItem.
	/// See: http://msdn.microsoft.com/en-us/library/microsoft.visualstudio.textmanager.interop.ivscolorableitem_members.aspx
	/// </summary>
	// --------------------------------------------------------------------------------
	public class ColorableItem : IVsColorableItem {
		/// <summary>What language element this item refers to.</summary>
		public readonly ColorFamily		ColorFamily;
		/// <summary>Foreground color.</summary>
		public readonly COLORINDEX		ForeColor;
		/// <summary>Background color.</summary>
		public readonly COLORINDEX		BackColor;
		/// <summary>Flags.</summary>
		public readonly FONTFLAGS		FontFlags;

		/// <summary>Initializes a new instance of the ColorableItem class.</summary>
		public ColorableItem(ColorFamily colorFamily, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags) {
			this.ColorFamily = colorFamily;
			this.ForeColor	 = foreColor;
			this.BackColor	 = backColor;
			this.FontFlags	 = fontFlags;
		} // ColorableItem()

		#region IVsColorableItem Members

		/// <summary>The GetDefaultColors method returns the default foreground and background colors
		/// of the colorable item. The description of this item should match the description specified by GetDisplayName.</summary>
		int IVsColorableItem.GetDefaultColors(COLORINDEX[] piForeground, COLORINDEX[] piBackground) {
			// Each out array needs at least one slot; an empty one is treated like null.
			if (piForeground == null || piForeground.Length == 0) {
				throw new ArgumentNullException("piForeground");
			} //
			if (piBackground == null || piBackground.Length == 0) {
				throw new ArgumentNullException("piBackground");
			} // if
			piForeground[0] = ForeColor;
			piBackground[0] = BackColor;
			return VSConstants.S_OK;
		} // GetDefaultColors()

		/// <summary>The GetDefaultFontFlags method returns the default font properties of the colorable item.</summary>
		int IVsColorableItem.GetDefaultFontFlags(out uint pdwFontFlags) {
			pdwFontFlags = (uint)FontFlags;
			return VSConstants.S_OK;
		} // GetDefaultFontFlags()

		/// <summary>The GetDisplayName method returns a localized name for this item.
		/// The name is displayed in the Fonts and Colors property page for the language service.</summary>
		int IVsColorableItem.GetDisplayName(out string pbstrName) {
			// The Fonts and Colors name is the enum member name, with no localisation.
			pbstrName = ColorFamily.ToString();
			return VSConstants.S_OK;
		} // GetDisplayName()
		#endregion

	} // class ColorableItem
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
