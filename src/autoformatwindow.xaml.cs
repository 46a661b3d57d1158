/*
 * Lets the user set the auto-format options (paragraph indentation, empty lines between
 * paragraphs, full-width symbols and redundant spaces) and copies them into the spec read from
 * config_.Preferences.auto_format_spec when Format is pressed. The indentation can be picked from
 * a combo box of presets or typed into a text box. indentation_list_ holds the preset strings in
 * the same order as the combo items, and one extra last combo item stands for a custom value. The
 * two handle_*_events_ flags keep the combo box and the text box from re-triggering each other's
 * handlers while one updates the other. IsOK tells the caller whether Format was pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Effidit
{
    /// <summary>
    /// Interaction logic for AutoFormatWindow.xaml
    /// </summary>
    public partial class AutoFormatWindow : Window
    {
        public List<ManagedWord> WordList { get { return word_list_; } }

        public bool IsOK { get { return is_ok_; } }

        private bool is_ok_ = false;
        private ConfigData config_;
        /// <summary>
        /// Cleared while code sets the combo selection, so IndentationComboBox_SelectionChanged
        /// does not copy a preset back into the text box.
        /// </summary>
        private bool handle_combo_events_ = true;
        /// <summary>
        /// Cleared while code sets the text box, so IndentationTextBox_TextChanged does not move
        /// the combo selection.
        /// </summary>
        private bool handle_text_changed_events_ = true;
        /// <summary>
        /// Preset indentation strings. Index i matches combo item i, and index Count (10) is the
        /// custom item.
        /// </summary>
        private List<string> indentation_list_ = new List<string>();
        private List<ManagedWord> word_list_ = new List<ManagedWord>();

        public AutoFormatWindow(ConfigData config) {
            config_ = config;

            InitializeComponent();

            LanguageId interface_language = config_.Preferences.interface_lang;
            InterfaceTheme theme = config_.Preferences.ui_theme;
            bool en = (interface_language == LanguageId.En);

            indentationTextBlock.FontSize = 13;
            indentationTextBox.FontSize = 13;
            emptyLinesGroupBox.FontSize = 13;
            buttonAct.FontSize = 13;
            buttonClose.FontSize = 13;

            buttonAct.Focus();

            Title = en ? "AutoFormat" : "自动排版";
            buttonAct.Content = en ? " Format " : " 排版 ";
            buttonClose.Content = en ? " Close " : "  关闭（不排版）";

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

            indentationTextBlock.Text = en ? "Paragraph Indentation" : "段首缩进：";
            emptyLinesGroupBox.Header = en ? "Empty Lines" : "空行设置" ;
            addEmptyLineRadio.Content = en ? "Add an empty line between adjacent paragraphs" : "在相邻的段落之间增加一个空行";
            addEmptyLinesPrefixTextBlock.Text = en ? "Add " : "在相邻的段落之间增加";
            addEmptyLinesSuffixTextBlock.Text = en ? " empty lines between adjacent paragraphs" : "个空行";
            deleteEmptyLinesRadio.Content = en ? "Delete empty lines" : "删除段落之间的空行";
            keepEmptyLinesRadio.Content = en ? "No actions" : "保持目前的状态";

            symbolsGroupBox.Header = en ? "Spaces and Symbols" : "空格与标点符号";
            toFullWidthSymbols.Content = en ? "Transform the half-width symbols in Chinese sentences to full-width format" : "将中文句子中的半角标点符号转换成全角格式";
            deleteRedundantSpaces.Content = en ? "Delete redundant spaces" : "删除多余的空格";

            // The list must be filled before SetIndentationComboBox, which searches it for the
            // saved indentation.
            InitIndentationList();
            SetIndentationComboBox(indentationComboBox);

            AutoFormatSpec spec = config_.Preferences.auto_format_spec;
            // A null indentation leaves the text box at its XAML content. SetIndentationComboBox
            // has already selected the custom item for it, because no preset equals null.
            if (spec.indentation != null) {
                handle_text_changed_events_ = false;
                this.indentationTextBox.Text = spec.indentation;
                handle_text_changed_events_ = true;
            }

            // adding_empty_lines encodes the choice: 1 means one empty line, greater than 1 means
            // that many lines, negative means delete, and 0 means keep. Example: a value of 3
            // checks addEmptyLinesRadio and puts "3" in the count box.
            this.addEmptyLineRadio.IsChecked = (spec.adding_empty_lines == 1);
            this.addEmptyLinesRadio.IsChecked = (spec.adding_empty_lines > 1);
            this.deleteEmptyLinesRadio.IsChecked = (spec.adding_empty_lines < 0);
            this.keepEmptyLinesRadio.IsChecked = (spec.adding_empty_lines == 0);
            // Otherwise emptyLineCountTextBox keeps its XAML default of 2.
            if (spec.adding_empty_lines > 1) {
                this.emptyLineCountTextBox.Text = spec.adding_empty_lines.ToString();
            }

            this.toFullWidthSymbols.IsChecked = spec.to_full_width_symbols;
            this.deleteRedundantSpaces.IsChecked = spec.delete_redundant_spaces;

            // The handlers are attached only after the initial values are set, so the setup above
            // triggers none of them.
            indentationComboBox.SelectionChanged += new SelectionChangedEventHandler(IndentationComboBox_SelectionChanged);
            indentationTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(IndentationTextBox_TextChanged);
            buttonAct.Click += new RoutedEventHandler(ButtonAct_Click);
            buttonClose.Click += new RoutedEventHandler(ButtonClose_Click);
        } // EOF Ctor

        private void IndentationTextBox_TextChanged(object sender, TextChangedEventArgs ev)
        {
            if (handle_text_changed_events_) {
                string text = indentationTextBox.Text;
                // The default is the custom item's index. Example: typing two spaces selects "Two
                // spaces" (index 1); typing three spaces matches no preset and selects the custom
                // item at index 10.
                int index = indentation_list_.Count;

                for (int i = 0; i < indentation_list_.Count; ++i) {
                    if (indentation_list_[i].Equals(text)) {
                        index = i;
                        break;
                    }
                }

                // The earlier flag value is restored rather than forced to true, which keeps an
                // outer suppression in effect.
                bool saved_flag = handle_combo_events_;
                handle_combo_events_ = false;
                indentationComboBox.SelectedIndex = index;
                handle_combo_events_ = saved_flag;
            }
        }


        private void IndentationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev) {
            if (!handle_combo_events_) {
                return;
            }

            int index = indentationComboBox.SelectedIndex;
            // Choosing the custom item (index 10) leaves the text box unchanged so the user can
            // type there.
            if (index < indentation_list_.Count) {
                handle_text_changed_events_ = false;
                indentationTextBox.Text = indentation_list_[index];
                handle_text_changed_events_ = true;
            }
        }


        private void InitIndentationList() {
            indentation_list_.Clear();
            indentation_list_.Add("");
            indentation_list_.Add("  ");
            indentation_list_.Add("    ");
            indentation_list_.Add("      ");
            indentation_list_.Add("        ");
            indentation_list_.Add("\t");
            indentation_list_.Add("\t\t");
            indentation_list_.Add("　");
            indentation_list_.Add("　　");
            indentation_list_.Add("　　　　");
        } // EOF InitIndentationList


        /// <summary>
        /// 设置段首缩进组合框的选项，并选中当前的缩进设置
        /// </summary>
        private void SetIndentationComboBox(ComboBox combo) {
            bool en = (config_.Preferences.interface_lang == LanguageId.En);

            handle_combo_events_ = false;

            AutoFormatSpec spec = config_.Preferences.auto_format_spec;

            combo.Items.Clear();
            // Items 0 to 9 follow the order of indentation_list_, and item 10 is the custom entry.
            // Adding or reordering a preset means changing both lists together.
            combo.Items.Add(en ? "No indentation" : "不缩进");
            combo.Items.Add(en ? "Two spaces" : "两个空格");
            combo.Items.Add(en ? "Four spaces" : "四个空格");
            combo.Items.Add(en ? "Six spaces" : "六个空格");
            combo.Items.Add(en ? "Eight spaces" : "八个空格");
            combo.Items.Add(en ? "One tab" : "一个制表符");
            combo.Items.Add(en ? "Two tabs" : "两个制表符");
            combo.Items.Add(en ? "One full-width space (\\u3000)" : "一个全角空格（\\u3000）");
            combo.Items.Add(en ? "Two full-width spaces (\\u3000)" : "两个全角空格（\\u3000）");
            combo.Items.Add(en ? "Four full-width spaces (\\u3000)" : "四个全角空格（\\u3000）");
            combo.Items.Add(en ? "<Specify in the right text-box>" : "其它（在右边的编辑框输入）");

            handle_combo_events_ = true;

            // Equals with a null spec.indentation matches nothing, so a missing setting also
            // selects the custom item.
            int index = indentation_list_.Count;

            for (int i = 0; i < indentation_list_.Count; ++i) {
                if (indentation_list_[i].Equals(spec.indentation)) {
                    index = i;
                    break;
                }
            }
            combo.SelectedIndex = index;

        } // EOF


        private void ButtonAct_Click(object sender, RoutedEventArgs ev) {
            AutoFormatSpec spec = config_.Preferences.auto_format_spec;

            // The text box is the only source for the indentation; the combo box just fills it.
            spec.indentation = indentationTextBox.Text;

            if (addEmptyLineRadio.IsChecked.Value) {
                spec.adding_empty_lines = 1;
            }
            else if (addEmptyLinesRadio.IsChecked.Value) {
                // If emptyLineCountTextBox is not a valid integer, the previous adding_empty_lines value is
                // kept.
                try {
                    // A non-numeric, empty or out-of-range entry throws and keeps the earlier
                    // adding_empty_lines value. A parsed value is stored as it is, so entering 1
                    // reopens with the single-line radio checked, 0 reopens as keep, and a
                    // negative number reopens as delete.
                    int len = Int32.Parse(emptyLineCountTextBox.Text);
                    spec.adding_empty_lines = len;
                }
                catch (Exception e) {
                    // Ignore
                }
            }
            else if (deleteEmptyLinesRadio.IsChecked.Value) {
                spec.adding_empty_lines = -1;
            }
            else if (keepEmptyLinesRadio.IsChecked.Value) {
                spec.adding_empty_lines = 0;
            }

            spec.to_full_width_symbols = toFullWidthSymbols.IsChecked.Value;
            spec.delete_redundant_spaces = deleteRedundantSpaces.IsChecked.Value;

            // Only Format sets IsOK; Close leaves the spec unchanged.
            is_ok_ = true;
            Close();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs ev) {
            is_ok_ = false;
            Close();
        }
    }

} // EOF namespace Effidit
