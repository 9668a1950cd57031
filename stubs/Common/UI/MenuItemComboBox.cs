// A small working replacement for the outside library's preference row with a choice.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A preference row whose value is one of <see cref="Items"/>; MenuItemComboBoxUI shows it.
    /// </summary>
    public class MenuItemComboBox : MenuItemBase
    {
        public class Item
        {
            public string Name { get; set; }
            public string Description { get; set; }
        }

        public ObservableCollection<Item> Items { get; set; }

        /// <summary>
        /// The chosen item; the row's combo writes the user's choice here.
        /// </summary>
        public Item Selected { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Called with the combo as the sender when the user changes the choice.
        /// </summary>
        public SelectionChangedEventHandler ComboChanged { get; set; }
    }
}
