// A small working replacement for the outside library's keyboard list: the keyboards of the keyboard folder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// The installed keyboards, read from <c>&lt;write path&gt;/&lt;FolderInputKeyboard&gt;/*.&lt;InputKeyboardExt&gt;</c>.
    /// </summary>
    public static class InputKeyboardFactory
    {
        internal const string Magic = "WTKeyboard\t1";
        internal const string CorruptKey = "ErrorInputKeyboardCorrupt";
        internal const string LineMark = "Line";

        /// <summary>The listed keyboards, headers only until LoadContent; the same collection for ever.</summary>
        public static ObservableCollection<InputKeyboardImpl> InputKeyboards { get; } = new ObservableCollection<InputKeyboardImpl>();

        /// <summary>
        /// Rescans the folder, listing every file whose header reads; a file that does not is logged
        /// and left out.
        /// </summary>
        public static void Init()
        {
            LocalFile.Scan(InputKeyboards, "FolderInputKeyboard", "InputKeyboardExt", path =>
            {
                InputKeyboardLocal keyboard = new InputKeyboardLocal() { Path = path };
                Read(keyboard, false);
                return (InputKeyboardImpl)keyboard;
            });
        }

        /// <summary>
        /// Reads the file of <paramref name="keyboard"/> (header and key lines) into it unless it
        /// is loaded already; a corrupt file throws and leaves its key lines as they were.
        /// </summary>
        public static void LoadContent(InputKeyboardImpl keyboard)
        {
            if (keyboard.IsLoaded)
            {
                return;
            }
            Read(keyboard, true);
            keyboard.IsLoaded = true;
        }

        /// <summary>
        /// The listed keyboard itself with that author, name and version, or null.
        /// </summary>
        public static InputKeyboardImpl Find(string author, string name, int version)
        {
            return InputKeyboards.FirstOrDefault(k => k.Author == author && k.Name == name && k.Version == version);
        }

        private static void Read(InputKeyboardImpl keyboard, bool content)
        {
            List<string> lines = LocalFile.Read(keyboard.Path, Magic, CorruptKey, out _);
            string name = LocalFile.Unescape(LocalFile.Value(lines.ElementAtOrDefault(0), "Name", CorruptKey));
            string author = LocalFile.Unescape(LocalFile.Value(lines.ElementAtOrDefault(1), "Author", CorruptKey));
            int version;
            if (!int.TryParse(LocalFile.Value(lines.ElementAtOrDefault(2), "Version", CorruptKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
            {
                throw LocalFile.Corrupt(CorruptKey);
            }
            keyboard.Name = name;
            keyboard.Author = author;
            keyboard.Version = version;
            if (!content)
            {
                return;
            }
            ObservableCollection<InputKeyboardImpl.KeyLine> keyLines = new ObservableCollection<InputKeyboardImpl.KeyLine>();
            foreach (string line in lines.Skip(3))
            {
                if (line == LineMark)
                {
                    keyLines.Add(new InputKeyboardImpl.KeyLine());
                }
                else
                {
                    AddKey(line, keyLines.LastOrDefault());
                }
            }
            keyboard.KeyLines = keyLines;
        }

        /// <summary>
        /// Adds the key of a <c>KeyCode\twidth\tmargin\thome(0|1)</c> line to <paramref name="parent"/>.
        /// </summary>
        private static void AddKey(string line, InputKeyboardImpl.KeyLine parent)
        {
            string[] fields = line.Split('\t');
            WTKeyCode code;
            double width, margin;
            if (parent == null || fields.Length != 4
                || !Enum.TryParse(fields[0], out code) || !Enum.IsDefined(typeof(WTKeyCode), code)
                || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out margin)
                || (fields[3] != "0" && fields[3] != "1"))
            {
                throw LocalFile.Corrupt(CorruptKey);
            }
            parent.KeyTops.Add(new InputKeyboardImpl.KeyTop()
            {
                KeyCode = code, Height = 1, Width = width, Margin = margin, IsHome = fields[3] == "1",
                Parent = parent, IsReorderable = true,
            });
        }
    }
}
