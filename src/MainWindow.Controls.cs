/*
 * Declares every control of the main window as an internal field created by its own initializer,
 * and InitializeComponent then builds the visual tree and event wiring in code. C# runs field
 * initializers before any constructor body, so all these objects already exist when
 * InitializeComponent runs; the method only links them as parent and child, assigns image content
 * and attaches handlers. It first registers the command bindings. Most commands use
 * CommandBinding_CanExecute_Always, while save, spell check, polishing, expand, summarize, K2X and
 * the two cloud IME commands each consult their own CanExecute handler, and the three completion
 * commands share CommandBinding_TextCompletion_CanExecute. The method adds every binding again on
 * each call, so it is meant to run once per window.
 */
using ICSharpCode.AvalonEdit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Effidit
{
    public partial class MainWindow : Window
    {
        #region 窗口框架
        /// <summary>
        /// MainWindowBorder becomes the window's entire Content and windowGrid its single child, so
        /// everything shown inside the window frame sits beneath these two elements.
        /// </summary>
        internal Border MainWindowBorder = new Border();
        internal Grid windowGrid = new Grid();
        internal Grid titleGrid = new Grid();
        internal Image logoImage = new Image();
        /// <summary>
        /// mainMenu receives the five top-level items in File, Edit, View, Tools, Help order; the
        /// left panel's root menu repeats the same five after its UI mode and theme item.
        /// </summary>
        internal Menu mainMenu = new Menu();
        internal MenuItem menuItemFile = new MenuItem();
        internal MenuItem menuItemEdit = new MenuItem();
        internal MenuItem menuItemView = new MenuItem();
        internal MenuItem menuItemTools = new MenuItem();
        internal MenuItem menuItemHelp = new MenuItem();
        /// <summary>
        /// titleTextBorder wraps titlePanel, a StackPanel that by default stacks titleTextBlock
        /// above wordCountTextBlock; mouse presses on the title reach TitleBarTextBox_MouseDown
        /// through this border, which is where the handler is attached.
        /// </summary>
        internal Border titleTextBorder = new Border();
        internal StackPanel titlePanel = new StackPanel();
        internal TextBlock titleTextBlock = new TextBlock();
        internal TextBlock wordCountTextBlock = new TextBlock();
        /// <summary>
        /// fullScreenModeButton, exitFullScreenModeButton and the FullScreen shortcut command all
        /// run OnFullScreenOnOff, so a change made in that handler applies to all three entry
        /// points.
        /// </summary>
        internal Button fullScreenModeButton = new Button();
        internal Button minimizeButton = new Button();
        /// <summary>
        /// maximizeButton and restoreButton share OnMaximizeRestoreButtonClick, while the
        /// MaximizeWindow and RestoreWindow system commands are bound to separate handlers, so
        /// buttons and commands are two paths to keep consistent.
        /// </summary>
        internal Button maximizeButton = new Button();
        internal Button restoreButton = new Button();
        internal Button closeButton = new Button();
        #endregion

        #region 主工具栏
        /// <summary>
        /// mainToolBarPanel holds the single mainToolBar, whose 16 items appear in the order of the
        /// Add calls: file, clipboard, undo and redo, search, font size, wrap, assistant, language
        /// and theme.
        /// </summary>
        internal ToolBarPanel mainToolBarPanel = new ToolBarPanel();
        internal ToolBar mainToolBar = new ToolBar();
        /// <summary>
        /// Each toolbar button shows one Image field as its Content, and each file, edit, search
        /// and view button calls the same handler as its left toolbar twin; for example
        /// newFileButton and leftToolBarNewFile both run OnFileNew.
        /// </summary>
        internal Button newFileButton = new Button();
        internal Image imageFileNew = new Image();
        internal Button openFileButton = new Button();
        internal Image imageFileOpen = new Image();
        internal Button saveButton = new Button();
        internal Image imageFileSave = new Image();
        internal Button cutButton = new Button();
        internal Image imageEditCut = new Image();
        internal Button copyButton = new Button();
        internal Image imageEditCopy = new Image();
        internal Button pasteButton = new Button();
        internal Image imageEditPaste = new Image();
        internal Button undoButton = new Button();
        internal Image imageEditUndo = new Image();
        internal Button redoButton = new Button();
        internal Image imageEditRedo = new Image();
        internal Button findButton = new Button();
        internal Image imageSearchFind = new Image();
        internal Button replaceButton = new Button();
        internal Image imageSearchReplace = new Image();
        internal Button decreaseFontButton = new Button();
        internal Image imageViewDecreaseFont = new Image();
        internal Button increaseFontButton = new Button();
        internal Image imageViewIncreaseFont = new Image();
        internal Button wordWrapButton = new Button();
        internal Image imageWrapText = new Image();
        /// <summary>
        /// assistantButton is a ToggleButton, and its Click runs Button_Click_Assistant, the same
        /// handler leftToolBarAssistant uses.
        /// </summary>
        internal ToggleButton assistantButton = new ToggleButton();
        internal Image imageWritingAssistant = new Image();
        /// <summary>
        /// interfaceLanguageButton is the only main toolbar button given no image Content here; it
        /// runs Button_Click_InterfaceLanguage and has no counterpart on the left toolbar.
        /// </summary>
        internal Button interfaceLanguageButton = new Button();
        internal Button buttonTheme = new Button();
        internal Image imageTheme = new Image();
        #endregion

        #region 状态栏
        /// <summary>
        /// mainStatusBar lists five text items in this order: main status, sub status, row and
        /// column, selection, encoding; StatusBar wraps each TextBlock in its own StatusBarItem
        /// container.
        /// </summary>
        internal StatusBar mainStatusBar = new StatusBar();
        internal TextBlock statusItemMain = new TextBlock();
        internal TextBlock statusItemSub = new TextBlock();
        internal TextBlock statusItemRowCol = new TextBlock();
        internal TextBlock statusItemSel = new TextBlock();
        internal TextBlock statusItemEncoding = new TextBlock();
        #endregion

        #region 左侧面板
        /// <summary>
        /// leftPanel, its root menu and the left toolbar form a second set of the same commands,
        /// and each left button calls the same handler as its main toolbar twin.
        /// </summary>
        internal DockPanel leftPanel = new DockPanel();
        /// <summary>
        /// topLeftMenu shows one item, leftMenuItemRoot, and all six left menu items hang beneath
        /// it as its dropdown.
        /// </summary>
        internal Menu topLeftMenu = new Menu();
        internal MenuItem leftMenuItemRoot = new MenuItem();
        internal MenuItem leftMenuItemUIModeAndTheme = new MenuItem();
        internal MenuItem leftMenuItemFile = new MenuItem();
        internal MenuItem leftMenuItemEdit = new MenuItem();
        internal MenuItem leftMenuItemView = new MenuItem();
        internal MenuItem leftMenuItemTools = new MenuItem();
        internal MenuItem leftMenuItemHelp = new MenuItem();
        /// <summary>
        /// leftToolBarPanel is a ToolBarTray, so leftToolBar goes into its ToolBars collection
        /// rather than Children, unlike mainToolBar inside its ToolBarPanel.
        /// </summary>
        internal ToolBarTray leftToolBarPanel = new ToolBarTray();
        internal ToolBar leftToolBar = new ToolBar();
        internal Button leftToolBarNewFile = new Button();
        /// <summary>
        /// The left toolbar needs its own Image instances, suffixed 2, because a WPF element can
        /// have only one logical parent; making imageFileNew the Content of both new-file buttons
        /// would throw.
        /// </summary>
        internal Image imageFileNew2 = new Image();
        internal Button leftToolBarOpenFile = new Button();
        internal Image imageFileOpen2 = new Image();
        internal Button leftToolBarSave = new Button();
        internal Image imageFileSave2 = new Image();
        internal Button leftToolBarCut = new Button();
        internal Image imageEditCut2 = new Image();
        internal Button leftToolBarCopy = new Button();
        internal Image imageEditCopy2 = new Image();
        internal Button leftToolBarPaste = new Button();
        internal Image imageEditPaste2 = new Image();
        internal Button leftToolBarUndo = new Button();
        internal Image imageEditUndo2 = new Image();
        internal Button leftToolBarRedo = new Button();
        internal Image imageEditRedo2 = new Image();
        internal Button leftToolBarFind = new Button();
        internal Image imageSearchFind2 = new Image();
        internal Button leftToolBarReplace = new Button();
        internal Image imageSearchReplace2 = new Image();
        internal Button leftToolBarDecreaseFont = new Button();
        internal Image imageViewDecreaseFont2 = new Image();
        internal Button leftToolBarIncreaseFont = new Button();
        internal Image imageViewIncreaseFont2 = new Image();
        internal Button leftToolBarWordWrap = new Button();
        internal Image imageWrapText2 = new Image();
        /// <summary>
        /// leftToolBarAssistant shares Button_Click_Assistant with assistantButton; the left
        /// toolbar ends with leftButtonTheme, giving 15 items, one fewer than the main toolbar
        /// because it has no language button.
        /// </summary>
        internal ToggleButton leftToolBarAssistant = new ToggleButton();
        internal Image imageWritingAssistant2 = new Image();
        internal Button leftButtonTheme = new Button();
        internal Image imageTheme2 = new Image();
        #endregion

        #region 子系统栏
        internal Grid subSystemBarGrid = new Grid();
        /// <summary>
        /// arrangeTabsButton and exitFullScreenModeButton show imageArrangeTabs and
        /// imageExitFullScreenMode; the exit button toggles through OnFullScreenOnOff like
        /// fullScreenModeButton.
        /// </summary>
        internal Button arrangeTabsButton = new Button();
        internal Image imageArrangeTabs = new Image();
        internal Button exitFullScreenModeButton = new Button();
        internal Image imageExitFullScreenMode = new Image();
        internal TabControl mainTabControl = new TabControl();
        #endregion

        #region 编辑区
        internal Grid mainGrid = new Grid();
        /// <summary>
        /// subTabControl holds two tabs, edit at index 0 and preview at index 1, so any code that
        /// selects these tabs by index depends on this Add order.
        /// </summary>
        internal TabControl subTabControl = new TabControl();
        internal TabItem subTabItemEdit = new TabItem();
        internal TabItem subTabItemPreview = new TabItem();
        /// <summary>
        /// The four page navigation buttons only get their images here; the page number typed in
        /// pageIndexTextBox is handled on KeyDown by PageIndexTextBox_OnKeyDown.
        /// </summary>
        internal StackPanel pageNavigationPanel = new StackPanel();
        internal Button firstPageButton = new Button();
        internal Image imagePageFirst = new Image();
        internal Button prevPageButton = new Button();
        internal Image imagePagePrev = new Image();
        internal TextBox pageIndexTextBox = new TextBox();
        internal TextBlock pageCountTextBlock = new TextBlock();
        internal Button nextPageButton = new Button();
        internal Image imagePageNext = new Image();
        internal Button lastPageButton = new Button();
        internal Image imagePageLast = new Image();
        internal TextBlock fileStatusTextBlock = new TextBlock();
        internal Grid mainEditorGrid = new Grid();
        internal Border mainEditorBorder = new Border();
        internal Grid mainEditorHolder = new Grid();
        /// <summary>
        /// avalonEdit is a TextEditor from the ICSharpCode.AvalonEdit library; the other TextEditor
        /// fields hold text generation output and the three polishing results.
        /// </summary>
        internal TextEditor avalonEdit = new TextEditor();
        internal ScrollBar mainEditorScrollBarV = new ScrollBar();
        internal ScrollBar mainGridScrollBarV = new ScrollBar();
        internal ScrollBar mainEditorScrollBarH = new ScrollBar();
        internal DockPanel mainDockPanel = new DockPanel();
        internal Canvas lineNumberCtrl = new Canvas();
        /// <summary>
        /// richTextBox reports losing focus through RichTextBox_LostFocus.
        /// </summary>
        internal RichTextBox richTextBox = new RichTextBox();
        internal GridSplitter mainSplitter = new GridSplitter();
        #endregion

        #region 写作助手
        internal DockPanel assistantPane = new DockPanel();
        internal DockPanel assistantBar = new DockPanel();
        /// <summary>
        /// writingAssistantToolBar holds the eight feature toggles in this order: home, completion,
        /// generation, spell check, polish, K2X, document search, advanced; only the buttons are
        /// added to the toolbar here, not their neighbouring Image and TextBlock fields.
        /// </summary>
        internal ToolBarTray writingAssistantToolBarPane = new ToolBarTray();
        internal ToolBar writingAssistantToolBar = new ToolBar();
        internal ToggleButton buttonElsarioHome = new ToggleButton();
        internal Image imageInstant = new Image();
        internal TextBlock textBlockInstant = new TextBlock();
        internal ToggleButton buttonTextCompletion = new ToggleButton();
        internal Image imageTextCompletion = new Image();
        internal TextBlock textBlockTextCompletion = new TextBlock();
        internal ToggleButton buttonTextGeneration = new ToggleButton();
        internal Image imageTextGeneration = new Image();
        internal TextBlock textBlockTextGeneration = new TextBlock();
        internal ToggleButton buttonSpellCheck = new ToggleButton();
        internal Image imageSpellCheck = new Image();
        internal TextBlock textBlockErrorCorrection = new TextBlock();
        internal ToggleButton buttonPolish = new ToggleButton();
        internal Image imagePolish = new Image();
        internal TextBlock textBlockPolishing = new TextBlock();
        internal ToggleButton buttonK2X = new ToggleButton();
        internal Image imageSampleSentences = new Image();
        internal TextBlock textBlockK2X = new TextBlock();
        internal ToggleButton buttonDocSearchView = new ToggleButton();
        internal Image imageDocSearch = new Image();
        internal TextBlock textBlockDocSearch = new TextBlock();
        internal ToggleButton buttonAdv = new ToggleButton();
        internal Image imageAdv = new Image();
        internal TextBlock textBlockAdv = new TextBlock();
        /// <summary>
        /// imeToolBarPane is a separate tray with two plain buttons, buttonImeZhEn showing
        /// cloudImeLangImage and buttonCloudIme showing cloudImeImage; the CloudImeLang and
        /// CloudImeOnOff commands are bound to their own handlers.
        /// </summary>
        internal ToolBarTray imeToolBarPane = new ToolBarTray();
        internal ToolBar imeToolBar = new ToolBar();
        internal Button buttonImeZhEn = new Button();
        internal Image cloudImeLangImage = new Image();
        internal Button buttonCloudIme = new Button();
        internal Image cloudImeImage = new Image();
        internal Grid elsarioResultGrid = new Grid();
        internal DockPanel assistantResultTitlePanel = new DockPanel();
        internal TextBlock elsarioResultTitle = new TextBlock();
        internal ComboBox elsarioDomainComboBox = new ComboBox();
        /// <summary>
        /// elsarioSubToolBarPane holds elsarioSubToolBar through its ToolBars collection, and
        /// buttonRefresh shows refreshImage as its Content.
        /// </summary>
        internal ToolBarTray elsarioSubToolBarPane = new ToolBarTray();
        internal ToolBar elsarioSubToolBar = new ToolBar();
        internal ProgressBar elsarioProgressBar = new ProgressBar();
        internal Button buttonRefresh = new Button();
        internal Image refreshImage = new Image();
        internal ComboBox advFunctionComboBox = new ComboBox();
        internal ComboBox polishingTypeComboBox = new ComboBox();
        internal ComboBox k2xTypeComboBox = new ComboBox();
        #endregion

        #region 即时提示
        internal DockPanel instantPanel = new DockPanel();
        /// <summary>
        /// The tips tab comes before the setup tab. Only the tips tab has content assigned here,
        /// and that content is elsarioMainPage.
        /// </summary>
        internal TabControl elsarioMainTab = new TabControl();
        internal TabItem tabItemInstantTips = new TabItem();
        internal WebBrowser elsarioMainPage = new WebBrowser();
        internal TabItem tabItemInstantSetup = new TabItem();
        internal TextBlock errorCorrectionOptionsTextBlock = new TextBlock();
        internal ComboBox errorCorrectionOptionsComboBox = new ComboBox();
        internal GroupBox cloudImeSymbolOptionsGroupBox = new GroupBox();
        internal CheckBox imeSetupCheckBoxSymbolZh = new CheckBox();
        internal CheckBox imeSetupCheckBoxSymbolEn = new CheckBox();
        #endregion

        #region 文本补全
        internal DockPanel prefixPanel = new DockPanel();
        /// <summary>
        /// prefixResultPage is a Border whose single child is textCompletionTabControl; its first
        /// tab shows prefixIrResultPage, and tabAIGen1 is added second.
        /// </summary>
        internal Border prefixResultPage = new Border();
        internal TabControl textCompletionTabControl = new TabControl();
        internal TabItem tabSampleSentences1 = new TabItem();
        internal WebBrowser prefixIrResultPage = new WebBrowser();
        internal TabItem tabAIGen1 = new TabItem();
        internal DockPanel prefixOptionsPane = new DockPanel();
        internal Grid sentenceIrOptionsGrid = new Grid();
        internal TextBlock prefixStyleTextBlock = new TextBlock();
        internal ComboBox prefixStyleComboBox = new ComboBox();
        internal Button prefixExecutionButton = new Button();
        internal WebBrowser prefixGenResultPage = new WebBrowser();
        #endregion

        #region 文本生成
        internal DockPanel textGenPanel = new DockPanel();
        internal TextBlock promptTextBlock = new TextBlock();
        internal Button textGenRandomButton = new Button();
        internal Image imageGenRandom = new Image();
        internal Button textGenClearButton = new Button();
        internal Button textGenExecutionButton = new Button();
        internal TextBox promptTextBox = new TextBox();
        internal TextBlock textGenKeywordsTextBlock = new TextBlock();
        internal TextBox textGenKeywordsTextBox = new TextBox();
        internal TextBlock textGenPrefixTextBlock = new TextBlock();
        internal TextBox textGenPrefixTextBox = new TextBox();
        internal Button textGenCopyButton = new Button();
        internal Image imageTextGenCopy = new Image();
        /// <summary>
        /// The five star buttons each own a separate image, imageStar1 to imageStar5, because one
        /// Image cannot be the Content of two buttons.
        /// </summary>
        internal Button buttonStar1 = new Button();
        internal Image imageStar1 = new Image();
        internal Button buttonStar2 = new Button();
        internal Image imageStar2 = new Image();
        internal Button buttonStar3 = new Button();
        internal Image imageStar3 = new Image();
        internal Button buttonStar4 = new Button();
        internal Image imageStar4 = new Image();
        internal Button buttonStar5 = new Button();
        internal Image imageStar5 = new Image();
        internal TextBlock textGenStatusBar = new TextBlock();
        /// <summary>
        /// textGenPane is a Border whose only child is the textGenPage browser.
        /// </summary>
        internal Border textGenPane = new Border();
        internal WebBrowser textGenPage = new WebBrowser();
        internal Border textGenResultPane = new Border();
        internal ScrollBar textGenResultScrollBarV = new ScrollBar();
        internal TextEditor textGenResultEditor = new TextEditor();
        #endregion

        #region 语法纠错
        /// <summary>
        /// errorCorrectionPanel is a Border whose only child is errorCorrectionPage.
        /// </summary>
        internal Border errorCorrectionPanel = new Border();
        internal WebBrowser errorCorrectionPage = new WebBrowser();
        #endregion

        #region 分句润色
        internal DockPanel polishingPanel = new DockPanel();
        internal Button rewritingClearButton = new Button();
        internal TextBlock inputSentenceTextBlock = new TextBlock();
        internal Button polishingExecutionButton = new Button();
        internal TextBox inputSentenceTextBox = new TextBox();
        internal Button showHideRewritingPromptButton = new Button();
        internal System.Windows.Shapes.Path pathShowRewritingPrompt = new System.Windows.Shapes.Path();
        internal System.Windows.Shapes.Path pathHideRewritingPrompt = new System.Windows.Shapes.Path();
        internal Button rewritingPromptMenuButton = new Button();
        /// <summary>
        /// rewritingPromptMenu has one top-level item, menuItemRewritingPrompts.
        /// </summary>
        internal Menu rewritingPromptMenu = new Menu();
        internal MenuItem menuItemRewritingPrompts = new MenuItem();
        internal Button rewritingPromptClearButton = new Button();
        internal TextBlock rewritingPromptTextBlock = new TextBlock();
        internal TextBox rewritingPromptTextBox = new TextBox();
        internal TextBlock polishingResTextBlock = new TextBlock();
        /// <summary>
        /// polishingResultAuxPane and polishingResultPane are Borders whose children are
        /// polishingAuxPage and polishingPage.
        /// </summary>
        internal Border polishingResultAuxPane = new Border();
        internal WebBrowser polishingAuxPage = new WebBrowser();
        internal Border polishingResultPane = new Border();
        internal WebBrowser polishingPage = new WebBrowser();
        /// <summary>
        /// polishingResultGrid gets its three rows in the order 1, 2, 3, so Grid rows 0, 1 and 2
        /// map to polishingResultRow1, polishingResultRow2 and polishingResultRow3; code that
        /// resizes one result area must change the matching RowDefinition.
        /// </summary>
        internal Grid polishingResultGrid = new Grid();
        internal RowDefinition polishingResultRow1 = new RowDefinition();
        internal RowDefinition polishingResultRow2 = new RowDefinition();
        internal RowDefinition polishingResultRow3 = new RowDefinition();
        internal TextBlock polishingResTextBlock1 = new TextBlock();
        internal Border polishingResultPane1 = new Border();
        internal ScrollBar polishingResultScrollBarV = new ScrollBar();
        internal TextEditor polishingResultEditor = new TextEditor();
        /// <summary>
        /// Each of the three polishing copy buttons shows its own copy image, numbered like the
        /// result editor it belongs with.
        /// </summary>
        internal Button polishingCopyButton1 = new Button();
        internal Image imagePolishingCopy1 = new Image();
        internal TextBlock polishingResTextBlock2 = new TextBlock();
        internal Border polishingResultPane2 = new Border();
        internal ScrollBar polishingResultScrollBarV2 = new ScrollBar();
        internal TextEditor polishingResultEditor2 = new TextEditor();
        internal Button polishingCopyButton2 = new Button();
        internal Image imagePolishingCopy2 = new Image();
        internal Border polishingResultPane3 = new Border();
        internal ScrollBar polishingResultScrollBarV3 = new ScrollBar();
        internal TextEditor polishingResultEditor3 = new TextEditor();
        internal Button polishingCopyButton3 = new Button();
        internal Image imagePolishingCopy3 = new Image();
        #endregion

        #region 关键词转文本
        internal DockPanel k2xPanel = new DockPanel();
        /// <summary>
        /// Key presses in keywordComboBox go to KeywordComboBox_OnKeyDown.
        /// </summary>
        internal Button keywordExecuteButton = new Button();
        internal ComboBox keywordComboBox = new ComboBox();
        internal Border k2xResultPane = new Border();
        /// <summary>
        /// k2xTabControl sits inside k2xResultPane with tabs at index 0 for sample sentences, index
        /// 1 for my library showing k2sMyTextPage, and index 2 for AI generation showing
        /// keywordGenResultPage.
        /// </summary>
        internal TabControl k2xTabControl = new TabControl();
        internal TabItem tabSampleSentences2 = new TabItem();
        internal Grid sentenceIrOptionsPane = new Grid();
        internal TextBlock sentenceIrTargetLangTextBlock = new TextBlock();
        internal ComboBox sentenceIrTargetLangComboBox = new ComboBox();
        internal TextBlock sentenceIrTargetLenTextBlock = new TextBlock();
        internal ComboBox sentenceIrTargetLenComboBox = new ComboBox();
        internal WebBrowser keywordIrResultPage = new WebBrowser();
        internal TabItem tabMyLibrary = new TabItem();
        internal WebBrowser k2sMyTextPage = new WebBrowser();
        internal TabItem tabAIGen2 = new TabItem();
        internal WebBrowser keywordGenResultPage = new WebBrowser();
        #endregion

        #region 文档查找
        /// <summary>
        /// docSearchPane is a Border holding docSearchPage.
        /// </summary>
        internal Border docSearchPane = new Border();
        internal WebBrowser docSearchPage = new WebBrowser();
        #endregion

        #region 翻译与诗词
        internal DockPanel advFnPanel = new DockPanel();
        internal StackPanel translationSetupPane = new StackPanel();
        internal TextBlock translationSourceTextBlock = new TextBlock();
        internal ComboBox translationSourceLangComboBox = new ComboBox();
        /// <summary>
        /// translationPasteButton and translationCopyButton show imageTranslationPaste and
        /// imageTranslationCopy as their Content.
        /// </summary>
        internal Button translationPasteButton = new Button();
        internal Image imageTranslationPaste = new Image();
        internal TextBox translationSourceTextBox = new TextBox();
        internal TextBlock translationTargetTextBlock = new TextBlock();
        internal Button translationButton = new Button();
        internal ComboBox translationTargetLangComboBox = new ComboBox();
        internal Button translationCopyButton = new Button();
        internal Image imageTranslationCopy = new Image();
        internal StackPanel poetrySetupPane = new StackPanel();
        internal Button advExecuteButton = new Button();
        /// <summary>
        /// Key presses in advQueryComboBox go to AdvQueryComboBox_OnKeyDown.
        /// </summary>
        internal ComboBox advQueryComboBox = new ComboBox();
        internal ComboBox poetryTypeComboBox = new ComboBox();
        internal ComboBox poetryLenComboBox = new ComboBox();
        internal ComboBox poetryHitTypeComboBox = new ComboBox();
        internal ComboBox coupletOrderComboBox = new ComboBox();
        internal ComboBox coupletCharTypeComboBox = new ComboBox();
        internal WebBrowser advResultPage = new WebBrowser();
        #endregion

        #region 反馈与浮动窗口
        internal DockPanel feedbackPanel = new DockPanel();
        /// <summary>
        /// The thumbs down and thumbs up buttons show imageThumbsDown and imageThumbsUp as their
        /// Content.
        /// </summary>
        internal Button buttonThumbsDown = new Button();
        internal Image imageThumbsDown = new Image();
        internal Button buttonThumbsUp = new Button();
        internal Image imageThumbsUp = new Image();
        /// <summary>
        /// autoSuggestionPopup holds autoSuggestionBorder, which holds autoSuggestionPanel; a Popup
        /// renders its Child in its own window, so this content is not placed inside
        /// MainWindowBorder.
        /// </summary>
        internal Popup autoSuggestionPopup = new Popup();
        internal Border autoSuggestionBorder = new Border();
        internal DockPanel autoSuggestionPanel = new DockPanel();
        internal TextBlock autoSuggestionPageCtrl = new TextBlock();
        internal Grid autoSuggestionGrid = new Grid();
        /// <summary>
        /// balloonPopup's child is a DockPanel built inside InitializeComponent, holding
        /// tutorBalloonLabel first and a close button second; neither the panel nor the button is
        /// stored in a field, so they are reachable only through balloonPopup.Child. Under
        /// DockPanel's default LastChildFill, the close button takes the space left after the
        /// label, and clicking it runs ButtonCloseBalloon_Click.
        /// </summary>
        internal Popup balloonPopup = new Popup();
        internal Label tutorBalloonLabel = new Label();
        #endregion

        /// <summary>
        /// 初始化界面布局、命令绑定和控件事件
        /// </summary>
        public void InitializeComponent()
        {
            #region 命令绑定
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CommandBinding_Executed_Close, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, CommandBinding_Executed_Maximize, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, CommandBinding_Executed_Minimize, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, CommandBinding_Executed_Restore, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.UIModeStd, OnUIModeStd, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.UIModeClassic, OnUIModeClassic, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.FullScreen, OnFullScreenOnOff, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnFileNew, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OnFileOpen, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnFileSave, CommandBinding_FileSave_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CommandBinding_Executed_EditCopy, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ToLowerCase, OnEditToLowerCase, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ToUpperCase, OnEditToUpperCase, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, OnSearchFind, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.FindNext, OnSearchFindNext, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.FindPrev, OnSearchFindPrev, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Replace, OnSearchReplace, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.GoToLine, OnSearchGoToLine, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.NextTab, CommandBinding_Executed_NextTab, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.PrevTab, CommandBinding_Executed_PrevTab, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.CloseTab, CommandBinding_Executed_CloseTab, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.TranslateText, CommandBinding_Executed_TranslateText, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.TermCompletion, CommandBinding_TermCompletion_Executed, CommandBinding_TextCompletion_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.TermCompletionOrPolishing, CommandBinding_TermCompletionOrPolishing_Executed, CommandBinding_TextCompletion_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.SentenceCompletion, CommandBinding_SentenceCompletion_Executed, CommandBinding_TextCompletion_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.SpellCheck, CommandBinding_SpellCheck_Executed, CommandBinding_SpellCheck_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.PolishText, CommandBinding_PolishText_Executed, CommandBinding_PolishText_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpandText, CommandBinding_ExpandText_Executed, CommandBinding_ExpandText_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.SummarizeText, CommandBinding_SummarizeText_Executed, CommandBinding_SummarizeText_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.K2X, CommandBinding_K2X_Executed, CommandBinding_K2X_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.CloudImeOnOff, CommandBinding_CloudImeOnOff_Executed, CommandBinding_CloudImeOnOff_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.CloudImeLang, CommandBinding_CloudImeLang_Executed, CommandBinding_CloudImeLang_CanExecute));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText0, CommandBinding_ExpressText0_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText1, CommandBinding_ExpressText1_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText2, CommandBinding_ExpressText2_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText3, CommandBinding_ExpressText3_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText4, CommandBinding_ExpressText4_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText5, CommandBinding_ExpressText5_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText6, CommandBinding_ExpressText6_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText7, CommandBinding_ExpressText7_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText8, CommandBinding_ExpressText8_Executed, CommandBinding_CanExecute_Always));
            CommandBindings.Add(new CommandBinding(ShortcutCommands.ExpressText9, CommandBinding_ExpressText9_Executed, CommandBinding_CanExecute_Always));
            #endregion

            #region 窗口框架
            this.Content = MainWindowBorder;
            MainWindowBorder.Child = windowGrid;

            mainMenu.Items.Add(menuItemFile);
            mainMenu.Items.Add(menuItemEdit);
            mainMenu.Items.Add(menuItemView);
            mainMenu.Items.Add(menuItemTools);
            mainMenu.Items.Add(menuItemHelp);

            titleTextBorder.Child = titlePanel;
            titlePanel.Children.Add(titleTextBlock);
            titlePanel.Children.Add(wordCountTextBlock);

            titleTextBorder.MouseDown += TitleBarTextBox_MouseDown;
            fullScreenModeButton.Click += OnFullScreenOnOff;
            minimizeButton.Click += OnMinimizeButtonClick;
            maximizeButton.Click += OnMaximizeRestoreButtonClick;
            restoreButton.Click += OnMaximizeRestoreButtonClick;
            closeButton.Click += OnCloseButtonClick;
            #endregion

            #region 主工具栏
            mainToolBarPanel.Children.Add(mainToolBar);
            newFileButton.Content = imageFileNew;
            openFileButton.Content = imageFileOpen;
            saveButton.Content = imageFileSave;
            cutButton.Content = imageEditCut;
            copyButton.Content = imageEditCopy;
            pasteButton.Content = imageEditPaste;
            undoButton.Content = imageEditUndo;
            redoButton.Content = imageEditRedo;
            findButton.Content = imageSearchFind;
            replaceButton.Content = imageSearchReplace;
            decreaseFontButton.Content = imageViewDecreaseFont;
            increaseFontButton.Content = imageViewIncreaseFont;
            wordWrapButton.Content = imageWrapText;
            assistantButton.Content = imageWritingAssistant;
            buttonTheme.Content = imageTheme;

            mainToolBar.Items.Add(newFileButton);
            mainToolBar.Items.Add(openFileButton);
            mainToolBar.Items.Add(saveButton);
            mainToolBar.Items.Add(cutButton);
            mainToolBar.Items.Add(copyButton);
            mainToolBar.Items.Add(pasteButton);
            mainToolBar.Items.Add(undoButton);
            mainToolBar.Items.Add(redoButton);
            mainToolBar.Items.Add(findButton);
            mainToolBar.Items.Add(replaceButton);
            mainToolBar.Items.Add(decreaseFontButton);
            mainToolBar.Items.Add(increaseFontButton);
            mainToolBar.Items.Add(wordWrapButton);
            mainToolBar.Items.Add(assistantButton);
            mainToolBar.Items.Add(interfaceLanguageButton);
            mainToolBar.Items.Add(buttonTheme);

            newFileButton.Click += OnFileNew;
            openFileButton.Click += OnFileOpen;
            saveButton.Click += OnFileSave;
            cutButton.Click += OnEditCut;
            copyButton.Click += OnEditCopy;
            pasteButton.Click += OnEditPaste;
            undoButton.Click += OnEditUndo;
            redoButton.Click += OnEditRedo;
            findButton.Click += OnSearchFind;
            replaceButton.Click += OnSearchReplace;
            decreaseFontButton.Click += OnViewZoomOut;
            increaseFontButton.Click += OnViewZoomIn;
            wordWrapButton.Click += OnViewWordWrap;
            assistantButton.Click += Button_Click_Assistant;
            interfaceLanguageButton.Click += Button_Click_InterfaceLanguage;
            #endregion

            #region 状态栏
            mainStatusBar.Items.Add(statusItemMain);
            mainStatusBar.Items.Add(statusItemSub);
            mainStatusBar.Items.Add(statusItemRowCol);
            mainStatusBar.Items.Add(statusItemSel);
            mainStatusBar.Items.Add(statusItemEncoding);
            #endregion

            #region 左侧面板
            topLeftMenu.Items.Add(leftMenuItemRoot);
            leftMenuItemRoot.Items.Add(leftMenuItemUIModeAndTheme);
            leftMenuItemRoot.Items.Add(leftMenuItemFile);
            leftMenuItemRoot.Items.Add(leftMenuItemEdit);
            leftMenuItemRoot.Items.Add(leftMenuItemView);
            leftMenuItemRoot.Items.Add(leftMenuItemTools);
            leftMenuItemRoot.Items.Add(leftMenuItemHelp);

            leftToolBarPanel.ToolBars.Add(leftToolBar);
            leftToolBarNewFile.Content = imageFileNew2;
            leftToolBarOpenFile.Content = imageFileOpen2;
            leftToolBarSave.Content = imageFileSave2;
            leftToolBarCut.Content = imageEditCut2;
            leftToolBarCopy.Content = imageEditCopy2;
            leftToolBarPaste.Content = imageEditPaste2;
            leftToolBarUndo.Content = imageEditUndo2;
            leftToolBarRedo.Content = imageEditRedo2;
            leftToolBarFind.Content = imageSearchFind2;
            leftToolBarReplace.Content = imageSearchReplace2;
            leftToolBarDecreaseFont.Content = imageViewDecreaseFont2;
            leftToolBarIncreaseFont.Content = imageViewIncreaseFont2;
            leftToolBarWordWrap.Content = imageWrapText2;
            leftToolBarAssistant.Content = imageWritingAssistant2;
            leftButtonTheme.Content = imageTheme2;

            leftToolBar.Items.Add(leftToolBarNewFile);
            leftToolBar.Items.Add(leftToolBarOpenFile);
            leftToolBar.Items.Add(leftToolBarSave);
            leftToolBar.Items.Add(leftToolBarCut);
            leftToolBar.Items.Add(leftToolBarCopy);
            leftToolBar.Items.Add(leftToolBarPaste);
            leftToolBar.Items.Add(leftToolBarUndo);
            leftToolBar.Items.Add(leftToolBarRedo);
            leftToolBar.Items.Add(leftToolBarFind);
            leftToolBar.Items.Add(leftToolBarReplace);
            leftToolBar.Items.Add(leftToolBarDecreaseFont);
            leftToolBar.Items.Add(leftToolBarIncreaseFont);
            leftToolBar.Items.Add(leftToolBarWordWrap);
            leftToolBar.Items.Add(leftToolBarAssistant);
            leftToolBar.Items.Add(leftButtonTheme);

            leftToolBarNewFile.Click += OnFileNew;
            leftToolBarOpenFile.Click += OnFileOpen;
            leftToolBarSave.Click += OnFileSave;
            leftToolBarCut.Click += OnEditCut;
            leftToolBarCopy.Click += OnEditCopy;
            leftToolBarPaste.Click += OnEditPaste;
            leftToolBarUndo.Click += OnEditUndo;
            leftToolBarRedo.Click += OnEditRedo;
            leftToolBarFind.Click += OnSearchFind;
            leftToolBarReplace.Click += OnSearchReplace;
            leftToolBarDecreaseFont.Click += OnViewZoomOut;
            leftToolBarIncreaseFont.Click += OnViewZoomIn;
            leftToolBarWordWrap.Click += OnViewWordWrap;
            leftToolBarAssistant.Click += Button_Click_Assistant;
            #endregion

            #region 子系统栏
            arrangeTabsButton.Content = imageArrangeTabs;
            exitFullScreenModeButton.Content = imageExitFullScreenMode;
            exitFullScreenModeButton.Click += OnFullScreenOnOff;
            #endregion

            #region 编辑区
            subTabControl.Items.Add(subTabItemEdit);
            subTabControl.Items.Add(subTabItemPreview);

            firstPageButton.Content = imagePageFirst;
            prevPageButton.Content = imagePagePrev;
            nextPageButton.Content = imagePageNext;
            lastPageButton.Content = imagePageLast;
            pageIndexTextBox.KeyDown += PageIndexTextBox_OnKeyDown;

            richTextBox.LostFocus += RichTextBox_LostFocus;
            #endregion

            #region 写作助手
            writingAssistantToolBarPane.ToolBars.Add(writingAssistantToolBar);
            writingAssistantToolBar.Items.Add(buttonElsarioHome);
            writingAssistantToolBar.Items.Add(buttonTextCompletion);
            writingAssistantToolBar.Items.Add(buttonTextGeneration);
            writingAssistantToolBar.Items.Add(buttonSpellCheck);
            writingAssistantToolBar.Items.Add(buttonPolish);
            writingAssistantToolBar.Items.Add(buttonK2X);
            writingAssistantToolBar.Items.Add(buttonDocSearchView);
            writingAssistantToolBar.Items.Add(buttonAdv);

            imeToolBarPane.ToolBars.Add(imeToolBar);
            buttonImeZhEn.Content = cloudImeLangImage;
            buttonCloudIme.Content = cloudImeImage;
            imeToolBar.Items.Add(buttonImeZhEn);
            imeToolBar.Items.Add(buttonCloudIme);

            elsarioSubToolBarPane.ToolBars.Add(elsarioSubToolBar);
            buttonRefresh.Content = refreshImage;
            #endregion

            #region 即时提示
            elsarioMainTab.Items.Add(tabItemInstantTips);
            elsarioMainTab.Items.Add(tabItemInstantSetup);
            tabItemInstantTips.Content = elsarioMainPage;
            #endregion

            #region 文本补全
            prefixResultPage.Child = textCompletionTabControl;
            textCompletionTabControl.Items.Add(tabSampleSentences1);
            textCompletionTabControl.Items.Add(tabAIGen1);
            tabSampleSentences1.Content = prefixIrResultPage;
            #endregion

            #region 文本生成
            textGenRandomButton.Content = imageGenRandom;
            textGenCopyButton.Content = imageTextGenCopy;
            buttonStar1.Content = imageStar1;
            buttonStar2.Content = imageStar2;
            buttonStar3.Content = imageStar3;
            buttonStar4.Content = imageStar4;
            buttonStar5.Content = imageStar5;
            textGenPane.Child = textGenPage;
            #endregion

            #region 语法纠错
            errorCorrectionPanel.Child = errorCorrectionPage;
            #endregion

            #region 分句润色
            rewritingPromptMenu.Items.Add(menuItemRewritingPrompts);
            polishingResultAuxPane.Child = polishingAuxPage;
            polishingResultPane.Child = polishingPage;
            polishingResultGrid.RowDefinitions.Add(polishingResultRow1);
            polishingResultGrid.RowDefinitions.Add(polishingResultRow2);
            polishingResultGrid.RowDefinitions.Add(polishingResultRow3);
            polishingCopyButton1.Content = imagePolishingCopy1;
            polishingCopyButton2.Content = imagePolishingCopy2;
            polishingCopyButton3.Content = imagePolishingCopy3;
            #endregion

            #region 关键词转文本
            keywordComboBox.KeyDown += KeywordComboBox_OnKeyDown;
            k2xResultPane.Child = k2xTabControl;
            k2xTabControl.Items.Add(tabSampleSentences2);
            k2xTabControl.Items.Add(tabMyLibrary);
            k2xTabControl.Items.Add(tabAIGen2);
            tabMyLibrary.Content = k2sMyTextPage;
            tabAIGen2.Content = keywordGenResultPage;
            #endregion

            #region 文档查找
            docSearchPane.Child = docSearchPage;
            #endregion

            #region 翻译与诗词
            translationPasteButton.Content = imageTranslationPaste;
            translationCopyButton.Content = imageTranslationCopy;
            advQueryComboBox.KeyDown += AdvQueryComboBox_OnKeyDown;
            #endregion

            #region 反馈与浮动窗口
            buttonThumbsDown.Content = imageThumbsDown;
            buttonThumbsUp.Content = imageThumbsUp;

            autoSuggestionPopup.Child = autoSuggestionBorder;
            autoSuggestionBorder.Child = autoSuggestionPanel;

            var closeBalloonButton = new Button();
            closeBalloonButton.Click += ButtonCloseBalloon_Click;
            var balloonPanel = new DockPanel();
            balloonPanel.Children.Add(tutorBalloonLabel);
            balloonPanel.Children.Add(closeBalloonButton);
            balloonPopup.Child = balloonPanel;
            #endregion
        }
    }
}
