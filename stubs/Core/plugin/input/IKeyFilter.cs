// A small working replacement for the outside library's key filter plug-in interface.
namespace com.garvilin.WeatherTyping.plugin.input
{
    /// <summary>
    /// A plug-in that sees the keys before the input filter.
    /// </summary>
    public interface IKeyFilter : IPlugin
    {
        /// <summary>Tells the filter which input method it serves.</summary>
        void InputMethodInfo(string author, string name, int version);
    }
}
