// A small working replacement for the outside library's text file layout, shared by word lists,
// keyboards and input methods: one item a line, a magic first line, a signature last line.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using com.garvilin.Common.IO;
using com.garvilin.Common.Log;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;

namespace com.garvilin.WeatherTyping.model
{
    public static class LocalFile
    {
        private const string SignatureKey = "Signature";

        /// <summary>
        /// Escapes a backslash, TAB, CR and LF with a backslash, so free text stays on one line
        /// and in one field.
        /// </summary>
        public static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static string Unescape(string text)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    c = text[i] == 't' ? '\t' : text[i] == 'r' ? '\r' : text[i] == 'n' ? '\n' : text[i];
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes the lines, then the line that signs the UTF-8 bytes of all of them.
        /// </summary>
        public static void Write(File file, IEnumerable<string> lines, Signature signature)
        {
            StringBuilder text = new StringBuilder();
            foreach (string line in lines)
            {
                text.Append(line).Append('\n');
            }
            string value = signature.Sign(Encoding.UTF8.GetBytes(text.ToString()));
            text.Append(SignatureKey + ":" + signature.Name + ":" + signature.ExtractPublicKey() + ":" + value + "\n");
            System.IO.File.WriteAllText(file.Path, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Reads the lines after the magic first line, without the signature line, which goes to
        /// <paramref name="signature"/> (null when the file has none). A wrong first line throws
        /// with the text of <paramref name="corruptKey"/>.
        /// </summary>
        public static List<string> Read(string path, string magic, string corruptKey, out Signature signature)
        {
            List<string> lines = new List<string>(System.IO.File.ReadAllLines(path, Encoding.UTF8));
            signature = null;
            if (lines.Count == 0 || lines[0] != magic)
            {
                throw Corrupt(corruptKey);
            }
            lines.RemoveAt(0);
            if (lines.Count > 0 && lines[lines.Count - 1].StartsWith(SignatureKey + ":"))
            {
                string[] parts = lines[lines.Count - 1].Split(':');
                if (parts.Length != 4)
                {
                    throw Corrupt(corruptKey);
                }
                signature = new Signature() { Name = parts[1], PublicKey = parts[2], Value = parts[3] };
                lines.RemoveAt(lines.Count - 1);
            }
            return lines;
        }

        /// <summary>
        /// The value of a "Key:Value" header line; any other line throws with the text of
        /// <paramref name="corruptKey"/>.
        /// </summary>
        public static string Value(string line, string key, string corruptKey)
        {
            if (line == null || !line.StartsWith(key + ":"))
            {
                throw Corrupt(corruptKey);
            }
            return line.Substring(key.Length + 1);
        }

        /// <summary>
        /// Refills <paramref name="list"/> in place with what <paramref name="read"/> makes of each
        /// file of the folder and extension that the two resource names give, in path order; a
        /// file that cannot be read is logged and left out.
        /// </summary>
        public static void Scan<T>(ObservableCollection<T> list, string folderKey, string extensionKey, Func<string, T> read)
        {
            list.Clear();
            string folder = System.IO.Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString(folderKey));
            if (!System.IO.Directory.Exists(folder))
            {
                return;
            }
            string[] paths = System.IO.Directory.GetFiles(folder, "*." + ResourceManager.Instance.GetString(extensionKey));
            Array.Sort(paths, StringComparer.Ordinal);
            foreach (string path in paths)
            {
                try
                {
                    list.Add(read(path));
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out(path + " not read: " + e.Message, LogWriter.LogLevel.ERROR);
                }
            }
        }

        public static Exception Corrupt(string corruptKey)
        {
            return new Exception(ResourceManager.Instance.GetString(corruptKey));
        }
    }
}
