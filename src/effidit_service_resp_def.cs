using System.Collections.Generic;

namespace Effidit
{
public class StdResponeHeader
{
    public int ret_code;
    public string ret_msg;
}

public class NextWordItem
{
    public string word;
    public float score;
}

/// <summary>
/// One shape shared by several tasks; which fields are filled depends on the task.
/// TextPolishResponse.Set routes items by the type field.
/// </summary>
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
}

public class StdSuggestionItem
{
    public string word;
    public float score;
    public string suggestion;
}


public class StdResponse
{
    public StdResponeHeader header;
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
    public string title;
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
}

public class PolishRequestItem
{
    public string type_id;
    public string text;

    /// <summary>
    /// The numeric type id is stored as its decimal string, so 3 is sent as "3".
    /// </summary>
    public PolishRequestItem(string text, int type_id)
    {
        this.text = text;
        this.type_id = type_id.ToString();
    }
}
}
