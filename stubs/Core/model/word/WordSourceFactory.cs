// A small working replacement for the outside library's word list reader and folder scan.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.garvilin.Common.Security;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.word.Words;

namespace com.garvilin.WeatherTyping.model.word
{
    /// <summary>
    /// Lists the word folder's files and reads a word list file.
    /// </summary>
    public class WordSourceFactory
    {
        private const string CorruptKey = "ErrorWordCorrupt";

        /// <summary>The word lists of the word folder, headers only; Init refills it in place.</summary>
        public static ObservableCollection<WordSource> Words { get; } = new ObservableCollection<WordSource>();

        /// <summary>
        /// Rescans &lt;write path&gt;/&lt;FolderWord&gt;/*.&lt;WordExt&gt;; a file that cannot be
        /// read is logged and left out.
        /// </summary>
        public static void Init()
        {
            WordSourceFactory factory = new WordSourceFactory();
            LocalFile.Scan(Words, "FolderWord", "WordExt", path =>
            {
                WordSourceLocal source = new WordSourceLocal();
                factory.CreateWordSource(path, true, source);
                return (WordSource)source;
            });
        }

        /// <summary>
        /// Reads the file into <paramref name="target"/>: its path, header and signer, and unless
        /// <paramref name="headerOnly"/>, its parts (target.Words is cleared, then refilled, so
        /// bindings to it stay). A wrong first line or a malformed line throws.
        /// </summary>
        public void CreateWordSource(string path, bool headerOnly, WordSourceLocal target)
        {
            Signature signature;
            List<string> lines = LocalFile.Read(path, WordSourceLocalWriterV2File.Magic, CorruptKey, out signature);
            if (lines.Count < 4)
            {
                throw LocalFile.Corrupt(CorruptKey);
            }
            target.Name = LocalFile.Value(lines[0], "Name", CorruptKey);
            target.Author = LocalFile.Value(lines[1], "Author", CorruptKey);
            target.Language = LocalFile.Value(lines[2], "Language", CorruptKey);
            target.Memo = LocalFile.Unescape(LocalFile.Value(lines[3], "Memo", CorruptKey));
            target.Path = path;
            target.Signature = signature;
            if (headerOnly)
            {
                return;
            }
            target.Words.Clear();
            for (int i = 4; i < lines.Count; i++)
            {
                if (lines[i] == WordSourceLocalWriterV2File.PartLine)
                {
                    target.Words.Add(new ObservableCollection<ISmartListItem>());
                    continue;
                }
                string[] fields = lines[i].Split('\t');
                if (fields.Length != 2 || target.Words.Count == 0)
                {
                    throw LocalFile.Corrupt(CorruptKey);
                }
                target.Words[target.Words.Count - 1].Add(new Word() { Kanji = LocalFile.Unescape(fields[0]), Hira = LocalFile.Unescape(fields[1]) });
            }
        }
    }
}
