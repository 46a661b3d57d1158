/*
 * Shows a popup of suggested text items next to the caret of a tab's AvalonEdit TextEditor or WPF
 * RichTextBox, lets keys move a highlight across items and pages, and writes the chosen item into
 * the document. Setup finds a screen anchor and calls OpenAutoSuggestionBox, which places the
 * Popup and fills the first column through FillPopupContent. MoveToNextItem then rebuilds or
 * recolors the columns, and ApplySuggestion swaps the typed input for the highlighted item. These
 * methods share selected_index_, start_column_, column_count_ and first_is_perfect_, together with
 * page_idx in core_data_ and the open flags in elsario_data_. Initialize must run first, because
 * every field starts null.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

using System;
using System.Runtime.Caching;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Forms = System.Windows.Forms;
using System.Xaml;

namespace Effidit
{
    ///<summary>
    ///The class for showing the auto-suggestion popup and the suggested words in it
    ///</summary>
    public class AutoSuggestionWindow
    {
        private ConfigData main_config_ = null;
        private ColorTheme color_theme_ = null;
        /// <summary>
        /// Taken from main_config.ElsaRioConfig in Initialize rather than passed in separately.
        /// </summary>
        private ElsaRioConfiguration elsario_config_ = null;
        private ElsaRioData elsario_data_ = null;
        /// <summary>
        /// The list that paging, coloring and applying read (Items, page_capacity, page_idx). Setup
        /// and FillPopupContent display the data argument they are given instead, so the two should
        /// be the same object.
        /// </summary>
        private AutoSuggestionData core_data_ = null;
        /// <summary>
        /// Chooses TextEditor over RichTextBox in Setup and UpdateImeTextRange; it is assigned only
        /// here, so those methods take the TextEditor path.
        /// </summary>
        private bool use_avalon_edit_ = true;

        private Popup popup_ctrl_ = null;
        private DockPanel main_panel_ = null;
        private Border main_border_ = null;
        private Grid main_grid_ = null;
        private TextBlock page_ctrl_ = null;
        /// <summary>
        /// One list of TextBlocks per column, indexed by row within a page. Column i shows page
        /// start_column_ + i. Code indexes lists 0 to MaxColumnCount - 1, so at least 5 lists are
        /// needed.
        /// </summary>
        private List<List<TextBlock>> text_block_matrix_ = null;

        /// <summary>
        /// Row of the highlighted item within the current page; -1 means nothing is highlighted
        /// yet, and ApplySuggestion then treats it as row 0.
        /// </summary>
        private int selected_index_ = -1;
        /// <summary>
        /// Page shown in the leftmost column. column_count_ is how many columns are visible, and it
        /// grows past 1 only in pinyin mode.
        /// </summary>
        private int start_column_ = 0;
        private int column_count_ = 1;
        /// <summary>
        /// True when the first item's text is exactly as long as its source string; SetColors then
        /// gives that row the ImeForegroundEx brush under the English IME.
        /// </summary>
        private bool first_is_perfect_ = false;

        /// <summary>
        /// Fixed number of page columns the popup can show side by side; it bounds the
        /// text_block_matrix_ loops.
        /// </summary>
        public int MaxColumnCount { get { return 5; } }
        public int SelectedIndex { get { return selected_index_; } }
        public bool FirstIsPerfect { get { return first_is_perfect_; } }

        /// <summary>
        /// Stores the shared objects and controls that every other member later uses without null
        /// checks, and gives the page indicator a fixed opaque background.
        /// </summary>
        public void Initialize(ConfigData main_config,
                               ColorTheme color_theme,
                               ElsaRioData elsario_data,
                               AutoSuggestionData core_data,
                               Popup popup_ctrl,
                               DockPanel main_panel,
                               Border main_border,
                               Grid main_grid,
                               TextBlock page_ctrl,
                               List<List<TextBlock>> text_block_matrix) {

            this.main_config_ = main_config;
            this.color_theme_ = color_theme;
            this.elsario_config_ = main_config.ElsaRioConfig;
            this.elsario_data_ = elsario_data;
            this.core_data_ = core_data;
            this.popup_ctrl_ = popup_ctrl;
            this.main_panel_ = main_panel;
            this.main_border_ = main_border;
            this.main_grid_ = main_grid;
            this.page_ctrl_ = page_ctrl;
            this.text_block_matrix_ = text_block_matrix;
            this.page_ctrl_.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 255, 255));
        }

        /// <summary>
        /// Both flags are set together in OpenAutoSuggestionBox and cleared together in
        /// CloseAutoSuggestionBox.
        /// </summary>
        public bool IsShowingAutoSuggestion() {
            return elsario_data_.is_in_auto_suggestion && elsario_data_.is_showing_auto_suggestion;
        }
        public bool HasLineIndex() { return core_data_.has_line_index; }

        /// <summary>
        /// Does nothing when data has no items. Otherwise it computes pt at the bottom of the
        /// anchor line and pt2 at its top, in screen coordinates, so the popup can sit below the
        /// line or flip above it. The anchor is tried in this order: start of the Chinese IME
        /// range, then the selection by visual lines, then the selection by document positions,
        /// then the caret.
        /// </summary>
        public void Setup(MainTabItem current_tab, 
                          AutoSuggestionData data, 
                          Window main_window, 
                          SuggestionType type) {
            var ime_data = elsario_data_.ime;

            var parent_ctrl = use_avalon_edit_ ? (Control)current_tab.text_editor : (Control)current_tab.rtb;
            if (data.ItemCount() > 0) {
                Point pt = new Point();
                Point pt2 = new Point();

                if (use_avalon_edit_) {
                    TextEditor editor = current_tab.text_editor;
                    TextView text_view = editor.TextArea.TextView;
                    bool is_located = false;
                    bool is_zh_ime = elsario_data_.IsZhIme();
                    if (is_zh_ime) {
                        // Under the Chinese IME the anchor is the start of the raw input range, so
                        // the popup stays at the start of the composition as it grows.
                        int offset = ime_data.offset_range.start;
                        var visual_line_and_col = AvalonEditHelper.GetVisualLineAndCol(editor, offset, false);
                        if (visual_line_and_col != null) {
                            pt = visual_line_and_col.line.GetVisualPosition(visual_line_and_col.col, VisualYPosition.LineBottom);
                            pt2 = visual_line_and_col.line.GetVisualPosition(visual_line_and_col.col, VisualYPosition.LineTop);
                            is_located = true;
                        }
                    }

                    // With both selection ends on one visual row (same bottom Y), the anchor is
                    // the leftmost end. For example, columns 5 and 2 are swapped so column 2 is
                    // used. Across rows, the ends are ordered by Y and the lower end's line bottom
                    // becomes both pt and pt2.
                    if (!is_located && editor.SelectionLength > 0) {
                        VisualLineAndCol vlc1 = AvalonEditHelper.GetVisualLineAndCol(editor, editor.SelectionStart, false);
                        VisualLineAndCol vlc2 = AvalonEditHelper.GetVisualLineAndCol(editor, editor.SelectionStart + editor.SelectionLength, false);

                        if (vlc1 != null && vlc2 != null) {
                            var pt1 = vlc1.line.GetVisualPosition(vlc1.col, VisualYPosition.LineBottom);
                            var pt3 = vlc2.line.GetVisualPosition(vlc2.col, VisualYPosition.LineBottom);
                            if (pt1.Y == pt3.Y) {
                                if (vlc1.col > vlc2.col) {
                                    var tt = vlc1;
                                    vlc1 = vlc2;
                                    vlc2 = tt;
                                }
                                pt = vlc1.line.GetVisualPosition(vlc1.col, VisualYPosition.LineBottom);
                                pt2 = vlc1.line.GetVisualPosition(vlc1.col, VisualYPosition.LineTop);
                            }
                            else {
                                if (pt1.Y > pt3.Y) {
                                    var tt = vlc1;
                                    vlc1 = vlc2;
                                    vlc2 = tt;
                                }
                                pt = vlc2.line.GetVisualPosition(vlc2.col, VisualYPosition.LineBottom);
                                pt2 = pt;
                            }
                            is_located = true;
                        }
                    }

                    // Used when a visual line was not found. The ends are ordered by document line
                    // and column, and only a one-line selection is used as the anchor.
                    if (!is_located && editor.SelectionLength > 0) {
                        var sel_start = editor.TextArea.Selection.StartPosition;
                        var sel_end = editor.TextArea.Selection.EndPosition;
                        if (sel_start.Line > sel_end.Line ||
                            (sel_start.Line == sel_end.Line && sel_start.Column > sel_end.Column)) {
                            var tt = sel_start;
                            sel_start = sel_end;
                            sel_end = tt;
                        }
                        if (sel_start.Line == sel_end.Line) {
                            pt = text_view.GetVisualPosition(sel_start, VisualYPosition.LineBottom);
                            pt2 = text_view.GetVisualPosition(sel_start, VisualYPosition.LineTop);
                            is_located = true;
                        }
                    }

                    // Used when no IME range or usable selection located the anchor.
                    if (!is_located) {
                        var caret_pos = editor.TextArea.Caret.Position;
                        pt = text_view.GetVisualPosition(caret_pos, VisualYPosition.LineBottom);
                        pt2 = text_view.GetVisualPosition(caret_pos, VisualYPosition.LineTop);
                    }

                    // Visual positions are in document coordinates; subtracting ScrollOffset makes
                    // them relative to the TextView before converting to screen coordinates.
                    pt -= text_view.ScrollOffset;
                    pt = text_view.PointToScreen(pt);

                    pt2 -= text_view.ScrollOffset;
                    pt2 = text_view.PointToScreen(pt2);
                }
                else {
                    // Uses the right edge of the character after the caret, converted from the
                    // RichTextBox to the screen.
                    var rect = current_tab.rtb.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                    pt.X = rect.Right;
                    pt.Y = rect.Bottom;
                    pt = parent_ctrl.PointToScreen(pt);

                    pt2.X = rect.Right;
                    pt2.Y = rect.Top;
                    pt2 = parent_ctrl.PointToScreen(pt2);
                }

                // Set before opening because SetItemText, reached through FillPopupContent, reads
                // it to decide whether to bold and split the item text.
                elsario_data_.suggestion_type = type;

                OpenAutoSuggestionBox(parent_ctrl, main_window, pt, pt2, data);
                // Ceiling division: 23 items with page_capacity 9 gives (23 + 8) / 9 = 3, so
                // page_idx 0 shows "< 1/3 >".
                int page_num = (data.ItemCount() + data.page_capacity - 1) / data.page_capacity;
                page_ctrl_.Text = string.Format("< {0}/{1} >", 1 + data.page_idx, page_num);
            }
        }

        /// <summary>
        /// Puts at most 9 items of data into the first column, blanks its leftover rows, hides the
        /// other columns and resets selection and paging. Fonts are clamped: font_size 40 becomes
        /// 36 and 8 becomes 10, while the page indicator uses min(base, 12).
        /// </summary>
        private void FillPopupContent(AutoSuggestionData data, bool is_reverse) {
            var main_config = main_config_;
            int base_font_size = Math.Max(10, Math.Min(data.font_size, 36));
            int page_ind_font_size = Math.Min(base_font_size, 12);

            page_ctrl_.FontSize = page_ind_font_size;
            page_ctrl_.FontFamily = main_config.GetFontFamily();

            var text_block_row = text_block_matrix_[0];
            bool first_is_perfect = false;
            int item_count = data.ItemCount();
            int j = 0;
            // Fills only the first 9 items whatever page_capacity says. The first column must
            // therefore hold at least min(9, item count) TextBlocks.
            for (; j < Math.Min(9, item_count); ++j) {
                var item = j < item_count ? data.Items[j] : null;

                SetItemText(text_block_row[j], item, j);

                int source_len = item.source_str == null ? 0 : item.source_str.Length;
                // Compares lengths only. For example, source "hel" with text "hel" counts as
                // perfect, and the result is kept for later recoloring.
                if (j == 0 && item.text.Length == source_len) {
                    first_is_perfect = true;
                }

                text_block_row[j].FontFamily = main_config.GetFontFamily();
                text_block_row[j].FontSize = base_font_size;

                text_block_row[j].Visibility = Visibility.Visible;
            }
            first_is_perfect_ = first_is_perfect;
            // Leftover rows lose their text but keep their current Visibility.
            for (; j < text_block_row.Count; ++j) {
                text_block_row[j].Text = "";
            }

            // The hidden columns still get the current font so they match when MoveToNextItem
            // shows them.
            for (int i = 1; i < MaxColumnCount; ++i) {
                text_block_row = text_block_matrix_[i];
                foreach (var text_block in text_block_row) {
                    text_block.FontFamily = main_config.GetFontFamily();
                    text_block.FontSize = base_font_size;
                    text_block.Visibility = Visibility.Collapsed;
                }
            }

            // Reset so that the first forward move highlights item 0 on page 0 with a single
            // column.
            selected_index_ = -1;
            start_column_ = 0;
            column_count_ = 1;

            SetColors(first_is_perfect);
        }

        /// <summary>
        /// Builds the inlines of one row: an optional "n. " label, then the leading source part,
        /// the middle as a Run, then the suffix. Under pinyin or polishing the source and suffix
        /// lengths are 0, so the whole text is a normal-weight middle; otherwise the middle is
        /// bold. For example, text "running" with source "run" and suffix "ing" gives "run", a bold
        /// "n" and "ing".
        /// </summary>
        private void SetItemText(TextBlock text_block, 
                                 StdResponseItem item,
                                 int item_idx, 
                                 bool is_cur_column = true) {
            bool is_pinyin_input = elsario_data_.IsZhIme();
            bool is_polishing = elsario_data_.suggestion_type == SuggestionType.Polishing;

            bool colored_all = !is_pinyin_input && !is_polishing;

            string source_str = item.source_str;
            bool source_str_valid = item != null && !string.IsNullOrEmpty(source_str);
            bool suffix_str_valid = item != null && !string.IsNullOrEmpty(item.suffix_str);

            int source_len = source_str_valid &&
                             !is_pinyin_input &&
                             !is_polishing ? source_str.Length : 0;
            int suffix_len = suffix_str_valid &&
                             !is_pinyin_input &&
                             !is_polishing ? item.suffix_str.Length : 0;

            string text = item == null ? "" : item.text;
            // The source split is dropped when the source is longer than the text. The suffix
            // split is dropped when source and suffix together would cover the whole text.
            if(source_len > text.Length) {
                source_len = 0;
            }
            if(source_len + suffix_len >= text.Length) {
                suffix_len = 0;
            }

            // The suffix is split off only when the text really ends with it, ignoring case.
            if (suffix_len > 0) {
                string suffix_str = text.Substring(text.Length - suffix_len);
                if(!item.suffix_str.Equals(suffix_str, StringComparison.OrdinalIgnoreCase)) {
                    suffix_len = 0;
                }
            }
            text_block.Inlines.Clear();
            // The label is the 1-based row within the page, which matches the sel_idx - 1 that
            // ApplySuggestion uses. Only the current column gets labels.
            if(core_data_.has_line_index && is_cur_column) {
                text_block.Inlines.Add(string.Format("{0}. ", item_idx + 1));
            }

            if (source_len > 0) {
                string source_fm = text.Substring(0, source_len);
                text_block.Inlines.Add(source_fm);
            }
            string middle_str = text.Substring(source_len, text.Length - source_len - suffix_len);
            var font_weight = colored_all ? FontWeights.Bold : FontWeights.Normal;
            text_block.Inlines.Add(new Run(middle_str) { FontWeight = font_weight });

            if(suffix_len > 0) {
                string suffix_fm = text.Substring(text.Length - suffix_len);
                text_block.Inlines.Add(suffix_fm);
            }
        }

        /// <summary>
        /// Places the popup at pt relative to parent_control, fills it, and compares its height
        /// with the screen limit to decide whether to flip it above the line. Afterwards it marks
        /// the suggestion as shown and shown-and-in-progress, and fills the content again, which
        /// resets the selection state.
        /// </summary>
        private void OpenAutoSuggestionBox(Control parent_control,
                                           Window main_window,                                           
                                           Point pt,
                                           Point pt2,
                                           AutoSuggestionData data) {
            // Border thickness is added because main_panel_'s ActualHeight does not include the
            // surrounding border.
            double extra_height = main_border_.BorderThickness.Top + main_border_.BorderThickness.Bottom;

            var pt_loc = parent_control.PointFromScreen(pt);

            popup_ctrl_.PlacementTarget = parent_control;
            popup_ctrl_.HorizontalOffset = pt_loc.X;
            popup_ctrl_.VerticalOffset = pt_loc.Y;

            FillPopupContent(data, false);

            try {
                var main_window_helper = new WindowInteropHelper(main_window);
                // Bounds of the monitor that holds the main window, found through Windows Forms
                // from the window handle.
                var screen = Forms.Screen.FromHandle(main_window_helper.Handle);
                var main_window_area = screen.Bounds;
                int max_h = main_window_area.Top + main_window_area.Height * 9 / 10;
                double popup_h1 = main_panel_.ActualHeight + extra_height;
                // The popup is flipped above the caret line when its bottom would pass 90% of the
                // way down the screen, e.g. Top + 972 on a 1080-pixel screen. pt2 holds the line
                // top, so the popup ends just above the text.
                if (pt.Y + popup_h1 >= max_h) {
                    pt_loc = parent_control.PointFromScreen(pt2);
                    pt_loc.Y -= popup_h1;
                    popup_ctrl_.HorizontalOffset = pt_loc.X;
                    popup_ctrl_.VerticalOffset = pt_loc.Y;
                }

                popup_ctrl_.IsOpen = true;
                popup_ctrl_.Visibility = Visibility.Visible;
                page_ctrl_.Visibility = Visibility.Visible;                

                elsario_data_.is_in_auto_suggestion = true;
                elsario_data_.is_showing_auto_suggestion = true;

                // Height is measured again after opening, when layout has run on the new content.
                // If it differs from popup_h1 by more than 0.1 and the bottom still passes max_h,
                // the flip is redone with the new height.
                double popup_h2 = main_panel_.ActualHeight + extra_height;
                if (pt.Y + popup_h2 >= max_h && Math.Abs(popup_h1 - popup_h2) > 1E-1f) {
                    pt_loc = parent_control.PointFromScreen(pt2);
                    pt_loc.Y -= popup_h2;
                    popup_ctrl_.HorizontalOffset = pt_loc.X;
                    popup_ctrl_.VerticalOffset = pt_loc.Y;
                }
                FillPopupContent(data, false);
            }
            catch (Exception ex) {
            }
            AdjustPopupPosition();
        }
        private void AdjustPopupPosition() { }

        /// <summary>
        /// Closes the popup, clears both flags and sets the type back to Ime, so the next
        /// SetItemText formats for input rather than polishing.
        /// </summary>
        public void CloseAutoSuggestionBox() {
            try {
                popup_ctrl_.IsOpen = false;
                elsario_data_.is_in_auto_suggestion = false;
                elsario_data_.is_showing_auto_suggestion = false;
                elsario_data_.suggestion_type = SuggestionType.Ime;
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Moves the highlight one item or one page, forward or back, wrapping at the ends, and
        /// rebuilds the columns when the page changes. page_capacity is capped by the rows in
        /// column 0. For example, with 23 items and capacity 9 there are 3 pages, and a forward
        /// item move from item 22 gives (22 + 23 + 1) % 23 = 0, which is page 0.
        /// </summary>
        public void MoveToNextItem(bool is_forward, bool is_page_level) {
            if (core_data_.IsEmpty()) { return; }

            bool is_pinyin_input = elsario_data_.IsZhIme();

            var text_block_list = text_block_matrix_[0];
            int page_capacity = Math.Min(core_data_.page_capacity, text_block_list.Count);

            int old_page_idx = core_data_.page_idx;
            int item_num = core_data_.ItemCount();
            int page_num = (item_num + page_capacity - 1) / page_capacity;
            int sign = is_forward ? 1 : -1;

            // The first move after opening only selects item 0. A forward item move gets sign 0 so
            // that item 0 is not skipped, while page moves and backward moves still step.
            if (selected_index_ < 0) {
                selected_index_ = 0;
                if(!is_page_level && is_forward) { sign = 0; }
            }
            int sel_idx = selected_index_;
            int cur_col = core_data_.page_idx;
            int item_index = old_page_idx * page_capacity + sel_idx;

            if (is_page_level) {
                // Page moves wrap modulo the page count. For example, back from page 0 of 3 gives
                // (0 + 3 - 1) % 3 = 2. The row is kept but clamped: row 6 on page 2 is item 24,
                // which clamps to item 22.
                cur_col = (cur_col + page_num + sign) % page_num;
                item_index = Math.Min(item_num - 1, cur_col * page_capacity + sel_idx);
            }
            else {
                // Moving back from item 0 lands on the last row of the first page (min(23, 9) - 1
                // = 8), not on the last item.
                if (item_index == 0 && !is_forward) {
                    item_index = Math.Min(item_num, page_capacity) - 1;
                }
                else {
                    item_index = (item_index + item_num + sign) % item_num;           
                }
                cur_col = item_index / page_capacity;
            }
            
            // Pinyin mode shows up to 5 page columns and slides the window start_column_ to
            // start_column_ + 4 to keep cur_col inside it. For example, start 0 with cur_col 5
            // gives start 1. Other modes show only the current page.
            if (is_pinyin_input) {
                if (old_page_idx != cur_col) {
                    column_count_ = Math.Min(MaxColumnCount, page_num);
                    if (start_column_ + MaxColumnCount <= cur_col) {
                        start_column_ = cur_col - MaxColumnCount + 1;
                    }
                    else if (cur_col < start_column_) {
                        start_column_ = cur_col;
                    }
                }
            }
            else {
                start_column_ = cur_col;
            }

            // Column text is rebuilt only when the page changes; a move within the same page only
            // recolors and keeps the perfect-match flag.
            bool first_is_perfect = old_page_idx == cur_col && first_is_perfect_;
            if(old_page_idx != cur_col) {
                // Column i shows page start_column_ + i, and rows beyond the item count are
                // blanked. first_is_perfect is rechecked only against item 0, that is, when page 0
                // is among the visible columns.
                for(int i = 0; i < MaxColumnCount; ++i) {
                    text_block_list = text_block_matrix_[i];
                    bool is_visible = i < column_count_;
                    foreach (var text_block in text_block_list) {
                        text_block.Visibility = is_visible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    if (is_visible) {
                        bool is_cur_column = i + start_column_ == cur_col;
                        int base_idx = (i + start_column_) * page_capacity;
                        int j = 0;
                        for (; j < page_capacity; ++j) {
                            if(base_idx + j >= item_num) { break; }
                            StdResponseItem item = core_data_.Items[base_idx + j];
                            SetItemText(text_block_list[j], item, j, is_cur_column);
                            int source_len = item.source_str == null ? 0 : item.source_str.Length;
                            if (j == 0 && base_idx == 0 && item.text.Length == source_len) {
                                first_is_perfect = true;
                            }
                        }
                        for (; j < page_capacity; ++j) {
                            text_block_list[j].Text = "";
                        }
                    }                  
                }
            }

            // Commits the new page and turns the absolute index back into a row. For example, item
            // 22 with capacity 9 gives row 4.
            core_data_.page_idx = cur_col;
            selected_index_ = item_index % page_capacity;
            first_is_perfect_ = first_is_perfect;

            SetColors(first_is_perfect);

            page_ctrl_.Text = string.Format("< {0}/{1} >", 1 + cur_col, page_num);
        }

        /// <summary>
        /// Recolors every row of every column. Only the highlighted row of the current column gets
        /// ImeSelectedBackground, and all other rows get ImePopupBackground. ImeForegroundEx goes
        /// only to row 0 of the current column, and only under the English IME when
        /// first_is_perfect holds.
        /// </summary>
        private void SetColors(bool first_is_perfect = false) {
            bool is_en_ime = elsario_data_.IsEnIme();
            BrushTable brush_table = color_theme_.GetBrushTable(main_config_.Preferences.ui_theme);

            var popup_background_color = brush_table.ImePopupBackground;
            var selected_background_color = brush_table.ImeSelectedBackground;
            var selected_background_color_2 = brush_table.ImePopupBackground;
            var foreground_color = brush_table.ImeForeground;
            var foreground_color_2 = brush_table.ImeForegroundEx;

            for(int i = 0; i < MaxColumnCount; ++i) {
                var text_block_row = text_block_matrix_[i];
                bool is_cur_column = i + start_column_ == core_data_.page_idx;
                var bgd = is_cur_column ? selected_background_color_2 : popup_background_color;

                for (int j = 0; j < text_block_row.Count; ++j) {
                    var text_block = text_block_row[j];
                    bool is_perfect = is_en_ime && j == 0 && first_is_perfect;
                    text_block.Background = (selected_index_ == j && is_cur_column) ? selected_background_color : bgd;
                    text_block.Foreground = (is_perfect && is_cur_column) ? foreground_color_2 : foreground_color;
                }
            }
        }

        /// <summary>
        /// Records the current selection as the IME raw input range. The editor stores the
        /// selection start and end offsets. The RichTextBox stores an empty range at the selection
        /// start, moved to the line start when no text comes before it on that line.
        /// </summary>
        public void UpdateImeTextRange(MainTabItem current_tab) {
            var ime_data = elsario_data_.ime;
            if (use_avalon_edit_) {
                var editor = current_tab.text_editor;
                ime_data.offset_range.start = editor.SelectionStart;
                ime_data.offset_range.end = editor.SelectionStart + editor.SelectionLength;
            }
            else {
                var rtb = current_tab.rtb;
                ime_data.text_range.start = rtb.Selection.Start;
                var line_start = rtb.Selection.Start.GetLineStartPosition(0);
                if (line_start != null && new TextRange(line_start, rtb.Selection.Start).Text.Length == 0) {
                    ime_data.text_range.start = line_start;
                }
                ime_data.text_range.end = ime_data.text_range.start;

                RichTextBoxHelper.PointerToOffset(rtb, rtb.CaretPosition);
                RichTextBoxHelper.PointerToOffset(rtb, ime_data.text_range.start);
            }
        }

        /// <summary>
        /// Removes the pending raw input from the editor and moves the caret to its start. Both
        /// ends are first clamped to the document length, so a range left from longer text does not
        /// go past the end. Replacing LineTransformers[1] with an empty SimpleLineColorizer removes
        /// the input highlight, so at least two transformers must exist.
        /// </summary>
        public static void CancelImeRawInput(CloudImeData ime_data, TextEditor text_editor) {
            var offset_range = ime_data.offset_range;
            offset_range.start = Math.Min(offset_range.start, text_editor.Document.TextLength);
            offset_range.end = Math.Min(offset_range.end, text_editor.Document.TextLength);
            text_editor.Select(offset_range.start, 0);
            if (offset_range.start < offset_range.end) {
                text_editor.Document.Replace(offset_range.start, offset_range.Length(), "");
                ime_data.offset_range.end = offset_range.start;
                text_editor.TextArea.TextView.LineTransformers[1] = new SimpleLineColorizer(0, 0, null, null);
            }
        }
        /// <summary>
        /// Clears the highlight of the pending range, then deletes its text when it is non-empty
        /// and collapses the range to its start.
        /// </summary>
        public static void CancelImeRawInput(CloudImeData ime_data, RichTextBox rtb) {
            RichTextBoxHelper.SetBackgroundColor(rtb, ime_data.text_range, ime_data.config.default_background_color);
            if (ime_data.text_range.start.CompareTo(ime_data.text_range.end) < 0) {
                var text_range = new TextRange(ime_data.text_range.start, ime_data.text_range.end);
                text_range.Text = "";
                ime_data.text_range.end = ime_data.text_range.start;
            }
        }

        /// <summary>
        /// Starts a new empty raw input range at the caret and drops the highlight colorizer.
        /// </summary>
        public static void ApplyImeRawInput(CloudImeData ime_data, TextEditor text_editor) {
            ime_data.offset_range.start = text_editor.CaretOffset;
            ime_data.offset_range.end = ime_data.offset_range.start;
            text_editor.TextArea.TextView.LineTransformers[1] = new SimpleLineColorizer(0, 0, null, null);
        }
        /// <summary>
        /// Clears the old range's highlight before starting an empty range at the caret.
        /// </summary>
        public static void ApplyImeRawInput(CloudImeData ime_data, RichTextBox rtb) {
            RichTextBoxHelper.SetBackgroundColor(rtb, ime_data.text_range, ime_data.config.default_background_color);
            ime_data.text_range.start = rtb.CaretPosition;
            ime_data.text_range.end = ime_data.text_range.start;
        }

        /// <summary>
        /// Writes the chosen item into the editor and returns true when only part of it was
        /// committed. A positive sel_idx is a 1-based row; otherwise the highlighted row is used,
        /// or row 0. For example, capacity 9, page 1 and sel_idx 3 give index 9 + 2 = 11. When the
        /// index is past the items, nothing changes and false is returned.
        /// </summary>
        public bool ApplySuggestion(int sel_idx, MainTabItem current_tab) {
            var ime_data = elsario_data_.ime;
            bool ime_selected_with_partial_text = false;

            var editor = current_tab.text_editor;

            var core_data = core_data_;

            int item_cnt = core_data.ItemCount();
            int page_cap = core_data.page_capacity;
            int pos = sel_idx > 0 ? sel_idx - 1 : Math.Max(0, selected_index_);
            int index = page_cap * core_data.page_idx + pos;
            if (index < item_cnt) {
                var item = core_data.Items[index];

                string src = item.InputStr;
                int src_len = src == null ? 0 : src.Length;

                int suffix_len = item.suffix_str == null ? 0 : item.suffix_str.Length;
                // The inserted text is ext_str when present, else text, with the trailing
                // suffix_str removed when it really ends with it. For example, "running" with
                // suffix "ing" becomes "runn".
                string dst = string.IsNullOrEmpty(item.ext_str) ? item.text : item.ext_str;
                if (suffix_len > 0 && suffix_len < dst.Length) {
                    string suffix = dst.Substring(dst.Length - suffix_len);
                    if (item.suffix_str.Equals(suffix, StringComparison.OrdinalIgnoreCase)) {
                        dst = dst.Substring(0, dst.Length - suffix_len);
                    }
                }

                var ime_session = current_tab.ime_session;
                bool is_pinyin_input = elsario_data_.IsZhIme();
                // When the item has no pinyin suffix, the pinyin consumed so far is learned as
                // mapping to word_prefix plus dst if that output has at most 8 characters, and the
                // session is then cleared. Otherwise the session keeps the consumed pinyin,
                // advances pos and appends the committed part of ext_str. For example, ext_str
                // length 4 with suffix length 1 appends 3 characters.
                if(is_pinyin_input && elsario_data_.ime.adjustment_data != null && dst.Length > 0) {
                    string suffix = item.ImePinyinSuffix();
                    if (string.IsNullOrEmpty(suffix)) {
                        string input = string.Format("{1}{0}", item.InputStr, ime_session.pinyin.Substring(0, ime_session.pos));
                        string output = string.Format("{0}{1}", ime_session.word_prefix, dst);
                        if(output.Length <= 8) {
                            bool is_preferred = index == 0 && !item.is_adjusted && string.IsNullOrEmpty(ime_session.word_prefix);
                            bool is_suc = elsario_data_.ime.adjustment_data.Add(input, output, is_preferred);
                            if (is_suc && elsario_data_.message_queue != null) {
                                int data_num = elsario_data_.ime.adjustment_data.Size(false);
                                // Posts a size message at every tenth stored entry, that is, at
                                // sizes 10, 20 and so on.
                                if((data_num % 10) == 0) {
                                    string msg = string.Format("ime_adjustment_data size: {0}", data_num);
                                    elsario_data_.message_queue.Add(msg);
                                }
                            }
                        }
                        ime_session.Clear();
                    }
                    else {
                        int delta = item.ext_str.Length - suffix.Length;
                        string tt = ime_session.pinyin.Substring(0, ime_session.pos);
                        ime_session.pinyin = string.Format("{0}{1}", tt, item.InputStr);
                        ime_session.pos += item.InputStr.Length - suffix.Length;
                        ime_session.word_prefix = string.Format("{0}{1}", ime_session.word_prefix, item.ext_str.Substring(0, delta));
                    }
                }

                // Without an input string, dst is inserted at the caret. Otherwise it replaces the
                // src_len characters that end at the selection end; for example, end 15 and length
                // 4 replaces offsets 11 to 15. Nothing is replaced when fewer characters precede
                // that end.
                if (src_len <= 0) {
                    editor.Document.Insert(editor.CaretOffset, dst);
                }
                else {
                    int top = editor.SelectionStart + editor.SelectionLength;
                    if (top >= src_len) {
                        editor.Document.Replace(top - src_len, src_len, dst);
                    }
                }
                ime_data.offset_range.end = editor.CaretOffset;

                // When dst is longer than item.text, the range start moves past item.text so the
                // rest stays pending as raw input. Otherwise the range collapses at the caret.
                bool is_partial_select = false;
                if (item.text.Length < dst.Length) {
                    ime_data.offset_range.start += item.text.Length;
                    is_partial_select = true;
                }
                else {
                    ime_data.offset_range.start = ime_data.offset_range.end;
                }
                editor.TextArea.TextView.LineTransformers[1] = new SimpleLineColorizer(0, 0, null, null);
                ime_selected_with_partial_text = is_partial_select;
            }

            return ime_selected_with_partial_text;
        }
        /// <summary>
        /// Same selection and text rules as the editor overload, but with no pinyin session. The
        /// input is deleted backwards from the caret within its run, dst is inserted, and the caret
        /// moves to dst's end from the selection start. A partial commit highlights the remaining
        /// range with ime_text_background_color.
        /// </summary>
        public bool ApplySuggestion(int sel_idx, RichTextBox rtb) {
            var ime_data = elsario_data_.ime;
            bool ime_selected_with_partial_text = false;

            var core_data = core_data_;

            int item_cnt = core_data.ItemCount();
            int page_cap = core_data.page_capacity;
            int pos = sel_idx > 0 ? sel_idx - 1 : Math.Max(0, selected_index_);
            int index = page_cap * core_data.page_idx + pos;
            if (index < item_cnt) {
                if(ime_data.text_range.start.CompareTo(ime_data.text_range.end) < 0) {
                    RichTextBoxHelper.SetBackgroundColor(rtb, ime_data.text_range, ime_data.config.default_background_color);
                }

                var item = core_data.Items[index];

                string src = item.InputStr;
                int src_len = src == null ? 0 : src.Length;

                int suffix_len = item.suffix_str == null ? 0 : item.suffix_str.Length;
                string dst = string.IsNullOrEmpty(item.ext_str) ? item.text : item.ext_str;
                // As in the editor version, the suffix is cut only when the text ends with it.
                if (suffix_len > 0 && suffix_len < dst.Length && dst.EndsWith(item.suffix_str, StringComparison.OrdinalIgnoreCase)) {
                    dst = dst.Substring(0, dst.Length - suffix_len);
                }
                if (src_len <= 0) {
                    rtb.CaretPosition.InsertTextInRun(dst);
                }
                else {
                    try {
                        rtb.CaretPosition.DeleteTextInRun(-src_len);
                        var begin_pos = rtb.Selection.Start;
                        
                        rtb.CaretPosition.InsertTextInRun(dst);

                        var end_pos = begin_pos.GetPositionAtOffset(dst.Length);
                        if(end_pos != null) {
                            rtb.CaretPosition = end_pos;
                        }
                    }
                    catch (Exception ex) {

                    }
                }

                ime_data.text_range.end = rtb.CaretPosition;

                bool is_partial_select = false;
                if (item.text.Length < dst.Length) {
                    ime_data.text_range.start = RichTextBoxHelper.GetTextPointAt(ime_data.text_range.start, item.text.Length);
                    RichTextBoxHelper.SetBackgroundColor(rtb, ime_data.text_range, ime_data.config.ime_text_background_color);
                    is_partial_select = true;
                }
                else {
                    ime_data.text_range.start = rtb.CaretPosition;
                }
                ime_selected_with_partial_text = is_partial_select;
            }

            return ime_selected_with_partial_text;
        }
    }
}
