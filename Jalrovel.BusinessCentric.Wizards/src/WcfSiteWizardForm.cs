/*
 * Collects business, database-provider and WCF-implementation project choices on a one-page wizard
 * and exposes each selection as a string. The form's solution is passed to all three pickers, and
 * Finish stays disabled until each has a non-empty selection.
 */
using System;
using System.Windows.Forms;
using EnvDTE;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	public partial class WcfSiteWizardForm : Form
	{
		#region Constructors

		public WcfSiteWizardForm() : this( null ) { }

		public WcfSiteWizardForm( Solution solution )
		{
			InitializeComponent();

			// Runs after InitializeComponent, since the pickers are null until it creates them.
			Solution = solution;
		}

		#endregion

		#region Public Properties

		public Solution Solution
		{
			get { return _ppBusiness.Solution; }
			set 
			{ 
				_ppBusiness.Solution = value; 
				_ppDatabase.Solution = value; 
				_ppWcfImplementation.Solution = value;
			}
		}

		public string BusinessProject
		{
			get { return _ppBusiness.SelectedProject; }
		}

		public string DatabaseProviderProject
		{
			get { return _ppDatabase.SelectedProject; }
		}

		public string WcfImplementationProject
		{
			get { return _ppWcfImplementation.SelectedProject; }
		}

		#endregion

		#region Event Handlers

		private void _wizard_QueryWizardState( object sender, Jalrovel.Reegenerator.Wizards.QueryWizardStateEventArgs e )
		{
			// On any other page this handler leaves FinishEnabled untouched.
			if ( _wizard.ActivePage == page1 )
			{
				e.FinishEnabled = ( !String.IsNullOrEmpty( BusinessProject )
					&& !String.IsNullOrEmpty( DatabaseProviderProject ) 
					&& !String.IsNullOrEmpty( WcfImplementationProject ) );
			}
		}

		#endregion
	}
}
