/*
 * Plain holder for four integer text counts; it computes nothing itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Effidit
{
    public class WordCountStat
    {
        public int LineCount;
        public int WordCount;
        public int CharCount;
        public int PureCharCount;
    }
}
