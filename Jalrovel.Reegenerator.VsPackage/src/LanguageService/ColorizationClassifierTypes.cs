/*
 * Holds the classification names, which are used both as MEF export names and as registry lookup
 * keys. They all share one prefix.
 */
using System;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    internal sealed class ColorizationClassifierTypes
    {
        /// <summary>
        /// ColorizationClassifier adds an enum name to this prefix, so each suffix below must equal
        /// a ColorFamily member's name for its lookup to find the type.
        /// </summary>
        internal const string Prefix = "Rgt - ";

        internal const string DirectiveMarkerHighlighted = Prefix + "DirectiveMarkerHighlighted";
        internal const string DirectiveMarker = Prefix + "DirectiveMarker";
        internal const string DirectiveName = Prefix + "DirectiveName";
        internal const string Attribute = Prefix + "Attribute";
        internal const string String = Prefix + "String";
        internal const string Script = Prefix + "Script";
        internal const string Text = Prefix + "Text";
    }
}
