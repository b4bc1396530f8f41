// Stand-in for Visual Studio's Microsoft.VisualStudio.TemplateWizard types (not their code): the interface a template's
// WizardExtension implements, the run kind, and the exceptions that cancel a template run without an error.
namespace Microsoft.VisualStudio.TemplateWizard
{
    using System;
    using System.Collections.Generic;

    public enum WizardRunKind
    {
        AsNewItem = 1,
        AsNewProject = 2,
        AsMultiProject = 3,
    }

    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

        void ProjectFinishedGenerating(EnvDTE.Project project);

        void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem);

        bool ShouldAddProjectItem(string filePath);

        void BeforeOpeningFile(EnvDTE.ProjectItem projectItem);

        void RunFinished();
    }

    /// <summary> Thrown by a wizard to cancel the template run; Visual Studio reports no error. </summary>
    public class WizardCancelledException : Exception
    {
        public WizardCancelledException() : base("The wizard was cancelled.")
        {
        }

        public WizardCancelledException(string message) : base(message)
        {
        }

        public WizardCancelledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary> Thrown by a wizard to undo the template run and go back to the New Project dialog. </summary>
    public class WizardBackoutException : Exception
    {
        public WizardBackoutException() : base("The wizard backed out.")
        {
        }

        public WizardBackoutException(string message) : base(message)
        {
        }

        public WizardBackoutException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
