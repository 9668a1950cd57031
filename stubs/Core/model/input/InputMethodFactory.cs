// A small working replacement for the outside library's input method list and reader.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using com.garvilin.Common.Security;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// The input methods of the input method folder, and the reading of their files.
    /// </summary>
    public static class InputMethodFactory
    {
        private const string Corrupt = "ErrorInputMethodCorrupt";

        public static ObservableCollection<InputMethod> InputMethods { get; } = new ObservableCollection<InputMethod>();

        /// <summary>
        /// Rescans the folder, reading each file's header; a file that cannot be read is logged
        /// and left out.
        /// </summary>
        public static void Init()
        {
            LocalFile.Scan(InputMethods, "FolderInputMethod", "InputMethodExt", path =>
            {
                InputMethodLocal im = new InputMethodLocal { Path = path };
                Read(im, true);
                return (InputMethod)im;
            });
        }

        /// <summary>
        /// Reads the whole file into the input method, unless it is loaded already.
        /// </summary>
        public static void LoadContent(InputMethodLocal im)
        {
            if (!im.IsLoaded)
            {
                Read(im, false);
                im.IsLoaded = true;
            }
        }

        private static void Read(InputMethodLocal im, bool headerOnly)
        {
            Signature signature;
            List<string> lines = LocalFile.Read(im.Path, InputMethodLocalWriter.Magic, Corrupt, out signature);
            try
            {
                im.Name = LocalFile.Value(lines[0], "Name", Corrupt);
                im.Author = LocalFile.Value(lines[1], "Author", Corrupt);
                im.Version = int.Parse(LocalFile.Value(lines[2], "Version", Corrupt), CultureInfo.InvariantCulture);
                string language = LocalFile.Value(lines[3], "Language", Corrupt);
                im.Language = language.Length == 0 ? new List<string>() : language.Split(',').ToList();
                string[] keyFilter = LocalFile.Value(lines[4], "KeyFilter", Corrupt).Split('\t');
                string[] inputFilter = LocalFile.Value(lines[5], "InputFilter", Corrupt).Split('\t');
                im.KeyFilterModule = keyFilter[0];
                im.KeyFilterName = keyFilter[1];
                im.InputFilterModule = inputFilter[0];
                im.InputFilterName = inputFilter[1];
                if (headerOnly)
                {
                    return;
                }
                List<Dictionary<WTKeyCode, string>> maps = new List<Dictionary<WTKeyCode, string>>();
                Dictionary<WTKeyCode, string> map = null;
                Dictionary<string, double?> weight = new Dictionary<string, double?>();
                foreach (string line in lines.Skip(6))
                {
                    string[] fields = (line.StartsWith("Weight:") ? line.Substring(7) : line).Split('\t');
                    if (fields.Length != 2 && !line.StartsWith("Plane:"))
                    {
                        throw LocalFile.Corrupt(Corrupt);
                    }
                    if (line.StartsWith("Plane:"))
                    {
                        int plane = int.Parse(line.Substring(6), CultureInfo.InvariantCulture);
                        while (maps.Count <= plane)
                        {
                            maps.Add(null);
                        }
                        maps[plane] = map = new Dictionary<WTKeyCode, string>();
                    }
                    else if (line.StartsWith("Weight:"))
                    {
                        weight[LocalFile.Unescape(fields[0])] = fields[1].Length == 0 ? (double?)null : double.Parse(fields[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        map[Enum.Parse<WTKeyCode>(fields[0])] = LocalFile.Unescape(fields[1]);
                    }
                }
                im.InputFilterKeyMaps = maps;
                im.Weight = weight;
            }
            catch (Exception)
            {
                throw LocalFile.Corrupt(Corrupt);
            }
        }
    }
}
