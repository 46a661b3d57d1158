/*
 * Renders the editor's side-panel results as HTML strings and loads them into WPF WebBrowser
 * controls with NavigateToString. DisplayData picks one Display method by the page data's type.
 * Each Display method follows the same steps: open the HTML, write the styles and theme colors
 * with AppendHeader, open the body with AppendBodyStart, add content with one or more Append
 * helpers, close the body and navigate. Initialize must run first, because the helpers read
 * config_data_ for language, theme, fonts and link style, color_theme_ for colors, and the label
 * map for text-graph captions. User actions are anchors under FakeLinkPrefix whose file names
 * carry an action name and numeric arguments, such as copy_3_1.html.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Web;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;

namespace Effidit
{
    /// <summary>
    /// Its only state is the configuration, the color theme, the label map and the link prefix.
    /// Each Display call builds its page in a fresh StringBuilder, so two pages never share partial
    /// output.
    /// </summary>
    public class PageContentBuilder
    {
        /// <summary>
        /// Supplies the interface language, UI theme, HTML font size and family, resource directory
        /// and link style. It is null until Initialize runs, and it is read again at each render,
        /// so preference changes show on the next page built.
        /// </summary>
        private ConfigData config_data_;
        /// <summary>
        /// Maps an InterfaceTheme to the ThemeColorSet used for link, scrollbar, title-bar and page
        /// colors.
        /// </summary>
        private ColorTheme color_theme_;

        /// <summary>
        /// Keyed by the label string of a text-graph term result. AppendTextGraphResponse leaves
        /// out any group whose label has no entry here.
        /// </summary>
        private Dictionary<string, TermResultDisplaySpec> text_graph_label_map_;

        //
        // Web page interaction
        private string fake_link_prefix_ = "https://effidit.example/fake_link/";
        /// <summary>
        /// The copy, add, ignore, adopt, locate, search, k2x and error-detection links all begin
        /// with this value. Pages already shown keep the prefix they were built with, so a change
        /// only affects later renders.
        /// </summary>
        public string FakeLinkPrefix
        {
            set
            {
                fake_link_prefix_ = value;
            }

            get
            {
                return fake_link_prefix_;
            }
        }

        //
        // Initialize

        public void Initialize(ConfigData config, ColorTheme color_theme)
        {
            this.config_data_ = config;
            this.color_theme_ = color_theme;
            // Builds a new dictionary each time, so calling Initialize twice does not run into
            // duplicate keys in Dictionary.Add.
            InitLabelMap();
        }

        /// <summary>
        /// Registers a Chinese and English caption and a layout for each known text-graph label. A
        /// spec with is_vertical set is drawn one numbered item per row. Other specs run inline in
        /// a single cell, separated by bars (see AppendTermResult).
        /// </summary>
        private void InitLabelMap()
        {
            text_graph_label_map_ = new Dictionary<string, TermResultDisplaySpec>();

            // 人-机词
            TermResultDisplaySpec spec = new TermResultDisplaySpec("相关的英文词语", "Related English Words/Phrases");
            spec.is_vertical = true;
            text_graph_label_map_.Add("r.trans.zh2en", spec);

            spec = new TermResultDisplaySpec("相关的中文词语", "Related Chinese Words/Phrases");
            spec.is_vertical = true;
            text_graph_label_map_.Add("r.trans.en2zh", spec);

            spec = new TermResultDisplaySpec("扩展翻译", "Extended Translation");
            spec.is_vertical = true;
            text_graph_label_map_.Add("r.trans_ex.zh2en", spec);
            // Both translation directions share this one spec instance, so changing it changes the
            // caption and layout of both.
            text_graph_label_map_.Add("r.trans_ex.en2zh", spec);

            spec = new TermResultDisplaySpec("同类词语", "Similar Words/Phrases");
            text_graph_label_map_.Add("r.sim", spec);

            spec = new TermResultDisplaySpec("近义词", "Synonym(s)");
            text_graph_label_map_.Add("r.synonymy", spec);

            spec = new TermResultDisplaySpec("反义词", "Antonym(s)");
            text_graph_label_map_.Add("r.antonymy", spec);

            spec = new TermResultDisplaySpec("缩略语 --> 完整形式", "Abbr. --> Full Forms");
            spec.is_vertical = true;
            text_graph_label_map_.Add("r.abbr", spec);

            spec = new TermResultDisplaySpec("相关的修饰词或描述", "Related Modifiers or Description");
            text_graph_label_map_.Add("r.modifier_or_desc", spec);

            // 人-百科词
            spec = new TermResultDisplaySpec("相关的人物", "Related People");
            text_graph_label_map_.Add("t2e.person", spec);

            spec = new TermResultDisplaySpec("相关的地点", "Related Locations");
            text_graph_label_map_.Add("t2e.loc", spec);

            spec = new TermResultDisplaySpec("相关的组织机构", "Related Organizations");
            text_graph_label_map_.Add("t2e.org", spec);

            spec = new TermResultDisplaySpec("相关的文艺作品、文献资料或产品", "Related Works or Products");
            text_graph_label_map_.Add("t2e.work", spec);

            spec = new TermResultDisplaySpec("相关的产品", "Related Products");
            // Dictionary.Add throws ArgumentException on a repeated key, so each label registered
            // here must be distinct.
            text_graph_label_map_.Add("t2e.product", spec);
        }

        //
        // Display from WebPageData

        public void Display(WebViewEx web_view, ICSharpCode.AvalonEdit.TextEditor text_editor = null)
        {
            // With no data attached, nothing is rendered and the browser keeps the page it was
            // last showing.
            if (web_view.data != null)
            {
                DisplayData(web_view.browser, web_view.data, text_editor);
            }
        }

        // text_editor: Text editor for tip display. It can be null if the display is not for tip.
        public void DisplayData(WebBrowser web_browser, WebPageData data, ICSharpCode.AvalonEdit.TextEditor text_editor = null)
        {
            // Picks the renderer from data.Type. A type not listed here falls to default and
            // leaves the browser unchanged.
            switch (data.Type)
            {
                case WebPageDataType.SimpleText:
                    {
                        // The interface language's numeric value indexes TextArray, so its entries
                        // must be in language-id order. A missing or shorter array gives an empty
                        // message instead of an index error.
                        int lang_id = (int)(config_data_.InterfaceLanguage);
                        string msg = data.TextArray != null && lang_id < data.TextArray.Length ? data.TextArray[lang_id] : "";
                        DisplaySimpleText(web_browser, msg);
                    }
                    break;
                case WebPageDataType.WaitingMessage:
                    {
                        int lang_id = (int)(config_data_.InterfaceLanguage);
                        // Unlike the simple-text case a null message is passed on, and the
                        // page shows no text.
                        string msg = data.TextArray != null && lang_id < data.TextArray.Length ? data.TextArray[lang_id] : null;
                        DisplayWaitingMessage(web_browser, msg);
                    }
                    break;
                case WebPageDataType.SentenceResults:
                    // SentenceResType and IsPrefix only reach the result id that
                    // MainTabItem.ResultId builds for the copy and add links.
                    DisplaySentenceResults(data.TaskResponse, web_browser, data.SentenceResType, data.IsPrefix);
                    break;
                case WebPageDataType.DocResults:
                    DisplayDocResults(data.TaskResponse, web_browser);
                    break;
                case WebPageDataType.TextGraphResults:
                    DisplayTextGraphResults(data.TaskResponse, web_browser);
                    break;
                case WebPageDataType.TranslationResults:
                    DisplayTranslationResults(data.TaskResponse, web_browser);
                    break;
                case WebPageDataType.PoetryResults:
                    DisplayPoetryResults(data.TaskResponse, web_browser);
                    break;
                case WebPageDataType.CoupletResults:
                    DisplayCoupletResults(data.TaskResponse, web_browser);
                    break;
                case WebPageDataType.ErrorDetectionResults:
                    // The error list quotes lines from the editor's document, so without an editor
                    // nothing is rendered for this type.
                    if (text_editor != null)
                    {
                        DisplayTextErrorInfo(data.ErrorData, web_browser, text_editor);
                    }
                    break;
                case WebPageDataType.TextPolishingResults:
                    DisplayPolishingResults(data.TaskResponse, web_browser, data.polishing_type);
                    break;
                default:
                    break;
            }
        }

        //
        // Display contents

        public void DisplaySimpleText(WebBrowser web_browser, string text, InterfaceTheme theme = InterfaceTheme.Unknown)
        {
            // The text is placed inside the paragraph without HTML encoding, so any markup in it
            // is rendered. A theme other than Unknown overrides the configured one for both the
            // header colors and the body colors.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            //
            AppendHeader(sb, null, null, false, 0, theme);
            //
            AppendBodyStart(sb, false, theme);
            sb.Append("<P>");
            sb.Append(text);
            sb.Append("</P>");
            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        /// <summary>
        /// A positive font_size becomes the page style's paragraph size, which AppendHeader ranks
        /// above both its own font_size argument and the global preference. The default -1 leaves
        /// the preference in force.
        /// </summary>
        public void DisplayHtmlText(WebBrowser web_browser, string text, int font_size = -1)
        {
            WebPageStyle page_style = new WebPageStyle();
            if (font_size > 0)
            {
                page_style.FontSizeP = font_size;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            //
            AppendHeader(sb, page_style, null, false);
            //
            AppendBodyStart(sb, false);
            // The caller's HTML goes into the body as it is, with no encoding.
            sb.Append(text);
            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        /// <summary>
        /// Sets the wait cursor on every element while a request is pending. A null text appends
        /// nothing, which leaves the body empty.
        /// </summary>
        public void DisplayWaitingMessage(WebBrowser result_page, string text)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            //
            AppendHeader(sb, null, null, true);
            //
            AppendBodyStart(sb);
            sb.Append(text);

            sb.Append("</BODY></HTML>");

            result_page.NavigateToString(sb.ToString());
        }

        /// <summary>
        /// Builds the tips page: file or selection statistics, a web-search link for short
        /// selections, and the main-page form of the error-detection summary. The returned
        /// statistics cover the whole document, not the selection.
        /// </summary>
        public WordCountStat DisplayInstantTips(WebBrowser web_browser, MainTabItem tab_data, ErrorDetectionData error_data)
        {
            ICSharpCode.AvalonEdit.TextEditor text_editor = tab_data.text_editor;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            //
            AppendHeader(sb);
            //
            AppendBodyStart(sb);

            WordCountStat stat = AppendSelectedTextStatistics(sb, tab_data);

            // Search
            string selected_text = AvalonEditHelper.GetTextForSearch(text_editor, 64);
            int text_len = selected_text == null ? 0 : selected_text.Length;
            // Only selections of 1 to 50 characters get a search link. A 12-character phrase shows
            // one, while an empty selection or a 60-character one does not.
            if (text_len > 0 && text_len <= 50)
            {
                sb.Append("<p>");
                AppendWebSearchLine(sb, selected_text);
                sb.AppendLine("</p>");
            }

            // Error statistics
            AppendErrorStatistics(sb, text_editor, error_data, true);

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());

            return stat;
        }

        public void DisplaySentenceResults(TaskResponse task_response, WebBrowser web_browser, SentenceResultType res_type, bool is_prefix)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            sb.AppendLine("<table>");
            // A request flagged as both IR and cross-language is shown as source and translation
            // pairs. Anything else, including a missing request, is shown as text completion. At
            // most 20 items appear either way.
            bool is_ir_cl_req = (task_response.request != null && task_response.request.is_ir && task_response.request.is_cross_lang);
            ElsaRioResponse res = task_response.response;

            if (is_ir_cl_req)
            {
                // IR cross-language
                AppendCrossLangIrResponse(sb, res, 20, is_prefix);
            }
            else
            {
                AppendSentenceResponse(sb, res, 20, res_type, is_prefix);
            }

            sb.AppendLine("</table>");
            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayPolishingResults(TaskResponse task_response, WebBrowser web_browser, PolishingTypeId type_id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            TextPolishResponse tp_res = task_response.response as TextPolishResponse;

            bool has_prev_sec = false;
            bool add_expansion = (type_id == PolishingTypeId.RewritingAndExpansion);

            // Unless only expansion was asked for, rewriting output is shown: the rewriting list
            // if it has items, otherwise the phrase list capped at 10. Section titles appear only
            // in the combined mode, except the phrase title, which is always set. An empty title
            // makes AppendPolishingResponse skip the header.
            if (type_id != PolishingTypeId.Expansion)
            {
                // Output rewriting or grammar checking results

                string sec_title = add_expansion ? (is_en ? "Text Rewriting Results" : "改写结果") : "";
                if (tp_res.RewritingCount() > 0)
                {
                    AppendPolishingResponse(sb, sec_title, tp_res.rewriting_list, 20, true);
                    has_prev_sec = true;
                }
                else if (tp_res.PhraseCount() > 0)
                {
                    sec_title = is_en ? "Similar Words/Phrases" : "相似短语";
                    AppendPolishingResponse(sb, sec_title, tp_res.phrase_list, 10, true);
                    has_prev_sec = true;
                }
            }

            // Example: RewritingAndExpansion with 3 rewrites and 2 expansions gives a rewriting
            // header with 3 rows, a <BR>, then an expansion header with 2 rows. Plain Expansion
            // gives the 2 rows with no header.
            if ((type_id == PolishingTypeId.Expansion || add_expansion) && tp_res.ExpansionCount() > 0)
            {
                // Output expansion results
                if (has_prev_sec)
                {
                    // The break only separates two sections. With no earlier section, the
                    // expansion list starts at the top of the page.
                    sb.AppendLine("<BR>");
                }

                string sec_title = add_expansion ? (is_en ? "Text Expansion Results" : "句子扩写结果") : "";
                AppendPolishingResponse(sb, sec_title, tp_res.expand_list, 20, false);
            }

            sb.Append("</BODY></HTML>");
            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayDocResults(TaskResponse task_response, WebBrowser web_browser)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            sb.AppendLine("<table>");

            DocSearchResponse response = task_response.response as DocSearchResponse;
            // Exceptions are swallowed so the table and body are still closed and the page still
            // shown. Rows written before a failure remain, because AppendDocResponse writes
            // straight into sb.
            try
            {
                AppendDocResponse(sb, response, 50);
            }
            catch (Exception /*ex*/)
            {
                // pass
            }

            sb.AppendLine("</table>");
            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayTextGraphResults(TaskResponse task_response, WebBrowser web_browser)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            TextGraphResponse response = task_response.response as TextGraphResponse;
            // A null or mismatched response renders as an empty page, because
            // AppendTextGraphResponse then counts zero groups. After an exception, the sections
            // written so far are still displayed.
            try
            {
                AppendTextGraphResponse(sb, response, 50);
            }
            catch (Exception /*ex*/)
            {
                // pass
            }

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayTranslationResults(TaskResponse task_response, WebBrowser web_browser)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            AutoTranslationResponse response = task_response.response as AutoTranslationResponse;
            try
            {
                // One null check covers both a missing response and one of another type, since the
                // as-cast yields null for both.
                if (response != null)
                {
                    AppendTranslationResponse(sb, response);
                }
            }
            catch (Exception /*ex*/)
            {
                // pass
            }

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayPoetryResults(TaskResponse task_response, WebBrowser web_browser)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            // Poetry is drawn 10px above the configured HTML font size, so 14 becomes 24px.
            // AppendHeader uses a non-zero font_size argument in place of the preference.
            int font_size = config_data_.Preferences.html_font_size + 10;

            AppendHeader(sb, null, null, false, font_size);
            AppendBodyStart(sb);

            PoetryResponse response = task_response.response as PoetryResponse;
            try
            {
                if (response != null)
                {
                    AppendPoetryResponse(sb, response);
                }
            }
            catch (Exception /*ex*/)
            {
                // pass
            }

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        // Poetry: Couplet
        public void DisplayCoupletResults(TaskResponse task_response, WebBrowser web_browser)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            // Uses the same enlarged font as the poetry page.
            int font_size = config_data_.Preferences.html_font_size + 10;

            AppendHeader(sb, null, null, false, font_size);
            AppendBodyStart(sb);

            CoupletResponse response = task_response.response as CoupletResponse;
            try
            {
                if (response != null)
                {
                    AppendCoupletResponse(sb, response);
                }
            }
            catch (Exception /*ex*/)
            {
                // pass
            }

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        public void DisplayTextErrorInfo(ErrorDetectionData error_data, WebBrowser web_browser, ICSharpCode.AvalonEdit.TextEditor text_editor)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            AppendHeader(sb);
            AppendBodyStart(sb);

            // Each entry quotes its line from the editor's current document. If the document was
            // edited after detection, entries can shift or be dropped by the range checks in
            // AppendErrorList.
            AppendErrorList(sb, error_data, text_editor);

            sb.Append("</BODY></HTML>");

            web_browser.NavigateToString(sb.ToString());
        }

        //
        // Utility

        private void AppendSentenceResponse(StringBuilder sb, ElsaRioResponse res, int max_k, SentenceResultType res_type, bool is_prefix)
        {
            // A non-completion response and a null item list both give zero rows. n caps the rows
            // at max_k, so 35 items with max_k 20 shows items 1 to 20.
            TextCompletionResponse text_comp_res = res as TextCompletionResponse;

            int item_count = text_comp_res == null || text_comp_res.item_list == null ? 0 : text_comp_res.item_list.Count;
            int n = Math.Min(item_count, max_k);

            for (int i = 0; i < n; ++i)
            {
                TextCompletionResItem item = text_comp_res.item_list[i];

                try
                {
                    // Each item is built in its own builder and appended only on success. An
                    // exception partway through an item therefore leaves no half-written row, and
                    // a numbered [Invalid item] row takes its place.
                    StringBuilder sb2 = new StringBuilder();
                    AppendResponseItem(sb2, i, item, res_type, is_prefix);
                    sb.Append(sb2.ToString());
                }
                catch (Exception /*ex*/)
                {
                    // pass
                    sb.AppendFormat("<tr><td>{0})&nbsp;{1}</td></tr>\r\n", i + 1, "[Invalid item]");
                }
            }
        }

        private void AppendCrossLangIrResponse(StringBuilder sb, ElsaRioResponse res, int max_k, bool is_prefix)
        {
            // Works like AppendSentenceResponse for cross-language IR items, with the same max_k
            // cap and the same per-item builder and fallback row.
            CrossLangIrResponse cross_lang_ir_res = res as CrossLangIrResponse;

            int item_count = cross_lang_ir_res == null || cross_lang_ir_res.item_list == null ? 0 : cross_lang_ir_res.item_list.Count;
            int n = Math.Min(item_count, max_k);

            for (int i = 0; i < n; ++i)
            {
                CrossLangIrResItem item = cross_lang_ir_res.item_list[i];

                try
                {
                    StringBuilder sb2 = new StringBuilder();
                    AppendCrossLangIrResponseItem(sb2, i, item, is_prefix);
                    sb.Append(sb2.ToString());
                }
                catch (Exception /*ex*/)
                {
                    // pass
                    sb.AppendFormat("<tr><td>{0})&nbsp;{1}</td></tr>\r\n", i + 1, "[Invalid item]");
                }
            }
        }

        /// <summary>
        /// Draws a full-width one-row table in the configured theme's title-bar colors. header_text
        /// is inserted without HTML encoding.
        /// </summary>
        private void AppendSectionHeader(StringBuilder sb, string header_text)
        {
            InterfaceTheme theme = config_data_.Preferences.ui_theme;
            var color_set = color_theme_.GetColorSet(theme);
            Color bg_color = color_set.TitleBarBackground;
            Color fg_color = color_set.TitleBarForeground;
            string title_bar_style = "";

            sb.AppendLine("<TABLE style=\"width:100%\">");
            {
                sb.AppendFormat("<TR style=\"background-color:rgb({0},{1},{2});color:rgb({3},{4},{5});width:100%\">",
                            bg_color.R, bg_color.G, bg_color.B,
                            fg_color.R, fg_color.G, fg_color.B);

                sb.AppendFormat("<TH {0}>{1}</TH>\r\n", title_bar_style, header_text);
                sb.AppendLine("</TR>");
            }
            sb.AppendLine("</TABLE>");
        }

        /// <summary>
        /// Writes an optional section header, then a full-width table of up to max_k items, each
        /// built in its own builder as in the sentence results. is_rewriting is only passed on to
        /// choose the result id in the copy links.
        /// </summary>
        private void AppendPolishingResponse(StringBuilder sb, string header_text, List<StdResponseItem> item_list, int max_k, bool is_rewriting)
        {
            if (!string.IsNullOrEmpty(header_text))
            {
                AppendSectionHeader(sb, header_text);
            }

            sb.AppendLine("<TABLE style=\"width:100%\">");
            int item_count = item_list == null ? 0 : item_list.Count;
            int n = Math.Min(item_count, max_k);

            for (int i = 0; i < n; ++i)
            {
                StdResponseItem item = item_list[i];

                try
                {
                    StringBuilder sb2 = new StringBuilder();
                    AppendPolishingResItem(sb2, i, item, is_rewriting);
                    sb.Append(sb2.ToString());
                }
                catch (Exception /*ex*/)
                {
                    // pass
                    sb.AppendFormat("<tr><td>{0})&nbsp;{1}</td></tr>\r\n", i + 1, "[Invalid item]");
                }
            }

            sb.AppendLine("</TABLE>");
        }

        /// <summary>
        /// Writes one table row holding prefix followed by the text, with each [start, end)
        /// highlight span wrapped in &lt;b&gt;. Spans must be in ascending order and inside the
        /// string. Text between spans and after the last span is HTML-encoded as plain text.
        /// Example: 'hello world' with [[6,11]] gives 'hello &lt;b&gt;world&lt;/b&gt;'.
        /// </summary>
        private void AppendTextWithHighlights(StringBuilder sb, TextWithHighlights text, string prefix)
        {
            if (text.highlights == null)
            {
                sb.AppendFormat("<tr class=\"result_row\"><td>{0}{1}</td></tr>\r\n", prefix, System.Web.HttpUtility.HtmlEncode(text.str));
            }
            else
            {
                var hl_list = text.highlights;
                string hl_head = "<b>";
                string hl_tail = "</b>";

                sb.AppendFormat("<tr class=\"result_row\"><td>{0}", prefix);
                string substr;
                int last_pos = 0;
                for (int k = 0; k < hl_list.Count; ++k)
                {
                    var hl_pos = hl_list[k];
                    // An entry with fewer than two numbers is ignored.
                    if (hl_pos.Count >= 2)
                    {
                        // Gap text is written only when a span starts past the end of the previous
                        // one. Touching spans such as [0,3] and [3,5] produce two adjacent bold
                        // runs with nothing between them.
                        if (hl_pos[0] > last_pos)
                        {
                            substr = text.str.Substring(last_pos, hl_pos[0] - last_pos);
                            sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        }

                        sb.Append(hl_head);
                        substr = text.str.Substring(hl_pos[0], hl_pos[1] - hl_pos[0]);
                        sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        sb.Append(hl_tail);
                        last_pos = hl_pos[1];
                    }
                }

                // Writes the tail after the last span. For [[6,11]] on an 11-character string
                // last_pos is 11, so nothing is added.
                if (text.str.Length > last_pos)
                {
                    substr = text.str.Substring(last_pos);
                    sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                }

                sb.AppendLine("</td></tr>");
            }
        }

        /// <summary>
        /// Renders one cross-language hit as four rows: the English sentence with highlights, an
        /// indented automatic translation, a right-aligned row with the source link and the copy
        /// and cite actions, and a blank spacer row. Returns false without writing anything when
        /// the English text is missing.
        /// </summary>
        private bool AppendCrossLangIrResponseItem(StringBuilder sb, int item_idx, CrossLangIrResItem item, bool is_prefix)
        {
            bool use_text_link = config_data_.ElsaRioConfig.use_text_link;
            bool is_dark = config_data_.Preferences.ui_theme == InterfaceTheme.Dark;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            if (item.en_text == null)
            {
                return false;
            }

            string prefix = string.Format("{0})&nbsp;", item_idx + 1);
            string prefix_zh = "&nbsp;&nbsp;自动译文: ";
            AppendTextWithHighlights(sb, item.en_text, prefix);
            // A null zh_text throws here, and the caller's catch replaces the whole item with an
            // [Invalid item] row.
            AppendTextWithHighlights(sb, item.zh_text, prefix_zh);

            bool has_prev = false;
            sb.Append("<tr><td align=\"right\">");

            // ref
            if (item.source != null)
            {
                SourceInfo ref_info = item.source;

                // The site label falls back from domain to title to the URL's host. The tooltip
                // title falls back from title to the URL itself. new Uri throws for a relative or
                // malformed URL, and the caller then turns the item into an [Invalid item] row.
                string src_siteinfo = string.IsNullOrEmpty(ref_info.domain) ? ref_info.title : ref_info.domain;
                if (string.IsNullOrEmpty(src_siteinfo) && !string.IsNullOrEmpty(ref_info.url))
                {
                    var url_obj = new Uri(ref_info.url);
                    src_siteinfo = url_obj.Host;
                }
                string src_title = string.IsNullOrEmpty(ref_info.title) ? ref_info.url : ref_info.title;

                if (!string.IsNullOrEmpty(src_siteinfo) && !string.IsNullOrEmpty(src_title))
                {
                    string href_str = "";
                    // Only a string containing '://' becomes the href. Any other value leaves the
                    // href empty while the label is still shown.
                    if (ref_info.url != null && ref_info.url.IndexOf("://") >= 0)
                    {
                        href_str = ref_info.url;
                    }
                    sb.AppendFormat("<a href=\"{0}\" title=\"{1}\">{2}</a>", System.Web.HttpUtility.HtmlEncode(href_str), System.Web.HttpUtility.HtmlEncode(src_title), System.Web.HttpUtility.HtmlEncode(src_siteinfo));
                    has_prev = true;
                }
            }

            if (has_prev)
            {
                sb.Append("&nbsp;|&nbsp;");
            }

            // copy and cite
            int res_id = (int)MainTabItem.ResultId(SentenceResultType.IR, is_prefix);

            // The copy link is {prefix}copy_{res_id}_{n}.html, where n is the 1-based item number,
            // so the third item with res_id 2 gives copy_2_3.html. The cite link uses the add_
            // pattern with the same numbers. With use_text_link set the captions appear as text,
            // otherwise as 25x25 icons.
            string item_copy_caption = is_en ? "Copy" : "拷贝";
            string item_copy_text = use_text_link ? item_copy_caption : GetImageSpec("edit_copy.png", item_copy_caption, is_dark, 25, 25);
            sb.AppendFormat("<a href=\"{0}copy_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_copy_caption, item_copy_text);

            string item_cite_name = is_en ? "Cite" : "引用";
            string item_cite_caption = is_en ? "Cite this sentence in the current article" : "引用：在左边的正文中引用此句子";
            string item_cite_text = use_text_link ? item_cite_name : GetImageSpec("file_new.png", item_cite_caption, is_dark, 25, 25);
            sb.AppendFormat(" | <a href=\"{0}add_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_cite_caption, item_cite_text);

            sb.AppendLine("</td></tr>");
            sb.AppendLine("<tr><td>&nbsp;</td></tr>");
            return true;
        }

        /// <summary>
        /// Renders one completion or retrieval item as three rows: the text, a right-aligned row
        /// with the source and actions, and a spacer. Returns false without writing anything when
        /// the item has no text.
        /// </summary>
        private bool AppendResponseItem(StringBuilder sb, int item_idx, TextCompletionResItem item, SentenceResultType res_type, bool is_prefix)
        {
            bool use_text_link = config_data_.ElsaRioConfig.use_text_link;
            bool is_dark = config_data_.Preferences.ui_theme == InterfaceTheme.Dark;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            if (item.text == null)
            {
                return false;
            }

            // A prefix_pos with at least two numbers takes the place of item.highlights for this
            // row and is drawn in a grey font instead of bold. Example: prefix_pos [0,5] on 'Hello
            // there' gives a grey 'Hello' followed by a plain ' there'.
            bool is_pref_sequence = item.prefix_pos != null && item.prefix_pos.Count > 1;

            if (item.highlights == null && !is_pref_sequence)
            {
                // No highlights
                sb.AppendFormat("<tr class=\"result_row\"><td>{0})&nbsp;{1}</td></tr>\r\n", item_idx + 1, System.Web.HttpUtility.HtmlEncode(item.text));
            }
            else
            {
                // 含有Highlights的情况
                var hl_list = item.highlights;
                string hl_head = "<b>";
                string hl_tail = "</b>";

                if (is_pref_sequence)
                {
                    hl_list = new List<List<int>>();
                    hl_list.Add(item.prefix_pos);
                    hl_head = "<font color=\"#C0C0C0\">";
                    hl_tail = "</font>";
                }

                sb.AppendFormat("<tr class=\"result_row\"><td>{0})&nbsp;", item_idx + 1);
                string substr;
                int last_pos = 0;
                for (int k = 0; k < hl_list.Count; ++k)
                {
                    var hl_pos = hl_list[k];
                    if (hl_pos.Count >= 2)
                    {
                        if (hl_pos[0] > last_pos)
                        {
                            substr = item.text.Substring(last_pos, hl_pos[0] - last_pos);
                            sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        }

                        sb.Append(hl_head);
                        // Spans are [start, end) offsets. An end past the text length throws, and
                        // the caller replaces the item.
                        substr = item.text.Substring(hl_pos[0], hl_pos[1] - hl_pos[0]);
                        sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        sb.Append(hl_tail);
                        last_pos = hl_pos[1];
                    }
                }

                if (item.text.Length > last_pos)
                {
                    substr = item.text.Substring(last_pos);
                    sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                }

                sb.AppendLine("</td></tr>");
            }

            // ref
            bool has_prev = false;
            sb.Append("<tr><td align=\"right\">");

            if (item.source != null)
            {
                SourceInfo ref_info = item.source;

                // Unlike the cross-language item, this source link needs a non-empty title and has
                // no URL-host fallback. A source that has only a URL therefore shows no link.
                string src_siteinfo = string.IsNullOrEmpty(ref_info.domain) ? ref_info.title : ref_info.domain;
                if (!string.IsNullOrEmpty(src_siteinfo) && !string.IsNullOrEmpty(ref_info.title))
                {
                    string href_str = "";
                    if (ref_info.url != null && ref_info.url.IndexOf("://") >= 0)
                    {
                        href_str = ref_info.url;
                    }
                    sb.AppendFormat("<a href=\"{0}\" title=\"{1}\">{2}</a>", System.Web.HttpUtility.HtmlEncode(href_str), System.Web.HttpUtility.HtmlEncode(ref_info.title), System.Web.HttpUtility.HtmlEncode(src_siteinfo));
                    has_prev = true;
                }
            }

            if (has_prev)
            {
                sb.Append("&nbsp;|&nbsp;");
            }

            // copy and cite (or add)
            int res_id = (int)MainTabItem.ResultId(res_type, is_prefix);
            // Completion results (CC) offer Cite with the new-file icon; other result types offer
            // Add with the paste icon. Both use the add_ link pattern and differ only in caption
            // and icon.
            if (res_type == SentenceResultType.CC)
            {
                string item_copy_caption = is_en ? "Copy" : "拷贝";
                string item_copy_text = use_text_link ? item_copy_caption : GetImageSpec("edit_copy.png", item_copy_caption, is_dark, 25, 25);
                sb.AppendFormat("<a href=\"{0}copy_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_copy_caption, item_copy_text);

                string item_cite_name = is_en ? "Cite" : "引用";
                string item_cite_caption = is_en ? "Cite this sentence in the current article" : "引用：在左边的正文中引用此句子";
                string item_cite_text = use_text_link ? item_cite_name : GetImageSpec("file_new.png", item_cite_caption, is_dark, 25, 25);
                sb.AppendFormat(" | <a href=\"{0}add_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_cite_caption, item_cite_text);
            }
            else
            {
                string item_copy_caption = is_en ? "Copy" : "拷贝";
                string item_copy_text = use_text_link ? item_copy_caption : GetImageSpec("edit_copy.png", item_copy_caption, is_dark, 25, 25);
                sb.AppendFormat("<a href=\"{0}copy_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_copy_caption, item_copy_text);

                string item_add_name = is_en ? "Add" : "添加";
                string item_add_caption = is_en ? "Add this sentence to the current article" : "添加：把此句子粘贴到左边的正文中";
                string item_add_text = use_text_link ? item_add_name : GetImageSpec("edit_paste.png", item_add_caption, is_dark, 25, 25);
                sb.AppendFormat(" | <a href=\"{0}add_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_add_caption, item_add_text);
            }

            sb.AppendLine("</td></tr>");
            sb.AppendLine("<tr><td>&nbsp;</td></tr>");
            return true;
        }

        /// <summary>
        /// Renders one polishing candidate as a single row: the text in the first cell and a Copy
        /// link in a right-aligned second cell. Returns false without writing anything when the
        /// text is missing.
        /// </summary>
        private bool AppendPolishingResItem(StringBuilder sb, int item_idx, StdResponseItem item, bool is_rewriting)
        {
            bool use_text_link = config_data_.ElsaRioConfig.use_text_link;
            bool is_dark = config_data_.Preferences.ui_theme == InterfaceTheme.Dark;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            if (item.text == null)
            {
                return false;
            }

            // The first candidate gets 20px of top padding and later ones get 10px, with 10px
            // below each.
            string item_style = string.Format("style=\"padding-top:{0}px;padding-bottom:{1}px\"", (item_idx == 0 ? 20 : 10), 10);

            sb.AppendFormat("<tr class=\"result_row\">\r\n", item_style);
            if (item.highlights == null)
            {
                sb.AppendFormat("<td {0}>{1})&nbsp;{2}</td>\r\n", item_style, item_idx + 1, System.Web.HttpUtility.HtmlEncode(item.text));
            }
            else
            {
                // 含有Highlights的情况
                var hl_list = item.highlights;
                string hl_head = "<b>";
                string hl_tail = "</b>";

                sb.AppendFormat("<td {0}>{1})&nbsp;", item_style, item_idx + 1);
                string substr;
                int last_pos = 0;
                for (int k = 0; k < hl_list.Count; ++k)
                {
                    var hl_pos = hl_list[k];
                    if (hl_pos.Count >= 2)
                    {
                        if (hl_pos[0] > last_pos)
                        {
                            substr = item.text.Substring(last_pos, hl_pos[0] - last_pos);
                            sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        }

                        sb.Append(hl_head);
                        // The span end is clamped to the text length, so a span [5,12] on an
                        // 8-character string bolds characters 5 to 7. last_pos still becomes 12,
                        // so no tail is written after it.
                        substr = item.text.Substring(hl_pos[0], Math.Min(hl_pos[1], item.text.Length) - hl_pos[0]);
                        sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                        sb.Append(hl_tail);
                        last_pos = hl_pos[1];
                    }
                }

                if (item.text.Length > last_pos)
                {
                    substr = item.text.Substring(last_pos);
                    sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                }

                sb.AppendLine("</td>");
            }

            // copy
            sb.Append("<td align=\"right\">");

            // Both the rewriting list and the expansion list number their items from 1, so this id
            // is what tells their copy links apart.
            int res_id = (int)MainTabItem.PolishingResultId(is_rewriting);

            string item_copy_caption = is_en ? "Copy" : "拷贝";
            string item_copy_text = use_text_link ? item_copy_caption : GetImageSpec("edit_copy.png", item_copy_caption, is_dark, 25, 25);
            sb.AppendFormat("<a href=\"{0}copy_{1}_{2}.html\" title=\"{3}\">{4}</a>\r\n", fake_link_prefix_, res_id, item_idx + 1, item_copy_caption, item_copy_text);

            sb.AppendLine("</td>");
            sb.AppendLine("</tr>");
            return true;
        }

        //
        // index.html related
        //

        private string GetImageSpec(string file_name, string alt_text, bool is_dark, int height, int width)
        {
            // Builds an <img> with a relative path, res_dark/name or res_light/name depending on
            // the theme. Through the <base> set in AppendHeader, the path resolves under the res
            // folder of ConfigDir. alt_text is inserted without encoding, so it must not contain
            // quotes.
            string str = string.Format("border=\"0\" align=\"middle\" vertical-align=\"center\" height=\"{0}\" Width=\"{1}\"", height, width);
            return string.Format("<img src=\"{0}/{1}\" alt=\"{2}\" {3} />", (is_dark ? "res_dark" : "res_light"), file_name, alt_text, str);
        }

        /// <summary>
        /// Shown while detection has not been started by hand. It offers a start_error_detection
        /// link in the interface language.
        /// </summary>
        private void AppendStartErrorDetection(StringBuilder sb)
        {
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            sb.Append("<P>");
            if (is_en)
            {
                sb.AppendFormat("<a href=\"{0}start_error_detection.html\">Start</a> error detection", fake_link_prefix_);
            }
            else
            {
                sb.AppendFormat("<a href=\"{0}start_error_detection.html\">开始</a>进行拼写和语法检查", fake_link_prefix_);
            }
            sb.Append("</P>\n");
        }

        private void AppendZeroError(StringBuilder sb)
        {
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            sb.Append("<P>");
            if (is_en)
            {
                sb.AppendLine("No error is detected.");
            }
            else
            {
                sb.AppendLine("没有检测到拼写或者语法错误");
            }
            sb.Append("</P>\n");
        }

        /// <summary>
        /// is_align_right adds a right-alignment attribute to the paragraph that holds the progress
        /// note.
        /// </summary>
        private void AppendErrorDetectionInProgress(StringBuilder sb, bool is_align_right)
        {
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            string align_str = is_align_right ? " align=\"right\"" : "";
            sb.AppendFormat("<P{0}>", align_str);
            if (is_en)
            {
                sb.AppendFormat("Error detection in progress...");
            }
            else
            {
                sb.AppendFormat("正在检查错误...");
            }
            sb.Append("</P>\n");
        }

        /// <summary>
        /// Builds the detection summary in stages. A Start link is shown if there is no list or
        /// detection was never started by hand. A no-error note is shown if the list is empty and
        /// nothing is running. A progress note is shown while running with no messages yet. The
        /// counts sentence is shown once error_table has entries. In main-page form, Details and
        /// Stop links follow whatever is shown.
        /// </summary>
        private void AppendErrorStatistics(StringBuilder sb, ICSharpCode.AvalonEdit.TextEditor text_editor, ErrorDetectionData error_data, bool is_in_main_page)
        {
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            int line_count = text_editor.Document.LineCount;

            if (error_data.error_list == null || !error_data.has_manually_started)
            {
                // Start error detection link (not started)
                AppendStartErrorDetection(sb);
                return;
            }

            var error_list = error_data.error_list;
            int[] counts = new int[2];
            // error_type 0 goes in the first bucket and any other value in the second; the English
            // text calls them errors and warnings. Types 0, 2, 0, 1 give counts {2, 2}.
            foreach (var item in error_list)
            {
                int k = item.error_type;
                counts[k == 0 ? 0 : 1]++;
            }

            bool has_error_msg = error_data.error_table.Size() > 0;
            bool is_in_progress = error_data.is_in_progress;

            // A detection that is still running with an empty list so far skips this branch and
            // goes on to the progress note.
            if (counts[0] + counts[1] <= 0 && !is_in_progress)
            {
                // Zero error
                AppendZeroError(sb);
                return;
            }

            if (is_in_progress && !has_error_msg)
            {
                bool is_right_aligned = !is_in_main_page & has_error_msg;
                AppendErrorDetectionInProgress(sb, is_right_aligned);
            }

            // The paragraph is opened only when the counts sentence or the main-page links will go
            // into it, and it is closed below under the same condition.
            if (has_error_msg || is_in_main_page)
            {
                sb.Append("<P>");
            }

            int grammar_err_n = counts[0];
            int spell_err_n = counts[1];
            if (has_error_msg)
            {
                if (is_en)
                {
                    // A word is plural only for a count above 1, so counts of 1 and 3 give '1
                    // error and 3 warnings are detected'.
                    sb.AppendFormat("{0} {1} and {2} {3} are detected", grammar_err_n,
                        grammar_err_n > 1 ? "errors" : "error", spell_err_n,
                        spell_err_n > 1 ? "warnings" : "warning");
                }
                else
                {
                    sb.AppendFormat("检测到{0}处错误和{1}处建议", counts[0], counts[1]);
                }
            }

            if (is_in_main_page)
            {
                sb.AppendFormat(" [<a href=\"{0}to_error_detection.html\">{1}</a>]", fake_link_prefix_, is_en ? "Details" : "查看详情");
                sb.AppendFormat(" [<a href=\"{0}stop_error_detection.html\">{1}</a>]", fake_link_prefix_, is_en ? "Stop error detection" : "停止纠错");
            }
            sb.AppendLine();

            if (has_error_msg || is_in_main_page)
            {
                sb.Append("</P>");
            }
        }

        //
        // tips.html related
        //

        private void AppendWebSearchLine(StringBuilder sb, string query_text)
        {
            // Writes two links: one to the search setup action and one carrying the query. The
            // query is URL-encoded into the link's file name and HTML-encoded for display, so
            // 'deep learning' becomes web_search_deep+learning.html.
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            string query_escape = HttpUtility.UrlEncode(query_text);
            string query_show = HttpUtility.HtmlEncode(query_text);
            const string set_url = "setup_web_search.html";

            if (is_en)
            {
                sb.AppendFormat("<a href=\"{0}{1}\">Search</a> on the Web: <a href=\"{0}web_search_{2}.html\">{3}</a>",
                            fake_link_prefix_, set_url, query_escape, query_show);
            }
            else
            {
                sb.AppendFormat("用<a href=\"{0}{1}\">搜索引擎</a>查询: <a href=\"{0}web_search_{2}.html\">{3}</a>",
                            fake_link_prefix_, set_url, query_escape, query_show);
            }
        }

        // Statistics

        // Returns the WordCountStat for the whole text in the main editor.
        private WordCountStat AppendSelectedTextStatistics(StringBuilder sb, MainTabItem tab_data)
        {
            // Binary and large files get Format2's short text summary. Other files get Format1's
            // table of line, word and character counts. Both return the statistics for the whole
            // document.
            WordCountStat word_count = null;
            if (tab_data.is_binary || tab_data.is_large_file)
            {
                word_count = AppendSelectedTextStatistics_Format2(sb, tab_data);
            }
            else
            {
                word_count = AppendSelectedTextStatistics_Format1(sb, tab_data);
            }
            return word_count;
        }

        /// <summary>
        /// Moves to the next unit once the value reaches 1000 of the current one, and divides by
        /// 1024 per step. Examples: 999 gives '999B', 1500 gives '1.46KB' (1500 / 1024 = 1.4648,
        /// rounded by the format), and 1,000,000 gives '976.56KB'.
        /// </summary>
        private string FileSizeToString(long len)
        {
            if (len < 1000)
            {
                return string.Format("{0}B", len);
            }
            else if (len < 1024 * 1000)
            {
                return string.Format("{0:0.00}KB", len * 1.0f / 1024);
            }
            else if (len < 1024 * 1024 * 1000)
            {
                // The MB bound 1024 * 1024 * 1000 = 1,048,576,000 still fits in int. The GB bound
                // below would overflow int, so it is computed in long through 1024L.
                return string.Format("{0:0.00}MB", len * 1.0f / 1024 / 1024);
            }
            else if (len < 1024L * 1024 * 1024 * 1000)
            {
                return string.Format("{0:0.00}GB", len * 1.0f / 1024 / 1024 / 1024);
            }
            else
            {
                return string.Format("{0:0.00}TB", len * 1.0f / 1024 / 1024 / 1024 / 1024);
            }
        }

        private void AppendFileLength(StringBuilder sb, long len, bool is_en)
        {
            string file_len_str = FileSizeToString(len);
            if (is_en)
            {
                sb.AppendFormat("Current file: {0}", file_len_str);
            }
            else
            {
                sb.AppendFormat("当前文件：{0}", file_len_str);
            }
        }

        /// <summary>
        /// Builds a table with a count column for the whole document and, when the selection has at
        /// least one character, a second column for the selection.
        /// </summary>
        private WordCountStat AppendSelectedTextStatistics_Format1(StringBuilder sb, MainTabItem tab_data)
        {
            ICSharpCode.AvalonEdit.TextEditor text_editor = tab_data.text_editor;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            long file_len = tab_data.file_data == null ? 0 : tab_data.file_data.FileLength();

            int line_count = text_editor.Document.LineCount;
            int text_len = text_editor.Document.TextLength;

            WordCountStat word_count_selected = AvalonEditHelper.GetWordCountStat(text_editor, true);
            WordCountStat word_count_all = AvalonEditHelper.GetWordCountStat(text_editor, false);
            bool has_selected = word_count_selected.CharCount > 0;

            // A new en-US culture created with useUserOverride false has a writable NumberFormat.
            // Setting zero decimals therefore affects only these calls, and "N" prints 12345 as
            // 12,345.
            var num_fmt = new CultureInfo("en-US", false).NumberFormat;
            num_fmt.NumberDecimalDigits = 0;

            sb.AppendLine("<TABLE cellspacing=\"5\">");
            {
                string str_empty = "";
                // The 'All' caption appears only when a selection column is there to tell apart
                // from it.
                string str_all = has_selected ? (is_en ? "All" : "当前文件") : "";
                string str_selected = is_en ? "Selected" : "所选文本";
                sb.AppendFormat("<tr><td>{0}</td><td align=\"center\">{1}</td>", str_empty, str_all);
                if (has_selected)
                {
                    sb.AppendFormat("<td align=\"center\">{0}</td>", str_selected);
                }
                sb.AppendLine("</tr>");

                string item_name = is_en ? "Lines" : "行数";
                sb.AppendFormat("<tr><td>{0}</td><td align=\"right\">{1}</td>", item_name, word_count_all.LineCount.ToString("N", num_fmt));
                if (has_selected)
                {
                    sb.AppendFormat("<td align=\"right\">{0}</td>", word_count_selected.LineCount.ToString("N", num_fmt));
                }
                sb.AppendLine("</tr>");

                item_name = is_en ? "Words" : "字数";
                sb.AppendFormat("<tr><td>{0}</td><td align=\"right\">{1}</td>", item_name, word_count_all.WordCount.ToString("N", num_fmt));
                if (has_selected)
                {
                    sb.AppendFormat("<td align=\"right\">{0}</td>", word_count_selected.WordCount.ToString("N", num_fmt));
                }
                sb.AppendLine("</tr>");

                // When the selection column is shown, the English labels shorten to 'Chars'.
                string str_en_name = has_selected ? "Chars (no spaces)&nbsp;" : "Characters (no spaces)&nbsp;&nbsp;";
                item_name = is_en ? str_en_name : "字符数(不计空格)&nbsp;";
                sb.AppendFormat("<tr><td>{0}</td><td align=\"right\">{1}</td>", item_name, word_count_all.PureCharCount.ToString("N", num_fmt));
                if (has_selected)
                {
                    sb.AppendFormat("<td align=\"right\">{0}</td>", word_count_selected.PureCharCount.ToString("N", num_fmt));
                }
                sb.AppendLine("</tr>");

                str_en_name = has_selected ? "Chars (with spaces)&nbsp;" : "Characters (with spaces)&nbsp;&nbsp;";
                item_name = is_en ? str_en_name : "字符数(计空格)&nbsp;";
                sb.AppendFormat("<tr><td>{0}</td><td align=\"right\">{1}</td>", item_name, word_count_all.CharCount.ToString("N", num_fmt));
                if (has_selected)
                {
                    sb.AppendFormat("<td align=\"right\">{0}</td>", word_count_selected.CharCount.ToString("N", num_fmt));
                }
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</TABLE>");

            return word_count_all;
        }

        /// <summary>
        /// Writes one line about the file and, when text is selected, a second line about the
        /// selection. A binary file shows only its size. A large file shows size and line count
        /// once loading is done, and only its size before that. Any other file shows the document's
        /// line and character counts.
        /// </summary>
        private WordCountStat AppendSelectedTextStatistics_Format2(StringBuilder sb, MainTabItem tab_data)
        {
            ICSharpCode.AvalonEdit.TextEditor text_editor = tab_data.text_editor;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            long file_len = tab_data.file_data == null ? 0 : tab_data.file_data.FileLength();

            int line_count = text_editor.Document.LineCount;
            int text_len = text_editor.Document.TextLength;
            int selected_len = text_editor.SelectionLength;

            ICSharpCode.AvalonEdit.Editing.Selection sel = text_editor.TextArea.Selection;
            int selected_lines = Math.Abs(sel.EndPosition.Line - sel.StartPosition.Line);
            if (selected_len > 0)
            {
                selected_lines += 1;
            }

            WordCountStat word_count_selected = AvalonEditHelper.GetWordCountStat(text_editor, true);
            WordCountStat word_count_all = AvalonEditHelper.GetWordCountStat(text_editor, false);

            sb.AppendLine("<table>");

            // File size LOC NOC
            sb.AppendFormat("<tr><td>");
            if (tab_data.is_binary)
            {
                AppendFileLength(sb, file_len, is_en);
            }
            else if (tab_data.is_large_file)
            {
                if (tab_data.IsFileLoadingDone)
                {
                    // A paged large file takes its line count from its last page: start_line 9000
                    // with line_count 500 gives 9500 lines. With no pages the count stays 0.
                    line_count = 0;
                    int page_count = tab_data.page_list == null ? 0 : tab_data.page_list.Count;
                    if (page_count > 0)
                    {
                        FilePageSpec page_spec = tab_data.page_list[page_count - 1];
                        line_count = (int)(page_spec.start_line + page_spec.line_count);
                    }

                    string file_size_str = FileSizeToString(file_len);
                    if (is_en)
                    {
                        sb.AppendFormat("Current file: {0}, {1} {2}", file_size_str, line_count, line_count > 1 ? "lines" : "line");
                    }
                    else
                    {
                        sb.AppendFormat("当前文件：{0}，{1}行", file_size_str, line_count);
                    }
                }
                else
                {
                    AppendFileLength(sb, file_len, is_en);
                }
            }
            else
            {
                if (is_en)
                {
                    sb.AppendFormat("Current file: {0} {1}, {2} {3}", line_count, line_count > 1 ? "lines" : "line", text_len, text_len > 1 ? "characters" : "character");
                }
                else
                {
                    sb.AppendFormat("当前文件：{0}行，{1}个字符", line_count, text_len);
                }
            }
            sb.AppendLine("</td></tr>");

            if (selected_len > 0)
            {
                // OC NOC LOC
                sb.AppendFormat("<tr><td>");

                if (is_en)
                {
                    // The character count here is the selection's CharCount from the word-count
                    // helper, not SelectionLength.
                    sb.AppendFormat("Selected {0} {1} and {2} {3}", selected_lines, selected_lines > 1 ? "lines" : "line", word_count_selected.CharCount, word_count_selected.CharCount > 1 ? "characters" : "character");
                }
                else
                {
                    sb.AppendFormat("选中了{0}行，{1}个字符", selected_lines, word_count_selected.CharCount);
                }
                sb.AppendLine("</td></tr>");
            }

            sb.AppendLine("</table>");

            return word_count_all;
        }

        // Doc and TextGraph
        private void AppendDocResponse(StringBuilder sb, DocSearchResponse response, int max_k)
        {
            // Writes up to max_k papers as two rows each: a numbered title that links to a web
            // search, then a row with the year and authors. The first paper has no top padding and
            // later ones get 20px.
            int n = response == null || response.item_list == null ? 0 : response.item_list.Count;

            for (int i = 0; i < Math.Min(n, max_k); ++i)
            {
                DocResultItem item = response.item_list[i];

                string padding_str = (i <= 0) ? "" : "style=\"padding-top:20px\"";
                sb.Append("<tr class=\"result_row\">");
                sb.AppendFormat("<td {1}>{0})&nbsp;", i + 1, padding_str);

                // 搜索文章
                StringBuilder search_text = new StringBuilder();   // Format: title author_first author_second ...
                // The search query is the raw title followed by at most six space-separated author
                // tokens. A title with eight author words uses only the first six.
                search_text.Append(item.title.str);
                // Split returns an array even for an empty string. Consecutive spaces give empty
                // tokens, which still count toward the six.
                string[] author_tokens = item.author_list.Split(new char[] { ' ' });
                int author_count = author_tokens == null ? 0 : author_tokens.Length;
                for (int j = 0; j < Math.Min(6, author_count); ++j)
                {
                    search_text.Append(" ");
                    search_text.Append(author_tokens[j]);
                }
                bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);
                string search_escape = System.Web.HttpUtility.UrlEncode(search_text.ToString());
                sb.AppendFormat("<a href=\"{0}web_search_{1}.html\">", fake_link_prefix_, search_escape);

                // This overload reads each highlight as start and length and writes no row markup,
                // since the title sits inside the anchor.
                AppendTextWithHighlights(sb, item.title);

                sb.AppendLine("</a></td></tr>");

                sb.AppendFormat("<tr><td>");

                sb.AppendFormat("{0} | {1}", item.year, System.Web.HttpUtility.HtmlEncode(item.author_list));

                sb.AppendFormat("</td></tr>");
            }
        }

        /// <summary>
        /// Shows each term-result group under its caption in the interface language, with up to
        /// max_k items per group. A group whose label is not in text_graph_label_map_ is skipped.
        /// </summary>
        private void AppendTextGraphResponse(StringBuilder sb, TextGraphResponse response, int max_k)
        {
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            int lg_count = response == null || response.term_result_list == null ? 0 : response.term_result_list.Count;

            for (int i = 0; i < lg_count; ++i)
            {
                var res = response.term_result_list[i];

                string caption = null;
                TermResultDisplaySpec disp_spec = null;

                if (text_graph_label_map_.TryGetValue(res.label, out disp_spec))
                {
                    caption = is_en ? disp_spec.EnText : disp_spec.ZhText;
                }

                if (!string.IsNullOrEmpty(caption))
                {
                    AppendSectionHeader(sb, caption);
                    AppendTermResult(sb, res, max_k, disp_spec);
                }
            }
        }

        /// <summary>
        /// A vertical spec gives one numbered row per item. Other specs put all items in one cell
        /// with 10px above and 20px below, joined by bars.
        /// </summary>
        private void AppendTermResult(StringBuilder sb, TermResult res, int max_k, TermResultDisplaySpec spec)
        {
            int item_count = res == null || res.item_list == null ? 0 : res.item_list.Count;
            item_count = Math.Min(item_count, max_k);

            string padding_str = string.Format("style=\"padding-top:{0}px;padding-bottom:{1}px\"", 5, 5);
            string padding_str_first_last = string.Format("style=\"padding-top:{0}px;padding-bottom:{1}px\"", 10, 20);

            if (spec.is_vertical)
            {
                sb.AppendLine("<TABLE style=\"width:100%\">");

                for (int i = 0; i < item_count; ++i)
                {
                    var item = res.item_list[i];

                    string item_padding_str = padding_str;
                    // Middle rows get 5px of padding. The first row is widened to 10px on top and
                    // the last to 20px below, so a single item gets both: 10px top and 20px
                    // bottom.
                    if (i == 0 || i + 1 == item_count)
                    {
                        item_padding_str = string.Format("style=\"padding-top:{0}px;padding-bottom:{1}px\"",
                                                        (i == 0 ? 10 : 5), (i + 1 == item_count ? 20 : 5));
                    }

                    sb.AppendFormat("<tr><td {0}>{1}. ", item_padding_str, i + 1);
                    AppendTermResultItem(sb, item, spec);
                    sb.AppendLine("</td></tr>");
                }

                sb.AppendLine("</TABLE>");
            }
            else
            {
                sb.AppendLine("<TABLE style=\"width:100%\">");
                sb.AppendFormat("<tr><td {0}>", padding_str_first_last);
                for (int i = 0; i < item_count; ++i)
                {
                    var item = res.item_list[i];

                    if (i > 0)
                    {
                        sb.Append(" &nbsp;|&nbsp; ");
                    }
                    AppendTermResultItem(sb, item, spec);
                }

                sb.AppendLine("</td></tr></TABLE>");
            }
        }

        private void AppendTermResultItem(StringBuilder sb, TermResultItem item, TermResultDisplaySpec spec)
        {
            if (string.IsNullOrEmpty(item.alt_text))
            {
                sb.AppendFormat("<A HREF=\"{0}k2x_{1}_{2}.htm\">{2}</A>", fake_link_prefix_, (int)(CheckForXType.ToDoc), System.Web.HttpUtility.HtmlEncode(item.text));
            }
            else
            {
                sb.AppendFormat("<A HREF=\"{0}k2x_{1}_{2}.htm\">{2}</A> ({3})", fake_link_prefix_, (int)(CheckForXType.ToDoc), System.Web.HttpUtility.HtmlEncode(item.text), System.Web.HttpUtility.HtmlEncode(item.alt_text));
            }

            if (!string.IsNullOrEmpty(item.ext_text))
            {
                sb.AppendFormat(": {0}", System.Web.HttpUtility.HtmlEncode(item.ext_text));
            }
        }

        // Free translation
        private void AppendTranslationResponse(StringBuilder sb, AutoTranslationResponse response)
        {
            // Splits the translation on newlines and trims carriage returns from both ends of each
            // piece, so CRLF and LF text both render one line per <BR>; 'a\r\nb' gives 'a<BR>b'. A
            // null translation still writes an empty paragraph and the credit line.
            char[] sep = new char[] { '\n' };
            string[] sent_arr = null;
            if (response.auto_translation != null)
            {
                sent_arr = response.auto_translation.Split(sep);
            }

            // Language
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            // Translation
            int sent_count = sent_arr == null ? 0 : sent_arr.Length;
            sb.AppendLine("<P>");
            for (int i = 0; i < sent_count; ++i)
            {
                if (i > 0)
                {
                    sb.AppendLine("<BR>");
                }
                string sent_escape = System.Web.HttpUtility.HtmlEncode(sent_arr[i].Trim(new char[] { '\r' }));
                sb.AppendLine(sent_escape);
            }
            sb.AppendLine("</P>");

            // Source
            sb.AppendLine("<P style=\"text-align:right\">");
            // The translated text is followed by a right-aligned rule and a small-font credit line
            // that links to the translation provider.
            sb.AppendLine("<HR>");
            string provider_href = "https://transmart.qq.com";
            string provider_caption = is_en ? "Tencent TranSmart" : "腾讯TranSmart";

            string source_info;
            if (is_en)
            {
                source_info = string.Format("Powered by <A HREF=\"{0}\">{1}</A>", provider_href, provider_caption);
            }
            else
            {
                source_info = string.Format("翻译结果由<A HREF=\"{0}\">{1}</A>提供", provider_href, provider_caption);
            }

            sb.AppendLine("<FONT size=\"-1\">");
            sb.AppendLine(source_info);
            sb.AppendLine("</FONT>");

            sb.AppendLine("</P>");
        }

        // Poetry
        private void AppendPoetryResponse(StringBuilder sb, PoetryResponse response)
        {
            // Centers each poem, with its lines separated by <BR> and poems separated by <HR>.
            // Each poem's sentences list is indexed without a null check.
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            int poem_count = response.item_list == null ? 0 : response.item_list.Count;

            sb.AppendLine("<BR>");
            for (int i = 0; i < poem_count; ++i)
            {
                if (i > 0)
                {
                    sb.AppendLine("<HR>");
                }

                Poem poem = response.item_list[i];

                sb.AppendLine("<P style=\"text-align:center\">");
                for (int s = 0; s < poem.sentences.Count; ++s)
                {
                    if (s > 0)
                    {
                        sb.AppendLine("<BR>");
                    }

                    sb.AppendLine(System.Web.HttpUtility.HtmlEncode(poem.sentences[s]));
                }
                sb.AppendLine("</P>");
            }
        }

        // Couplet
        private void AppendCoupletResponse(StringBuilder sb, CoupletResponse response)
        {
            // Shows only the first couplet whose chosen character form has at least two lines; the
            // break below stops the loop. char_type 1 picks the complex form and any other value
            // the simplified one. A non-zero couplet_order selects right-to-left order.
            PoetryConfiguration poetry_cfg = config_data_.ElsaRioConfig.poetry_config;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            bool use_simp = poetry_cfg.char_type != 1;
            bool is_right_order = poetry_cfg.couplet_order != 0;

            int couplet_count = response.item_list == null ? 0 : response.item_list.Count;

            sb.AppendLine("<BR>");
            for (int i = 0; i < couplet_count; ++i)
            {
                Couplet download_couplet = response.item_list[i];

                CoupletItem couplet = null;
                if (download_couplet != null)
                {
                    couplet = use_simp ? download_couplet.simplified : download_couplet.complex;
                }

                if (couplet != null && couplet.content != null && couplet.content.Count >= 2)
                {
                    string top_scroll = couplet.top_scroll;
                    // In right-to-left order the top scroll's characters are reversed for the
                    // table, so 'ABCD' becomes 'DCBA'. The plain-text copy below keeps the stored
                    // order.
                    if (is_right_order && !string.IsNullOrEmpty(couplet.top_scroll))
                    {
                        StringBuilder sb_scroll = new StringBuilder();
                        for (int last = couplet.top_scroll.Length - 1; last >= 0; --last)
                        {
                            sb_scroll.Append(couplet.top_scroll[last]);
                        }

                        top_scroll = sb_scroll.ToString();
                    }

                    // 生成HTML
                    string td_prefix = "<FONT color=\"#FBF128\">";
                    string td_suffix = "</FONT>";
                    string[] content_padding = new string[] {
                        "<TD bgcolor=\"#DA3633\" style=\"padding:5px\">"
                    };

                    sb.AppendLine("<TABLE align=\"center\">");

                    // 横批
                    if (!string.IsNullOrEmpty(top_scroll))
                    {
                        sb.Append("<TR><TD></TD><TD>&nbsp;&nbsp;</TD>");
                        sb.AppendFormat("{0}{1}{3}{2}</TD>", content_padding[0], td_prefix, td_suffix, System.Web.HttpUtility.HtmlEncode(top_scroll));
                        sb.Append("<TD>&nbsp;&nbsp;</TD><TD></TD></TR>\r\n");
                    }

                    // 上联与下联
                    int upper_i = is_right_order ? 1 : 0;
                    int lower_i = is_right_order ? 0 : 1;
                    // Each table row holds the j-th character of both lines, so the lines read
                    // downward in two columns, and the shorter line sets the row count. In
                    // right-to-left order the second line takes the left column: lines 'ABC' and
                    // 'XYZ' give rows X…A, Y…B, Z…C.
                    int line_count = Math.Min(couplet.content[0].Length, couplet.content[1].Length);
                    for (int j = 0; j < line_count; ++j)
                    {
                        sb.AppendFormat("<TR>{0}{1}{3}{2}</TD><TD></TD><TD></TD>", content_padding[0], td_prefix, td_suffix, System.Web.HttpUtility.HtmlEncode(couplet.content[upper_i][j]));
                        sb.AppendFormat("<TD></TD>{0}{1}{3}{2}</TD></TR>\r\n", content_padding[0], td_prefix, td_suffix, System.Web.HttpUtility.HtmlEncode(couplet.content[lower_i][j]));
                    }

                    sb.Append("</FONT>");
                    sb.AppendLine("</TABLE>");
                    sb.AppendLine("<BR><BR>");

                    // Normal text
                    sb.AppendLine("<P style=\"text-align:center\">");
                    // Below the table, both lines are repeated as bold text in stored order,
                    // followed by the top scroll when there is one.
                    sb.AppendFormat("<B>{0}</B><BR><B>{1}</B>\r\n",
                        System.Web.HttpUtility.HtmlEncode(couplet.content[0]),
                        System.Web.HttpUtility.HtmlEncode(couplet.content[1]));
                    if (!string.IsNullOrEmpty(couplet.top_scroll))
                    {
                        string top_caption = is_en ? "Top scroll" : "横批";
                        sb.AppendFormat("<BR>{0}: <B>{1}</B>\r\n", top_caption, System.Web.HttpUtility.HtmlEncode(couplet.top_scroll));
                    }
                    sb.AppendLine("</P>");

                    // Only one couplet is drawn. Later items are not shown, even if they are
                    // valid.
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the row-writing overload, this one writes inline text only and reads each
        /// highlight pair as start and length, not start and end. Example: 'deep learning models'
        /// with [[5,8]] gives 'deep &lt;b&gt;learning&lt;/b&gt; models', and last_pos becomes 13. A
        /// null highlight list writes the whole text encoded.
        /// </summary>
        private void AppendTextWithHighlights(StringBuilder sb, TextWithHighlights text)
        {
            var hl_list = text.highlights;
            string hl_head = "<b>";
            string hl_tail = "</b>";

            string substr;
            int last_pos = 0;
            int hl_count = hl_list == null ? 0 : hl_list.Count;
            for (int k = 0; k < hl_count; ++k)
            {
                var hl_pos = hl_list[k];
                if (hl_pos.Count >= 2)
                {
                    if (hl_pos[0] > last_pos)
                    {
                        substr = text.str.Substring(last_pos, hl_pos[0] - last_pos);
                        sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                    }

                    sb.Append(hl_head);
                    substr = text.str.Substring(hl_pos[0], hl_pos[1]);
                    sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
                    sb.Append(hl_tail);
                    last_pos = hl_pos[0] + hl_pos[1];
                }
            }

            if (text.str.Length > last_pos)
            {
                substr = text.str.Substring(last_pos);
                sb.Append(System.Web.HttpUtility.HtmlEncode(substr));
            }
        }

        /// <summary>
        /// Writes the statistics summary, then a table with a heading row for each error and a row
        /// for each of its suggestions.
        /// </summary>
        private void AppendErrorList(StringBuilder sb, ErrorDetectionData error_data, ICSharpCode.AvalonEdit.TextEditor text_editor)
        {
            bool use_text_link = config_data_.ElsaRioConfig.use_text_link;
            bool is_dark = config_data_.Preferences.ui_theme == InterfaceTheme.Dark;
            bool is_en = (config_data_.InterfaceLanguage == LanguageId.En);

            // Error list
            AppendErrorStatistics(sb, text_editor, error_data, false);

            var error_list = error_data.error_list;
            int error_count = (error_list == null ? 0 : error_list.Count);
            if (error_count <= 0)
            {
                return;
            }

            sb.AppendLine("<TABLE>");

            StringBuilder error_sent = new StringBuilder();

            int item_no = 0;
            for (int i = 0; i < error_count; ++i)
            {
                RefinedErrorItem error_item = error_list[i];
                // line_id is 1-based. An entry that points past the document's last line is
                // skipped, and so is one whose end lies beyond its line's current length, so
                // entries that no longer fit an edited document are dropped instead of throwing.
                int row_number = error_item.line_id;
                if (row_number - 1 >= text_editor.Document.LineCount)
                {
                    continue;   // Invalid row number
                }

                ICSharpCode.AvalonEdit.Document.DocumentLine line = text_editor.Document.Lines[row_number - 1];
                string sent = text_editor.Document.GetText(line.Offset, line.Length);
                int error_type = error_item.error_type;

                if (error_item.pos.end > sent.Length)
                {
                    continue;   // Found wrong pos
                }

                string font_color_red = "";
                string font_color_red_tail = "";

                // Location
                OffsetRange sub_pos = error_item.pos;

                string src_token = sent.Substring(sub_pos.start, sub_pos.Length());

                error_sent.Clear();
                int fore_word_count = 3;
                int aft_word_count = 3;
                // The context reaches up to 3 words before and after the error, with 20 passed to
                // StringUtil as a further limit. '...' marks context that stops short of the
                // line's start or end.
                int fore_start = StringUtil.PositionBeforeWords(sent, sub_pos.start, fore_word_count, 20);
                int aft_end = StringUtil.PositionAfterWords(sent, sub_pos.end, aft_word_count, 20);
                if (fore_start > 0)
                {
                    error_sent.Append("...");
                }
                if (sub_pos.start > fore_start)
                {
                    error_sent.Append(HttpUtility.HtmlEncode(sent.Substring(fore_start, sub_pos.start - fore_start)));
                }
                error_sent.AppendFormat("<b><u>{0}{2}{1}</u></b>", font_color_red, font_color_red_tail, HttpUtility.HtmlEncode(src_token));
                if (sub_pos.end < aft_end)
                {
                    error_sent.Append(HttpUtility.HtmlEncode(sent.Substring(sub_pos.end, aft_end - sub_pos.end)));
                }
                if (aft_end < sent.Length)
                {
                    error_sent.Append("...");
                }

                // item_no counts only the entries that are written, so the visible numbering has
                // no gaps when entries are skipped.
                item_no++;

                // Line (Head line)
                sb.AppendFormat("<tr class=\"result_row\"><td></td>");
                sb.AppendFormat("<td colspan=\"2\" style=\"padding-right:10px\">{0}.&nbsp;\"{1}\":</td>", item_no, error_sent.ToString());

                // Line number and location link
                sb.Append("<td nowrap align=\"right\">");
                if (is_en)
                {
                    sb.AppendFormat("[<a href=\"{0}locate_{1}_{2}_{3}_{4}_{5}.html\">Ln {1}</a>]", fake_link_prefix_, row_number, sub_pos.start, sub_pos.Length(), fore_start, aft_end - fore_start);
                }
                else
                {
                    sb.AppendFormat("[<a href=\"{0}locate_{1}_{2}_{3}_{4}_{5}.html\">Ln {1}</a>]", fake_link_prefix_, row_number, sub_pos.start, sub_pos.Length(), fore_start, aft_end - fore_start);
                }
                sb.Append("</td></tr>\r\n");

                // Can't use padding on table
                for (int j = 0; j < error_item.sub_items.Count; ++j)
                {
                    var item = error_item.sub_items[j];

                    // Only the last suggestion row gets 20px of bottom padding, which separates
                    // one error entry from the next. The spacing is set on cells, as the note
                    // above says.
                    int padding_bottom = (j + 1 == error_item.sub_items.Count ? 20 : 0);

                    sb.AppendFormat("<tr><td></td><td style=\"padding-bottom:{0}px;padding-right:10px\">", padding_bottom);
                    // ErrorCorrection.BuildErrorHtmlString returns the suggestion as ready-made
                    // HTML. The description after it is encoded here.
                    string sub_error_str = ErrorCorrection.BuildErrorHtmlString(sent, item, error_type, is_en);
                    sb.AppendFormat("&nbsp;&nbsp;{0}", sub_error_str);
                    if (is_en && !string.IsNullOrEmpty(item.item.description_en))
                    {
                        sb.AppendFormat(": {0}", HttpUtility.HtmlEncode(item.item.description_en));
                    }
                    else if (!is_en && !string.IsNullOrEmpty(item.item.description_zh))
                    {
                        sb.AppendFormat(": {0}", HttpUtility.HtmlEncode(item.item.description_zh));
                    }

                    sb.AppendFormat("<td></td><td nowrap align=\"right\" style=\"padding-bottom: {0}px\">", padding_bottom);

                    // Ignore
                    string item_ignore_caption = is_en ? "Ignore" : "忽略";
                    string item_ignore_text = use_text_link ? item_ignore_caption : GetImageSpec("ignore.png", item_ignore_caption, is_dark, 25, 25);
                    // ignore_{i}_{j} and adopt_{i}_{j} name the error by its 0-based position in
                    // error_list and the suggestion by its 0-based position in sub_items. Because
                    // i counts skipped entries too, it can differ from the shown item_no.
                    sb.AppendFormat("<a href=\"{0}ignore_{1}_{2}.html\" title=\"{3}\">{4}</a>", fake_link_prefix_, i, j, item_ignore_caption, item_ignore_text);

                    // Adopt
                    string item_adopt_caption = is_en ? "Adopt" : "采纳";
                    string item_adopt_text = use_text_link ? item_adopt_caption : GetImageSpec("check.png", item_adopt_caption, is_dark, 25, 25);
                    sb.AppendFormat("| <a href=\"{0}adopt_{1}_{2}.html\" title=\"{3}\">{4}</a>", fake_link_prefix_, i, j, item_adopt_caption, item_adopt_text);

                    sb.Append("</td></tr>\r\n");
                }
            }

            sb.AppendLine("</TABLE>");
        }

        #region Functions related to header and style

        /// <summary>
        /// Writes the document head: a UTF-8 content type, a &lt;base&gt; pointing at the res
        /// folder under ConfigDir so relative image paths resolve there, an optional encoded title,
        /// and a style block. The styles set the cursor, font, table borders, row hover, link
        /// colors and scrollbar colors. MathJax scripts are added when the page style asks for
        /// math.
        /// </summary>
        public void AppendHeader(StringBuilder sb, WebPageStyle page_style = null, string title = null, bool use_wait_cursor = false, int font_size = 0, InterfaceTheme theme = InterfaceTheme.Unknown)
        {
            sb.AppendLine("<HEADER>");
            sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
            sb.AppendFormat("<base href=\"{0}/res/\">\r\n", config_data_.ConfigDir);
            if (!string.IsNullOrEmpty(title))
            {
                sb.AppendFormat("<title>{0}</title>\r\n", HttpUtility.HtmlEncode(title));
            }

            sb.AppendLine("<style type=\"text/css\">");

            // Cursor
            if (use_wait_cursor)
            {
                sb.AppendLine("* { cursor: wait; }");
            }

            // Font size
            int font_size_global = this.config_data_.Preferences.html_font_size;
            // Font size precedence is a positive page_style.FontSizeP, then a non-zero font_size
            // argument, then the global preference. With preference 14 and font_size 24 the page
            // uses 24px; adding FontSizeP 18 makes it 18px.
            int font_size_px = (font_size == 0 ? font_size_global : font_size);
            if (page_style != null && page_style.FontSizeP > 0)
            {
                font_size_px = page_style.FontSizeP;
            }

            sb.AppendFormat("* {{ font-size: {0}px; }}\r\n", font_size_px);
            sb.AppendFormat("* {{ font-family: \"{0}\"; }}\r\n", config_data_.GetFontFamily());

            // Table-related
            // Use this with border-collapse: collapse, so that when setting bottom of middle elemnet to 0px gives no line.
            sb.AppendLine("table { border-collapse: collapse; }");
            sb.AppendLine("tr { border: solid; border-width: 1px 0px; }");
            sb.AppendLine("tr:first-child { border-top: none; }");
            sb.AppendLine("tr:last-child { border-bottom: none; }");
            // Add highlight style for rows.
            sb.AppendLine(".result_row:hover { background-color: lightcyan; color: blue; }");

            // Color
            if (theme == InterfaceTheme.Unknown)
            {
                // Unknown means the configured theme, which lets DisplaySimpleText use a different
                // theme for a single page.
                theme = config_data_.Preferences.ui_theme;
            }
            bool is_dark = (theme == InterfaceTheme.Dark);
            bool is_blue = (theme == InterfaceTheme.Blue);
            ThemeColorSet color_set = color_theme_.GetColorSet(theme);

            sb.AppendFormat("a:link {{ color: rgb({0},{1},{2}); background-color: transparent; text-decoration: underline; }}\n", color_set.LinkForeground.R, color_set.LinkForeground.G, color_set.LinkForeground.B);
            sb.AppendFormat("a:visited {{ color: rgb({0},{1},{2}); background-color: transparent; text-decoration: underline; }}", color_set.LinkForeground.R, color_set.LinkForeground.G, color_set.LinkForeground.B);

            // [Dark mode] set some thing
            if (is_dark)
            {
                // The scrollbar-*-color properties are read by the Internet Explorer engine behind
                // the WPF WebBrowser. The dark theme uses fixed greys, and other themes take the
                // colors from their color set.
                sb.AppendLine("BODY {");
                sb.AppendLine("scrollbar-face-color: #404040;");
                sb.AppendLine("scrollbar-highlight-color: #202020;");
                sb.AppendLine("scrollbar-3dlight-color: #404040;");
                sb.AppendLine("scrollbar-darkshadow-color: #202020;");
                sb.AppendLine("scrollbar-shadow-color: #202020;");
                sb.AppendLine("scrollbar-arrow-color: #606060;");
                sb.AppendLine("scrollbar-track-color: #202020;");
                sb.AppendLine("}");
            }
            else
            {
                sb.AppendLine("BODY {");
                sb.AppendFormat("scrollbar-face-color: rgb({0},{1},{2});\n", color_set.ScrollBarThumbBackground.R, color_set.ScrollBarThumbBackground.G, color_set.ScrollBarThumbBackground.B);
                sb.AppendFormat("scrollbar-highlight-color: rgb({0},{1},{2});\n", color_set.ScrollBarBorder.R, color_set.ScrollBarBorder.G, color_set.ScrollBarBorder.B);
                sb.AppendFormat("scrollbar-3dlight-color: rgb({0},{1},{2});\n", color_set.ScrollBarBorder.R, color_set.ScrollBarBorder.G, color_set.ScrollBarBorder.B);
                sb.AppendFormat("scrollbar-darkshadow-color: rgb({0},{1},{2});\n", color_set.ScrollBarThumbBackground.R, color_set.ScrollBarThumbBackground.G, color_set.ScrollBarThumbBackground.B);
                sb.AppendFormat("scrollbar-shadow-color: rgb({0},{1},{2});\n", color_set.ScrollBarBorder.R, color_set.ScrollBarBorder.G, color_set.ScrollBarBorder.B);
                sb.AppendFormat("scrollbar-arrow-color: rgb({0},{1},{2});\n", color_set.ScrollBarForeground.R, color_set.ScrollBarForeground.G, color_set.ScrollBarForeground.B);
                sb.AppendFormat("scrollbar-track-color: rgb({0},{1},{2});\n", color_set.ScrollBarBackground.R, color_set.ScrollBarBackground.G, color_set.ScrollBarBackground.B);
                sb.AppendLine("}");
            }

            sb.AppendLine("</style>");

            // EnableMathStyle is checked only when a page style is passed. Pages built without one
            // never load the math scripts.
            if (page_style != null && page_style.EnableMathStyle)
            {
                AppendHtmlMathScript(sb);
            }

            sb.AppendLine("</HEADER>");
        }

        /// <summary>
        /// Loads MathJax from a CDN, so math renders only with network access. TeX input is
        /// configured with $...$ and \(...\) for inline math and $$...$$ and \[...\] for display
        /// math. Text inside links, code, pre, script and similar tags is left alone.
        /// </summary>
        private void AppendHtmlMathScript(StringBuilder sb)
        {
            sb.AppendLine("<script type=\"text/javascript\" async src=\"https://cdnjs.cloudflare.com/ajax/libs/mathjax/2.7.7/MathJax.js?config=TeX-AMS-MML_HTMLorMML\"></script>");
            sb.AppendLine("<script type=\"text/x-mathjax-config;executed=true\">");
            sb.AppendLine("    window.MathJax.Hub.Config({");
            sb.AppendLine("        jax: [\"input/TeX\", \"output/HTML-CSS\"],");
            sb.AppendLine("        tex2jax: {");
            sb.AppendLine("            inlineMath: [['$', '$'], ['\\(', '\\)']],");
            sb.AppendLine("            displayMath: [['$$', '$$'], ['\\[', '\\]']],");
            sb.AppendLine("            skipTags: [\"script\", \"noscript\", \"style\", \"textarea\", \"pre\", \"code\", \"a\"]");
            sb.AppendLine("        },");
            sb.AppendLine("        \"HTML-CSS\": {");
            sb.AppendLine("            availableFonts: [\"STIX\", \"TeX\"],");
            sb.AppendLine("        }");
            sb.AppendLine("    });");
            sb.AppendLine("</script>");
        }

        /// <summary>
        /// Opens the body with background and text colors from the theme's editor colors.
        /// oncontextmenu returns false by default, which suppresses the browser's context menu, and
        /// returns true when enable_context_menu is set.
        /// </summary>
        public void AppendBodyStart(StringBuilder sb, bool enable_context_menu = false, InterfaceTheme theme = InterfaceTheme.Unknown)
        {
            if (theme == InterfaceTheme.Unknown)
            {
                theme = config_data_.Preferences.ui_theme;
            }
            var color_set = color_theme_.GetColorSet(theme);

            sb.AppendFormat("<BODY oncontextmenu =\"return {0};\"", enable_context_menu ? "true" : "false");
            sb.AppendFormat(" style=\"background-color:rgb({0},{1},{2});color:rgb({3},{4},{5})\"",
                        color_set.EditorBackground.R, color_set.EditorBackground.G, color_set.EditorBackground.B,
                        color_set.Foreground.R, color_set.Foreground.G, color_set.Foreground.B);
            sb.AppendLine(">");
        }

        #endregion Functions related to header and style

    }
}
