/*
 * Builds a preferences popup with one language row and writes the chosen language back to the
 * shared editor config when the user confirms. The constructor fills the combo with the two
 * localized language names and preselects the one that matches `WTEditorConfig.Instance.Language`.
 * `OnPreferenceSelected` handles selection changes from both the row list and the combo, and keeps
 * `Description` in step with them. `OnClickOK` runs the Back command, which saves the selected
 * name and navigates to the main page, and then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    public partial class PagePreference : CustomPopup, System.ComponentModel.INotifyPropertyChanged, IKeyboardListener
    {
        /// <summary>
        /// Holds the menu rows; `OnCommand` finds the language row by its ID "Language", so that ID
        /// must stay in step with the constructor.
        /// </summary>
        public ObservableCollection<MenuItemBase> PreferenceMenus { get; set; }

        private string _description = "";
        /// <summary>
        /// The bound help text; every assignment raises PropertyChanged, even when the value is
        /// unchanged.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Description"));
                }
            }
        }

        public enum Command
        {
            Back,
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public PagePreference()
        {
            InitializeComponent();
            DataContext = this;

            WTEditorConfig.Instance.SizeManager.SplitterInit(Preference);

            // Options are matched against the config by their localized display name, so the
            // config stores the name string, not a code.
            ObservableCollection<MenuItemComboBox.Item> comboItems = new ObservableCollection<MenuItemComboBox.Item>();
            comboItems.Add(new MenuItemComboBox.Item() { Name = ResourceManager.Instance.GetString("PreferenceLanguageJapanese") });
            comboItems.Add(new MenuItemComboBox.Item() { Name = ResourceManager.Instance.GetString("PreferenceLanguageEnglish") });

            MenuItemComboBox.Item selectedItem = null;
            IEnumerable<MenuItemComboBox.Item> item = comboItems.Where(x => x.Name == WTEditorConfig.Instance.Language);
            // Preselects only when exactly one option equals the stored language; with no match
            // the combo starts empty and its Text is "".
            if (item.Count() == 1)
            {
                selectedItem = item.First();
            }

            PreferenceMenus = new ObservableCollection<MenuItemBase>()
            {
                new MenuItemComboBox()
                {
                    ID = "Language",
                    Name = ResourceManager.Instance.GetString("PreferenceMenuLanguage"),
                    Description = ResourceManager.Instance.GetString("PreferenceMenuLanguageDescription"),
                    Items = comboItems,
                    Selected = selectedItem,
                    ComboChanged = OnPreferenceSelected,
                    Text = selectedItem != null ? selectedItem.Name : "",
                },
            };
        }

        /// <summary>
        /// Returns true for every key without looking at it.
        /// </summary>
        public bool OnKey(int key)
        {
            return true;
        }

        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            // Saving and navigating happen before the popup is closed; the IsOpen check keeps a
            // popup that is already closed from being set again.
            OnCommand(Command.Back);

            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public void OnCommand(Command command)
        {
            switch (command)
            {
                case Command.Back:
                    IEnumerable<MenuItemBase> item = PreferenceMenus.Where(x => x.ID == "Language");
                    // The config is overwritten only when the language row exists and has a
                    // selected option; otherwise the stored language stays as it was.
                    if (item != null && item.Count() > 0 && (item.First() as MenuItemComboBox).Selected != null)
                    {
                        WTEditorConfig.Instance.Language = (item.First() as MenuItemComboBox).Selected.Name;
                    }

                    // Navigation happens whether or not a language was saved.
                    MainWindow.Instance.Navigate(PageMain.Instance());
                break;
            }
        }

        private void OnSplitterUpdate(object sender, SizeChangedEventArgs e)
        {
            WTEditorConfig.Instance.SizeManager.SplitterUpdate(Preference);
        }

        private void OnPreferenceSelected(object sender, SelectionChangedEventArgs e)
        {
            // Shows the row's description, plus the chosen option's description on a new line when
            // the row is a combo with a selection; none while no row is selected.
            MenuItemBase selected = _preferenceItems.SelectedItem as MenuItemBase;
            Description = selected != null ? selected.Description : "";

            if (selected is MenuItemComboBox && (selected as MenuItemComboBox).Selected != null)
            {
                Description += (Environment.NewLine + (selected as MenuItemComboBox).Selected.Description);

            }

            // Returns when nothing was deselected, as when a combo gets its first value, so only a
            // real change can move the row selection.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // When the sender is the combo inside a row, its row in `_preferenceItems` becomes
            // selected, so the help text follows the row the user changed; Description above was
            // computed from the list's selection as it stood on entry.
            if (sender is ComboBox)
            {
                MenuItemComboBoxUI ctrl = VisualHelper.FindVisualParent<MenuItemComboBoxUI>(sender as ComboBox);
                if (ctrl != null)
                {
                    _preferenceItems.SelectedItem = ctrl.DataContext;
                }
            }
        }
    }
}
