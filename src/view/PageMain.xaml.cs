/*
 * Hosts the editor's tabs. A single shared instance keeps an observable list of PageTab items,
 * each wrapping a PageContent, and exposes the selected tab's Operations and Error. Open reuses
 * any tab whose content reports IsOpen for the new page, and otherwise adds and initializes a new
 * tab. Closing a tab, or ending the whole editor, awaits each content's End, which can refuse,
 * before anything is removed.
 */
namespace com.garvilin.WeatherTyping.WTEditor.view {
	using System;
	using System.Windows.Controls;
	using System.Windows;
	using System.Linq;
	using System.ComponentModel;
	using System.Threading.Tasks;
	using System.Collections.ObjectModel;

	using model = com.garvilin.WeatherTyping.model.input;
	using rm = com.garvilin.Common.Resource.ResourceManager;
	using com.garvilin.Common.UI;
	using dc = com.garvilin.Common.UI.DelegateCommand;

	/// <summary>
	/// PageMain.xaml の相互作用ロジック
	/// </summary>
	public partial class PageMain : Page, INotifyPropertyChanged {
		/*
		 * Properties
		 */
		private dc _preferenceCommand;
		public dc PreferenceCommand {
			get {
				if (_preferenceCommand == null) {
					_preferenceCommand = new dc(ExecutePreference, null) { Name = rm.Instance.GetString("Preference") };
				}
				return _preferenceCommand;
			}
		}
		private void ExecutePreference(object parameter) {
			// The popup opens below the clicked button, which arrives as the command parameter.
			_preference.PlacementTarget = parameter as Button;
			_preference.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			_preference.IsOpen = true;
			_preference.SetFocus();
		}

		private dc _updateCommand;
		public dc UpdateCommand {
			get {
				if (_updateCommand == null) {
					_updateCommand = new dc(ExecuteUpdate, null) { Name = rm.Instance.GetString("Update") };
				}
				return _updateCommand;
			}
		}
		private void ExecuteUpdate(object parameter) {
			Update();
		}
		private dc _closeTabCommand;
		public dc CloseTabCommand {
			get {
				if (_closeTabCommand == null) {
					_closeTabCommand = new dc(ExecuteCloseTab, null);
				}
				return _closeTabCommand;
			}
		}
		private async void ExecuteCloseTab(object parameter) {
			PageTab page;
			// With no parameter the selected tab is closed; otherwise the tab passed in, for
			// example by the close event.
			if (parameter == null) {
				page = _menu.SelectedItem as PageTab;
			} else {
				page = parameter as PageTab;
			}
			if (page != null) {
				if (!page.Closable) {
					return;
				}
				TabItem prev = null;
				// When the selected tab closes, the tab just before it in the list is selected.
				// Closing the first tab leaves prev null, and nothing is reselected here.
				if (_menu.SelectedItem == page) {
					foreach (PageTab p in Tabs) {
						if (p == page) {
							break;
						}
						prev = p;
					}
				}
				// The tab is removed only if its content agrees to end, for example after the user
				// saves or answers No; Cancel keeps it open.
				if (await page.PageContent.End()) {
					if (prev != null) {
						_menu.SelectedItem = prev;
					}
					Tabs.Remove(page);
				}
			}
		}

		private static PageMain _instance = null;
		public static void Reconstruct() {
			// Dropping the instance makes the next Instance call build a new page.
			_instance = null;
		}
		public static PageMain Instance() {
			if (_instance == null) {
				_instance = new PageMain();
			}
			return _instance;
		}

		/*
		 * Constructor
		 */
		public ObservableCollection<PageTab> Tabs { get; set; }

		public PageMain() {
			this.InitializeComponent();
			this.DataContext = this;
			Tabs = new ObservableCollection<PageTab>();
			// The summary page always becomes the first tab and is selected at start.
			Open(new PageSummary());

			_menu.SelectedItem = Tabs.First();
			this.AddHandler(ClosableTabItem.CloseEvent, new RoutedEventHandler(OnCloseTab));

			if (WTEditorConfig.Instance.FileName != null) {
				model.InputMethodFactory.InputMethods.Where((x) => x.Path == WTEditorConfig.Instance.FileName).Count();
			}
		}
		public string Error { get { return (_menu.SelectedItem as PageTab).PageContent.Error; } }
		public ObservableCollection<dc> Operations {
			get { return _menu.SelectedItem == null ? null : (_menu.SelectedItem as PageTab).PageContent.Operations; }
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public void Open(PageContent page) {
			foreach (PageTab pt in Tabs) {
				// Identity is left to each content's IsOpen, so a keyboard already open under the
				// same path is selected rather than opened twice.
				if (pt.PageContent.IsOpen(page)) {
					_menu.SelectedItem = pt;
					return;
				}
			}
			PageTab tab = new PageTab(this, page);
			Tabs.Add(tab);
			// Init runs only after the tab has been created and added to Tabs.
			page.Init();
			_menu.SelectedItem = tab;
		}
		public void Update() {
			foreach (PageTab pt in Tabs) {
				pt.PageContent.Update();
			}
		}
		private void TabChanged(object sender, SelectionChangedEventArgs e) {
			// Raising Operations on a selection change makes the toolbar rebind to the new tab's
			// commands.
			if (PropertyChanged != null) {
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Operations"));
			}
		}
		public void OnCloseTab(object source, RoutedEventArgs args) {
			PageTab tab = args.OriginalSource as PageTab;
			ExecuteCloseTab(tab);
		}
		/// <summary>
		/// Stops at the first content that refuses, leaving later tabs unasked, and returns true
		/// only when every tab agrees.
		/// </summary>
		public async Task<bool> End() {
			foreach (PageTab pt in Tabs) {
				if (!await pt.PageContent.End()) {
					return false;
				}
			}
			return true;
		}
	}
}
