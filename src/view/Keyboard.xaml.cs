/*
 * A WPF control for editing a keyboard layout: each key line of an InputKeyboardImpl holds key
 * tops, and a separate stock line holds every key from a fixed list that no line uses. Init must
 * run first; it gives each line a zero-width placeholder, fills the stock and signals the
 * bindings. Drags, resizes, margin changes, home toggles and line add/delete all go through a few
 * edit methods that change the model and, when asked, push an EditInfo onto one shared history
 * stack. The undo and redo commands read that stack and call the same edit methods with the before
 * and after values swapped and pushUndo off. OnModifyChanged reports changes to the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using com.garvilin.Common;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin.input;
using com.garvilin.Common.Util;

namespace com.garvilin.WeatherTyping.WTEditor.view {
	/// <summary>
	/// Keyboard.xaml の相互作用ロジック
	/// </summary>
	public partial class Keyboard : UserControl, INotifyPropertyChanged {
		#region Member
		/// <summary>
		/// Every key the editor offers; MakeStock puts any of these not already placed into the
		/// stock line.
		/// </summary>
		private List<WTKeyCode> AllKeys;
		/// <summary>
		/// Shared history for both commands: edits Push, undo reads Top then Pops, redo Repushes
		/// then reads Top.
		/// </summary>
		private HistoryStack<EditInfo> _undoInfo = new HistoryStack<EditInfo>();
		private DelegateCommand _undoCommand = null;
		private DelegateCommand _redoCommand = null;

		/// <summary>
		/// One recorded edit; only the properties for its Kind are set, e.g. a reorder fills
		/// GroupFrom, GroupTo, DragData, DragAfter and OverBefore, a resize fills KeyTop and the
		/// two sizes.
		/// </summary>
		private class EditInfo{
			public EditKind Kind{get;set;}
			public InputKeyboardImpl.KeyTop KeyTop { get; set; }
			public InputKeyboardImpl.KeyLine GroupTo { get; set; }
			public InputKeyboardImpl.KeyLine GroupFrom { get; set; }
			public InputKeyboardImpl.KeyTop DragData { get; set; }
			public InputKeyboardImpl.KeyTop DragAfter { get; set; }
			public InputKeyboardImpl.KeyTop OverBefore { get; set; }
			public InputKeyboardImpl.KeyLine KeyLine { get; set; }
			public double KeyTopMarginBefore { get; set; }
			public double KeyTopMarginAfter{ get; set; }
			public double KeyTopSizeBefore { get; set; }
			public double KeyTopSizeAfter { get; set; }
			public bool KeyTopHomeBefore { get; set; }
			public bool KeyTopHomeAfter { get; set; }
			public int KeyLineIndex { get; set; }
			public List<InputKeyboardImpl.KeyTop> KeyTops { get; set; }
		}

		private enum EditKind{
			EditReorder,
			EditKeyTopMargin,
			EditKeyTopSize,
			EditKeyTopHome,
			EditKeyLineAdd,
			EditKeyLineDelete
		}

		/// <summary>
		/// Stock line (IsStock true) holding unplaced keys; keys removed from a line or a deleted
		/// line are moved here, and re-added lines take theirs back from here.
		/// </summary>
		public InputKeyboardImpl.KeyLine KeyStocks{get;set;}
		public InputKeyboardImpl InputKeyboard { get; set; }
		public delegate void ModifyChanged(bool modified);
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raised with true after each edit and with false when the history is cleared or undo has
		/// emptied it.
		/// </summary>
		public event ModifyChanged OnModifyChanged;
		#endregion

		public Keyboard() {
			// Set before InitializeComponent so the XAML bindings resolve against this control's
			// own properties and commands.
			DataContext = this;
			InitializeComponent();
		}
		#region interface
		/// <summary>
		/// Replaces the edited keyboard; it does not clear the history, so callers wanting a fresh
		/// state also call ClearUndo.
		/// </summary>
		public void Init(InputKeyboardImpl keyboard){
			AllKeys = 
				new List<WTKeyCode>(){
					WTKeyCode.AMD_0,
					WTKeyCode.AMD_1,
					WTKeyCode.AMD_2,
					WTKeyCode.AMD_3,
					WTKeyCode.AMD_4,
					WTKeyCode.AMD_5,
					WTKeyCode.AMD_6,
					WTKeyCode.AMD_7,
					WTKeyCode.AMD_8,
					WTKeyCode.AMD_9,
					WTKeyCode.A,
					WTKeyCode.B,
					WTKeyCode.C,
					WTKeyCode.D,
					WTKeyCode.E,
					WTKeyCode.F,
					WTKeyCode.G,
					WTKeyCode.H,
					WTKeyCode.I,
					WTKeyCode.J,
					WTKeyCode.K,
					WTKeyCode.L,
					WTKeyCode.M,
					WTKeyCode.N,
					WTKeyCode.O,
					WTKeyCode.P,
					WTKeyCode.Q,
					WTKeyCode.R,
					WTKeyCode.S,
					WTKeyCode.T,
					WTKeyCode.U,
					WTKeyCode.V,
					WTKeyCode.W,
					WTKeyCode.X,
					WTKeyCode.Y,
					WTKeyCode.Z,
					WTKeyCode.Space,
					WTKeyCode.Minus,
					WTKeyCode.Caret,
					WTKeyCode.Yen,
					WTKeyCode.At,
					WTKeyCode.LeftBracket,
					WTKeyCode.Semicolon,
					WTKeyCode.Colon,
					WTKeyCode.RightBracket,
					WTKeyCode.Comma,
					WTKeyCode.Period,
					WTKeyCode.Slash,
					WTKeyCode.Backslash,
					WTKeyCode.Grave,
					WTKeyCode.Equal,
					WTKeyCode.Quote,
					WTKeyCode.Tilde,
					WTKeyCode.Plus,
					WTKeyCode.Asterisk,
					WTKeyCode.Escape,
					WTKeyCode.Tab,
					WTKeyCode.CapsLock,
					WTKeyCode.LeftShift,
					WTKeyCode.RightShift,
					WTKeyCode.LeftControl,
					WTKeyCode.RightControl,
					WTKeyCode.LeftWindows,
					WTKeyCode.RightWindows,
					WTKeyCode.Application,
					WTKeyCode.Muhenkan,
					WTKeyCode.Henkan,
					WTKeyCode.LeftAlt,
					WTKeyCode.Kana,
					WTKeyCode.Enter,
					WTKeyCode.Backspace,
				};
			this.InputKeyboard = keyboard;
			// Every line ends with a non-reorderable placeholder; later code inserts at
			// KeyTops.Last() and skips placeholders when collecting a line's keys.
			foreach (InputKeyboardImpl.KeyLine line in this.InputKeyboard.KeyLines){
				line.KeyTops.Add(
				new InputKeyboardImpl.KeyTop(){
						KeyCode = WTKeyCode.Empty,
						Height = 1.0d,
						Width = 0.0d,
						Parent = line,
						IsReorderable = false,
						IsPlaceHolder = true
					});
			}
			KeyStocks = new InputKeyboardImpl.KeyLine() { KeyTops = new ObservableCollection<InputKeyboardImpl.KeyTop>(), IsStock = true };
			MakeStock();
			// InputKeyboard and KeyStocks are plain auto-properties, so the bindings only see the
			// new values through these explicit notifications.
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InputKeyboard"));
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KeyStocks"));
		}

		private void OnDeleteItem(object sender, RoutedEventArgs e) {
			InputKeyboardImpl.KeyLine keyLine = (sender as Button).Tag as InputKeyboardImpl.KeyLine;
			if (keyLine != null){
				// The position comes from the item's container in the _keylines list, so undo can
				// re-insert the line at the same place.
				int index = this._keylines.ItemContainerGenerator.IndexFromContainer(this._keylines.ItemContainerGenerator.ContainerFromItem(keyLine));
				DeleteKeyLine(keyLine, index, true);
			}
		}
		private void OnAddItem(object sender, RoutedEventArgs e) {
			// Passing null makes AddKeyLine build a new empty line; using the current count
			// appends it at the end.
			AddKeyLine(null, this.InputKeyboard.KeyLines.Count(), new List<InputKeyboardImpl.KeyTop>(), true);
		}
		#endregion

		private void MakeStock(){
			// A key goes to the stock only if it is neither already in the stock nor in any line;
			// e.g. with A placed in a line, the stock gets every other listed key, each 1.0 wide.
			foreach (WTKeyCode code in AllKeys.Where(allkey => {return !KeyStocks.KeyTops.Any(stock => {return stock.KeyCode == allkey; })
			&& InputKeyboard.KeyLines.All(keyline => {return !keyline.KeyTops.Any(keyTop => {return allkey == keyTop.KeyCode; }); }); })){
				KeyStocks.KeyTops.Add(
					new InputKeyboardImpl.KeyTop(){
						KeyCode = code,
						Height = 1.0d,
						Width = 1.0d,
						Parent = KeyStocks,
						IsReorderable = true,
						IsPlaceHolder = false
					});
			}
			// Added unconditionally, so the stock also ends with a placeholder; this relies on
			// KeyStocks being new when MakeStock is called.
			KeyStocks.KeyTops.Add(
				new InputKeyboardImpl.KeyTop(){
					KeyCode = WTKeyCode.Empty,
					Height = 1.0d,
					Width = 0.0d,
					Parent = KeyStocks,
					IsReorderable = false,
					IsPlaceHolder = true
				});
		}

		#region KeyTop Resize
		/// <summary>
		/// Values at the start of the current drag, kept until the drag ends so one undo entry
		/// covers the whole drag; null means no drag in progress.
		/// </summary>
		private Nullable<double> _keyTopWidth = null;
		private Nullable<double> _keyTopMargin = null;
		public void OnKeyTopSizeDelta(object sender, DragDeltaEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as Control).DataContext as InputKeyboardImpl.KeyTop;
			if (!_keyTopWidth.HasValue){
				_keyTopWidth = keyTop.Width;
			}
			// Dragging 23 px right adds 0.5 to the width; the live value is then kept between 1
			// and 20 and is snapped only when the drag ends.
			keyTop.Width += e.HorizontalChange / 46.0d;
			if (keyTop.Width < 1.0d){
				keyTop.Width = 1.0d;
			}
			if (keyTop.Width > 20.0d){
				keyTop.Width = 20.0d;
			}
		}

		private void OnKeyTopSizeEnd(object sender, DragCompletedEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as Control).DataContext as InputKeyboardImpl.KeyTop;
			if (keyTop != null && _keyTopWidth.HasValue){
				// Commits the drag as a single edit from the width at drag start to the current
				// width, then resets for the next drag.
				KeyTopSize(keyTop, _keyTopWidth.Value, keyTop.Width, true);
			}
			_keyTopWidth = null;
		}

		public void OnKeyTopMarginDelta(object sender, DragDeltaEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as Control).DataContext as InputKeyboardImpl.KeyTop;
			// Only key tops whose IsFree is set take a margin; both the delta and end handlers
			// return early for the others.
			if (!keyTop.IsFree) {
				return;
			} 
			if (!_keyTopMargin.HasValue) {
				_keyTopMargin = keyTop.Margin;
			}
			// Same scale as the width: 23 px adds 0.5; the result is kept between 0 and 20.
			keyTop.Margin += e.HorizontalChange / 46.0d;
			if (keyTop.Margin < 0.0d) {
				keyTop.Margin = 0.0d;
			}
			if (keyTop.Margin > 20.0d) {
				keyTop.Margin = 20.0d;
			}
		}

		private void OnKeyTopMarginEnd(object sender, DragCompletedEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as Control).DataContext as InputKeyboardImpl.KeyTop;
			if (!keyTop.IsFree) {
				return;
			} 
			if (keyTop != null && _keyTopMargin.HasValue) {
				KeyTopMargin(keyTop, _keyTopMargin.Value, keyTop.Margin, true);
			}
			_keyTopMargin = null;
		}
		#endregion

		#region Undo/Redo
		public DelegateCommand UndoCommand {
			get {
				if (null == _undoCommand) {
					_undoCommand = new DelegateCommand(ExecuteUndo, CanExecuteUndo);
				}
				return _undoCommand;
			}
		}

		private void ExecuteUndo(object parameter) {
			// The entry is read before Pop removes it; each case replays the edit backwards with
			// pushUndo false so the replay adds no new entry.
			EditInfo info = _undoInfo.Top();
			_undoInfo.Pop();
			switch (info.Kind){
				default:
					break;
				case EditKind.EditReorder:
					// Moves the key back from the target line to its source line, at the neighbour
					// that followed it before the move.
					Reorder(info.GroupTo, info.GroupFrom, info.DragData, info.DragAfter);
					break;
				case EditKind.EditKeyTopMargin:
					KeyTopMargin(info.KeyTop, info.KeyTopMarginAfter, info.KeyTopMarginBefore, false);
					break;
				case EditKind.EditKeyTopSize:
					KeyTopSize(info.KeyTop, info.KeyTopSizeAfter, info.KeyTopSizeBefore, false);
					break;
				case EditKind.EditKeyTopHome:
					KeyTopHome(info.KeyTop, info.KeyTopHomeAfter, info.KeyTopHomeBefore, false);
					break;
				case EditKind.EditKeyLineAdd:
					DeleteKeyLine(info.KeyLine, info.KeyLineIndex, false);
					break;
				case EditKind.EditKeyLineDelete:
					AddKeyLine(info.KeyLine, info.KeyLineIndex, info.KeyTops, false);
					break;
			}
			// Once nothing is left to undo, the owner is told the layout is unmodified, overriding
			// the true each replayed edit just reported.
			if (!CanExecuteUndo(null)) {
				if (this.OnModifyChanged != null) {
					this.OnModifyChanged(false);
				}
			}
		}
		public bool CanExecuteUndo(object parameter) {
			return _undoInfo.CanPop();
		}
		public DelegateCommand RedoCommand {
			get {
				if (null == _redoCommand) {
					_redoCommand = new DelegateCommand(ExecuteRedo, CanExecuteRedo);
				}
				return _redoCommand;
			}
		}

		private void ExecuteRedo(object parameter) {
			// Repush comes first here, so Top returns the entry being redone.
			_undoInfo.Repush();
			EditInfo info = _undoInfo.Top();
			switch (info.Kind){
				default:
					break;
				case EditKind.EditReorder:
					// Redo repeats the original move, placing the key at the recorded OverBefore
					// key top in the target line.
					Reorder(info.GroupFrom, info.GroupTo, info.DragData, info.OverBefore);
					break;
				case EditKind.EditKeyTopMargin:
					KeyTopMargin(info.KeyTop, info.KeyTopMarginBefore, info.KeyTopMarginAfter, false);
					break;
				case EditKind.EditKeyTopSize:
					KeyTopSize(info.KeyTop, info.KeyTopSizeBefore, info.KeyTopSizeAfter, false);
					break;
				case EditKind.EditKeyTopHome:
					KeyTopHome(info.KeyTop, info.KeyTopHomeBefore, info.KeyTopHomeAfter, false);
					break;
				case EditKind.EditKeyLineAdd:
					AddKeyLine(info.KeyLine, info.KeyLineIndex, info.KeyTops, false);
					break;
				case EditKind.EditKeyLineDelete:
					DeleteKeyLine(info.KeyLine, info.KeyLineIndex, false);
					break;
			}
		}
		public bool CanExecuteRedo(object parameter) {
			return _undoInfo.CanRepush();
		}

		/// <summary>
		/// Empties both undo and redo history and reports the layout as unmodified.
		/// </summary>
		public void ClearUndo(){
			_undoInfo.Clear();
			if (null != OnModifyChanged){
				this.OnModifyChanged(false);
			}
		}
		#endregion

		#region Edit Reorder
		/// <summary>
		/// Only records a move that has already happened; the drag handler or OnDeleteKey performs
		/// the move itself.
		/// </summary>
		private void OnReorder(IGroup groupFrom, IGroup groupTo, IData dragData, IData dragAfter, IData overBefore){
			_undoInfo.Push(new EditInfo() { Kind = EditKind.EditReorder, GroupFrom = groupFrom as InputKeyboardImpl.KeyLine, GroupTo = groupTo as InputKeyboardImpl.KeyLine, DragData = dragData as InputKeyboardImpl.KeyTop, DragAfter = dragAfter as InputKeyboardImpl.KeyTop, OverBefore = overBefore as InputKeyboardImpl.KeyTop });
			if (null != OnModifyChanged){
				this.OnModifyChanged(true);
			}
		}
		/// <summary>
		/// Shared by drags, key deletion, line add/delete and undo/redo; it also rewrites the key's
		/// Parent so later deletes find its current line.
		/// </summary>
		private void Reorder(InputKeyboardImpl.KeyLine groupFrom, 
							InputKeyboardImpl.KeyLine groupTo, 
							InputKeyboardImpl.KeyTop dragData, 
							InputKeyboardImpl.KeyTop insertAt){
			groupFrom.Remove(dragData);
			groupTo.Insert(insertAt, dragData);
			dragData.Parent = groupTo;
		}
		#endregion

		#region Edit KeyTop Margin,Width
		private void KeyTopMargin(InputKeyboardImpl.KeyTop keyTop, double before, double after, bool pushUndo) {
			// Snaps down to a multiple of 0.5, e.g. 2.74 gives (int)5.48 = 5, so 2.5; the history
			// keeps the unsnapped value, which is snapped again on redo.
			keyTop.Margin = 0.5 * (int)(after / 0.5);
			if (pushUndo) {
				_undoInfo.Push(new EditInfo() { Kind = EditKind.EditKeyTopMargin, KeyTop = keyTop, KeyTopMarginBefore = before, KeyTopMarginAfter = after });
			}
			if (null != OnModifyChanged) {
				this.OnModifyChanged(true);
			}
		}
		private void KeyTopSize(InputKeyboardImpl.KeyTop keyTop, double before, double after, bool pushUndo) {
			keyTop.Width = 0.5 * (int)(after / 0.5);
			if (pushUndo) {
				_undoInfo.Push(new EditInfo() { Kind = EditKind.EditKeyTopSize, KeyTop = keyTop, KeyTopSizeBefore = before, KeyTopSizeAfter = after });
			}
			if (null != OnModifyChanged) {
				this.OnModifyChanged(true);
			}
		}
		private void KeyTopHome(InputKeyboardImpl.KeyTop keyTop, bool before, bool after, bool pushUndo) {
			keyTop.IsHome = after;
			if (pushUndo){
				_undoInfo.Push(new EditInfo(){Kind = EditKind.EditKeyTopHome, KeyTop = keyTop, KeyTopHomeBefore = before, KeyTopHomeAfter = after});
			}
			if (null != OnModifyChanged) {
				this.OnModifyChanged(true);
			}
		}
		#endregion

		#region Edit KeyLine
		/// <summary>
		/// Used for the Add button (null line, no keys), for undoing a delete (the deleted line and
		/// its keys) and for redoing an add.
		/// </summary>
		private void AddKeyLine(InputKeyboardImpl.KeyLine keyLine, int index, List<InputKeyboardImpl.KeyTop> keys, bool pushUndo) {
			if (null == keyLine){
				keyLine = new InputKeyboardImpl.KeyLine() { KeyTops = new ObservableCollection<InputKeyboardImpl.KeyTop>(), IsStock = false };
			}
			// A line brought back by undo or redo still holds its placeholder.
			if (!keyLine.KeyTops.Any(keyTop => keyTop.IsPlaceHolder)){
				keyLine.KeyTops.Add(
					new InputKeyboardImpl.KeyTop() {
						KeyCode = WTKeyCode.Empty,
						Height = 1.0d,
						Width = 0.0d,
						Parent = keyLine,
						IsReorderable = false,
						IsPlaceHolder = true
					});
			}
			foreach (InputKeyboardImpl.KeyTop key in keys){
				// Each key is pulled out of the stock and placed at the line's last key top, in
				// the order the list holds them.
				Reorder(KeyStocks, keyLine, key, keyLine.KeyTops.Last());
			}

			// An index equal to the count appends; any smaller index inserts the line back where
			// it was.
			if (index == InputKeyboard.KeyLines.Count()) {
				InputKeyboard.KeyLines.Add(keyLine);
			} else {
				InputKeyboard.KeyLines.Insert(index, keyLine);
			}
			if (pushUndo){
				// The entry records no keys, since only lines created empty by the Add button
				// reach this push.
				_undoInfo.Push(new EditInfo() { Kind = EditKind.EditKeyLineAdd, KeyLine = keyLine, KeyLineIndex = index, KeyTops = new List<InputKeyboardImpl.KeyTop>() });
			}
			if (null != OnModifyChanged) {
				this.OnModifyChanged(true);
			}
		}
		/// <summary>
		/// Moves every real key of the line back to the stock and removes the line; the line object
		/// itself is kept in the history entry.
		/// </summary>
		private void DeleteKeyLine(InputKeyboardImpl.KeyLine keyLine, int index, bool pushUndo) {
			// The keys are copied out first because Reorder removes them from keyLine.KeyTops,
			// which a foreach over that same collection cannot tolerate.
			List<InputKeyboardImpl.KeyTop> keyTops = new List<InputKeyboardImpl.KeyTop>();
			foreach (InputKeyboardImpl.KeyTop keytop in keyLine.KeyTops){
				if (!keytop.IsPlaceHolder){
					keyTops.Add(keytop);
				}
			}
			foreach (InputKeyboardImpl.KeyTop keytop in keyTops){
				Reorder(keyLine, KeyStocks, keytop, KeyStocks.KeyTops.Last());
			}
			InputKeyboard.KeyLines.Remove(keyLine);
			if (pushUndo){
				// The moved keys are recorded so that undoing the delete pulls the same keys back
				// from the stock.
				_undoInfo.Push(new EditInfo() { Kind = EditKind.EditKeyLineDelete, KeyLine = keyLine, KeyLineIndex = index, KeyTops = keyTops });
			}
			if (null != OnModifyChanged) {
				this.OnModifyChanged(true);
			}
		}
		#endregion

		#region Delete Key
		private void OnDeleteKey(object sender, RoutedEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as FrameworkElement).DataContext as InputKeyboardImpl.KeyTop;
			if (keyTop != null) {
				InputKeyboardImpl.KeyLine groupFrom = keyTop.Parent as InputKeyboardImpl.KeyLine;
				if (groupFrom != null) {
					// after is the key top that followed this one in its line, so undo can put it
					// back before that neighbour; it stays null only when the key was last.
					InputKeyboardImpl.KeyTop after = null;
					int index = groupFrom.KeyTops.IndexOf(keyTop);
					if (index < groupFrom.KeyTops.Count() - 1) {
						after = groupFrom.KeyTops[index + 1];
					}
					Reorder(groupFrom, KeyStocks, keyTop, KeyStocks.KeyTops.Last());
					keyTop.Parent = KeyStocks;
					// Recorded after the move, so OverBefore is the stock's last key top at that
					// point.
					OnReorder(groupFrom, KeyStocks, keyTop, after, KeyStocks.KeyTops.Last());
					keyTop.Parent = KeyStocks;
				}
			}
		}
		#endregion

		#region Toggle Home KeyTop
		private void OnHome(object sender, RoutedEventArgs e) {
			InputKeyboardImpl.KeyTop keyTop = (sender as FrameworkElement).DataContext as InputKeyboardImpl.KeyTop;
			// The current IsHome is treated as the value after the click and its negation as the
			// value before; KeyTopHome writes the current value back and records both for undo.
			KeyTopHome(keyTop, !keyTop.IsHome, keyTop.IsHome, true);
		}
		#endregion
	}
}
