/*
 * Base view for editor pages: it holds a parent page and tab, reports Error changes through
 * PropertyChanged, and offers a bindable list of commands. Subclasses override the virtual hooks,
 * which do nothing by default.
 */
using com.garvilin.Common;
using com.garvilin.Common.UI;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    public class PageContent : UserControl, INotifyPropertyChanged
    {
        protected PageMain _parent;
        protected PageTab _tab;
        private string _error = null;

        /// <summary>
        /// Both fields stay null until this is called.
        /// </summary>
        public void SetParent(PageMain parent, PageTab tab)
        {
            _parent = parent;
            _tab = tab;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void ChangeProperty(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string Error
        {
            get { return _error; }
            // Notifies on every assignment, even an unchanged value.
            set
            {
                _error = value;
                ChangeProperty("Error");
            }
        }

        public ObservableCollection<DelegateCommand> Operations = new ObservableCollection<DelegateCommand>();

        public virtual void Init() { }
        public virtual void Update() { }
        public virtual bool IsOpen(PageContent page) { return false; }
        /// <summary>
        /// Completes at once with true.
        /// </summary>
        public virtual Task<bool> End() { return Task.FromResult(true); }
    }
}
