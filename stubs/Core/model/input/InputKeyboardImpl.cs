// A small working replacement for the outside library's keyboard model: key lines of key tops.
using System.Collections.ObjectModel;
using System.ComponentModel;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.plugin.input;

namespace com.garvilin.WeatherTyping.model.input
{
    /// <summary>
    /// A keyboard: its header and its key lines, from the top line down.
    /// </summary>
    public class InputKeyboardImpl
    {
        public string Path { get; set; }
        public string Name { get; set; } = "";
        public string Author { get; set; } = "";
        public int Version { get; set; }
        /// <summary>True once the key lines have been read from the file.</summary>
        public bool IsLoaded { get; set; }
        public ObservableCollection<KeyLine> KeyLines { get; set; } = new ObservableCollection<KeyLine>();

        /// <summary>
        /// A line of keys, or the stock of keys not placed on the keyboard.
        /// </summary>
        public class KeyLine : IGroup
        {
            public ObservableCollection<KeyTop> KeyTops { get; set; } = new ObservableCollection<KeyTop>();
            public bool IsStock { get; set; }

            public void Remove(IData item)
            {
                KeyTops.Remove(item as KeyTop);
            }

            /// <summary>
            /// Puts the item just before <paramref name="before"/>, or last when that is not in the line.
            /// </summary>
            public void Insert(IData before, IData item)
            {
                int index = KeyTops.IndexOf(before as KeyTop);
                if (index < 0)
                {
                    KeyTops.Add(item as KeyTop);
                }
                else
                {
                    KeyTops.Insert(index, item as KeyTop);
                }
            }
        }

        /// <summary>
        /// A key. Width and Margin (the gap before it) are in key units.
        /// </summary>
        public class KeyTop : IData, INotifyPropertyChanged
        {
            private double _width;
            private double _margin;
            private bool _isHome;

            public event PropertyChangedEventHandler PropertyChanged;

            public WTKeyCode KeyCode { get; set; }
            public double Height { get; set; }
            public double Width
            {
                get { return _width; }
                set { _width = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Width")); }
            }
            public double Margin
            {
                get { return _margin; }
                set { _margin = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Margin")); }
            }
            public bool IsHome
            {
                get { return _isHome; }
                set { _isHome = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHome")); }
            }
            public IGroup Parent { get; set; }
            public bool IsReorderable { get; set; }
            /// <summary>The zero-width item the keyboard control keeps last in each line.</summary>
            public bool IsPlaceHolder { get; set; }
            /// <summary>A real key in a key line, not in the stock.</summary>
            public bool IsFree
            {
                get { return !IsPlaceHolder && Parent is KeyLine line && !line.IsStock; }
            }
        }
    }
}
