/*
 * Holds one row of sentence-tab data: its display order, its text, a time string and the related
 * SentenceIgnoredError.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Policy;

namespace Effidit {
    ///////////////////////////////////////////////////////////////////////////////////
    class SentenceTabInfoItem {

        public int Order { get; set; }
        public string Text { get; set; }
        public string Time { get; set; }
        public SentenceIgnoredError Sentence { get; set; }

    } // EOF class SentenceTabInfoItem
}
