using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.Windows;
using System.Windows.Controls;

namespace Effidit
{
    ///<summary>
    ///The class for holding a visual line and a column in it
    ///</summary>
    public class VisualLineAndCol
    {
        public ICSharpCode.AvalonEdit.Rendering.VisualLine line;
        public int col;
    }
}
