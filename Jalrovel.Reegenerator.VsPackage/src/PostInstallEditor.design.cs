/*
 * Runs an external program from a property grid editor. When the edited value names an existing
 * file, that file is started with elevation and given the IDE's executable path as its argument,
 * and the value comes back unchanged. EditValue gathers the path and the DTE service,
 * RunPostInstall blocks until the program exits, and OnEdit supplies the returned value.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using EnvDTE;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using Process = System.Diagnostics.Process;

namespace Jalrovel.Reegenerator.VsPackage
{
    internal class PostInstallEditor : BaseCustomEditor
    {
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            // All four must be present; otherwise the base editor handles the edit as usual.
            if (context != null && provider != null && context.Instance != null && value != null) {
                string path = value.ToString();
                if (File.Exists(path)) {
                    EnvDTE.DTE dte = (EnvDTE.DTE)context.GetService(typeof(EnvDTE.DTE));
                    if (dte != null) {
                        RunPostInstall(path, dte.FullName);
                    }
                }
                // Reached whether or not the program ran, so a missing file or missing DTE still
                // leaves the value as it was.
                return OnEdit(context.PropertyDescriptor, value);
            }
            return base.EditValue(context, provider, value);
        }

        protected override object OnEdit(PropertyDescriptor propertyDescriptor, object value)
        {
            return value;
        }

        private void RunPostInstall(string postInstallPath, string visualStudioPath)
        {
            try {
                // The IDE path is wrapped in quotes so that a path containing spaces arrives as
                // one argument.
                ProcessStartInfo start = new ProcessStartInfo(postInstallPath, string.Format("\"{0}\"", visualStudioPath));
                start.Verb = "runas";
                start.WindowStyle = ProcessWindowStyle.Normal;
                using Process process = Process.Start(start);
                // Blocks the editor until the started program exits.
                process.WaitForExit();
            }
            catch (Exception ex) {
                // Any failure to start or wait is shown to the user instead of escaping to the
                // property grid.
                MessageBox.Show("Post intall execution error: " + ex.Message);
            }
        }
    }
}
