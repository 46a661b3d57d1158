/*
 * Defines the main window's shortcut commands as static routed UI commands, each built once when
 * the class is first used. Every field goes through Create, which gives the command its name as
 * display text, ShortcutCommands as owner, and one or two key gestures. WPF matches these gestures
 * against key presses and runs whichever CommandBinding for that command is found along the routed
 * path. Menu items and tooltips bound to a command read the same gesture list, so changing a key
 * here changes both the trigger and what is shown.
 */
using System.Windows.Input;

namespace Effidit
{
    /// <summary>The main window's keyboard commands, with the keys the menus and tooltips show.</summary>
    public static class ShortcutCommands
    {
        /// <summary>
        /// Function keys such as F9 to F11 and F3 may stand alone in a KeyGesture; letter and digit
        /// keys below all carry a modifier.
        /// </summary>
        public static readonly RoutedUICommand UIModeStd = Create("UIModeStd", new KeyGesture(Key.F9));
        public static readonly RoutedUICommand UIModeClassic = Create("UIModeClassic", new KeyGesture(Key.F10));
        public static readonly RoutedUICommand FullScreen = Create("FullScreen", new KeyGesture(Key.F11));
        /// <summary>
        /// Ctrl+U and Ctrl+Shift+U differ only by Shift, so each gesture must keep its exact
        /// modifier set or one case command would take the other's keys.
        /// </summary>
        public static readonly RoutedUICommand ToLowerCase = Create("ToLowerCase", new KeyGesture(Key.U, ModifierKeys.Control));
        public static readonly RoutedUICommand ToUpperCase = Create("ToUpperCase", new KeyGesture(Key.U, ModifierKeys.Control | ModifierKeys.Shift));
        /// <summary>
        /// F3 and Shift+F3 form a forward and backward pair, as do Ctrl+Tab and Ctrl+Shift+Tab
        /// below.
        /// </summary>
        public static readonly RoutedUICommand FindNext = Create("FindNext", new KeyGesture(Key.F3));
        public static readonly RoutedUICommand FindPrev = Create("FindPrev", new KeyGesture(Key.F3, ModifierKeys.Shift));
        public static readonly RoutedUICommand GoToLine = Create("GoToLine", new KeyGesture(Key.G, ModifierKeys.Control));
        public static readonly RoutedUICommand NextTab = Create("NextTab", new KeyGesture(Key.Tab, ModifierKeys.Control));
        public static readonly RoutedUICommand PrevTab = Create("PrevTab", new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift));
        public static readonly RoutedUICommand CloseTab = Create("CloseTab", new KeyGesture(Key.F4, ModifierKeys.Control));
        public static readonly RoutedUICommand TranslateText = Create("TranslateText", new KeyGesture(Key.T, ModifierKeys.Control));
        public static readonly RoutedUICommand TermCompletion = Create("TermCompletion", new KeyGesture(Key.OemSemicolon, ModifierKeys.Control));
        /// <summary>
        /// Alt+Down here, Alt+Up for PolishText and Alt+Right for SentenceCompletion share the Alt
        /// key with different arrows.
        /// </summary>
        public static readonly RoutedUICommand TermCompletionOrPolishing = Create("TermCompletionOrPolishing", new KeyGesture(Key.Down, ModifierKeys.Alt));
        /// <summary>
        /// Passing two gestures makes either Ctrl+' or Alt+Right run this one command; PolishText
        /// below does the same with Ctrl+, and Alt+Up.
        /// </summary>
        public static readonly RoutedUICommand SentenceCompletion = Create("SentenceCompletion",
            new KeyGesture(Key.OemQuotes, ModifierKeys.Control), new KeyGesture(Key.Right, ModifierKeys.Alt));
        public static readonly RoutedUICommand SpellCheck = Create("SpellCheck", new KeyGesture(Key.M, ModifierKeys.Control));
        public static readonly RoutedUICommand PolishText = Create("PolishText",
            new KeyGesture(Key.OemComma, ModifierKeys.Control), new KeyGesture(Key.Up, ModifierKeys.Alt));
        public static readonly RoutedUICommand ExpandText = Create("ExpandText", new KeyGesture(Key.E, ModifierKeys.Control));
        public static readonly RoutedUICommand SummarizeText = Create("SummarizeText", new KeyGesture(Key.R, ModifierKeys.Control));
        public static readonly RoutedUICommand K2X = Create("K2X", new KeyGesture(Key.K, ModifierKeys.Control));
        /// <summary>
        /// Both cloud input commands use the / key (OemQuestion), told apart only by Alt versus
        /// Ctrl.
        /// </summary>
        public static readonly RoutedUICommand CloudImeOnOff = Create("CloudImeOnOff", new KeyGesture(Key.OemQuestion, ModifierKeys.Alt));
        public static readonly RoutedUICommand CloudImeLang = Create("CloudImeLang", new KeyGesture(Key.OemQuestion, ModifierKeys.Control));
        /// <summary>
        /// D0 to D9 are the top-row digit keys, so Ctrl with a numeric keypad digit does not match
        /// these ten gestures.
        /// </summary>
        public static readonly RoutedUICommand ExpressText0 = Create("ExpressText0", new KeyGesture(Key.D0, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText1 = Create("ExpressText1", new KeyGesture(Key.D1, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText2 = Create("ExpressText2", new KeyGesture(Key.D2, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText3 = Create("ExpressText3", new KeyGesture(Key.D3, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText4 = Create("ExpressText4", new KeyGesture(Key.D4, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText5 = Create("ExpressText5", new KeyGesture(Key.D5, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText6 = Create("ExpressText6", new KeyGesture(Key.D6, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText7 = Create("ExpressText7", new KeyGesture(Key.D7, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText8 = Create("ExpressText8", new KeyGesture(Key.D8, ModifierKeys.Control));
        public static readonly RoutedUICommand ExpressText9 = Create("ExpressText9", new KeyGesture(Key.D9, ModifierKeys.Control));

        /// <summary>
        /// The params array lets a caller list any number of gestures, which are copied into the
        /// command's gesture collection.
        /// </summary>
        private static RoutedUICommand Create(string name, params InputGesture[] gestures)
        {
            return new RoutedUICommand(name, name, typeof(ShortcutCommands), new InputGestureCollection(gestures));
        }
    }
}
