// A small working replacement for the outside library's file-backed keyboard.
namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// A keyboard kept in a file of the keyboard folder.
    /// </summary>
    public class InputKeyboardLocal : InputKeyboardImpl
    {
    }
}
