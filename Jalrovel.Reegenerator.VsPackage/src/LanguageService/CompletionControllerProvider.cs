/*
 * Creates the completion controller for editable views with the Reegenerator content type, handing
 * it the completion broker and service provider that MEF imports supply.
 */
namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// This class causes a CompletionController to be instantiated. Through it we gain access 
    /// to the ICompletionBroker, which we use to actually trigger completions.
    /// </summary>
    [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType("Reegenerator")]
    [Name("Rgen Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    class CompletionControllerProvider : IIntellisenseControllerProvider
    {
        [Import]
        private ICompletionBroker CompletionBroker { get; set; }

        [Import(typeof(SVsServiceProvider))]
        private IServiceProvider ServiceProvider { get; set; }

        public IIntellisenseController TryCreateIntellisenseController(ITextView textView, IList<ITextBuffer> subjectBuffers)
        {
            var controller = new CompletionController(subjectBuffers, textView, this.CompletionBroker, this.ServiceProvider);
            // Stores the controller in the view's property bag under its own type, where it can be
            // looked up from the view; AddProperty throws if that key is already present, so a
            // second controller for the same view fails here.
            textView.Properties.AddProperty(controller.GetType(), controller);
            return controller;
        }
    }
}
