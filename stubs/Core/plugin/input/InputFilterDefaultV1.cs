// A small working replacement for the outside library's default input filter.
using System;
using System.Collections.Generic;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;

namespace com.garvilin.WeatherTyping.plugin.input
{
    /// <summary>
    /// The input filter a new input method gets: the two system keyboards, without and with
    /// Shift, each plane typing by default what that layout types.
    /// </summary>
    public class InputFilterDefaultV1 : IInputFilter
    {
        // Per keyboard: its keys, then what they type without and with Shift (a space: nothing).
        private static readonly string[][] Layouts =
        {
            new[] { "Grave AMD_1 AMD_2 AMD_3 AMD_4 AMD_5 AMD_6 AMD_7 AMD_8 AMD_9 AMD_0 Minus Equal Q W E R T Y U I O P LeftBracket RightBracket Backslash A S D F G H J K L Semicolon Quote Z X C V B N M Comma Period Slash",
                "`1234567890-=qwertyuiop[]\\asdfghjkl;'zxcvbnm,./",
                "~!@#$%^&*()_+QWERTYUIOP{}|ASDFGHJKL:\"ZXCVBNM<>?" },
            new[] { "AMD_1 AMD_2 AMD_3 AMD_4 AMD_5 AMD_6 AMD_7 AMD_8 AMD_9 AMD_0 Minus Caret Yen Q W E R T Y U I O P At LeftBracket A S D F G H J K L Semicolon Colon RightBracket Z X C V B N M Comma Period Slash Backslash",
                "1234567890-^¥qwertyuiop@[asdfghjkl;:]zxcvbnm,./\\",
                "!\"#$%&'() =~|QWERTYUIOP`{ASDFGHJKL+*}ZXCVBNM<>?_" },
        };

        public string Author { get { return KnownSignature.GarvilinSystem; } }
        public string Name { get { return "Default input filter"; } }
        public int Version { get { return 1; } }

        public List<Dictionary<WTKeyCode, string>> KeyMaps { get; set; } = new List<Dictionary<WTKeyCode, string>>();

        public IList<string> SupportedMode { get; } = new List<string>
        {
            ResourceManager.Instance.GetString("KeyNoShift"),
            ResourceManager.Instance.GetString("KeyShift"),
        };

        public IList<(string Author, string Name, int Version)> SupportedKeyboard { get; } = new List<(string Author, string Name, int Version)>
        {
            (KnownSignature.GarvilinSystem, ResourceManager.Instance.GetString("KB101"), 1),
            (KnownSignature.GarvilinSystem, ResourceManager.Instance.GetString("KB106"), 1),
        };

        /// <summary>Nothing here depends on the input method.</summary>
        public void InputMethodInfo(string author, string name, int version)
        {
        }

        public void InitKeyMap()
        {
            if (KeyMaps == null)
            {
                KeyMaps = new List<Dictionary<WTKeyCode, string>>();
            }
            for (int plane = 0; plane < Layouts.Length * 2; plane++)
            {
                if (KeyMaps.Count <= plane)
                {
                    KeyMaps.Add(null);
                }
                if (KeyMaps[plane] == null)
                {
                    string[] layout = Layouts[plane / 2];
                    string[] keys = layout[0].Split(' ');
                    KeyMaps[plane] = new Dictionary<WTKeyCode, string>();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        char label = layout[1 + plane % 2][i];
                        if (label != ' ')
                        {
                            KeyMaps[plane][Enum.Parse<WTKeyCode>(keys[i])] = label.ToString();
                        }
                    }
                }
            }
        }
    }
}
