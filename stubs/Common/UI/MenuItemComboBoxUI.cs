// A small working replacement for the outside library's preference row view.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// Shows a MenuItemComboBox (its DataContext): the row's Name and a combo over Items bound
    /// two-way to Selected. A choice the user makes is handed to ComboChanged.
    /// </summary>
    public class MenuItemComboBoxUI : UserControl
    {
        private readonly ComboBox _combo = new ComboBox() { DisplayMemberPath = "Name", MinWidth = 80 };

        public MenuItemComboBoxUI()
        {
            TextBlock name = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            DockPanel.SetDock(name, Dock.Left);

            // ItemsSource before SelectedItem, so the selection is found among the items.
            _combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            _combo.SetBinding(Selector.SelectedItemProperty, new Binding("Selected") { Mode = BindingMode.TwoWay });
            _combo.SelectionChanged += OnSelectionChanged;
            _combo.GotKeyboardFocus += OnComboFocus;

            DockPanel panel = new DockPanel();
            panel.Children.Add(name);
            panel.Children.Add(_combo);
            Content = panel;
        }

        /// <summary>
        /// The combo's change stops here, so a list around the row does not take it for its own.
        /// Only a change the user makes (the combo open or focused) goes on to ComboChanged; the
        /// one the binding makes when the row loads does not.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            MenuItemComboBox item = DataContext as MenuItemComboBox;
            if (item != null && item.ComboChanged != null && (_combo.IsDropDownOpen || _combo.IsKeyboardFocusWithin))
            {
                item.ComboChanged(_combo, e);
            }
        }

        /// <summary>
        /// The combo takes the mouse press, so its list row would stay unselected: select it here.
        /// </summary>
        private void OnComboFocus(object sender, RoutedEventArgs e)
        {
            ListBoxItem row = VisualHelper.FindVisualParent<ListBoxItem>(this);
            if (row != null)
            {
                row.IsSelected = true;
            }
        }
    }
}
