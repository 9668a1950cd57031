// A small working replacement for the outside library's file-backed input method.
using System;
using System.Collections.Generic;
using System.Linq;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// An input method kept in a file of the input method folder.
    /// </summary>
    public class InputMethodLocal : InputMethod
    {
        private Dictionary<string, double?> _weight = new Dictionary<string, double?>();

        public int Version { get; set; }
        public List<string> Language { get; set; } = new List<string>();
        /// <summary>Full type name of the key filter.</summary>
        public string KeyFilterName { get; set; }
        /// <summary>File name, without extension, of the key filter's module.</summary>
        public string KeyFilterModule { get; set; }
        public string InputFilterName { get; set; }
        public string InputFilterModule { get; set; }
        public IKeyFilter KeyFilter { get; set; }
        public IInputFilter InputFilter { get; set; }
        /// <summary>The key maps as read from the file (null before that).</summary>
        public List<Dictionary<WTKeyCode, string>> InputFilterKeyMaps { get; set; }
        /// <summary>True once the whole file has been read.</summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// For each label of the input filter's key maps, its key's distance in key units from the
        /// nearest home key of that plane's keyboard, the least over planes; null where the key is
        /// not on the keyboard, the keyboard is not installed or has no home key. Without an input
        /// filter, the weights read from the file.
        /// </summary>
        public Dictionary<string, double?> Weight
        {
            get { return InputFilter == null ? _weight : Measure(InputFilter); }
            set { _weight = value; }
        }

        private static Dictionary<string, double?> Measure(IInputFilter filter)
        {
            Dictionary<string, double?> weight = new Dictionary<string, double?>();
            int modes = filter.SupportedMode.Count;
            for (int plane = 0; plane < filter.KeyMaps.Count && plane / modes < filter.SupportedKeyboard.Count; plane++)
            {
                if (filter.KeyMaps[plane] == null)
                {
                    continue;
                }
                (string author, string name, int version) = filter.SupportedKeyboard[plane / modes];
                Dictionary<WTKeyCode, double> distances = Distances(InputKeyboardFactory.Find(author, name, version));
                foreach (KeyValuePair<WTKeyCode, string> key in filter.KeyMaps[plane].Where(x => !string.IsNullOrEmpty(x.Value)))
                {
                    double distance;
                    double? value = distances.TryGetValue(key.Key, out distance) ? distance : (double?)null;
                    double? old;
                    if (!weight.TryGetValue(key.Value, out old) || (value != null && (old == null || value < old)))
                    {
                        weight[key.Value] = value;
                    }
                }
            }
            return weight;
        }

        /// <summary>
        /// Each key's distance from the nearest home key (none when the keyboard is missing or
        /// has no home key). Rows are 1 apart; a key's centre is the widths and margins before it
        /// in its line, plus its margin and half its width.
        /// </summary>
        private static Dictionary<WTKeyCode, double> Distances(InputKeyboardImpl keyboard)
        {
            List<(WTKeyCode code, double x, int y, bool home)> keys = new List<(WTKeyCode, double, int, bool)>();
            if (keyboard != null)
            {
                InputKeyboardFactory.LoadContent(keyboard);
                List<InputKeyboardImpl.KeyLine> lines = keyboard.KeyLines.Where(x => !x.IsStock).ToList();
                for (int y = 0; y < lines.Count; y++)
                {
                    double x = 0;
                    foreach (InputKeyboardImpl.KeyTop key in lines[y].KeyTops.Where(k => !k.IsPlaceHolder))
                    {
                        keys.Add((key.KeyCode, x + key.Margin + key.Width / 2, y, key.IsHome));
                        x += key.Margin + key.Width;
                    }
                }
            }
            Dictionary<WTKeyCode, double> distances = new Dictionary<WTKeyCode, double>();
            foreach (var home in keys.Where(k => k.home))
            {
                foreach (var key in keys)
                {
                    double distance = Math.Sqrt((key.x - home.x) * (key.x - home.x) + (key.y - home.y) * (key.y - home.y));
                    double old;
                    if (!distances.TryGetValue(key.code, out old) || distance < old)
                    {
                        distances[key.code] = distance;
                    }
                }
            }
            return distances;
        }
    }
}
