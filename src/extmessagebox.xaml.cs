/*
 * Shows a WPF dialog with a message and up to three buttons labelled from a caption array.
 * Clicking a visible button stores its index (0, 1 or 2) in Result and closes the window. Closing
 * the window any other way leaves Result at -1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Effidit
{
    /// <summary>
    /// ExtMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class ExtMessageBox : Window
    {
        public string Message
        {
            get {
                return message_;
            }
        }

        public int Result
        {
            get {
                return result_;
            }
        }

        /// <summary>
        /// A missing, null or empty caption collapses its button without renumbering the others.
        /// With ["OK", "", "Cancel"] two buttons show, and Cancel still reports 2.
        /// </summary>
        public ExtMessageBox(string message, string[] caption_array)
        {
            message_ = message;
            caption_array_ = caption_array;

            this.InitializeComponent();

            button1.Click += Button_Click;
            button2.Click += Button_Click;
            button3.Click += Button_Click;

            textBlockMessage.Text = message_;

            string caption;
                
            caption = caption_array.Length >= 1 ? caption_array[0] : "";
            button1.Content = caption;
            button1.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;

            caption = caption_array.Length >= 2 ? caption_array[1] : "";
            button2.Content = caption;
            button2.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;

            caption = caption_array.Length >= 3 ? caption_array[2] : "";
            button3.Content = caption;
            button3.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;
        }

        // Command 事件处理函数

        // 允许执行
        private void CommandBinding_CanExecute_Always(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = true;
        }

        // 关闭窗口
        private void CommandBinding_CloseWindow_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs ev)
        {
            // Starts from -1, so a sender that matches none of the three buttons still closes the
            // window with the default result.
            result_ = -1;
            if (sender == button1) {
                result_ = 0;
            } else if (sender == button2) {
                result_ = 1;
            } else if (sender == button3) {
                result_ = 2;
            }

            Close();
        }

        private string message_;

        private string[] caption_array_;

        private int result_ = -1; // 缺省操作是关闭窗口
    }
}
