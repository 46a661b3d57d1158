using System.Collections.Generic;

namespace Effidit
{
    /// <summary>
    /// Interface language. The value indexes the two-entry {Chinese, English} arrays of
    /// InterfaceText and MenuHelper, so Chinese is 0 and English is 1; the other names are aliases.
    /// </summary>
    public enum LanguageId
    {
        Chs = 0,
        Zh = Chs,
        ZhCN = Chs,
        En = 1,
        Eng = En,
    }

    public enum InterfaceTheme { Unknown, Light, Blue, Green, Dark, Brown }

    public enum InterfaceMode { Std, Classic }

    /// <summary>Order of the domain combo box: 0 general, 1 academic.</summary>
    public enum DomainId { General, Academic }

    /// <summary>Order of the K2X type combo box (InterfaceText.K2X_*).</summary>
    public enum K2xTypeId { Word, Sentence, Doc, Image }

    /// <summary>The type a k2x_{type}_{text} link switches to; same order as K2xTypeId.</summary>
    public enum CheckForXType { ToWord, ToSentence, ToDoc }

    /// <summary>Order of the polishing type combo box (InterfaceText.PolishingType_*).</summary>
    public enum PolishingTypeId { StdRewriting, Expansion, Summarization, ToClassicalZh, ToModernZh, RewritingAndExpansion }

    /// <summary>Order of the poetry type combo box.</summary>
    public enum PoetryTypeId { Poetry, Couplet }

    /// <summary>Order of the sentence target language combo box: same as the query, or English.</summary>
    public enum SentenceIrTargetLang { Std, En }

    /// <summary>Order of the text style list (InterfaceText.TextStyle_*).</summary>
    public enum TextStyleId { Std, MilitaryHistory, Fiction, Urban, WuxiaFantasy }

    /// <summary>Order of the advanced function combo box (InterfaceText.Fn*).</summary>
    public enum ElsaRioOtherFnId { Translation, Poetry, Lyrics }

    /// <summary>The writing assistant's tabs, in the order of their buttons.</summary>
    public enum ElsaRioTabIndex { Home, AutoComplete, TextGeneration, ErrorCorrection, Polishing, K2X, DocSearch, Adv }

    public enum ElsarioResponseType { Unknown, TextCompletion, Polishing, ErrorDetection, Poetry, Couplet, AutoTranslation, TextNorm, TextGraph, DocSearch }

    public enum SentenceResultType { Generation, IR, MyText, CC }

    /// <summary>Result ids; the value goes into the copy_/add_ links of the result pages.</summary>
    public enum EffiditResId { K2S_Gen, K2S_Gen_Suffix, IR, IR_Suffix, K2S_IR, MyText, Sentence_Rewriting, Sentence_Expansion }

    public enum WebPageDataType
    {
        SimpleText, WaitingMessage, SentenceResults, DocResults, TextGraphResults, TranslationResults,
        PoetryResults, CoupletResults, ErrorDetectionResults, TextPolishingResults
    }

    public enum SuggestionType { Ime, Polishing }

    public enum AutoSelection { Line, AllText }

    public enum FileEncodingId { UTF8, UTF8_BOM, UTF16_BE_BOM, UTF16_LE_BOM, Win1252, GBK, BIG5 }

    /// <summary>None (0) is the state of a content that loaded.</summary>
    public enum FileLoadingError { None, Unknown, LongLine }

    public enum FileType
    {
        Unknown, Std, Markdown, Pdf, Binary, Table, Xml, Json
    }

    /// <summary>Markdown line kinds; Unknown must stay 0.</summary>
    public enum LineType { Unknown = 0, Std, Heading, HR, UL, OL }

    public enum TabStatus { Normal, Loading }

    public enum TaskId { None }

    public enum WindowRequestId { None }

    /// <summary>The server's codes for what an error item asks to do.</summary>
    public enum ErrorActionType { ReplaceAction = 1, InsertAction = 2, DeleteAction = 3 }

    /// <summary>Indexes into ErrorItem.types: [0] is the error level, [1] the action.</summary>
    public enum ErrorItemTypeIndex { Level = 0, ActionId = 1 }

    /// <summary>Count and length of a run of spaces.</summary>
    public struct SpaceData
    {
        public int count;
        public int len;
    }

    /// <summary>A span [start, end) of offsets.</summary>
    public class OffsetRange
    {
        public int start;
        public int end;

        public OffsetRange(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        public OffsetRange(OffsetRange other) : this(other.start, other.end) { }

        public int Length() { return end - start; }

        public static bool BeSame(OffsetRange r1, OffsetRange r2)
        {
            if (r1 == null || r2 == null)
                return r1 == r2;
            return r1.start == r2.start && r1.end == r2.end;
        }
    }

    /// <summary>A piece of text at an offset.</summary>
    public class TextPosition
    {
        public int offset;
        public int len;
        public string str;

        public static bool BeSame(TextPosition p1, TextPosition p2)
        {
            if (p1 == null || p2 == null)
                return p1 == p2;
            return p1.offset == p2.offset && p1.len == p2.len && p1.str == p2.str;
        }
    }

    /// <summary>One proposed correction of an error item.</summary>
    public class ErrorTarget
    {
        public string str;

        public static bool BeSame(ErrorTarget t1, ErrorTarget t2)
        {
            if (t1 == null || t2 == null)
                return t1 == t2;
            return t1.str == t2.str;
        }
    }

    public class WordSpan
    {
        public int offset;
        public int len;
    }

    public class RowAndColumn
    {
        public int row1;
        public int col1;
        public int row2;
        public int col2;
    }

    public class TextGenExample
    {
        public string prompt;
        public string keywords;
        public string prefix;

        public TextGenExample() { }
    }

    public class TextPolishingArgs
    {
        public Segment seg;
        public PolishingTypeId type_id;
        public bool is_from_main_editor;
        public string prompt;
    }

    /// <summary>A text with spans [start, end) to highlight.</summary>
    public class TextWithHighlights
    {
        public string str;
        public List<List<int>> highlights;
    }

    public class SourceInfo
    {
        public string domain;
        public string title;
        public string url;
    }

    public class CrossLangIrResItem
    {
        public TextWithHighlights en_text;
        public TextWithHighlights zh_text;
        public SourceInfo source;
    }

    public class TextCompletionResItem
    {
        public string text;
        public List<int> prefix_pos;
        public List<List<int>> highlights;
        public SourceInfo source;
    }

    /// <summary>Base of every response; type_id is set by the client, not sent by the server.</summary>
    public class ElsaRioResponse
    {
        public StdResponseHeader header;
        public ElsarioResponseType type_id;

        public ElsaRioResponse() { }
    }

    public class TextCompletionResponse : ElsaRioResponse
    {
        public List<TextCompletionResItem> item_list = new List<TextCompletionResItem>();

        public TextCompletionResponse()
        {
            this.type_id = ElsarioResponseType.TextCompletion;
        }
    }

    public class FileList
    {
        public List<FileData> item_list = new List<FileData>();
    }

    /// <summary>Things that a transaction data block saves.</summary>
    public interface ITransactionDataTable
    {
        bool WriteText(string file_path);
    }
}

namespace Effidit.Properties { internal static class NamespaceMarker { } }
namespace Effidit.Util { internal static class NamespaceMarker { } }
namespace Effidit.Controls { internal static class NamespaceMarker { } }
namespace Effidit.Impl { internal static class NamespaceMarker { } }
namespace Effidit.Settings { internal static class NamespaceMarker { } }
namespace Effidit.UI { internal static class NamespaceMarker { } }
namespace Effidit.Self { internal static class NamespaceMarker { } }
namespace Effidit.Self.Data { internal static class NamespaceMarker { } }
