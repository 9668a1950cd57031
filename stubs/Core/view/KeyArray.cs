// A small working replacement for the outside library's key array: an input method's key map on a keyboard.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using com.garvilin.Common.UI;
using com.garvilin.Common.Util;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.view
{
    /// <summary>
    /// Shows a keyboard's keys with the labels they type on one plane of an input filter; when
    /// editable, a click on a key edits its label (Enter or leaving the box commits, Escape cancels).
    /// </summary>
    public class KeyArray : UserControl
    {
        private const double Unit = 46.0d;

        private readonly StackPanel _rows = new StackPanel();
        private readonly IMETextBox _editor = new IMETextBox { HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly List<KeyLabel> _keys = new List<KeyLabel>();
        private readonly HistoryStack<(KeyLabel Key, string Before, string After)> _history = new HistoryStack<(KeyLabel Key, string Before, string After)>();
        private IInputFilter _filter;
        private int _plane = -1;
        private KeyLabel _editing;
        private Border _editBorder;
        private UIElement _editShown;
        private DelegateCommand _undoCommand;
        private DelegateCommand _redoCommand;

        public delegate void ModifyChanged(bool modified);
        /// <summary>True after an edit, false once the history is cleared or undone to its start.</summary>
        public event ModifyChanged OnModifyChanged;

        public KeyArray()
        {
            // Focusable so that an edit can hand the focus back here before the box leaves the tree.
            Focusable = true;
            Content = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _rows };
            _editor.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    EndEdit(e.Key == Key.Enter);
                    e.Handled = true;
                }
            };
            _editor.LostKeyboardFocus += (s, e) => EndEdit(true);
        }

        /// <summary>
        /// Draws the key lines of <paramref name="keyboard"/> with their labels on the plane of
        /// (keyboard, mode), which later writes go to, and clears the history. The key filter is not used.
        /// </summary>
        public void CreateMap(IKeyFilter keyFilter, IInputFilter inputFilter, InputKeyboardImpl keyboard, string mode, bool editable)
        {
            EndEdit(false);
            InputKeyboardFactory.LoadContent(keyboard);
            _filter = inputFilter;
            _plane = inputFilter.GetPlane(keyboard, mode);
            _keys.Clear();
            _rows.Children.Clear();
            foreach (InputKeyboardImpl.KeyLine line in keyboard.KeyLines)
            {
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                foreach (InputKeyboardImpl.KeyTop keyTop in line.KeyTops)
                {
                    if (keyTop.IsPlaceHolder)
                    {
                        continue;
                    }
                    KeyLabel key = new KeyLabel(inputFilter, _plane, keyTop.KeyCode);
                    _keys.Add(key);
                    TextBlock text = new TextBlock { FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    text.SetBinding(TextBlock.TextProperty, new Binding("Label") { Source = key });
                    Border border = new Border
                    {
                        Width = keyTop.Width * Unit, Height = Unit, Margin = new Thickness(keyTop.Margin * Unit, 0, 0, 0),
                        BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3),
                        Background = Brushes.Transparent, ToolTip = keyTop.KeyCode.ToString(), Child = text,
                    };
                    if (editable)
                    {
                        border.MouseLeftButtonDown += (s, e) => { StartEdit(border, key); e.Handled = true; };
                    }
                    row.Children.Add(border);
                }
                _rows.Children.Add(row);
            }
            ClearUndo();
        }

        /// <summary>Writes the labels shown (an open edit committed first) into the plane shown.</summary>
        public void UpdateInputMethod()
        {
            EndEdit(true);
            KeyLabel.Write(_filter, _plane, _keys);
        }

        public void ClearUndo()
        {
            _history.Clear();
            OnModifyChanged?.Invoke(false);
            RaiseCommands();
        }

        public DelegateCommand UndoCommand
        {
            get { return _undoCommand ?? (_undoCommand = new DelegateCommand(ExecuteUndo, p => _history.CanPop())); }
        }

        public DelegateCommand RedoCommand
        {
            get { return _redoCommand ?? (_redoCommand = new DelegateCommand(ExecuteRedo, p => _history.CanRepush())); }
        }

        private void ExecuteUndo(object parameter)
        {
            var edit = _history.Top();
            _history.Pop();
            SetLabel(edit.Key, edit.After, edit.Before, false);
            // Reported after the edit's true, so an emptied history ends as unmodified.
            if (!_history.CanPop())
            {
                OnModifyChanged?.Invoke(false);
            }
        }

        private void ExecuteRedo(object parameter)
        {
            _history.Repush();
            var edit = _history.Top();
            SetLabel(edit.Key, edit.Before, edit.After, false);
        }

        private void SetLabel(KeyLabel key, string before, string after, bool pushUndo)
        {
            key.Label = after;
            if (pushUndo)
            {
                _history.Push((key, before, after));
            }
            OnModifyChanged?.Invoke(true);
            RaiseCommands();
        }

        private void RaiseCommands()
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        private void StartEdit(Border border, KeyLabel key)
        {
            if (_editing == key)
            {
                return;
            }
            EndEdit(true);
            _editing = key;
            _editBorder = border;
            _editShown = border.Child;
            _editor.Text = key.Label;
            border.Child = _editor;
            // The box can take the focus only once it is laid out in its new place.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (_editing == key)
                {
                    _editor.Focus();
                    _editor.SelectAll();
                }
            }));
        }

        /// <summary>
        /// Closes an open edit, making a changed label an undoable edit when <paramref name="commit"/>.
        /// </summary>
        private void EndEdit(bool commit)
        {
            KeyLabel key = _editing;
            if (key == null)
            {
                return;
            }
            // Cleared first: moving the focus away raises LostKeyboardFocus, which comes back here.
            _editing = null;
            if (_editor.IsKeyboardFocusWithin)
            {
                Focus();
            }
            _editBorder.Child = _editShown;
            if (commit && _editor.Text != key.Label)
            {
                SetLabel(key, key.Label, _editor.Text, true);
            }
        }
    }
}
