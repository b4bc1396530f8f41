using System;
using System.Windows.Forms;
using EnvDTE;
using Jalrovel.Reegenerator.Wizards;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates {
	public partial class WcfImplementationWizardForm : Form {
		/// <summary>
		/// Creates a new <see cref="WcfImplementationWizardForm"/> instance.
		/// </summary>
		public WcfImplementationWizardForm()
			: this(null) {
		}
		public WcfImplementationWizardForm(Solution solution) {
			InitializeComponent();
			// Must follow InitializeComponent, which creates the pickers this setter writes to.
			this.Solution = solution;
		}

		/// <summary>
		/// Gets or sets the solution which owns the projects shown in the project pickers.
		/// </summary>
		/// <value>The solution whos project are presented by the project pickers.</value>
		public Solution Solution {
			// Reads the renderers picker only, since the setter keeps both pickers on the same
			// solution.
			get { return _ppRenderers.Solution; }
			set {
				_ppRenderers.Solution = value;
				_ppBusiness.Solution = value;
			}
		}

		/// <summary>
		/// Gets the generator project name.
		/// </summary>
		public string GeneratorProject {
			get { return _ppRenderers.SelectedProject; }
		}

		public string BusinessProject {
			get { return _ppBusiness.SelectedProject; }
		}

		// Enables/disables buttons depending on some pages being selected or not
		private void _wizard_QueryWizardState(object sender, QueryWizardStateEventArgs e) {
			if (_wizard.ActivePage == page1) {
				// Finish is enabled only when both pickers have a selection; a null or empty name
				// counts as no choice.
				e.FinishEnabled = !String.IsNullOrEmpty(GeneratorProject) && !String.IsNullOrEmpty(BusinessProject);
			}
		}
    }
}
