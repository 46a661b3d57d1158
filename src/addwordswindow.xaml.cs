/*
 * Collects words or phrases typed one per line and hands them back through WordList and IsOK when
 * the window closes. The constructor sets the prompt's language and the themed button colors.
 * AddWordsButton_Click rebuilds the list from the text box and closes only when at least one word
 * was found.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Effidit
{
    /// <summary>
    /// Interaction logic for AddWordsWindow.xaml
    /// </summary>
    public partial class AddWordsWindow : Window
    {
        public List<ManagedWord> WordList { get { return word_list_; } }

        public bool IsOK { get { return is_ok_; } }

        private bool is_ok_ = false;
        private ConfigData config_;
        private List<ManagedWord> word_list_ = new List<ManagedWord>();

        public AddWordsWindow(ConfigData config) {
            config_ = config;

            InitializeComponent();

            LanguageId interface_language = config_.Preferences.interface_lang;
            InterfaceTheme theme = config_.Preferences.ui_theme;
            bool en = (interface_language == LanguageId.En);

            messageTextBlock.FontSize = 14;
            mainTextBox.FontSize = 14;

            messageTextBlock.Text = en ? "Please input one or more words or phrases (one per line):" : "请输入要添加的词（每行一个）：";

            mainTextBox.Focus();

            if (theme == InterfaceTheme.Brown) {
                this.Resources["ButtonBackground"] = new SolidColorBrush(Color.FromRgb(200, 200, 175));
                this.Resources["ButtonForeground"] = new SolidColorBrush(Colors.Black);
                this.Resources["ButtonMouseOverBackground"] = new SolidColorBrush(Color.FromRgb(150, 150, 103)); 
                this.Resources["ButtonMouseOverForeground"] = new SolidColorBrush(Colors.White);
            }
            else {
                this.Resources["ButtonBackground"] = new SolidColorBrush(Colors.SteelBlue);
                this.Resources["ButtonForeground"] = new SolidColorBrush(Colors.White);
                this.Resources["ButtonMouseOverBackground"] = new SolidColorBrush(Colors.RoyalBlue);
                this.Resources["ButtonMouseOverForeground"] = new SolidColorBrush(Colors.White);
            }

            buttonAdd.Click += new RoutedEventHandler(AddWordsButton_Click);
            buttonClose.Click += new RoutedEventHandler(ButtonClose_Click);
        }

        private void AddWordsButton_Click(object sender, RoutedEventArgs ev) {
            DateTime now = DateTime.Now;

            // Clearing first means a repeated press rebuilds the list instead of appending to the
            // previous attempt.
            word_list_.Clear();

            for (int i = 0; i < mainTextBox.LineCount; ++i) {
                // GetLineText returns the line with its trailing line break, which the Trim below
                // removes along with surrounding spaces. Lines holding only whitespace are
                // skipped, and duplicate lines are kept.
                string line = mainTextBox.GetLineText(i);
                if (!String.IsNullOrWhiteSpace(line)) {
                    ManagedWord word = new ManagedWord();
                    word.str = line.Trim();
                    // All words from one press share the single timestamp taken before the loop.
                    word.time = now;
                    word_list_.Add(word);
                }
            } // EOF for all lines

            // With no non-blank lines, the window stays open and IsOK remains false.
            if (word_list_.Count > 0) {
                is_ok_ = true;
                Close();
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs ev)
        {
            is_ok_ = false;
            Close();
        }
    }

} // EOF namespace Effidit
