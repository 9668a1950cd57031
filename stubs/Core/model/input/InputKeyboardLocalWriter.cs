// A small working replacement for the outside library's keyboard file writer.
using System.Collections.Generic;
using System.Globalization;
using com.garvilin.Common.IO;
using com.garvilin.Common.Security;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// Writes a keyboard file: header, then a <c>Line</c> line a key line followed by its keys.
    /// </summary>
    public class InputKeyboardLocalWriter
    {
        private readonly File _file;

        public InputKeyboardLocalWriter(File file)
        {
            _file = file;
        }

        /// <summary>
        /// Writes the keyboard, leaving out placeholders, and signs it with <paramref name="signature"/>.
        /// </summary>
        public void Write(InputKeyboardImpl keyboard, Signature signature)
        {
            List<string> lines = new List<string>()
            {
                InputKeyboardFactory.Magic,
                "Name:" + LocalFile.Escape(keyboard.Name),
                "Author:" + LocalFile.Escape(keyboard.Author),
                "Version:" + keyboard.Version.ToString(CultureInfo.InvariantCulture),
            };
            foreach (InputKeyboardImpl.KeyLine line in keyboard.KeyLines)
            {
                lines.Add(InputKeyboardFactory.LineMark);
                foreach (InputKeyboardImpl.KeyTop key in line.KeyTops)
                {
                    if (!key.IsPlaceHolder)
                    {
                        lines.Add(key.KeyCode + "\t" + key.Width.ToString(CultureInfo.InvariantCulture) + "\t"
                            + key.Margin.ToString(CultureInfo.InvariantCulture) + "\t" + (key.IsHome ? "1" : "0"));
                    }
                }
            }
            LocalFile.Write(_file, lines, signature);
        }
    }
}
