// A small working replacement for the outside library's input method writer.
using System.Collections.Generic;
using System.Globalization;
using com.garvilin.Common.IO;
using com.garvilin.Common.Security;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// Writes an input method to its file: header, the key map of each plane, the weights, and
    /// the signature line.
    /// </summary>
    public class InputMethodLocalWriter
    {
        internal const string Magic = "WTInputMethod\t1";

        private readonly File _file;

        public InputMethodLocalWriter(File file)
        {
            _file = file;
        }

        /// <summary>
        /// Writes the input filter's key maps when it has one, else those read from the file.
        /// </summary>
        public void Write(InputMethodLocal im, Signature signature)
        {
            List<string> lines = new List<string>
            {
                Magic,
                "Name:" + im.Name,
                "Author:" + im.Author,
                "Version:" + im.Version,
                "Language:" + string.Join(",", im.Language),
                "KeyFilter:" + im.KeyFilterModule + "\t" + im.KeyFilterName,
                "InputFilter:" + im.InputFilterModule + "\t" + im.InputFilterName,
            };
            List<Dictionary<WTKeyCode, string>> maps = im.InputFilter != null ? im.InputFilter.KeyMaps : im.InputFilterKeyMaps;
            for (int plane = 0; maps != null && plane < maps.Count; plane++)
            {
                if (maps[plane] != null)
                {
                    lines.Add("Plane:" + plane);
                    foreach (KeyValuePair<WTKeyCode, string> key in maps[plane])
                    {
                        lines.Add(key.Key + "\t" + LocalFile.Escape(key.Value));
                    }
                }
            }
            foreach (KeyValuePair<string, double?> weight in im.Weight)
            {
                lines.Add("Weight:" + LocalFile.Escape(weight.Key) + "\t" + weight.Value?.ToString(CultureInfo.InvariantCulture));
            }
            LocalFile.Write(_file, lines, signature);
        }
    }
}
