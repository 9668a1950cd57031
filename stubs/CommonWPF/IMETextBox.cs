// A small working replacement for the outside library's text box that turns the input method on.
using System.Windows.Controls;
using System.Windows.Input;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A TextBox whose input method is on while it has the keyboard focus.
    /// </summary>
    public class IMETextBox : TextBox
    {
        public IMETextBox()
        {
            // WPF applies these preferences whenever the box gets the focus.
            InputMethod.SetIsInputMethodEnabled(this, true);
            InputMethod.SetPreferredImeState(this, InputMethodState.On);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            InputMethod.Current.ImeState = InputMethodState.On;
        }
    }
}
