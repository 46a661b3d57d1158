/*
 * Request payload classes built as plain public fields with defaults, so a caller fills in only
 * what a call needs. Nested objects such as the header, the segment list, the option groups and
 * the translation source and target are created up front, so callers can assign their sub-fields
 * without null checks. ImeSession is the exception: it stays null on ElsaRioRequest until it is
 * set. RequestHeader starts with only user_type filled in.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Effidit {
public class RequestHeader
{
    public string fn = null;
    public string domain = null;
    public string style = null;
    public string uuid = null;
    public string code = null;
    public string user_type = "effidit_client";
}


public class Segment
{
    public string str;
    public string status;
    public int type;
    public int offset;
    public int len;
}


public class ImeSession
{
    public string pinyin;
    public int pos;
    public string word_prefix;

    public void Clear() {
        this.pinyin = null;
        this.pos = 0;
        this.word_prefix = null;
    }

    /// <summary>
    /// True when any of the three parts is missing. For example, pos 3 with pinyin "ni" but an
    /// empty word_prefix still counts as empty, and so does any session after Clear().
    /// </summary>
    public bool IsEmpty() {
        return (this.pos == 0 || string.IsNullOrEmpty(this.pinyin) || string.IsNullOrEmpty(this.word_prefix));
    }
}

public class ElsaRioRequest
{
    public RequestHeader header = new RequestHeader();
    public List<Segment> segment_list = new List<Segment>();
    public int k = 10;
    public int len = 60;
    public string target_lang;
    /// <summary>
    /// Left null here, unlike header and segment_list, so code reading a request must check it
    /// before calling Clear() or IsEmpty().
    /// </summary>
    public ImeSession session;
}

public class ElsaRioInput_PromptGen
{
    public string query;
    public string prefix;
}

public class ElsaRioReportRequest_Std
{
    public string module_name;
    public string request;
    public string response;
    public string score;
    public RequestHeader header = new RequestHeader();
}

public class ElsaRioReportRequest_PromptGen
{
    public string module_name;
    public ElsaRioInput_PromptGen request;
    public string response;
    public string score;
    public RequestHeader header = new RequestHeader();
}

public class TextNormOptions
{
    public bool restore_case = true;
}

public class WordSegOptions
{
    public bool enable = false;
}

public class PosTaggingOptions
{
    public bool enable = false;
}

public class NerOptions
{
    public bool enable = false;
}

public class TextCatOptions
{
    public bool enable = false;
}

public class TexSmartOptions
{
    /// <summary>
    /// By default, text normalization restores case and the other four stages are disabled, so a
    /// request switches on only the stages it needs.
    /// </summary>
    public TextNormOptions text_norm = new TextNormOptions();
    public WordSegOptions word_seg = new WordSegOptions();
    public PosTaggingOptions pos_tagging = new PosTaggingOptions();
    public NerOptions ner = new NerOptions();
    public TextCatOptions text_cat = new TextCatOptions();
}

public class TexSmartRequest
{
    public RequestHeader header = new RequestHeader();
    public string str;
    public TexSmartOptions options = new TexSmartOptions();
}

public class TextBlockAndLang
{
    public string lang;
    public string text_block;
}

public class AutoTranslationRequest
{
    public RequestHeader header = new RequestHeader();
    public TextBlockAndLang source = new TextBlockAndLang();
    public TextBlockAndLang target = new TextBlockAndLang();
    public string text_domain;
    public string text_style;
}

}
