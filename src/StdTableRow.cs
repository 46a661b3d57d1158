/*
 * Turns one tab-separated line into a row object that a data grid can bind to. Set stores the row
 * id and the text, and records one (start, length) hit per cell. Get slices a cell back out of the
 * stored text. The fixed properties C0 to C31 expose cells 0 to 31 under names a binding can use.
 * Cells past the last hit, or any cell before Set has run, read as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace Effidit
{
    /// <summary>
    /// A row keeps only the original string and cell boundaries, and cuts cell text on each read.
    /// </summary>
    public class StdTableRow
    {
        private int line_id_;
        private string line_str_;
        private List<TextHit> hit_list_;

        /// <summary>
        /// Matches the 32 bindable properties C0 to C31. Get itself does not limit the index to
        /// this value.
        /// </summary>
        static public int MaxColumnCount = 32;

        public int RowId
        {
            get {
                return line_id_;
            }
            set {
                line_id_ = value;
            }
        }
        /// <summary>
        /// Derived from the row id on each read, so it changes whenever RowId is set.
        /// </summary>
        public string RowHeader
        {
            get {
                return line_id_.ToString();
            }
        }

        // 用于绑定的列数据，注意格式为 C{0,1,2,...}，不可偏离这一规则

        public string C0
        {
            get {
                return Get(0);
            }
        }
        /// <summary>
        /// Every C property forwards to Get with its own index, so a row with fewer cells shows ""
        /// in the higher columns.
        /// </summary>
        public string C1
        {
            get {
                return Get(1);
            }            
        }
        public string C2
        {
            get {
                return Get(2);
            }
        }
        public string C3
        {
            get {
                return Get(3);
            }
        }
        public string C4
        {
            get {
                return Get(4);
            }
        }
        public string C5
        {
            get {
                return Get(5);
            }
        }
        public string C6
        {
            get {
                return Get(6);
            }
        }
        public string C7
        {
            get {
                return Get(7);
            }
        }
        public string C8
        {
            get {
                return Get(8);
            }
        }
        public string C9
        {
            get {
                return Get(9);
            }
        }
        public string C10
        {
            get {
                return Get(10);
            }
        }
        public string C11
        {
            get {
                return Get(11);
            }
        }
        public string C12
        {
            get {
                return Get(12);
            }
        }
        public string C13
        {
            get {
                return Get(13);
            }
        }
        public string C14
        {
            get {
                return Get(14);
            }
        }
        public string C15
        {
            get {
                return Get(15);
            }
        }
        public string C16
        {
            get {
                return Get(16);
            }
        }
        public string C17
        {
            get {
                return Get(17);
            }
        }
        public string C18
        {
            get {
                return Get(18);
            }
        }
        public string C19
        {
            get {
                return Get(19);
            }
        }
        public string C20
        {
            get {
                return Get(20);
            }
        }
        public string C21
        {
            get {
                return Get(21);
            }
        }
        public string C22
        {
            get {
                return Get(22);
            }
        }
        public string C23
        {
            get {
                return Get(23);
            }
        }
        public string C24
        {
            get {
                return Get(24);
            }
        }
        public string C25
        {
            get {
                return Get(25);
            }
        }
        public string C26
        {
            get {
                return Get(26);
            }
        }
        public string C27
        {
            get {
                return Get(27);
            }
        }
        public string C28
        {
            get {
                return Get(28);
            }
        }
        public string C29
        {
            get {
                return Get(29);
            }
        }
        public string C30
        {
            get {
                return Get(30);
            }
        }
        public string C31
        {
            get {
                return Get(31);
            }
        }
        // 获取列的数量
        public int ColumnCount()
        {
            // Before Set has run, hit_list_ is null and the count is 0.
            if (hit_list_ != null) {
                return hit_list_.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns the row's own list, not a copy, so changes made by a caller change what Get
        /// returns.
        /// </summary>
        public List<TextHit> HitList()
        {
            return hit_list_;
        }

        // 根据当前行的文本，构建单元格信息
        public void Set(int line_id, string line_str)
        {
            // Each call replaces the text and all cell boundaries, so earlier hits from a previous
            // line never survive.
            line_id_ = line_id;
            line_str_ = line_str;
            hit_list_ = new List<TextHit>();

            // A null line gives no hits, so the row reports zero columns.
            int str_len = line_str == null ? 0 : line_str.Length;

            int pos = 0;
            for (int i = 0; i < str_len; i++)
            {
                // '\t' U+0009 TAB
                if (line_str[i] == '\t')
                {
                    // Each tab closes the current cell, and empty cells are kept. For "a\t\tb" the
                    // hits are (0,1), (2,0) and then (3,1) from the tail step.
                    hit_list_.Add(new TextHit(pos, i - pos));
                    pos = i + 1;
                }
            }
            // Adds the text after the last tab only if it is non-empty. For "a\tb\t" the hits are
            // (0,1) and (2,1), and the trailing tab adds no empty column.
            if (pos < str_len) {
                hit_list_.Add(new TextHit(pos, str_len - pos));
            }
            // 注意：不是每行都以制表符结尾
        }

        // 获取指定列的文本内容
        public string Get(int idx)
        {
            // An index out of range, or a row that was never Set, gives "" rather than throwing.
            if (line_str_ != null && hit_list_ != null && idx >= 0 && idx < hit_list_.Count)
            {
                TextHit text_hit = hit_list_[idx];
                // If the hit's End lies beyond the stored string's length, "" is returned instead
                // of calling Substring.
                if (text_hit.End <= line_str_.Length)
                {
                    return line_str_.Substring(text_hit.Start, text_hit.Length);
                }
            }
            return "";
        }
    }
}
