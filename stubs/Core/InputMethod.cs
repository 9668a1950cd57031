// A small working replacement for the outside library's input method header.
namespace com.garvilin.WeatherTyping
{
    /// <summary>
    /// An input method as the summary lists it: its file, name and author.
    /// </summary>
    public class InputMethod
    {
        public string Path { get; set; }
        public string Name { get; set; } = "";
        public string Author { get; set; } = "";
    }
}
