/*
 * Provides a WPF editor page for a word source made of parts, where each part is a list of words
 * with Kanji and Hira text. Init either prepares a new source with one empty part or loads an
 * existing file through WordSourceFactory and keeps a snapshot of its metadata in _orgWord. Word
 * edits go through AddWords, DeleteWords and EditWord, which set Modified and, when asked, push an
 * EditInfo onto _undoInfo; undo and redo replay those records in reverse or forward. Save checks
 * the source with CheckSave, offers to remove duplicates, checks the author's known signature, and
 * writes to a temporary file before replacing the target. Commands are created lazily and
 * registered in _commands so UpdateMenu can refresh their enabled state together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using com.garvilin.Common;
using com.garvilin.Common.UI;
using com.garvilin.Common.IO;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.Common.Util;
using com.garvilin.WeatherTyping.model.word;
using com.garvilin.WeatherTyping.model.word.Words;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
	public partial class PageWordEdit : PageContent
	{
		/// <summary>
		/// Command getters add their command to this list, and UpdateMenu raises CanExecuteChanged
		/// on each entry it holds.
		/// </summary>
		private List<DelegateCommand> _commands = new List<DelegateCommand>();

		private bool _modified = false;
		/// <summary>
		/// Builds the tab title from the source name, adding " *" while unsaved, so "Animals"
		/// becomes "Animals *"; a null WordSource gives an empty title.
		/// </summary>
		public string TabName
		{
			get
			{
				string title = (WordSource != null? WordSource.Name: "");
				if (Modified)
				{
					title += " *";
				}
				return title;
			}
		}
		/// <summary>
		/// Only this page can set the flag, and every set also rewrites the tab header so the dirty
		/// marker follows it.
		/// </summary>
		public bool Modified {
			get { return _modified; }
			private set {
				_modified = value;
				ChangeProperty("Modified");
				if (_tab != null)
				{
					_tab.Header = TabName;
				}
			}
		}
		private WordSourceLocal _wordSource = new WordSourceLocal();
		/// <summary>
		/// Parts and Words are both read from the source, so replacing it raises change notices for
		/// all three properties.
		/// </summary>
		public WordSourceLocal WordSource {
			get { return _wordSource; }
			set {
				_wordSource = value;
				ChangeProperty("WordSource");
				ChangeProperty("Parts");
				ChangeProperty("Words");
			}
		}
		/// <summary>
		/// -1 means no part is chosen yet, and Words then returns an empty collection.
		/// </summary>
		private int _currentPart = -1;
		/// <summary>
		/// Words depends on this index, so its change notice is raised as well.
		/// </summary>
		private int CurrentPart {
			get { return _currentPart; }
			set {
				_currentPart = value;
				ChangeProperty("CurrentPart");
				ChangeProperty("Words");
			}
		}
		/// <summary>
		/// Returns the source's own collection, so adding, removing or moving parts here changes
		/// the source itself; with a null source a new empty collection is returned and changes to
		/// it are not kept.
		/// </summary>
		public ObservableCollection<ObservableCollection<ISmartListItem>> Parts
		{
			get
			{
				if(_wordSource != null) {
					return _wordSource.Words;
				}
				return new ObservableCollection<ObservableCollection<ISmartListItem>>();
			}
		}
		/// <summary>
		/// Guards the index against the current part count: with two parts and CurrentPart 2 the
		/// check fails and a new, unbound empty collection is returned.
		/// </summary>
		public ObservableCollection<ISmartListItem> Words
		{
			get
			{
				if (CurrentPart >= 0 && Parts != null && Parts.Count() > CurrentPart)
				{
					return Parts[CurrentPart];
				}
				return new ObservableCollection<ISmartListItem>();
			}
		}
		/// <summary>
		/// One undoable word step: Part is the part index when it was recorded, Words holds the
		/// same Word instances that were changed, and the Old/New pairs are used only for edits,
		/// with the pair of the field not edited left null.
		/// </summary>
		private class EditInfo
		{
			public EditKind Kind { get; set; }
			public int Part { get; set; }
			public List<Word> Words { get; set; }
			public string OldKanji { get; set; }
			public string NewKanji { get; set; }
			public string OldHira { get; set; }
			public string NewHira { get; set; }
		}
		private enum EditKind { EditWordAdd, EditWordEdit, EditWordDelete }
		/// <summary>
		/// Undo reads Top then Pops, and redo Repushes then reads Top. Part reordering and deletion
		/// clear it because the stored Part indexes would no longer name the same parts.
		/// </summary>
		private HistoryStack<EditInfo> _undoInfo = new HistoryStack<EditInfo>();

		public PageWordEdit()
		{
			InitializeComponent();
			// The page binds to its own properties and commands.
			DataContext = this;
		}

		/// <summary>
		/// InitUI runs before the new-or-load branch; its ExecuteAddPart call adds a part and sets
		/// Modified, which the branches below and OnLoaded then deal with.
		/// </summary>
		public override void Init()
		{
			_orgWord = null;
			Operations.Add(SaveCommand);
			Operations.Add(SaveAsCommand);
			Operations.Add(_parent.PreferenceCommand);
			InitializeComponent();
			WTEditorConfig.Instance.SizeManager.SplitterInit(WordSplitter);
			DataContext = this;
			InitUI();
			_tab.Header = TabName;

			// A source with no path is treated as new: the part added during InitUI is cleared and
			// replaced by a single empty part, and default metadata comes from resources and the
			// current UI culture.
			if (WordSource == null || WordSource.Path == null)
			{
				Parts.Clear();
				Parts.Add(new ObservableCollection<ISmartListItem>());
				_partList.SelectedIndex = 0;
				_wordSource.Name = ResourceManager.Instance.GetString("WordNew");
				_wordSource.Author = "";
				_wordSource.Language = CultureInfo.CurrentUICulture.Name;
				UpdateMenu();
			}
			else
			{
				// Load's result is not checked, so a failed load leaves the page open with
				// whatever the source holds.
				Load();
			}
		}
		public override System.Threading.Tasks.Task<bool> End()
		{
			// Returning false tells the caller not to close, which happens on Cancel or when the
			// requested save fails.
			if (!SaveIfModified(false))
			{
				return System.Threading.Tasks.Task.FromResult(false);
			}
			return System.Threading.Tasks.Task.FromResult(true);
		}
		public override bool IsOpen(PageContent page)
		{
			// Pages match when their source paths are equal under ordinal string comparison.
			PageWordEdit other = page as PageWordEdit;
			if (other != null && other.WordSource.Path == WordSource.Path)
			{
				return true;
			}
			return false;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Only the first Loaded event runs; it clears the Modified flag that setup steps such
			// as ExecuteAddPart raised.
			if (_initialized) { return; }

			Modified = false;

			_initialized = true;
		}

		// 初期化
		private void InitUI()
		{
			// 漢字と読みの列情報
			ObservableCollection<SmartListView.ColumnInfo> columns = new ObservableCollection<SmartListView.ColumnInfo>() {
				new SmartListView.ColumnInfo(){
					// Both columns cap input at 50 characters, and their PropertyName values are
					// the same strings OnEdit compares against.
					type = SmartListView.ColumnType.Text,
					PropertyName = "Kanji",
					HeaderName = ResourceManager.Instance.GetString("WordHeaderKanji"),
					HeaderStyle = Application.Current.FindResource("HeaderStyle") as Style,
					ContentStyle = Application.Current.FindResource("EditItemStyle") as Style,
					MaxLength = 50,
				},
				new SmartListView.ColumnInfo(){
					type = SmartListView.ColumnType.Text,
					PropertyName = "Hira",
					HeaderName = ResourceManager.Instance.GetString("WordHeaderHira"),
					HeaderStyle = Application.Current.FindResource("HeaderStyle") as Style,
					ContentStyle = Application.Current.FindResource("EditItemStyle") as Style,
					MaxLength = 50,
				},
			};

			// 単語一覧
			_wordList.Init(columns);
			// InitList applies saved column sizes and sets _initList, and UpdateList stores sizes
			// only after that, so the defaults cannot overwrite saved sizes first.
			_wordList.InitCallback += InitList;
			_wordList.UpdateCallback += UpdateList;

			// Gives the view one part to show before the first InitSource; this marks the page
			// modified.
			ExecuteAddPart(null);
			CurrentPart = 0;
			_wordList.InitSource();
		}

		private void InitList(SmartListView view)
		{
			// サイズ設定の設定読み込み
			WTEditorConfig.Instance.SizeManager.ColumnInit(view);
			_initList = true;
		}
		bool _initList = false;
		// サイズ設定の現状を保存
		private void UpdateList(SmartListView view)
		{
			// Skipped until InitList has run once.
			if (_initList) {
				WTEditorConfig.Instance.SizeManager.ColumnUpdate(view);
			}
		}

		private void OnSplitterUpdate(object sender, SizeChangedEventArgs e)
		{
			// Every splitter size change stores the new size in the shared config.
			WTEditorConfig.Instance.SizeManager.SplitterUpdate(WordSplitter);
		}

		// 変更があったら保存依頼
		private bool SaveIfModified(bool newfile)
		{
			// Returns false when the caller should stop: the user chose Cancel, or chose Yes and
			// the save failed. No, a successful save, or no changes at all return true.
			bool result = true;
			// 変更されてたら保存するかどうか聞く
			bool saved = false;
			if (Modified)
			{
				MessageBoxResult r = MessageBox.Show(ResourceManager.Instance.GetString("SaveConfirm"),
					ResourceManager.Instance.GetString("Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (r != MessageBoxResult.Cancel)
				{
					if (r == MessageBoxResult.Yes)
					{
						if (Save(newfile))
						{
							saved = true;
						}
						else
						{
							result = false;
						}
					}
				}
				else
				{
					result = false;
				}
			}
			// 未保存のデータは捨てる (only when the page closes; Cancel or a failed save keeps it)
			if (result && !saved && _orgWord != null)
			{
				WordSource.Name = _orgWord.Name;
				WordSource.Author = _orgWord.Author;
				WordSource.Language = _orgWord.Language;
				WordSource.Memo = _orgWord.Memo;
				WordSource.Signature = _orgWord.Signature;
				WordSource.Words = new ObservableCollection<ObservableCollection<ISmartListItem>>();
				_orgWord = null;
			}
			return result;
		}

		// 新規作成以外で開いたとき用
		protected WordSource _orgWord = null;

		bool _initialized = false;

		/// <summary>
		/// The factory fills the existing WordSource from its Path; any exception is shown to the
		/// user and gives false.
		/// </summary>
		private bool Load()
		{
			try
			{
				_wordList.InitSearch();
				WordSourceFactory factory = new WordSourceFactory();
				factory.CreateWordSource(WordSource.Path, false, WordSource);
				CurrentPart = 0;
				_wordList.InitSource();
				// A file with no parts gets one empty part so there is always a part to edit.
				if (Parts.Count > 0)
				{
					_partList.SelectedIndex = 0;
				}
				else
				{
					ExecuteAddPart(null);
				}
				// The snapshot is taken after loading so it matches the file's metadata.
				_orgWord = new WordSourceLocal();
				_orgWord.Name = WordSource.Name;
				_orgWord.Author = WordSource.Author;
				_orgWord.Language = WordSource.Language;
				_orgWord.Memo = WordSource.Memo;
				_orgWord.Signature = WordSource.Signature;
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		private DelegateCommand _saveCommand = null;
		/// <summary>
		/// Built on first read; CheckSave(true) keeps it disabled while nothing is modified.
		/// </summary>
		public DelegateCommand SaveCommand
		{
			get
			{
				if (_saveCommand == null)
				{
					_saveCommand = new DelegateCommand(ExecuteSave, CanExecuteSave);
					_saveCommand.Name = ResourceManager.Instance.GetString("Save");
					_commands.Add(_saveCommand);
				}
				return _saveCommand;
			}
		}
		private void ExecuteSave(Object parameter)
		{
			// Checked again because Execute can be reached without going through CanExecute first.
			if (!CanExecuteSave(null)) { return; }
			Save(false);
		}
		public bool CanExecuteSave(Object parameter)
		{
			// CheckSave also sets Error, so querying the command updates the shown error text.
			return CheckSave(true);
		}

		private DelegateCommand _saveAsCommand = null;
		public DelegateCommand SaveAsCommand
		{
			get
			{
				if (_saveAsCommand == null)
				{
					_saveAsCommand = new DelegateCommand(ExecuteSaveAs, CanExecuteSaveAs);
					_saveAsCommand.Name = ResourceManager.Instance.GetString("SaveAs");
					_commands.Add(_saveAsCommand);
				}
				return _saveAsCommand;
			}
		}
		private void ExecuteSaveAs(Object parameter)
		{
			if (!CanExecuteSaveAs(null)) { return; }
			Save(true);
		}
		public bool CanExecuteSaveAs(Object parameter)
		{
			// Save As skips the Modified check but applies every other rule.
			return CheckSave(false);
		}

		/// <summary>
		/// The checks run in order, and the first failure sets Error and returns false; for
		/// example, Name "A:B" fails with ErrorNameChar before the author is looked at. When an
		/// overwrite is not needed, Error is emptied, since that case is not an error.
		/// </summary>
		private bool CheckSave(bool overwrite)
		{
			if (overwrite && !Modified)
			{
				Error = "";
				return false;
			}
			if (WordSource.Name.Equals(String.Empty))
			{
				Error = ResourceManager.Instance.GetString("ErrorName");
				return false;
			}
			else if (WordSource.Name.Contains(':'))
			{
				Error = ResourceManager.Instance.GetString("ErrorNameChar");
				return false;
			}
			if (WordSource.Author.Equals(String.Empty))
			{
				Error = ResourceManager.Instance.GetString("ErrorAuthor");
				return false;
			}
			else if (WordSource.Author.Contains(':'))
			{
				Error = ResourceManager.Instance.GetString("ErrorAuthorChar");
				return false;
			}
			if (WordSource.Language.Equals(String.Empty))
			{
				Error = ResourceManager.Instance.GetString("ErrorLanguage");
				return false;
			}
			// Every part needs at least one word, and every word needs both Kanji and Hira
			// non-empty.
			foreach (ObservableCollection<ISmartListItem> part in Parts)
			{
				if (part.Count == 0)
				{
					Error = ResourceManager.Instance.GetString("ErrorNoWord");
					return false;
				}
				foreach (ISmartListItem item in part)
				{
					if ((item as Word).Hira.Count() == 0 || (item as Word).Kanji.Count() == 0)
					{
						Error = ResourceManager.Instance.GetString("ErrorEmptyWord");
						return false;
					}
				}
			}
			Error = "";
			return true;
		}

		// 保存
		private bool Save(bool newfile)
		{
			// パスチェック
			string path = "";
			// A new file or Save As asks for a path, and cancelling the dialog returns false with
			// nothing changed.
			if (newfile || WordSource.Path == null)
			{
				// 新規 or 名前を付けて保存
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = ResourceManager.Instance.GetString("WordFileFilter");
				dialog.InitialDirectory = System.IO.Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderWord"));
				if (WordSource.Path != null)
				{
					dialog.FileName = System.IO.Path.GetFileName(WordSource.Path);
				}
				bool? result = dialog.ShowDialog();
				if (result == false || result == null) { return false; }
				path = dialog.FileName;
			}
			else
			{
				try
				{
					// A path without an extension gets WordExt appended, and the stored source
					// path is updated too.
					if (System.IO.Path.GetExtension(WordSource.Path).Equals(String.Empty))
					{
						WordSource.Path += "." + ResourceManager.Instance.GetString("WordExt");
					}
					path = WordSource.Path;
				}
				catch (Exception)
				{
					MessageBox.Show(ResourceManager.Instance.GetString("ErrorWordSave"));
					return false;
				}
			}

			// 重複してたら重複を削る
			bool isduplicate = false;
			var dic = new Dictionary<ObservableCollection<ISmartListItem>, IEnumerable<Word>>();
			foreach (ObservableCollection<ISmartListItem> part in Parts)
			{
				// ToList takes a snapshot now, so the lazy Distinct still yields this part's
				// unique words after part.Clear below; equality comes from WordSelector.
				var distinct = part.ToList().Cast<Word>().Distinct(new WordSelector());
				dic.Add(part, distinct);
				if (part.Count() != distinct.Count())
				{
					isduplicate = true;
				}
			}
			// Yes replaces each part with its unique words, No saves the duplicates as they are,
			// and Cancel stops the save. The replacement is not recorded for undo.
			if (isduplicate)
			{
				MessageBoxResult r = MessageBox.Show(ResourceManager.Instance.GetString("WordDuplicate"),
					ResourceManager.Instance.GetString("Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (r != MessageBoxResult.Cancel)
				{
					if (r == MessageBoxResult.Yes)
					{
						foreach (ObservableCollection<ISmartListItem> part in Parts)
						{
							part.Clear();
							foreach (Word word in dic[part])
							{
								part.Add(word);
							}
						}
						UpdateMenu();
					}
				}
				else
				{
					return false;
				}
			}

			try
			{
				// When the author has a known signature, the local key's public key must match it;
				// otherwise the thrown message is shown and nothing is written.
				Signature sign = KnownSignature.GetPublicKey(_wordSource.Author);
				if (sign != null && KeyManager.Instance.SignatureInfo.ExtractPublicKey() != sign.ExtractPublicKey()) { throw new Exception(ResourceManager.Instance.GetString("ErrorSignature")); }

				// データの書き出し
				File file = File.Create(path + ".tmp");
				WordSourceLocalWriterV2File writer = new WordSourceLocalWriterV2File(file);
				// The key manager's name is set to the author before signing, so the written
				// signature carries that name.
				KeyManager.Instance.Name = _wordSource.Author;
				writer.Write(_wordSource, KeyManager.Instance.SignatureInfo);

				File old = new File(path);
				if (old.IsExist())
				{
					old.Delete();
				}
				file.Rename(path);

				// Undo history is cleared and Modified reset once the old file is replaced; if the
				// delete or rename above throws, the page still reads as modified.
				ClearUndo();
				Modified = false;

				// The path is updated after the write, so later plain saves go to the Save As
				// target.
				PageMain.Instance().Update();
				WordSource.Path = path;
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
		}

		// 部分追加
		private DelegateCommand _addPartCommand = null;
		public DelegateCommand AddPartCommand
		{
			get
			{
				if (_addPartCommand == null)
				{
					_addPartCommand = new DelegateCommand(ExecuteAddPart, null);
				}
				_commands.Add(_addPartCommand);
				return _addPartCommand;
			}
		}
		/// <summary>
		/// Appends an empty part, marks the page modified and selects the new last part.
		/// </summary>
		private void ExecuteAddPart(Object parameter)
		{
			Parts.Add(new ObservableCollection<ISmartListItem>());
			Modified = true;
			_partList.SelectedIndex = Parts.Count - 1;
			UpdateMenu();
		}

		// 部分削除
		private DelegateCommand _deletePartCommand = null;
		public DelegateCommand DeletePartCommand
		{
			get
			{
				if (_deletePartCommand == null)
				{
					_deletePartCommand = new DelegateCommand(ExecuteDeletePart, CanExecuteDeletePart);
				}
				_commands.Add(_deletePartCommand);
				return _deletePartCommand;
			}
		}
		/// <summary>
		/// Keeps every part that is not selected and assigns the result as a new collection. Undo
		/// history is cleared because the stored part indexes change.
		/// </summary>
		private void ExecuteDeletePart(Object parameter)
		{
			if (!CanExecuteDeletePart(null)) { return; }
			MessageBoxResult r = MessageBox.Show(ResourceManager.Instance.GetString("WordDeletePartMessage"),
				ResourceManager.Instance.GetString("Title"), MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (r == MessageBoxResult.No) { return; }

			var parts = new ObservableCollection<ObservableCollection<ISmartListItem>>();
			foreach (ObservableCollection<ISmartListItem> part in _wordSource.Words)
			{
				if (!_partList.SelectedItems.Contains(part))
				{
					parts.Add(part);
				}
			}
			_wordSource.Words = parts;
			ChangeProperty("Parts");
			Modified = true;
			ClearUndo();
			UpdateMenu();
		}
		public bool CanExecuteDeletePart(Object parameter)
		{
			// At least two parts must exist and one must be selected.
			if (Parts.Count <= 1) { return false; }
			if (_partList.SelectedItems.Count == 0) { return false; }
			return true;
		}

		// 部分を前へ
		private DelegateCommand _upPartCommand = null;
		public DelegateCommand UpPartCommand
		{
			get
			{
				if (_upPartCommand == null)
				{
					_upPartCommand = new DelegateCommand(ExecuteUpPart, CanExecuteUpPart);
				}
				_commands.Add(_upPartCommand);
				return _upPartCommand;
			}
		}
		/// <summary>
		/// With part 2 selected, Move puts it at index 1. The order is then copied into a new
		/// collection and assigned back, and Parts is raised, so bindings receive a new collection
		/// instance.
		/// </summary>
		private void ExecuteUpPart(Object parameter)
		{
			if (!CanExecuteUpPart(null)) { return; }
			int partindex = _partList.SelectedIndex;
			Parts.Move(partindex, partindex - 1);
			var parts = new ObservableCollection<ObservableCollection<ISmartListItem>>();
			foreach (ObservableCollection<ISmartListItem> part in _wordSource.Words)
			{
				parts.Add(part);
			}
			_wordSource.Words = parts;
			Modified = true;
			ChangeProperty("Parts");
			// The selection moves with the item, so its index becomes the new current part.
			CurrentPart = _partList.SelectedIndex;
			ClearUndo();
			UpdateMenu();
		}
		public bool CanExecuteUpPart(Object parameter)
		{
			if (Parts.Count <= 1) { return false; }
			// Exactly one selected part, not already first.
			if (_partList.SelectedItems.Count != 1) { return false; }
			if (_partList.SelectedIndex == 0) { return false; }
			return true;
		}

		// 部分を後へ
		private DelegateCommand _downPartCommand = null;
		public DelegateCommand DownPartCommand
		{
			get
			{
				if (_downPartCommand == null)
				{
					_downPartCommand = new DelegateCommand(ExecuteDownPart, CanExecuteDownPart);
				}
				_commands.Add(_downPartCommand);
				return _downPartCommand;
			}
		}
		private void ExecuteDownPart(Object parameter)
		{
			if (!CanExecuteDownPart(null)) { return; }
			int partindex = _partList.SelectedIndex;
			Parts.Move(partindex, partindex + 1);
			var parts = new ObservableCollection<ObservableCollection<ISmartListItem>>();
			foreach (ObservableCollection<ISmartListItem> part in _wordSource.Words)
			{
				parts.Add(part);
			}
			_wordSource.Words = parts;
			Modified = true;
			ChangeProperty("Parts");
			CurrentPart = _partList.SelectedIndex;
			ClearUndo();
			UpdateMenu();
		}
		public bool CanExecuteDownPart(Object parameter)
		{
			if (Parts.Count <= 1) { return false; }
			if (_partList.SelectedItems.Count != 1) { return false; }
			// Exactly one selected part, not already last.
			if (_partList.SelectedIndex == Parts.Count() - 1) { return false; }
			return true;
		}

		// 単語追加
		private DelegateCommand _addWordCommand = null;
		public DelegateCommand AddWordCommand
		{
			get
			{
				if (_addWordCommand == null)
				{
					_addWordCommand = new DelegateCommand(ExecuteAddWord, CanExecuteAddWord);
				}
				_commands.Add(_addWordCommand);
				return _addWordCommand;
			}
		}
		public bool CanExecuteAddWord(Object parameter)
		{
			// New and pasted words go into the current part, so a part must be selected.
			if (Parts.Count == 0) { return false; }
			if (_partList.SelectedItems.Count == 0) { return false; }
			return true;
		}
		private void ExecuteAddWord(Object parameter)
		{
			if (!CanExecuteAddWord(null)) { return; }
			// Adds a blank word as an undoable step; AddWords has selected it, so EditCurrent
			// opens it for editing.
			AddWords(CurrentPart, new List<Word>() { new Word() }, true);
			EditWordCommand.Execute(null);
		}

		/// <summary>
		/// Clears any search so the added words are visible, appends them to the given part, and
		/// selects and scrolls to them. The undo record uses CurrentPart, which equals part on
		/// every call that pushes.
		/// </summary>
		private void AddWords(int part, IEnumerable<Word> words, bool pushundo)
		{
			_wordList.InitSearch();
			foreach (Word word in words)
			{
				Parts[part].Add(word);
			}

			_wordList.SelectWithScroll(words);
			Modified = true;

			if (pushundo)
			{
				// ToList keeps the same Word instances, so undo removes exactly the objects added
				// here.
				_undoInfo.Push(new EditInfo { Part = CurrentPart, Kind = EditKind.EditWordAdd,
					Words = words.ToList() });
			}
			UpdateMenu();
		}

		// 単語削除
		private DelegateCommand _deleteWordCommand = null;
		public DelegateCommand DeleteWordCommand
		{
			get
			{
				if (_deleteWordCommand == null)
				{
					_deleteWordCommand = new DelegateCommand(ExecuteDeleteWord, CanExecuteDeleteWord);
				}
				_commands.Add(_deleteWordCommand);
				return _deleteWordCommand;
			}
		}
		private void ExecuteDeleteWord(Object parameter)
		{
			if (!CanExecuteDeleteWord(null)) { return; }

			List<Word> words = new List<Word>();
			// Only Word items are collected; other selected objects are skipped.
			foreach (Object item in _wordList.SelectedItems)
			{
				Word word = item as Word;
				if (word != null)
				{
					words.Add(word);
				}
			}

			DeleteWords(CurrentPart, words, true);
		}
		public bool CanExecuteDeleteWord(Object parameter)
		{
			if (_wordList.SelectedItems.Count == 0) { return false; }
			return true;
		}
		
		// 指定の単語を削除
		private void DeleteWords(int part, IEnumerable<Word> words, bool pushundo)
		{
			// Before removal, the row after the last given word is selected, so with rows A, B, C,
			// D and B, C deleted, D ends up selected. ContainerFromItem needs a realized row,
			// which is why undo and redo call UpdateLayout first.
			var last = _wordList.View.ItemContainerGenerator.ContainerFromItem(words.Last());
			int lastindex = _wordList.View.ItemContainerGenerator.IndexFromContainer(last);
			if (lastindex < _wordList.Items.Count() - 1)
			{
				lastindex++;
				last = _wordList.View.ItemContainerGenerator.ContainerFromIndex(lastindex);
				Word next = _wordList.View.ItemContainerGenerator.ItemFromContainer(last) as Word;
				_wordList.ChangeSelect(next);
			}

			foreach (Word item in words)
			{
				Parts[part].Remove(item);
			}

			// If nothing is left selected, for example after deleting the last rows, the last
			// remaining row is selected.
			if (_wordList.SelectedItems.Count == 0 && _wordList.Items.Count() > 0)
			{
				last = _wordList.View.ItemContainerGenerator.ContainerFromIndex(_wordList.Items.Count() - 1);
				Word next = _wordList.View.ItemContainerGenerator.ItemFromContainer(last) as Word;
				_wordList.ChangeSelect(next);
			}

			Modified = true;

			if (pushundo)
			{
				_undoInfo.Push(new EditInfo
				{
					Part = CurrentPart,
					Kind = EditKind.EditWordDelete,
					Words = words.ToList()
				});
			}

			UpdateMenu();
		}

		// 単語コピー
		private DelegateCommand _copyWordCommand = null;
		public DelegateCommand CopyWordCommand
		{
			get
			{
				if (_copyWordCommand == null)
				{
					_copyWordCommand = new DelegateCommand(ExecuteCopyWord, CanExecuteCopyWord);
				}
				_commands.Add(_copyWordCommand);
				return _copyWordCommand;
			}
		}
		private void ExecuteCopyWord(Object parameter)
		{
			if (!CanExecuteCopyWord(null)) { return; }
			if (_wordList.SelectedItems.Count > 0)
			{
				// Each word becomes its Kanji line and Hira line, each ending in a newline, so two
				// words give four lines in the text paste reads.
				Clipboard.SetText(
					string.Join(String.Empty, _wordList.SelectedItems.Cast<Word>().Select(word => word.Kanji + Environment.NewLine + word.Hira + Environment.NewLine))
					, TextDataFormat.UnicodeText);
			}
		}
		public bool CanExecuteCopyWord(Object parameter)
		{
			if (_wordList.SelectedItems.Count == 0) { return false; }
			return true;
		}

		// 単語切り取り
		private DelegateCommand _cutWordCommand = null;
		public DelegateCommand CutWordCommand
		{
			get
			{
				if (_cutWordCommand == null)
				{
					_cutWordCommand = new DelegateCommand(ExecuteCutWord, CanExecuteCutWord);
				}
				_commands.Add(_cutWordCommand);
				return _cutWordCommand;
			}
		}
		private void ExecuteCutWord(Object parameter)
		{
			if (!CanExecuteCutWord(null)) { return; }
			// Copy runs first, while the selection still holds the words; only the deletion goes
			// into undo history.
			ExecuteCopyWord(null);
			ExecuteDeleteWord(null);
		}
		public bool CanExecuteCutWord(Object parameter)
		{
			if (_wordList.SelectedItems.Count == 0) { return false; }
			return true;
		}

		// 単語貼り付け
		private DelegateCommand _pasteWordCommand = null;
		public DelegateCommand PasteWordCommand
		{
			get
			{
				if (_pasteWordCommand == null)
				{
					_pasteWordCommand = new DelegateCommand(ExecutePasteWord, CanExecutePasteWord);
				}
				_commands.Add(_pasteWordCommand);
				return _pasteWordCommand;
			}
		}
		private void ExecutePasteWord(Object parameter)
		{
			if (!CanExecutePasteWord(null)) { return; }
			if (!Clipboard.ContainsText(TextDataFormat.UnicodeText)) { return; }

			string unicode = Clipboard.GetText();
			// Each match needs a Kanji line and a Hira line, each ended by a newline, matching the
			// format ExecuteCopyWord writes. A trailing line without its own newline is dropped,
			// and text with no match changes nothing.
			Regex regex = new Regex(@"(?<Kanji>[^\r\n]*)\r?\n(?<Hira>[^\r\n]*)\r?\n");
			IEnumerable<Word> words = regex.Matches(unicode).Select(m => new Word() { Kanji = m.Groups["Kanji"].ToString(), Hira = m.Groups["Hira"].ToString() });
			if (!words.Any()) { return; }
			// Select is lazy and would build new Word objects on each pass, and AddWords
			// enumerates its input more than once, so the List fixes one set of instances for the
			// part and the undo record.
			AddWords(CurrentPart, new List<Word>(words), true);
		}
		public bool CanExecutePasteWord(Object parameter)
		{
			if (_partList.SelectedItems.Count == 0) { return false; }
			// Any text enables the command; Execute checks specifically for Unicode text.
			if (Clipboard.ContainsText())
			{
				return true;
			}
			return false;
		}

		private void OnPartChanged(object sender, SelectionChangedEventArgs e)
		{
			// The search is cleared and CurrentPart updated before InitSource, so the list is
			// rebuilt from the newly chosen part.
			_wordList.InitSearch();
			CurrentPart = _partList.SelectedIndex;
			_wordList.InitSource();
			UpdateMenu();
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateMenu();
		}

		private void OnChangeText(object sender, TextChangedEventArgs e)
		{
			// Any bound text change marks the page modified; these changes are not recorded for
			// undo.
			Modified = true;
			UpdateMenu();
		}

		// 単語編集
		private DelegateCommand _editWordCommand = null;
		public DelegateCommand EditWordCommand
		{
			get
			{
				if (_editWordCommand == null)
				{
					_editWordCommand = new DelegateCommand(ExecuteEditWord, null);
				}
				_commands.Add(_editWordCommand);
				return _editWordCommand;
			}
		}
		private void ExecuteEditWord(Object parameter)
		{
			_wordList.EditCurrent();
		}
		/// <summary>
		/// Called after the list has already written the new value, so EditWord gets edit false and
		/// only records it; the field not named keeps its null pair, which undo and redo skip.
		/// </summary>
		private void OnEdit(ISmartListItem item, string name, string oldItem, string newItem)
		{
			if (name == "Kanji")
			{
				EditWord(CurrentPart, item as Word, oldItem, newItem, null, null, true, false);
			}
			else if (name == "Hira")
			{
				EditWord(CurrentPart, item as Word, null, null, oldItem, newItem, true, false);
			}
		}

		/// <summary>
		/// A null new value leaves that field unchanged. Only undo and redo pass edit true to write
		/// the value back.
		/// </summary>
		private void EditWord(int part, Word word, string oldKanji, string newKanji, string oldHira, string newHira, bool pushundo, bool edit)
		{
			if (edit)
			{
				if (newKanji != null) { word.Kanji = newKanji; }
				if (newHira != null)  { word.Hira  = newHira; }
			}
			_wordList.SelectWithScroll(new List<Word>() { word });

			Modified = true;

			if (pushundo)
			{
				_undoInfo.Push(new EditInfo
				{
					Part = CurrentPart,
					Kind = EditKind.EditWordEdit,
					Words = new List<Word>() { word },
					OldKanji = oldKanji,
					NewKanji = newKanji,
					OldHira = oldHira,
					NewHira = newHira
				});
			}
			UpdateMenu();
		}

		// アンドゥ
		private DelegateCommand _undoCommand = null;
		public DelegateCommand UndoCommand
		{
			get
			{
				if (_undoCommand == null)
				{
					_undoCommand = new DelegateCommand(ExecuteUndo, CanExecuteUndo);
				}
				_commands.Add(_undoCommand);
				return _undoCommand;
			}
		}
		private void ExecuteUndo(Object parameter)
		{
			// Top is read before Pop, so the step being undone is the one on top.
			EditInfo info = _undoInfo.Top();
			_undoInfo.Pop();

			// The part list selection is switched to info.Part first, which reloads the word view
			// through OnPartChanged; the search is cleared as a part change does, so the edited words
			// are shown, and the rows are laid out before the edit is applied.
			if (CurrentPart != info.Part)
			{
				_partList.SelectedIndex = info.Part;
			}
			_wordList.InitSearch();
			_wordList.UpdateLayout();

			// Each step is replayed in reverse: an add is deleted, a delete is added back, and an
			// edit swaps new and old. A Kanji edit from "a" to "b" passes oldKanji "b" and
			// newKanji "a", so "a" is written back.
			if (info.Kind == EditKind.EditWordAdd)
			{
				DeleteWords(info.Part, info.Words, false);
			}
			else if (info.Kind == EditKind.EditWordDelete)
			{
				AddWords(info.Part, info.Words, false);
			}
			else if (info.Kind == EditKind.EditWordEdit)
			{
				EditWord(info.Part, info.Words[0], info.NewKanji, info.OldKanji, info.NewHira, info.OldHira, false, true);
			}
		}
		public bool CanExecuteUndo(Object parameter)
		{
			// Enabled while there is a step to pop.
			if (_undoInfo.CanPop()) return true;
			return false;
		}

		// リドゥ
		private DelegateCommand _redoCommand = null;
		public DelegateCommand RedoCommand
		{
			get {
				if (_redoCommand == null)
				{
					_redoCommand = new DelegateCommand(ExecuteRedo, CanExecuteRedo);
				}
				_commands.Add(_redoCommand);
				return _redoCommand;
			}
		}
		private void ExecuteRedo(Object parameter)
		{
			// Redo reverses undo's order: the step is restored by Repush before it is read.
			_undoInfo.Repush();
			EditInfo info = _undoInfo.Top();
			// As in undo, the step's part is selected, the search cleared and rows laid out before
			// the step is applied.
			if (CurrentPart != info.Part)
			{
				_partList.SelectedIndex = info.Part;
			}
			_wordList.InitSearch();
			_wordList.UpdateLayout();
			// Each step is replayed in its original direction, with the edit values in their
			// recorded order.
			if (info.Kind == EditKind.EditWordAdd)
			{
				AddWords(info.Part, info.Words, false);
			}
			else if (info.Kind == EditKind.EditWordDelete)
			{
				DeleteWords(info.Part, info.Words, false);
			}
			else if (info.Kind == EditKind.EditWordEdit)
			{
				EditWord(info.Part, info.Words[0], info.OldKanji, info.NewKanji, info.OldHira, info.NewHira, false, true);
			}
		}
		public bool CanExecuteRedo(Object parameter)
		{
			return _undoInfo.CanRepush();
		}

		// アンドゥリドゥをクリア
		private void ClearUndo()
		{
			// Used when part indexes or the saved state change, after which recorded steps no
			// longer apply.
			_undoInfo.Clear();
		}

		// メニューを更新
		private void UpdateMenu()
		{
			// Raises the change notice on every registered command so bound controls query
			// CanExecute again.
			foreach (DelegateCommand command in _commands)
			{
				command.RaiseCanExecuteChanged();
			}
		}

		private void OnFilenameLoaded(object sender, RoutedEventArgs e)
		{
			var combo = sender as ComboBox;
			if (combo != null)
			{
				// PART_EditableTextBox is the standard template part of an editable ComboBox; if
				// the template lacks it, no limit is set.
				TextBox textbox = combo.Template.FindName("PART_EditableTextBox", combo) as TextBox;
				if (textbox != null)
				{
					// Limits the typed text to 260 characters.
					textbox.MaxLength = 260;
				}
			}
		}
	}
}
