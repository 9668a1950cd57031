// A small working replacement for the outside library's word comparer.
using System;
using System.Collections.Generic;

namespace com.garvilin.WeatherTyping.model.word.Words
{
    /// <summary>
    /// Two words are the same when their Kanji and Hira are.
    /// </summary>
    public class WordSelector : IEqualityComparer<Word>
    {
        public bool Equals(Word x, Word y)
        {
            return x.Kanji == y.Kanji && x.Hira == y.Hira;
        }

        public int GetHashCode(Word word)
        {
            return HashCode.Combine(word.Kanji, word.Hira);
        }
    }
}
