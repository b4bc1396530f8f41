/*
 * Registers the Reegenerator classification types with the editor and gives each one its default
 * look. Each property export and its Name attribute registers one classification type under a
 * constant from ColorizationClassifierTypes. Each nested format class is tied to the type with the
 * same name through its ClassificationType attribute, and its constructor sets the colours and the
 * label. ColorizationClassifier looks types up by these same names, so renaming a constant changes
 * both sides at once. Because the formats are UserVisible, their DisplayName appears among the
 * editor's colour settings, where users can override these defaults.
 */
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    /// <summary>
    /// The class is never constructed for its own sake, and its properties are never assigned. MEF
    /// reads only the exports and their Name metadata.
    /// </summary>
    internal sealed class ColorizationClassifierDefinitions
    {
        /// <summary>
        /// This type is named in this file, but ColorizationClassifier reaches it only when a
        /// ColorFamily member has the name DirectiveMarkerHighlighted.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.DirectiveMarkerHighlighted)]
        internal ClassificationTypeDefinition DirectiveMarkerHighlightedClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.DirectiveMarker)]
        internal ClassificationTypeDefinition DirectiveMarkerClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.DirectiveName)]
        internal ClassificationTypeDefinition DirectiveNameClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.Attribute)]
        internal ClassificationTypeDefinition AttributeClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.String)]
        internal ClassificationTypeDefinition StringClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.Script)]
        internal ClassificationTypeDefinition ScriptClassificationType { get; set; }

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ColorizationClassifierTypes.Text)]
        internal ClassificationTypeDefinition TextClassificationType { get; set; }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.DirectiveMarkerHighlighted)]
        [Name(ColorizationClassifierTypes.DirectiveMarkerHighlighted)]
        [UserVisible(true)]
        [Order]
        internal sealed class DirectiveMarkerHighlightedClassificationFormat : ClassificationFormatDefinition
        {
            internal DirectiveMarkerHighlightedClassificationFormat()
            {
                // Only the background is set, so the text keeps the foreground of whatever else
                // applies.
                BackgroundColor = Colors.Blue;
                DisplayName = ColorizationClassifierTypes.DirectiveMarkerHighlighted;
            }
        }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.DirectiveMarker)]
        [Name(ColorizationClassifierTypes.DirectiveMarker)]
        [UserVisible(true)]
        [Order]
        internal sealed class DirectiveMarkerClassificationFormat : ClassificationFormatDefinition
        {
            internal DirectiveMarkerClassificationFormat()
            {
                // This sets black text on yellow, so the marker stands out against the Text and
                // Script formats.
                ForegroundColor = Colors.Black;
                BackgroundColor = Colors.Yellow;
                DisplayName = ColorizationClassifierTypes.DirectiveMarker;
            }
        }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.DirectiveName)]
        [Name(ColorizationClassifierTypes.DirectiveName)]
        [UserVisible(true)]
        [Order]
        internal sealed class DirectiveNameClassificationFormat : ClassificationFormatDefinition
        {
            internal DirectiveNameClassificationFormat()
            {
                // Only the foreground is set here and in the Attribute and String formats. The
                // background comes from the editor default.
                ForegroundColor = Colors.Maroon;
                DisplayName = ColorizationClassifierTypes.DirectiveName;
            }
        }


        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.Attribute)]
        [Name(ColorizationClassifierTypes.Attribute)]
        [UserVisible(true)]
        [Order]
        internal sealed class AttributeClassificationFormat : ClassificationFormatDefinition
        {
            internal AttributeClassificationFormat()
            {
                ForegroundColor = Colors.Red;
                DisplayName = ColorizationClassifierTypes.Attribute;
            }
        }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.String)]
        [Name(ColorizationClassifierTypes.String)]
        [UserVisible(true)]
        [Order]
        internal sealed class StringClassificationFormat : ClassificationFormatDefinition
        {
            internal StringClassificationFormat()
            {
                ForegroundColor = Colors.Blue;
                DisplayName = ColorizationClassifierTypes.String;
            }
        }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.Script)]
        [Name(ColorizationClassifierTypes.Script)]
        [UserVisible(true)]
        [Order]
        internal sealed class ScriptClassificationFormat : ClassificationFormatDefinition
        {
            internal ScriptClassificationFormat()
            {
                // Script is the only format that sets bold and italic. Its background is given as
                // explicit RGB components rather than a named colour.
                ForegroundColor = Colors.SlateGray;
                BackgroundColor = Color.FromRgb(255, 243, 231);
                IsBold = true;
                IsItalic = true;
                DisplayName = ColorizationClassifierTypes.Script;
            }
        }

        [Export(typeof(EditorFormatDefinition))]
        [ClassificationType(ClassificationTypeNames = ColorizationClassifierTypes.Text)]
        [Name(ColorizationClassifierTypes.Text)]
        [UserVisible(true)]
        [Order]
        internal sealed class TextClassificationFormat : ClassificationFormatDefinition
        {
            internal TextClassificationFormat()
            {
                // Plain text gets an explicit black foreground and no background, so it shows on
                // the editor's own background.
                ForegroundColor = Colors.Black;
                DisplayName = ColorizationClassifierTypes.Text;
            }
        }
    }
}
