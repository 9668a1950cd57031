/*
 * Edits one input keyboard definition inside an editor tab. Init either fills in a blank keyboard
 * or loads one from its path, then hands it to the _keyboard control and listens for that
 * control's modify events. Two dirty flags, one for the text fields and one for the keyboard
 * control, combine into Modified. Modified drives the asterisk on the tab header and, through
 * UpdateMenu, whether Save is enabled. Save writes a signed file under a temporary name, replaces
 * the target, clears both flags and refreshes every tab through PageMain. End asks before edits
 * are dropped and, when nothing is saved, puts back the loaded Name and Author.
 */
namespace com.garvilin.WeatherTyping.WTEditor.view {
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using Microsoft.Win32;

	using rm = com.garvilin.Common.Resource.ResourceManager;
	using pm = com.garvilin.Common.IO.PathManager;
	using kf = com.garvilin.WeatherTyping.model.input.InputKeyboardFactory;
	using kl = com.garvilin.WeatherTyping.model.input.InputKeyboardLocal;

	/// <summary>
	/// PageKBEdit.xaml の相互作用ロジック
	/// </summary>
	public partial class PageKBEdit : PageContent {
		/*
		 * Properties
		 */
		private bool _contentModified;
		/// <summary>
		/// Set through the _keyboard control's OnModifyChanged event, while _contentModified covers
		/// edits in the text boxes.
		/// </summary>
		private bool _keyboardModified;
		/// <summary>
		/// Each lazily created command below adds itself here, so UpdateMenu can refresh the
		/// enabled state of every command that has been read so far.
		/// </summary>
		private List<com.garvilin.Common.UI.DelegateCommand> _commands = new List<com.garvilin.Common.UI.DelegateCommand>();
		private com.garvilin.WeatherTyping.model.input.InputKeyboardImpl _inputKeyboard = new com.garvilin.WeatherTyping.model.input.InputKeyboardLocal();
		/// <summary>
		/// Snapshot of Name and Author taken after a successful Load. It is null for a new keyboard
		/// and is cleared again once SaveIfModified restores those two fields.
		/// </summary>
		protected com.garvilin.WeatherTyping.model.input.InputKeyboardImpl _orgInputKeyboard;
		public string TabName {
			get {
				// Example: a keyboard named Qwerty with unsaved edits shows as "Qwerty *".
				string ret = (InputKeyboard != null ? InputKeyboard.Name : "");
				if (Modified) {
					ret += " *";
				}
				return ret;
			}
		}
		private void SetContentModified(bool modified) {
			_contentModified = modified;
			ChangeProperty("Modified");
			// The header is refreshed only once a tab is attached.
			if (_tab != null) {
				_tab.Header = TabName;
			}
		}
		/// <summary>
		/// Handler for _keyboard.OnModifyChanged. Besides the header, it re-evaluates the commands,
		/// since overwrite Save is enabled only while Modified is true.
		/// </summary>
		private void SetKeyboardModified(bool modified) {
			_keyboardModified = modified;
			ChangeProperty("Modified");
			_tab.Header = TabName;
			UpdateMenu();
		}
		public bool Modified {
			// True while either the text fields or the keyboard control hold unsaved edits.
			get { return _contentModified || _keyboardModified; }
		}
		public com.garvilin.WeatherTyping.model.input.InputKeyboardImpl InputKeyboard {
			get { return _inputKeyboard; }
			set {
				_inputKeyboard = value;
				ChangeProperty("InputKeyboard");
			}
		}

		/*
		 * Constructor
		 */
		public PageKBEdit() {
			this.InitializeComponent();
			// Binding to the page itself lets the XAML reach InputKeyboard, TabName and the
			// commands directly.
			this.DataContext = this;
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		public override void Init() {
			// Start with no snapshot; only Load sets one, for a keyboard read from disk.
			_orgInputKeyboard = null;

			// These three commands are what PageMain exposes as Operations while this tab is
			// selected.
			Operations.Add(SaveCommand);
			Operations.Add(SaveAsCommand);
			Operations.Add(_parent.PreferenceCommand);

			// サイズ初期化
			WTEditorConfig.Instance.SizeManager.SplitterInit(KBSplitter);

			_tab.Header = TabName;

			// A keyboard without a path is treated as new. It gets a default name, an empty
			// author, version 1 and a single empty key line, so the control has one row to edit.
			if (InputKeyboard == null || InputKeyboard.Path == null) {
				_inputKeyboard.Name = rm.Instance.GetString("KBNewInputKeyboard");
				_inputKeyboard.Author = "";
				_inputKeyboard.Version = 1;
				_inputKeyboard.KeyLines = new System.Collections.ObjectModel.ObservableCollection<com.garvilin.WeatherTyping.model.input.InputKeyboardImpl.KeyLine>() {
					new com.garvilin.WeatherTyping.model.input.InputKeyboardImpl.KeyLine{
						KeyTops = new System.Collections.ObjectModel.ObservableCollection<com.garvilin.WeatherTyping.model.input.InputKeyboardImpl.KeyTop>()}};
				UpdateMenu();
			} else {
				Load();
			}
			// The control is initialized only after the content is filled or loaded, so it sees
			// the final key lines.
			_keyboard.Init(InputKeyboard);
			_keyboard.OnModifyChanged += SetKeyboardModified;
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		public override Task<bool> End() {
			// Passing false means a Yes answer saves to the existing path, and shows a dialog only
			// when there is no path yet.
			if (!SaveIfModified(false)) {
				return Task.FromResult<bool>(false);
			}
			return Task.FromResult<bool>(true);
		}
		public override bool IsOpen(PageContent page) {
			// An unsaved keyboard never matches another page, so each new keyboard gets its own
			// tab.
			if (InputKeyboard.Path == null) {
				return false;
			}
			PageKBEdit other = page as PageKBEdit;
			// Two edit pages count as the same document when their paths are equal, so
			// PageMain.Open selects the existing tab instead of adding another.
			if (other != null && other.InputKeyboard.Path == InputKeyboard.Path) {
				return true;
			}
			return false;
		}

		private bool _initialized = false;
		/// <summary>
		/// Runs on every Loaded event, for example when the tab is shown again. The flag limits the
		/// reset to the first one, so changes raised while the page first loads and binds do not
		/// mark it modified.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e) {
			// コンテンツに対して修正の印がつかないようにする設定
			if (_initialized) {
				return;
			}
			SetContentModified(false);
			SetKeyboardModified(false);
			_initialized = true;
		}

		// ディバイダーの領域を更新
		private void OnSplitterUpdate(object sender, SizeChangedEventArgs e) {
			WTEditorConfig.Instance.SizeManager.SplitterUpdate(KBSplitter);
		}
		/// <summary>
		/// Returns false on Cancel or a failed save; No drops the edits. When the page closes and
		/// this call did not save, Name and Author go back to their loaded values and IsLoaded is
		/// cleared, even when nothing was modified.
		/// </summary>
		private bool SaveIfModified(bool newfile) {
			// ret stays true for No and for an unmodified page. It becomes false only for Cancel
			// or a failed save.
			bool ret = true;
			bool saved = false;
			if (Modified) {
				MessageBoxResult result = MessageBox.Show(rm.Instance.GetString("SaveConfirm"), rm.Instance.GetString("Title") , MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (result == MessageBoxResult.Cancel) {
					ret = false;
				} else if (result == MessageBoxResult.Yes) {
					// 保存する場合
					if (Save(newfile)) {
						saved = true;
					} else {
						ret = false;
					}
				}
			}
			// Only Name and Author are put back; other edited fields are not restored here.
			if (ret && !saved && _orgInputKeyboard != null) {
				InputKeyboard.IsLoaded = false;
				InputKeyboard.Name = _orgInputKeyboard.Name;
				InputKeyboard.Author = _orgInputKeyboard.Author;
				_orgInputKeyboard = null;
			}
			return ret;
		}
		private bool Load() {
			try {
				// Load errors are shown in a message box and reported as false rather than thrown,
				// and Init does not look at the result.
				kf.LoadContent(InputKeyboard);

				// 変更前の状態を保持させておく
				_orgInputKeyboard = new kl();
				_orgInputKeyboard.Name = InputKeyboard.Name;
				_orgInputKeyboard.Author = InputKeyboard.Author;

				return true;
			} catch (System.Exception e) {
				MessageBox.Show(e.Message);
				return false;
			}
		}

		/*
		 * メニュー処理
		 */
		private com.garvilin.Common.UI.DelegateCommand _saveCommand;
		public com.garvilin.Common.UI.DelegateCommand SaveCommand {
			get {
				if (_saveCommand == null) {
					// Created on first access and registered in _commands; a command that is never
					// read is never refreshed by UpdateMenu.
					_saveCommand = new com.garvilin.Common.UI.DelegateCommand(ExecuteSave, CanExecuteSave) {
						Name = rm.Instance.GetString("Save")
					};
					_commands.Add(_saveCommand);
				}
				return _saveCommand;
			}
		}
		private void ExecuteSave(object parameter) {
			// Checked again here because the command can be invoked while its enabled state is out
			// of date.
			if (!CanExecuteSave(null)) {
				return;
			}
			Save(false);
		}
		public bool CanExecuteSave(object parameter) {
			// Overwrite save also needs unsaved edits, while Save As only needs valid fields.
			return CheckSave(true);
		}
		private com.garvilin.Common.UI.DelegateCommand _saveAsCommand;
		public com.garvilin.Common.UI.DelegateCommand SaveAsCommand {
			get {
				if (_saveAsCommand == null) {
					_saveAsCommand = new com.garvilin.Common.UI.DelegateCommand(ExecuteSaveAs, CanExecuteSaveAs) {
						Name = rm.Instance.GetString("SaveAs")
					};
					_commands.Add(_saveAsCommand);
				}
				return _saveAsCommand;
			}
		}
		private void ExecuteSaveAs(object parameter) {
			if (!CanExecuteSaveAs(null)) {
				return;
			}
			Save(true);
		}
		public bool CanExecuteSaveAs(object parameter) {
			return CheckSave(false);
		}

		/// <summary>
		/// Checks run in order and the first failure sets Error to its message. For example, an
		/// empty name reports ErrorName even when the author is also empty. An unmodified page
		/// asked to overwrite clears Error and returns false.
		/// </summary>
		private bool CheckSave(bool overwrite) {
			if (overwrite && !Modified) {
				Error = "";
				return false;
			}
			if (InputKeyboard.Name.Equals(string.Empty)) {
				Error = rm.Instance.GetString("ErrorName");
				return false;
			}
			// Colons are rejected in both the name and the author.
			if (InputKeyboard.Name.Contains(':')) {
				Error = rm.Instance.GetString("ErrorNameChar");
				return false;
			}
			if (InputKeyboard.Author.Equals(string.Empty)) {
				Error = rm.Instance.GetString("ErrorAuthor");
				return false;
			}
			// Version is read from the text box rather than from InputKeyboard.
			if (_inputKeyboardVersion.Text == "") {
				Error = rm.Instance.GetString("ErrorVersion");
				return false;
			}
			if (InputKeyboard.Author.Contains(':')) {
				Error = rm.Instance.GetString("ErrorAuthorChar");
				return false;
			}

			Error = "";
			return true;
		}
		private bool Save(bool newfile) {
			string filename = "";
			// A dialog is shown for Save As and for a keyboard that has never been saved.
			// Cancelling or closing the dialog returns false without writing.
			if (newfile || InputKeyboard.Path == null) {
				SaveFileDialog sfd = new SaveFileDialog {
					Filter = rm.Instance.GetString("KBFileFilter"),
					InitialDirectory = System.IO.Path.Combine(
						pm.GetWritePath(), rm.Instance.GetString("FolderInputKeyboard"))
				};
				if (InputKeyboard.Path != null) {
					// Pre-fills the current file name so that Save As starts from it.
					sfd.FileName = System.IO.Path.GetFileName(InputKeyboard.Path);
				}
				System.Nullable<bool> result = sfd.ShowDialog();
				if (!result.HasValue) {
					return false;
				}
				if (!result.Value) {
					return false;
				}
				filename = sfd.FileName;
			} else {
				try {
					// A path without an extension gets the configured keyboard extension appended,
					// and InputKeyboard.Path is updated to match.
					if (System.IO.Path.GetExtension(InputKeyboard.Path).Equals(string.Empty)) {
						InputKeyboard.Path += "." + rm.Instance.GetString("InputKeyboardExt");
					}
					filename = InputKeyboard.Path;
				} catch (Exception) {
					MessageBox.Show(rm.Instance.GetString("ErrorInputKeyboardSave"));
					return false;
				}
			}

			// ファイルの保存を実施
			try {
				// If the author name has a known public key, saving is refused unless the local
				// key matches it. A file under a known author's name is therefore written only
				// with that author's key.
				com.garvilin.Common.Security.Signature sig = com.garvilin.Common.Security.KnownSignature.GetPublicKey(_inputKeyboard.Author);
				if (sig != null && com.garvilin.Common.Security.KeyManager.Instance.SignatureInfo.ExtractPublicKey() != sig.ExtractPublicKey()) {
					throw new Exception(rm.Instance.GetString("ErrorSignature"));
				}
				// The data goes to filename.tmp first. An exception before the old file is deleted
				// leaves the existing target untouched.
				com.garvilin.Common.IO.File f = com.garvilin.Common.IO.File.Create(filename + ".tmp");
				var writer = new com.garvilin.WeatherTyping.model.input.InputKeyboardLocalWriter(f);
				// The key manager's name is set to the author before its signature info is passed
				// to the writer.
				com.garvilin.Common.Security.KeyManager.Instance.Name = _inputKeyboard.Author;
				writer.Write(_inputKeyboard, com.garvilin.Common.Security.KeyManager.Instance.SignatureInfo);
				com.garvilin.Common.IO.File f2 = new com.garvilin.Common.IO.File(filename);
				if (f2.IsExist()) {
					f2.Delete();
				}
				f.Rename(filename);
				SetContentModified(false);
				SetKeyboardModified(false);
				UpdateMenu();
				// Every open tab is told to refresh after the file changes on disk.
				PageMain.Instance().Update();
				// The path is assigned only after success, so a failed Save As keeps the old path,
				// and later overwrite saves go to the new file.
				InputKeyboard.Path = filename;
				// Undo history is cleared, so undo cannot step back past the saved state.
				_keyboard.ClearUndo();
				return true;
			} catch (System.Exception e) {
				MessageBox.Show(e.Message);
				return false;
			}
		}
		private void UpdateMenu() {
			foreach (com.garvilin.Common.UI.DelegateCommand dc in _commands) {
				dc.RaiseCanExecuteChanged();
			}
		}
		private void OnChangeText(object sender, TextChangedEventArgs e) {
			// Any text box change marks the content modified; OnLoaded clears this once, after the
			// first load.
			SetContentModified(true);
			UpdateMenu();
		}
		private com.garvilin.Common.UI.DelegateCommand _undoCommand;
		public com.garvilin.Common.UI.DelegateCommand UndoCommand {
			get {
				if (_undoCommand == null) {
					_undoCommand = new com.garvilin.Common.UI.DelegateCommand(ExecuteUndo, CanExecuteUndo);
					_commands.Add(_undoCommand);
				}
				return _undoCommand;
			}
		}
		private void ExecuteUndo(object parameter) {
			// Undo and redo forward to the keyboard control's own commands, which hold the
			// history.
			_keyboard.UndoCommand.Execute(null);
		}
		public bool CanExecuteUndo(object parameter) {
			return _keyboard.UndoCommand.CanExecute(null);
		}
		private com.garvilin.Common.UI.DelegateCommand _redoCommand;
		public com.garvilin.Common.UI.DelegateCommand RedoCommand {
			get {
				if (_redoCommand == null) {
					_redoCommand = new com.garvilin.Common.UI.DelegateCommand(ExecuteRedo, CanExecuteRedo);
					_commands.Add(_redoCommand);
				}
				return _redoCommand;
			}
		}
		private void ExecuteRedo(object parameter) {
			_keyboard.RedoCommand.Execute(null);
		}
		public bool CanExecuteRedo(object parameter) {
			return _keyboard.RedoCommand.CanExecute(null);
		}
	}
}
