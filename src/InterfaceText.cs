/*
 * Holds the application's interface text as public static string arrays, one field per label,
 * message or option list. Most fields are two-element pairs with the Chinese text at index 0 and
 * the English text at index 1, so one index picks the language for any of them. The two rewriting
 * prompt lists instead pack four strings per entry, and the tip lists each hold a single language.
 * The class has no methods, so every reader indexes the arrays itself and must use the same index
 * for a given language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Effidit
{
    /// <summary>
    /// Has only public static array fields and no other state; the arrays are writable, so
    /// assigning an element changes that text for every reader in the process.
    /// </summary>
    public class InterfaceText
    {

        //----------------------------- Sub Tab Items ---------------------------

        public static string[] SubTabItemEdit = { "编辑", "Edit" };

        /// <summary>
        /// Follows the same pair layout as SubTabItemEdit: Chinese at index 0, English at index 1.
        /// </summary>
        public static string[] SubTabItemPreview = { "预览", "Preview" };

        /// <summary>
        /// Instant Tips and Instant Setup, on the next line, follow the same pair layout; both
        /// English texts start with "Instant".
        /// </summary>
        public static string[] SubTabItemInstantTips = { "快捷提示", "Instant Tips" };

        public static string[] SubTabItemInstantSetup = { "快捷设置", "Instant Setup" };

        // ----------------------------- BEGIN Common ---------------------------

        public static string[] UIModeAndTheme = { "界面模式与主题", "UI Mode and Theme" };

        // ----------------------------- END Common ---------------------------





        // ----------------------------- BEGIN Menu ---------------------------

        //menu
        public static string[] File = { "文件(_F)", "_File" };
        /// <summary>
        /// In each top-level menu caption the underscore marks the access-key letter. The Chinese
        /// text adds the key after the caption, as in "编辑(_E)", while the English text marks a
        /// letter of the word itself. Both languages end up with the same letter: F, E, S, V, T and
        /// H for these six menus.
        /// </summary>
        public static string[] Edit = { "编辑(_E)", "_Edit" };
        public static string[] Search = { "搜索(_S)", "_Search" };
        public static string[] View = { "查看(_V)", "_View" };
        public static string[] Tools = { "工具(_T)", "_Tools" };
        /// <summary>
        /// The access key is U in both languages, as T belongs to Tools. Changing it can clash with
        /// another top-level menu.
        /// </summary>
        public static string[] Setup = { "设置(_U)", "Set_up" };
        /// <summary>
        /// Help keeps H in both languages; it differs from the F, E, S, V, T and U used by the
        /// other top-level menus.
        /// </summary>
        public static string[] Help = { "帮助(_H)", "_Help" };

        /// <summary>
        /// These three mode names match ViewUIModeStd, ViewUIModeClassic and ViewUIModeFullScreen
        /// word for word in both languages, but they are separate arrays, so editing one set leaves
        /// the other unchanged.
        /// </summary>
        public static string[] ModeStd = { "标准模式", "Standard Mode" };
        public static string[] ModeClassic = { "经典模式", "Classic Mode" };
        public static string[] ModeFullScreen = { "全屏模式", "Full Screen Mode" };

        //菜单栏：文件
        public static string[] FileNew = { "新建 (_N)", "_New" };
        /// <summary>
        /// File-menu Chinese captions put the access key after a space, as in "打开 (_O)...". The
        /// English side marks the same letter inside the word, such as "_Open", so the key stays
        /// the same across languages.
        /// </summary>
        public static string[] FileOpen = { "打开 (_O)...", "_Open" };
        public static string[] FileOpenWithEncoding = { "选择编码方式打开...", "Open with Encoding" };
        /// <summary>
        /// Both reload captions begin with "Current File:" in English and the matching prefix in
        /// Chinese, which marks them as acting on the open document.
        /// </summary>
        public static string[] FileReload = { "当前文件：重新加载", "Current File: Reload" };
        public static string[] FileReloadWithEncoding = { "当前文件：切换编码方式重新加载", "Current File: Reload with Encoding" };
        public static string[] FileSave = { "保存 (_S)", "_Save" };
        public static string[] FileSaveWithEncoding = { "切换编码方式保存", "Save with Encoding" };
        public static string[] FileSaveAs = { "另存为 (_A)...", "Save _As" };
        public static string[] FileExport = { "导出...", "Export..." };
        public static string[] FileExit = { "退出", "Exit" };

        /// <summary>
        /// Encoding names are the same in both elements because they are technical identifiers, not
        /// translated words. They still use the two-element layout so the usual language index
        /// works for them too.
        /// </summary>
        public static string[] FileOpenUtf8 = { "UTF-8", "UTF-8" };
        public static string[] FileOpenUtf8Bom = { "UTF-8 BOM", "UTF-8 BOM" };
        public static string[] FileOpenWindows1252 = { "Windows-1252", "Windows-1252" };
        public static string[] FileOpenGbk = { "GB2312/GBK", "GB2312/GBK" };
        public static string[] FileOpenBig5 = { "BIG5", "BIG5" };

        //菜单栏：编辑
        public static string[] EditUndo = { "撤销编辑 (Undo)", "Undo" };
        public static string[] EditRedo = { "恢复上一次操作 (Redo)", "Redo" };
        public static string[] EditCut = { "剪切 (Cut)", "Cut" };
        public static string[] EditCopy = { "拷贝 (Copy)", "Copy" };
        public static string[] EditPaste = { "粘贴 (Paste)", "Paste" };

        public static string[] EditSelectLine = { "选择整行", "Select Line" };
        public static string[] EditSelectAll = { "选择所有", "Select All" };

        /// <summary>
        /// Convert Case is listed with the three case options that follow: lower, upper and an
        /// AI-based restore.
        /// </summary>
        public static string[] EditConvertCase = { "改变大小写", "Convert Case" };
        public static string[] EditToLowerCase = { "转为小写", "To Lower Case" };
        public static string[] EditToUpperCase = { "转为大写", "To Upper Case" };
        public static string[] EditRestoreCase = { "智能恢复大小写", "Restore Case by AI" };

        /// <summary>
        /// The English text is a full phrase ending in an ellipsis, while the Chinese is a short
        /// label with the same ellipsis.
        /// </summary>
        public static string[] EditAutoFormat = { "自动排版...", "Automatically format the document..." };

        //菜单栏：搜索
        public static string[] SearchFind = { "查找 (_F)...", "_Find" };
        /// <summary>
        /// Search items use the File-menu access-key style: G for Go to Line and R for Replace, in
        /// both languages.
        /// </summary>
        public static string[] SearchGoToLine = { "跳转到行 (_G)...", "_Go to Line..." };
        public static string[] SearchReplace = { "替换 (_R)...", "_Replace..." };
        public static string[] SearchWeb = { "用搜索引擎查询...", "Search on the Web..." };

        //菜单栏：文字加工
        public static string[] TransRewrite = { "改写所选中的文本", "Rewrite the selected text" };
        /// <summary>
        /// Rewrite, Expand, Summarize and Translate all act on the selected text; TransSummarize's
        /// Chinese side omits the selection wording that its English side includes.
        /// </summary>
        public static string[] TransExpand = { "扩写所选中的文本", "Expand the selected text" };
        public static string[] TransSummarize = { "生成摘要", "Summarize the selected text" };
        public static string[] Translate = { "翻译所选中的文本", "Translate the selected text" };

        //菜单栏：查看
        public static string[] ViewUIMode = { "界面模式", "UI Mode" };
        /// <summary>
        /// These three captions repeat ModeStd, ModeClassic and ModeFullScreen as separate arrays.
        /// </summary>
        public static string[] ViewUIModeStd = { "标准模式", "Standard Mode" };
        public static string[] ViewUIModeClassic = { "经典模式", "Classic Mode" };
        public static string[] ViewUIModeFullScreen = { "全屏模式", "Full Screen Mode" };

        public static string[] ViewUITheme = { "界面主题", "UI Theme" };
        /// <summary>
        /// Four theme names: light, blue, green and dark. Only the green theme's English text uses
        /// a descriptive name ("Love-Your-Eyes") instead of its color.
        /// </summary>
        public static string[] ViewUIThemeLight = { "浅色主题", "Light Theme" };
        public static string[] ViewUIThemeBlue = { "蓝色主题", "Blue Theme" };
        public static string[] ViewUIThemeGreen = { "豆沙绿护眼主题", "Love-Your-Eyes Theme" };
        public static string[] ViewUIThemeDark = { "深色主题", "Dark Theme" };

        /// <summary>
        /// These View toggles all read "Show ..." in English, so each caption names what becomes
        /// visible when the option is on.
        /// </summary>
        public static string[] ViewWritingAssistant = { "显示智能创作助手", "Show the AI Writing Assistant" };
        public static string[] ViewTipsOnStatusBar = { "在状态栏显示小贴士(Small Tips)", "Show Small Tips on the Status Bar" };
        public static string[] ViewToolBar = { "显示工具栏", "Show the Toolbar" };
        public static string[] ViewStatusBar = { "显示状态栏", "Show the Status Bar" };
        public static string[] ViewLineNumbers = { "显示行号", "Show Line Numbers" };
        public static string[] ShowWordCountOnTitleBar = { "在标题栏显示字数", "Show Word Count on Title Bar" };

        /// <summary>
        /// Tab marks, line endings and control-character boxes are the three whitespace and
        /// control-character display options.
        /// </summary>
        public static string[] ViewShowTabs = { "显示制表符(Tabs)", "Show Tab Marks" };
        public static string[] ViewShowLineEndings = { "显示换行符", "Show Line Endings" };
        public static string[] ViewShowBoxForControlChars = { "显示控制字符的16进制编码", "Show Boxes for Control Characters" };

        /// <summary>
        /// Larger, smaller and default font size form a group; the third resets what the first two
        /// change.
        /// </summary>
        public static string[] ViewIncreaseFont = { "增大字体", "Larger Font" };
        public static string[] ViewDecreaseFont = { "缩小字体", "Smaller Font" };
        public static string[] ViewToDefaultFontSize = { "恢复到默认字体大小", "To Default Font Size" };


        //菜单栏：工具
        public static string[] SetupPreferences = { "设置/首选项 (_S)...", "_Setup (Preferences)..." };
        public static string[] SetupWritingAssistant = { "智能创作助手设置 (_A)...", "Writing _Assistant Options..." };
        public static string[] ManageMyTextCollection = { "管理我的素材 (_T)...", "Manage My Text Collection..." };
        public static string[] ManageErrorCheckingData = { "管理我的纠错数据 (_E)...", "Manage My Error Checking Data..." };
        public static string[] ManageMyImeData = { "管理我的输入法数据...", "Manage My IME Data..." };

        /// <summary>
        /// Adopt, Add to Dictionary and Ignore are the three actions offered for a detected error.
        /// </summary>
        public static string[] AdoptErrorCorrection = { "采纳", "Adopt" };
        public static string[] AddToWordDict = { "添加到词典", "Add to My Word Dictionary" };
        public static string[] IgnoreError = { "忽略此错误", "Ignore this error" };
        
        /// <summary>
        /// Tab actions: moving left or right, arranging, opening the file's folder and closing the
        /// current tab.
        /// </summary>
        public static string[] MoveTabLeft = { "左移", "Move Left" };
        public static string[] MoveTabRight = { "右移", "Move Right" };
        public static string[] ArrangeTabs = { "整理标签页", "Arrange Tabs" };
        public static string[] OpenTabDir = { "打开所在文件夹", "Open File Folder" };
        public static string[] CloseTab = { "关闭当前标签页", "Close Current Tab" };

        // 菜单栏：设置
        public static string[] SetupRegister = { "将Effidit注册到系统...", "Register Effidit in the System..." };
        public static string[] SetupUnregister = { "从系统注销Effidit...", "Unregister Effidit from the System..." };



        //菜单栏：帮助
        public static string[] HelpIntroductionDoc = { "功能简介", "Offline Introduction Document" };
        public static string[] HelpHomepage = { "Effidit主页", "Effidit Homepage" };
        public static string[] HelpOnlineDoc = { "在线文档", "Online Document" };
        public static string[] HelpFeedback = { "交流与反馈...", "Feedback..." };
        public static string[] HelpAbout = { "关于Effidit...", "About Effidit..." };

        /// <summary>
        /// Loading and LoadingError give the in-progress text and the failure text for one data
        /// load.
        /// </summary>
        public static string[] Loading = { "数据加载中...", "Loading data..." };
        public static string[] LoadingError = { "数据加载失败", "Failed to load data" };

        public static string[] DoubleClick = { "鼠标双击", "Double Click" };
        public static string[] TripleClick = { "鼠标三击", "Triple Click" };
        public static string[] Introduction = { "功能简介", "Read Me" };

        /// <summary>
        /// The trailing colon and space are part of each label, so a value can be appended directly
        /// with no extra separator.
        /// </summary>
        public static string[] SentenceIrTargetLang = { "目标语言: ", "Target lang: " };
        public static string[] SentenceIrTargetLen = { "长度: ", "Length: " };

        /// <summary>
        /// ErrorDetectionOptions is the heading; options 1 to 3 go from manual only, to automatic
        /// for short documents, to automatic for all documents.
        /// </summary>
        public static string[] ErrorDetectionOptions = { "纠错选项：", "Error detection: " };
        public static string[] ErrorDetectionOption1 = { "手动开启错误检测", "Manually initiate error detection" };
        public static string[] ErrorDetectionOption2 = { "对短文档自动开启错误检测", "Automatic error detection for short documents" };
        public static string[] ErrorDetectionOption3 = { "对所有文档自动开启错误检测", "Automatic error detection for all documents" };

        /// <summary>
        /// Cloud IME keeps the heading style of ErrorDetectionOptions: a colon and a space in
        /// English, a full-width colon in Chinese.
        /// </summary>
        public static string[] CloudIme = { "云输入法：", "Cloud IME: " };
        public static string[] SymbolImeZh = { "输入符号时进行下拉选择（中文输入法）", "Symbol IME for Chinese" };
        public static string[] SymbolImeEn = { "输入符号时进行下拉选择（英文输入法）", "Symbol IME for English" };


        /// <summary>
        /// Feature names for translation, poetry and lyrics generation.
        /// </summary>
        public static string[] FnTranslation = { "机器翻译", "Machine Translation" };
        public static string[] FnPoetry = { "AI诗词对联", "Poems & Couplets" };
        public static string[] FnLyrics = { "歌词生成", "Lyrics" };

        /// <summary>
        /// Five writing-style names; Std is the default, and the other four name genres.
        /// </summary>
        public static string[] TextStyle_Std = { "普通风格", "Default Style" };
        public static string[] TextStyle_MilitaryHistory = { "军事历史风格", "Military & History" };
        public static string[] TextStyle_Fiction = { "科幻风格", "Fiction Style" };
        public static string[] TextStyle_Urban = { "都市职场", "Urban & Officialdom" };
        public static string[] TextStyle_WuxiaFantasy = { "武侠玄幻", "Wuxia & Fantasy" };


        /// <summary>
        /// Rewriting, expansion, summarization and two classical/modern Chinese conversions, plus a
        /// combined rewrite-and-expand type.
        /// </summary>
        public static string[] PolishingType_StdRewriting = { "普通改写", "Standard Rewriting" };
        public static string[] PolishingType_Expansion = { "扩写", "Text Expansion" };
        public static string[] PolishingType_Summarization = { "摘要", "Summarization" };
        public static string[] PolishingType_ToClassicalZh = { "现代文转文言文", "To Classical Chinese" };
        public static string[] PolishingType_ToModernZh = { "文言文转现代文", "To Modern Chinese" };
        public static string[] PolishingType_RewritingAndExpansion= { "改写&扩写", "Rewriting & Expansion" };

        /// <summary>
        /// Poetry options come in sets: type, clause length (random, five or seven characters),
        /// placement (head, body or random), couplet reading order and character set.
        /// </summary>
        public static string[] PoetryType_Poetry = { "古诗词", "Ancient Poetry" };
        public static string[] PoetryType_Couplet = { "藏头对联", "Chinese Couplets" };
        public static string[] PoetryLen_Random = { "随机长度", "Random Clause Length" };
        public static string[] PoetryLen_L5 = { "五言", "Five Characters" };
        public static string[] PoetryLen_L7 = { "七言", "Seven Characters" };
        public static string[] PoetryHitType1 = { "藏头", "Head" };
        public static string[] PoetryHitType2 = { "藏身", "Body" };
        public static string[] PoetryHitType3 = { "随机", "Random" };
        public static string[] CoupletOrder1 = { "从左至右", "Left-to-Right" };
        public static string[] CoupletOrder2 = { "从右至左", "Right-to-Left" };
        public static string[] CoupletSimplifiedChar = { "简体字", "Simplified Characters" };
        public static string[] CoupletTraditionalChar = { "繁体字", "Traditional Characters" };

        /// <summary>
        /// K2X section names: word, sentence, article and image, then the academic sentence and
        /// paper-search entries further down.
        /// </summary>
        public static string[] K2X_Word = { "词语推荐", "Word Recommendation" };
        public static string[] K2X_Sentence = { "句子推荐与生成", "Sentence Rec. and Generation" };
        public static string[] K2X_Article = { "文章推荐", "Article Recommendation" };
        public static string[] K2X_Image = { "图像生成", "Image Generation" };
        /// <summary>
        /// Target-language and target-length choices that pair with the SentenceIrTargetLang and
        /// SentenceIrTargetLen labels above.
        /// </summary>
        public static string[] SentenceIrTargetLang_Std = { "与输入一致", "Same as the query" };
        public static string[] SentenceIrTargetLang_En = { "英语", "EngLish" };
        public static string[] SentenceIrTargetLen_Short = { "短", "Short" };
        public static string[] SentenceIrTargetLen_Mid = { "中", "Medium" };
        public static string[] SentenceIrTargetLen_Long = { "长", "Long" };
        public static string[] K2X_Academic_Sentence = { "学术例句", "Academic Sentences" };
        public static string[] K2X_Academic_Doc = { "论文检索", "Paper Search" };

        /// <summary>
        /// Tab captions for the dictionary, example-sentence, personal-text and generation panels.
        /// </summary>
        public static string[] TabItemTextGraph = { "单语词典", "Monolingual Dict." };
        public static string[] TabItemBilingualDict = { "双语词典", "Bilingual Dict." };
        public static string[] TabItemSampleSentences = { "网络例句", "Web Text" };
        public static string[] TabItemAcademicSentences = { "论文例句", "Academic Sentences" };
        public static string[] TabMyLibrary = { "我的素材", "My Text" };
        public static string[] TabItemAIGen = { "智能生成", "AI Generation" };

        public static string[] NotImplementedYet = { "此功能尚未实现，敬请期待", "Not implemented yet" };

        /// <summary>
        /// Service outcome messages: connection failure, busy, no results, unreadable response and
        /// a general error.
        /// </summary>
        public static string[] ConnectionError = { "无法连接到服务器", "Connection error" };
        public static string[] Busy = { "服务繁忙，请稍等片刻~", "The service is currently busy, please try again later." };
        public static string[] EmptyResults = { "无结果", "Empty results" };
        public static string[] InvalidResponseFormat = { "结果格式错误", "Invalid response format" };
        public static string[] OtherError = { "出现错误", "An error occurred." };

        /// <summary>
        /// The \" escape puts a literal double quote into the text, so the shortcut shown is Ctrl
        /// with the double-quote key. Brackets around each key name appear in both languages.
        /// </summary>
        public static string[] NoPrefixRefText = { "请将光标置于想要续写的文本后面，然后按快捷键【Ctrl】+【\"】", "Please place the caret to the place where you would like to continue writing, and then press【Ctrl】+【\"】" };
        /// <summary>
        /// The Chinese text describes two ways to start (typing in the box above and pressing
        /// Enter, or selecting in the main editor and pressing Ctrl+,); the English text describes
        /// only the selection route.
        /// </summary>
        public static string[] NoTextForPolishing = { "在上面的文本框输入一个句子或者段落，按回车键来得到改写结果；或者在左边的主编辑区域选中一个短语、句子或者段落，按快捷键【Ctrl】+【,】", "Please select a word, phrase, sentence, or paragraph, and press【Ctrl】+【,】to get rewriting results." };
        public static string[] ArticleRecoInGeneralDomain = { "通用领域暂时不支持文章推荐", "Article recommendation is not supported in the general domain so far." };

        /// <summary>
        /// TooLongTextToExpand is wrapped in square brackets in both languages, unlike TooLongText.
        /// </summary>
        public static string[] TooLongText = { "文本超长", "The text is too long." };
        public static string[] TooLongTextToExpand = { "[文本太长，无法扩写]", "[The text is too long to expand.]" };
        public static string[] InputText = { "原文:", "Input text:"};
        public static string[] RewritingPrompt = { "改写要求：", "Rewriting requirements:" };
        public static string[] Result = { "结果:", "Result:" };
        /// <summary>
        /// Result1/Result2 and SummarizationResult1/2 label two numbered results side by side; the
        /// English side uses a hyphen, as in "Result-1:".
        /// </summary>
        public static string[] Result1 = { "结果1:", "Result-1:" };
        public static string[] Result2 = { "结果2:", "Result-2:" };
        public static string[] SummarizationResult = { "摘要结果:", "Summarization result:" };
        public static string[] RewritingResult = { "改写结果:", "Rewriting result:" };
        public static string[] SummarizationResult1 = { "摘要结果1:", "Summarization result-1:" };
        public static string[] SummarizationResult2 = { "摘要结果2:", "Summarization result-2:" };

        /// <summary>
        /// Prompt, keyword and prefix labels for text generation; the Chinese prompt label says the
        /// field may be empty.
        /// </summary>
        public static string[] TextGenPrompt = { "写作要求（可以为空）：", "Writing requirements:" };
        public static string[] TextGenKeywords = { "包含如下关键词：", "Containing the following keywords:" };
        public static string[] TextGenPrefix = { "以下面的文字开头：", "The opening (or prefix):" };

        /// <summary>
        /// Progress messages, one per operation, each ending in an ellipsis in both languages.
        /// </summary>
        public static string[] SentenceRetrievalInProgress = { "正在检索例句...", "Retrieving sentences..." };
        public static string[] SentenceGenerationInProgress = { "句子生成中...", "Generating sentences..." };
        public static string[] TextGenerationInProgress = { "文本生成中...", "Generating text..." };
        public static string[] WritingInProgress = { "正在写作中...", "Writing in progress..." };
        public static string[] TextRewritingInProgress = { "正在进行句子改写...", "Rewriting..." };
        public static string[] TextExpansionInProgress = { "正在进行句子扩写...", "Text expansion in progress..." };
        public static string[] TextSummarizationInProgress = { "正在生成摘要...", "Text summarization in progress..." };
        public static string[] TextPolishingInProgress = { "正在进行句子改写和扩写...", "Text rewriting and expansion in progress..." };

        public static string[] TranslationSourceText = { "原文：", "Source Text:" };
        public static string[] TranslationTargetText = { "译文：", "Translation:" };

        /// <summary>
        /// The English side is just "Auto", shorter than the Chinese phrase for automatic language
        /// detection.
        /// </summary>
        public static string[] AutoLanguageDetection = { "自动监测语言", "Auto" };

        public static string[] FeedbackAck = { "感谢反馈", "Thank you for your feedback." };

        /// <summary>
        /// Each entry is four consecutive strings: Chinese label, English label, prompt text and a
        /// number string. Entries whose labels are null and whose strings are empty act as
        /// separators. Counting entries from zero, the number equals the index of the separator
        /// before that group. For example, "Simplify" is entry 3, after the separator at entry 2,
        /// so it holds "2"; "Luxun style" comes after the separator at entry 11 and holds "11".
        /// Inserting or removing an entry shifts these indices.
        /// </summary>
        public static string[] ZhRewritingPromptList = { "高保真度（尽量忠实于原文的意思）", "High fidelity",
            "对文本进行基础改写，严格忠实原文语义，进行用词、结构的变化", "",
            "高修改度（尽量改成与原文不同的表达）", "Large diversity",
            "对文本进行结合知识的文本改写，借助更多的背景文化知识，以更丰富的方式改写原文", "",
            null, null, "", "",
            "精简表达", "Simplify", "请更简略地表达", "2",
            "丰富表达", "Enrich", "请更丰富地表达", "2",
            null, null, "", "",
            "风格：轻松诙谐", "Casual style", "请用轻松诙谐的风格进行表达", "5",
            "风格：正式严谨", "Professional style", "请用正式严谨的风格进行表达", "5",
            "风格：玄幻仙侠", "Sci-fi & Wuxia style", "请用玄幻仙侠的风格进行表达", "5",
            "风格：诗情画意", "Artistic & romantic style", "请用浪漫有画意的文字描述", "5",
            "风格：诗歌表达", "Poetic style", "用诗歌风格表达", "5",
            null, null, "", "",
            "风格：鲁迅", "Luxun style", "用鲁迅的风格进行表达", "11",
            "风格：爱情小说", "Romance novel style", "用爱情小说的风格进行表达", "11",
            null, null, "", "",
            "添加比喻", "Add metaphors", "添加比喻的修辞", "14",
            "添加夸张", "Add exaggeration", "添加夸张的修辞", "14" };

        /// <summary>
        /// Uses the same four-string layout as ZhRewritingPromptList, but the prompt text is
        /// English. The separators are at entries 2 and 8, so the five items after entry 2 hold "2"
        /// and the four style items after entry 8 hold "8". The first two entries hold "".
        /// </summary>
        public static string[] EnRewritingPromptList = { "高保真度（尽量忠实于原文的意思）", "High fidelity",
            "Paraphrase the following text with diverse wording and structures", "",
            "高修改度（尽量改成与原文不同的表达）", "Large diversity",
            "Rewrite text in a more enriched manner, utilizing additional background knowledge.", "",
            null, null, "", "",
            "改善文本质量", "Improve writing", "Enhance the clarity to maintain a concise, passionate, and objective tone.", "2",
            "精简表达，缩短长度", "Shorten", "Shorten the text to keep only main information.", "2",
            "扩展表达，加入细节", "Expand", "Expand the text with more details.", "2",
            "让表达更简明扼要", "Make concise", "Make the following text more concise.", "2",
            "让表达更通俗易懂", "Simplify language", "Make the following text more easy to follow.", "2",
            null, null, "", "",
            "风格：专业的", "Style: Professional", "Change the style into a more professional tone", "8",
            "风格：非正式的", "Style: Casual", "Change the style into a more casual tone", "8",
            "风格：自信的", "Style: Confident", "Change the style into a more confident tone", "8",
            "风格：友好的", "Style: Friendly", "Change the style into a more friendly tone", "8"};

        /// <summary>
        /// Short labels: each English text is one word or an abbreviation of a few letters, and
        /// each Chinese text is two characters.
        /// </summary>
        public static string[] ElsarioBriefInstant = { "快捷", "Inst." };
        public static string[] ElsarioBriefCompletion = { "补全", "Text+" };
        public static string[] ElsarioBriefGeneration = { "生成", "Gen." };
        public static string[] ElsarioBriefErrorCorrection = { "纠错", "Check" };
        public static string[] ElsarioBriefPolishing = { "改写", "Rewrite" };
        public static string[] ElsarioBriefK2X = { "网典", "K2X" };
        public static string[] ElsarioBriefDocSearch = { "论文", "Paper" };
        public static string[] ElsarioBriefMore = { "其它", "More" };

        /// <summary>
        /// One tip pair about switching between the local and cloud input methods; both languages
        /// refer to clicking at this spot.
        /// </summary>
        public static string[] BalloonTip1 = { "点击这里切换本地输入法和云输入法", "Click here to turn on/off the cloud input method of Effidit." };
        

        /// <summary>
        /// Unlike the pairs above, this array holds Chinese tips only, one tip per element; it has
        /// six tips.
        /// </summary>
        public static string[] ZhTips = { 
            "不喜欢现在的字体？可以通过菜单项 \"工具 > 设置\"，在所打开的对话框的\"编辑\"标签页来设置字体",
            "可以通过菜单项 \"工具 > 管理我的素材\" 来添加句子作为个人素材",
            "在写作助手的K2X模块，可以通过Tag标签来查找个人素材",
            "鼠标双击当前文件对应的Tab标签可以打开文件所在目录",
            "如果某个词被写作助手误识别为包含拼写错误，可以选中它并点击鼠标右键，把这个词加入到自定义词典",
            "可以通过菜单项 \"工具 > 管理我的纠错数据\" 管理自定义词典以及错误忽略信息"};

        /// <summary>
        /// Holds English tips only, three elements, so an index into ZhTips does not match the same
        /// tip here.
        /// </summary>
        public static string[] EnTips =
        {
            "Double-click the current tab to open, in explorer, the folder of the current file.",
            "If a spelling error is wrongly detected for a word, you can select the word and add it to your dictionary.",
            "You can manage your text from the menu item \"Tools > Manage My Text Collection\"."
        };



    }
}
