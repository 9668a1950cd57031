// A small working replacement for the outside library's file-backed word list.
using System.Collections.ObjectModel;
using com.garvilin.Common.UI;

namespace com.garvilin.WeatherTyping.model.word
{
    /// <summary>
    /// A word list kept in a file of the word folder: its parts, each a list of Words.Word rows.
    /// </summary>
    public class WordSourceLocal : WordSource
    {
        public ObservableCollection<ObservableCollection<ISmartListItem>> Words { get; set; } = new ObservableCollection<ObservableCollection<ISmartListItem>>();
    }
}
