// A small working replacement for the outside library's list with columns, inline edit and search.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace com.garvilin.Common.UI
{
    /// <summary>A SmartListView's InitCallback and UpdateCallback.</summary>
    public delegate void SmartListCallback(SmartListView view);

    /// <summary>
    /// Reports a finished inline edit that changed a cell: the row, the cell's property name, and
    /// its text before and after.
    /// </summary>
    public delegate void SmartListEditHandler(ISmartListItem item, string name, string oldItem, string newItem);

    /// <summary>
    /// A search box above a list of rows (ISmartListItem) in columns, each cell editable in place.
    /// </summary>
    public class SmartListView : UserControl
    {
        /// <summary>The kind of a column; both show the property as text, editable in place.</summary>
        public enum ColumnType { Text, COLUMN_EDIT_STRING }

        /// <summary>A column: the row property it shows, its header and the styles.</summary>
        public class ColumnInfo
        {
            public ColumnType type { get; set; }
            public string PropertyName { get; set; }
            public string HeaderName { get; set; }
            /// <summary>The header's style (TargetType GridViewColumnHeader).</summary>
            public Style HeaderStyle { get; set; }
            /// <summary>The edit box's style (TargetType TextBox).</summary>
            public Style ContentStyle { get; set; }
            /// <summary>The longest text the edit box takes; 0 for no limit.</summary>
            public int MaxLength { get; set; }
        }

        /// <summary>The ListView inside, whose View is always a GridView.</summary>
        public class ListViewEx : ListView
        {
            public new GridView View
            {
                get { return (GridView)base.View; }
                set { base.View = value; }
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(SmartListView),
            new PropertyMetadata(null, (d, e) => ((SmartListView)d).OnItemsSourceChanged()));

        /// <summary>The list's SelectionChanged, bubbling out of this control.</summary>
        public static readonly RoutedEvent SelectionChangedEvent = Selector.SelectionChangedEvent.AddOwner(typeof(SmartListView));

        /// <summary>Called once the columns given to Init are laid out.</summary>
        public SmartListCallback InitCallback;
        /// <summary>Called when a column's width changed.</summary>
        public SmartListCallback UpdateCallback;

        /// <summary>Raised once for each finished inline edit that changed the text.</summary>
        public event SmartListEditHandler EditEvent;

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        private readonly TextBox _search = new TextBox { Margin = new Thickness(0, 0, 0, 2) };
        private readonly List<ColumnInfo> _columns = new List<ColumnInfo>();
        private bool _initPending;
        private TextBox _editBox;
        private string _oldText;

        public SmartListView()
        {
            Style row = new Style(typeof(ListViewItem));
            row.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            View = new ListViewEx { View = new GridView(), SelectionMode = SelectionMode.Extended, ItemContainerStyle = row };
            // Every row gets its container, so a caller can find any row in the view through them.
            VirtualizingPanel.SetIsVirtualizing(View, false);
            View.PreviewKeyDown += OnListKeyDown;
            View.MouseDoubleClick += OnListDoubleClick;
            View.AddHandler(Keyboard.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnListLostFocus), true);
            _search.TextChanged += (sender, e) => ApplyFilter();

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_search, Dock.Top);
            panel.Children.Add(_search);
            panel.Children.Add(View);
            Content = panel;
            Loaded += (sender, e) => RunInitCallback();
        }

        public ListViewEx View { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The rows shown, in order (the search hides the others).</summary>
        public IEnumerable<ISmartListItem> Items
        {
            get { return View.Items.OfType<ISmartListItem>(); }
        }

        public IList SelectedItems
        {
            get { return View.SelectedItems; }
        }

        /// <summary>
        /// Makes a column for each ColumnInfo: its header, and a cell showing the row's property as
        /// text with a hidden edit box over it.
        /// </summary>
        public void Init(IEnumerable<ColumnInfo> columns)
        {
            foreach (ColumnInfo info in columns)
            {
                FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(info.PropertyName));
                FrameworkElementFactory box = new FrameworkElementFactory(typeof(IMETextBox));
                box.SetBinding(TextBox.TextProperty, new Binding(info.PropertyName)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
                box.SetValue(TextBox.MaxLengthProperty, info.MaxLength);
                box.SetValue(VisibilityProperty, Visibility.Collapsed);
                if (info.ContentStyle != null)
                {
                    box.SetValue(StyleProperty, info.ContentStyle);
                }
                FrameworkElementFactory cell = new FrameworkElementFactory(typeof(Grid));
                cell.SetValue(TagProperty, info);
                cell.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
                cell.AppendChild(text);
                cell.AppendChild(box);

                GridViewColumn column = new GridViewColumn
                {
                    Header = info.HeaderName,
                    HeaderContainerStyle = info.HeaderStyle,
                    CellTemplate = new DataTemplate { VisualTree = cell },
                };
                ((INotifyPropertyChanged)column).PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "ActualWidth")
                    {
                        UpdateCallback?.Invoke(this);
                    }
                };
                View.View.Columns.Add(column);
                _columns.Add(info);
            }
            _initPending = true;
            if (IsLoaded)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(RunInitCallback));
            }
        }

        /// <summary>Selects just these rows (those shown) and scrolls to the last.</summary>
        public void SelectWithScroll(IEnumerable<ISmartListItem> items)
        {
            View.SelectedItems.Clear();
            foreach (ISmartListItem item in items.Where(item => View.Items.Contains(item)))
            {
                View.SelectedItems.Add(item);
                View.ScrollIntoView(item);
            }
        }

        /// <summary>Selects just this row (none for null).</summary>
        public void ChangeSelect(ISmartListItem item)
        {
            View.SelectedItem = item;
        }

        /// <summary>Starts the inline edit of the selected row's first column.</summary>
        public void EditCurrent()
        {
            if (_editBox == null && View.SelectedItem != null && _columns.Count > 0)
            {
                BeginEdit(View.SelectedItem, _columns[0], true);
            }
        }

        /// <summary>Clears the search box, so every row shows.</summary>
        public void InitSearch()
        {
            _search.Text = "";
        }

        /// <summary>Shows the source from its first row, with nothing selected.</summary>
        public void InitSource()
        {
            View.UnselectAll();
            if (View.Items.Count > 0)
            {
                View.ScrollIntoView(View.Items[0]);
            }
        }

        private void RunInitCallback()
        {
            if (_initPending)
            {
                _initPending = false;
                InitCallback?.Invoke(this);
            }
        }

        private void OnItemsSourceChanged()
        {
            EndEdit(false);
            View.ItemsSource = ItemsSource;
            ApplyFilter();
        }

        /// <summary>Keeps the rows with a cell that holds the search text.</summary>
        private void ApplyFilter()
        {
            if (View.ItemsSource == null)
            {
                return;
            }
            string text = _search.Text;
            View.Items.Filter = text.Length == 0 ? null : new Predicate<object>(item => _columns.Any(column =>
            {
                object value = item.GetType().GetProperty(column.PropertyName)?.GetValue(item);
                return value != null && value.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }));
        }

        /// <summary>
        /// Shows the edit box of the row's cell in the column, filled with the cell's text, and
        /// focuses it. A row not laid out yet is tried once more after layout.
        /// </summary>
        private void BeginEdit(object item, ColumnInfo column, bool retry)
        {
            View.ScrollIntoView(item);
            View.UpdateLayout();
            DependencyObject row = View.ItemContainerGenerator.ContainerFromItem(item);
            Grid cell = row == null ? null : VisualTree.FindDown(row, element => element is Grid grid && grid.Tag == column) as Grid;
            if (cell == null)
            {
                if (retry)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => BeginEdit(item, column, false)));
                }
                return;
            }
            EndEdit(true);
            TextBox box = (TextBox)cell.Children[1];
            box.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            _editBox = box;
            _oldText = box.Text;
            box.Visibility = Visibility.Visible;
            // The box takes the focus once it is laid out.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (_editBox == box)
                {
                    box.Focus();
                    box.SelectAll();
                }
            }));
        }

        /// <summary>
        /// Hides the edit box. With commit and a changed text it sets the row's property and
        /// raises EditEvent; otherwise the cell keeps its old text.
        /// </summary>
        private void EndEdit(bool commit)
        {
            TextBox box = _editBox;
            if (box == null)
            {
                return;
            }
            _editBox = null;
            Grid cell = (Grid)VisualTreeHelper.GetParent(box);
            ColumnInfo column = (ColumnInfo)cell.Tag;
            string newText = box.Text;
            bool changed = commit && newText != _oldText;
            if (changed)
            {
                box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // A row without change notification does not tell the text about the new value.
                BindingOperations.GetBindingExpression(cell.Children[0], TextBlock.TextProperty).UpdateTarget();
            }
            else
            {
                box.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            if (box.IsKeyboardFocused && View.ItemContainerGenerator.ContainerFromItem(box.DataContext) is ListViewItem row)
            {
                row.Focus();
            }
            box.Visibility = Visibility.Collapsed;
            if (changed)
            {
                EditEvent?.Invoke(box.DataContext as ISmartListItem, column.PropertyName, _oldText, newText);
            }
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (_editBox == null && e.Key == Key.F2)
            {
                EditCurrent();
                e.Handled = true;
            }
            else if (_editBox != null && (e.Key == Key.Enter || e.Key == Key.Escape))
            {
                EndEdit(e.Key == Key.Enter);
                e.Handled = true;
            }
        }

        /// <summary>A double-click on a cell edits that cell.</summary>
        private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Grid cell = VisualTree.FindUp(e.OriginalSource as DependencyObject,
                element => element == View || element is Grid grid && grid.Tag is ColumnInfo) as Grid;
            if (_editBox == null && cell != null)
            {
                BeginEdit(cell.DataContext, (ColumnInfo)cell.Tag, false);
                e.Handled = true;
            }
        }

        /// <summary>Leaving the edit box finishes the edit.</summary>
        private void OnListLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OriginalSource == _editBox)
            {
                EndEdit(true);
            }
        }
    }
}
