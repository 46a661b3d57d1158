/*
 * Holds all user preferences, which the config loader serializes to JSON as a whole, so each
 * public field is a stored setting and its initializer is the default for a fresh install. The
 * constructor fills in the four colour theme specs, and a deserialized file then overwrites
 * whichever fields it contains. Font data lives in one static instance shared by every Preferences
 * object.
 */
using System.Windows.Media;
using System.Collections.Generic;

namespace Effidit
{
    public class Preferences
    {
        public string uuid;
        public LanguageId interface_lang = LanguageId.En;
        public InterfaceMode ui_mode = InterfaceMode.Classic;
        public InterfaceTheme ui_theme = InterfaceTheme.Blue;
        /// <summary>
        /// Kept separately from ui_theme; both start as the blue theme.
        /// </summary>
        public InterfaceTheme ui_theme_light = InterfaceTheme.Blue;

        public bool show_toolbar = true;
        public bool show_status_bar = true;
        public bool show_line_numbers = true;
        public bool show_word_count_on_title_bar;
        public bool show_writing_assistant = true;
        public bool show_tips_on_status_bar = true;
        public int line_space;
        public SymbolShowing symbol_showing = new SymbolShowing();

        public ColorThemeSpec light_theme_spec = new ColorThemeSpec();
        public ColorThemeSpec blue_theme_spec = new ColorThemeSpec();
        public ColorThemeSpec green_theme_spec = new ColorThemeSpec();
        public ColorThemeSpec dark_theme_spec = new ColorThemeSpec();

        /// <summary>
        /// Saving an empty value here makes the shared default font family apply instead.
        /// </summary>
        public string font_family = "Microsoft YaHei";
        public int default_font_size = 15;
        public int html_font_size = 18;

        /// <summary>
        /// Starts empty; the config loader seeds it with the default engines whenever it is null or
        /// empty after loading.
        /// </summary>
        public List<WebSearchEngineSpec> web_search_engines = new List<WebSearchEngineSpec>();

        /// <summary>
        /// The engines used for Chinese queries and for all others; when one is null, no search URL
        /// can be built for that language.
        /// </summary>
        public WebSearchEngineSpec web_search_engine_zh;
        public WebSearchEngineSpec web_search_engine_en;


        public AutoFormatSpec auto_format_spec = new AutoFormatSpec();
        public ElsaRioConfiguration elsario = new ElsaRioConfiguration();
        /// <summary>
        /// Base address of one host that serves all three assistant services (/api/, /nlu/api/,
        /// /api/imt), e.g. the local stand-in; empty keeps the built-in addresses.
        /// </summary>
        public string services_url = "";

        // tutor config
        public int next_tutor_item;

        /// <summary>
        /// Each block edits the spec object its field initializer already created. The editor
        /// background equals the window background in the green and dark themes, and the IME border
        /// equals the IME background in every theme but the light one.
        /// </summary>
        public Preferences()
        {
            {
                ColorThemeSpec spec = light_theme_spec;
                spec.background = Color.FromRgb(230, 230, 230);
                spec.editor_background = Colors.WhiteSmoke;
                spec.selection_background = Color.FromRgb(73, 157, 224);
                spec.foreground = Colors.Black;
                spec.link_foreground = Color.FromRgb(0, 0, 0xEE);

                spec.ime_background = Colors.WhiteSmoke;
                spec.ime_border = Colors.LightGray;
                spec.ime_sel_background = Colors.LightBlue;
                spec.ime_foreground = Colors.Black;
                spec.ime_foreground_ex = Colors.DarkGreen;
            }

            {
                ColorThemeSpec spec = blue_theme_spec;

                spec.background = Color.FromRgb(239, 239, 239);
                spec.editor_background = Colors.WhiteSmoke;
                spec.selection_background = Color.FromRgb(73, 157, 224);
                spec.foreground = Colors.Black;
                spec.link_foreground = Color.FromRgb(0, 0, 0xEE);

                spec.ime_background = Colors.AliceBlue;
                spec.ime_border = spec.ime_background;
                spec.ime_sel_background = Colors.LightBlue;
                spec.ime_foreground = Colors.Black;
                spec.ime_foreground_ex = Colors.DarkGreen;
            }
            {
                ColorThemeSpec spec = green_theme_spec;

                spec.background = Color.FromRgb(199, 237, 204);
                spec.editor_background = spec.background;
                spec.selection_background = Color.FromRgb(73, 157, 224);
                spec.foreground = Colors.Black;
                spec.link_foreground = Color.FromRgb(0, 0, 0xEE);

                spec.ime_background = Colors.AliceBlue;
                spec.ime_border = spec.ime_background;
                spec.ime_sel_background = Colors.LightBlue;
                spec.ime_foreground = Colors.Black;
                spec.ime_foreground_ex = Colors.DarkGreen;
            }
            {
                ColorThemeSpec spec = dark_theme_spec;

                spec.background = Color.FromRgb(32, 32, 32);
                spec.editor_background = spec.background;
                spec.selection_background = Colors.DarkGreen;
                spec.foreground = Colors.LightGray;
                spec.link_foreground = Colors.LightSkyBlue;

                spec.ime_background = Colors.SlateGray;
                spec.ime_border = spec.ime_background;
                spec.ime_sel_background = Colors.RoyalBlue;
                spec.ime_foreground = Colors.White;
                spec.ime_foreground_ex = Colors.Gold;
            }

            if (IsPureEnglish())
            {
                this.elsario.ime.is_zh_ime = false; // disable zh ime by default
            }
        }

        // fonts
        public static FontGlobalData FontData = new FontGlobalData();

        public bool IsPureEnglish()
        {
            return true;
        }
    }
}
