using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.WTEditor.view;
using pm = com.garvilin.Common.IO.PathManager;
using rm = com.garvilin.Common.Resource.ResourceManager;
using res = com.garvilin.WeatherTyping.WTEditor.Properties.Resources;

namespace com.garvilin.WeatherTyping.WTEditor
{
    /// <summary>
    /// The editor's settings, kept as JSON in the config file under the write path.
    /// </summary>
    public class WTEditorConfig
    {
        private static WTEditorConfig _instance;

        /// <summary>
        /// Read from the config file on first use; the defaults when there is none.
        /// </summary>
        public static WTEditorConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    string path = FilePath();
                    _instance = File.Exists(path) ? JsonSerializer.Deserialize<WTEditorConfig>(File.ReadAllText(path)) : new WTEditorConfig();
                }
                return _instance;
            }
        }

        [JsonInclude, JsonPropertyName("Language")]
        private string _language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? res.PreferenceLanguageJapanese : res.PreferenceLanguageEnglish;

        /// <summary>
        /// The display name of the editor's language. A new value is saved, switches the
        /// resources' culture and has PageMain rebuilt in it on its next use.
        /// </summary>
        [JsonIgnore]
        public string Language
        {
            get { return _language; }
            set
            {
                if (value == _language)
                {
                    return;
                }
                _language = value;
                Save();
                ApplyCulture();
                PageMain.Reconstruct();
            }
        }

        public string FileName { get; set; }
        public SizeManager SizeManager { get; set; } = new SizeManager();

        /// <summary>
        /// Points the resource lookups (code and XAML) at the culture of Language.
        /// </summary>
        public void ApplyCulture()
        {
            CultureInfo culture = new CultureInfo(_language == res.PreferenceLanguageJapanese ? "ja" : "en");
            rm.Instance.Culture = culture;
            res.Culture = culture;
        }

        public void Save()
        {
            File.WriteAllText(FilePath(), JsonSerializer.Serialize(this));
        }

        private static string FilePath()
        {
            return Path.Combine(pm.GetWritePath(), rm.Instance.GetString("ConfigFile"));
        }
    }
}
