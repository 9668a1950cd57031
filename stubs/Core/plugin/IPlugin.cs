// A small working replacement for the outside library's plug-in identity.
namespace com.garvilin.WeatherTyping.plugin
{
    /// <summary>
    /// What every plug-in says about itself.
    /// </summary>
    public interface IPlugin
    {
        string Author { get; }
        string Name { get; }
        int Version { get; }
    }
}
