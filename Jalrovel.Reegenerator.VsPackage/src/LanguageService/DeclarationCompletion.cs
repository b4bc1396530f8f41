#region Using directives

using System;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.TextManager.Interop;

#endregion

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    #region DeclarationCompletion
    /// <summary>
    /// Class that represents completion items.
    /// </summary>
    public class DeclarationCompletion : Completion, IComparable
    {
        /// <summary>
        /// Chooses the icon at construction time: Attribute gets the XML attribute glyph, and every
        /// other kind gets the XML item glyph.
        /// </summary>
        public readonly EType Type;

        /// <summary>
        /// Build a new instance of DeclarationCompletion.
        /// </summary>
        /// <param name="glyphService">The glyph information.</param>
        /// <param name="title">Title of the completion item.</param>
        public DeclarationCompletion(IGlyphService glyphService, string title)
            : this(glyphService, EType.Unknown, title)
        { }

        /// <summary>
        /// Build a new instance of DeclarationCompletion.
        /// </summary>
        /// <param name="glyphService">The glyph information.</param>
        /// <param name="type">The type of the element being built.</param>
        /// <param name="title">Title of the completion item.</param>
        public DeclarationCompletion(IGlyphService glyphService, EType type, string title)
            : this(glyphService, type, title, null, null)
        { }

        /// <summary>
        /// Build a new instance of DeclarationCompletion.
        /// </summary>
        /// <param name="glyphService">The glyph information.</param>
        /// <param name="type">The type of the element being built.</param>
        /// <param name="title">Title of the completion item.</param>
        /// <param name="text">The text to insert.</param>
        /// <param name="description">The description text.</param>
        public DeclarationCompletion(IGlyphService glyphService, EType type, string title, string text, string description)
            : base(title)
        {
            // When text or description is null, the title is used, so a title-only item inserts
            // and describes itself.
            InsertionText = text ?? title;
            Description = description ?? title;

            Type = type;
            if (type == EType.Attribute)
            {
                IconSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphXmlAttribute, StandardGlyphItem.GlyphItemPublic);
            }
            else
            {
                IconSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem, StandardGlyphItem.GlyphItemPublic);
            }
        }

        /// <summary>
        /// Build a new instance of DeclarationCompletion.
        /// </summary>
        /// <param name="vsExpansion">The snippet.</param>
        /// <param name="glyphService">The glyph information.</param>
        internal DeclarationCompletion(VsExpansion vsExpansion, IGlyphService glyphService)
            : base(vsExpansion.title)
        {
            // Snippet items insert their title and keep the expansion so it can be expanded later;
            // the Type field stays at its default value.
            InsertionText = vsExpansion.title;
            Description = vsExpansion.description;
            IconSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphCSharpExpansion, StandardGlyphItem.GlyphItemPublic);
            VsExpansion = vsExpansion;
        }

        /// <summary>
        /// Gets the underlying VsExpansion.
        /// </summary>
        internal VsExpansion? VsExpansion { get; private set; }

        #region IComparable Members

        /// <summary>
        /// Compare two objects using the title as the comparaison field.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>Return an integer indicating the relative order of the two objects.</returns>
        int IComparable.CompareTo(object obj)
        {
            // Sorts by display text using the culture-sensitive string comparison. The cast throws
            // if obj is not a DeclarationCompletion, and a null display text on this side throws
            // as well.
            return DisplayText.CompareTo(((DeclarationCompletion)obj).DisplayText);
        }

        #endregion

        /// <summary>
        /// Enumeration of the different types DeclarationCompletion can encapsulate.
        /// </summary>
        public enum EType
        {
            /// <summary>
            /// This DeclarationCompletion object represents a directive.
            /// </summary>
            Directive,
            /// <summary>
            /// This DeclarationCompletion object represent an attribute.
            /// </summary>
            Attribute,
            /// <summary>
            /// The type is unknown to DeclarationCompletion.
            /// </summary>
            Unknown
        }
    }
    #endregion
}
