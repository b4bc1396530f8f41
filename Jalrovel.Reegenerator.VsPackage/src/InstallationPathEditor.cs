/*
 * Editor action that, when the property value is non-null and its text names an existing
 * directory, hands that path to Process.Start. The value is returned unchanged, so using the
 * editor never alters the property.
 */
using Jalrovel.Reegenerator.VsPackage.UI;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;

namespace Jalrovel.Reegenerator.VsPackage
{
    /// <summary>
    /// Opens the ReegeneratorDir folder in Windows Explorer.
    /// </summary>
    internal class InstallationPathEditor : BaseCustomEditor
    {
        protected override object OnEdit(PropertyDescriptor propertyDescriptor, object value)
        {
            if (value != null)
            {
                string folder = value.ToString();
                if (Directory.Exists(folder))
                    System.Diagnostics.Process.Start(folder);
            }
            return value;
        }
    }
}
