/*
 * Property editor that installs help content from a CAB file path. EditValue checks the context,
 * the provider, the edited instance and the value. If the file exists, it asks the context for the
 * DTE service and passes that service and the path to
 * MenuCommandInstallIntegratedHelp.InstallIntegratedHelp. Any exception from that call is shown as
 * a message box instead of being rethrown.
 */
using Jalrovel.Reegenerator.Generators;
using Jalrovel.Reegenerator.VsPackage.UI;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace Jalrovel.Reegenerator.VsPackage
{
    /// <summary>
    /// Installs the integrated help from the given help file.
    /// </summary>
    internal class IntegratedHelpPathEditor : BaseCustomEditor
    {
        /// <summary>
        /// Invokes the installation CAB file.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // If any of these is null, nothing is installed and the call falls through to the base
            // editor at the end.
            if (context != null && provider != null && context.Instance != null && value != null)
            {
                string cabFile = value.ToString();
                if (System.IO.File.Exists(cabFile))
                {
                    // The DTE object comes from the descriptor context, not from provider, and a
                    // null result skips installation silently.
                    var dte = (EnvDTE.DTE)context.GetService(typeof(EnvDTE.DTE));
                    if (dte != null)
                    {
                        try
                        {
                            MenuCommandInstallIntegratedHelp.InstallIntegratedHelp(dte, cabFile);
                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is shown, and the edit still completes
                            // through OnEdit below.
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                return this.OnEdit(context.PropertyDescriptor, value);
            }
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Returning the value as is keeps the path property unchanged after the install attempt.
        /// </summary>
        protected override object OnEdit(PropertyDescriptor propertyDescriptor, object value)
        {
            return value;
        }
    }
}
