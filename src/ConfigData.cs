/*
 * Holds the application's runtime configuration. Load finds the executable's folder, creates a
 * per-user folder under roaming application data, records the command-line arguments and locates
 * the config folder. It then reads the JSON preferences and writes defaults back when reading
 * fails. Preferences are read and written through a TransactionDataBlock named preferences.json in
 * that per-user folder, so LoadPreferences and SavePreferences depend on Load having set it first.
 * After loading, missing pieces are filled in: a fresh uuid, the default web search engines, and
 * font data for the interface language, which GetSearchUrl and GetFontFamily then draw on.
 */
using System;
using System.Text;
using System.Web;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Win32;
using Newtonsoft.Json;


namespace Effidit
{
    public class ConfigData
    {
        public Preferences Preferences { get { return preferences_; } set { preferences_ = value; } }

        /// <summary>
        /// Reads and writes straight through to preferences_, so assigning a new Preferences object
        /// changes what this returns.
        /// </summary>
        public LanguageId InterfaceLanguage { get { return preferences_.interface_lang; } set { preferences_.interface_lang = value; } }

        public ElsaRioConfiguration ElsaRioConfig { get { return preferences_.elsario; } set { preferences_.elsario = value; } }


        /// <summary>
        /// Returns the shared instance, which is reinitialised at the start of each Load.
        /// </summary>
        public DomainMap GetDomainMap() { return domain_map_; }

        /////////////////////////////////////////////////////

        public DirectoryInfo AppDir { get { return app_dir_; } }
        public string AppPath { get { return app_path_; } }
        public DirectoryInfo UserAppDir { get { return user_app_dir_; } }
        public List<string> CommandLineArgs { get { return command_line_args_; } }

        /// <summary>
        /// Settable, but Load overwrites it with the executable's folder or that folder's parent.
        /// </summary>
        public DirectoryInfo ConfigDir { get { return config_dir_; } set { config_dir_ = value; } }
        public DirectoryInfo DataRootDir { get { return data_root_dir_; } set { data_root_dir_ = value; } }


        public Color DefaultBackgroundColor { get; set; }
        public Color DefaultForegroundColor { get; set; }

        public Color DarkBackgroundColor { get; set; }
        public Color DarkForegroundColor { get; set; }

        public Color BlueBackgroundColor { get; set; }
        public Color BlueForegroundColor { get; set; }

        /// <summary>
        /// get current font family
        /// </summary>
        /// <returns></returns>
        public FontFamily GetFontFamily()
        {
            // A null or empty font_family falls back to the shared default family instead of
            // building a FontFamily from an empty name.
            return new FontFamily(string.IsNullOrEmpty(this.Preferences.font_family)
                ? Effidit.Preferences.FontData.DefaultFontFamily
                : this.Preferences.font_family);
        }

        /////////////////////////////////////////////////////

        public bool Load(string file_name)
        {
            bool is_ok = true;

            domain_map_.Init();

            // app paths
            app_path_ = Assembly.GetExecutingAssembly().Location;
            // Location is the full path of the running assembly, so its parent is the folder the
            // program runs from.
            app_dir_ = Directory.GetParent(app_path_);

            // init the roaming folder
            DirectoryInfo roaming_dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Tencent");
            // Both the outer and inner folders are created on first run so the preferences store
            // can be opened inside the inner one.
            if (!roaming_dir.Exists)
            {
                roaming_dir.Create();
            }
            user_app_dir_ = new DirectoryInfo(roaming_dir + "/Effidit");
            if (!user_app_dir_.Exists)
            {
                user_app_dir_.Create();
            }

            // command line args
            command_line_args_ = Environment.GetCommandLineArgs().ToList();
            // Normalised to an empty list so callers can enumerate it without a null check.
            if (command_line_args_ == null)
            {
                command_line_args_ = new List<string>();
            }

            config_name_ = file_name;

            // to support: running in Visutal Studio
            config_dir_ = app_dir_;
            // config_dir_ stays at the executable's folder unless the file is missing there and
            // present one level up; if neither holds, it still points at the executable's folder.
            // For example, with the program in bin/Debug and the file only in bin, config_dir_
            // becomes bin.
            if (!File.Exists(app_dir_ + "/" + config_name_))
            {
                FileInfo config_info = new FileInfo(app_dir_ + "/../" + config_name_);
                if (File.Exists(config_info.FullName))
                {
                    config_dir_ = config_info.Directory;
                }
            }

            // load preferences
            if (!LoadPreferences())
            {
                // Reached when the stored file is missing or unreadable; LoadPreferences has
                // already put defaults in place, so this writes them out as the new file.
                this.SavePreferences();
            }

            return is_ok;
        }

        /// <summary>
        /// Uses user_app_dir_, which Load sets, so calling this before Load fails. The data block
        /// chooses which stored file path is read.
        /// </summary>
        public bool LoadPreferences()
        {
            TransactionDataBlock config_db = new TransactionDataBlock();
            bool is_ok = config_db.Init(user_app_dir_.FullName, "preferences.json");
            if (is_ok)
            {
                string file_path = config_db.GetFilePathForLoading();
                is_ok = LoadPreferences(file_path);
            }

            if (!is_ok)
            {
                // Any failure discards partial state and starts again from the constructor
                // defaults.
                preferences_ = new Preferences();
            }

            if (string.IsNullOrEmpty(preferences_.uuid))
            {
                // Filled only when absent and kept by the next save, so the id stays stable across
                // runs; the "D" format is the hyphenated 36-character form.
                preferences_.uuid = Guid.NewGuid().ToString("D");
            }

            // Seeds the engine list and the two default selections only when the stored list is
            // null or empty, so a saved list is kept.
            if (preferences_.web_search_engines == null || preferences_.web_search_engines.Count <= 0)
            {
                InitWebSearchEngines();
            }

            // Runs after every load, including the fallback to defaults, so font data follows the
            // loaded interface language.
            Effidit.Preferences.FontData.Init(preferences_.interface_lang);

            return is_ok;
        }

        /// <summary>
        /// Returns false only when reading or parsing throws; an empty file leaves preferences_
        /// unchanged and still returns true.
        /// </summary>
        public bool LoadPreferences(string file_path)
        {
            bool is_ok = true;
            try
            {
                string json_str = File.ReadAllText(file_path, UTF8Encoding.UTF8);
                if (!string.IsNullOrEmpty(json_str))
                {
                    preferences_ = JsonConvert.DeserializeObject<Preferences>(json_str);
                }
            }
            catch (Exception)
            {
                is_ok = false;
            }

            return is_ok;
        }

        /// <summary>
        /// Uses the same store and file name as LoadPreferences, so what is saved here is what the
        /// next load reads. Returns false if the store fails to initialise or if serialising or
        /// writing throws.
        /// </summary>
        public bool SavePreferences()
        {
            TransactionDataBlock config_db = new TransactionDataBlock();
            bool is_ok = config_db.Init(user_app_dir_.FullName, "preferences.json");
            try
            {
                string json_str = JsonConvert.SerializeObject(preferences_);
                string[] str_arr = { json_str };
                config_db.SaveText(str_arr);
            }
            catch (Exception)
            {
                is_ok = false;
            }
            return is_ok;
        }

        public string GetSearchUrl(string query_str, bool is_encoded = true)
        {
            // The query's script picks both the engine (the Chinese or the English selection) and
            // which of that engine's two URLs is used.
            bool is_chinese = StringUtil.IsChineseText(query_str);
            var res = is_chinese ? preferences_.web_search_engine_zh : preferences_.web_search_engine_en;
            string url = null;
            if (res != null)
            {
                url = is_chinese ? res.ZhUrl : res.EnUrl;
            }
            string search_url = null;
            if (!string.IsNullOrEmpty(url))
            {
                // When is_encoded is true the caller has already encoded the query and it is
                // inserted as-is; otherwise it is URL-encoded here, e.g. "hello world" becomes
                // "hello+world" before it replaces {query}.
                string search_str = is_encoded ? query_str : System.Web.HttpUtility.UrlEncode(query_str);
                search_url = url.Replace("{query}", search_str);
            }
            // Null when no engine is selected for that language or its URL is null or empty.
            return search_url;
        }

        ////////////////////////////////////////////////////////////

        private void InitWebSearchEngines()
        {
            // Builds six entries: four ready-made engines and two customizable ones, each of the
            // latter holding an empty string in one URL argument of Set and null in the other. The
            // first entry becomes the English default and the fourth the Chinese default.
            var engines = new List<WebSearchEngineSpec>();

            WebSearchEngineSpec engine = new WebSearchEngineSpec();
            engine.Set("Bing", "必应", @"https://www.bing.com/search?q={query}", @"https://www.bing.com/search?q={query}");
            engines.Add(engine);
            preferences_.web_search_engine_en = engine;

            engine = new WebSearchEngineSpec();
            engine.Set("Google", "谷歌", @"https://www.google.com/search?q={query}", @"https://www.google.com/search?q={query}");
            engines.Add(engine);

            engine = new WebSearchEngineSpec();
            engine.Set("Baidu", "百度", null, @"https://www.baidu.com/s?wd={query}");
            engines.Add(engine);

            engine = new WebSearchEngineSpec();
            engine.Set("Sogou", "搜狗", null, @"https://www.sogou.com/web?query={query}");
            engines.Add(engine);
            preferences_.web_search_engine_zh = engine;

            engine = new WebSearchEngineSpec();
            engine.Set("[Customized]", "[自定义]", @"", null);
            engines.Add(engine);

            engine = new WebSearchEngineSpec();
            engine.Set("[Customized]", "[自定义]", null, @"");
            engines.Add(engine);

            preferences_.web_search_engines = engines;
        }

        /////////////////////////////////////////////////////

        Preferences preferences_ = new Preferences();
        DomainMap domain_map_ = new DomainMap();

        /////////////////////////////////////////////////////

        DirectoryInfo app_dir_;
        string app_path_;

        /// <summary>
        /// Per-user folder that holds preferences.json; null until Load runs.
        /// </summary>
        DirectoryInfo user_app_dir_;

        List<string> command_line_args_;

        DirectoryInfo config_dir_;
        DirectoryInfo data_root_dir_;

        string config_name_;
    }
}
