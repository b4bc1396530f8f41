using System.Windows;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Interaction logic for ChooseSnippetForm.xaml: picks the snippet to run and gives its properties.
    /// </summary>
    internal partial class ChooseSnippetForm : WpfFormBase
    {
        public ChooseSnippetModel Model { get; private set; }

        internal ChooseSnippetForm(ChooseSnippetModel model)
        {
            this.Model = model;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisableMinimize();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open while the chosen snippet is not valid.
            if (!Model.IsValid)
            {
                MessageBox.Show(this, Model.ValidationMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            DialogResult = true;
        }
    }
}
