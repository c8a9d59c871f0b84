/*
 * Keeps one UserSettings per process, loaded lazily from UserSettings.json on first use of
 * Instance and written back by Save, which raises Saved on success. Load and Save log errors
 * instead of throwing, so a missing or unreadable file gives default settings. RecentFiles keeps a
 * most-recent-first list of show paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The user's settings of the program (last show, recent show files, scan colours), stored as
    /// JSON in the application's settings folder.
    /// </summary>
    public partial class UserSettings
    {
        private static readonly string FilePath = Path.Combine(Const.SETTINGS_APP_DIR, "UserSettings.json");
        private static UserSettings _instance;

        public static UserSettings Instance => _instance ?? (_instance = Load());

        public event EventHandler Saved;

        public string _LastOpenedShowPath { get; set; } = "";

        public RecentFiles RecentFiles { get; set; } = new RecentFiles();

        public Dictionary<string, Color> _DataSeriesColors { get; set; }

        private static UserSettings Load()
        {
            try
            {
                // A file holding JSON null deserializes to null, hence the fallback to defaults.
                if (File.Exists(FilePath))
                    return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(FilePath)) ?? new UserSettings();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "UserSettings.Load");
            }
            return new UserSettings();
        }

        public void Save()
        {
            try
            {
                // Creates the settings folder on the first save; Saved is raised only after the
                // write succeeded.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
                Saved?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "UserSettings.Save");
            }
        }
    }

    /// <summary>
    /// The show files opened last, newest first, at most MAX_FILES.
    /// </summary>
    public class RecentFiles : List<string>
    {
        public const int MAX_FILES = 10;

        public void AddFile(string path)
        {
            // Removing first keeps each path once, so re-adding the third entry moves it to the
            // front. With 11 entries after the insert, RemoveRange(10, 1) drops the oldest.
            Remove(path);
            Insert(0, path);
            if (Count > MAX_FILES)
                RemoveRange(MAX_FILES, Count - MAX_FILES);
        }
    }
}
