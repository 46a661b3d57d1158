using System;
using System.Text;
using System.Windows;

namespace Effidit
{
    /// <summary>
    /// The application: makes the code-page encodings (GBK, Big5, Windows-1252) available and shows
    /// the main window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            App app = new App();
            app.Run(new MainWindow());
        }
    }
}
