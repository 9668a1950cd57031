// A small working replacement for the outside library's tab with a close button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A tab whose header shows the Header content and a close button. The button, hidden while
    /// Closable is false, raises the bubbling CloseEvent with the tab as its source.
    /// </summary>
    public class ClosableTabItem : TabItem
    {
        public static readonly DependencyProperty ClosableProperty = DependencyProperty.Register(
            "Closable", typeof(bool), typeof(ClosableTabItem), new PropertyMetadata(true));

        /// <summary>
        /// Raised from the tab (OriginalSource = the tab) when its close button is clicked.
        /// </summary>
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent(
            "Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClosableTabItem));

        private static readonly DataTemplate _headerTemplate = CreateHeaderTemplate();

        public bool Closable
        {
            get { return (bool)GetValue(ClosableProperty); }
            set { SetValue(ClosableProperty, value); }
        }

        public ClosableTabItem()
        {
            HeaderTemplate = _headerTemplate;
        }

        /// <summary>
        /// The header: the Header content, then the close button. The button takes no focus, and
        /// it handles the mouse press, so clicking it does not select the tab.
        /// </summary>
        private static DataTemplate CreateHeaderTemplate()
        {
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentProperty, "\u00d7");
            close.SetValue(FocusableProperty, false);
            close.SetValue(MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            close.SetBinding(VisibilityProperty, new Binding("Closable")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ClosableTabItem), 1),
                Converter = new BooleanToVisibilityConverter(),
            });
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCloseClick));

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(header);
            panel.AppendChild(close);

            DataTemplate template = new DataTemplate() { VisualTree = panel };
            template.Seal();
            return template;
        }

        private static void OnCloseClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ClosableTabItem tab = VisualHelper.FindVisualParent<ClosableTabItem>((DependencyObject)sender);
            if (tab != null)
            {
                tab.RaiseEvent(new RoutedEventArgs(CloseEvent, tab));
            }
        }
    }
}
