using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using com.garvilin.WeatherTyping.WTEditor.view;
using rm = com.garvilin.Common.Resource.ResourceManager;

namespace com.garvilin.WeatherTyping.WTEditor
{
    /// <summary>
    /// The editor's window: shows PageMain in its frame, and a progress cover over it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        private PageMain _page;
        private bool _ended;

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();
        }

        /// <summary>
        /// Shows the page. A shown PageMain that another one replaces ends first, so each
        /// modified tab asks to save, and stays when it refuses.
        /// </summary>
        public async void Navigate(PageMain page)
        {
            if (page == _page || (_page != null && !await _page.End()))
            {
                return;
            }
            _page = page;
            _frame.Navigate(page);
        }

        public void OnError(string message)
        {
            MessageBox.Show(this, message, rm.Instance.GetString("Title"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowProgress(string text)
        {
            _progressText.Text = text;
            _progress.Visibility = Visibility.Visible;
        }

        public void HideProgress()
        {
            _progress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The first close is cancelled while the shown page's tabs end; when they all agree, the
        /// config is saved and the window closes for real.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_ended)
            {
                return;
            }
            e.Cancel = true;
            // Close cannot be called again before this close request has returned.
            await Task.Yield();
            if (_page != null && !await _page.End())
            {
                return;
            }
            WTEditorConfig.Instance.Save();
            _ended = true;
            Close();
        }
    }
}
