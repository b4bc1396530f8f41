/*
 * A one-page dialog that asks for renderers, business and WCF implementation projects. Each choice
 * is made in a picker filtered by project type, and all three pickers are bound to the same
 * Solution. The selections are exposed as strings, and Finish stays disabled until all three are
 * filled.
 */
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using EnvDTE;
using Jalrovel.Reegenerator.Wizards;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    public partial class WcfProviderWizardForm : Form
    {
        public WcfProviderWizardForm() : this( null ) { }
        public WcfProviderWizardForm( Solution solution )
        {
            InitializeComponent();
            Solution = solution;
        }


        public Solution Solution
        {
            get { return _ppRenderers.Solution; }
            // Sets the solution on all three pickers so they list the same solution; the getter
            // reads only the renderers picker.
            set
            {
                _ppRenderers.Solution = value;
                _ppBusiness.Solution = value;
                _ppWcfImplementation.Solution = value;
            }
        }
        public string GeneratorProject { get { return _ppRenderers.SelectedProject; } }
        public string BusinessProject { get { return _ppBusiness.SelectedProject; } }
        public string WcfImplementationProject { get { return _ppWcfImplementation.SelectedProject; } }


        private void _wizard_QueryWizardState( object sender, QueryWizardStateEventArgs e )
        {
            if ( _wizard.ActivePage == page1 )
            {
                // This is checked only on page1. An empty or null selection in any picker keeps
                // Finish off.
                e.FinishEnabled = !string.IsNullOrEmpty( GeneratorProject ) && !string.IsNullOrEmpty( BusinessProject ) && !string.IsNullOrEmpty( WcfImplementationProject );
            }
        }
    }
}
