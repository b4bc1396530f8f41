// Stand-in for the Extended WPF Toolkit's Wizard and WizardPage (not their code): a wizard holding its pages as items,
// showing one at a time and raising PageChanged, with the members the tutorial window's XAML and code use.
namespace Xceed.Wpf.Toolkit
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Holds WizardPage items and shows one of them by collapsing every other item whenever
    /// CurrentPage changes, then raises PageChanged; unlike the toolkit's Wizard, it draws no Back,
    /// Next or Finish buttons, so pages change only when code sets CurrentPage.
    /// </summary>
    public enum WizardPageType
    {
        Exterior,
        Interior,
        Blank,
    }

    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, OnCurrentPageChanged));

        public static readonly DependencyProperty FinishButtonClosesWindowProperty =
            DependencyProperty.Register("FinishButtonClosesWindow", typeof(bool), typeof(Wizard), new PropertyMetadata(true));

        public static readonly RoutedEvent PageChangedEvent =
            EventManager.RegisterRoutedEvent("PageChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        public WizardPage CurrentPage
        {
            get { return (WizardPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Nothing here reads this value, whereas the toolkit's Finish button closes the window
        /// when it is true.
        /// </summary>
        public bool FinishButtonClosesWindow
        {
            get { return (bool)GetValue(FinishButtonClosesWindowProperty); }
            set { SetValue(FinishButtonClosesWindowProperty, value); }
        }

        public event RoutedEventHandler PageChanged
        {
            add { AddHandler(PageChangedEvent, value); }
            remove { RemoveHandler(PageChangedEvent, value); }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentPage == null && Items.Count > 0)
            {
                CurrentPage = Items[0] as WizardPage;
            }
        }

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            foreach (object item in wizard.Items)
            {
                var page = item as UIElement;
                if (page != null)
                {
                    page.Visibility = item == e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            wizard.RaiseEvent(new RoutedEventArgs(PageChangedEvent, wizard));
        }
    }

    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = Register("Title", typeof(string), null);
        public static readonly DependencyProperty DescriptionProperty = Register("Description", typeof(string), null);
        public static readonly DependencyProperty PageTypeProperty = Register("PageType", typeof(WizardPageType), WizardPageType.Exterior);
        public static readonly DependencyProperty NextPageProperty = Register("NextPage", typeof(WizardPage), null);
        public static readonly DependencyProperty PreviousPageProperty = Register("PreviousPage", typeof(WizardPage), null);
        public static readonly DependencyProperty CanFinishProperty = Register("CanFinish", typeof(bool), false);

        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(WizardPage), new PropertyMetadata(defaultValue));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public WizardPageType PageType
        {
            get { return (WizardPageType)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }

        /// <summary>
        /// NextPage, PreviousPage and CanFinish are only stored here, while the toolkit's buttons
        /// navigate by them.
        /// </summary>
        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }

        public WizardPage PreviousPage
        {
            get { return (WizardPage)GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }

        public bool CanFinish
        {
            get { return (bool)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }
    }
}
