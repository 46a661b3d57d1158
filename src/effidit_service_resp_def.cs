/*
 * Response classes: a standard header with return code, message and timing, general result items,
 * and the item shapes for document search and error correction. StdResponseItem is the general
 * item, and besides its fields it derives an IME candidate's unconverted pinyin tail from ext_str.
 * PolishRequestItem is the one request-side class here and stores its numeric type as a string.
 */
using System.Collections.Generic;

namespace Effidit
{
public class StdResponseHeader
{
    public string ret_code;
    public string ret_msg;
    public float time_cost_ms;
}

public class NextWordItem
{
    public string word;
    public float score;
}

public class StdResponseItem
{
    public int rank;
    public float score;
    public string type;
    public string raw_text;
    public string text;
    public List<NextWordItem> items;
    public string suggestion;
    public List<string> digest;
    public List<StdSuggestionItem> items_for_phrase;
    public List<List<int>> highlights;
    public string ext_str;
    public string suffix_str;
    public string source_str;
    public bool is_adjusted;

    /// <summary>
    /// The input that an IME candidate was made from (the pinyin or letters sent from the caret on).
    /// </summary>
    public string InputStr { get { return source_str; } }

    /// <summary>
    /// The pinyin that a candidate leaves unconverted: the Latin letters that end ext_str after its
    /// Chinese characters, e.g. "ren" of "北京ren"; empty when it converts all of it.
    /// </summary>
    public string ImePinyinSuffix()
    {
        if (string.IsNullOrEmpty(ext_str))
            return "";
        // Scans backward from the end over ASCII letters and apostrophes. For "北京ren", start moves
        // from 5 to 2 and stops at '京', so "ren" is returned.
        int start = ext_str.Length;
        while (start > 0 && (char.IsAsciiLetter(ext_str[start - 1]) || ext_str[start - 1] == '\''))
            --start;
        // When start reaches 0, ext_str is made only of letters, such as "xi'an". That case also
        // yields "" rather than the whole string.
        return start == 0 ? "" : ext_str.Substring(start);
    }
}

public class StdSuggestionItem
{
    public string word;
    public float score;
    public string suggestion;
}


public class StdResponse : ElsaRioResponse
{
    /// <summary>
    /// Starts as an empty list rather than null, so code that builds a response can add items
    /// directly.
    /// </summary>
    public List<StdResponseItem> item_list = new List<StdResponseItem>();
}

public class DocResultGenre
{
    public string field;
    public string name;
    public string i18n;
    public string path;
    public float score;
}

public class DocResultItem
{
    public string url;
    public string domain;
    public TextWithHighlights title;
    public string author_list;
    public int year;
    public string abstract_zh;
    public string abstract_en;
    public string last_modified;
    public string doc_format;
    public string doc_source;
    public string doc_date;
    public float score;
    public List<DocResultGenre> genre;
}

public class ErrorCorrectionResponseItem
{
    public string type;
    public string raw_text;
    public string text;
    public string suggestion;
    public string suggestion_prefix;
    public string suggestion_suffix;
    public float score;
    public TextPosition source;
    public List<int> types;
    public List<ErrorTarget> target_list;
    public string description_zh;
    public string description_en;
}

public class PolishRequestItem
{
    public string type_id;
    public string text;

    public PolishRequestItem(string text, int type_id)
    {
        this.text = text;
        // The numeric id is kept as its decimal text, e.g. 3 becomes "3".
        this.type_id = type_id.ToString();
    }
}
}
