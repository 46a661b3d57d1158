/*
 * Builds a colour set for each of the four interface themes (Light, Blue, Green, Dark) from the
 * user's preference specs plus fixed RGB values. Each set is then turned into a table of
 * SolidColorBrush objects, and a chosen table can be copied into a WPF ResourceDictionary under
 * fixed string keys. InitColors must run first: it fills two dictionaries keyed by theme, and
 * GetColorSet, GetBrushTable and UpdateImeBrushes only read what it stored. Each theme's Init
 * method fills its colours in dependency order and hands the combo colours and the list of IME
 * background choices to shared helpers. InitColors also writes the light and dark base colours
 * back into the config.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Effidit
{
    /// <summary>
    /// Holds a colour set and a brush table for every theme; both dictionaries stay empty until
    /// InitColors runs, so lookups made before then return null.
    /// </summary>
    public class ColorTheme

    {
        /// <summary>
        /// Colour values per theme, filled only by InitColors. Its keys always match those of
        /// brush_tables_, and UpdateImeBrushes relies on that when it indexes one dictionary with
        /// the other's keys.
        /// </summary>
        Dictionary<InterfaceTheme, ThemeColorSet> color_sets_ = new Dictionary<InterfaceTheme, ThemeColorSet>();
        /// <summary>
        /// Brushes built from color_sets_; each table is made from the set stored under the same
        /// theme key, so the two dictionaries stay in step.
        /// </summary>
        Dictionary<InterfaceTheme, BrushTable> brush_tables_ = new Dictionary<InterfaceTheme, BrushTable>();

        /// <summary>
        ///  constructor
        /// </summary>
        public ColorTheme()
        {
        }

        /// <summary>
        /// Rebuilds all four themes from the preference specs in config, then stores the light and
        /// dark background and foreground back into config. It can be called again, because the
        /// dictionaries are cleared first.
        /// </summary>
        public void InitColors(ConfigData config)
        {
            // Clearing both dictionaries first lets this method run more than once; Dictionary.Add
            // throws ArgumentException for a key that is already present.
            color_sets_.Clear();
            brush_tables_.Clear();

            ThemeColorSet cs = BuildLightColors(config);
            // The brush table is built from the colour set just made, so each set is complete
            // before its brushes are created.
            BrushTable bt = BuildBrushTable(cs);
            color_sets_.Add(InterfaceTheme.Light, cs);
            brush_tables_.Add(InterfaceTheme.Light, bt);

            cs = BuildBlueColors(config);
            bt = BuildBrushTable(cs);
            color_sets_.Add(InterfaceTheme.Blue, cs);
            brush_tables_.Add(InterfaceTheme.Blue, bt);

            cs = BuildGreenColors(config);
            bt = BuildBrushTable(cs);
            color_sets_.Add(InterfaceTheme.Green, cs);
            brush_tables_.Add(InterfaceTheme.Green, bt);

            // Dark must be built last: after this block cs still refers to the dark set, and the
            // lines below read the dark colours through cs rather than through the dictionary.
            cs = BuildDarkColors(config);
            bt = BuildBrushTable(cs);
            color_sets_.Add(InterfaceTheme.Dark, cs);
            brush_tables_.Add(InterfaceTheme.Dark, bt);

            // the menus are coloured from the light and dark sets
            config.DefaultBackgroundColor = color_sets_[InterfaceTheme.Light].Background;
            config.DefaultForegroundColor = color_sets_[InterfaceTheme.Light].Foreground;
            // cs is the dark set here; reordering the four blocks would make these two lines copy
            // another theme's colours. The dark background is the fixed (32,32,32) set in
            // InitDarkColors, not the spec's background.
            config.DarkBackgroundColor = cs.Background;
            config.DarkForegroundColor = cs.Foreground;
        }

        /// <summary>
        /// Returns the stored colour set for theme, or null when InitColors has not run or the
        /// theme was never added; callers must check for null.
        /// </summary>
        public ThemeColorSet GetColorSet(InterfaceTheme theme)
        {
            if (!color_sets_.ContainsKey(theme))
            {
                return null;
            }

            return color_sets_[theme];
        }

        /// <summary>
        /// Returns the stored brush table for theme, with the same null result as GetColorSet when
        /// nothing is stored under that key.
        /// </summary>
        public BrushTable GetBrushTable(InterfaceTheme theme)
        {
            if (!brush_tables_.ContainsKey(theme))
            {
                return null;
            }

            return brush_tables_[theme];
        }

        /// <summary>
        /// Copies brushes from brush_table into dict under fixed string keys, so resources looked
        /// up by these keys take on the theme. The indexer overwrites existing keys, so calling
        /// this again on the same dictionary switches themes in place. Several keys receive the
        /// same brush object; for example, MenuBackgroundBrush, MenuItemBackBrush and
        /// MenuPopupBackgroundBrush all get TitleBarBackground. brush_table must not be null, or
        /// the first access throws NullReferenceException.
        /// </summary>
        public void SetResourceDict(ResourceDictionary dict,  BrushTable brush_table)
        {
            dict["LeftMenuForegroundBrush"] = brush_table.TitleBarForeground;
            dict["MenuBackgroundBrush"] = brush_table.TitleBarBackground;
            dict["MenuItemBackBrush"] = brush_table.TitleBarBackground;
            dict["MenuPopupBackgroundBrush"] = brush_table.TitleBarBackground;
            // Normal borders and the tab strip use the background brush, so they blend with the
            // surface.
            dict["NormalBorderBrush"] = brush_table.Background;
            dict["SolidMenuFontBrush"] = brush_table.TitleBarForeground;
            dict["HighlightedBackgroundBrush"] = brush_table.MenuHighlightedBackground;
            dict["HighlightedText"] = brush_table.MenuHighlightedForeground;

            dict["MenuPopupBorderBrush"] = brush_table.MenuPopupBorder;
            dict["TabSolidBorderBrush"] = brush_table.Background;
            dict["TabBackgroundBrush"] = brush_table.Background;
            dict["TabForegroundBrush"] = brush_table.TabForeground;
            dict["TabSelectedBackgroundBrush"] = brush_table.TabSelBackground;
            dict["TabSelectedForegroundBrush"] = brush_table.TabSelForeground;
            dict["TabControlBorderBrush"] = brush_table.TabControlBorder;
            dict["TabItemCloseBrush"] = brush_table.TabItemClose;
            dict["TabItemCloseHoverBrush"] = brush_table.TabItemCloseHover;

            // Data grid headers use the Border brush. In Light that equals Background; Blue and
            // Green use (200,200,175), and Dark uses (96,96,96).
            dict["DataGridHeader.Background"] = brush_table.Border;
            dict["DataGridHeader.Foreground"] = brush_table.Foreground;
            dict["DataGridRow.Background"] = brush_table.Background;
            dict["DataGridRow.Foreground"] = brush_table.Foreground;
            // CheckedBrush2 takes ButtonCheckedBackground2, which Light, Blue and Green copy from
            // their title bar colour and Dark sets to (80,80,80).
            dict["ToggleButton.CheckedBrush"] = brush_table.ButtonCheckedBackground;
            dict["ToggleButton.CheckedBrush2"] = brush_table.ButtonCheckedBackground2;
            // The static and editable combo states share ComboBackground and ComboBorder, and the
            // mouse-over button parts reuse the mouse-over background. Each state therefore needs
            // only the fields that InitComboColors or InitComboColors_Green fill.
            dict["ComboBox.Static.Editable.Background"] = brush_table.ComboBackground;
            dict["ComboBox.Static.Background"] = brush_table.ComboBackground;
            dict["ComboBox.Static.Border"] = brush_table.ComboBorder;
            dict["ComboBox.Static.Editable.Border"] = brush_table.ComboBorder;
            dict["ComboBox.Static.Foreground"] = brush_table.Foreground;
            dict["ComboBox.TextBox.Background"] = brush_table.ComboBackground;
            dict["ComboBox.Popup.Background"] = brush_table.ComboPopupBackground;
            dict["ComboBox.Popup.Border"] = brush_table.ComboPopupBorder;
            dict["ComboBox.MouseOver.Editable.Background"] = brush_table.ComboMouseOverBackground;
            dict["ComboBox.MouseOver.Editable.Button.Background"] = brush_table.ComboMouseOverBackground;
            dict["ComboBox.MouseOver.Editable.Button.Border"] = brush_table.ComboBorder;
            dict["ComboBox.MouseOver.Editable.Border"] = brush_table.ComboBorder;
            dict["ComboBox.MouseOver.Background"] = brush_table.ComboMouseOverBackground;
            dict["ComboBox.MouseOver.Button.Background"] = brush_table.ComboMouseOverBackground;
            dict["ComboBox.MouseOver.Button.Border"] = brush_table.ComboBorder;
            dict["ComboBox.MouseOver.Border"] = brush_table.ComboBorder;
            // The keys ending in 2 map to a second combo style whose background and border both
            // equal the theme Background.
            dict["ComboBox.Static.Background2"] = brush_table.ComboBackground2;
            dict["ComboBox.Static.Border2"] = brush_table.ComboBorder2;
            dict["ComboBox.Static.Foreground2"] = brush_table.Foreground;
            // These unprefixed combo keys read the Combo2 brushes, not the Combo ones above.
            dict["ComboBackground"] = brush_table.Combo2Background;
            dict["ComboHoverBackground"] = brush_table.Combo2HoverBackground;
            dict["ComboBorder"] = brush_table.Combo2Border;
            dict["ComboPopupBackground"] = brush_table.Combo2PopupBackground;
            dict["ComboForeground"] = brush_table.Combo2Foreground;

            // The check box outline uses Foreground, while its enabled and focused borders use
            // Background.
            dict["CheckBox.BorderBrush"] = brush_table.Foreground;
            dict["CheckBox.EnabledBorderBrush"] = brush_table.Background;
            dict["CheckBox.FocusedBorderBrush"] = brush_table.Background;

            // Ordinary and tab scroll bars get separate keys. Within each theme the tab variants
            // mostly copy the ordinary colours, but Blue gives the tab page Ivory, and Green and
            // Dark give the tab thumb its own value.
            dict["ScrollBarBackground"] = brush_table.ScrollBarBackground;
            dict["ScrollBarBorderBrush"] = brush_table.ScrollBarBorder;
            dict["ScrollBarPageBackground"] = brush_table.ScrollBarPageBackground;
            dict["ScrollBarThumbBackground"] = brush_table.ScrollBarThumbBackground;
            dict["ScrollBarThumbBorderBrush"] = brush_table.ScrollBarThumbBorder;
            dict["ScrollBarForeground"] = brush_table.ScrollBarForeground;
            dict["ScrollBarArrowForeground"] = brush_table.ScrollBarArrowForeground;
            dict["TabScrollBarBackground"] = brush_table.TabScrollBarBackground;
            dict["TabScrollBarPageBackground"] = brush_table.TabScrollBarPageBackground;
            dict["TabScrollBarThumbBackground"] = brush_table.TabScrollBarThumbBackground;
            dict["TabScrollBarThumbBorder"] = brush_table.TabScrollBarThumbBorder;
            dict["TabScrollBarArrowForeground"] = brush_table.TabScrollBarArrowForeground;

            //（IME界面）
            dict["ImeItemBackColor"] = brush_table.ImePopupBackground;
            // These entries take the Ime brushes as they are in brush_table at call time. After
            // UpdateImeBrushes replaces them, dict keeps the old brush objects until this method
            // is called again.
            dict["ImeSelectedItemBackColor"] = brush_table.ImeSelectedBackground;
            dict["ImeForeColor"] = brush_table.ImeForeground;
        }

        /// <summary>
        /// Rebuilds only the Ime brushes of every stored table from its colour set's ThemeSpec and
        /// leaves all other brushes alone. Each table gets new SolidColorBrush objects, so
        /// dictionaries filled earlier by SetResourceDict still hold the previous ones. Before
        /// InitColors has run, the loop has no keys and does nothing.
        /// </summary>
        public void UpdateImeBrushes()
        {
            foreach (InterfaceTheme ti in color_sets_.Keys)
            {
                ThemeColorSet tcs = color_sets_[ti];
                // Indexing brush_tables_ with keys from color_sets_ would throw
                // KeyNotFoundException if the two dictionaries held different themes; InitColors
                // always adds to both together.
                BrushTable bt = brush_tables_[ti];
                // Only properties of the table are changed, not the dictionaries, so the
                // enumeration over Keys stays valid.
                UpdateImeBrushes(bt, tcs);
            }
        }

        // Brush tables
        private BrushTable BuildBrushTable(ThemeColorSet cs)
        {
            // A new table is made for each theme, so no brush object is shared between themes.
            BrushTable bt = new BrushTable();
            SetBrushTable(bt, cs);
            return bt;
        }

        /// <summary>
        /// Turns each colour of cs into its own SolidColorBrush; colours that are equal in cs, such
        /// as Light's Border and Background, still get separate brush objects. The Ime brushes are
        /// set last through UpdateImeBrushes, so first-time setup and later refreshes share one
        /// code path.
        /// </summary>
        private void SetBrushTable(BrushTable bt, ThemeColorSet cs)
        {
            bt.Background = new SolidColorBrush(cs.Background);
            bt.Foreground = new SolidColorBrush(cs.Foreground);
            bt.Border = new SolidColorBrush(cs.Border);
            bt.TitleBarBackground = new SolidColorBrush(cs.TitleBarBackground);
            bt.TitleBarForeground = new SolidColorBrush(cs.TitleBarForeground);
            bt.TitleBorder = new SolidColorBrush(cs.TitleBorder);
            bt.EditorBackground = new SolidColorBrush(cs.EditorBackground);
            bt.SelBackground = new SolidColorBrush(cs.SelBackground);
            bt.ButtonForeground = new SolidColorBrush(cs.ButtonForeground);
            bt.MenuPopupBorder = new SolidColorBrush(cs.MenuPopupBorder);
            bt.MenuHighlightedBackground = new SolidColorBrush(cs.MenuHighlightedBackground);
            bt.MenuHighlightedForeground = new SolidColorBrush(cs.MenuHighlightedForeground);
            bt.TabForeground = new SolidColorBrush(cs.TabForeground);
            bt.TabSelBackground = new SolidColorBrush(cs.TabSelBackground);
            bt.TabSelForeground = new SolidColorBrush(cs.TabSelForeground);
            bt.TabControlBorder = new SolidColorBrush(cs.TabControlBorder);
            bt.TabItemClose = new SolidColorBrush(cs.TabItemClose);
            bt.TabItemCloseHover = new SolidColorBrush(cs.TabItemCloseHover);

            bt.ButtonCheckedBackground = new SolidColorBrush(cs.ButtonCheckedBackground);
            bt.ButtonCheckedBackground2 = new SolidColorBrush(cs.ButtonCheckedBackground2);
            bt.ComboBackground = new SolidColorBrush(cs.ComboBackground);
            bt.ComboMouseOverBackground = new SolidColorBrush(cs.ComboMouseOverBackground);
            bt.ComboBorder = new SolidColorBrush(cs.ComboBorder);
            bt.ComboPopupBackground = new SolidColorBrush(cs.ComboPopupBackground);
            bt.ComboPopupBorder = new SolidColorBrush(cs.ComboPopupBorder);
            bt.ComboBackground2 = new SolidColorBrush(cs.ComboBackground2);
            bt.ComboBorder2 = new SolidColorBrush(cs.ComboBorder2);

            bt.Combo2Background = new SolidColorBrush(cs.Combo2Background);
            bt.Combo2HoverBackground = new SolidColorBrush(cs.Combo2HoverBackground);
            bt.Combo2Border = new SolidColorBrush(cs.Combo2Border);
            bt.Combo2PopupBackground = new SolidColorBrush(cs.Combo2PopupBackground);
            bt.Combo2Foreground = new SolidColorBrush(cs.Combo2Foreground);

            bt.ScrollBarBackground = new SolidColorBrush(cs.ScrollBarBackground);
            bt.ScrollBarBorder = new SolidColorBrush(cs.ScrollBarBorder);
            bt.ScrollBarPageBackground = new SolidColorBrush(cs.ScrollBarPageBackground);
            bt.ScrollBarThumbBackground = new SolidColorBrush(cs.ScrollBarThumbBackground);
            bt.ScrollBarThumbBorder = new SolidColorBrush(cs.ScrollBarThumbBorder);
            bt.ScrollBarForeground = new SolidColorBrush(cs.ScrollBarForeground);
            bt.ScrollBarArrowForeground = new SolidColorBrush(cs.ScrollBarArrowForeground);

            bt.TabScrollBarBackground = new SolidColorBrush(cs.TabScrollBarBackground);
            bt.TabScrollBarPageBackground = new SolidColorBrush(cs.TabScrollBarPageBackground);
            bt.TabScrollBarThumbBackground = new SolidColorBrush(cs.TabScrollBarThumbBackground);
            bt.TabScrollBarThumbBorder = new SolidColorBrush(cs.TabScrollBarThumbBorder);
            bt.TabScrollBarArrowForeground = new SolidColorBrush(cs.TabScrollBarArrowForeground);
            bt.ElsarioTabText = new SolidColorBrush(cs.ElsarioTabText);
            bt.ElsarioTabSelectedText = new SolidColorBrush(cs.ElsarioTabSelectedText);
            // Delegating here keeps the initial Ime brushes identical to what a later refresh
            // produces.
            UpdateImeBrushes(bt, cs);
        }

        /// <summary>
        /// The Ime brushes come from cs.ThemeSpec rather than from the colour set's own fields, and
        /// the ime_ values are read at call time. cs.ThemeSpec must be non-null; each Init method
        /// assigns it as its first step.
        /// </summary>
        private void UpdateImeBrushes(BrushTable bt, ThemeColorSet cs)
        {
            bt.ImePopupBackground = new SolidColorBrush(cs.ThemeSpec.ime_background);
            bt.ImeBorder = new SolidColorBrush(cs.ThemeSpec.ime_border);
            bt.ImeSelectedBackground = new SolidColorBrush(cs.ThemeSpec.ime_sel_background);
            bt.ImeForeground = new SolidColorBrush(cs.ThemeSpec.ime_foreground);
            bt.ImeForegroundEx = new SolidColorBrush(cs.ThemeSpec.ime_foreground_ex);
        }

        /// <summary>
        /// Wraps InitLightColors around a new ThemeColorSet. The four Build methods differ only in
        /// which Init method they call.
        /// </summary>
        private ThemeColorSet BuildLightColors(ConfigData config)
        {
            ThemeColorSet tcs = new ThemeColorSet();
            InitLightColors(tcs, config);
            return tcs;
        }

        private ThemeColorSet BuildBlueColors(ConfigData config)
        {
            ThemeColorSet tcs = new ThemeColorSet();
            InitBlueColors(tcs, config);
            return tcs;
        }

        private ThemeColorSet BuildGreenColors(ConfigData config)
        {
            ThemeColorSet tcs = new ThemeColorSet();
            InitGreenColors(tcs, config);
            return tcs;
        }

        private ThemeColorSet BuildDarkColors(ConfigData config)
        {
            ThemeColorSet tcs = new ThemeColorSet();
            InitDarkColors(tcs, config);
            return tcs;
        }

        /// <summary>
        /// Fills the light set. Order matters here: copied fields (Border from Background,
        /// TitleBarForeground from Foreground, TabSelBackground from TitleBarBackground) must
        /// follow their sources. InitComboColors must come after EditorBackground, Background and
        /// Foreground are set, because it reads them.
        /// </summary>
        private void InitLightColors(ThemeColorSet cs, ConfigData config)
        {
            // The spec comes from user preferences, so background, foreground, link, editor and
            // selection colours follow the user's settings, while the rest are fixed.
            cs.ThemeSpec = config.Preferences.light_theme_spec;
            cs.Background = cs.ThemeSpec.background;
            cs.Foreground = cs.ThemeSpec.foreground;
            // Light uses the background as its border, and the title border and menu popup border
            // copy it, so these borders do not stand out from the surface.
            cs.Border = cs.Background;

            // (200,200,175) is copied below into TabSelBackground and ButtonCheckedBackground2, so
            // changing it here changes all three.
            cs.TitleBarBackground = Color.FromRgb(200, 200, 175);
            cs.TitleBarForeground = cs.Foreground;
            cs.TitleBorder = cs.Border;

            cs.LinkForeground = cs.ThemeSpec.link_foreground;
            cs.EditorBackground = cs.ThemeSpec.editor_background;
            cs.SelBackground = cs.ThemeSpec.selection_background;
            cs.ButtonForeground = Color.FromRgb(62, 141, 251);
            cs.MenuPopupBorder = cs.Background;
            cs.MenuHighlightedBackground = Color.FromRgb(168, 168, 130);
            cs.MenuHighlightedForeground = cs.TitleBarForeground;
            cs.TabForeground = Color.FromRgb(32, 32, 32);
            cs.TabSelBackground = cs.TitleBarBackground;
            cs.TabSelForeground = Color.FromRgb(0, 0, 0);
            cs.TabControlBorder = Color.FromRgb(192, 192, 192);
            cs.TabItemClose = Color.FromRgb(210, 210, 210);
            cs.TabItemCloseHover = Color.FromRgb(110, 110, 75);

            cs.ButtonCheckedBackground = Color.FromRgb(192, 192, 192);
            cs.ButtonCheckedBackground2 = cs.TitleBarBackground;
            // false selects the light branch: ComboBackground becomes the spec's editor
            // background, and the other combo colours are light greys.
            InitComboColors(cs, false);

            // Track, border and page share (240,240,240), and the thumb and its border share
            // (208,208,200), so neither part has a contrasting outline.
            cs.ScrollBarBackground = Color.FromRgb(240, 240, 240);
            cs.ScrollBarBorder = cs.ScrollBarBackground;
            cs.ScrollBarPageBackground = cs.ScrollBarBackground;
            cs.ScrollBarThumbBackground = Color.FromRgb(208, 208, 200);
            cs.ScrollBarThumbBorder = cs.ScrollBarThumbBackground;
            cs.ScrollBarForeground = Color.FromRgb(64, 64, 64);
            cs.ScrollBarArrowForeground = Color.FromRgb(64, 64, 64);

            cs.TabScrollBarBackground = cs.ScrollBarBackground;
            cs.TabScrollBarPageBackground = cs.ScrollBarBackground;
            cs.TabScrollBarThumbBackground = Color.FromRgb(192, 192, 168);
            cs.TabScrollBarThumbBorder = cs.TabScrollBarThumbBackground;
            cs.TabScrollBarArrowForeground = cs.ScrollBarArrowForeground;
            cs.ElsarioTabText = cs.Foreground;
            cs.ElsarioTabSelectedText = Color.FromRgb(25, 121, 255);
            // Light passes Gray as the standard border, LightBlue as the standard selection, and
            // Black and DarkGreen as the two standard foregrounds.
            cs.ImeBackgroundColors = SetImeBackgroundColors_Light(Colors.Gray, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
        }

        /// <summary>
        /// Fills the blue set in the same shape as the light one. The title bar is (42,87,154) with
        /// text (224,224,224), and the selected tab (1,115,199) differs from the title bar.
        /// </summary>
        private void InitBlueColors(ThemeColorSet cs, ConfigData config)
        {
            cs.ThemeSpec = config.Preferences.blue_theme_spec;
            cs.Background = cs.ThemeSpec.background;
            cs.Foreground = cs.ThemeSpec.foreground;
            // Border is the fixed (200,200,175) rather than a copy of Background, unlike Light.
            cs.Border = Color.FromRgb(200, 200, 175);

            cs.TitleBarBackground = Color.FromRgb(42, 87, 154);
            cs.TitleBarForeground = Color.FromRgb(224, 224, 224);
            cs.TitleBorder = cs.Background;

            cs.LinkForeground = cs.ThemeSpec.link_foreground;
            cs.EditorBackground = cs.ThemeSpec.editor_background;
            cs.SelBackground = cs.ThemeSpec.selection_background;
            cs.ButtonForeground = Color.FromRgb(62, 141, 251);
            cs.MenuPopupBorder = Color.FromRgb(192, 192, 192);
            cs.MenuHighlightedBackground = Color.FromRgb(24, 51, 90);
            cs.MenuHighlightedForeground = cs.TitleBarForeground;
            cs.TabForeground = Color.FromRgb(32, 32, 32);
            cs.TabSelBackground = Color.FromRgb(1, 115, 199);
            cs.TabSelForeground = Color.FromRgb(224, 224, 224);
            cs.TabControlBorder = Color.FromRgb(192, 192, 192);
            cs.TabItemClose = Color.FromRgb(210, 210, 210);
            cs.TabItemCloseHover = Color.FromRgb(128, 128, 0);

            cs.ButtonCheckedBackground = Color.FromRgb(192, 192, 192);
            // ButtonCheckedBackground2 follows the blue title bar, giving (42,87,154).
            cs.ButtonCheckedBackground2 = cs.TitleBarBackground;
            InitComboColors(cs, false);

            cs.ScrollBarBackground = Color.FromRgb(240, 240, 240);
            cs.ScrollBarBorder = cs.ScrollBarBackground;
            cs.ScrollBarPageBackground = cs.ScrollBarBackground;
            cs.ScrollBarThumbBackground = Color.FromRgb(202, 205, 213);
            cs.ScrollBarThumbBorder = cs.ScrollBarThumbBackground;
            cs.ScrollBarForeground = Color.FromRgb(64, 64, 64);
            cs.ScrollBarArrowForeground = Color.FromRgb(64, 64, 64);

            cs.TabScrollBarBackground = cs.ScrollBarBackground;
            // The tab scroll bar page is Ivory, while the ordinary page stays (240,240,240).
            cs.TabScrollBarPageBackground = Colors.Ivory;
            cs.TabScrollBarThumbBackground = Color.FromRgb(164, 177, 196);
            cs.TabScrollBarThumbBorder = cs.TabScrollBarThumbBackground;
            cs.TabScrollBarArrowForeground = cs.ScrollBarArrowForeground;
            cs.ElsarioTabText = cs.Foreground;
            cs.ElsarioTabSelectedText = Color.FromRgb(25, 121, 255);
            // Passing TitleBarBackground as the standard border means entries that take it, such
            // as AliceBlue, get a (42,87,154) border instead of Gray.
            cs.ImeBackgroundColors = SetImeBackgroundColors_Light(cs.TitleBarBackground, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
        }

        /// <summary>
        /// Fills the green set. It uses InitComboColors_Green instead of the shared combo helper,
        /// and many combo and scroll bar colours reuse (182,212,186), the title bar colour.
        /// </summary>
        private void InitGreenColors(ThemeColorSet cs, ConfigData config)
        {
            cs.ThemeSpec = config.Preferences.green_theme_spec;
            cs.Background = cs.ThemeSpec.background;
            cs.Foreground = cs.ThemeSpec.foreground;
            cs.Border = Color.FromRgb(200, 200, 175); ;
            cs.TitleBarBackground = Color.FromRgb(182, 212, 186);
            cs.TitleBarForeground = Color.FromRgb(16, 16, 16);
            cs.TitleBorder = cs.Background;

            cs.LinkForeground = cs.ThemeSpec.link_foreground;
            cs.EditorBackground = cs.ThemeSpec.editor_background;
            cs.SelBackground = cs.ThemeSpec.selection_background;
            cs.ButtonForeground = Color.FromRgb(62, 141, 251);
            cs.MenuPopupBorder = Color.FromRgb(192, 192, 192);
            cs.MenuHighlightedBackground = Color.FromRgb(122, 177, 130);
            cs.MenuHighlightedForeground = cs.TitleBarForeground;
            cs.TabForeground = Color.FromRgb(32, 32, 32);
            cs.TabSelBackground = Color.FromRgb(110, 122, 108);
            cs.TabSelForeground = Color.FromRgb(224, 224, 224);
            // TabControlBorder follows the title bar here, while Light and Blue use (192,192,192).
            cs.TabControlBorder = cs.TitleBarBackground;
            cs.TabItemClose = Color.FromRgb(210, 210, 210);
            cs.TabItemCloseHover = Color.FromRgb(128, 128, 0);

            cs.ButtonCheckedBackground = Color.FromRgb(192, 192, 192);
            cs.ButtonCheckedBackground2 = cs.TitleBarBackground;
            // InitComboColors_Green reads EditorBackground, Background and Foreground, so this
            // call must stay after they are set.
            InitComboColors_Green(cs);

            // The track is (199,237,204); the thumb border, foreground and arrows all take
            // TitleBarBackground (182,212,186), the same value as the thumb itself.
            cs.ScrollBarBackground = Color.FromRgb(199, 237, 204);
            cs.ScrollBarBorder = cs.ScrollBarBackground;
            cs.ScrollBarPageBackground = cs.ScrollBarBackground;
            cs.ScrollBarThumbBackground = Color.FromRgb(182, 212, 186);
            cs.ScrollBarThumbBorder = cs.TitleBarBackground;
            cs.ScrollBarForeground = cs.TitleBarBackground;
            cs.ScrollBarArrowForeground = cs.TitleBarBackground;

            cs.TabScrollBarBackground = cs.ScrollBarBackground;
            cs.TabScrollBarPageBackground = cs.ScrollBarBackground;
            cs.TabScrollBarThumbBackground = Color.FromRgb(182, 212, 186);
            cs.TabScrollBarThumbBorder = cs.TabScrollBarThumbBackground;
            cs.TabScrollBarArrowForeground = cs.ScrollBarArrowForeground;
            cs.ElsarioTabText = cs.Foreground;
            cs.ElsarioTabSelectedText = Color.FromRgb(25, 121, 255);
            // As in Blue, the title bar colour becomes the standard Ime border, here
            // (182,212,186).
            cs.ImeBackgroundColors = SetImeBackgroundColors_Light(cs.TitleBarBackground, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
        }

        /// <summary>
        /// Fills the dark set. Background is fixed at (32,32,32) and does not use the spec's
        /// background, while foreground, link, editor and selection colours still come from
        /// dark_theme_spec. InitColors copies this background into config.DarkBackgroundColor.
        /// </summary>
        private void InitDarkColors(ThemeColorSet cs, ConfigData config)
        {
            cs.ThemeSpec = config.Preferences.dark_theme_spec;
            cs.Background = Color.FromRgb(32, 32, 32);
            cs.Foreground = cs.ThemeSpec.foreground;
            cs.Border = Color.FromRgb(96, 96, 96);

            cs.TitleBarBackground = Color.FromRgb(80, 80, 80);
            cs.TitleBarForeground = cs.Foreground;
            cs.TitleBorder = cs.Border;

            cs.LinkForeground = cs.ThemeSpec.link_foreground;
            cs.EditorBackground = cs.ThemeSpec.editor_background;
            cs.SelBackground = cs.ThemeSpec.selection_background;
            // Buttons use the spec foreground here instead of the (62,141,251) the other themes
            // use.
            cs.ButtonForeground = cs.Foreground;
            cs.MenuPopupBorder = Color.FromRgb(128, 128, 128);
            cs.MenuHighlightedBackground = Color.FromRgb(64, 128, 128);
            cs.MenuHighlightedForeground = cs.TitleBarForeground;
            cs.TabForeground = Colors.LightGray;
            cs.TabSelBackground = Color.FromRgb(40, 90, 155);
            cs.TabSelForeground = cs.Foreground;
            cs.TabControlBorder = Color.FromRgb(80, 80, 80);
            cs.TabItemClose = Color.FromRgb(60, 60, 60);
            cs.TabItemCloseHover = Color.FromRgb(185, 185, 0);

            cs.ButtonCheckedBackground = Color.FromRgb(80, 80, 80);
            cs.ButtonCheckedBackground2 = Color.FromRgb(80, 80, 80);
            // true selects dark greys: combo background (72,72,72), hover (80,80,80), border
            // (80,80,80), popup (64,64,64) and popup border (50,50,50).
            InitComboColors(cs, true);

            cs.ScrollBarBackground = Color.FromRgb(56, 56, 56);
            cs.ScrollBarBorder = cs.ScrollBarBackground;
            cs.ScrollBarPageBackground = Color.FromRgb(40, 40, 40);
            cs.ScrollBarThumbBackground = Color.FromRgb(80, 80, 80);
            cs.ScrollBarThumbBorder = cs.ScrollBarThumbBackground;
            cs.ScrollBarForeground = Color.FromRgb(64, 64, 64);
            cs.ScrollBarArrowForeground = Color.FromRgb(96, 96, 96);

            cs.TabScrollBarBackground = cs.ScrollBarBackground;
            cs.TabScrollBarPageBackground = Color.FromRgb(40, 40, 40);
            cs.TabScrollBarThumbBackground = Color.FromRgb(96, 96, 96);
            cs.TabScrollBarThumbBorder = cs.TabScrollBarThumbBackground;
            cs.TabScrollBarArrowForeground = cs.ScrollBarArrowForeground;
            cs.ElsarioTabText = Color.FromRgb(192, 192, 192);
            cs.ElsarioTabSelectedText = Color.FromRgb(255, 255, 255);
            // The dark set passes Gray as the standard border, SteelBlue as the standard
            // selection, and White and Gold as the standard foregrounds.
            cs.ImeBackgroundColors = SetImeBackgroundColors_Dark(Colors.Gray, Colors.SteelBlue, Colors.White, Colors.Gold);
        }

        /// <summary>
        /// Sets the combo colours shared by Light, Blue and Dark, choosing fixed greys by is_dark.
        /// For example, Light gets ComboBackground equal to the spec's editor background and a
        /// hover of (220,220,220), while Dark gets (72,72,72) and (80,80,80). ComboBackground2,
        /// ComboBorder2 and Combo2Background all copy Background, and Combo2Border is (128,128,128)
        /// in both branches.
        /// </summary>
        private void InitComboColors(ThemeColorSet cs, bool is_dark)
        {
            cs.ComboBackground = is_dark ? Color.FromRgb(72, 72, 72) : cs.EditorBackground;
            cs.ComboMouseOverBackground = is_dark ? Color.FromRgb(80, 80, 80) : Color.FromRgb(220, 220, 220);
            cs.ComboBorder = is_dark ? Color.FromRgb(80, 80, 80) : Color.FromRgb(200, 200, 200);
            cs.ComboPopupBackground = is_dark ? Color.FromRgb(64, 64, 64) : Color.FromRgb(240, 240, 240);
            cs.ComboPopupBorder = is_dark ? Color.FromRgb(50, 50, 50) : Color.FromRgb(220, 220, 220);

            cs.ComboBackground2 = cs.Background;
            cs.ComboBorder2 = cs.Background;

            cs.Combo2Background = cs.Background;
            cs.Combo2HoverBackground = is_dark ? Color.FromRgb(96, 96, 96) : Color.FromRgb(192, 192, 192);
            cs.Combo2Border = is_dark ? Color.FromRgb(128, 128, 128) : Color.FromRgb(128, 128, 128);
            // Copies ComboPopupBackground, so this line must stay after that field is set above.
            cs.Combo2PopupBackground = cs.ComboPopupBackground;
            cs.Combo2Foreground = cs.Foreground;
        }

        /// <summary>
        /// Green variant of the combo colours: one colour c, equal in value to the green title bar,
        /// serves for the hover, borders and popups of both combo styles. The backgrounds still
        /// follow EditorBackground and Background.
        /// </summary>
        private void InitComboColors_Green(ThemeColorSet cs)
        {
            Color c = Color.FromRgb(182, 212, 186);

            cs.ComboBackground = cs.EditorBackground;
            cs.ComboMouseOverBackground = c;
            cs.ComboBorder = c;
            cs.ComboPopupBackground = c;
            cs.ComboPopupBorder = c;

            cs.ComboBackground2 = cs.Background;
            cs.ComboBorder2 = cs.Background;

            cs.Combo2Background = cs.Background;
            cs.Combo2HoverBackground = c;
            cs.Combo2Border = c;
            cs.Combo2PopupBackground = c;
            cs.Combo2Foreground = cs.Foreground;
        }

        /// <summary>
        /// Builds a new list of selectable Ime background choices for the light-based themes, 32
        /// entries in a fixed order. Each entry passes a name, a display name, a background, then
        /// border, selection, foreground and extra foreground colours. The std_ arguments are used
        /// only where an entry takes the caller's standard value; other entries fix their own.
        /// </summary>
        private List<ImeColorSpec> SetImeBackgroundColors_Light(Color std_border_color, Color std_sel_color, Color std_foreground, Color std_foreground_ex)
        {
            List<ImeColorSpec> theme_list = new List<ImeColorSpec>();
            ImeColorSpec cs = null;
            // The pale backgrounds from White through Lavender use a Gray border with the standard
            // selection colour.
            cs = new ImeColorSpec("White", "白色", Color.FromRgb(255, 255, 255), Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("WhiteSmoke", "白烟", Color.FromRgb(245, 245, 245), Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Gainsboro", "淡灰色", Colors.Gainsboro, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightGray", "浅灰色", Colors.LightGray, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Silver", "银色", Colors.Silver, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Ivory", "象牙色", Colors.Ivory, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Beige", "米色", Colors.Beige, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Tan", "茶色", Colors.Tan, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Khaki", "卡其色", Colors.Khaki, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkKhaki", "暗卡其色", Colors.DarkKhaki, Colors.Gray, std_sel_color, std_foreground, std_foreground_ex);
            theme_list.Add(cs);
            // From here on the foreground is Black written directly rather than std_foreground;
            // every caller in this file passes Black, so the result is the same.
            cs = new ImeColorSpec("LightGoldenrodYellow", "亮金菊黄", Colors.LightGoldenrodYellow, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Gold", "金色", Colors.Gold, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Goldenrod", "金菊色", Colors.Goldenrod, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkGoldenrod", "暗金菊色", Colors.DarkGoldenrod, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Lavender", "薰衣草色", Color.FromRgb(230, 230, 250), Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            // AliceBlue and the blues from LightBlue onward take std_border_color, so their border
            // follows the theme: Gray for Light, and the title bar colour for Blue and Green.
            cs = new ImeColorSpec("AliceBlue", "爱丽丝蓝", Colors.AliceBlue, std_border_color, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Azure", "天蓝色", Colors.Azure, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightCyan", "亮青", Colors.LightCyan, Colors.Gray, std_sel_color, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            // These mid-light blues select with LightCyan instead of the standard selection
            // colour.
            cs = new ImeColorSpec("LightBlue", "浅蓝", Colors.LightBlue, std_border_color, Colors.LightCyan, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightSteelBlue", "亮钢蓝", Colors.LightSteelBlue, std_border_color, Colors.LightCyan, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightSkyBlue", "亮天蓝", Colors.LightSkyBlue, std_border_color, Colors.LightCyan, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DeepSkyBlue", "深空蓝", Colors.DeepSkyBlue, std_border_color, Colors.LightCyan, Colors.Black, std_foreground_ex);
            theme_list.Add(cs);
            // From CadetBlue onward the dark backgrounds switch to White text, Gold extra text and
            // Olive selection, ignoring the std foreground arguments.
            cs = new ImeColorSpec("CadetBlue", "军服蓝", Colors.CadetBlue, std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkCyan", "暗青", Colors.DarkCyan, Colors.Gray, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("TurquoiseBlue", "湖蓝", Color.FromRgb(40, 131, 176), std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("SteelBlue", "钢青", Colors.SteelBlue, std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("CobaltBlue", "钴蓝", Color.FromRgb(0, 104, 185), std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("IndigoBlue", "靛蓝", Color.FromRgb(7, 82, 121), std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DodgerBlue", "道奇蓝", Colors.DodgerBlue, std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("RoyalBlue", "皇室蓝", Colors.RoyalBlue, std_border_color, Colors.Olive, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            // The olive entries select with DarkCyan rather than Olive, which is their own
            // background.
            cs = new ImeColorSpec("Olive", "橄榄色", Colors.Olive, std_border_color, Colors.DarkCyan, Colors.White, Colors.Gold);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkOliveGreen", "暗橄榄绿", Colors.DarkOliveGreen, std_border_color, Colors.DarkCyan, Colors.White, Colors.Gold);
            theme_list.Add(cs);

            return theme_list;
        }

        /// <summary>
        /// Builds the 23 Ime background choices for the dark theme; most entries pair a dark
        /// background with White text and the caller's standard extra foreground.
        /// </summary>
        private List<ImeColorSpec> SetImeBackgroundColors_Dark(Color std_border_color, Color std_sel_color, Color std_foreground, Color std_foreground_ex)
        {
            List<ImeColorSpec> theme_list = new List<ImeColorSpec>();
            ImeColorSpec cs = null;
            // The slate greys take the caller's border and select with RoyalBlue.
            cs = new ImeColorSpec("SlateGray", "岩灰", Colors.SlateGray, std_border_color, Colors.RoyalBlue, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightSlateGray", "亮岩灰", Colors.LightSlateGray, std_border_color, Colors.RoyalBlue, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkSlateGray", "暗岩灰", Colors.DarkSlateGray, std_border_color, Colors.RoyalBlue, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            // Black through DarkGray use a Gray border and the standard selection colour.
            cs = new ImeColorSpec("Black", "黑色", Colors.Black, Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Nero", "准黑色", Color.FromRgb(32, 32, 32), Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("IvoryBlack", "象牙黑", Color.FromRgb(41, 36, 33), Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Tundora", "暗灰", Color.FromRgb(64, 64, 64), Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DimGray", "昏灰", Colors.DimGray, Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Gray", "灰色", Colors.Gray, Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkGray", "暗灰", Colors.DarkGray, Colors.Gray, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            // Silver, LightGray and Gainsboro are light backgrounds, so they switch to Black text,
            // LightBlue selection and DarkGreen extra text, the same values the light-based themes
            // pass as standard.
            cs = new ImeColorSpec("Silver", "银色", Colors.Silver, Colors.Gray, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
            theme_list.Add(cs);
            cs = new ImeColorSpec("LightGray", "浅灰", Colors.LightGray, Colors.Gray, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Gainsboro", "淡灰", Color.FromRgb(220, 220, 220), Colors.Gray, Colors.LightBlue, Colors.Black, Colors.DarkGreen);
            theme_list.Add(cs);
            // The remaining coloured backgrounds take the caller's border, selection and extra
            // foreground, with White text.
            cs = new ImeColorSpec("DarkOliveGreen", "暗橄榄绿", Colors.DarkOliveGreen, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("TurquoiseBlue", "湖蓝", Color.FromRgb(40, 131, 176), std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("SteelBlue", "钢青", Colors.SteelBlue, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("CobaltBlue", "钴蓝", Color.FromRgb(0, 104, 185), std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("IndigoBlue", "靛蓝", Color.FromRgb(7, 82, 121), std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("PoliceBlue", "黛蓝", Color.FromRgb(66, 80, 102), std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DodgerBlue", "道奇蓝", Colors.DodgerBlue, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("RoyalBlue", "皇室蓝", Colors.RoyalBlue, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("Olive", "橄榄色", Colors.Olive, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);
            cs = new ImeColorSpec("DarkOliveGreen", "暗橄榄绿", Colors.DarkOliveGreen, std_border_color, std_sel_color, Colors.White, std_foreground_ex);
            theme_list.Add(cs);

            return theme_list;
        }
    }
}
