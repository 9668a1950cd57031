// A small working replacement for the outside library's input filter plug-in interface.
using System.Collections.Generic;
using com.garvilin.WeatherTyping.model.input;

namespace com.garvilin.WeatherTyping.plugin.input
{
    /// <summary>
    /// A plug-in that turns physical keys into text. It has a plane for each supported
    /// (keyboard, mode); plane = keyboard index × number of modes + mode index.
    /// </summary>
    public interface IInputFilter : IPlugin
    {
        /// <summary>One map a plane (null for a plane without one): physical key → the label it types.</summary>
        List<Dictionary<WTKeyCode, string>> KeyMaps { get; set; }
        IList<string> SupportedMode { get; }
        IList<(string Author, string Name, int Version)> SupportedKeyboard { get; }

        /// <summary>Tells the filter which input method it serves.</summary>
        void InputMethodInfo(string author, string name, int version);

        /// <summary>Gives every plane without a map its default one; maps already there stay.</summary>
        void InitKeyMap();

        /// <summary>The plane of that keyboard and mode, -1 if either is not supported.</summary>
        int GetPlane(InputKeyboardImpl keyboard, string mode)
        {
            int modeIndex = SupportedMode.IndexOf(mode);
            for (int i = 0; i < SupportedKeyboard.Count && modeIndex >= 0 && keyboard != null; i++)
            {
                if (SupportedKeyboard[i] == (keyboard.Author, keyboard.Name, keyboard.Version))
                {
                    return i * SupportedMode.Count + modeIndex;
                }
            }
            return -1;
        }
    }
}
