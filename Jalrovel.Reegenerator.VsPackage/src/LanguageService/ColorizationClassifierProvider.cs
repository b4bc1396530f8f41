/*
 * Supplies the classifier for Reegenerator content to the editor. MEF imports the classification
 * registry and the Visual Studio service provider. Each GetClassifier call builds a new
 * ColorizationClassifier for the buffer, and that classifier subscribes to the buffer's events.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    [Export(typeof(IClassifierProvider))]
    [ContentType("Reegenerator")]
    internal sealed class ColorizationClassifierProvider : IClassifierProvider
    {
        [Import]
        IClassificationTypeRegistryService classificationRegistryService { get; set; }

        [Import(typeof(SVsServiceProvider))]
        IServiceProvider serviceProvider { get; set; }

        IClassifier IClassifierProvider.GetClassifier(ITextBuffer textBuffer)
        {
            // No instance is cached per buffer, so each call yields a separate classifier with its
            // own event subscriptions.
            return new ColorizationClassifier(textBuffer, classificationRegistryService, serviceProvider);
        }
    }
}
