/*
 * Turns per-sentence grammar and spelling results into error marks in the editor. Results are
 * stored in TextErrorTable keyed by a hash of each sentence's text, so the same sentence anywhere
 * in the document reuses one result. BuildLineDict walks the document line by line, splits each
 * line into sentences, looks them up in that table, drops ignored errors and those covered by the
 * user word table, and converts sentence offsets to line offsets. BuildErrorList groups those hits
 * and ShowErrors installs a colorizer that draws them. BuildErrorCheckingRequest gathers batches
 * of unchecked sentences, and the string builders produce the localized suggestion text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;


namespace Effidit
{
    /// <summary>
    /// One error found in a sentence: pos holds its offsets within that sentence, types holds type
    /// codes with the action at the ActionId index, and target_list holds the suggested texts.
    /// </summary>
    public class ErrorItem
    {
        public TextPosition pos;
        public List<ErrorTarget> target_list;  // partially for backward compatibility
        public List<int> types;
        public float score;

        // added in 0.3
        public string description_zh;
        public string description_en;

        public int GetActionType()
        {
            // With fewer than two type codes there is no action slot, so the item is treated as a
            // deletion.
            if ((types == null ? 0 : types.Count) < 2)
            {
                return (int)ErrorActionType.DeleteAction;
            }
            return types[(int)ErrorItemTypeIndex.ActionId];
        }

        public string GetTargetString()
        {
            // Only the first target is used as the suggestion; the result is null when there are
            // none.
            if ((target_list == null ? 0 : target_list.Count) <= 0)
            {
                return null;
            }
            return target_list[0].str;
        }

        public static bool BeSame(ErrorItem item1, ErrorItem item2)
        {
            // Two nulls are equal and one null is not. Otherwise position, every target in order
            // and every type code in order must match. When neither item has targets, the method
            // returns true right after the position check without comparing types.
            if (item1 == null | item2 == null) return item1 == item2;

            // The do/while(false) lets any failed check break out to the shared false return.
            do
            {
                if (!TextPosition.BeSame(item1.pos, item2.pos)) break;

                int cnt1 = item1.target_list == null ? 0 : item1.target_list.Count;
                int cnt2 = item2.target_list == null ? 0 : item2.target_list.Count;
                if (cnt1 != cnt2)
                {
                    break;
                }

                if (cnt1 == 0)
                {
                    return cnt1 == cnt2;
                }

                for (int k = 0; k < cnt1; ++k)
                {
                    if (!ErrorTarget.BeSame(item1.target_list[k], item2.target_list[k])) return false;
                }

                cnt1 = item1.types == null ? 0 : item1.types.Count;
                cnt2 = item2.types == null ? 0 : item2.types.Count;
                if (cnt1 != cnt2)
                {
                    break;
                }

                if (cnt1 == 0)
                {
                    return cnt1 == cnt2;
                }
                for (int k = 0; k < cnt1; ++k)
                {
                    if (item1.types[k] != item2.types[k]) return false;
                }
                return true;

            } while (false);
            return false;
        }
    }


    /// <summary>
    /// A sentence's text kept with its errors; error_list is null when the sentence was checked and
    /// had none.
    /// </summary>
    public class SentenceErrorRes
    {
        public string text;
        public List<ErrorItem> error_list;
    }

    /// <summary>
    /// Cache of results per sentence, keyed by StringUtil.TextKey of the sentence text; rendering
    /// and request building both look sentences up by that same key.
    /// </summary>
    public class TextErrorTable
    {
        public TextErrorTable()
        {
            sentence_dict_ = new Dictionary<ulong, SentenceErrorRes>();
        }

        public void Clear()
        {
            if (sentence_dict_ != null)
            {
                sentence_dict_.Clear();
            }
        }

        public int Size()
        {
            return sentence_dict_.Count();
        }

        public SentenceErrorRes Find(ulong key)
        {
            SentenceErrorRes val;
            if (sentence_dict_.TryGetValue(key, out val))
            {
                return val;
            }
            return null;
        }

        public void Add(string sentence_text, List<ErrorItem> error_list)
        {
            SentenceErrorRes val = new SentenceErrorRes();
            val.text = sentence_text;
            val.error_list = error_list;

            ulong key = StringUtil.TextKey(sentence_text);
            // A repeated sentence replaces its earlier entry, so the latest result wins.
            if (sentence_dict_.ContainsKey(key))
            {
                sentence_dict_[key] = val;
            }
            else
            {
                sentence_dict_.Add(key, val);
            }
        }

        /// <summary>
        /// Pairs each sent text with the response row at the same index, so the response must keep
        /// request order. Returns -1 without storing anything when either argument is null or the
        /// counts differ; otherwise it returns the total errors stored, e.g. rows with 2, 0 and 1
        /// errors return 3. Rows without errors are still stored with a null list, so later
        /// requests treat them as already checked.
        /// </summary>
        public int Add(List<string> text_list, ErrorCorrectionResponse response)
        {
            if (text_list == null || response == null || text_list.Count != response.item_list.Count)
            {
                return -1;
            }
            int res_error_count = 0;
            for (int k = 0; k < text_list.Count; ++k)
            {
                var response_line = response.item_list[k];
                var error_data = BuildSentenceErrorData(response_line);
                res_error_count += error_data == null ? 0 : error_data.Count;
                this.Add(text_list[k], error_data);
            }
            return res_error_count;
        }

        /// <summary>
        /// Returns null for a null or empty row. pos and types are assigned from the response item
        /// directly, while target_list gets a new list filled with the response's targets.
        /// </summary>
        public List<ErrorItem> BuildSentenceErrorData(List<ErrorCorrectionResponseItem> src_item_list)
        {
            if (src_item_list == null || src_item_list.Count <= 0)
            {
                return null;
            }
            var out_item_list = new List<ErrorItem>();
            foreach (var item in src_item_list)
            {
                var error_item = new ErrorItem();
                error_item.pos = item.source;
                error_item.score = item.score;
                error_item.types = item.types;
                if (item.target_list != null)
                {
                    error_item.target_list = new List<ErrorTarget>();
                    foreach (var target in item.target_list)
                    {
                        error_item.target_list.Add(target);
                    }
                }
                error_item.description_zh = item.description_zh;
                error_item.description_en = item.description_en;
                out_item_list.Add(error_item);
            }
            return out_item_list;
        }

        private Dictionary<ulong, SentenceErrorRes> sentence_dict_;
    }


    /// <summary>
    /// One error placed in the document: pos is relative to the line start, text is the containing
    /// sentence, text_key is that sentence's hash, and local_idx is the hit's index in its line's
    /// list.
    /// </summary>
    public class ErrorItemHit
    {
        public ErrorItem item;
        public string text;
        public ulong text_key;  // hash key
        public OffsetRange pos;
        public int local_idx;  // local index

        public static bool BeSame(ErrorItemHit hit1, ErrorItemHit hit2)
        {
            // Compares the error, the position, the sentence key and the index; two null hits are
            // equal.
            if (hit1 == null | hit2 == null) return hit1 == hit2;

            bool is_same_item = ErrorItem.BeSame(hit1.item, hit2.item);
            bool is_same_pos = OffsetRange.BeSame(hit1.pos, hit2.pos);
            return (is_same_item && is_same_pos && hit1.text_key == hit2.text_key && hit1.local_idx == hit2.local_idx);
        }
    }

    /// <summary>
    /// A display group of one or more adjacent hits on one line, with pos covering all of them and
    /// error_type the smallest type code among them.
    /// </summary>
    public class RefinedErrorItem
    {
        public static bool BeSame(RefinedErrorItem item1, RefinedErrorItem item2)
        {
            if (item1 == null || item2 == null) return item1 == item2;

            do
            {
                if (item1.line_id != item2.line_id || item1.error_type != item2.error_type
                    || !OffsetRange.BeSame(item1.pos, item2.pos)) break;

                // Sub-items are compared in order, so the same hits in a different order are not
                // equal.
                int cnt = item1.sub_items.Count;
                if (cnt != item2.sub_items.Count)
                {
                    break;
                }
                for (int k = 0; k < cnt; ++k)
                {
                    if (!ErrorItemHit.BeSame(item1.sub_items[k], item2.sub_items[k])) return false;
                }
                return true;
            } while (false);
            return false;
        }

        public int line_id;
        public OffsetRange pos;
        public int error_type;
        public List<ErrorItemHit> sub_items = new List<ErrorItemHit>();
    }

    public class ErrorCorrection
    {
        /// <summary>
        /// Replaces the text view's first line transformer, so the view must already have one.
        /// Spelling errors get a red underline and grammar errors dark goldenrod; the returned
        /// colorizer is the one now installed.
        /// </summary>
        public static ExtLineColorizer ShowErrors(TextEditor text_editor, Dictionary<int, List<ErrorItemHit>> line_dict, bool is_dark_theme)
        {
            SolidColorBrush typo_underline_brush = System.Windows.Media.Brushes.Red;
            SolidColorBrush grammar_underline_brush = System.Windows.Media.Brushes.DarkGoldenrod;
            var line_colorizer = new ExtLineColorizer(line_dict, typo_underline_brush, null, grammar_underline_brush, null, 0);
            text_editor.TextArea.TextView.LineTransformers[0] = line_colorizer;
            return line_colorizer;
        }

        public static List<RefinedErrorItem> BuildErrorList(TextEditor text_editor, TextErrorTable err_table, ErrorIgnoreTable error_ignore_table, ManagedWordTable word_dict)
        {
            Dictionary<int, List<ErrorItemHit>> line_dict = null;
            line_dict = BuildLineDict(text_editor, err_table, error_ignore_table, word_dict);

            var error_list = new List<RefinedErrorItem>();
            foreach (int line_id in line_dict.Keys)
            {
                RefinedErrorItem rf_item = null;
                var err_item_list = line_dict[line_id];
                for (int k = 0; k < err_item_list.Count; ++k)
                {
                    ErrorItemHit hit = err_item_list[k];
                    if (hit.item.types == null || hit.item.types.Count <= 0)
                    {
                        continue;
                    }

                    // The first type code is the category used for grouping; hits without codes
                    // were skipped just above.
                    int err_type = hit.item.types[0];
                    // A hit merges into the previous group only when that group spans at most one
                    // character and ends exactly where the hit starts. For example, a group at
                    // [3,4) followed by a hit at [4,6) becomes [3,6) with the smaller type code;
                    // being three long, it takes no hit at [6,7), which starts a new group.
                    // rf_item is reset for each line, so groups never span lines.
                    if (rf_item != null && rf_item.pos.Length() <= 1 && rf_item.pos.end == hit.pos.start)
                    {
                        rf_item.error_type = Math.Min(rf_item.error_type, err_type);
                        rf_item.pos.end = hit.pos.end;
                        rf_item.sub_items.Add(hit);
                    }
                    else
                    {
                        RefinedErrorItem new_item = new RefinedErrorItem();
                        new_item.line_id = line_id;
                        new_item.error_type = err_type;
                        new_item.pos = new OffsetRange(hit.pos);
                        new_item.sub_items.Add(hit);

                        error_list.Add(new_item);

                        rf_item = new_item;
                    }
                }
            }

            return error_list;
        }

        /// <summary>
        /// Keys are AvalonEdit line numbers, and a line appears only if at least one error on it
        /// survives filtering; each hit's pos is relative to the line start.
        /// </summary>
        public static Dictionary<int, List<ErrorItemHit>> BuildLineDict(TextEditor text_editor, TextErrorTable err_table, ErrorIgnoreTable error_ignore_table, ManagedWordTable word_dict)
        {
            Dictionary<int, List<ErrorItemHit>> line_dict = new Dictionary<int, List<ErrorItemHit>>();

            IList<DocumentLine> doc_lines = text_editor.Document.Lines;

            // One ignore key object is refilled for each error before its lookup.
            var error_ignore_item = new ErrorIgnoreItem();

            for (int k = 0; k < doc_lines.Count; k++)
            {
                var cur_line = doc_lines[k];
                List<ErrorItemHit> hit_list = new List<ErrorItemHit>();
                string cur_text = text_editor.Document.GetText(cur_line.Offset, cur_line.Length);
                // Sentences are split and hashed with the same StringUtil calls as in
                // BuildErrorCheckingRequest, so the keys match those stored in the table.
                var sentence_pos_list = StringUtil.SplitToSentences(cur_text);
                foreach (var sentence_pos in sentence_pos_list)
                {
                    string sentence = cur_text.Substring(sentence_pos.offset, sentence_pos.len);

                    // Lowercased copy used only for the word-table check; the hash below is taken
                    // from the original text.
                    string match_str = sentence.ToLower();

                    ulong hash_code = StringUtil.TextKey(sentence);
                    SentenceErrorRes err_res = err_table.Find(hash_code);
                    if (err_res != null && err_res.error_list != null && err_res.error_list.Count > 0)
                    {
                        foreach (var err_item in err_res.error_list)
                        {
                            // ignore error if it has been ignored
                            error_ignore_item.offset = err_item.pos.offset;
                            error_ignore_item.len = err_item.pos.len;
                            error_ignore_item.type = err_item.GetActionType();
                            error_ignore_item.target = null;
                            // Only replace and insert actions carry a target in the ignore key;
                            // any other action is matched by offset, length and type alone.
                            if (error_ignore_item.type == (int)ErrorActionType.ReplaceAction || error_ignore_item.type == (int)ErrorActionType.InsertAction)
                            {
                                error_ignore_item.target = err_item.GetTargetString();
                            }
                            bool is_ignored = error_ignore_table.Find(hash_code, error_ignore_item);
                            // The word table is consulted only for errors not already ignored, and
                            // only when it has entries.
                            if (!is_ignored && word_dict != null && word_dict.Size() > 0)
                            {
                                is_ignored = IsInWordDict(word_dict, match_str, err_item);
                            }
                            if (!is_ignored)
                            {
                                OffsetRange pos = new OffsetRange(0, 0);
                                // Sentence offsets are shifted to line offsets, e.g. a sentence
                                // starting at 10 with an error at offset 2 and length 3 gives
                                // [12,15).
                                pos.start = sentence_pos.offset + err_item.pos.offset;
                                pos.end = pos.start + err_item.pos.len;

                                ErrorItemHit err_hit = new ErrorItemHit();
                                err_hit.text = sentence;
                                err_hit.text_key = hash_code;
                                err_hit.item = err_item;
                                err_hit.pos = pos;
                                // Index among the hits kept so far on this line, so filtered
                                // errors leave no gaps.
                                err_hit.local_idx = hit_list.Count;

                                hit_list.Add(err_hit);
                            }
                        }
                    }
                }
                if (hit_list.Count > 0)
                {
                    line_dict.Add(cur_line.LineNumber, hit_list);
                }
            }

            return line_dict;
        }

        /// <summary>
        /// True when some phrase around the error is in the user's word table, which suppresses the
        /// error.
        /// </summary>
        private static bool IsInWordDict(ManagedWordTable word_dict, string sentence_str, ErrorItem error)
        {
            // A replacement whose first target equals the source text is never suppressed by the
            // word table.
            if (error.GetActionType() == (int)ErrorActionType.ReplaceAction && error.target_list != null && error.target_list.Count > 0 && string.Compare(error.pos.str, error.target_list[0].str) == 0)
            {
                // only report the result when detect phrase
                return false;
            }
            bool res = false;
            int err_src_off = error.pos.offset;
            int err_src_end_off = error.pos.offset + error.pos.len;
            // Candidate starts come from StringUtil.PrevTokens before the error and candidate ends
            // from NextTokens after it; inserting the error's own start and end at the front makes
            // the bare error span the first phrase tried.
            List<int> prev_list = StringUtil.PrevTokens(sentence_str, err_src_off - 1, 7, 64);
            List<int> next_list = StringUtil.NextTokens(sentence_str, err_src_end_off, 7, 64);
            prev_list.Insert(0, err_src_off);
            next_list.Insert(0, err_src_end_off);
            // Every start is paired with every end and the first match returns true; three starts
            // and four ends mean up to twelve lookups.
            for (int i = 0; i < prev_list.Count; ++i)
            {
                int start_pos = prev_list[i];
                for (int j = 0; j < next_list.Count; ++j)
                {
                    int end_pos = next_list[j];
                    string phrase_str = sentence_str.Substring(start_pos, end_pos - start_pos);
                    var node = word_dict.Find(phrase_str);
                    if (node != null)
                    {
                        return true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Resumes at error_data.line_to_process and takes whole lines until at least 20 texts are
        /// collected or the document ends; a line is never split, so a batch can exceed 20.
        /// Sentences in completed_sentence_map are skipped, and those already in error_table are
        /// not resent though their keys are still added, so key_list can be longer than text_list.
        /// request.id ends as the index of the next line to process, and repeated calls advance
        /// through the document.
        /// </summary>
        public static StdTaskRequest BuildErrorCheckingRequest(MainTabItem tab_data, ErrorDetectionData error_data)
        {
            var file_data = tab_data.file_data;
            TextEditor text_editor = tab_data.text_editor;
            IList<DocumentLine> doc_lines = text_editor.Document.Lines;
            int total_lines = doc_lines == null ? 0 : doc_lines.Count;

            StdTaskRequest request = new StdTaskRequest();
            request.fn = "error_correction";
            request.tab_sid = file_data.internal_name;
            request.text_list = new List<string>();
            request.key_list = new List<ulong>();

            while (error_data.line_to_process < total_lines && request.text_list.Count < 20)
            {
                int num = error_data.line_to_process;

                DocumentLine cur_line = doc_lines[num];

                string cur_text = text_editor.Document.GetText(cur_line.Offset, cur_line.Length);

                foreach (var sentence_pos in StringUtil.SplitToSentences(cur_text))
                {
                    // Empty sentences are neither sent nor keyed.
                    if (sentence_pos.len <= 0) continue;
                    string sentence = cur_text.Substring(sentence_pos.offset, sentence_pos.len);
                    ulong hash_code = StringUtil.TextKey(sentence);
                    if (!error_data.completed_sentence_map.ContainsKey(hash_code))
                    {
                        if (error_data.error_table.Find(hash_code) == null)
                        {
                            request.text_list.Add(sentence);
                        }
                        request.key_list.Add(hash_code);
                    }
                }

                error_data.line_to_process += 1;
                request.id = error_data.line_to_process;
            }

            return request;

        }

        /// <summary>
        /// line_text must be the line that the hit's line-relative pos refers to. The action is
        /// derived as in GetActionType, and only the first target is shown.
        /// </summary>
        public static string BuildErrorHtmlString(string line_text, ErrorItemHit error_hit, int error_type, bool is_en)
        {
            int cnt = error_hit.item.types == null ? 0 : error_hit.item.types.Count;
            int action_type = cnt >= 2 ? error_hit.item.types[(int)ErrorItemTypeIndex.ActionId] : (int)ErrorActionType.DeleteAction;
            string font_start = "";
            string font_end = "";

            string src_str = line_text.Substring(error_hit.pos.start, error_hit.pos.Length());
            string tgt_str = error_hit.item.target_list == null || error_hit.item.target_list.Count <= 0 ? null : error_hit.item.target_list[0].str;
            return BuildErrorHtmlString(action_type, src_str, tgt_str, is_en, font_start, font_end);
        }

        /// <summary>
        /// An ignore entry's offsets are relative to its sentence, so sentence_text must be that
        /// sentence.
        /// </summary>
        public static string BuildErrorHtmlString(string sentence_text, ErrorIgnoreItem item, bool is_en)
        {
            int action_type = item.type;
            string font_start = "";
            string font_end = "";

            string src_str = sentence_text.Substring(item.offset, item.len);
            string tgt_str = item.target;
            return BuildErrorHtmlString(action_type, src_str, tgt_str, is_en, font_start, font_end);
        }


        /// <summary>
        /// Builds English or Chinese suggestion text. font_start and font_end wrap the highlighted
        /// text ({0}{2}{1}) and are inserted without encoding, so they may carry markup, while
        /// source and target are HTML-encoded. A null target becomes empty, and any action other
        /// than replace or insert is described as a deletion.
        /// </summary>
        public static string BuildErrorHtmlString(int action_type, string source_str, string target_str, bool is_en, string font_start, string font_end)
        {
            StringBuilder str_bld = new StringBuilder();
            if (action_type == (int)ErrorActionType.ReplaceAction)
            {
                target_str = target_str == null ? "" : target_str;
                if (is_en)
                {
                    str_bld.AppendFormat("Replace \"{0}{2}{1}\" with \"{3}\"", font_start, font_end, HttpUtility.HtmlEncode(source_str), HttpUtility.HtmlEncode(target_str));
                }
                else
                {
                    str_bld.AppendFormat("\"{0}{2}{1}\"替换为\"{3}\"", font_start, font_end, HttpUtility.HtmlEncode(source_str), HttpUtility.HtmlEncode(target_str));
                }
            }
            else if (action_type == (int)ErrorActionType.InsertAction)
            {
                target_str = target_str == null ? "" : target_str;
                if (is_en)
                {
                    // In English the target is the highlighted text placed before the source, e.g.
                    // target "the" and source "cat" give Insert "the" before "cat".
                    str_bld.AppendFormat("Insert \"{0}{2}{1}\" before \"{3}\"", font_start, font_end, HttpUtility.HtmlEncode(target_str), HttpUtility.HtmlEncode(source_str));
                }
                else
                {
                    str_bld.AppendFormat("在\"{0}{2}{1}\"之前插入\"{3}\"", font_start, font_end, HttpUtility.HtmlEncode(source_str), HttpUtility.HtmlEncode(target_str));
                }
            }
            else
            {
                if (is_en)
                {
                    str_bld.AppendFormat("Delete \"{0}{2}{1}\"", font_start, font_end, HttpUtility.HtmlEncode(source_str));
                }
                else
                {
                    str_bld.AppendFormat("删除\"{0}{2}{1}\"", font_start, font_end, HttpUtility.HtmlEncode(source_str));
                }
            }
            return str_bld.ToString();
        }

        /// <summary>
        /// Same wording as the HTML form without font wrappers, and the text is still HTML-encoded.
        /// A replace or insert with no target yields an empty string, and any other action reads as
        /// a deletion.
        /// </summary>
        public static string BuildErrorPlainString(string line_text, ErrorItemHit error_hit, bool is_en)
        {
            int types_cnt = error_hit.item.types == null ? 0 : error_hit.item.types.Count;
            int target_count = error_hit.item.target_list == null ? 0 : error_hit.item.target_list.Count;
            int action_type = types_cnt >= 2 ? error_hit.item.types[(int)ErrorItemTypeIndex.ActionId] : (int)ErrorActionType.DeleteAction;

            StringBuilder str_bld = new StringBuilder();
            string src_str = line_text.Substring(error_hit.pos.start, error_hit.pos.Length());
            if (action_type == (int)ErrorActionType.ReplaceAction)
            {
                if (target_count > 0)
                {
                    string target_str = error_hit.item.target_list[0].str;
                    if (is_en)
                    {
                        str_bld.AppendFormat("Replace \"{0}\" with \"{1}\"", HttpUtility.HtmlEncode(src_str), HttpUtility.HtmlEncode(target_str));
                    }
                    else
                    {
                        str_bld.AppendFormat("\"{0}\"替换为\"{1}\"", HttpUtility.HtmlEncode(src_str), HttpUtility.HtmlEncode(target_str));
                    }
                }

            }
            else if (action_type == (int)ErrorActionType.InsertAction)
            {
                if (target_count > 0)
                {
                    string target_str = error_hit.item.target_list[0].str;
                    if (is_en)
                    {
                        str_bld.AppendFormat("Insert \"{0}\" before \"{1}\"", HttpUtility.HtmlEncode(target_str), HttpUtility.HtmlEncode(src_str));
                    }
                    else
                    {
                        str_bld.AppendFormat("在\"{0}\"之前插入\"{1}\"", HttpUtility.HtmlEncode(src_str), HttpUtility.HtmlEncode(target_str));
                    }
                }
            }
            else
            {
                if (is_en)
                {
                    str_bld.AppendFormat("Delete \"{0}\"", HttpUtility.HtmlEncode(src_str));
                }
                else
                {
                    str_bld.AppendFormat("删除\"{0}\"", HttpUtility.HtmlEncode(src_str));
                }
            }
            return str_bld.ToString();
        }
    }
}
