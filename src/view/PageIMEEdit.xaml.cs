/*
 * Edits one input method definition in a WPF page: its name, author, version, language list, the
 * key filter and input filter plugins it uses, and its key map, which the _keyArray control edits.
 * Init either fills defaults for a new input method or loads the one at InputMethodSource.Path.
 * OnLoaded then runs once to discover the plugins, select the ones the source names, and build the
 * keyboard, mode and key map views. Page edits set _contentModified and the key-array control
 * reports its own flag through an event; together they drive Modified, the tab header and command
 * enablement. Saving validates with CheckSave, writes a temporary file on a background task and
 * then replaces the target. Closing through End offers to save and otherwise rolls back the name
 * and author.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using com.garvilin.Common;
using com.garvilin.Common.IO;
using com.garvilin.Common.Plugin;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin;
using com.garvilin.WeatherTyping.plugin.input;
using com.garvilin.WeatherTyping.view;
using Microsoft.Win32;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    public partial class PageIMEEdit : PageContent
    {
        /// <summary>
        /// Each Save, Save As, Undo and Redo command is added here when it is created, so
        /// UpdateMenu can raise CanExecuteChanged on all of them after any state change.
        /// </summary>
        private List<DelegateCommand> _commands = new List<DelegateCommand>();
        /// <summary>
        /// Two separate flags feed Modified: this one is set by page-level edits (text, languages,
        /// filter choice), and _keyArrayModified is set by the key-array control through
        /// OnModifyChanged.
        /// </summary>
        private bool _contentModified = false;
        private bool _keyArrayModified = false;

        /// <summary>
        /// Holds the name and author as they were right after Load. It is non-null only for an
        /// input method loaded from a file, and SaveIfModified uses it to roll those two fields
        /// back when the page closes without saving.
        /// </summary>
        protected InputMethod _orgInputMethod = null;
        private InputMethodLocal _inputMethodSource = new InputMethodLocal();

        /// <summary>
        /// Becomes true at the end of OnLoaded. OnLoaded checks it so its work runs once,
        /// OnPlaneChanged ignores selections until it is set, and OnInputFilterChanged clears it
        /// for a while during its refresh.
        /// </summary>
        private bool _initialized = false;

        private DelegateCommand _saveCommand;
        private DelegateCommand _saveAsCommand;
        private DelegateCommand _undoCommand;
        private DelegateCommand _redoCommand;

        /// <summary>
        /// The header shows the input method name plus " *" while there are unsaved changes, e.g.
        /// "Kana *"; with no source it is just "" or " *".
        /// </summary>
        public string TabName { get {
            string name = (InputMethodSource!=null) ? InputMethodSource.Name : "";
            if (Modified)
                name += " *";
            return name;
        } }

        /// <summary>
        /// Called with true after page edits and with false after loading or saving. It raises
        /// change notification for Modified and refreshes the tab header only once the page has a
        /// tab.
        /// </summary>
        private void SetContentModified(bool modified)
        {
            _contentModified = modified;
            ChangeProperty("Modified");
            if (_tab != null)
                _tab.Header = TabName;
        }
        /// <summary>
        /// Handler for the key-array control's OnModifyChanged event, which InitUI subscribes. It
        /// also refreshes the commands, because Save and Undo/Redo availability depends on this
        /// flag.
        /// </summary>
        private void SetKeyArrayModified(bool modified)
        {
            _keyArrayModified = modified;
            ChangeProperty("Modified");
            _tab.Header = TabName;
            UpdateMenu();
        }
        public bool Modified
        {
            get
            {
                return _contentModified || _keyArrayModified;
            }
        }

        /// <summary>
        /// Init reads Path from whatever source is assigned here to decide between filling defaults
        /// and calling Load.
        /// </summary>
        public InputMethodLocal InputMethodSource { get { return _inputMethodSource; } set { _inputMethodSource = value; ChangeProperty("InputMethodSource"); } }
        /// <summary>
        /// Builds a new list from the factory on every get; UpdateKeyboard searches it to choose
        /// the default keyboard.
        /// </summary>
        public List<InputKeyboardImpl> Keyboards { get { return InputKeyboardFactory.InputKeyboards.ToList(); } }
        /// <summary>
        /// The modes come from the current input filter. An empty list is returned until a source
        /// with an input filter exists, which is the case before OnLoaded selects one; UpdateMode
        /// raises the change notification.
        /// </summary>
        public IList<string> Modes { get { if (_inputMethodSource == null || _inputMethodSource.InputFilter == null) { return new List<string>(); } return _inputMethodSource.InputFilter.SupportedMode; } }

        public object InputMethodConfig { get; private set; }

        /// <summary>
        /// Kept index-aligned with InputMethodSource.Language: the add, delete and edit handlers
        /// change both lists at the same position.
        /// </summary>
        public ObservableCollection<ISmartListItem> LanguageNames { get; set; }
        /// <summary>
        /// Filled by InitKeyFilter and InitInputFilter with one loaded plugin instance per
        /// discovered type; the filter change handlers attach the instance stored in the chosen
        /// item.
        /// </summary>
        public ObservableCollection<PluginLoader.TypeInfo> KeyFilters { get; set; }
        public ObservableCollection<PluginLoader.TypeInfo> InputFilters { get; set; }

        /// <summary>
        /// A row in the language list. Its Name is edited in place by the list's edit column and
        /// copied into the source by OnEdit.
        /// </summary>
        public class LanguageName : ISmartListItem
        {
            public string Name { get; set; }
        }

        public PageIMEEdit()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this page's own properties, such as Modes,
            // Keyboards and the filter collections.
            DataContext = this;

            KeyFilters = new ObservableCollection<PluginLoader.TypeInfo>();
            InputFilters = new ObservableCollection<PluginLoader.TypeInfo>();
        }

        /// <summary>
        /// Steps run in this order: register commands, restore the splitter, set up the list
        /// columns, set the header, prepare the source, and then build the language rows from the
        /// source's Language list.
        /// </summary>
        public override void Init()
        {
            _orgInputMethod = null;

            Operations.Add(SaveCommand);
            Operations.Add(SaveAsCommand);
            Operations.Add(_parent.PreferenceCommand);
            WTEditorConfig.Instance.SizeManager.SplitterInit(IMESplitter);

            InitUI();
            _tab.Header = TabName;

            // Without a path this is a new input method. The default key and input filter type
            // names set here are the ones OnLoaded later looks for to select plugins, and the
            // language list starts with the current UI culture name, e.g. "ja-JP".
            if (InputMethodSource == null || InputMethodSource.Path == null)
            {
                _inputMethodSource.Name = ResourceManager.Instance.GetString("IMENewInputMethod");
                _inputMethodSource.Author = "";
                _inputMethodSource.Version = 1;
                _inputMethodSource.Language = new List<string>();
                _inputMethodSource.KeyFilterName = "com.garvilin.WeatherTyping.plugin.input.KeyFilterDefaultV1";
                _inputMethodSource.InputFilterName = "com.garvilin.WeatherTyping.plugin.input.InputFilterDefaultV1";
                _inputMethodSource.Language.Add(CultureInfo.CurrentUICulture.Name);
                UpdateMenu();
            } else {
                // On failure Load shows the exception message and the page continues with the
                // source as it stands.
                Load();
            }

            LanguageNames = new ObservableCollection<ISmartListItem>();

            // One row per language in the same order, so row i always corresponds to Language[i].
            for (int i = 0; i < InputMethodSource.Language.Count; i++) {
                LanguageNames.Add(new LanguageName { Name = InputMethodSource.Language[i] });
            }

        }
        /// <summary>
        /// Runs as the language list's InitCallback (set in InitUI) to set the width of its only
        /// column.
        /// </summary>
        private void InitList(SmartListView view)
        {
            view.View.View.Columns[0].Width = 100;
        }

        /// <summary>
        /// False means the user cancelled or the save failed, so the page should stay open.
        /// </summary>
        public override async Task<bool> End()
        {
            if (!(await SaveIfModified(false)))
                return false;
            return true;
        }

        /// <summary>
        /// Two pages count as the same only when both have a path and the path strings are equal; a
        /// new page with no path never matches, so several new pages can be open at once.
        /// </summary>
        public override bool IsOpen(PageContent page)
        {
            if (InputMethodSource.Path == null)
                return false;
            PageIMEEdit other = page as PageIMEEdit;
            if (other != null && other.InputMethodSource.Path == InputMethodSource.Path)
                return true;
            return false;
        }

        /// <summary>
        /// The language list gets one editable string column bound to LanguageName.Name, limited to
        /// 50 characters.
        /// </summary>
        private void InitUI()
        {
            ObservableCollection<SmartListView.ColumnInfo> columns = new ObservableCollection<SmartListView.ColumnInfo>()
            {
                new SmartListView.ColumnInfo{type = SmartListView.ColumnType.COLUMN_EDIT_STRING, PropertyName = "Name", ContentStyle = Application.Current.FindResource("EditItemStyle") as Style, MaxLength = 50}
            };
            _langname.Init(columns);
            _langname.InitCallback = InitList;

            _keyArray.OnModifyChanged += SetKeyArrayModified;
        }

        /// <summary>
        /// The filters must be selected first, because UpdateMode and UpdateKeyboard read the input
        /// filter's supported modes and keyboards. Selecting a filter can fire a filter change
        /// handler that marks the page modified, so the flag is cleared again afterwards.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_initialized)
                return;

            InitKeyFilter(_inputMethodSource.KeyFilterName);
            InitInputFilter(_inputMethodSource.InputFilterName);

            SetContentModified(false);
            UpdateMode();
            UpdateKeyboard();
            // Replaces the keyboard chosen by UpdateKeyboard: the 106 layout when the editor
            // language is Japanese, the 101 layout otherwise.
            if (WTEditorConfig.Instance.Language==ResourceManager.Instance.GetString("PreferenceLanguageJapanese"))
                _keyboard.SelectedValue = InputKeyboardFactory.Find(KnownSignature.GarvilinSystem, ResourceManager.Instance.GetString("KB106"), 1); // Standard 106
            else
                _keyboard.SelectedValue = InputKeyboardFactory.Find(KnownSignature.GarvilinSystem, ResourceManager.Instance.GetString("KB101"), 1); // Standard 101
            // The key map is built only now, once a keyboard and a mode are both selected.
            UpdateKeyMap();

            _initialized = true;
        }

        /// <summary>
        /// Loads an instance of every key filter plugin into KeyFilters and selects the one whose
        /// TypeName matches. Setting SelectedValue fires OnKeyFilterChanged before KeyFilter is
        /// assigned below, and the assignments then set the same values again. When nothing
        /// matches, nothing is selected and the source's KeyFilter is left as it was.
        /// </summary>
        private void InitKeyFilter(string typeName)
        {
            PluginLoader.TypeInfo selected = null;
            foreach (PluginLoader.TypeInfo type in PluginLoader.GetTypes("com.garvilin.WeatherTyping.plugin.input.IKeyFilter"))
            {
                PluginLoader.TypeInfo info = new PluginLoader.TypeInfo
                {
                    Module = type.Module,
                    Instance = (IKeyFilter)PluginLoader.LoadPlugin(type.Module, type.InterfaceName, type.TypeName, false),
                    TypeName = type.TypeName,
                    Author = type.Author,
                    Version = type.Version,
                    Name = type.Name,
                    InterfaceName = type.InterfaceName,
                };
                KeyFilters.Add(info);
                if (type.TypeName==typeName)
                    selected = info;
            }

            if (selected != null)
            {
                _keyfilter.SelectedValue = selected;
                _inputMethodSource.KeyFilter = (IKeyFilter)selected.Instance;
                _inputMethodSource.KeyFilter.InputMethodInfo(_inputMethodSource.Author, _inputMethodSource.Name, _inputMethodSource.Version);
                _inputMethodSource.KeyFilterName = selected.TypeName;
                // Only the module's file name is stored, e.g. "Plugins/Filters.dll" becomes
                // "Filters".
                _inputMethodSource.KeyFilterModule = System.IO.Path.GetFileNameWithoutExtension(selected.Module);
            }
        }

        /// <summary>
        /// Does the same as InitKeyFilter for input filters. In addition, key maps already present
        /// on the source are handed to the new filter instance before InitKeyMap runs, so that the
        /// maps read from a file are used.
        /// </summary>
        private void InitInputFilter(string typeName)
        {
            PluginLoader.TypeInfo selected = null;
            foreach (PluginLoader.TypeInfo type in PluginLoader.GetTypes("com.garvilin.WeatherTyping.plugin.input.IInputFilter"))
            {
                PluginLoader.TypeInfo info = new PluginLoader.TypeInfo
                {
                    Module = type.Module,
                    Instance = (IInputFilter)PluginLoader.LoadPlugin(type.Module, type.InterfaceName, type.TypeName, false),
                    TypeName = type.TypeName,
                    Author = type.Author,
                    Version = type.Version,
                    Name = type.Name,
                    InterfaceName = type.InterfaceName,
                };
                InputFilters.Add(info);
                if (type.TypeName==typeName)
                    selected = info;
            }
            if (selected != null)
            {
                _inputfilter.SelectedValue = selected;
                _inputMethodSource.InputFilter = (IInputFilter)selected.Instance;
                if (_inputMethodSource.InputFilterKeyMaps != null)
                    _inputMethodSource.InputFilter.KeyMaps = _inputMethodSource.InputFilterKeyMaps;

                _inputMethodSource.InputFilter.InputMethodInfo(_inputMethodSource.Author, _inputMethodSource.Name, _inputMethodSource.Version);
                _inputMethodSource.InputFilterName = selected.TypeName;
                _inputMethodSource.InputFilterModule = System.IO.Path.GetFileNameWithoutExtension(selected.Module);
                _inputMethodSource.InputFilter.InitKeyMap();
            }
        }

        /// <summary>
        /// Stores the splitter position whenever the pane is resized, so SplitterInit can restore
        /// it next time.
        /// </summary>
        private void OnSplitterUpdate(object sender, SizeChangedEventArgs e)
        {
            WTEditorConfig.Instance.SizeManager.SplitterUpdate(IMESplitter);
        }

        /// <summary>
        /// Outcomes: not modified gives true; Yes gives Save's result; No gives true without
        /// saving; Cancel gives false. newfile is passed through to Save, where it forces the file
        /// dialog.
        /// </summary>
        private async Task<bool> SaveIfModified(bool newfile)
        {
            bool result = true;
            bool saved = false;

            if (Modified) {
                MessageBoxResult r = MessageBox.Show(ResourceManager.Instance.GetString("SaveConfirm"), ResourceManager.Instance.GetString("Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (r!=MessageBoxResult.Cancel) {
                    if (r==MessageBoxResult.Yes) {
                        if (await Save(newfile))
                            saved = true;
                        else
                            result = false;
                    }
                } else {
                    result = false;
                }
            }
            // When the page closes without saving, the name and author captured at load are
            // restored and the loaded flag is cleared, so the shared source object does not keep
            // unsaved edits. A page kept open keeps its edits.
            if (result && !saved && _orgInputMethod!=null) {
                InputMethodSource.IsLoaded = false;
                InputMethodSource.Name = _orgInputMethod.Name;
                InputMethodSource.Author = _orgInputMethod.Author;
                _orgInputMethod = null;
            }

            return result;
        }

        /// <summary>
        /// LoadContent fills the source from its path. Only if that succeeds is the name and author
        /// snapshot taken; errors are shown and give false.
        /// </summary>
        private bool Load()
        {
            try {
                InputMethodFactory.LoadContent(InputMethodSource);

                _orgInputMethod = new InputMethodLocal();
                _orgInputMethod.Name = InputMethodSource.Name;
                _orgInputMethod.Author = InputMethodSource.Author;

                return true;
            } catch (Exception e) {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Created on the first get and registered in _commands only then.
        /// </summary>
        public DelegateCommand SaveCommand { get {
            if (_saveCommand==null) {
                _saveCommand = new DelegateCommand(this.ExecuteSaveAsync, this.CanExecuteSave) { Name = ResourceManager.Instance.GetString("Save") };
                _commands.Add(_saveCommand);
            }
            return _saveCommand;
        } }

        /// <summary>
        /// Checks again with the same conditions as CanExecuteSave before writing; Save(false)
        /// reuses the current path when there is one.
        /// </summary>
        private async void ExecuteSaveAsync(object parameter)
        {
            if (!CanExecuteSave(null))
                return;

            await Save(false);
        }

        /// <summary>
        /// Save needs unsaved changes as well as valid fields.
        /// </summary>
        public bool CanExecuteSave(object parameter)
        {
            return CheckSave(true);
        }


        public DelegateCommand SaveAsCommand { get {
            if (_saveAsCommand==null) {
                _saveAsCommand = new DelegateCommand(this.ExecuteSaveAs, this.CanExecuteSaveAs) { Name = ResourceManager.Instance.GetString("SaveAs") };
                _commands.Add(_saveAsCommand);
            }
            return _saveAsCommand;
        } }

        private async void ExecuteSaveAs(object parameter)
        {
            if (!CanExecuteSaveAs(null))
                return;

            await Save(true);
        }

        /// <summary>
        /// Save As skips the modified check, so an unchanged input method can still be written to a
        /// new file as long as its fields are valid.
        /// </summary>
        public bool CanExecuteSaveAs(object parameter)
        {
            return CheckSave(false);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which sets Error to that resource
        /// message. The name and author must be non-empty and free of ':', the version box must not
        /// be empty, and there must be at least one language with no ','. For example, the name
        /// "A:B" gives ErrorNameChar. Error is also cleared when Save is refused only for lack of
        /// changes.
        /// </summary>
        private bool CheckSave(bool overwrite)
        {
            if (overwrite && !Modified) {
                Error = "";
                return false;
            }
            if (InputMethodSource.Name.Equals(string.Empty)) {
                Error = ResourceManager.Instance.GetString("ErrorName");
                return false;
            }
            if (InputMethodSource.Name.Contains(':')) {
                Error = ResourceManager.Instance.GetString("ErrorNameChar");
                return false;
            }
            if (InputMethodSource.Author.Equals(string.Empty)) {
                Error = ResourceManager.Instance.GetString("ErrorAuthor");
                return false;
            }
            if (_inputMethodVersion.Text == "") {
                Error = ResourceManager.Instance.GetString("ErrorVersion");
                return false;
            }
            if (InputMethodSource.Author.Contains(':')) {
                Error = ResourceManager.Instance.GetString("ErrorAuthorChar");
                return false;
            }
            if (InputMethodSource.Language.Count() == 0) {
                Error = ResourceManager.Instance.GetString("ErrorLanguage");
                return false;
            }
            if (InputMethodSource.Language.Count(x => x.Contains(',')) > 0) {
                Error = ResourceManager.Instance.GetString("ErrorLanguageChar");
                return false;
            }

            Error = "";
            return true;
        }

        /// <summary>
        /// The target is the dialog's choice when newfile is set or there is no path yet. Otherwise
        /// the existing path is used, with the resource extension added if it has none, e.g. "kana"
        /// becomes "kana." plus InputMethodExt.
        /// </summary>
        private async Task<bool> Save(bool newfile)
        {
            string fileName = "";

            if (newfile || InputMethodSource.Path==null) {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = ResourceManager.Instance.GetString("IMEFileFilter");
                dialog.InitialDirectory = System.IO.Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderInputMethod"));
                if (InputMethodSource.Path != null)
                    dialog.FileName = System.IO.Path.GetFileName(InputMethodSource.Path);
                bool? result = dialog.ShowDialog();
                // A cancelled or closed dialog returns false and writes nothing.
                if (result==null || !(bool)result)
                    return false;
                fileName = dialog.FileName;
            } else {
                try {
                    if (System.IO.Path.GetExtension(InputMethodSource.Path).Equals(string.Empty))
                        InputMethodSource.Path += "." + ResourceManager.Instance.GetString("InputMethodExt");
                    fileName = InputMethodSource.Path;
                } catch (Exception) {
                    MessageBox.Show(ResourceManager.Instance.GetString("ErrorInputMethodSave"));
                    return false;
                }
            }
            try {
                // When the author matches a known signature, the public key of the current signing
                // key must equal that signature's public key, or the save is refused with
                // ErrorSignature. Authors with no known signature pass this check.
                Signature publickey = KnownSignature.GetPublicKey(_inputMethodSource.Author);
                if (publickey != null && KeyManager.Instance.SignatureInfo.ExtractPublicKey()!=publickey.ExtractPublicKey()) {
                    throw new Exception(ResourceManager.Instance.GetString("ErrorSignature"));
                }

                // The key-array edits are pushed into the source and the key map is initialised
                // again before writing, so the file holds the current state.
                _keyArray.UpdateInputMethod();
                InputMethodSource.InputFilter.InitKeyMap();

                // Writing goes to fileName + ".tmp". The old file is deleted and the temporary
                // file renamed only after the write finishes, so an exception during the write
                // reaches the catch with the existing file still in place.
                File fileTmp = File.Create(fileName+".tmp");
                InputMethodLocalWriter writer = new InputMethodLocalWriter(fileTmp);
                KeyManager.Instance.Name = _inputMethodSource.Author;

                MainWindow.Instance.ShowProgress(ResourceManager.Instance.GetString("IMESaving"));
                // The write runs on a background task, and the finally block hides the progress
                // indicator even if the write throws.
                Task task = new Task(() => {
                    writer.Write(_inputMethodSource, KeyManager.Instance.SignatureInfo);
                });
                task.Start();
                try {
                    await task;
                } finally {
                    MainWindow.Instance.HideProgress();
                }
                File old = new File(fileName);
                if (old.IsExist()) {
                    old.Delete();
                }
                fileTmp.Rename(fileName);

                // Undo history and both modified flags are cleared only after the file is replaced;
                // on an exception the catch returns false and the page stays marked as modified.
                _keyArray.ClearUndo();
                SetContentModified(false);
                UpdateMenu();
                PageMain.Instance().Update();

                // Recording the path makes the next plain Save write here without a dialog.
                InputMethodSource.Path = fileName;

                // Weight entries with no value are collected and their keys are listed in one
                // message, e.g. "a, b". The save still returns true.
                List<string> unweighted = new List<string>();
                foreach (KeyValuePair<string, double?> item in _inputMethodSource.Weight) {
                    if (item.Value == null)
                        unweighted.Add(item.Key);
                }
                if (unweighted.Count() > 0) {
                    MessageBox.Show(string.Format(ResourceManager.Instance.GetString("ErrorIMWeight"), string.Join(", ", unweighted)));
                }

                return true;
            } catch (Exception e) {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on every registered command so buttons re-query Save, Save As,
        /// Undo and Redo.
        /// </summary>
        private void UpdateMenu()
        {
            foreach (DelegateCommand command in _commands) {
                command.RaiseCanExecuteChanged();
            }
        }

        private void OnChangeText(object sender, TextChangedEventArgs e)
        {
            SetContentModified(true);
            UpdateMenu();
        }

        /// <summary>
        /// Adds an empty row and an empty language string at the end of both lists, keeping them
        /// aligned.
        /// </summary>
        private void OnAddLanguage(object sender, RoutedEventArgs e)
        {
            LanguageNames.Add(new LanguageName());
            _inputMethodSource.Language.Add("");
            SetContentModified(true);
        }

        private void OnDeleteLanguage(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing rows from LanguageNames changes
            // SelectedItems while it is being enumerated.
            List<LanguageName> items = new List<LanguageName>();
            foreach (LanguageName language in _langname.SelectedItems)
                items.Add(language);
            foreach (LanguageName language in items) {
                // The index is looked up again after each earlier removal, so the same position is
                // removed from both lists.
                int index = LanguageNames.IndexOf(language);
                LanguageNames.RemoveAt(index);
                _inputMethodSource.Language.RemoveAt(index);
            }
            SetContentModified(true);
        }

        /// <summary>
        /// The edited row's position in LanguageNames is also its position in Language, so the new
        /// text replaces that entry.
        /// </summary>
        private void OnEdit(ISmartListItem item, string name, string oldItem, string newItem)
        {
            int index = LanguageNames.IndexOf(item);
            _inputMethodSource.Language[index] = newItem;
            SetContentModified(true);
            UpdateMenu();
        }

        /// <summary>
        /// Empty selections and re-selection of the filter already attached (same author, name and
        /// version, with type and module names recorded) return early. Otherwise the plugin
        /// instance stored in the item is attached, its module name is taken from the assembly
        /// info, the page is marked modified, and the key map is rebuilt.
        /// </summary>
        private void OnKeyFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
                return;

            PluginLoader.TypeInfo type = e.AddedItems[0] as PluginLoader.TypeInfo;
            if (type==null)
                return;

            if (_inputMethodSource.KeyFilter != null && _inputMethodSource.KeyFilter.Author == type.Author && _inputMethodSource.KeyFilter.Name == type.Name && _inputMethodSource.KeyFilter.Version == type.Version
                    && _inputMethodSource.KeyFilterName != null && _inputMethodSource.KeyFilterModule != null)
                return;

            PluginLoader.AssemblyInfo assemblyInfo = PluginLoader.GetAssembly(type.TypeName);

            _inputMethodSource.KeyFilter = (IKeyFilter)type.Instance;
            _inputMethodSource.KeyFilter.InputMethodInfo(_inputMethodSource.Author, _inputMethodSource.Name, _inputMethodSource.Version);
            _inputMethodSource.KeyFilterName = type.TypeName;
            _inputMethodSource.KeyFilterModule = System.IO.Path.GetFileNameWithoutExtension(assemblyInfo.ModuleName);

            SetContentModified(true);
            _keyArray.UpdateInputMethod();
            UpdateKeyMap();
        }

        /// <summary>
        /// Works like OnKeyFilterChanged, but a new input filter can support different modes and
        /// keyboards, so those are refreshed as well.
        /// </summary>
        private void OnInputFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
                return;

            PluginLoader.TypeInfo type = e.AddedItems[0] as PluginLoader.TypeInfo;
            if (type==null)
                return;

            if (_inputMethodSource.InputFilter!=null && _inputMethodSource.InputFilter.Author==type.Author && _inputMethodSource.InputFilter.Name==type.Name && _inputMethodSource.InputFilter.Version==type.Version
                    && _inputMethodSource.InputFilterName!=null && _inputMethodSource.InputFilterModule!=null)
                return;

            PluginLoader.AssemblyInfo assemblyInfo = PluginLoader.GetAssembly(type.TypeName);

            _inputMethodSource.InputFilter = (IInputFilter)type.Instance;
            _inputMethodSource.InputFilter.InputMethodInfo(_inputMethodSource.Author, _inputMethodSource.Name, _inputMethodSource.Version);
            _inputMethodSource.InputFilterName = type.TypeName;
            _inputMethodSource.InputFilterModule = System.IO.Path.GetFileNameWithoutExtension(assemblyInfo.ModuleName);

            _inputMethodSource.InputFilter.InitKeyMap();
            // _initialized is cleared during the refresh so that handlers which check it, such as
            // OnPlaneChanged, return early and the map is rebuilt once at the end. Before OnLoaded
            // finishes, this refresh is skipped because OnLoaded does it itself.
            if (_initialized) {
                _initialized = false;
                UpdateMode();
                UpdateKeyboard();
                UpdateKeyMap();
                _initialized = true;
            }

            SetContentModified(true);
        }

        private void OnPlaneChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made before the first load completes are ignored; OnLoaded builds the map
            // itself.
            if (!_initialized)
                return;

            _keyArray.UpdateInputMethod();
            UpdateKeyMap();
        }

        /// <summary>
        /// Raises change notification for Modes so the mode list re-reads the new filter's modes,
        /// then selects the first entry.
        /// </summary>
        private void UpdateMode()
        {
            ChangeProperty("Modes");
            _mode.SelectedIndex = 0;
        }

        /// <summary>
        /// The keyboard list is filtered to the keyboards in the input filter's SupportedKeyboard.
        /// Each entry is resolved through the factory by author, name and version and matched by
        /// reference, and the first keyboard that matches is selected.
        /// </summary>
        private void UpdateKeyboard()
        {
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(_keyboard.ItemsSource);
            if (view != null) {
                view.Filter = (x) => { return _inputMethodSource.InputFilter.SupportedKeyboard.Count(y => (object)x == (object)InputKeyboardFactory.Find(y.Author, y.Name, y.Version)) == 1; };
            }
            _keyboard.SelectedItem = Keyboards.First(x => _inputMethodSource.InputFilter.SupportedKeyboard.Count(y => (object)x == (object)InputKeyboardFactory.Find(y.Author, y.Name, y.Version)) == 1);
        }

        private void UpdateKeyMap()
        {
            // A pending key-array modification is carried into _contentModified before CreateMap
            // rebuilds the map.
            if (_keyArrayModified)
                _contentModified = true;

            if (_keyArray != null) {
                // The map is rebuilt only when a keyboard and a mode are both selected.
                if (_inputMethodSource != null && _keyboard.SelectedItem != null && _mode.SelectedValue != null) {
                    _keyArray.CreateMap(_inputMethodSource.KeyFilter, _inputMethodSource.InputFilter, (InputKeyboardImpl)_keyboard.SelectedItem, (string)_mode.SelectedValue, true);
                }
            }
        }

        /// <summary>
        /// Forwards to the key-array control's own undo command, so page-level UI can bind to it
        /// and UpdateMenu can refresh it.
        /// </summary>
        public DelegateCommand UndoCommand {
            get {
                if (_undoCommand == null) {
                    _undoCommand = new DelegateCommand(this.ExecuteUndo, this.CanExecuteUndo);
                }
                _commands.Add(_undoCommand);
                return _undoCommand;
            }
        }

        private void ExecuteUndo(object parameter)
        {
            _keyArray.UndoCommand.Execute(null);
        }

        public bool CanExecuteUndo(object parameter)
        {
            return _keyArray.UndoCommand.CanExecute(null);
        }


        /// <summary>
        /// Forwards to the key-array control's own redo command in the same way as UndoCommand.
        /// </summary>
        public DelegateCommand RedoCommand {
            get {
                if (_redoCommand == null) {
                    _redoCommand = new DelegateCommand(this.ExecuteRedo, this.CanExecuteRedo);
                }
                _commands.Add(_redoCommand);
                return _redoCommand;
            }
        }

        private void ExecuteRedo(object parameter)
        {
            _keyArray.RedoCommand.Execute(null);
        }

        public bool CanExecuteRedo(object parameter)
        {
            return _keyArray.RedoCommand.CanExecute(null);
        }

    }
}
