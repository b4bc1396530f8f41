namespace Jalrovel.Reegenerator.VsPackage.Wizards.ProjectTemplates
{
    using System.Windows;
    using Jalrovel.Reegenerator.VsPackage.UI;

    /// <summary> Offers the simple tutorial on the first run; true when the user starts it. </summary>
    internal partial class SimpleTutorialStartWindow : WpfFormBase
    {
        private readonly EnvDTE.DTE dte;

        public SimpleTutorialStartWindow(EnvDTE.DTE dte)
        {
            this.dte = dte;
            InitializeComponent();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
