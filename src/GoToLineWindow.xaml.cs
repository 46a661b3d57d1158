// http://stackoverflow.com/questions/18016031/use-icommand-in-code-behind?rq=1

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;


namespace Effidit
{
    public partial class GoToLineWindow : Window
    {
        int start_line_ = 1;
        int end_line_;
        int current_line_;
        bool is_ok_ = false;

        /// <summary>
        /// The arguments are stored before InitializeComponent, but the text controls are filled
        /// only after it, because the controls exist only once it has run.
        /// </summary>
        public GoToLineWindow(int start_line = 1, int end_line = 1, int current_line = 1)
        {
            start_line_ = start_line;
            end_line_ = end_line;
            current_line_ = current_line;

            InitializeComponent();

            textBlockHead.Text = String.Format("Go to line ({0} - {1}):", start_line_, end_line_);
            textBoxLineNumber.Text = String.Format("{0}", current_line_);
            textBoxLineNumber.Focus();

            buttonOK.Click += ButtonOK_Click;
            buttonCancel.Click += ButtonCancel_Click;
            // The TextChanged handler is attached after the initial text is set, so setting that
            // text does not run the parser.
            textBoxLineNumber.TextChanged += TextBoxLineNumber_TextChanged;
        }

        // 起始行
        public int StartLine
        {
            set { start_line_ = value; }
            get { return start_line_; }
        }

        // 结束行
        public int EndLine
        {
            set { end_line_ = value; }
            get { return end_line_; }
        }

        // 当前行
        public int CurrentLine
        {
            set { current_line_ = value; }
            get { return current_line_; }
        }

        // 是否成功
        public bool IsOK
        {
            // This is true only after the window is closed with OK or Enter. Any other way of
            // closing leaves it false.
            get { return is_ok_; }
        }

        // 执行关闭当前窗口
        private void CommandBinding_CanExecute_Always(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = true;
        }

        private void CommandBinding_CloseWindow_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            // Closing through the command leaves is_ok_ false, which makes it count as a cancel.
            Close();
        }

        private void TextBoxLineNumber_TextChanged(object sender, TextChangedEventArgs ev)
        {
            try
            {
                // Text that cannot be parsed sets the line to 1. The value is not clamped to the
                // start to end range here, so the caller must check it.
                current_line_ = Int32.Parse(textBoxLineNumber.Text);
            }
            catch (Exception)
            {
                current_line_ = 1;
            }
        }

        private void TextBox_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs ev)
        {
            if (ev.Key == Key.Enter || ev.Key == Key.Return)
            {
                // Enter acts like the OK button: the result is marked as accepted before the
                // window closes.
                is_ok_ = true;
                this.Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            is_ok_ = true;
            this.Close();
        }
    };
}
