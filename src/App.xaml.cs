/*
 * Starts the editor: strings and culture first, then plug-ins, the data folders and the three
 * lists, and the main window last. The error key names the stage that is running. A failure shows
 * that stage's message, is logged with the full exception and ends the application.
 */
using System;
using System.IO;
using System.Windows;
using com.garvilin.Common.IO;
using com.garvilin.Common.Log;
using com.garvilin.Common.Plugin;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.model.word;
using com.garvilin.WeatherTyping.WTEditor.view;
using rm = com.garvilin.Common.Resource.ResourceManager;

namespace com.garvilin.WeatherTyping.WTEditor
{
    /// <summary>
    /// Start-up: the config and its language, the plug-ins, the three lists, then the window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string error = "ErrorInitApp";
            try
            {
                // This comes first because the culture, the folder names and every error message
                // are read through this resource manager.
                rm.Instance.Resources = WTEditor.Properties.Resources.ResourceManager;
                WTEditorConfig.Instance.ApplyCulture();
                error = "ErrorPlugin";
                PluginLoader.Load(AppContext.BaseDirectory);
                // Only plug-in loading has its own message, so later failures report the general
                // start-up error.
                error = "ErrorInitApp";
                // The save dialogs open in these folders, and the summary lists them.
                foreach (string folder in new[] { "FolderWord", "FolderInputMethod", "FolderInputKeyboard" })
                {
                    // CreateDirectory leaves an existing folder as it is. The factories below scan
                    // these folders.
                    Directory.CreateDirectory(Path.Combine(PathManager.GetWritePath(), rm.Instance.GetString(folder)));
                }
                WordSourceFactory.Init();
                InputMethodFactory.Init();
                InputKeyboardFactory.Init();
                WTEditor.MainWindow window = new WTEditor.MainWindow();
                window.Show();
                // Plug-ins that failed to load do not stop start-up, and the window, already
                // shown, reports them once.
                if (PluginLoader.Failures.Count > 0)
                {
                    window.OnError(rm.Instance.GetString("ErrorPluginLoad"));
                }
                window.Navigate(PageMain.Instance());
            }
            catch (Exception ex)
            {
                LogWriter.Instance.Out("Start-up failed: " + ex, LogWriter.LogLevel.ERROR);
                MessageBox.Show(rm.Instance.GetString(error), "WTEditor", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }
    }
}
