/*
 * Holds the answers a handler gives the wizard about its buttons: by default Next and Previous are
 * allowed, Finish is not, and a null NextPage means the following page.
 */
using Jalrovel.Reegenerator.VsPackage.UI;

namespace Jalrovel.Reegenerator.Wizards
{
    public class QueryWizardStateEventArgs
    {
        public bool FinishEnabled;
        public bool NextEnabled;
        public bool PreviousEnabled;
        public Page NextPage;
        public QueryWizardStateEventArgs()
        {
            FinishEnabled = false;
            NextEnabled = true;
            PreviousEnabled = true;
            NextPage = null;
        }
    }
}
