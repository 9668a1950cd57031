/*
 * Shows three lists side by side (word sources, input methods and keyboards) and offers add, edit
 * and delete commands for each. Each list is bound directly to a static factory collection, and
 * calling that factory's Init reloads it. Add opens an empty editor page through `_parent`, Edit
 * opens one for the single selected entry, and Delete removes the files of the selected entries
 * and then reloads the factory. `SelectionChanged` re-queries every command's availability, and
 * `Update` reloads all three factories at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.garvilin.Common.IO;
using com.garvilin.Common.Log;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.model.word;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    public partial class PageSummary : PageContent
    {
        /// <summary>
        /// Returns the factory's shared collection itself, so `WordSourceFactory.Init` refreshes
        /// this list with no notification from the page.
        /// </summary>
        public ObservableCollection<WordSource> Words
        {
            get
            {
                return WordSourceFactory.Words;
            }
        }

        #region WordAdd
        DelegateCommand _wordAddCommand;
        public DelegateCommand WordAddCommand
        {
            get
            {
                // Commands are created on first read and cached, so bindings and
                // `SelectionChanged` always get the same instance.
                if (_wordAddCommand == null)
                {
                    _wordAddCommand = new DelegateCommand(ExecuteWordAdd)
                    {
                        Name = ResourceManager.Instance.GetString("WordAdd"),
                    };
                }

                return _wordAddCommand;
            }
        }

        private void ExecuteWordAdd(object parameter)
        {
            // Opens an editor with no WordSource set, which starts a new entry.
            _parent.Open(new PageWordEdit());
        }
        #endregion
        #region WordEdit
        DelegateCommand _wordEditCommand;
        public DelegateCommand WordEditCommand
        {
            get
            {
                if (_wordEditCommand == null)
                {
                    _wordEditCommand = new DelegateCommand(ExecuteWordEdit, CanExecuteWordEdit)
                    {
                        Name = ResourceManager.Instance.GetString("WordEdit"),
                    };
                }

                return _wordEditCommand;
            }
        }

        private void ExecuteWordEdit(object parameter)
        {
            // The `as` cast leaves WordSource null when the selected item is not a
            // WordSourceLocal, so the editor then opens as if nothing were selected.
            _parent.Open(new PageWordEdit()
            {
                WordSource = _wordList.SelectedItem as WordSourceLocal
            });
        }

        /// <summary>
        /// Edit is enabled only for exactly one selected row; with zero or two rows it is disabled.
        /// </summary>
        public bool CanExecuteWordEdit(object parameter)
        {
            if (_wordList.SelectedItems.Count == 1)
            {
                return true;
            }

            return false;
        }
        #endregion
        #region WordDelete
        DelegateCommand _wordDeleteCommand;
        public DelegateCommand WordDeleteCommand
        {
            get
            {
                if (_wordDeleteCommand == null)
                {
                    _wordDeleteCommand = new DelegateCommand(ExecuteWordDelete, CanExecuteWordDelete)
                    {
                        Name = ResourceManager.Instance.GetString("WordDelete"),
                    };
                }

                return _wordDeleteCommand;
            }
        }

        private void ExecuteWordDelete(object parameter)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(ResourceManager.Instance.GetString("WordDeleteConfirm"), ResourceManager.Instance.GetString("Title"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Files are deleted only after Yes; any other answer leaves everything unchanged.
                if (result != MessageBoxResult.Cancel)
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // Deletes the backing file of every selected entry in selection order and
                        // then reloads the list once. If one deletion throws, the remaining files
                        // are kept, the reload is skipped, and the error is logged and shown.
                        foreach (WordSource source in _wordList.SelectedItems)
                        {
                            new File(source.Path).Delete();
                        }

                        WordSourceFactory.Init();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Out("ExecuteWordDelete failed: " + e.Message, LogWriter.LogLevel.ERROR);
                MainWindow.Instance.OnError(ResourceManager.Instance.GetString("ErrorDeleteWord"));
            }
        }

        /// <summary>
        /// Delete needs at least one selected row, so it accepts multi-selection where Edit does
        /// not.
        /// </summary>
        public bool CanExecuteWordDelete(object parameter)
        {
            if (_wordList.SelectedItems.Count > 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// The input-method factory's shared collection; `InputMethodFactory.Init` reloads it in
        /// place.
        /// </summary>
        public ObservableCollection<InputMethod> InputMethods
        {
            get
            {
                return InputMethodFactory.InputMethods;
            }
        }

        #region IMEAdd
        DelegateCommand _imeAddCommand;
        public DelegateCommand IMEAddCommand
        {
            get
            {
                if (_imeAddCommand == null)
                {
                    _imeAddCommand = new DelegateCommand(ExecuteIMEAdd)
                    {
                        Name = ResourceManager.Instance.GetString("IMEAdd"),
                    };
                }

                return _imeAddCommand;
            }
        }

        private void ExecuteIMEAdd(object parameter)
        {
            _parent.Open(new PageIMEEdit());
        }
        #endregion
        #region IMEEdit
        DelegateCommand _imeEditCommand;
        public DelegateCommand IMEEditCommand
        {
            get
            {
                if (_imeEditCommand == null)
                {
                    _imeEditCommand = new DelegateCommand(ExecuteIMEEdit, CanExecuteIMEEdit)
                    {
                        Name = ResourceManager.Instance.GetString("IMEEdit"),
                    };
                }

                return _imeEditCommand;
            }
        }

        private void ExecuteIMEEdit(object parameter)
        {
            // A selection that is not an InputMethodLocal gives a null InputMethodSource.
            _parent.Open(new PageIMEEdit()
            {
                InputMethodSource = _inputMethodList.SelectedItem as InputMethodLocal
            });
        }

        public bool CanExecuteIMEEdit(object parameter)
        {
            // Enabled only when exactly one input method is selected.
            if (_inputMethodList.SelectedItems.Count == 1)
            {
                return true;
            }

            return false;
        }
        #endregion
        #region IMEDelete
        DelegateCommand _imeDeleteCommand;
        public DelegateCommand IMEDeleteCommand
        {
            get
            {
                if (_imeDeleteCommand == null)
                {
                    _imeDeleteCommand = new DelegateCommand(ExecuteIMEDelete, CanExecuteIMEDelete)
                    {
                        Name = ResourceManager.Instance.GetString("IMEDelete"),
                    };
                }

                return _imeDeleteCommand;
            }
        }

        private void ExecuteIMEDelete(object parameter)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(ResourceManager.Instance.GetString("IMEDeleteConfirm"), ResourceManager.Instance.GetString("Title"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Cancel)
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // Deletes each selected input method's file, then reloads through
                        // `InputMethodFactory.Init`; a failure partway skips the reload and is
                        // reported through `OnError`.
                        foreach (InputMethod source in _inputMethodList.SelectedItems)
                        {
                            new File(source.Path).Delete();
                        }

                        InputMethodFactory.Init();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Out("ExecuteIMEDelete failed: " + e.Message, LogWriter.LogLevel.ERROR);
                MainWindow.Instance.OnError(ResourceManager.Instance.GetString("ErrorDeleteIME"));
            }
        }

        public bool CanExecuteIMEDelete(object parameter)
        {
            if (_inputMethodList.SelectedItems.Count > 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// The keyboard factory's shared collection; `InputKeyboardFactory.Init` reloads it in
        /// place.
        /// </summary>
        public ObservableCollection<InputKeyboardImpl> InputKeyboards
        {
            get
            {
                return InputKeyboardFactory.InputKeyboards;
            }
        }

        #region KBAdd
        DelegateCommand _kbAddCommand;
        public DelegateCommand KBAddCommand
        {
            get
            {
                if (_kbAddCommand == null)
                {
                    _kbAddCommand = new DelegateCommand(ExecuteKBAdd)
                    {
                        Name = ResourceManager.Instance.GetString("KBAdd"),
                    };
                }

                return _kbAddCommand;
            }
        }

        private void ExecuteKBAdd(object parameter)
        {
            _parent.Open(new PageKBEdit());
        }
        #endregion
        #region KBEdit
        DelegateCommand _kbEditCommand;
        public DelegateCommand KBEditCommand
        {
            get
            {
                if (_kbEditCommand == null)
                {
                    _kbEditCommand = new DelegateCommand(ExecuteKBEdit, CanExecuteKBEdit)
                    {
                        Name = ResourceManager.Instance.GetString("KBEdit"),
                    };
                }

                return _kbEditCommand;
            }
        }

        private void ExecuteKBEdit(object parameter)
        {
            // A selection that is not an InputKeyboardImpl leaves InputKeyboard null.
            _parent.Open(new PageKBEdit()
            {
                InputKeyboard = _inputKeyboardList.SelectedItem as InputKeyboardImpl
            });
        }

        public bool CanExecuteKBEdit(object parameter)
        {
            // Enabled only when exactly one keyboard is selected.
            if (_inputKeyboardList.SelectedItems.Count == 1)
            {
                return true;
            }

            return false;
        }
        #endregion
        #region KBDelete
        DelegateCommand _kbDeleteCommand;
        public DelegateCommand KBDeleteCommand
        {
            get
            {
                if (_kbDeleteCommand == null)
                {
                    _kbDeleteCommand = new DelegateCommand(ExecuteKBDelete, CanExecuteKBDelete)
                    {
                        Name = ResourceManager.Instance.GetString("KBDelete"),
                    };
                }

                return _kbDeleteCommand;
            }
        }

        private void ExecuteKBDelete(object parameter)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(ResourceManager.Instance.GetString("KBDeleteConfirm"), ResourceManager.Instance.GetString("Title"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Cancel)
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // Same steps as word deletion: remove each selected keyboard file, then
                        // reload once; an exception stops the loop and reports ErrorDeleteKB.
                        foreach (InputKeyboardImpl source in _inputKeyboardList.SelectedItems)
                        {
                            new File(source.Path).Delete();
                        }

                        InputKeyboardFactory.Init();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.Out("ExecuteKBDelete failed: " + e.Message, LogWriter.LogLevel.ERROR);
                MainWindow.Instance.OnError(ResourceManager.Instance.GetString("ErrorDeleteKB"));
            }
        }

        public bool CanExecuteKBDelete(object parameter)
        {
            if (_inputKeyboardList.SelectedItems.Count > 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        public PageSummary()
        {
            InitializeComponent();
            // The page binds to itself, so the lists and buttons bind to the properties and
            // commands above.
            DataContext = this;
        }

        /// <summary>
        /// Uses `_parent` and `_tab`, so it must run after the page has been attached to its tab.
        /// It puts the parent's Update and Preference commands into this page's toolbar and makes
        /// the summary tab the one tab that cannot be closed.
        /// </summary>
        public override void Init()
        {
            Operations.Add(_parent.UpdateCommand);
            Operations.Add(_parent.PreferenceCommand);

            WTEditorConfig.Instance.SizeManager.SplitterInit(SummarySplitter);

            _tab.Header = ResourceManager.Instance.GetString("MenuSummary");
            _tab.Closable = false;
        }

        /// <summary>
        /// Reloads all three collections from their sources; the bound lists refresh through the
        /// shared collections.
        /// </summary>
        public override void Update()
        {
            WordSourceFactory.Init();
            InputMethodFactory.Init();
            InputKeyboardFactory.Init();
        }

        /// <summary>
        /// Shared by all three lists. It re-evaluates the parent's toolbar operations and this
        /// page's edit and delete commands after any selection change.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (DelegateCommand operation in Operations)
            {
                operation.RaiseCanExecuteChanged();
            }

            // Reading each property creates its command if it does not exist yet, so none of these
            // calls finds a null.
            WordEditCommand.RaiseCanExecuteChanged();
            WordDeleteCommand.RaiseCanExecuteChanged();

            IMEEditCommand.RaiseCanExecuteChanged();
            IMEDeleteCommand.RaiseCanExecuteChanged();

            KBEditCommand.RaiseCanExecuteChanged();
            KBDeleteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A double-click bypasses CanExecuteWordEdit. With several rows selected, SelectedItem is
        /// the first of them, and with none the editor opens empty.
        /// </summary>
        private void OnWordDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExecuteWordEdit(null);
        }

        private void OnIMEDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Like word double-click, this skips CanExecuteIMEEdit and edits the first selected
            // input method, if any.
            ExecuteIMEEdit(null);
        }

        private void OnKBDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Skips CanExecuteKBEdit and opens the editor for SelectedItem, which may be null.
            ExecuteKBEdit(null);
        }

        /// <summary>
        /// Passes the splitter's new size to the shared size manager each time it changes, as
        /// `Init` registered it.
        /// </summary>
        private void OnSplitterUpdate(object sender, SizeChangedEventArgs e)
        {
            WTEditorConfig.Instance.SizeManager.SplitterUpdate(SummarySplitter);
        }
    }
}
