namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.TextManager.Interop;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.Shell;
	using System.Runtime;
	using Microsoft.VisualStudio;

	/// <summary>
	/// Adds the view filter in.
	/// </summary>
	class CodeWindowManager : Microsoft.VisualStudio.Package.CodeWindowManager {
		private Source _source;

		/// <summary>Initializes a new instance of the CodeWindowManager class.</summary>
		public CodeWindowManager(LanguageService service, IVsCodeWindow codeWindow, Microsoft.VisualStudio.Package.Source source)
			: base(service, codeWindow, source)
		{
			// The cast throws InvalidCastException unless the source is this namespace's Source.
			this._source		= (Source) source;
			this._filters		= new List<ViewFilter>();
		} // CodeWindowManager()

		/// <summary>Fills the ADORNMENTS.</summary>
		public override int AddAdornments() {
			int hr = VSConstants.S_OK;
			IVsTextView textView;

			// The secondary view is tried only if the primary succeeded. A code window that is not
			// split has no secondary view, which is no failure.
			if (ErrorHandler.Succeeded(hr = CodeWindow.GetPrimaryView(out textView))) {
				hr = OnNewView(textView);
			} // if
			if (ErrorHandler.Succeeded(hr)) {
				if (ErrorHandler.Succeeded(CodeWindow.GetSecondaryView(out textView)) && textView != null) {
					hr = OnNewView(textView);
				} // if
			} // if
			return hr;
		} // AddAdornments()

		/// <summary>Disposes ADORNMENTS.</summary>
		public override int RemoveAdornments() {
            // Filters are disposed and cleared under the lock before the base removes its own
            // adornments.
            lock(_filtersLock) {
				foreach (ViewFilter filter in _filters) {
					filter.Dispose();
				} // foreach
				_filters.Clear();
			} // if
			return base.RemoveAdornments();
		} // RemoveAdornments()

		/// <summary>CodeWindowManager.OnNewView()</summary>
		public override int OnNewView(IVsTextView newView) {
			lock (_filtersLock) {
			} // if
			return base.OnNewView(newView);
		} // OnNewView()

		List<ViewFilter> _filters;

		object _filtersLock = new object();

	} // class CodeWindowManager
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
