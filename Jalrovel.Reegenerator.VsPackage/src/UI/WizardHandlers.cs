/*
 * Declares delegate types for wizard page events. Adding and removing a page each have a Before
 * handler taking CancelPageEventArgs and an After handler taking PageEventArgs, and one more
 * handler takes QueryWizardStateEventArgs for querying wizard state.
 */
using Microsoft.VisualStudio.TemplateWizard;
using System.Security.Permissions;

namespace Jalrovel.Reegenerator.Wizards
{
    #region Page and wizard state handlers
    #region AfterAddPageHandler
    public delegate void AfterAddPageHandler(object sender, PageEventArgs e);
    #endregion

    #region AfterRemovePageHandler
    public delegate void AfterRemovePageHandler(object sender, PageEventArgs e);
    #endregion

    #region BeforeAddPageHandler
    public delegate void BeforeAddPageHandler(object sender, CancelPageEventArgs e);
    #endregion

    #region BeforeRemovePageHandler
    public delegate void BeforeRemovePageHandler(object sender, CancelPageEventArgs e);
    #endregion

    #region QueryWizardStateHandler
    public delegate void QueryWizardStateHandler(object sender, QueryWizardStateEventArgs e);
    #endregion
    #endregion
}
