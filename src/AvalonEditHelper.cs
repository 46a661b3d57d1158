/*
 * Acts on an AvalonEdit TextEditor through static helpers: selecting and scrolling, find and count
 * with wrap-around and whole-word rules, clipboard copy, reformatting the whole document, word
 * counts, and cutting out the text around the caret or selection for the writing assistant, search
 * and translation. FindNext walks the lines and calls FindInLine on each one, then MoveTo selects
 * the hit and calls BringCaretToView. AutoFormat rebuilds every line through FormatLine with the
 * table from BuildSymbolMapForAutoFormat and writes the result back in one Replace.
 * GetTextToAssistant picks either the plain caret window or GetTextToAssistant_ZhIme. The ZhIme
 * path can also edit the document, update ime_data.offset_range and the tab's ime_session, and
 * swap the editor's second line transformer.
 */
using Effidit.Properties;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Effidit
{
    /// <summary>
    /// Holds no state of its own: each method works only on the editor, tab and IME objects passed
    /// in.
    /// </summary>
    public class AvalonEditHelper
    {
        /// <summary>
        /// Puts the caret at the end of the span and selects offset..offset+length, then gives
        /// BringCaretToView the 0-based line of the caret, which is the line where the span ends.
        /// </summary>
        static public void MoveTo(TextEditor text_editor, int offset, int length)
        {
            text_editor.CaretOffset = offset + length;
            text_editor.SelectionStart = offset;
            text_editor.SelectionLength = length;

            int idx = text_editor.TextArea.Caret.Line - 1;
            BringCaretToView(text_editor, idx);
        }

        /// <summary>
        /// line_idx is a 0-based index into Document.Lines, and the caret goes to the start of that
        /// line.
        /// </summary>
        static public void GotoLine(TextEditor text_editor, int line_idx)
        {
            DocumentLine line = text_editor.Document.Lines[line_idx];
            text_editor.CaretOffset = line.Offset;

            BringCaretToView(text_editor, line_idx);
        }


        /// <summary>
        /// With a range, start and end are offsets inside the line: range.start 2 and range.end 5
        /// on a line at offset 40 select document offsets 42..45 (length 3) with the caret at 42.
        /// Without a range the whole line is selected, not counting its line break, because
        /// EndOffset stops before the delimiter.
        /// </summary>
        static public void GotoLine(TextEditor text_editor, int line_idx, OffsetRange range = null)
        {
            DocumentLine line = text_editor.Document.Lines[line_idx];

            if (range != null)
            {
                text_editor.CaretOffset = line.Offset + range.start;
                text_editor.Select(line.Offset + range.start, range.end - range.start);
            }
            else
            {
                text_editor.CaretOffset = line.Offset;
                text_editor.Select(line.Offset, line.EndOffset - line.Offset);
            }

            BringCaretToView(text_editor, line_idx);
        }

        /// <summary>
        /// Scrolls only when the bottom edge of the caret lies in the top or bottom 5% of the
        /// viewport or outside it, and then puts that edge at mid-height. For example, with
        /// ScrollOffset.Y 1000 and a height of 600 the band is 1030..1570, so a caret bottom at
        /// 1700 scrolls to 1400.
        /// </summary>
        static public void BringCaretToView(TextEditor text_editor, int line_idx)
        {
            TextView textView = text_editor.TextArea.TextView;

            // Errors while measuring are swallowed, and the built-in BringCaretToView below runs
            // in every case, so the caret still ends up visible when the centering step throws.
            try
            {
                Point pt = new Point();
                {
                    VisualLineAndCol visual = GetVisualLineAndCol(text_editor, text_editor.CaretOffset, true);
                    if (visual != null)
                    {
                        double cur_y_offset = textView.ScrollOffset.Y;
                        double view_height = textView.ActualHeight;
                        // GetVisualPosition gives a position relative to the top of the document,
                        // the same space as ScrollOffset, so the two compare directly.
                        pt = visual.line.GetVisualPosition(visual.col, ICSharpCode.AvalonEdit.Rendering.VisualYPosition.LineBottom);

                        double ratio = 0.05;

                        if (pt.Y < cur_y_offset + view_height * ratio
                            || pt.Y > cur_y_offset + view_height * (1.0 - ratio))
                        {
                            // Clamped at 0 so that a caret near the top of the document scrolls to
                            // the very top rather than to a negative offset.
                            double offset_y = Math.Max(0.0, pt.Y - view_height / 2);
                            text_editor.ScrollToVerticalOffset(offset_y);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // use the built-in one
            text_editor.TextArea.Caret.BringCaretToView();
        }

        /// <summary>
        /// A selection is copied as it is. With no selection, Line copies the caret's line without
        /// its line break and AllText copies the whole document. Any exception while building the
        /// text or setting the clipboard falls back to the editor's own Copy.
        /// </summary>
        static public void CopyToClipBoard(TextEditor text_editor, AutoSelection auto_sel = AutoSelection.Line)
        {
            try
            {
                string sel_text = text_editor.SelectedText;
                if (string.IsNullOrEmpty(sel_text))
                {
                    // no selection, do our operation
                    if (auto_sel == AutoSelection.Line)
                    {
                        var pos = text_editor.Document.GetLocation(text_editor.CaretOffset);
                        var lines = text_editor.Document.Lines;

                        // Location.Line is 1-based, hence the range check against Count and the -1
                        // when indexing.
                        if (pos.Line > 0 && pos.Line <= lines.Count)
                        {
                            var line = lines[pos.Line - 1];

                            sel_text = text_editor.Document.GetText(line.Offset, line.Length);
                        }
                    }
                    else if (auto_sel == AutoSelection.AllText)
                    {
                        sel_text = text_editor.Text;
                    }
                }

                Clipboard.SetText(sel_text);
            }
            catch (Exception ex)
            {
                // just do the normal copy
                text_editor.Copy();
            }
        }

        /// <summary>
        /// Searches line by line in the given direction from base_offset, or from the caret when
        /// base_offset is negative, and wraps around the document. On a hit it selects the match
        /// through MoveTo and returns its absolute offset and length. It returns null after a full
        /// pass with no hit, or for an empty pattern or a document with no lines. A match never
        /// spans a line break, because each line's text is searched on its own.
        /// </summary>
        static public TextHit FindNext(TextEditor text_editor, string text_to_find, bool is_prev, FindOptions opt, int base_offset = -1)
        {
            var lines = text_editor.Document.Lines;

            int total_line = lines.Count;
            if (string.IsNullOrEmpty(text_to_find) || total_line <= 0)
                return null;

            // starting position of find
            int start_offset = base_offset >= 0 ? base_offset : Math.Max(0, text_editor.CaretOffset);

            // exclude the selected area
            if (text_editor.SelectionStart >= 0)
            {
                // Skipping the selection keeps the hit that MoveTo just selected from being found
                // again. After a hit at 10 with length 3 the caret is at 13: a backward search is
                // pulled back to 10, and a forward search that starts inside the selection is
                // pushed to its end.
                int sel_end = text_editor.SelectionStart + text_editor.SelectionLength;
                if (is_prev && start_offset > text_editor.SelectionStart)
                {
                    start_offset = text_editor.SelectionStart;
                }
                else if (!is_prev && start_offset < sel_end)
                {
                    start_offset = sel_end;
                }
            }

            // get starting line idx
            var start_line = text_editor.Document.GetLineByOffset(start_offset);
            // start_line_idx is 0-based, and ln walks on from it with modulo wrapping.
            int start_line_idx = start_line.LineNumber - 1;

            // The loop runs lines.Count + 1 times. The starting line is visited at i == 0 for the
            // part past the start point and again at i == total_line for the rest, which is what
            // the i % total_line == 0 tests pick out. With a single line, both visits fall on that
            // line.
            for (int i = 0, ln = start_line_idx; i <= lines.Count; ++i)
            {
                var line = lines[ln];

                // starting position relative to the line
                int rel_offset = start_offset - line.Offset;
                string line_text = text_editor.Document.GetText(line.Offset, line.Length);

                if (is_prev)
                {
                    // Every line other than the starting one is searched backward from its last
                    // character over its full length. An empty line gives search_start -1 and
                    // max_count 0, so FindInLine returns -1 without calling LastIndexOf.
                    int search_start = line_text.Length - 1;
                    int max_count = line_text.Length;

                    // the starting line is searched first and last
                    if (i % total_line == 0)
                    {
                        // On the first visit, LastIndexOf starts at rel_offset-1 and covers
                        // rel_offset characters, so only text left of the start point is searched
                        // and a match must end before that point.
                        search_start = i == 0 ? rel_offset - 1 : line.Length - 1;
                        search_start = Math.Max(0, search_start);
                        // After a full wrap-around the starting line is searched again from its end
                        // back to the pattern length before the start point, so a match that
                        // straddles the start point is still found; the count is clamped to the line.
                        max_count = i == 0 ? rel_offset : Math.Min(line.Length, line.Length - rel_offset + text_to_find.Length);
                    }

                    // find
                    int find_index = FindInLine(line_text, text_to_find, search_start, max_count, is_prev, opt);

                    // got
                    if (find_index >= 0)
                    {
                        MoveTo(text_editor, line.Offset + find_index, text_to_find.Length);
                        return new TextHit(line.Offset + find_index, text_to_find.Length);
                    }

                    // Adding total_line keeps the modulo operand non-negative when ln is 0, so the
                    // walk steps from the first line to the last.
                    ln = (ln + total_line - 1) % total_line;
                }
                else
                {
                    int search_start = 0;
                    int max_count = line_text.Length;

                    // the starting line is searched first and last
                    if (i % total_line == 0)
                    {
                        // The first visit covers rel_offset to the end of the line. The
                        // wrap-around visit searches from 0 over rel_offset plus the pattern
                        // length, clamped to the line, so a match that starts before the start
                        // point and runs past it is still found. For line "abcabc", pattern "abc"
                        // and rel_offset 4, the first visit searches "bc" and misses, and the last
                        // visit searches all 6 characters and hits at 0.
                        search_start = i == 0 ? rel_offset : 0;
                        max_count = i == 0 ? line.Length - rel_offset : Math.Min(line.Length, rel_offset + text_to_find.Length);
                    }

                    // find
                    int find_index = FindInLine(line_text, text_to_find, search_start, max_count, is_prev, opt);

                    // got
                    if (find_index >= 0)
                    {
                        MoveTo(text_editor, line.Offset + find_index, text_to_find.Length);
                        return new TextHit(line.Offset + find_index, text_to_find.Length);
                    }

                    ln = (ln + 1) % total_line;
                }
            }

            // Reached only after every line, including both parts of the starting line, has been
            // tried without a hit.
            return null;
        }

        /// <summary>
        /// Returns the index in line_text of the first match (forward) or the last match (backward)
        /// inside the window, or -1. The window follows String.IndexOf/LastIndexOf, so backward it
        /// runs from start_offset-max_count+1 to start_offset. IsCaseSensitive chooses between
        /// ordinal and ordinal-ignore-case comparison. In whole-word mode a match is rejected when
        /// a neighbouring character joins the pattern's first or last character under IsInOneWord,
        /// and the search resumes past that match with a smaller window.
        /// </summary>
        static public int FindInLine(string line_text, string text_to_find, int start_offset, int max_count, bool is_prev, FindOptions opt)
        {
            StringComparison comp_type = opt.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            int find_index = -1;

            if (is_prev)
            {
                while (max_count > 0)
                {
                    find_index = line_text.LastIndexOf(text_to_find, start_offset, max_count, comp_type);

                    // not founded, goto next
                    if (find_index < 0 || !opt.IsWholeWordOnly)
                        break;

                    char ch1 = text_to_find.Last();
                    int right_pos = find_index + text_to_find.Length;

                    // whole word test
                    if ((find_index > 0 && IsInOneWord(text_to_find[0], line_text[find_index - 1]))
                        || (right_pos < line_text.Length && IsInOneWord(ch1, line_text[right_pos])))
                    {
                        // The window now ends just before the rejected match while its lower bound
                        // stays where it was: the new start is find_index-1, and the count loses
                        // exactly the characters dropped from the top.
                        max_count -= start_offset - find_index + 1;
                        start_offset = find_index - 1;
                        find_index = -1;
                    }
                    else
                    {
                        // founded
                        break;
                    }
                }
            }
            else
            {
                while (max_count > 0)
                {
                    find_index = line_text.IndexOf(text_to_find, start_offset, max_count, comp_type);

                    // not founded, goto next
                    if (find_index < 0 || !opt.IsWholeWordOnly)
                        break;

                    char ch1 = text_to_find.Last();
                    int right_pos = find_index + text_to_find.Length;

                    // whole word test
                    if ((find_index > 0 && IsInOneWord(text_to_find[0], line_text[find_index - 1]))
                        || (right_pos < line_text.Length && IsInOneWord(ch1, line_text[right_pos])))
                    {
                        // Resumes right after the rejected match and keeps the same window end.
                        // For "cat concat cat", pattern "cat", start 4 and count 10: the hit at 7
                        // follows 'n', so the start becomes 10 with count 4, and the hit at 11
                        // follows a space and is returned.
                        max_count -= right_pos - start_offset;
                        start_offset = right_pos;
                        find_index = -1;
                    }
                    else
                    {
                        // founded
                        break;
                    }
                }
            }

            return find_index;
        }

        /// <summary>
        /// True when both characters are letters below code 255 or both are ASCII digits. CJK
        /// characters therefore never join a word, and neither does a letter next to a digit: a
        /// whole-word search for "abc" matches in "abc1" but not in "abcd".
        /// </summary>
        protected static bool IsInOneWord(char ch1, char ch2)
        {
            return (char.IsLetter(ch1) && char.IsLetter(ch2) && ch1 < 255 && ch2 < 255) || (ch1 >= '0' && ch1 <= '9' && ch2 >= '0' && ch2 <= '9');
        }

        /// <summary>
        /// Counts matches line by line with the same case and whole-word rules as FindInLine, so a
        /// match across a line break is never counted. An empty pattern gives 0.
        /// </summary>
        static public int FindCount(TextEditor text_editor, string text_to_find, FindOptions options)
        {
            int count = 0;

            if (string.IsNullOrEmpty(text_to_find))
                return count;

            bool is_cs = options.IsCaseSensitive;

            var lines = text_editor.Document.Lines;

            for (int i = 0; i < lines.Count; ++i)
            {
                var line = lines[i];

                string line_text = text_editor.Document.GetText(line.Offset, line.Length);

                int st = 0;
                while (st < line_text.Length)
                {
                    int pos = FindInLine(line_text, text_to_find, st, line_text.Length - st, false, options);

                    if (pos < 0)
                        break;

                    count += 1;
                    // The next search starts after the whole match, which keeps the count
                    // non-overlapping: "aa" in "aaaa" counts 2.
                    st = pos + text_to_find.Length;
                }
            }


            return count;
        }


        /// <summary>
        /// Copies the caret's Location into row1/col1 and its Position into row2/col2. Both are
        /// 1-based line and column pairs.
        /// </summary>
        static public RowAndColumn GetRowAndColumn(TextEditor text_editor)
        {
            var pos = text_editor.TextArea.Caret.Location;
            var pos2 = text_editor.TextArea.Caret.Position;

            RowAndColumn rc = new RowAndColumn();
            rc.row1 = pos.Line;
            rc.col1 = pos.Column;
            rc.row2 = pos2.Line;
            rc.col2 = pos2.Column;

            return rc;
        }

        // ---------------------------------------------- 

        static public VisualLineAndCol GetVisualLineAndCol(TextEditor text_editor, int offset, bool force_construct_visual_line = false)
        {
            // Returns null when the document line has no visual line and
            // force_construct_visual_line is false. With the flag set, GetOrConstructVisualLine
            // builds the line; BringCaretToView passes the flag.
            VisualLineAndCol visual = null;

            TextView textView = text_editor.TextArea.TextView;
            var location = text_editor.Document.GetLocation(offset);
            VisualLine visual_line = textView.GetVisualLine(location.Line);

            // the visual line can be null,
            //   in such case, we force it to be constructed. 
            if (visual_line == null && force_construct_visual_line)
            {
                var doc_line = text_editor.Document.GetLineByOffset(offset);

                visual_line = textView.GetOrConstructVisualLine(doc_line);
            }

            if (visual_line != null)
            {
                visual = new VisualLineAndCol();

                visual.line = visual_line;

                // The offset is taken from the visual line's first document line because one
                // visual line can cover several document lines, as with a collapsed fold, and
                // GetVisualColumn expects that relative offset.
                int start_offset = offset - visual_line.FirstDocumentLine.Offset;

                visual.col = visual_line.GetVisualColumn(start_offset);
            }

            return visual;
        }


        /// <summary>
        /// Rebuilds the whole text from the current lines and writes it back with a single
        /// Document.Replace. Leading spaces are dropped and spec.indentation is put in their place,
        /// and line ends become "\n" whatever the document used. When adding_empty_lines is above
        /// zero, blank lines are discarded and that many blank lines go before every non-blank
        /// line, including the first: "a", "", "b" with 1 gives "\na\n\nb" before indentation.
        /// </summary>
        static public void AutoFormat(TextEditor text_editor, AutoFormatSpec spec)
        {
            // chinese symbol map
            var ch_map = BuildSymbolMapForAutoFormat();

            var sb = new StringBuilder();
            var lines = text_editor.Document.Lines;

            for (int i = 0; i < lines.Count; ++i)
            {
                var line = lines[i];

                string raw_text = text_editor.Document.GetText(line.Offset, line.Length);

                // skip indentation
                int idx = StringUtil.SkipSpaces(raw_text, 0);
                // the last line gets no line end, so a run adds no empty line at the end
                string line_end = i + 1 < lines.Count ? "\n" : "";

                // skip empty line
                if (idx >= raw_text.Length)
                {
                    // no adding empty lines?
                    if (spec.adding_empty_lines == 0)
                        sb.Append(line_end);
                    continue;
                }

                // adding empty lines
                if (spec.adding_empty_lines > 0)
                {
                    for (int j = 0; j < spec.adding_empty_lines; ++j)
                    {
                        sb.Append("\n");
                    }
                }

                // indentation
                sb.Append(spec.indentation);


                // no formatting
                if (!spec.to_full_width_symbols && !spec.delete_redundant_spaces)
                {
                    // With both conversions off, the rest of the line is copied verbatim, so inner
                    // and trailing spaces stay.
                    sb.Append(raw_text.Substring(idx));
                    sb.Append(line_end);
                    continue;
                }



                string fmt_text = FormatLine(raw_text, idx, spec, ch_map);

                sb.Append(fmt_text);
                sb.Append(line_end);
            }

            // update editor
            text_editor.Document.Replace(0, text_editor.Document.TextLength, sb.ToString());
        }



        /// <summary>
        /// Copies line_str from start_pos and turns ASCII , ; : . ? ! into full-width forms when
        /// the character before or after is a CJK ideograph. With delete_redundant_spaces it also
        /// collapses each whitespace run, tabs included, to one space and drops trailing
        /// whitespace. A converted symbol is written without the space that preceded it, so "你好
        /// ,世界" becomes "你好，世界", while "3.14" stays unchanged.
        /// </summary>
        private static string FormatLine(string line_str, int start_pos, AutoFormatSpec spec, Dictionary<char, char> char_map)
        {
            var sb = new StringBuilder();

            bool is_prev_cjk = false;
            bool is_prev_space = false;

            for (int i = start_pos; i < line_str.Length; ++i)
            {
                char ch = line_str[i];
                // Past the end of the line the next character counts as a space, so a final symbol
                // converts only after a CJK character: "完成." becomes "完成。".
                char ch_next = i + 1 < line_str.Length ? line_str[i + 1] : ' ';

                bool converted = false;

                // symbol next to a CJK character
                if (spec.to_full_width_symbols && (is_prev_cjk || StringUtil.IsCjkIdeograph(ch_next)))
                {
                    char cjk = ' ';
                    if (char_map.TryGetValue(ch, out cjk))
                    {
                        // convert
                        sb.Append(cjk);
                        converted = true;
                    }
                }

                // space test
                bool is_whitespace = char.IsWhiteSpace(ch);
                // True when the character may be written. Without space deletion that is every
                // character; with it, only non-whitespace characters, and a whitespace run is then
                // replaced by the single space written before the next kept character.
                bool redundant_test = (!spec.delete_redundant_spaces || (spec.delete_redundant_spaces && !is_whitespace));

                // not deleting space
                if ((!converted) && redundant_test)
                {
                    if (is_prev_space && spec.delete_redundant_spaces)
                    {
                        sb.Append(' ');
                    }

                    sb.Append(ch);
                }

                // Both flags follow the source character, not the output, so a converted symbol
                // does not count as CJK for the character after it.
                is_prev_cjk = StringUtil.IsCjkIdeograph(ch);
                is_prev_space = is_whitespace;
            }

            return sb.ToString();
        }

        // create half to full mapping


        static private Dictionary<char, char> BuildSymbolMapForAutoFormat()
        {
            // A new table is built on each AutoFormat call, and only these six ASCII marks are
            // ever converted.
            var dict = new Dictionary<char, char>
            {
                { ',', '，' },
                { ';', '；' },
                { ':', '：' },
                { '.', '。' },
                { '?', '？' },
                { '!', '！' }
            };
            return dict;
        }

        /// <summary>
        /// Takes the IME path only when the caller is the IME and the cloud IME is enabled in
        /// Chinese mode. Every other case uses the caret window.
        /// </summary>
        static public TextPiece GetTextToAssistant(MainTabItem tab_data, bool is_ime, CloudImeData ime_data, bool enable_selection = false, bool is_dark_theme = false)
        {
            var text_editor = tab_data.text_editor;

            var cfg = ime_data.config;

            if (is_ime && cfg.enable_cloud_ime && cfg.is_zh_ime)
            {
                // Zhong-guo. eg: Pin-yin.
                return GetTextToAssistant_ZhIme(tab_data, ime_data, enable_selection, is_dark_theme);
            }
            else
            {
                // normal writing assistant.
                // Get 200 chars before the caret.

                int window_size = 200;
                return GetTextToAssistant(text_editor, window_size);
            }
        }

        /// <summary>
        /// Returns up to window_size characters before the caret and up to window_size after it,
        /// both limited to the caret's line, with Selection marking the caret position (length 0)
        /// inside the piece. For a line at offset 100 of length 50, caret 130 and window 200, that
        /// is 30 characters before and 20 after, so the piece is the whole line with
        /// Selection.Start 30. If the caret line cannot be resolved, only the text before the caret
        /// is taken, and it may cross lines.
        /// </summary>
        static public TextPiece GetTextToAssistant(TextEditor text_editor, int window_size)
        {
            int caret_offset = text_editor.CaretOffset;
            int len = Math.Min(window_size, caret_offset);
            int start_offset = caret_offset - len;

            // Does not cross line
            int total_lines = text_editor.Document.Lines.Count;
            var caret_pos = text_editor.TextArea.Caret.Location;
            if (caret_pos.Line > 0 && caret_pos.Line <= total_lines)
            {
                var line = text_editor.Document.Lines[caret_pos.Line - 1];
                if (caret_offset >= line.Offset)
                {
                    len = Math.Min(window_size, caret_offset - line.Offset);
                    start_offset = caret_offset - len;
                }

                if (caret_offset < line.Offset + line.Length)
                {
                    len += Math.Min(window_size, line.Offset + line.Length - caret_offset);
                }
            }

            var text_piece = new TextPiece
            {
                Str = text_editor.Document.GetText(start_offset, len),
            };
            text_piece.Selection.Start = caret_offset - start_offset;
            text_piece.Selection.Length = 0;

            return text_piece;
        }


        /// <summary>
        /// Takes the pending input just before the caret, at most 200 characters from
        /// ime_data.offset_range.start. With enable_selection it narrows the input to the trailing
        /// run of ASCII letters or to a single trailing ASCII symbol, may replace a lone symbol in
        /// the document, stores the range and highlights it. It then adds up to 30 characters of
        /// context from the same line, updates the tab's ime_session, and returns context plus
        /// input with Selection covering the input.
        /// </summary>
        static public TextPiece GetTextToAssistant_ZhIme(MainTabItem tab_data, CloudImeData ime_data, bool enable_selection, bool is_dark_theme)
        {
            var text_editor = tab_data.text_editor;
            var cfg = ime_data.config;


            int caret_offset = text_editor.CaretOffset;
            int range_start = ime_data.offset_range.start;

            if (enable_selection && ime_data.offset_range.start >= caret_offset)
            {
                // means caret jump backword. reset.
                range_start = caret_offset;
            }

            // len is clamped to 0..200, and range_start is recomputed from it so that the range
            // always ends at the caret.
            int len = Math.Min(200, Math.Max(0, caret_offset - range_start));
            range_start = caret_offset - len;

            string word = text_editor.Document.GetText(range_start, len);

            if (enable_selection)
            {
                // find the start.
                int prev_offset = 0;
                int max_search_len = word.Length;
                // Walks back from the end. A last character that is ASCII punctuation or a symbol
                // becomes the whole input on its own; otherwise the scan stops at the first
                // character that is not an ASCII letter. "你好ni" gives prev_offset 2 and input
                // "ni", "abc," gives 3 and input ",", and input made only of ASCII letters keeps
                // prev_offset 0 and stays whole. A trailing space gives prev_offset equal to the
                // length and therefore empty input.
                for (int i = max_search_len - 1; i >= 0; --i)
                {
                    char ch = word[i];
                    bool is_ascii = (ch >= 32 && ch <= 127);
                    bool is_punc = char.IsPunctuation(ch) || char.IsSymbol(ch);
                    bool is_en = is_ascii && char.IsLetter(ch);

                    if (is_punc && is_ascii && i == max_search_len - 1)
                    {
                        // set prev_offset directly; 
                        prev_offset = i;
                        break;
                    }

                    if (!is_en)
                    {
                        prev_offset = i + 1;
                        break;
                    }
                }

                if (prev_offset > 0)
                {
                    range_start += prev_offset;

                    ime_data.offset_range.start = range_start;

                    word = word.Substring(prev_offset);
                }



                // handle the preceed 
                if (caret_offset == range_start + 1)
                {
                    // handle the  preceed deletion operation
                    char ch = word[0];
                    // With exactly one pending character that is punctuation or a symbol, the
                    // character is swapped in the document for ImeHandleSpecialChar's choice or,
                    // when that is null, for the first entry of its symbol_data list. A character
                    // with no list is left as typed. When the symbol IME is off, the range then
                    // collapses to the caret, so the symbol leaves the pending input.
                    if (char.IsPunctuation(ch) || char.IsSymbol(ch))
                    {
                        List<SymbolImeItem> symbol_list;

                        // replace first
                        if (ime_data.symbol_data.TryGetValue(ch, out symbol_list) && symbol_list != null && symbol_list.Count > 0)
                        {
                            // handle special single chars
                            string symbol = ImeHandleSpecialChar(ch, caret_offset, tab_data);
                            if (symbol == null) symbol = symbol_list[0].str;

                            text_editor.Document.Replace(range_start, caret_offset - range_start, symbol);
                        }

                        // backward
                        if (!cfg.IsSymbolImeEnabled())
                        {
                            range_start = caret_offset;
                        }
                    }
                }

                // pre select, post types accordingly.
                ime_data.offset_range.start = range_start;
                ime_data.offset_range.end = caret_offset;

                // The colorizer covers the pending range, DimGray on the dark theme and LightGray
                // otherwise. It is written into slot 1 of LineTransformers, which must already
                // exist, and replaces the previous colorizer there, so highlights do not pile up.
                var new_colorizer = new SimpleLineColorizer(range_start, caret_offset, is_dark_theme ? Brushes.DimGray : Brushes.LightGray, null);

                // replace
                text_editor.TextArea.TextView.LineTransformers[1] = new_colorizer;

            }


            // limit the word length
            int prev_len = Math.Min(30, range_start);
            int prev_start = range_start - prev_len;

            var prev_str = text_editor.Document.GetText(prev_start, prev_len);

            // Find a good start position 
            char[] ary_chars = new char[] { '\r', '\n' };
            // The context is cut after its last line break so it never reaches into an earlier
            // line, and prev_len follows the cut so that Selection.Start still points at the
            // input. For example, "ab\ncd" keeps "cd" with prev_len 2.
            int end_idx = prev_str.LastIndexOfAny(ary_chars);
            if (end_idx >= 0)
            {
                prev_len = prev_str.Length - end_idx - 1;
                prev_str = prev_str.Substring(end_idx + 1);
            }

            // combine str to do the final ime query
            // handle the previous word.
            ImeSession session = tab_data.ime_session;
            bool pinyin_merged = false;
            if (!session.IsEmpty())
            {
                // A non-empty session continues only if the context ends with its word_prefix; st
                // below 0 means the context is too short to hold the prefix. On a match, the input
                // replaces everything in session.pinyin after its first session.pos characters:
                // pos 3, pinyin "abcdef" and input "gh" give "abcgh". Otherwise the session is
                // cleared and restarted with the input alone.
                int len_pre = session.word_prefix.Length;
                int st = prev_str.Length - len_pre;


                bool equal_flag = false;
                if (st >= 0)
                {
                    string left_prefix = prev_str.Substring(st, len_pre);
                    equal_flag = session.word_prefix.Equals(left_prefix);
                }

                if (equal_flag)
                {
                    session.pinyin = string.Format("{1}{0}", word, session.pinyin.Substring(0, session.pos));

                    pinyin_merged = true;
                }
            }

            if (!pinyin_merged)
            {
                // no pinyin merge
                session.Clear();
                session.pinyin = word;
            }


            var text_piece = new TextPiece
            {
                Str = string.Format("{0}{1}", prev_str, word),
            };
            text_piece.Selection.Start = prev_len;
            text_piece.Selection.Length = word.Length;

            return text_piece;
        }

        /// <summary>
        /// Returns the text to use for a typed '.', '"' or '\'' that ends at sel_offset, or null to
        /// let the caller take the first candidate. Every other character, and sel_offset 0, give
        /// null. A '.' after a digit stays '.', unless the text in tab_data.new_deletion is '.'
        /// recorded at this same offset, in which case it becomes '。'. A '.' after anything else
        /// also gives null.
        /// </summary>
        static private string ImeHandleSpecialChar(char ch, int sel_offset, MainTabItem tab_data)
        {
            var text_editor = tab_data.text_editor;


            string symbol = null;

            if (!(sel_offset > 0 && (ch == '.' || ch == '"' || ch == '\'')))
                return symbol;

            // handle the decimal case. e.g. 3.14
            int last_offset = sel_offset - 1;
            // The offset last_offset-1 is the character before the typed one, since sel_offset
            // lies just after it. When there is no such character, last_ch is ' '.
            var last_str = last_offset > 0 ? text_editor.Document.GetText(last_offset - 1, 1) : null;
            char last_ch = string.IsNullOrEmpty(last_str) ? ' ' : last_str[0];

            char del_ch = string.IsNullOrEmpty(tab_data.new_deletion.Text) ? ' ' : tab_data.new_deletion.Text[0];
            bool is_same_delete_site = sel_offset == tab_data.new_deletion.Offset;
            if (ch == '.' && last_ch >= '0' && last_ch <= '9')
            {
                symbol = (del_ch == '.' && is_same_delete_site) ? "。" : ".";
            }
            else if (ch == '"' || ch == '\'')
            {
                bool is_double = (ch == '"');
                char left_ch = (ch == '"') ? '“' : '‘';
                char right_ch = (ch == '"') ? '”' : '’';
                string left = is_double ? "“" : "‘";
                string right = is_double ? "”" : "’";

                // For quotes, a curly quote of the same kind recorded in new_deletion at this
                // offset flips to its partner. Otherwise the nearest curly quote of that kind
                // within the 500 characters before the typed one decides: after an opening quote
                // the result closes, and after a closing quote or with none it opens. With “你好
                // before it, '"' becomes ”.
                if (del_ch == left_ch && is_same_delete_site)
                {
                    symbol = right;
                }
                else if (del_ch == right_ch && is_same_delete_site)
                {
                    symbol = left;
                }
                else
                {
                    // fetch left
                    char first = ' ';
                    int start = Math.Max(0, last_offset - 500);
                    var str = text_editor.Document.GetText(start, last_offset - start);
                    for (int i = str.Length - 1; i >= 0; --i)
                    {
                        char c = str[i];
                        if (c == left_ch || c == right_ch)
                        {
                            first = c;
                            break;
                        }
                    }

                    symbol = (first == left_ch) ? right : left;
                }
            }

            return symbol;
        }

        /// <summary>
        /// Returns the text to send, with offset and len marking the target inside it. The segment
        /// is empty when the selection exceeds 2048 characters or the caret line exceeds 8192. With
        /// no selection, the sentence under the caret is returned alone with offset 0 and len equal
        /// to its length. If no sentence covers the caret, the code falls through to the context
        /// path with an empty selection.
        /// </summary>
        static public Segment GetSegmentForWritingAssistant(TextEditor text_editor)
        {
            Segment seg = new Segment();
            seg.str = "";
            seg.offset = 0;
            seg.len = 0;

            // return empty string for long text
            if (text_editor.SelectionLength > 2048)
                return seg;

            if (text_editor.SelectionLength == 0)
            {
                // pick current line under caret
                var caret_pos = text_editor.TextArea.Caret.Location;
                var lines = text_editor.Document.Lines;

                if (caret_pos.Line > 0 && caret_pos.Line <= lines.Count && caret_pos.Column > 0)
                {
                    DocumentLine line = text_editor.Document.Lines[caret_pos.Line - 1];

                    // return empty string for long text
                    if (line.Length > 2048 * 4)
                        return seg;

                    string line_str = text_editor.Document.GetText(line.Offset, line.Length);

                    List<TextPosition> raw = StringUtil.SplitToSentences(line_str);
                    // Searching from the last sentence with an inclusive end means a caret on the
                    // boundary between two sentences picks the later one, and a caret just past
                    // the last sentence still picks that sentence.
                    for (int i = raw.Count - 1; i >= 0; i--)
                    {
                        TextPosition pos_info = raw[i];

                        if (caret_pos.Column - 1 >= pos_info.offset && caret_pos.Column - 1 <= pos_info.offset + pos_info.len)
                        {
                            seg.str = line_str.Substring(pos_info.offset, pos_info.len);
                            seg.offset = 0;
                            seg.len = seg.str.Length;
                            return seg;
                        }
                    }
                }
            }


            int sel_st = text_editor.SelectionStart;
            int sel_end = sel_st + text_editor.SelectionLength;

            int text_len = text_editor.Text.Length;

            // The context is 64 characters on each side of the selection, clamped to the document,
            // then trimmed at the first line break after the selection and the last one before it.
            // "ab\ncdXYef\ngh" with XY selected (5..7) gives "cdXYef" with offset 2 and len 2.
            int st = Math.Max(0, sel_st - 64);
            int ed = Math.Min(text_len, sel_end + 64);

            seg.str = text_editor.Document.GetText(st, ed - st);
            seg.offset = sel_st - st;
            seg.len = sel_end - sel_st;

            // trim
            char[] new_line_chars = "\r\n".ToCharArray();
            int pos = seg.str.IndexOfAny(new_line_chars, seg.offset + seg.len);
            if (pos >= seg.offset + seg.len)
            {
                seg.str = seg.str.Substring(0, pos);
            }

            if (seg.offset >= 0 && seg.offset < seg.str.Length)
            {
                // With no earlier break, LastIndexOfAny returns -1, which passes pos < offset and
                // makes Substring(0) keep the whole string.
                pos = seg.str.LastIndexOfAny(new_line_chars, seg.offset);
                if (pos < seg.offset)
                {
                    seg.str = seg.str.Substring(pos + 1);
                    seg.offset -= pos + 1;
                }
            }

            return seg;
        }

        /// <summary>
        /// Returns the trimmed selection when its length is between 1 and max_len-1 and it holds no
        /// line break after trimming, and null otherwise. Breaks at either end are trimmed away
        /// first, so they do not cause null.
        /// </summary>
        static public string GetTextForSearch(TextEditor text_editor, int max_len)
        {
            string str = null;

            int sz = text_editor.SelectionLength;
            if (sz > 0 && sz < max_len)
            {
                str = text_editor.SelectedText.Trim();

                if (str.IndexOfAny("\r\n".ToArray()) >= 0)
                    str = null;
            }

            return str;
        }

        /// <summary>
        /// Same length rule as GetTextForSearch, but line breaks inside the selection are kept.
        /// </summary>
        static public string GetTextForTranslation(TextEditor text_editor, int max_len)
        {
            string str = null;

            int sz = text_editor.SelectionLength;
            if (sz > 0 && sz < max_len)
            {
                str = text_editor.SelectedText.Trim();
            }

            return str;
        }

        static public WordCountStat GetWordCountStat(TextEditor text_editor, bool is_selected = false)
        {
            WordCountStat stat = new WordCountStat();

            string text = null;

            if (is_selected)
            {
                // get number of selected lines
                int sel_len = text_editor.SelectionLength;
                var sel = text_editor.TextArea.Selection;
                stat.LineCount = Math.Abs(sel.EndPosition.Line - sel.StartPosition.Line);

                // one lne is at least selected.
                if (sel_len > 0) stat.LineCount += 1;

                text = text_editor.SelectedText;
            }
            else
            {
                stat.LineCount = text_editor.Document.LineCount;
                text = text_editor.Text;
            }

            CalculateWordCountStat(stat, text);

            return stat;
        }

        /// <summary>
        /// CharCount counts every character except '\r' and '\n', and PureCharCount also leaves out
        /// whitespace. WordCount counts each non-whitespace character except one that continues a
        /// run of Latin letters or digits, so each CJK character and each punctuation mark is a
        /// word. "hi 你好, ok" gives CharCount 9, PureCharCount 7 and WordCount 5.
        /// </summary>
        static void CalculateWordCountStat(WordCountStat stat, string text)
        {
            stat.CharCount = 0;
            stat.PureCharCount = 0;
            stat.WordCount = 0;

            bool is_prev_alphabet = false;

            foreach (char ch in text)
            {
                // Remove "\r\n"
                bool char_count_flag = (ch != '\r' && ch != '\n');


                bool is_space = Char.IsWhiteSpace(ch);

                // It is a flag indictes an alphabet or digit
                bool cur_is_alphabet = false;

                if (char_count_flag)
                {
                    stat.CharCount += 1;

                    // Count pure char without any spaces
                    if (!is_space)
                    {
                        stat.PureCharCount += 1;

                        cur_is_alphabet = StringUtil.IsLatinLetterOrDigit(ch);

                        // Word is a sequence of alphabat/digit without space sperator,
                        // e.g. "hello world", "shared2user"
                        // In "hello world",there is space sperator, so it is matched twice
                        // In "shared2user", if there is not sperator, so it is matched as once. 
                        if (!(cur_is_alphabet && is_prev_alphabet))
                        {
                            stat.WordCount += 1;
                        }
                    }
                }


                // Whitespace and line breaks leave cur_is_alphabet false, so they end a run.
                is_prev_alphabet = cur_is_alphabet;

            }
        }

    }
}
