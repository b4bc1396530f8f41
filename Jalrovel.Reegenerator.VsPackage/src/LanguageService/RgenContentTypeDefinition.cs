/*
 * Declares the Reegenerator content type, derived from the editor's code content type, and maps
 * the .rgt file extension to it through MEF exports. The ContentType attributes on the editor
 * providers refer to this same name.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    public sealed class RgenContentTypeDefinition
    {
        public const string ContentType = "Reegenerator";

        [Export(typeof(ContentTypeDefinition))]
        [Name("Reegenerator")]
        [BaseDefinition("code")]
        public ContentTypeDefinition IRgenContentType { get; set; }

        [Export(typeof(FileExtensionToContentTypeDefinition))]
        [ContentType("Reegenerator")]
        [FileExtension(".rgt")]
        public FileExtensionToContentTypeDefinition IRgenFileExtension { get; set; }
    }
}
