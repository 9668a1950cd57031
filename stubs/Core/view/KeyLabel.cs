// A small working replacement for the outside library's key array model: the label each key types on a plane.
using System.Collections.Generic;
using System.ComponentModel;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.view
{
    /// <summary>
    /// A key as the key array shows it: its code and the label it types on the shown plane
    /// ("" when unmapped).
    /// </summary>
    public class KeyLabel : INotifyPropertyChanged
    {
        private string _label;

        public event PropertyChangedEventHandler PropertyChanged;

        public WTKeyCode KeyCode { get; }
        public string Label
        {
            get { return _label; }
            set { _label = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Label")); }
        }

        /// <summary>
        /// The key with the label it has in the map of <paramref name="plane"/> ("" for no plane,
        /// no map or no entry).
        /// </summary>
        public KeyLabel(IInputFilter filter, int plane, WTKeyCode keyCode)
        {
            KeyCode = keyCode;
            string label = null;
            if (plane >= 0)
            {
                filter.KeyMaps[plane]?.TryGetValue(keyCode, out label);
            }
            _label = label ?? "";
        }

        /// <summary>
        /// Writes the labels into the map of <paramref name="plane"/> (made if null); an empty
        /// label removes its key. Nothing is written for plane -1.
        /// </summary>
        public static void Write(IInputFilter filter, int plane, IEnumerable<KeyLabel> keys)
        {
            if (plane < 0)
            {
                return;
            }
            Dictionary<WTKeyCode, string> map = filter.KeyMaps[plane] ?? (filter.KeyMaps[plane] = new Dictionary<WTKeyCode, string>());
            foreach (KeyLabel key in keys)
            {
                if (key.Label == "")
                {
                    map.Remove(key.KeyCode);
                }
                else
                {
                    map[key.KeyCode] = key.Label;
                }
            }
        }
    }
}
