/*
 * Holds settings objects for the editor window and the writing assistant, mostly as plain public
 * fields. DomainMap translates between DomainId values and their English or Chinese names once
 * Init has filled its three tables. ElsaRioConfiguration groups the cloud IME, poetry and
 * assistant options. It also keeps a separate DomainId per assistant tab, read and written through
 * GetDomainId and SetDomainId, and a capped query history per K2xTypeId.
 */
using Effidit.Properties;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Media;
using System.Runtime.Caching;
using ICSharpCode.AvalonEdit.Rendering;

namespace Effidit
{
    // ------------------------------------------------------------------------------------
    //
    // related with MainWindow. 
    //
    // ------------------------------------------------------------------------------------

    public class ColorThemeSpec
    {
        public Color background;
        public Color editor_background;
        public Color selection_background;
        public Color foreground;
        public Color link_foreground;
        public Color ime_background;
        public Color ime_border;
        public Color ime_sel_background;
        public Color ime_foreground;
        public Color ime_foreground_ex;
    }

    public class SymbolShowing
    {
        public bool line_endings;
        public bool tabs;
        public bool box_for_ctrl;
    }

    public class AutoFormatSpec
    {
        /// <summary>
        /// Read by AvalonEditHelper.AutoFormat. indentation replaces the leading spaces of each
        /// non-blank line, and adding_empty_lines blank lines go before every non-blank line; when
        /// it is above zero, existing blank lines are dropped. The two flags turn on symbol
        /// conversion and space collapsing, and with both off, lines are only reindented.
        /// </summary>
        public string indentation;
        public int adding_empty_lines;
        public bool to_full_width_symbols;
        public bool delete_redundant_spaces;
    }

    public class WebSearchEngineSpec
    {
        /// <summary>
        /// Display names and URLs of one search engine in English and Chinese; Set fills all four
        /// at once.
        /// </summary>
        public string EnName;
        public string ZhName;
        public string EnUrl;
        public string ZhUrl;

        public void Set(string en_name, string zh_name, string en_url, string zh_url)
        {
            EnName = en_name;
            ZhName = zh_name;
            EnUrl = en_url;
            ZhUrl = zh_url;
        }
    }


    // ------------------------------------------------------------------------------------
    //
    // related with cre_smart
    //
    // ------------------------------------------------------------------------------------

    public class DomainMap
    {
        public void Init()
        {
            // Must run before any lookup: until then IdToName returns "" and NameToId returns
            // General. Assigning through the indexer makes a repeated call overwrite entries
            // rather than throw. The English and the Chinese name both map back to the same id.
            id_to_en_name_[DomainId.General] = "General";
            id_to_en_name_[DomainId.Academic] = "Academic";

            id_to_zh_name_[DomainId.General] = "通用领域";
            id_to_zh_name_[DomainId.Academic] = "学术领域";

            name_to_id_["通用领域"] = DomainId.General;
            name_to_id_["General"] = DomainId.General;

            name_to_id_["学术领域"] = DomainId.Academic;
            name_to_id_["Academic"] = DomainId.Academic;
        }

        public string IdToName(DomainId id, LanguageId lang_id)
        {
            // LanguageId.Zh selects the Chinese names and any other language gets the English
            // ones. An id with no entry gives an empty string.
            Dictionary<DomainId, string> name_map = lang_id == LanguageId.Zh ? id_to_zh_name_ : id_to_en_name_;

            string name;
            if (!name_map.TryGetValue(id, out name))
                return "";
            else
                return name;
        }

        /// <summary>
        /// Unknown names fall back to General, and a null name throws ArgumentNullException from
        /// TryGetValue.
        /// </summary>
        public DomainId NameToId(string name_str)
        {
            DomainId id = DomainId.General;
            if (!name_to_id_.TryGetValue(name_str, out id))
                return DomainId.General;
            else
                return id;
        }

        private Dictionary<DomainId, string> id_to_en_name_ = new Dictionary<DomainId, string>();
        private Dictionary<DomainId, string> id_to_zh_name_ = new Dictionary<DomainId, string>();
        private Dictionary<string, DomainId> name_to_id_ = new Dictionary<string, DomainId>();
    }

    public class CloudImeConfig
    {
        public bool enable_cloud_ime = true; // may disabled when offline. 
        public bool is_zh_ime = true;
        public int en_delay = 250;

        public bool enable_symbol_ime_zh;
        public bool enable_symbol_ime_en;
        public Color default_background_color;
        public Color ime_text_background_color;

        /// <summary>
        /// Reads the symbol-IME flag that matches the current IME language, as set by is_zh_ime.
        /// GetTextToAssistant_ZhIme uses it to decide whether a converted symbol stays in the
        /// pending input.
        /// </summary>
        public bool IsSymbolImeEnabled()
        {
            return (is_zh_ime && enable_symbol_ime_zh) || (!is_zh_ime && enable_symbol_ime_en);
        }
    }

    public class PoetryConfiguration
    {
        public int len = -1; // -1 for all, or a specific targetid. :-)
        public int hit_type = 1;
        public PoetryTypeId type_id;

        public int char_type;
        public int couplet_order;
        
    }



    // ------------------------------------------------------------------------------------
    //
    // ElsaRioConfiguration
    //
    // ------------------------------------------------------------------------------------

    public class KeywordHistory
    {
        /// <summary>
        /// current is the last query passed to UpdateHistory, even an empty one. past holds earlier
        /// non-empty queries, newest first, as UpdateHistory keeps them.
        /// </summary>
        public string current;
        public List<string> past;
    }



    public class ElsaRioConfiguration
    {
        public CloudImeConfig ime = new CloudImeConfig();

        public K2xTypeId k2x_type = K2xTypeId.Sentence;
        public Dictionary<K2xTypeId, KeywordHistory> k2x_history_map = new Dictionary<K2xTypeId, KeywordHistory>();


        public PoetryConfiguration poetry_config = new PoetryConfiguration();


        public bool enable_auto_error_detection;
        public int error_show_style = 0; // 0 for perfoct replace, 1 for error positioning.
        public bool use_text_link = false;

        public ElsaRioOtherFnId other_fn_id; // used in functions except auto complete.

        public TextStyleId text_style;
        public PolishingTypeId polishing_type;


        public SentenceIrTargetLang sentence_ir_target_lang;
        public int cross_lang_ir_len = 0;


        // internal config for tab index
        public int tab_index_k2w;
        public int tab_index_k2s;

        /// <summary>The domain chosen in the writing assistant setup: the one every request reads.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public DomainId domain
        {
            // Get returns only domain_completion, while set writes the same value to all three
            // per-tab fields. JsonIgnore keeps this combined view out of the JSON, so only the
            // three fields are stored.
            get { return domain_completion; }
            set { domain_completion = value; domain_k2s = value; domain_k2d = value; }
        }
        public DomainId domain_completion;

        public DomainId domain_k2s;
        public DomainId domain_k2d;

        /// <summary>
        /// AutoComplete reads domain_completion, and K2X reads the field for the current k2x_type
        /// (Sentence or Doc). Any other tab, or any other k2x_type, gives General.
        /// </summary>
        public DomainId GetDomainId(ElsaRioTabIndex tab_idx)
        {
            DomainId dom_id = DomainId.General;

            if (tab_idx == ElsaRioTabIndex.AutoComplete)
            {
                dom_id = domain_completion;
            }
            else if (tab_idx == ElsaRioTabIndex.K2X)
            {
                switch (k2x_type)
                {
                    case K2xTypeId.Sentence:
                        dom_id = domain_k2s;
                        break;
                    case K2xTypeId.Doc:
                        dom_id = domain_k2d;
                        break;
                }
            }

            return dom_id;
        }

        /// <summary>
        /// Unlike GetDomainId, this treats every tab other than AutoComplete as K2X and writes the
        /// field for the current k2x_type. A k2x_type other than Sentence or Doc writes nothing.
        /// </summary>
        public void SetDomainId(DomainId domain_id, ElsaRioTabIndex tab_idx)
        {
            if (tab_idx == ElsaRioTabIndex.AutoComplete)
            {
                domain_completion = domain_id;
            }
            else
            {
                switch (k2x_type)
                {
                    case K2xTypeId.Sentence:
                        domain_k2s = domain_id;
                        break;
                    case K2xTypeId.Doc:
                        domain_k2d = domain_id;
                        break;
                }
            }
        }

        public K2xTypeId GetK2xType()
        {
            return k2x_type;
        }

        /// <summary>
        /// Creates the entry and its list when they are missing, sets current even for an empty
        /// query, and moves a non-empty query to the front. Any earlier copy is removed first, and
        /// the oldest entry is dropped only when ten still remain after that. With ten entries that
        /// do not hold the query, the last one goes and the query is added, leaving ten; with the
        /// query among the ten, it simply moves to the front.
        /// </summary>
        public void UpdateHistory(K2xTypeId id, string query)
        {
            KeywordHistory hist = null;

            if (!k2x_history_map.TryGetValue(id, out hist) || hist == null)
            {
                hist = new KeywordHistory();
                k2x_history_map[id] = hist;
            }

            if (hist.past == null)
            {
                hist.past = new List<string>();
            }

            int MAX_SZ = 10;

            hist.current = query;

            if (!string.IsNullOrEmpty(query))
            {
                hist.past.Remove(query);

                if (hist.past.Count >= MAX_SZ)
                {
                    hist.past.RemoveAt(hist.past.Count - 1);
                }

                hist.past.Insert(0, query);
            }
        }
    }
}
