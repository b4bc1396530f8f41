/*
 * Edits a property by running the file its value names with elevation, waiting for the process to
 * finish, and returning the value unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Jalrovel.Reegenerator.VsPackage
{
    class CleanupMsiPathEditor : BaseCustomEditor
    {
        protected override object OnEdit(PropertyDescriptor propertyDescriptor, object value)
        {
            if (value != null)
            {
                string path = value.ToString();
                if (!File.Exists(path))
                {
                    // No need to try to run executable if not exists
                }
                else
                {
                    RunBatch(path);
                }

            }

            // The value is handed back as is, so editing never changes the property.
            return value;
        }

        private void RunBatch(string path)
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo(path);
                // The "runas" verb asks Windows to start the file with administrator rights.
                startInfo.Verb = "runas";
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                var prc = System.Diagnostics.Process.Start(startInfo);
                // Blocks the caller until the launched program exits.
                prc.WaitForExit();
            }
            catch (Exception ex)
            {
                // Any launch failure is shown to the user in a message box instead of being
                // thrown.
                MessageBox.Show("CleanupMsi execution error: " + ex.Message);
            }
        }
    }
}
