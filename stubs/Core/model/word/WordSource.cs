// A small working replacement for the outside library's word list header.
using System.ComponentModel;
using com.garvilin.Common.Security;

namespace com.garvilin.WeatherTyping.model.word
{
    /// <summary>
    /// A word list's file path, header and signer. The header fields notify changes, so the edit
    /// page's text boxes show what a load puts there.
    /// </summary>
    public class WordSource : INotifyPropertyChanged
    {
        private string _name = "";
        private string _author = "";
        private string _language = "";
        private string _memo = "";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The file, or null for a list not yet saved.</summary>
        public string Path { get; set; }
        public string Name
        {
            get { return _name; }
            set { _name = value; Changed("Name"); }
        }
        public string Author
        {
            get { return _author; }
            set { _author = value; Changed("Author"); }
        }
        public string Language
        {
            get { return _language; }
            set { _language = value; Changed("Language"); }
        }
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; Changed("Memo"); }
        }
        /// <summary>The signer read from the file, null when it has none.</summary>
        public Signature Signature { get; set; }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
