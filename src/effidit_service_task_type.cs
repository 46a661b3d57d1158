/*
 * Task-specific response types, most of them deriving from ElsaRioResponse. Several of them tag
 * their kind by setting type_id in the constructor. TextPolishResponse.Set sorts the items of a
 * StdResponse into expansion and rewriting lists, and its count methods treat a null list as zero.
 * ArticleResult is a chunk buffer shared between threads and guards every field behind a lock on
 * chunk_list_. A producer adds chunks and finally sets the all-chunks flag, while a consumer pulls
 * them in order through NextChunk; Clear resets the stream between articles but keeps the prompt.
 */
using System.Collections.Generic;
using System.Linq;

namespace Effidit
{
public class SummarizationResponse : ElsaRioResponse {
    public string summary;
    
    public SummarizationResponse() {
    }
}

public class CrossLangIrResponse : ElsaRioResponse {
    public List<CrossLangIrResItem> item_list = new List<CrossLangIrResItem>();
    
    public CrossLangIrResponse() {
        this.type_id = ElsarioResponseType.TextCompletion;
    }
}

public class TermResultItem {
    public string text;
    public string alt_text;
    public string ext_text;
    public float score;
    
    public TermResultItem() {
    }
}

public class TermResult {
    public string label;
    public float score;
    public List<TermResultItem> item_list;

    public TermResult() {
    }
}

public class TextGraphResponse : ElsaRioResponse {
    public List<TermResult> term_result_list = new List<TermResult>();
    
    public TextGraphResponse() {
    }
}

public class DocSearchResponse : ElsaRioResponse {
    public List<DocResultItem> item_list = new List<DocResultItem>();
    
    public DocSearchResponse() {
    }
}

public class TextPolishResponse : ElsaRioResponse {
    public List<StdResponseItem> phrase_list = new List<StdResponseItem>();
    public List<StdResponseItem> rewriting_list = new List<StdResponseItem>();

    public List<StdResponseItem> expand_list = new List<StdResponseItem>();
    
    public TextPolishResponse() {
        this.type_id = ElsarioResponseType.Polishing;
    }

    public int PhraseCount() {
        if (this.phrase_list == null) {
            return 0;
        }

        return this.phrase_list.Count;
    }

    public int RewritingCount() {
        if (this.rewriting_list == null) {
            return 0;
        }

        return this.rewriting_list.Count;
    }

    public int ExpansionCount() {
        if (this.expand_list == null) {
            return 0;
        }

        return this.expand_list.Count;
    }

    /// <summary>
    /// Counts rewritings plus expansions and leaves phrases out: 2 rewritings and 1 expansion give
    /// 3, whatever phrase_list holds.
    /// </summary>
    public int SentenceCount()
    {
        return RewritingCount() + ExpansionCount();
    }

    /// <summary>
    /// Shares res.header by reference and appends without clearing, so calling Set twice adds each
    /// item again. res.item_list must be non-null for the loop, and phrase_list is never filled
    /// here.
    /// </summary>
    public void Set(StdResponse res) {
        this.header = res.header;
        foreach (StdResponseItem it in res.item_list)
        {
            // Only an exact, case-sensitive "expansion" goes to expand_list; any other type, null
            // included, is treated as a rewriting.
            if (string.Equals(it.type, "expansion"))
            {
                this.expand_list.Add(it);
            }
            else
            {
                this.rewriting_list.Add(it);
            }
        }
    }
}

public class TextPolishResponseEx {
    public TextPolishResponse res;
    public int end2end_time_cost;
    public string error_message;

    public int PhraseCount()
    {
        // A missing inner response counts as zero phrases, the same as a null list.
        if (res == null || res.phrase_list == null) {
            return 0;
        }

        return res.phrase_list.Count;
    }
}

public class ErrorCorrectionResponse : ElsaRioResponse
{
    public List<List<ErrorCorrectionResponseItem>> item_list
        = new List<List<ErrorCorrectionResponseItem>>();
    
    /// <summary>
    /// Private, like the constructors of PoetryResponse, CoupletResponse and
    /// AutoTranslationResponse, so no code outside the class can create one with new.
    /// </summary>
    private ErrorCorrectionResponse()
    {
        type_id = ElsarioResponseType.ErrorDetection;
    }
}

public class ArticleResultChunk
{
    public StdResponseHeader header;
    public string chunk;
}

public class ArticleResult
{
    /// <summary>
    /// Every field below is read and written only under lock (chunk_list_), so that list object
    /// also serves as the monitor and is never replaced.
    /// </summary>
    protected string prompt_ = "";
    protected string prefix_ = "";

    protected List<ArticleResultChunk> chunk_list_ = new List<ArticleResultChunk>();
    protected int offset_ = 0;
    protected bool is_in_progress_ = false;

    public enum ErrorType
    {
        Succ,
        NotStarted,
        Connection,
        Busy,
        Other,
        OnlyChunk
    }
    
    /// <summary>
    /// Holds Succ, the first enum member, until Clear first runs and sets NotStarted.
    /// </summary>
    protected ErrorType error_type_;

    protected bool has_all_chunks_ = false;

    /// <summary>
    /// Resets the stream for a new article: chunks, read cursor, prefix, error type and completion
    /// flag go back to their start values, while prompt_ is kept. Pass true to mark the new run as
    /// in progress at once.
    /// </summary>
    public void Clear(bool is_in_progress = false)
    {
        lock (chunk_list_)
        {
            prefix_ = "";
            chunk_list_.Clear();
            offset_ = 0;
            is_in_progress_ = is_in_progress;
            error_type_ = ErrorType.NotStarted;
            has_all_chunks_ = false;
        }
    }

    public string Prompt() 
    {
        string ret = "";
        lock (chunk_list_)
        {
            // Copies the characters under the lock. prompt_ must stay non-null, since ToArray on a
            // null string throws.
            ret = new string(prompt_.ToArray());
        }
                
        return ret;
    }


    public void SetPrompt(string prompt)
    {
        lock (chunk_list_)
        {
            this.prompt_ = prompt;
        }
    }

    public string Prefix()
    {
        string ret = "";
        lock (chunk_list_)
        {
            // Follows the same copying rule as Prompt(), so a null prefix would make this throw.
            ret = new string(prefix_.ToArray());
        }
        
        return ret;
    }

    public void SetPrefix(string prefix) 
    {
        lock (chunk_list_)
        {
            this.prefix_ = prefix;
        }
    }

    public ErrorType GetErrorType()
    {
        lock (chunk_list_)
        {
            return error_type_;
        }
    }

    public void SetErrorType(ErrorType error_type)
    {
        lock (chunk_list_)
        {
            error_type_ = error_type;
        }
    }
    
    public bool IsInProgress()
    {
        lock (chunk_list_)
        {
            return is_in_progress_;
        }
    }

    public void SetIsInProgress(bool is_in_progress)
    {
        lock (chunk_list_)
        {
            is_in_progress_ = is_in_progress;
        }
    }

    public void AddChunk(ArticleResultChunk chunk)
    {
        lock (chunk_list_)
        {
            chunk_list_.Add(chunk);
        }
    }

    public void SetHasAllChunks(bool has_all_chunks)
    {
        lock (chunk_list_)
        {
            this.has_all_chunks_ = has_all_chunks;
        }
    }

    public bool HasAllChunks()
    {
        bool ret = false;
        lock (chunk_list_)
        {
            ret = this.has_all_chunks_;
        }
        
        return ret;
    }

    /// <summary>
    /// Hands out each chunk once, in insertion order. With three chunks added, calls return chunks
    /// 0, 1 and 2, then null until more arrive or Clear resets offset_ to 0. A null result only
    /// means nothing new is buffered; HasAllChunks tells whether the stream is finished.
    /// </summary>
    public ArticleResultChunk NextChunk()
    {
        ArticleResultChunk ret = null;
        lock (chunk_list_)
        {
            if (offset_ < chunk_list_.Count)
            {
                ret = chunk_list_[offset_];
                offset_++;
            }
        }

        return ret;
    }
}

public class Poem
{
    public List<string> sentences;
}

public class CoupletItem
{
    public string top_scroll;
    /// <summary>
    /// content starts as an empty list, while top_scroll and the two CoupletItem slots of Couplet
    /// default to null.
    /// </summary>
    public List<string> content = new List<string>();
    
}

public class Couplet
{
    public CoupletItem simplified;
    public CoupletItem complex;
}

public class PoetryResponse : ElsaRioResponse
{
    public List<Poem> item_list = new List<Poem>();
    
    private PoetryResponse()
    {
        type_id = ElsarioResponseType.Poetry;
    }
}

public class CoupletResponse : ElsaRioResponse
{
    public List<Couplet> item_list = new List<Couplet>();
    
    private CoupletResponse()
    {
        type_id = ElsarioResponseType.Couplet;
    }
}

public class TexSmartTerm
{
    public string str;
    public List<int> hit;
    public int freq;
    public string tag;
}

public class TexSmartEntityType
{
    public string name;
    public string i18n;
    public string path;
    public int flag;
}

public class TexSmartEntity
{
    public string str;
    public List<int> hit;
    public TexSmartEntityType type;
}

public class TexSmartResponse : ElsaRioResponse
{
    public string norm_str;
    /// <summary>
    /// The three result lists start empty rather than null.
    /// </summary>
    public List<TexSmartTerm> word_list = new List<TexSmartTerm>();
    public List<TexSmartTerm> phrase_list = new List<TexSmartTerm>();
    public List<TexSmartEntity> entity_list = new List<TexSmartEntity>();
}

public class AutoTranslationResponse : ElsaRioResponse
{
    public string source_text;
    public string auto_translation;
    
    private AutoTranslationResponse()
    {
        type_id = ElsarioResponseType.AutoTranslation;
    }
}

}
