/*
 * Holds references to WPF menu items, one public field per command, grouped as the field comments
 * show (mode, theme, file, edit, search, view, setup, help, tab context menu and text box context
 * menu). Every MenuItem field starts null, so code reading one must check for null until it has
 * been assigned. Because the fields are public and writable, any holder of a group can replace an
 * item. Two dictionaries keyed by int hold MenuItemSpec values and start empty.
 */
using System.Windows.Controls;

namespace Effidit
{
	public class MenuItemGroup
	{
		/// <summary>
		/// The indexer throws KeyNotFoundException for a missing key, while TryGetValue returns
		/// false instead. Add throws ArgumentException on a duplicate key. EnRewritingPromptMap
		/// below follows the same rules.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, MenuItemSpec> ZhRewritingPromptMap = new System.Collections.Generic.Dictionary<int, MenuItemSpec>();
		public System.Collections.Generic.Dictionary<int, MenuItemSpec> EnRewritingPromptMap = new System.Collections.Generic.Dictionary<int, MenuItemSpec>();

		// MenuItem "Mode"
		public MenuItem ModeStd = null;
		public MenuItem ModeClassic = null;
		public MenuItem ModeFullScreen = null;

		/// <summary>
		/// The top-level theme set has three items, while the View set further down has four,
		/// adding ViewThemeGreen.
		/// </summary>
		public MenuItem ThemeLight = null;
		public MenuItem ThemeBlue = null;
		public MenuItem ThemeDark = null;

		// MenuItem "File"
		public MenuItem FileNew = null;
		public MenuItem FileOpen = null;
		public MenuItem FileOpenWithEncoding = null;
		public MenuItem FileReload = null;
		public MenuItem FileReloadWithEncoding = null;
		public MenuItem FileSave = null;
		public MenuItem FileSaveWithEncoding = null ;
		public MenuItem FileSaveAs = null;
		public MenuItem FileExport = null;
		public MenuItem FileExit = null;

		/// <summary>
		/// The open and reload sets each have four encodings. The save set has five, since UTF-8 is
		/// offered both with and without a BOM.
		/// </summary>
		public MenuItem FileOpenUtf8 = null;
		public MenuItem FileOpenWindows1252 = null;
		public MenuItem FileOpenGbk = null;
		public MenuItem FileOpenBig5 = null;
		public MenuItem FileReloadUtf8 = null;
		public MenuItem FileReloadWindows1252 = null;
		public MenuItem FileReloadGbk = null;
		public MenuItem FileReloadBig5 = null;
		public MenuItem FileSaveUtf8 = null;
		public MenuItem FileSaveUtf8Bom = null;
		public MenuItem FileSaveWindows1252 = null;
		public MenuItem FileSaveGbk = null;
		public MenuItem FileSaveBig5 = null;

		// MenuItem "EditableTextBox"
		public MenuItem EditUndo = null;
		public MenuItem EditRedo = null;
		public MenuItem EditCut = null;
		public MenuItem EditCopy = null;
		public MenuItem EditPaste = null;
		public MenuItem EditSelectLine = null;
		public MenuItem EditSelectAll = null;
		public MenuItem EditToLowerCase = null;
		public MenuItem EditToUpperCase = null;
		public MenuItem EditRestoreCase = null;
		public MenuItem EditAutoFormat = null;

		// MenuItem "Search"
		public MenuItem SearchFind = null;
		public MenuItem SearchGoToLine = null;
		public MenuItem SearchReplace = null;
		public MenuItem SearchWeb = null;
		public MenuItem Translate = null;
		public MenuItem Rewrite = null;
		public MenuItem Expand = null;
		public MenuItem Summarize = null;

		// MenuItem "View"
		public MenuItem ViewMode = null;
		/// <summary>
		/// These are separate objects from ModeStd, ModeClassic and ModeFullScreen above. Checking
		/// one does not change its counterpart unless both are set.
		/// </summary>
		public MenuItem ViewModeStd = null;
		public MenuItem ViewModeClassic = null;
		public MenuItem ViewModeFullScreen = null;

		public MenuItem ViewTheme = null;
		public MenuItem ViewThemeLight = null;
		public MenuItem ViewThemeBlue = null;
		public MenuItem ViewThemeGreen = null;
		public MenuItem ViewThemeDark = null;

		public MenuItem ViewToolBar = null;
		public MenuItem ViewStatusBar = null;
		public MenuItem ViewLineNumbers = null;
		public MenuItem ViewWordCountOnTitleBar = null;
		public MenuItem ViewWritingAssistant = null;
		public MenuItem ViewTipsOnStatusBar = null;
		public MenuItem ViewShowTabs = null;
		public MenuItem ViewShowLineEndings = null;
		public MenuItem ViewShowBoxForControlChars = null;
		public MenuItem ViewIncreaseFont = null;
		public MenuItem ViewDecreaseFont = null;
		public MenuItem ViewToDefaultFontSize = null;

		// MenuItem "Setup"
		public MenuItem SetupPreferences = null;
		public MenuItem SetupWritingAssistant = null;
		public MenuItem ManageMyTextCollection = null;
		public MenuItem ManageErrorCheckingData = null;
		public MenuItem ManageMyImeData = null;
		public MenuItem SetupRegister = null;
		public MenuItem SetupUnregister = null;

		// MenuItem "Help"
		public MenuItem HelpIntroductionDoc = null;
		public MenuItem HelpOnlineDoc = null;
		public MenuItem HelpHomepage = null;
		public MenuItem HelpAbout = null;
		public MenuItem HelpFeedback = null;

		// MenuItem for context menu of TabItems
		public MenuItem MoveTabLeft = null;
		/// <summary>
		/// These items back the context menu of tab items.
		/// </summary>
		public MenuItem MoveTabRight = null;
		public MenuItem ArrangeTabs = null;
		public MenuItem OpenTabDir = null;
		public MenuItem CloseTab = null;

		// MenuItems for context menu of EditableTextBox
		public MenuItem AdoptErrorCorrection;
		/// <summary>
		/// These three fields have no initializer, but C# gives reference-type fields a default of
		/// null. They therefore start in the same state as the others.
		/// </summary>
		public MenuItem AddToWordDict;
		public MenuItem IgnoreError;
	}
}
