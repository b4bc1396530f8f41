/*
 * Editor action that opens the help file named by the property value. If the value is non-null and
 * the file exists, the path is handed to Process.Start; otherwise nothing happens. The value is
 * always returned unchanged.
 */
using Jalrovel.Reegenerator.VsPackage.UI;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.IO;

namespace Jalrovel.Reegenerator.VsPackage
{
    /// <summary>
    /// Opens this project help document in the native Windows Help app.
    /// </summary>
    internal class StandaloneHelpPathEditor : BaseCustomEditor
    {
        protected override object OnEdit(PropertyDescriptor propertyDescriptor, object value)
        {
            if (value != null)
            {
                string chmFilePath = value.ToString();
                if (File.Exists(chmFilePath))
                    System.Diagnostics.Process.Start(chmFilePath);
            }
            return value;
        }
    }
}
