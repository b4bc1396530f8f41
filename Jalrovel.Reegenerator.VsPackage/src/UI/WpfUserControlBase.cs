using System.Windows.Controls;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary> Base of the package's WPF user controls. </summary>
    internal class WpfUserControlBase : UserControl
    {
    }
}
