using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    /// <summary>
    /// Limited to editable views, so read-only views get no completion hookup.
    /// </summary>
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("Reegenerator")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    internal class CompletionCommandFilterProvider : IVsTextViewCreationListener
    {
        [Import]
        IVsEditorAdaptersFactoryService EditorAdaptersFactory { get; set; }

        void IVsTextViewCreationListener.VsTextViewCreated(IVsTextView textViewAdapter)
        {
            // Looks for a CompletionController stored in the view's properties under its type key;
            // a view without one is left alone. Initialize receives the legacy adapter, not the WPF view.
            CompletionController completionController;
            EditorAdaptersFactory.GetWpfTextView(textViewAdapter).Properties.TryGetProperty(typeof(CompletionController), out completionController);

            if(completionController != null)
            {
                completionController.Initialize(textViewAdapter);
            }
        }
    }
}
