/*
 * Shows a dialog for adding a new text record or editing an existing one, with fields for text,
 * remarks and tags. The constructor loads the record into the text boxes, sets labels in English
 * or Chinese, and picks button colors by theme. ButtonOK_Click reads the boxes back, normalizes
 * the tags, and then either closes with IsOK set or shows a length error. Callers read TextRecord,
 * BatchMode and IsOK after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text;

namespace Effidit
{
    /// <summary>
    /// Interaction logic for AddTextRecordWindow.xaml
    /// </summary>
    public partial class AddTextRecordWindow : Window
    {

        /// <summary>
        /// ButtonOK_Click overwrites this record on every OK press, even when validation then keeps
        /// the window open, so check IsOK before using it.
        /// </summary>
        public TextRecord TextRecord { get { return text_record_; } }

        public bool BatchMode { get { return is_batch_mode_; } }

        public bool IsOK { get { return is_ok_; } }

        // True: Add new record; False: Modify existing record
        private bool is_new_ = true;

        private ConfigData config_;
        private bool is_ok_ = false;
        private bool is_batch_mode_ = false;
        /// <summary>
        /// Always a fresh instance. When rec is given, its contents are loaded through Set, and the
        /// window never assigns rec itself.
        /// </summary>
        TextRecord text_record_ = new TextRecord();

        public AddTextRecordWindow(ConfigData config, TextRecord rec = null)
        {
            config_ = config;
            if (rec != null)
            {
                text_record_.Set(rec);
                is_new_ = false;
            }

            InitializeComponent();

            LanguageId interface_language = config_.Preferences.interface_lang;
            InterfaceTheme theme = config_.Preferences.ui_theme;
            bool en = (interface_language == LanguageId.En);

            labelText.FontSize = 13;
            labelRemarks.FontSize = 13;
            labelTags.FontSize = 13;
            textBoxText.FontSize = 13;
            textBoxRemarks.FontSize = 13;
            textBoxTags.FontSize = 13;
            checkBoxBatchMode.FontSize = 13;

            // The title and the OK caption both depend on is_new_, which the constructor clears
            // only when a record is passed in.
            Title = is_new_ ? (en ? "Add Text to My Collection" : "添加文本") :
                              (en ? "Edit Text" : "编辑文本内容");

            labelText.Text = en ? "Text:" : "文本：";
            labelRemarks.Text = en ? "Remarks:" : "备注：";
            labelTags.Text = en ? "Tags or Keywords:" : "Tag标签或关键词：";
            labelTagComments.Text = en ? "1. Use a comma or semicolon to separate the tags or keywords." :
                                         "1. 用逗号或者分号来分割相邻的Tag标签或关键词";

            labelTagComments2.Text = en ? "2. Text with the tag '#1' can be added to the current document by the shortcut Ctrl+1. This works for other digits as well." :
                                          "2. 以'#1'为Tag标签的文本可以用快捷键 Ctrl+1 来添加到文档的当前光标处，其它数字同理";
            
            buttonClose.Content = en ? "Close" : "关闭";

            // Batch mode is offered only when adding. When editing, the checkbox is collapsed, but
            // ButtonOK_Click still reads its state.
            if (is_new_)
            {
                buttonOK.Content = (en ? "Add" : "添加");
                checkBoxBatchMode.Visibility = Visibility.Visible;
                checkBoxBatchMode.Content = en ? "Batch mode (one sentence per line)" : "批量添加（每行一个句子）";
            }
            else
            {
                buttonOK.Content = (en ? "Save" : "保存");
                checkBoxBatchMode.Visibility = Visibility.Collapsed;
            }
                

            // Every theme other than Brown gets the blue button palette. Both branches set the
            // same four resource keys.
            if (theme == InterfaceTheme.Brown)
            {
                this.Resources["ButtonBackground"] = new SolidColorBrush(Color.FromRgb(200, 200, 175));
                this.Resources["ButtonForeground"] = new SolidColorBrush(Colors.Black);
                this.Resources["ButtonMouseOverBackground"] = new SolidColorBrush(Color.FromRgb(150, 150, 103));
                this.Resources["ButtonMouseOverForeground"] = new SolidColorBrush(Colors.White);
            }
            else
            {
                this.Resources["ButtonBackground"] = new SolidColorBrush(Colors.SteelBlue);
                this.Resources["ButtonForeground"] = new SolidColorBrush(Colors.White);
                this.Resources["ButtonMouseOverBackground"] = new SolidColorBrush(Colors.RoyalBlue);
                this.Resources["ButtonMouseOverForeground"] = new SolidColorBrush(Colors.White);
            }

            textBoxText.Text = text_record_.str;
            textBoxRemarks.Text = text_record_.remarks;
            textBoxTags.Text = text_record_.tags;

            textBoxText.Focus();

            // The handlers are attached only after the boxes are filled from the record.
            buttonOK.Click += new RoutedEventHandler(ButtonOK_Click);
            buttonClose.Click += new RoutedEventHandler(ButtonClose_Click);

        } // EOF Ctor

        private void ButtonOK_Click(object sender, RoutedEventArgs ev) {
            bool en = (config_.Preferences.interface_lang == LanguageId.En);

            text_record_.str = textBoxText.Text.Trim();
            text_record_.remarks = textBoxRemarks.Text.Trim();
            // The timestamp is refreshed on every OK press, so an edited record takes the edit
            // time.
            text_record_.time = DateTime.Now;

            StringBuilder sb = new StringBuilder();
            // Both ASCII and full-width commas and semicolons separate tags. Example: "a, b;；c"
            // splits into "a", " b", "" and "c"; trimming and skipping the empty piece yields "a;
            // b; c".
            char[] delimiters = ",;，；".ToCharArray();
            string[] tags = textBoxTags.Text.Split(delimiters);
            
            foreach (string str_item in tags) {
                string str = str_item.Trim();
                
                if (!String.IsNullOrEmpty(str)) {
                    if (sb.Length > 0) {
                        sb.Append("; ");
                    }
                    sb.Append(str);
                }
            }
            
            text_record_.tags = sb.ToString();
            is_batch_mode_ = checkBoxBatchMode.IsChecked.Value;

            // Empty text is rejected silently: with len 0 neither branch runs, the status bar
            // stays cleared and the window stays open. A 1500-character text in normal mode shows
            // the red limit message. The same text in batch mode closes the window, because the
            // 1024 limit applies only outside batch mode.
            int len = (text_record_.str == null) ? 0 : text_record_.str.Length;
            statusBar.Text = "";
            if ((len > 0) && (is_batch_mode_ || (len <= 1024))) {
                is_ok_ = true;
                Close();
            }
            else if (!is_batch_mode_ && (len > 1024))
            {
                statusBar.Foreground = System.Windows.Media.Brushes.Red;
                statusBar.Text = en ? "Maximal text length: 1024" : "支持的最大文本长度为1024";
            }
        } // EOF ButtonOK_Click

        private void ButtonClose_Click(object sender, RoutedEventArgs ev)
        {
            // Dismissing leaves IsOK false, so the caller ignores whatever TextRecord holds.
            is_ok_ = false;
            Close();
        }
    }

} // EOF namespace Effidit
