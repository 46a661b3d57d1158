/*
 * Holds one row of word-tab data: its display order, its text and a time string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Policy;

namespace Effidit {
    class WordTabInfoItem {

        public int Order { get; set; }
        public string Text { get; set; }
        public string Time { get; set; }
    }
}
