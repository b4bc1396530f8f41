// Stand-in for the Extended WPF Toolkit's DropDownButton (not its code): its Opened event, raised when IsOpen
// becomes true, which the attach renderers control uses.
namespace Xceed.Wpf.Toolkit
{
    using System.Windows;

    public partial class DropDownButton
    {
        public static readonly RoutedEvent OpenedEvent =
            EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsOpenProperty && (bool)e.NewValue)
            {
                RaiseEvent(new RoutedEventArgs(OpenedEvent));
            }
        }
    }
}
