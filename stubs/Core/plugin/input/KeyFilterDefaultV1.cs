// A small working replacement for the outside library's default key filter.
using com.garvilin.Common.Security;

namespace com.garvilin.WeatherTyping.plugin.input
{
    /// <summary>
    /// The key filter a new input method gets: it passes every key on unchanged.
    /// </summary>
    public class KeyFilterDefaultV1 : IKeyFilter
    {
        public string Author { get { return KnownSignature.GarvilinSystem; } }
        public string Name { get { return "Default key filter"; } }
        public int Version { get { return 1; } }

        /// <summary>Nothing here depends on the input method.</summary>
        public void InputMethodInfo(string author, string name, int version)
        {
        }
    }
}
