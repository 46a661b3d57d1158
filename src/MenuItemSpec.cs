/*
 * Data for one WPF menu entry: item, parent id (default -1), texts and separator flag.
 */
using System.Windows.Controls;

namespace Effidit
{
    public class MenuItemSpec
    {
        public MenuItem item;
        public int parent_id = -1;
        public string en_text;
        public string zh_text;
        public string meaning;
        public bool is_sep;
    }
}
