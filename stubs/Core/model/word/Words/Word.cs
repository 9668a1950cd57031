// A small working replacement for the outside library's word: a written form and its reading.
using System.ComponentModel;
using com.garvilin.Common.UI;

namespace com.garvilin.WeatherTyping.model.word.Words
{
    /// <summary>
    /// A row of the word list: Kanji (the written form) and Hira (its reading), both change-notifying.
    /// </summary>
    public class Word : ISmartListItem, INotifyPropertyChanged
    {
        private string _kanji = "";
        private string _hira = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Kanji
        {
            get { return _kanji; }
            set { _kanji = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Kanji")); }
        }
        public string Hira
        {
            get { return _hira; }
            set { _hira = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Hira")); }
        }
    }
}
