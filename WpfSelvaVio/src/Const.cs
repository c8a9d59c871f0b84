using System;
using System.IO;
using System.Reflection;

namespace Wpf_SelvaVio
{
    public static class Const
    {
        public static readonly string APP_VER = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// The user's settings folder; the log files are kept in its Logs subfolder.
        /// </summary>
        public static readonly string SETTINGS_APP_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelvaVio");
        public static readonly string SETTINGS_LOG_DIR = Path.Combine(SETTINGS_APP_DIR, "Logs");
    }
}
