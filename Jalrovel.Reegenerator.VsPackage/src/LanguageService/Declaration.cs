namespace Jalrovel.Reegenerator.VsPackage.LanguageService {
	using System;
	using System.ComponentModel.Design;
	using Microsoft.VisualStudio.Package;
	using Microsoft.VisualStudio.TextManager.Interop;

	/// <summary>
	/// Used as data in the LanguageDeclarations for supported intellisense statements.
	/// </summary>
	public class Declaration : IComparable {
		/// <summary>Type of declaration.</summary>
		public readonly EType	Type;
		/// <summary>Title in the Declarations drop-down list.</summary>
		public readonly string	Title;
		/// <summary>Text to be inserted in the editor buffer.</summary>
		public readonly string	Text;
		/// <summary>Text to be displayed in a tip window.</summary>
		public readonly string	Description;

		/// <summary>Initializes a new instance of the Declaration class.</summary>
		public Declaration(string title) {
			// This constructor leaves Text null and Type Unknown, unlike the others, which fill
			// Text from the title.
			if (string.IsNullOrEmpty(title)) {
				throw new ArgumentNullException("title");
			} // if
			this.Title			= title;
			this.Type			= EType.Unknown;
			this.Description	= string.Empty;
		} // Declaration()

		/// <summary>Initializes a new instance of the Declaration class.</summary>
		public Declaration(EType type, string title) : this(type, title, null, null) {
		} // Declaration()

		/// <summary>Initializes a new instance of the Declaration class.</summary>
		public Declaration(EType type, string title, string text, string description) {
			if (string.IsNullOrEmpty(title)) {
				throw new ArgumentNullException("title");
			} // if
			this.Type	= type;
			this.Title	= title;
			// Empty text or description fall back to the title. Declaration(EType.Directive,
			// "import") has Text and Description both "import".
			this.Text	= string.IsNullOrEmpty(text)		? title : text;
			this.Description = string.IsNullOrEmpty(description)
														? title : description;
		} // Declaration()

		/// <summary>GetHashCode().</summary>
		public override int GetHashCode() {
			// Hashes by Title only. Equals is not overridden, so equal titles do not make equal
			// objects.
			return Title.GetHashCode();
		} // GetHashCode()

		#region IComparable Members
		/// <summary>IComparable.CompareTo()</summary>
		int IComparable.CompareTo(object obj) {
			// The comparison is culture-sensitive. It throws InvalidCastException if obj is not a
			// Declaration, and NullReferenceException if it is null.
			return Title.CompareTo(((Declaration) obj).Title);
		} // IComparable.CompareTo()
		#endregion

		#region Nested type: EType

		/// <summary>The kind of declaration.</summary>
		public enum EType {
			/// <summary>Directive</summary>
			Directive,
			/// <summary>Attribute</summary>
			Attribute,
			/// <summary>Unknown</summary>
			Unknown
		} // enum EType

		#endregion
	} // class Declaration
} // namespace Jalrovel.Reegenerator.VsPackage.LanguageService
