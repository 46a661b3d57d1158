/*
 * Builds the application's WPF menus and context menus from localized string tables, then keeps
 * them in step with language and theme changes. Each AddMenuItems_ method creates items through
 * CreateMenuItem, appends them to the given parent, and stores each item in a field of the shared
 * MenuItemGroup. UpdateMenuText, UpdateMenuIcon and the rewriting-prompt code later reach those
 * items only through the group's fields and prompt maps. So a builder must run before an update
 * can affect its items, and the update helpers skip fields that are still null; where several
 * builders write the same field, the field keeps the item created last. OnThemeChanged works
 * separately, walking an existing menu tree and repainting items and separators with solid
 * brushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

namespace Effidit
{
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;


    /// <summary>
    /// Holds no fields of its own: all menu state lives in the MenuItemGroup and the WPF items
    /// passed in, so callers decide where each menu is attached.
    /// </summary>
    public class MenuHelper
    {
        /// <summary>
        /// Fills a mode-and-theme menu with three mode items, a separator, then Light, Blue and
        /// Dark theme items. Only the standard and classic mode items are checkable, so WPF flips
        /// their IsChecked on click; full screen and the theme items act as plain commands.
        /// </summary>
        public static void AddMenuItems_UIMode(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            // The LanguageId value doubles as the array index into every InterfaceText table, so
            // each table needs one entry per language value, or indexing throws
            // IndexOutOfRangeException.
            int ui = (int)interface_lang;
            // The F9, F10 and F11 strings go into InputGestureText, which WPF only displays and
            // never binds to keys, so the shortcuts themselves are handled outside these menu
            // items.
            group.ModeStd = CreateMenuItem(InterfaceText.ModeStd[ui], null, "F9");
            group.ModeStd.IsCheckable = true;
            parent_item.Items.Add(group.ModeStd);
            group.ModeClassic = CreateMenuItem(InterfaceText.ModeClassic[ui], null, "F10");
            group.ModeClassic.IsCheckable = true;
            parent_item.Items.Add(group.ModeClassic);
            // Full screen is the only mode item built with an icon, and UpdateMenuIcon never
            // replaces it, so it keeps this image under every theme.
            group.ModeFullScreen = CreateMenuItem(InterfaceText.ModeFullScreen[ui], "res/full_screen_blue_30.png", "F11");
            parent_item.Items.Add(group.ModeFullScreen);
            
            parent_item.Items.Add(new Separator());

            // No Green theme item is created here, while AddMenuItems_View adds one;
            // UpdateMenuText refreshes only ThemeLight, ThemeBlue and ThemeDark for this menu.
            group.ThemeLight = CreateMenuItem(InterfaceText.ViewUIThemeLight[ui]);
            parent_item.Items.Add(group.ThemeLight);
            group.ThemeBlue = CreateMenuItem(InterfaceText.ViewUIThemeBlue[ui]);
            parent_item.Items.Add(group.ThemeBlue);
            group.ThemeDark = CreateMenuItem(InterfaceText.ViewUIThemeDark[ui]);
            parent_item.Items.Add(group.ThemeDark);
        }

        /// <summary>
        /// Lays out the File menu in four separator-delimited blocks: new and open, reload, save,
        /// exit. The open, reload and save-with-encoding items are created empty and become
        /// submenus once the three encoding helpers below add children to them.
        /// </summary>
        public static void AddMenuItems_File(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            // Icons start from the res_light folder; UpdateMenuIcon swaps FileNew, FileOpen and
            // FileSave to the same file names in res_dark when it is called with is_dark set.
            group.FileNew = CreateMenuItem(InterfaceText.FileNew[ui], "res_light/file_new.png", "Ctrl+N");
            parent_item.Items.Add(group.FileNew);
            group.FileOpen = CreateMenuItem(InterfaceText.FileOpen[ui], "res_light/file_open.png", "Ctrl+O");
            parent_item.Items.Add(group.FileOpen);
            group.FileOpenWithEncoding = CreateMenuItem(InterfaceText.FileOpenWithEncoding[ui]);
            parent_item.Items.Add(group.FileOpenWithEncoding);

            parent_item.Items.Add(new Separator());
            group.FileReload = CreateMenuItem(InterfaceText.FileReload[ui]);
            parent_item.Items.Add(group.FileReload);
            group.FileReloadWithEncoding = CreateMenuItem(InterfaceText.FileReloadWithEncoding[ui]);
            parent_item.Items.Add(group.FileReloadWithEncoding);

            parent_item.Items.Add(new Separator());
            group.FileSave = CreateMenuItem(InterfaceText.FileSave[ui], "res_light/file_save.png", "Ctrl+S");
            parent_item.Items.Add(group.FileSave);
            group.FileSaveWithEncoding = CreateMenuItem(InterfaceText.FileSaveWithEncoding[ui]);
            parent_item.Items.Add(group.FileSaveWithEncoding);
            group.FileSaveAs = CreateMenuItem(InterfaceText.FileSaveAs[ui]);
            parent_item.Items.Add(group.FileSaveAs);

            // The encoding helpers take the submenu item as their parent, so they must run after
            // FileOpenWithEncoding, FileReloadWithEncoding and FileSaveWithEncoding have been
            // assigned above; passing a null field would throw on its Items collection.
            AddMenuItems_EncodingForOpen(group.FileOpenWithEncoding, group, interface_lang);
            AddMenuItems_EncodingForReload(group.FileReloadWithEncoding, group, interface_lang);
            AddMenuItems_EncodingForSave(group.FileSaveWithEncoding, group, interface_lang);

            parent_item.Items.Add(new Separator());
            group.FileExit = CreateMenuItem(InterfaceText.FileExit[ui], null, "Alt+F4");
            parent_item.Items.Add(group.FileExit);
        }


        /// <summary>
        /// Adds four encoding choices under the open submenu: UTF-8, Windows-1252, GBK and Big5.
        /// Tooltips for GBK and Big5 are not set here; they appear only once UpdateMenuText has
        /// run.
        /// </summary>
        public static void AddMenuItems_EncodingForOpen(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.FileOpenUtf8 = CreateMenuItem(InterfaceText.FileOpenUtf8[ui]);
            parent_item.Items.Add(group.FileOpenUtf8);
            group.FileOpenWindows1252 = CreateMenuItem(InterfaceText.FileOpenWindows1252[ui]);
            parent_item.Items.Add(group.FileOpenWindows1252);
            group.FileOpenGbk = CreateMenuItem(InterfaceText.FileOpenGbk[ui]);
            parent_item.Items.Add(group.FileOpenGbk);
            group.FileOpenBig5 = CreateMenuItem(InterfaceText.FileOpenBig5[ui]);
            parent_item.Items.Add(group.FileOpenBig5);
        }


        /// <summary>
        /// Mirrors the open-encoding list for reload and reuses the FileOpen strings for the
        /// headers, so changing those strings relabels both submenus.
        /// </summary>
        public static void AddMenuItems_EncodingForReload(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.FileReloadUtf8 = CreateMenuItem(InterfaceText.FileOpenUtf8[ui]);
            parent_item.Items.Add(group.FileReloadUtf8);
            group.FileReloadWindows1252 = CreateMenuItem(InterfaceText.FileOpenWindows1252[ui]);
            parent_item.Items.Add(group.FileReloadWindows1252);
            group.FileReloadGbk = CreateMenuItem(InterfaceText.FileOpenGbk[ui]);
            parent_item.Items.Add(group.FileReloadGbk);
            group.FileReloadBig5 = CreateMenuItem(InterfaceText.FileOpenBig5[ui]);
            parent_item.Items.Add(group.FileReloadBig5);
        }


        /// <summary>
        /// Offers three save encodings: UTF-8, UTF-8 with BOM, and GBK. FileSaveWindows1252 and
        /// FileSaveBig5 are not assigned here, so UpdateMenuText's lines for them act only if some
        /// other caller has set those fields.
        /// </summary>
        public static void AddMenuItems_EncodingForSave(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.FileSaveUtf8 = CreateMenuItem(InterfaceText.FileOpenUtf8[ui]);
            parent_item.Items.Add(group.FileSaveUtf8);
            group.FileSaveUtf8Bom = CreateMenuItem(InterfaceText.FileOpenUtf8Bom[ui]);
            parent_item.Items.Add(group.FileSaveUtf8Bom);
            group.FileSaveGbk = CreateMenuItem(InterfaceText.FileOpenGbk[ui]);
            parent_item.Items.Add(group.FileSaveGbk);
        }


        /// <summary>
        /// Edit menu: undo and redo, the clipboard items plus select-all, find, go-to-line and
        /// replace, then auto-format, each block split by a separator. The items with icons start
        /// on res_light images so UpdateMenuIcon can retheme them; select-all, go-to-line and
        /// auto-format carry no icon.
        /// </summary>
        public static void AddMenuItems_Edit(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.EditUndo = CreateMenuItem(InterfaceText.EditUndo[ui], "res_light/edit_undo.png", "Ctrl+Z");
            parent_item.Items.Add(group.EditUndo);
            group.EditRedo = CreateMenuItem(InterfaceText.EditRedo[ui], "res_light/edit_redo.png", "Ctrl+Y");
            parent_item.Items.Add(group.EditRedo);
            parent_item.Items.Add(new Separator());

            group.EditCut = CreateMenuItem(InterfaceText.EditCut[ui], "res_light/edit_cut.png", "Ctrl+X");
            parent_item.Items.Add(group.EditCut);
            group.EditCopy = CreateMenuItem(InterfaceText.EditCopy[ui], "res_light/edit_copy.png", "Ctrl+C");
            parent_item.Items.Add(group.EditCopy);
            group.EditPaste = CreateMenuItem(InterfaceText.EditPaste[ui], "res_light/edit_paste.png", "Ctrl+V");
            parent_item.Items.Add(group.EditPaste);
            group.EditSelectAll = CreateMenuItem(InterfaceText.EditSelectAll[ui], null, "Ctrl+A");
            parent_item.Items.Add(group.EditSelectAll);
            parent_item.Items.Add(new Separator());

            group.SearchFind = CreateMenuItem(InterfaceText.SearchFind[ui], "res_light/search_find.png", "Ctrl+F");
            parent_item.Items.Add(group.SearchFind);
            group.SearchGoToLine = CreateMenuItem(InterfaceText.SearchGoToLine[ui], null, "Ctrl+G");
            parent_item.Items.Add(group.SearchGoToLine);
            group.SearchReplace = CreateMenuItem(InterfaceText.SearchReplace[ui], "res_light/search_replace.png", "Ctrl+H");
            parent_item.Items.Add(group.SearchReplace);

            parent_item.Items.Add(new Separator());
            group.EditAutoFormat = CreateMenuItem(InterfaceText.EditAutoFormat[ui]);
            parent_item.Items.Add(group.EditAutoFormat);
        }


        /// <summary>
        /// View menu with two nested submenus, ViewMode and ViewTheme, followed by checkable
        /// toggles and font-size commands. The mode and theme children here are not checkable,
        /// unlike ModeStd and ModeClassic in AddMenuItems_UIMode.
        /// </summary>
        public static void AddMenuItems_View(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.ViewMode = CreateMenuItem(InterfaceText.ViewUIMode[ui]);
            parent_item.Items.Add(group.ViewMode);
            // Headers come from the ModeStd, ModeClassic and ModeFullScreen tables, while
            // UpdateMenuText relabels these three fields from the ViewUIMode tables, so the text
            // shown after a language refresh follows those tables instead.
            group.ViewModeStd = CreateMenuItem(InterfaceText.ModeStd[ui], null, "F9");
            group.ViewMode.Items.Add(group.ViewModeStd);
            group.ViewModeClassic = CreateMenuItem(InterfaceText.ModeClassic[ui], null, "F10");
            group.ViewMode.Items.Add(group.ViewModeClassic);
            group.ViewModeFullScreen = CreateMenuItem(InterfaceText.ModeFullScreen[ui], "res/full_screen_blue_30.png", "F11");
            group.ViewMode.Items.Add(group.ViewModeFullScreen);

            group.ViewTheme = CreateMenuItem(InterfaceText.ViewUITheme[ui]);
            parent_item.Items.Add(group.ViewTheme);
            group.ViewThemeLight = CreateMenuItem(InterfaceText.ViewUIThemeLight[ui]);
            group.ViewTheme.Items.Add(group.ViewThemeLight);
            group.ViewThemeBlue = CreateMenuItem(InterfaceText.ViewUIThemeBlue[ui]);
            group.ViewTheme.Items.Add(group.ViewThemeBlue);
            group.ViewThemeGreen = CreateMenuItem(InterfaceText.ViewUIThemeGreen[ui]);
            group.ViewTheme.Items.Add(group.ViewThemeGreen);
            group.ViewThemeDark = CreateMenuItem(InterfaceText.ViewUIThemeDark[ui]);
            group.ViewTheme.Items.Add(group.ViewThemeDark);

            parent_item.Items.Add(new Separator());
            // IsChecked is not set anywhere in this method, so every toggle starts unchecked until
            // some caller assigns it from the current settings.
            group.ViewToolBar = CreateMenuItem(InterfaceText.ViewToolBar[ui]);
            group.ViewToolBar.IsCheckable = true;
            parent_item.Items.Add(group.ViewToolBar);
            group.ViewStatusBar = CreateMenuItem(InterfaceText.ViewStatusBar[ui]);
            group.ViewStatusBar.IsCheckable = true;
            parent_item.Items.Add(group.ViewStatusBar);
            group.ViewLineNumbers = CreateMenuItem(InterfaceText.ViewLineNumbers[ui]);
            group.ViewLineNumbers.IsCheckable = true;
            parent_item.Items.Add(group.ViewLineNumbers);
            group.ViewWordCountOnTitleBar = CreateMenuItem(InterfaceText.ShowWordCountOnTitleBar[ui]);
            group.ViewWordCountOnTitleBar.IsCheckable = true;
            parent_item.Items.Add(group.ViewWordCountOnTitleBar);
            group.ViewWritingAssistant = CreateMenuItem(InterfaceText.ViewWritingAssistant[ui]);
            group.ViewWritingAssistant.IsCheckable = true;
            parent_item.Items.Add(group.ViewWritingAssistant);
            group.ViewTipsOnStatusBar = CreateMenuItem(InterfaceText.ViewTipsOnStatusBar[ui]);
            group.ViewTipsOnStatusBar.IsCheckable = true;
            parent_item.Items.Add(group.ViewTipsOnStatusBar);

            parent_item.Items.Add(new Separator());
            group.ViewShowTabs = CreateMenuItem(InterfaceText.ViewShowTabs[ui]);
            group.ViewShowTabs.IsCheckable = true;
            parent_item.Items.Add(group.ViewShowTabs);
            group.ViewShowLineEndings = CreateMenuItem(InterfaceText.ViewShowLineEndings[ui]);
            group.ViewShowLineEndings.IsCheckable = true;
            parent_item.Items.Add(group.ViewShowLineEndings);
            group.ViewShowBoxForControlChars = CreateMenuItem(InterfaceText.ViewShowBoxForControlChars[ui]);
            group.ViewShowBoxForControlChars.IsCheckable = true;
            parent_item.Items.Add(group.ViewShowBoxForControlChars);

            parent_item.Items.Add(new Separator());
            // These icons come from the res folder at build time; UpdateMenuIcon later replaces
            // them with view_increase_font.png and view_decrease_font.png from res_light or
            // res_dark.
            group.ViewIncreaseFont = CreateMenuItem(InterfaceText.ViewIncreaseFont[ui], "res/increase_font_30.png");
            parent_item.Items.Add(group.ViewIncreaseFont);
            group.ViewDecreaseFont = CreateMenuItem(InterfaceText.ViewDecreaseFont[ui], "res/decrease_font_30.png");
            parent_item.Items.Add(group.ViewDecreaseFont);
            group.ViewToDefaultFontSize = CreateMenuItem(InterfaceText.ViewToDefaultFontSize[ui]);
            parent_item.Items.Add(group.ViewToDefaultFontSize);
        }



        /// <summary>
        /// Tools menu: two data-management items, a separator, then the two setup items, whose
        /// res_light icons UpdateMenuIcon swaps by theme.
        /// </summary>
        public static void AddMenuItems_Tools(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.ManageMyTextCollection = CreateMenuItem(InterfaceText.ManageMyTextCollection[ui]);
            parent_item.Items.Add(group.ManageMyTextCollection);
            group.ManageErrorCheckingData = CreateMenuItem(InterfaceText.ManageErrorCheckingData[ui]);
            parent_item.Items.Add(group.ManageErrorCheckingData);
            parent_item.Items.Add(new Separator());

            group.SetupPreferences = CreateMenuItem(InterfaceText.SetupPreferences[ui], "res_light/setup_preferences.png");
            parent_item.Items.Add(group.SetupPreferences);
            group.SetupWritingAssistant = CreateMenuItem(InterfaceText.SetupWritingAssistant[ui], "res_light/setup_writing_assistant.png");
            parent_item.Items.Add(group.SetupWritingAssistant);
        }


        /// <summary>
        /// Help menu with no icons or gesture text; UpdateMenuText refreshes all four headers.
        /// </summary>
        public static void AddMenuItems_Help(MenuItem parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.HelpIntroductionDoc = CreateMenuItem(InterfaceText.HelpIntroductionDoc[ui]);
            parent_item.Items.Add(group.HelpIntroductionDoc);
            group.HelpHomepage = CreateMenuItem(InterfaceText.HelpHomepage[ui]);
            parent_item.Items.Add(group.HelpHomepage);

            parent_item.Items.Add(new Separator());
            group.HelpAbout = CreateMenuItem(InterfaceText.HelpAbout[ui]);
            parent_item.Items.Add(group.HelpAbout);
            group.HelpFeedback = CreateMenuItem(InterfaceText.HelpFeedback[ui]);
            parent_item.Items.Add(group.HelpFeedback);
        }


        /// <summary>
        /// Tab-strip context menu. It takes MenuBase, the common WPF base of Menu and ContextMenu,
        /// so the same builder can fill either. It rewrites FileNew, FileOpen and FileSave in the
        /// group, replacing any items AddMenuItems_File stored there when both use the same group.
        /// </summary>
        public static void AddMenuItems_MainTab(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;

            group.MoveTabLeft = CreateMenuItem(InterfaceText.MoveTabLeft[ui]);
            parent_item.Items.Add(group.MoveTabLeft);
            group.MoveTabRight = CreateMenuItem(InterfaceText.MoveTabRight[ui]);
            parent_item.Items.Add(group.MoveTabRight);
            group.ArrangeTabs = CreateMenuItem(InterfaceText.ArrangeTabs[ui]);
            parent_item.Items.Add(group.ArrangeTabs);
            parent_item.Items.Add(new Separator());

            // The gesture column here shows a localized mouse action rather than a key chord,
            // which is why UpdateMenuText also resets OpenTabDir's InputGestureText for the new
            // language.
            group.OpenTabDir = CreateMenuItem(InterfaceText.OpenTabDir[ui], null, InterfaceText.DoubleClick[ui]);
            parent_item.Items.Add(group.OpenTabDir);
            parent_item.Items.Add(new Separator());

            group.FileNew = CreateMenuItem(InterfaceText.FileNew[ui], "res_light/file_new.png", "Ctrl+N");
            parent_item.Items.Add(group.FileNew);
            group.FileOpen = CreateMenuItem(InterfaceText.FileOpen[ui], "res_light/file_open.png", "Ctrl+O");
            parent_item.Items.Add(group.FileOpen);
            group.FileSave = CreateMenuItem(InterfaceText.FileSave[ui], "res_light/file_save.png", "Ctrl+S");
            parent_item.Items.Add(group.FileSave);
            group.CloseTab = CreateMenuItem(InterfaceText.CloseTab[ui], null, "Ctrl+F4");
            parent_item.Items.Add(group.CloseTab);
        }


        /// <summary>
        /// Basic editor context menu: selection, undo and redo, clipboard, and search blocks. Its
        /// icons use res paths with file names different from the main Edit menu, but
        /// UpdateMenuIcon writes res_light or res_dark images into the same group fields, so after
        /// a theme refresh these items show the main-menu icons.
        /// </summary>
        public static void AddMenuItems_EditContext1(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            // Triple-click is shown as gesture text; like the double-click text on OpenTabDir, it
            // is localized and so is reset in UpdateMenuText.
            group.EditSelectLine = CreateMenuItem(InterfaceText.EditSelectLine[ui], null, InterfaceText.TripleClick[ui]);
            parent_item.Items.Add(group.EditSelectLine);
            group.EditSelectAll = CreateMenuItem(InterfaceText.EditSelectAll[ui], null, "Ctrl+A");
            parent_item.Items.Add(group.EditSelectAll);

            parent_item.Items.Add(new Separator());
            group.EditUndo = CreateMenuItem(InterfaceText.EditUndo[ui], "res/undo_30.png", "Ctrl+Z");
            parent_item.Items.Add(group.EditUndo);
            group.EditRedo = CreateMenuItem(InterfaceText.EditRedo[ui], "res/redo_30.png", "Ctrl+Y");
            parent_item.Items.Add(group.EditRedo);

            parent_item.Items.Add(new Separator());
            group.EditCut = CreateMenuItem(InterfaceText.EditCut[ui], "res/cut_48.png", "Ctrl+X");
            parent_item.Items.Add(group.EditCut);
            group.EditCopy = CreateMenuItem(InterfaceText.EditCopy[ui], "res/copy_48.png", "Ctrl+C");
            parent_item.Items.Add(group.EditCopy);
            group.EditPaste = CreateMenuItem(InterfaceText.EditPaste[ui], "res/paste_48.png", "Ctrl+V");
            parent_item.Items.Add(group.EditPaste);

            parent_item.Items.Add(new Separator());
            group.SearchFind = CreateMenuItem(InterfaceText.SearchFind[ui], "res/search_blue_50.png", "Ctrl+F");
            parent_item.Items.Add(group.SearchFind);
            group.SearchGoToLine = CreateMenuItem(InterfaceText.SearchGoToLine[ui], null, "Ctrl+G");
            parent_item.Items.Add(group.SearchGoToLine);
            group.SearchReplace = CreateMenuItem(InterfaceText.SearchReplace[ui], "res/find_and_replace_blue_48.png", "Ctrl+H");
            parent_item.Items.Add(group.SearchReplace);
        }


        /// <summary>
        /// Long variant: passes length_type 2, which adds Summarize and leaves out Expand.
        /// </summary>
        public static void AddMenuItems_EditContext2_Long(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            AddMenuItems_EditContext2_Inner(parent_item, group, interface_lang, 2);
        }


        /// <summary>
        /// Mid variant: passes length_type 1, which adds neither Expand nor Summarize.
        /// </summary>
        public static void AddMenuItems_EditContext2_Mid(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            AddMenuItems_EditContext2_Inner(parent_item, group, interface_lang, 1);
        }
        

        /// <summary>
        /// Short variant: passes length_type 0, which adds Expand and leaves out Summarize.
        /// </summary>
        public static void AddMenuItems_EditContext2_Short(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            AddMenuItems_EditContext2_Inner(parent_item, group, interface_lang, 0);
        }


        /// <summary>
        /// Shared body for the three selection context menus: clipboard, case conversion, search,
        /// then a text-transformation block whose middle item depends on length_type.
        /// </summary>
        private static void AddMenuItems_EditContext2_Inner(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang, int length_type)
        {
            int ui = (int)interface_lang;
            group.EditCut = CreateMenuItem(InterfaceText.EditCut[ui], "res/cut_48.png", "Ctrl+X");
            parent_item.Items.Add(group.EditCut);
            group.EditCopy = CreateMenuItem(InterfaceText.EditCopy[ui], "res/copy_48.png", "Ctrl+C");
            parent_item.Items.Add(group.EditCopy);
            group.EditPaste = CreateMenuItem(InterfaceText.EditPaste[ui], "res/paste_48.png", "Ctrl+V");
            parent_item.Items.Add(group.EditPaste);

            parent_item.Items.Add(new Separator());
            group.EditToLowerCase = CreateMenuItem(InterfaceText.EditToLowerCase[ui], null, "Ctrl+U");
            parent_item.Items.Add(group.EditToLowerCase);
            group.EditToUpperCase = CreateMenuItem(InterfaceText.EditToUpperCase[ui], null, "Ctrl+Shift+U");
            parent_item.Items.Add(group.EditToUpperCase);
            group.EditRestoreCase = CreateMenuItem(InterfaceText.EditRestoreCase[ui]);
            parent_item.Items.Add(group.EditRestoreCase);

            parent_item.Items.Add(new Separator());
            group.SearchFind = CreateMenuItem(InterfaceText.SearchFind[ui], "res/search_blue_50.png", "Ctrl+F");
            parent_item.Items.Add(group.SearchFind);
            group.SearchReplace = CreateMenuItem(InterfaceText.SearchReplace[ui], "res/find_and_replace_blue_48.png", "Ctrl+H");
            parent_item.Items.Add(group.SearchReplace);
            group.SearchWeb = CreateMenuItem(InterfaceText.SearchWeb[ui]);
            parent_item.Items.Add(group.SearchWeb);

            parent_item.Items.Add(new Separator());
            // The Rewrite gesture uses a bracketed form, unlike the plain Ctrl+ strings elsewhere;
            // like all gesture text it is only displayed, never parsed.
            group.Rewrite = CreateMenuItem(InterfaceText.TransRewrite[ui], null, "[Ctrl]+[,]");
            parent_item.Items.Add(group.Rewrite);
            // Traced: Short (0) yields Rewrite, Expand, Translate; Mid (1) yields Rewrite,
            // Translate; Long (2) yields Rewrite, Summarize, Translate. When an item is skipped,
            // its group field is not cleared and keeps any item stored by an earlier call.
            if (length_type == 0)
            {
                group.Expand = CreateMenuItem(InterfaceText.TransExpand[ui], null, "Ctrl+E");
                parent_item.Items.Add(group.Expand);
            }
            if (length_type == 2)
            {
                group.Summarize = CreateMenuItem(InterfaceText.TransSummarize[ui], null, "Ctrl+R");
                parent_item.Items.Add(group.Summarize);
            }
            group.Translate = CreateMenuItem(InterfaceText.Translate[ui], null, "Ctrl+T");
            parent_item.Items.Add(group.Translate);
             
        }


        /// <summary>
        /// Puts two correction actions ahead of the full EditContext1 menu; the EditContext1 fields
        /// in the group are overwritten with the items created for this menu.
        /// </summary>
        public static void AddMenuItems_EditExtContext1(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.AdoptErrorCorrection = CreateMenuItem(InterfaceText.AdoptErrorCorrection[ui]);
            parent_item.Items.Add(group.AdoptErrorCorrection);
            group.IgnoreError = CreateMenuItem(InterfaceText.IgnoreError[ui]);
            parent_item.Items.Add(group.IgnoreError);

            parent_item.Items.Add(new Separator());
            AddMenuItems_EditContext1(parent_item, group, interface_lang);
        }


        /// <summary>
        /// Same pattern with an add-to-dictionary choice added, followed by the Mid selection menu,
        /// which has no Expand or Summarize entry.
        /// </summary>
        public static void AddMenuItems_EditExtContext2(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.AdoptErrorCorrection = CreateMenuItem(InterfaceText.AdoptErrorCorrection[ui]);
            parent_item.Items.Add(group.AdoptErrorCorrection);
            group.AddToWordDict = CreateMenuItem(InterfaceText.AddToWordDict[ui]);
            parent_item.Items.Add(group.AddToWordDict);
            group.IgnoreError = CreateMenuItem(InterfaceText.IgnoreError[ui]);
            parent_item.Items.Add(group.IgnoreError);

            parent_item.Items.Add(new Separator());
            AddMenuItems_EditContext2_Mid(parent_item, group, interface_lang);
        }


        /// <summary>
        /// Only add-to-dictionary plus the Mid selection menu; AdoptErrorCorrection and IgnoreError
        /// keep whatever items the group already held.
        /// </summary>
        public static void AddMenuItems_EditExtContext3(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.AddToWordDict = CreateMenuItem(InterfaceText.AddToWordDict[ui]);
            parent_item.Items.Add(group.AddToWordDict);

            parent_item.Items.Add(new Separator());
            AddMenuItems_EditContext2_Mid(parent_item, group, interface_lang);
        }
        

        /// <summary>
        /// Turns a flat string array into MenuItemSpec entries keyed by position. It reads four
        /// strings per entry: Chinese text, English text, meaning, and the parent index as text.
        /// </summary>
        public static void BuildRewritingPromptMap(Dictionary<int, MenuItemSpec> map, string[] prompt_list, 
            bool is_zh_interface, bool is_zh_input)
        {
            // Integer division drops any trailing partial group: a 10-element array gives item_num
            // 2 and reads indices 0 to 7, ignoring the last two strings.
            int item_num = prompt_list.Length / 4;
            for (int i = 0; i < item_num; ++i)
            {
                MenuItemSpec menu = new MenuItemSpec();
                // Dictionary.Add throws ArgumentException when the key is already present, so the
                // map must be empty on entry; AddMenuItems_RewritingPrompts calls this only while
                // the Chinese map has no entries. The spec is added before its fields are filled,
                // which works because the map holds the same object reference.
                map.Add(i, menu);

                menu.zh_text = prompt_list[4 * i];
                menu.en_text = prompt_list[4 * i + 1];
                menu.meaning = prompt_list[4 * i + 2];
                // A null in either text slot marks the entry as a separator; the entry still keeps
                // its key, so indices stay aligned with the array.
                if (menu.zh_text == null || menu.en_text == null)
                {
                    menu.is_sep = true;
                }
                string parent_item_str = prompt_list[4 * i + 3];
                // -1 means no parent, and it stays -1 for null, empty or non-numeric text.
                menu.parent_id = -1;
                if (!string.IsNullOrEmpty(parent_item_str))
                {
                    // int.TryParse writes 0 to the out field when parsing fails, so -1 has to be
                    // restored; otherwise an entry such as "abc" would claim parent 0.
                    if (!int.TryParse(parent_item_str, out menu.parent_id))
                    {
                        menu.parent_id = -1;
                    }
                }
            }
        }


        /// <summary>
        /// Appends one menu item per rewriting prompt for the current input language, labelled in
        /// the interface language, and records each created item on its MenuItemSpec so
        /// UpdateMenuText can relabel it. Each call creates new items and overwrites menu.item with
        /// the newest, so only the menu built last is relabelled.
        /// </summary>
        public static void AddMenuItems_RewritingPrompts(MenuItem parent_item, MenuItemGroup group, 
            LanguageId interface_lang, LanguageId input_text_lang)
        {
            // Only LanguageId.Chs counts as Chinese here; every other interface language gets the
            // English text, and every other input language gets the English prompt list.
            bool is_zh_interface = interface_lang == LanguageId.Chs;
            bool is_zh_input_text = input_text_lang == LanguageId.Chs;
            // tag_high records which list a tag refers to: 0 for the Chinese list, 1 for the
            // English one.
            int tag_high = input_text_lang == LanguageId.Chs ? 0 : 1;

            // Both maps are built together on first use and then reused, which keeps
            // BuildRewritingPromptMap from adding duplicate keys on later calls.
            if (group.ZhRewritingPromptMap.Count == 0)
            {
                BuildRewritingPromptMap(group.ZhRewritingPromptMap, InterfaceText.ZhRewritingPromptList, is_zh_interface, true);
                BuildRewritingPromptMap(group.EnRewritingPromptMap, InterfaceText.EnRewritingPromptList, is_zh_interface, false);
            }

            // The list and the map are chosen by the same test, and the map was built from this
            // same list, so index i in the loop matches key i in the map.
            string[] prompt_list = is_zh_input_text ? InterfaceText.ZhRewritingPromptList : InterfaceText.EnRewritingPromptList;
            int item_num = prompt_list.Length / 4;
            Dictionary<int, MenuItemSpec> prompt_map = is_zh_input_text ? group.ZhRewritingPromptMap : group.EnRewritingPromptMap;
            for(int i= 0; i < item_num; ++i)
            {
                MenuItemSpec menu = null;
                // A missing key or a null spec is skipped instead of throwing, and nothing is
                // added to the menu for that index.
                if (!prompt_map.TryGetValue(i, out menu))
                {
                    continue;
                }

                if (menu == null)
                {
                    continue;
                }

                if (menu.is_sep)
                {
                    // Separator entries get a new WPF Separator and no recorded item, so
                    // UpdateMenuText passes a null item for them and it is ignored.
                    parent_item.Items.Add(new Separator());
                }
                else
                {
                    // The label follows the interface language, while the set of prompts follows
                    // the input language: a Chinese interface with English input shows Chinese
                    // labels for the English list.
                    string text = is_zh_interface ? menu.zh_text : menu.en_text;
                    MenuItem new_item = CreateMenuItem(text);
                    menu.item = new_item;
                    // The tag packs list and index into one int. English input with i = 3 gives (1
                    // << 16) | 3 = 65539; Chinese input with i = 3 gives 3. The parts come back as
                    // tag >> 16 and tag & 0xFFFF, which holds while the index stays below 65536.
                    new_item.Tag = (tag_high << 16) | i;
                    parent_item.Items.Add(new_item);
                }
            }
        }


        /// <summary>
        /// Markdown page context menu with a single Cut item, which also overwrites group.EditCut.
        /// </summary>
        public static void AddMenuItems_MarkdownPageContext(MenuBase parent_item, MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            group.EditCut = CreateMenuItem(InterfaceText.EditCut[ui], "res/cut_48.png", "Ctrl+X");
            parent_item.Items.Add(group.EditCut);
        }
        

        /// <summary>
        /// Every item in this class is built through this method. A null or empty image path leaves
        /// Icon unset, and a null or empty gesture string leaves InputGestureText at its default,
        /// so callers pass null for either when it is not wanted; the header is assigned even when
        /// it is null.
        /// </summary>
        public static MenuItem CreateMenuItem(string header_str, string image_source = null, string input_gesture_text = null)
        {
            MenuItem item = new MenuItem();
            item.Header = header_str;
            if (!string.IsNullOrEmpty(image_source))
            {
                SetMenuItemIcon(item, image_source);
            }
            if (!string.IsNullOrEmpty(input_gesture_text))
            {
                item.InputGestureText = input_gesture_text;
            }

            return item;
        }


        /// <summary>
        /// Relabels every stored item in place for a new interface language, so menus need not be
        /// rebuilt. Each call goes through a null-checking helper, so fields no builder has filled
        /// are skipped; ManageMyImeData, SetupRegister, SetupUnregister and HelpOnlineDoc, for
        /// example, are not assigned anywhere in this class.
        /// </summary>
        public static void UpdateMenuText(MenuItemGroup group, LanguageId interface_lang)
        {
            int ui = (int)interface_lang;
            // is_zh picks the text column for prompt items, which store both languages instead of
            // being indexed by ui.
            bool is_zh = interface_lang == LanguageId.Chs;

            // Mode
            UpdateMenuItemText(group.ModeStd, InterfaceText.ModeStd[ui]);
            UpdateMenuItemText(group.ModeClassic, InterfaceText.ModeClassic[ui]);
            UpdateMenuItemText(group.ModeFullScreen, InterfaceText.ModeFullScreen[ui]);
            UpdateMenuItemText(group.ThemeLight, InterfaceText.ViewUIThemeLight[ui]);
            UpdateMenuItemText(group.ThemeBlue, InterfaceText.ViewUIThemeBlue[ui]);
            UpdateMenuItemText(group.ThemeDark, InterfaceText.ViewUIThemeDark[ui]);

            // File
            UpdateMenuItemText(group.FileNew, InterfaceText.FileNew[ui]);
            UpdateMenuItemText(group.FileOpen, InterfaceText.FileOpen[ui]);
            UpdateMenuItemText(group.FileOpenWithEncoding, InterfaceText.FileOpenWithEncoding[ui]);
            UpdateMenuItemText(group.FileSave, InterfaceText.FileSave[ui]);
            UpdateMenuItemText(group.FileSaveAs, InterfaceText.FileSaveAs[ui]);
            UpdateMenuItemText(group.FileReload, InterfaceText.FileReload[ui]);
            UpdateMenuItemText(group.FileReloadWithEncoding, InterfaceText.FileReloadWithEncoding[ui]);
            UpdateMenuItemText(group.FileSaveWithEncoding, InterfaceText.FileSaveWithEncoding[ui]);
            UpdateMenuItemText(group.FileExit, InterfaceText.FileExit[ui]);
            UpdateMenuItemText(group.FileOpenUtf8, InterfaceText.FileOpenUtf8[ui]);
            UpdateMenuItemText(group.FileOpenWindows1252, InterfaceText.FileOpenWindows1252[ui]);
            UpdateMenuItemText(group.FileOpenGbk, InterfaceText.FileOpenGbk[ui]);
            UpdateMenuItemText(group.FileOpenBig5, InterfaceText.FileOpenBig5[ui]);
            UpdateMenuItemText(group.FileReloadUtf8, InterfaceText.FileOpenUtf8[ui]);
            UpdateMenuItemText(group.FileReloadWindows1252, InterfaceText.FileOpenWindows1252[ui]);
            UpdateMenuItemText(group.FileReloadGbk, InterfaceText.FileOpenGbk[ui]);
            UpdateMenuItemText(group.FileReloadBig5, InterfaceText.FileOpenBig5[ui]);
            UpdateMenuItemText(group.FileSaveUtf8, InterfaceText.FileOpenUtf8[ui]);
            UpdateMenuItemText(group.FileSaveUtf8Bom, InterfaceText.FileOpenUtf8Bom[ui]);
            UpdateMenuItemText(group.FileSaveWindows1252, InterfaceText.FileOpenWindows1252[ui]);
            UpdateMenuItemText(group.FileSaveGbk, InterfaceText.FileOpenGbk[ui]);
            UpdateMenuItemText(group.FileSaveBig5, InterfaceText.FileOpenBig5[ui]);
            // Tooltips are set only here, not in the builders, so the GBK, Big5 and UTF-8 BOM
            // items have no tooltip until this method has run once.
            UpdateMenuItemTooltip(group.FileOpenGbk, TooltipCollection.FileOpenGbk[ui]);
            UpdateMenuItemTooltip(group.FileOpenBig5, TooltipCollection.FileOpenBig5[ui]);
            UpdateMenuItemTooltip(group.FileReloadGbk, TooltipCollection.FileOpenGbk[ui]);
            UpdateMenuItemTooltip(group.FileReloadBig5, TooltipCollection.FileOpenBig5[ui]);
            UpdateMenuItemTooltip(group.FileSaveUtf8Bom, TooltipCollection.FileOpenUtf8Bom[ui]);
            UpdateMenuItemTooltip(group.FileSaveGbk, TooltipCollection.FileOpenGbk[ui]);
            UpdateMenuItemTooltip(group.FileSaveBig5, TooltipCollection.FileOpenBig5[ui]);

            // Edit & Search
            UpdateMenuItemText(group.EditUndo, InterfaceText.EditUndo[ui]);
            UpdateMenuItemText(group.EditRedo, InterfaceText.EditRedo[ui]);
            UpdateMenuItemText(group.EditCut, InterfaceText.EditCut[ui]);
            UpdateMenuItemText(group.EditCopy, InterfaceText.EditCopy[ui]);
            UpdateMenuItemText(group.EditPaste, InterfaceText.EditPaste[ui]);
            UpdateMenuItemText(group.EditSelectLine, InterfaceText.EditSelectLine[ui]);
            UpdateMenuItemText(group.EditSelectAll, InterfaceText.EditSelectAll[ui]);
            // Gesture text is refreshed only for items whose gesture is a localized phrase;
            // key-chord texts such as Ctrl+A stay as built.
            UpdateMenuInputGestureText(group.EditSelectLine, InterfaceText.TripleClick[ui]);
            UpdateMenuItemText(group.EditToLowerCase, InterfaceText.EditToLowerCase[ui]);
            UpdateMenuItemText(group.EditToUpperCase, InterfaceText.EditToUpperCase[ui]);
            UpdateMenuItemText(group.EditRestoreCase, InterfaceText.EditRestoreCase[ui]);
            UpdateMenuItemText(group.EditAutoFormat, InterfaceText.EditAutoFormat[ui]);
            UpdateMenuItemText(group.SearchFind, InterfaceText.SearchFind[ui]);
            UpdateMenuItemText(group.SearchGoToLine, InterfaceText.SearchGoToLine[ui]);
            UpdateMenuItemText(group.SearchReplace, InterfaceText.SearchReplace[ui]);
            UpdateMenuItemText(group.SearchWeb, InterfaceText.SearchWeb[ui]);
            UpdateMenuItemText(group.Rewrite, InterfaceText.TransRewrite[ui]);
            UpdateMenuItemText(group.Expand, InterfaceText.TransExpand[ui]);
            UpdateMenuItemText(group.Summarize, InterfaceText.TransSummarize[ui]);
            UpdateMenuItemText(group.Translate, InterfaceText.Translate[ui]);

            // View
            UpdateMenuItemText(group.ViewMode, InterfaceText.ViewUIMode[ui]);
            UpdateMenuItemText(group.ViewModeStd, InterfaceText.ViewUIModeStd[ui]);
            UpdateMenuItemText(group.ViewModeClassic, InterfaceText.ViewUIModeClassic[ui]);
            UpdateMenuItemText(group.ViewModeFullScreen, InterfaceText.ViewUIModeFullScreen[ui]);
            UpdateMenuItemText(group.ViewTheme, InterfaceText.ViewUITheme[ui]);
            UpdateMenuItemText(group.ViewThemeLight, InterfaceText.ViewUIThemeLight[ui]);
            UpdateMenuItemText(group.ViewThemeBlue, InterfaceText.ViewUIThemeBlue[ui]);
            UpdateMenuItemText(group.ViewThemeGreen, InterfaceText.ViewUIThemeGreen[ui]);
            UpdateMenuItemText(group.ViewThemeDark, InterfaceText.ViewUIThemeDark[ui]);
            UpdateMenuItemText(group.ViewToolBar, InterfaceText.ViewToolBar[ui]);
            UpdateMenuItemText(group.ViewStatusBar, InterfaceText.ViewStatusBar[ui]);
            UpdateMenuItemText(group.ViewLineNumbers, InterfaceText.ViewLineNumbers[ui]);
            UpdateMenuItemText(group.ViewWordCountOnTitleBar, InterfaceText.ShowWordCountOnTitleBar[ui]);
            UpdateMenuItemText(group.ViewWritingAssistant, InterfaceText.ViewWritingAssistant[ui]);
            UpdateMenuItemText(group.ViewTipsOnStatusBar, InterfaceText.ViewTipsOnStatusBar[ui]);
            UpdateMenuItemText(group.ViewShowTabs, InterfaceText.ViewShowTabs[ui]);
            UpdateMenuItemText(group.ViewShowLineEndings, InterfaceText.ViewShowLineEndings[ui]);
            UpdateMenuItemText(group.ViewShowBoxForControlChars, InterfaceText.ViewShowBoxForControlChars[ui]);
            UpdateMenuItemText(group.ViewIncreaseFont, InterfaceText.ViewIncreaseFont[ui]);
            UpdateMenuItemText(group.ViewDecreaseFont, InterfaceText.ViewDecreaseFont[ui]);
            UpdateMenuItemText(group.ViewToDefaultFontSize, InterfaceText.ViewToDefaultFontSize[ui]);

            // Tools
            UpdateMenuItemText(group.ManageMyTextCollection, InterfaceText.ManageMyTextCollection[ui]);
            UpdateMenuItemText(group.ManageErrorCheckingData, InterfaceText.ManageErrorCheckingData[ui]);
            UpdateMenuItemText(group.ManageMyImeData, InterfaceText.ManageMyImeData[ui]);
            UpdateMenuItemText(group.SetupPreferences, InterfaceText.SetupPreferences[ui]);
            UpdateMenuItemText(group.SetupWritingAssistant, InterfaceText.SetupWritingAssistant[ui]);
            UpdateMenuItemText(group.SetupRegister, InterfaceText.SetupRegister[ui]);
            UpdateMenuItemText(group.SetupUnregister, InterfaceText.SetupUnregister[ui]);

            // Help
            UpdateMenuItemText(group.HelpAbout, InterfaceText.HelpAbout[ui]);
            UpdateMenuItemText(group.HelpHomepage, InterfaceText.HelpHomepage[ui]);
            UpdateMenuItemText(group.HelpIntroductionDoc, InterfaceText.HelpIntroductionDoc[ui]);
            UpdateMenuItemText(group.HelpOnlineDoc, InterfaceText.HelpOnlineDoc[ui]);
            UpdateMenuItemText(group.HelpFeedback, InterfaceText.HelpFeedback[ui]);

            // Main tab
            UpdateMenuItemText(group.MoveTabLeft, InterfaceText.MoveTabLeft[ui]);
            UpdateMenuItemText(group.MoveTabRight, InterfaceText.MoveTabRight[ui]);
            UpdateMenuItemText(group.ArrangeTabs, InterfaceText.ArrangeTabs[ui]);
            UpdateMenuItemText(group.OpenTabDir, InterfaceText.OpenTabDir[ui]);
            UpdateMenuItemText(group.CloseTab, InterfaceText.CloseTab[ui]);
            UpdateMenuInputGestureText(group.OpenTabDir, InterfaceText.DoubleClick[ui]);

            // Edit extra context
            UpdateMenuItemText(group.AdoptErrorCorrection, InterfaceText.AdoptErrorCorrection[ui]);
            UpdateMenuItemText(group.AddToWordDict, InterfaceText.AddToWordDict[ui]);
            UpdateMenuItemText(group.IgnoreError, InterfaceText.IgnoreError[ui]);

            // Prompts map
            foreach (MenuItemSpec menu in group.ZhRewritingPromptMap.Values)
            {
                string str = is_zh ? menu.zh_text : menu.en_text;
                UpdateMenuItemText(menu.item, str);
            }
            foreach (MenuItemSpec menu in group.EnRewritingPromptMap.Values)
            {
                string str = is_zh ? menu.zh_text : menu.en_text;
                UpdateMenuItemText(menu.item, str);
            }
        }


        /// <summary>
        /// Points each listed item at the same file name in res_dark or res_light, so both folders
        /// need identically named images. Items not listed, such as ModeFullScreen and
        /// ViewModeFullScreen, keep the icon they were built with. ArrangeTabs,
        /// AdoptErrorCorrection and IgnoreError are built without icons and get their first icon
        /// from this method.
        /// </summary>
        public static void UpdateMenuIcon(MenuItemGroup group, bool is_dark)
        {
            string res_str = is_dark ? "res_dark" : "res_light";
            
            // File
            SetMenuItemIcon(group.FileNew, string.Format("{0}/file_new.png", res_str));
            SetMenuItemIcon(group.FileOpen, string.Format("{0}/file_open.png", res_str));
            SetMenuItemIcon(group.FileSave, string.Format("{0}/file_save.png", res_str));

            // Edit & Search
            SetMenuItemIcon(group.EditUndo, string.Format("{0}/edit_undo.png", res_str));
            SetMenuItemIcon(group.EditRedo, string.Format("{0}/edit_redo.png", res_str));
            SetMenuItemIcon(group.EditCut, string.Format("{0}/edit_cut.png", res_str));
            SetMenuItemIcon(group.EditCopy, string.Format("{0}/edit_copy.png", res_str));
            SetMenuItemIcon(group.EditPaste, string.Format("{0}/edit_paste.png", res_str));
            SetMenuItemIcon(group.SearchFind, string.Format("{0}/search_find.png", res_str));
            SetMenuItemIcon(group.SearchReplace, string.Format("{0}/search_replace.png", res_str));

            // View
            SetMenuItemIcon(group.ViewIncreaseFont, string.Format("{0}/view_increase_font.png", res_str));
            SetMenuItemIcon(group.ViewDecreaseFont, string.Format("{0}/view_decrease_font.png", res_str));

            // Tools
            SetMenuItemIcon(group.SetupPreferences, string.Format("{0}/setup_preferences.png", res_str));
            SetMenuItemIcon(group.SetupWritingAssistant, string.Format("{0}/setup_writing_assistant.png", res_str));

            // Main tab
            SetMenuItemIcon(group.ArrangeTabs, string.Format("{0}/arrange_tabs.png", res_str));

            // Edit extra context
            SetMenuItemIcon(group.AdoptErrorCorrection, string.Format("{0}/accept.png", res_str));
            SetMenuItemIcon(group.IgnoreError, string.Format("{0}/ignore.png", res_str));
        }


        /// <summary>
        /// Null-tolerant setter that lets UpdateMenuText skip items the current window never built;
        /// the tooltip and gesture helpers below use the same guard.
        /// </summary>
        public static void UpdateMenuItemText(MenuItem menu_item, string str)
        {
            if (menu_item != null)
            {
                menu_item.Header = str;
            }
        }


        public static void UpdateMenuItemTooltip(MenuItem menu_item, string str)
        {
            if (menu_item != null)
            {
                menu_item.ToolTip = str;
            }
        }


        public static void UpdateMenuInputGestureText(MenuItem menu_item, string str)
        {
            if (menu_item != null)
            {
                menu_item.InputGestureText = str;
            }
        }


        /// <summary>
        /// Each call makes a new Image and BitmapImage, so a theme switch replaces the icon object
        /// instead of reusing it. A null item returns early, like the other update helpers.
        /// </summary>
        public static void SetMenuItemIcon(MenuItem menu_item, string uri_str)
        {
            if (menu_item == null)
            {
                return;
            }

            Image img = new Image();
            // The path is a relative URI, for example res_dark/file_new.png from UpdateMenuIcon.
            // The image is forced to 16 by 16 units whatever size the file has, so every icon
            // source renders at the same size.
            img.Source = new BitmapImage(new Uri(uri_str, UriKind.Relative));
            img.Height = 16;
            img.Width = 16;
            menu_item.Icon = img;
        }


        /// <summary>
        /// Repaints a whole menu for a theme: it picks the colors once, applies them to the root,
        /// then walks the root's children and recurses through MenuItem subtrees.
        /// </summary>
        public static void OnThemeChanged(MenuBase menu, InterfaceTheme theme, ConfigData config)
        {
            // Only InterfaceTheme.Dark counts as dark; any other theme value takes the default
            // colors from config.
            bool is_dark = theme == InterfaceTheme.Dark;
            Color background_color = is_dark ? config.DarkBackgroundColor : config.DefaultBackgroundColor;
            Color foreground_color = is_dark ? config.DarkForegroundColor : config.DefaultForegroundColor;
            // For the dark theme the configured dark background is replaced with RGB(64, 64, 64),
            // while the foreground still comes from config.DarkForegroundColor.
            if (is_dark)
            {
                background_color = Color.FromRgb(64, 64, 64);
            }
            menu.Background = new SolidColorBrush(background_color);
            menu.Foreground = new SolidColorBrush(foreground_color);
            // The border brush equals the background and the thickness is zero, so no visible
            // frame is drawn around the menu.
            menu.BorderBrush = new SolidColorBrush(background_color);
            menu.BorderThickness = new System.Windows.Thickness(0);

            // Only direct children are handled here, and children that are neither MenuItem nor
            // Separator are left untouched; deeper levels are reached through the MenuItem
            // overload.
            foreach (object item in menu.Items)
            {
                if (item is MenuItem)
                {
                    OnThemeChanged(item as MenuItem, background_color, foreground_color);
                }
                else if (item is Separator)
                {
                    OnThemeChanged(item as Separator, background_color, foreground_color);
                }
                
            }
        }


        /// <summary>
        /// Separators get a 2-unit border in the background color around a fill in the foreground
        /// color.
        /// </summary>
        private static void OnThemeChanged(Separator sep, Color background_color, Color foreground_color)
        {
            sep.BorderThickness = new System.Windows.Thickness(2);
            sep.Background = new SolidColorBrush(foreground_color);
            sep.BorderBrush = new SolidColorBrush(background_color);
            sep.Foreground = new SolidColorBrush(foreground_color);
        }


        /// <summary>
        /// Applies the same colors to an item and then to every descendant. Any child that is not a
        /// Separator is cast with as, so a child of another type becomes null and the recursive
        /// call throws NullReferenceException on its first property set; submenus must therefore
        /// hold only MenuItem and Separator children.
        /// </summary>
        private static void OnThemeChanged(MenuItem menu_item, Color background_color, Color foreground_color)
        {
            menu_item.Background = new SolidColorBrush(background_color);
            menu_item.BorderBrush = new SolidColorBrush(background_color);
            menu_item.Foreground = new SolidColorBrush(foreground_color);
            menu_item.BorderThickness = new System.Windows.Thickness(0);

            foreach (object item in menu_item.Items)
            {
                if (item is Separator)
                {
                    OnThemeChanged(item as Separator, background_color, foreground_color);
                    continue;
                }

                MenuItem sub_menu = item as MenuItem;
                OnThemeChanged(sub_menu, background_color, foreground_color);
            }
        }
    }

}
