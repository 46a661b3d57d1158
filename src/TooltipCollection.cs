/*
 * Holds the tooltip text for the editor's buttons and commands as public static two-entry string
 * arrays, grouped in one class so callers can read any entry directly. In each array the first
 * entry is Chinese text and the second is English text. Entries come in on/off or state pairs,
 * such as theme, word wrap, assistant and cloud input, and each one describes the current state
 * and the action a click would take. The arrays are not readonly, so an assignment anywhere
 * changes the text seen by every later reader.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.IO;

namespace Effidit
{
    /// <summary>
    /// Has no instance members and keeps no logic; its content is the data held in the static
    /// fields below.
    /// </summary>
    public class TooltipCollection
    {
        /// <summary>
        /// Shown when the window is not in full-screen mode; ExitFullScreenMode holds the matching
        /// text for leaving it, and both name F11.
        /// </summary>
        public static string[] FullScreenMode = { "全屏模式 (F11)", "Switch to Full Screen Mode (F11)" };
        public static string[] MinimizeWindow = { "最小化", "Minimize" };
        public static string[] MaximizeWindow = { "最大化", "Maximize" };
        public static string[] RestoreWindow = { "还原", "Restore" };
        public static string[] CloseWindow = { "关闭", "Close" };
        /// <summary>
        /// Chinese entries put the English command name in parentheses and the shortcut on a second
        /// line after \r\n, while English entries keep the shortcut in parentheses on one line.
        /// </summary>
        public static string[] FileNew = { "新建文件 (New File)\r\nCtrl+N", "New File (Ctrl+N)" };
        /// <summary>
        /// The English text here and for saving leaves out the keyboard shortcut that the Chinese
        /// text gives.
        /// </summary>
        public static string[] FileOpen = { "打开文件 (Open File)...\r\nCtrl+O", "Open File..." };
        public static string[] FileSave = { "保存文件 (Save)\r\nCtrl+S", "Save File" };
        public static string[] FileSaveAs = { "另存为 (Save As)...", "Save As..." };
        /// <summary>
        /// The English entry is null, so any code that reads index 1 must cope with a missing
        /// string for this encoding.
        /// </summary>
        public static string[] FileOpenUtf8Bom = { "文件头带有字节顺序标记的UTF-8编码", null };
        public static string[] FileOpenGbk = { "国标简体中文编码", "Simplified Chinese" };
        public static string[] FileOpenBig5 = { "繁体中文大五码", "Traditional Chinese" };
        public static string[] EditCut = { "剪切 (Cut)\r\nCtrl+X", "Cut (Ctrl+X)" };
        public static string[] EditCopy = { "拷贝 (Copy)\r\nCtrl+C", "Copy (Ctrl+C)" };
        public static string[] EditPaste = { "粘贴 (Paste)\r\nCtrl+V", "Paste (Ctrl+V)" };
        /// <summary>
        /// The translation-pane copy and paste texts describe moving results to and from the
        /// clipboard, unlike the general EditCut, EditCopy and EditPaste entries.
        /// </summary>
        public static string[] TransCopy = { "把翻译结果拷贝到剪贴板", "Copy translation results to the clipboard" };
        public static string[] TransPaste = { "将剪贴板内容添加到翻译输入框", "Add clipboard contents as translation input" };
        public static string[] EditUndo = { "撤销编辑 (Undo)\r\nCtrl+Z", "Undo (Ctrl+Z)" };
        public static string[] EditRedo = { "恢复上一次操作 (Redo)\r\nCtrl+Y", "Redo (Ctrl+Y)" };
        public static string[] EditFind = { "查找 (Find)\r\nCtrl+F", "Find (Ctrl+F)" };
        public static string[] EditReplace = { "替换 (Replace)\r\nCtrl+H", "Replace (Ctrl+H)" };
        public static string[] ViewLargerFont = { "增大字体", "Larger Font" };
        public static string[] ViewSmallerFont = { "缩小字体", "Smaller Font" };
        public static string[] Refresh = { "刷新", "Refresh" };
        /// <summary>
        /// Each theme text names the theme now in use, so the light entry offers the switch to dark
        /// and the dark entry offers the switch to light.
        /// </summary>
        public static string[] ViewUIThemeLight = { "当前为浅色主题，\r\n点击切换到深色主题", "Light theme now.\r\nClick to switch to the dark theme." };
        public static string[] ViewUIThemeDark = { "当前为深色主题，\r\n点击切换到浅色主题", "Dark theme now.\r\nClick to switch to the light theme." };
        /// <summary>
        /// The word-wrap pair follows the same pattern: the text for the off state offers to turn
        /// wrapping on, and the text for the on state offers to turn it off.
        /// </summary>
        public static string[] WordWrapIsOff = { "自动换行模式关闭中\r\n点击切换到自动换行模式", "Word wrapping is now off.\r\nClick to turn on word wrapping." };
        public static string[] WordWrapIsOn = { "当前处在自动换行模式\r\n单击以关闭自动换行（即不自动换行）", "Word wrapping is now on.\r\nClick to turn off word wrapping." };
        /// <summary>
        /// The Chinese text explains what registration changes and that it needs administrator
        /// rights, while the English text is only a short title.
        /// </summary>
        public static string[] SetupRegister = { "将Effidit添加到文件右键菜单，并支持双击用Effidit打开特定后缀的文件。\r\n请注意：此操作需要以管理员身份运行Effidit", "Register Effidit in the System" };
        public static string[] SetupUnregister = { "从文件右键菜单删除Effidit信息，并删除Effidit所关联的文件后缀。\r\n请注意：此操作需要以管理员身份运行Effidit", "Unregister Effidit from the System" };
        public static string[] CloseTab = { "关闭当前标签页", "Close current tab" };
        public static string[] ArrangeTabs = { "整理标签页", "Arrange tabs" };
        public static string[] ExitFullScreenMode = { "退出全屏模式 (F11)", "Exit Full Screen Mode (F11)" };
        /// <summary>
        /// Assistant1 is the text for the enabled state and Assistant2 for the disabled state; the
        /// number does not rank them.
        /// </summary>
        public static string[] Assistant1 = { "智能创作助手开启中\r\n点击关闭", "Writing Assistant is now On.\r\nClick to turn off." };
        public static string[] Assistant2 = { "智能创作助手关闭中\r\n点击开启", "Writing Assistant is now Off.\r\nClick to turn on." };
        /// <summary>
        /// The cloud input on/off texts give the Alt+/ shortcut, while the language pair below
        /// gives Shift or Ctrl+/ for switching between Chinese and English.
        /// </summary>
        public static string[] CloudIme1 = { "云输入法开启中，点击关闭\r\n快捷键:【Alt】+【/】", "Cloud input method is On.\r\nClick to turn off.\r\nShortcut: [Alt] + [/]" };
        public static string[] CloudIme2 = { "云输入法关闭中，点击开启\r\n快捷键:【Alt】+【/】", "Cloud input method is Off.\r\nClick to turn on.\r\nShortcut: [Alt] + [/]" };
        public static string[] CloudImeZh = { "云输入法当前为中文输入状态，点击切换到英文输入状态\r\n快捷键:【Shift】（或者【Ctrl】+【/】）", "Chinese Cloud IME. Click to switch to English\r\nShortcut: [Shift] (or [Ctrl] + [/])" };
        public static string[] CloudImeEn = { "云输入法当前为英文输入状态，点击切换到中文输入状态\r\n快捷键:【Shift】（或者【Ctrl】+【/】）", "English Cloud IME. Click to switch to Chinese\r\nShortcut: [Shift] (or [Ctrl] + [/])" };
        /// <summary>
        /// The lines below indent sub-items with four spaces after \r\n, so the tooltip shows the
        /// shortcut for each kind of completion or rewrite on its own line.
        /// </summary>
        public static string[] TextCompletion = { "文本补全（短语补全和句子补全）\r\n    短语补全:【Ctrl】+【;】或者【Alt】+【↓】\r\n    句子补全:【Ctrl】+【'】或者【Alt】+【→】", "Text completion\r\n    Term-level: [Ctrl] + [;] or [Alt] + [↓]\r\n    Sentence-level: [Ctrl] + ['] or [Alt] + [→]" };
        public static string[] TextGeneration = { "根据给定的写作要求，自动生成篇章", "Text generation by instructions" };
        public static string[] SpellCheck = { "文本纠错\r\n快捷键:【Ctrl】+【M】", "Error checking\r\nShortcut: [Ctrl] + [M]" };
        public static string[] Polish = { "文本改写（普通改写、扩写、摘要等）\r\n    普通改写:【Ctrl】+【,】或【Alt】+【↑】\r\n    扩写：【Ctrl】+【E】\r\n    摘要：【Ctrl】+【R】", "Text rewriting\r\n    Standard rewriting: [Ctrl] + [,] or [Alt] + [↑]\r\n    Expansion: [Ctrl] + [E]\r\n    Summarization: [Ctrl] + [R]" };
        public static string[] K2X = { "超级网典(K2X)：根据所输入的关键词，推荐或生成相关的文本（词、短语、句子）\r\n快捷键:【Ctrl】+【K】", "K2X: Keywords to expressions (words, phrases, sentences, etc.)\r\nShortcut: [Ctrl] + [K]" };
        public static string[] AcademicSentences = { "学术例句（跨语言例句检索与句子生成）", "Keywords to academic sentences" };
        public static string[] PaperSearch = { "论文检索", "Search for academic papers" };
        /// <summary>
        /// The English text spreads the list of functions over several lines, while the Chinese
        /// text keeps them on one line.
        /// </summary>
        public static string[] WritingAssistantAdv = { "更多功能（翻译、AI诗词对联、歌词生成等）", "Additional functions:\r\n    Translation,\r\n    Generating poems and couplets,\r\n    Lyrics generation,\r\n    ..." };
        public static string[] ExampleRewritingPrompts = { "常见的改写要求", "Common rewriting requirements" };
        public static string[] ShowRewritingPrompt = { "显示改写要求", "Show rewriting requirements" };
        public static string[] HideRewritingPrompt = { "隐藏改写要求", "Hide rewriting requirements" };
        /// <summary>
        /// These four paging texts are plain labels with no shortcut.
        /// </summary>
        public static string[] FirstPage = { "第一页", "First page" };
        public static string[] PrevPage = { "前一页", "Previous page" };
        public static string[] NextPage = { "后一页", "Next page" };
        public static string[] LastPage = { "最后一页", "Last page" };
        public static string[] Translate = { "翻译", "Translate" };
        public static string[] RandomExamples = { "随机示例", "Random examples" };
        public static string[] RunTextGeneration = { "生成", "Generate" };
        public static string[] TextGenClear = { "清除", "Clear" };
        /// <summary>
        /// Star1 to Star5 rise from the lowest to the highest rating.
        /// </summary>
        public static string[] Star1 = { "很差", "Poor" };
        public static string[] Star2 = { "较差", "Below average" };
        public static string[] Star3 = { "还行", "Fair" };
        public static string[] Star4 = { "不错", "Good" };
        public static string[] Star5 = { "非常好", "Excellent" };
    }
}
