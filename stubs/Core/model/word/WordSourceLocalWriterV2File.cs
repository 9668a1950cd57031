// A small working replacement for the outside library's word list writer (file format version 2).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.garvilin.Common.IO;
using com.garvilin.Common.Security;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.word.Words;

namespace com.garvilin.WeatherTyping.model.word
{
    /// <summary>
    /// Writes a word list: the header, then per part a "Part" line and one "kanji TAB hira" line a word.
    /// </summary>
    public class WordSourceLocalWriterV2File
    {
        /// <summary>The first line of a version 2 word list.</summary>
        internal const string Magic = "WTWordList\t2";
        internal const string PartLine = "Part";

        private readonly File _file;

        public WordSourceLocalWriterV2File(File file)
        {
            _file = file;
        }

        public void Write(WordSourceLocal source, Signature signature)
        {
            List<string> lines = new List<string>()
            {
                Magic,
                "Name:" + source.Name,
                "Author:" + source.Author,
                "Language:" + source.Language,
                "Memo:" + LocalFile.Escape(source.Memo),
            };
            foreach (ObservableCollection<ISmartListItem> part in source.Words)
            {
                lines.Add(PartLine);
                foreach (Word word in part)
                {
                    lines.Add(LocalFile.Escape(word.Kanji) + "\t" + LocalFile.Escape(word.Hira));
                }
            }
            LocalFile.Write(_file, lines, signature);
        }
    }
}
