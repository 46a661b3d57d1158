/*
 * Provides static text helpers used when indexing, selecting and splitting editor text. Two
 * polynomial hashes make integer keys from strings. The word and token walkers scan left or right
 * from a position and count runs of letters and digits as units. AdjustTextPiece uses character
 * classes to trim a text piece around its selection. SplitToSentences cuts text into consecutive
 * segments, using looser break rules as a segment grows. Smaller predicates classify ASCII, Latin
 * and CJK characters, and the remaining helpers measure or estimate display width.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Effidit
{
    public class StringUtil
    {
        // 计算字符串 text 的Key值，用作各类索引表中的键
        public static UInt64 TextKey(string str)
        {
            if (str == null || str.Length == 0) {
                return 0;
            }

            UInt64 key = 0;

            UInt32 mod = 97;
            for (int i = 0; i < str.Length; i++) {
                UInt32 ch = str[i];
                key = key * mod + ch;
            }
            return key;
        }

        // HashCode
        public static UInt32 HashCodeUInt32(string str, int mul = 31)
        {
            UInt32 h = 0;
            int len = str == null ? 0 : str.Length;
            for (int i = 0; i < len; i++)
            {
                h = (UInt32)mul * h + str[i];
            }
            return h;
        }

        // 整理片段信息: 自动扩选涉及标点的一些词语
        public static void AdjustTextPiece(TextPiece text_piece, int min_len = 32)
        {
            int selection_start = text_piece.Selection.Start;
            int selection_end = text_piece.Selection.End;

            // 前向调整
            int start_hint1 = selection_start;
            int start_hint2 = selection_start;
            // Scans from index 0. hint1 ends up one past the first character before the selection
            // that is not a letter or digit. hint2 ends up one past the first character that is
            // not a non-CJK letter or digit, so CJK characters also count.
            for (int i = 0; i < selection_start; i++) {
                char ch = text_piece.Str[i];
                bool is_word = Char.IsLetter(ch) || Char.IsDigit(ch);
                bool is_ws = Char.IsSeparator(ch);
                bool is_word_type1 = is_word && !IsCjkIdeograph(ch);

                if (!is_word && start_hint1 == selection_start) {
                    // 词尾标点
                    start_hint1 = i + 1;
                }

                if (!is_word_type1 && start_hint2 == selection_start) {
                    // 词尾标点
                    start_hint2 = i + 1;
                }
            }

            // 后向调整
            int end_hint1 = selection_end;
            int end_hint2 = selection_end;
            // Scans from the end toward the selection. Each hint takes the index of the last
            // character after selection_end that fails the matching word test.
            for (int i = text_piece.Str.Length - 1; i > selection_end; i--) {
                char ch = text_piece.Str[i];
                bool is_word = Char.IsLetter(ch) || Char.IsDigit(ch);
                bool is_ws = Char.IsSeparator(ch);
                bool is_word_type1 = is_word && !IsCjkIdeograph(ch);

                if (!is_word && end_hint1 == selection_end) {
                    // 词尾标点
                    end_hint1 = i;
                }

                if (!is_word_type1 && end_hint2 == selection_end) {
                    // 词尾标点
                    end_hint2 = i;
                }
            }

            // 调整良好的范围
            int new_start = 0;
            // A front cut is taken only if it leaves min_len characters before the selection,
            // otherwise the piece keeps its start. With selection 50..60, a first comma at index 5
            // and min_len 32, start_hint1 is 6, and 6+32 <= 50 cuts at 6.
            if (start_hint1 + min_len <= selection_start) {
                new_start = start_hint1;
            } else if (start_hint2 + min_len <= selection_start) {
                new_start = start_hint2;
            }
            int new_end = text_piece.Str.Length;
            // Likewise, a back cut needs min_len characters after selection_end. With
            // selection_end 60 in a 100-character Str and a last comma at 95, 95 >= 92 cuts there.
            if (end_hint1 >= selection_end + min_len) {
                new_end = end_hint1;
            } else if (end_hint2 >= selection_end + min_len) {
                new_end = end_hint2;
            }

            if (new_start != 0 || new_end != text_piece.Str.Length) {
                // 从字符串中截取一段
                text_piece.Str = text_piece.Str.Substring(new_start, new_end - new_start);
                text_piece.Selection.Start -= new_start;
            }
        }

        // 从指定位置开始，跳过指定数量的词语
        public static int PositionAfterWords(string str, int start_pos, int word_num, int max_word_len = 20)
        {
            int result_pos = start_pos;
            int str_len = str.Length;
            int word_num_k = 0;

            int cur_word_len = 0; // 当前词语长度
            for (int i = start_pos; i <= str_len; i++) {
                // A virtual space past the end flushes a word that runs to the end of the string.
                char ch = i < str_len ? str[i] : ' ';
                Boolean is_word = Char.IsLetter(ch) || Char.IsDigit(ch);
                Boolean is_ws = Char.IsSeparator(ch);
                bool is_word_type1 = is_word && !IsCjkIdeograph(ch);

                // When a run reaches max_word_len, the next word character falls into the else
                // branch. The long run counts as one unit there, and that character counts as a
                // second one.
                if (is_word_type1 && cur_word_len < max_word_len) {
                    // 当前字符是单词的一部分
                    cur_word_len++;
                }
                else {
                    // 单词结束
                    if (cur_word_len > 0) {
                        word_num_k++;
                        result_pos = i;
                    }
                    cur_word_len = 0;

                    // 标点符号与空白符都算单词; not once the word just ended reaches the count
                    if (!is_ws && word_num_k < word_num)
                    {
                        word_num_k++;
                        result_pos = i + 1;
                    }
                }

                if (word_num_k >= word_num) {
                    break;
                }
            }
            return result_pos;
        }

        /// <summary>
        /// Mirrors PositionAfterWords going left from start_pos and returns where the last counted
        /// unit begins. For "ab, cd" from 6 with word_num 1, the run "cd" ends at the space, and 4
        /// is returned.
        /// </summary>
        public static int PositionBeforeWords(string str, int start_pos, int word_num, int max_word_len = 20)
        {
            int result_pos = start_pos;
            int str_len = str.Length;
            int word_num_k = 0;

            int cur_word_len = 0; // 当前词语长度
            for (int i = start_pos - 1; i >= -1; i--) {
                // A virtual space at index -1 flushes a word that starts at the beginning of the
                // string.
                char ch = i >= 0 ? str[i] : ' ';
                Boolean is_word = Char.IsLetter(ch) || Char.IsDigit(ch);
                Boolean is_ws = Char.IsSeparator(ch);
                bool is_word_type1 = is_word && !IsCjkIdeograph(ch);

                if (is_word_type1 && cur_word_len < max_word_len) {
                    // 当前字符是单词的一部分
                    cur_word_len++;
                }
                else {
                    // 单词结束
                    if (cur_word_len > 0) {
                        word_num_k++;
                        result_pos = i + 1;
                    }
                    cur_word_len = 0;

                    // 标点符号与空白符都算单词; not once the word just ended reaches the count
                    if (!is_ws && word_num_k < word_num)
                    {
                        word_num_k++;
                        result_pos = i;
                    }
                }

                if (word_num_k >= word_num) {
                    break;
                }
            }
            return result_pos;
        }

        public static bool IsAsciiLetter(char ch)
        {
            return ch >= 0x61 && ch <= 0x7a || ch >= 0x41 && ch <= 0x5a;
        }

        public static bool IsAsciiLetterOrDigit(char ch)
        {
            return ch >= 0x61 && ch <= 0x7a || ch >= 0x41 && ch <= 0x5a || ch >= 0x30 && ch <= 0x39;
        }

        /// <summary>
        /// Adds U+00C0 to U+00FF to the ASCII letters.
        /// </summary>
        public static bool IsLatinLetter(char ch)
        {
            return ch >= 0x61 && ch <= 0x7a || ch >= 0x41 && ch <= 0x5a || ch >= 0xc0 && ch <= 0xff;
        }

        public static bool IsLatinLetterOrDigit(char ch)
        {
            return ch >= 0x61 && ch <= 0x7a || ch >= 0x41 && ch <= 0x5a || ch >= 0xc0 && ch <= 0xff || ch >= 0x30 && ch <= 0x39;
        }

        // 判定给定字符是否属于汉字
        public static bool IsCjkIdeograph(char ch)
        {
            return ch >= 0x4E00 && ch <= 0x9FFF;
        }

        // 判定给定字符串是否属于汉语文本
        public static bool IsChineseText(string str)
        {
            int str_len = str.Length;
            int han_num = 0;
            bool ending_is_han = false;

            for (int i = 0; i < str.Length; i++)
            {
                if (StringUtil.IsCjkIdeograph(str[i]))
                {
                    han_num++;
                    if (i + 1 == str.Length)
                    {
                        ending_is_han = true;
                    }
                }
            }

            return ending_is_han || han_num * 1.0f / (str_len + 1) >= 0.1f;
        }

        // 计算字符串宽度
        public static Size MeasureString(string str, FontFamily font_family, int font_size)
        {
            Typeface typeface = new Typeface(font_family,
                FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            FormattedText ft = new FormattedText(str, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, font_size, Brushes.Black, new NumberSubstitution());
            return new Size(ft.Width, ft.Height);
        }

        // 用两种粗略的计数策略估算字符串长度(像素单位)
        public static int EstimateStringWidth(string str, double w1, double w2)
        {
            double width = 0;
            foreach (var ch in str)
            {
                width += IsCjkIdeograph(ch) ? w2 : w1;
            }
            return (int)(width + 0.5);
        }

        // 构建下一个(以空格分隔的)词位置数组，每个下标都对应之后的一个单词
        public static List<int> NextTokens(string text, int start, int max_token_num, int max_char_num)
        {
            List<int> offset_list = new List<int>();

            bool prev_is_word = false;
            bool had_token = false;

            for (int i = start; i <= text.Length; i++)
            {
                // A virtual space at text.Length closes a token that ends the text.
                char ch = i < text.Length ? text[i] : ' ';
                bool is_ws = Char.IsWhiteSpace(ch);
                bool is_word = IsLatinLetterOrDigit(ch);
                if (!is_word || !prev_is_word) {
                    if (had_token) {
                        offset_list.Add(i);
                        had_token = false;
                    }
                }
                prev_is_word = is_word;

                if (!is_ws)
                {
                    had_token = true;
                }

                // Stops once max_token_num offsets are collected or the scan has moved more than
                // max_char_num characters past start.
                if (offset_list.Count >= max_token_num || (i - start > max_char_num)) {
                    break;
                }
            }

            return offset_list;
        }

        // 构建上一个(以空格分隔的)词位置数组，每个下标都对应之前的一个单词，不考虑CJK字符
        public static List<int> PrevTokens(string text, int start, int max_token_num, int max_char_num)
        {
            List<int> offset_list = new List<int>();

            bool prev_is_word = false;
            bool had_token = false;

            for (int i = start; i >= -1; i--)
            {
                char ch = i >= 0 ? text[i] : ' ';
                bool is_ws = Char.IsWhiteSpace(ch);
                bool is_word = IsLatinLetterOrDigit(ch);
                if (!is_word || !prev_is_word)
                {
                    if (had_token)
                    {
                        offset_list.Add(i + 1);
                        had_token = false;
                    }
                }
                prev_is_word = is_word;

                if (!is_ws)
                {
                    had_token = true;
                }

                if (offset_list.Count >= max_token_num || (start - i > max_char_num))
                {
                    break;
                }
            }

            return offset_list;
        }

        // 将文本拆分成若干个句子，各个句子之间没有缝隙，收集速度相对比较快。
        public static List<TextPosition> SplitToSentences(string text)
        {
            List<TextPosition> sequence = new List<TextPosition>();

            int seg_start = 0;

            // 遍历全文，先确定所有切分点，再补充结尾不足一句话的那部分
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                char ch_next = i + 1 < text.Length ? text[i + 1] : ' ';
                // 下一个断点将出现在ch-ch_next的间隔
                bool is_dot = false;
                // A dot two characters after another dot, with a letter in between, is treated as
                // the tail of a pattern like "e.g.". Such a dot cannot end an English sentence.
                if (i >= 3 && ch == '.') {
                    char ch_prev = text[i - 1];
                    if (text[i - 2] == '.' && Char.IsLetter(ch_prev)) {
                        is_dot = true;
                    }
                }

                // We currently assumes that no single statement may end with an English abbreviation
                bool is_word_ending = false;
                if (ch == '.' && !is_dot && i + 2 < text.Length && ch_next == ' ')
                {
                    char ch_next_2 = text[i + 2];
                    if (ch_next_2 >= 'A' && ch_next_2 <= 'Z')
                    {
                        // '.' followed by a upper-case letter is likely to be an ending of English sentence.
                        is_word_ending = true;
                    }
                }

                // Full-width 。？！ always break. ASCII ? and ! break only before a space, and the
                // virtual space at the end also counts as one.
                bool b_split = ch == '。' || ch == '？' || ch == '！'
                    || (ch_next == ' ' && (ch == '?' || ch == '!')|| is_word_ending); // 标准断句符
                // As a segment grows, looser rules apply. From 128 characters full-width ，；also
                // break, and from 256 ASCII , and ; break before a space. From 384 any non-letter
                // or non-digit breaks, and at 512 the break is forced, so no segment exceeds 513
                // characters.
                if (!b_split && i >= seg_start + 128) {
                    b_split = ch == '，' || ch == '；'; // 常见偏软断句符
                }
                if (!b_split && i >= seg_start + 256)
                {
                    b_split = ch_next == ' ' && (ch == ',' || ch == ';') || is_word_ending; // 其他常见断句符
                }
                if (!b_split && i >= seg_start + 384)
                {
                    b_split = !Char.IsLetterOrDigit(ch); // 任意标点
                }
                if (!b_split && i >= seg_start + 512)
                {
                    b_split = true; // 及时断句
                }

                if (b_split)
                {
                    TextPosition texPos = new TextPosition();

                    // 从隔断处收集，跳过空白字符
                    seg_start = SkipSpaces(text, seg_start);
                    if (seg_start <= i) {
                        texPos.offset = seg_start;
                        texPos.len = i - seg_start + 1;
                        sequence.Add(texPos);
                    }
                    seg_start = i + 1;
                }
            }

            // 补齐最后一句
            seg_start = SkipSpaces(text, seg_start);
            if (seg_start < text.Length) {
                TextPosition texPos = new TextPosition();
                texPos.offset = seg_start;
                texPos.len = text.Length - seg_start;
                sequence.Add(texPos);
            }

            return sequence;
        }

        /// <summary>
        /// Returns the first index at or after offset that is not whitespace, or text.Length. Null
        /// or empty text returns offset unchanged.
        /// </summary>
        public static int SkipSpaces(string text, int offset)
        {
            if (string.IsNullOrEmpty(text))
            {
                return offset;
            }

            for (int i = offset; i < text.Length; ++i)
            {
                if (!Char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }

            return text.Length;
        }

        public static int GetOSVersion_Major()
        {
            // Falls back to 10 if reading the OS version throws.
            int OSVersion_Major = 10;
            try
            {
                OSVersion_Major = System.Environment.OSVersion.Version.Major;
            }
            catch (Exception)
            {

            }
            return OSVersion_Major;
        }
    }
}
