/*
 * Registers, as a MEF export for the Reegenerator content type, a completion source provider that
 * builds a CompletionSource for each text buffer the editor asks about. It hands each source the
 * imported glyph service and the Visual Studio service provider. Order Before default places it
 * ahead of the default provider.
 */
#region Using directives

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using Microsoft.VisualStudio;

#endregion

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    #region CompletionSourceProvider
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("Reegenerator")]
    [Name("Rgen Completion Source Provider")]
    [Order(Before = "default")]
    internal class CompletionSourceProvider : ICompletionSourceProvider
    {
        [Import]
        private IGlyphService GlyphService { get; set; }

        [Import(typeof(SVsServiceProvider))]
        private IServiceProvider ServiceProvider { get; set; }

        #region ICompletionSourceProvider Members

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            // A new source is built on every call, and nothing is cached per buffer.
            return new CompletionSource(textBuffer, GlyphService, ServiceProvider);
        }

        #endregion
    }
    #endregion
}
