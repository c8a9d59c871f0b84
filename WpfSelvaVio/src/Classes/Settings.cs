/*
 * Holds the user settings: main window size, maximized state and location, the discovery address,
 * and a map from adapter description to IP. They are persisted through an AppSettings store in
 * settings.xml, inside a folder the caller gives. The constructor sets defaults first, then
 * creates the folder and loads the file. Any failure there is only logged, and whatever values
 * were set so far remain. Save clears the store and writes every property back. The adapter map
 * travels as one semicolon-separated string of description;ip pairs, which LoadFromSettings splits
 * apart again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BrarolioLib.AppSettings;
using Wpf_SelvaVio.Data;
using Size = System.Drawing.Size;

namespace Wpf_SelvaVio.Classes {
    public class Settings {
        private readonly string strFName;
        private readonly string strDir;
        private Dictionary<string, string> _NetsIFDescr;
        /// <summary>
        /// Becomes false only when the constructor gets through loading. While it is true, Save
        /// passes the file name to AppSettings.Save; otherwise it calls the parameterless overload.
        /// </summary>
        private bool _bXmlFileNotCreated = true;

        public Size MainFormSize { get; set; }
        public bool MainFormMaximized { get; set; }
        public Point MainFormLocation { get; set; }
        /// <summary>
        /// Where the network modules' discovery request goes (Tibbo broadcast, Digi group); empty
        /// keeps each module's own address.
        /// </summary>
        public string DiscoveryAddress { get; set; }
        /// <summary>
        /// Keys are adapter descriptions and values their IPv4 as text. This is the dictionary
        /// shape that Global.GetSelectedNetworkInterface takes.
        /// </summary>
        public Dictionary<string, string> NetsIFDescr {
            get { return _NetsIFDescr; }
            set { _NetsIFDescr = value; }
        }
        
        public NetworkInterfaces NetworkInterfaces {
            get {
                // A new list is built on every read, so edits to it never reach NetsIFDescr. The
                // foreach throws if NetsIFDescr has been set to null.
                NetworkInterfaces netIfs = new NetworkInterfaces();
                foreach (var v in NetsIFDescr) {
                    netIfs.Add(new NetworkInterface(){Description = v.Key, Ip = v.Value});
                }
                return netIfs;
            }
        }

        private class SectNames {
            public const string MAIN_FORM = "MAIN_FORM";
            public const string CONNECTION = "CONNECTION";
            public const string LIST_COL_SIZE = "LIST_COL_SIZE";
        }
        private class KeyNames {
            public const string Size = "Size";
            public const string Maximized = "Maximized";
            public const string Width = "Width";
            public const string Height = "Height";
            public const string Location = "Location";
            public const string SpliterMain = "SpliterMain";
            public const string ListColSize = "ListColSize";

            public const string NetIf = "NetIf";
            public const string DiscoveryAddress = "DiscoveryAddress";
        }

        public Settings(string path) {
            // Must be assigned before strFName, because UserSettingsFile is computed from
            // UserSettingsLocation.
            UserSettingsLocation = path;
            strDir = UserSettingsLocation;
            strFName = UserSettingsFile;
            // Defaults are set before loading because each GetVal call is passed the current
            // property value. Keys absent from the file therefore leave these defaults in the
            // properties.
            DefInit();
            try {
                if (!Directory.Exists(strDir)) {
                    Directory.CreateDirectory(strDir);
                }

                apMgr = new AppSettings(strFName);
                LoadSettings();
                _bXmlFileNotCreated = false;
            }
            catch (Exception e) {
                // After a failure apMgr may still be null. Save copes with that: SaveOnSettings
                // creates a store, and the flag still being true makes it save to strFName.
                Log.WriteStringToLog(e, ".ctor");
            }
        }

        private void DefInit() {
            MainFormSize = new Size(800, 640);
            MainFormMaximized = false;
            MainFormLocation = new Point(0, 0);
            NetsIFDescr = new Dictionary<string, string>();
            DiscoveryAddress = "";
        }

        public void Save() {
            if (!Directory.Exists(strDir)) Directory.CreateDirectory(strDir);
            SaveOnSettings();
            if (_bXmlFileNotCreated)
                apMgr.Save(strFName); //First time save
            else
                apMgr.Save();
        }

        public string UserSettingsFile => Path.Combine(UserSettingsLocation, "settings.xml");
        public string UserSettingsLocation { get; set; }

        AppSettings apMgr;

        private static string SettingsFolderName => Const.SETTINGS_APP_DIR;

        private void LoadSettings() {
            if (apMgr != null) {
                apMgr.Load();
                LoadFromSettings();
            }
        }


        private void LoadFromSettings() {
            //FrmSize
            MainFormSize = (Size) apMgr.GetVal(SectNames.MAIN_FORM, KeyNames.Size, MainFormSize);
            MainFormMaximized = (bool) apMgr.GetVal(SectNames.MAIN_FORM, KeyNames.Maximized, MainFormMaximized);
            MainFormLocation = (Point) apMgr.GetVal(SectNames.MAIN_FORM, KeyNames.Location, MainFormLocation);

            DiscoveryAddress = (string) apMgr.GetVal(SectNames.CONNECTION, KeyNames.DiscoveryAddress, DiscoveryAddress);
            string sNetIfs = "";
            sNetIfs = (string) apMgr.GetVal(SectNames.CONNECTION, KeyNames.NetIf, sNetIfs);
            var s = sNetIfs.Split(';');
            if (s != null) {
                _NetsIFDescr.Clear();
                for (var i = 0; i < s.Count(); i += 2) { //par ognuno inserisco descrizione e Ip della scheda di rete
                    // Blank keys are skipped, and so are descriptions already present, so the
                    // first pair for a description wins.
                    if (s[i].Trim().Length > 0 && !_NetsIFDescr.ContainsKey(s[i])) {
                        if (s.Length > i + 1) {
                            if (!string.IsNullOrEmpty(s[i + 1]))
                                _NetsIFDescr.Add(s[i], s[i + 1]);
                            else
                                _NetsIFDescr.Add(s[i], "0.0.0.0");
                        }
                        else {
                            _NetsIFDescr.Add(s[i], "0.0.0.0");
                            break;
                        }
                    }
                }
            }
        }

        private void SaveOnSettings() {
            // Covers the case where the constructor failed before the store was created.
            if (apMgr == null) apMgr = new AppSettings();
            // The store is emptied first, so only the sections written below survive a save.
            apMgr.RemoveAll();
            apMgr.SetVal(SectNames.MAIN_FORM, KeyNames.Size, MainFormSize);
            apMgr.SetVal(SectNames.MAIN_FORM, KeyNames.Maximized, MainFormMaximized);
            apMgr.SetVal(SectNames.MAIN_FORM, KeyNames.Location, MainFormLocation);

            string sNetIfs = "";
            foreach (var v in _NetsIFDescr) sNetIfs += v.Key + ";" + v.Value + ";";

            apMgr.SetVal(SectNames.CONNECTION, KeyNames.NetIf, sNetIfs);
            apMgr.SetVal(SectNames.CONNECTION, KeyNames.DiscoveryAddress, DiscoveryAddress ?? "");
        }
    }
}
