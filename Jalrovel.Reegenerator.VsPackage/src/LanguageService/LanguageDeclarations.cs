namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Linq;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.TextManager.Interop;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Declarations is used by languages that support intellisense object lists or auto-completion.
	/// </summary>
	public class LanguageDeclarations : Declarations {
		/// <summary>Declarations</summary>
		public readonly List<Declaration>	Declarations;
		/// <summary>Source</summary>
		public readonly Source				Source;

		/// <summary>Initializes a new instance of the LanguageDeclarations class.</summary>
		public LanguageDeclarations(List<Declaration> declarations, Source source) {
			// Both arguments are required. The list is kept by reference, so later changes to it
			// show up in the drop-down.
			if (declarations == null) {
				throw new ArgumentNullException("declarations");
			} // if
			if (source == null) {
				throw new ArgumentNullException("source");
			} // if
			this.Declarations	= declarations;
			this.Source			= source;
		} // LanguageDeclarations()

		#region The default IL declaration lists.

		/// <summary>IDeclarations.GetCount().
		/// The GetCount method returns the number of items in a declaration list.</summary>
		public override int GetCount() {
			return Declarations.Count;
		} // GetCount()

		/// <summary>IDeclarations.GetDescription().
		/// The GetDescription method returns the declaration item description.</summary>
		public override string GetDescription(int index) {
			string result = string.Empty;
			// An index out of range yields an empty string rather than an exception.
			if (index >= 0 && index < this.Declarations.Count) {
				result = this.Declarations[index].Description;
			} // if
			return result;
		} // GetDescription()

		/// <summary>IDeclarations.GetDisplayText().
		/// The GetDisplayText method returns the declaration item text to be displayed in the auto expand drop-down.</summary>
		public override string GetDisplayText(int index) {
			string result = string.Empty;
			// Same range rule as GetDescription: empty string when out of range.
			if (index >= 0 && index < this.Declarations.Count) {
				result = this.Declarations[index].Title;
			} // if
			return result;
		} // GetDisplayText()

		/// <summary>IDeclarations.GetGlyph().
		/// The GetGlyph method returns the image index from the glyphs ImageList to be displayed.</summary>
		public override int GetGlyph(int index) {
			int result = 0;
			if (index >= 0 && index < this.Declarations.Count) {
				// The numbers are indexes into the glyph image list. Unknown types fall back to 0.
				Declaration.EType type = this.Declarations[index].Type;
				switch (type) {
					case Declaration.EType.Directive:
						result = 210;
						break;
					case Declaration.EType.Attribute:
						result = 102;
						break;
				} // switch
			} // if
			return result;
		} // GetGlyph()

		/// <summary>IDeclarations.GetName().
		/// The GetName method returns the declaration item text inserted in the editor buffer when selected.</summary>
		public override string GetName(int index) {
			string result = string.Empty;
			if (index >= 0 && index < this.Declarations.Count) {
				// Text may be null for declarations made with the title-only constructor.
				result = this.Declarations[index].Text;
			} // if
			return result;
		} // GetName()

		#endregion

		/// <summary>Sort the declarations.</summary>
		internal void Sort() {
			// Sorts in place by Title through IComparable, which reorders the caller's list too.
			Declarations.Sort();
		} // Sort()
	} // class LanguageDeclarations
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
