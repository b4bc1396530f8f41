/*
 * Collects business, database-provider, web-service-provider and web-services-site project choices
 * on a one-page wizard and exposes each selection as a string. The solution given to the form is
 * handed to all four pickers, and the wizard's state query keeps Finish disabled until every
 * picker has a non-empty selection.
 */
using System;
using System.Windows.Forms;
using EnvDTE;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
	public partial class UIWebSiteWizardForm : Form
	{
		#region Constructors

		public UIWebSiteWizardForm() : this( null ) { }

		public UIWebSiteWizardForm( Solution solution )
		{
			// Must run before the Solution assignment, because the pickers that setter writes to
			// are only created here.
			InitializeComponent();

			Solution = solution;
		}

		#endregion

		#region Public Properties

		public Solution Solution
		{
			// Reads back from the business picker alone; the setter keeps all four pickers on the
			// same solution.
			get { return _ppBusiness.Solution; }
			set 
			{ 
				_ppBusiness.Solution = value; 
				_ppDatabase.Solution = value; 
				_ppWebServiceProvider.Solution = value;
				_ppWebServicesSite.Solution = value;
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

		public string WebServiceProviderProject
		{
			get { return _ppWebServiceProvider.SelectedProject; }
		}

		public string WebServicesSiteProject
		{
			get { return _ppWebServicesSite.SelectedProject; }
		}

		#endregion

		#region Event Handlers

		private void _wizard_QueryWizardState( object sender, Jalrovel.Reegenerator.Wizards.QueryWizardStateEventArgs e )
		{
			if ( _wizard.ActivePage == page1 )
			{
				// A null and an empty selection both count as missing, so one unchosen picker
				// keeps Finish off.
				e.FinishEnabled = ( !String.IsNullOrEmpty( BusinessProject )
					&& !String.IsNullOrEmpty( DatabaseProviderProject ) 
					&& !String.IsNullOrEmpty( WebServiceProviderProject ) 
					&& !String.IsNullOrEmpty( WebServicesSiteProject ) );
			}
		}

		#endregion
	}
}
