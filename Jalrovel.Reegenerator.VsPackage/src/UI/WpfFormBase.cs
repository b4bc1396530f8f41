namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary> Base of the package's WPF dialogs: shown modally over Visual Studio's main window. </summary>
    internal class WpfFormBase : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public WpfFormBase()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }

        /// <summary> Removes the minimize button once the window has its handle. </summary>
        protected void DisableMinimize()
        {
            SourceInitialized += (sender, e) =>
            {
                IntPtr handle = new WindowInteropHelper(this).Handle;
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MINIMIZEBOX);
            };
        }

        /// <summary> Shows the window modally, owned by Visual Studio's main window. </summary>
        public bool? ShowDialog(EnvDTE.DTE dte)
        {
            new WindowInteropHelper(this).Owner = dte.MainWindow.HWnd;
            return ShowDialog();
        }
    }
}
