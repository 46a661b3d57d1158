/*
 * Describes what an embedded web page should render and pairs that description with a browser
 * control. Each static factory on WebPageData picks a page type and fills the one payload that
 * type uses. Simple and waiting pages take text lines; sentence, document, term-graph and
 * polishing results take a TaskResponse; error detection takes ErrorDetectionData. Fields a
 * factory does not touch keep their defaults.
 */
using System.Windows.Controls;

namespace Effidit {
public class WebPageStyle {
    public bool EnableMathStyle = false;
    public int FontSizeP = -1;
}

public class WebPageData {
    public WebPageDataType Type = WebPageDataType.SimpleText;
    public LanguageId Lang = LanguageId.En;
    public InterfaceTheme UiTheme = InterfaceTheme.Light;
    public SentenceResultType SentenceResType = SentenceResultType.Generation;
    public bool IsPrefix = true;
    public int FileId = 0;

    public string[] TextArray;
    public TaskResponse TaskResponse;
    public ErrorDetectionData ErrorData;
    public PolishingTypeId polishing_type;

    /// <summary>
    /// Only type, theme, language and text lines are taken here. IsPrefix, FileId and
    /// SentenceResType keep their initializers (true, 0 and Generation) for every factory.
    /// </summary>
    public WebPageData(WebPageDataType t = WebPageDataType.SimpleText, InterfaceTheme theme = InterfaceTheme.Light,
        LanguageId lang = LanguageId.En, string[] text_array = null) {
        Type = t;
        UiTheme = theme;
        Lang = lang;
        TextArray = text_array;
    }

    public static WebPageData CreateSimple(InterfaceTheme theme, LanguageId lang, string[] text_array) {
        return new WebPageData(WebPageDataType.SimpleText, theme, lang, text_array);
    }

    public static WebPageData CreateWaiting(InterfaceTheme theme, LanguageId lang, string[] text_array) {
        return new WebPageData(WebPageDataType.WaitingMessage, theme, lang, text_array);
    }

    public static WebPageData CreateSentenceRes(InterfaceTheme theme, LanguageId lang, TaskResponse res) {
        var data = new WebPageData(WebPageDataType.SentenceResults, theme, lang);
        data.TaskResponse = res;
        return data;
    }

    public static WebPageData CreateDocRes(InterfaceTheme theme, LanguageId lang, TaskResponse res) {
        var data = new WebPageData(WebPageDataType.DocResults, theme, lang);
        data.TaskResponse = res;
        return data;
    }

    public static WebPageData CreateTermGraphRes(InterfaceTheme theme, LanguageId lang, TaskResponse res) {
        var data = new WebPageData(WebPageDataType.TextGraphResults, theme, lang);
        data.TaskResponse = res;
        return data;
    }

    public static WebPageData CreateErrorDetection(InterfaceTheme theme, LanguageId lang, ErrorDetectionData error_data) {
        var data = new WebPageData(WebPageDataType.ErrorDetectionResults, theme, lang);
        data.ErrorData = error_data;
        return data;
    }

    /// <summary>
    /// This is the only factory that sets polishing_type; elsewhere it keeps the enum's default
    /// value.
    /// </summary>
    public static WebPageData CreateTextPolishingRes(InterfaceTheme theme, LanguageId lang, TaskResponse res, PolishingTypeId type_id) {
        var data = new WebPageData(WebPageDataType.TextPolishingResults, theme, lang);
        data.TaskResponse = res;
        data.polishing_type = type_id;
        return data;
    }
}

public class TermResultDisplaySpec {
    /// <summary>
    /// Takes the Chinese text first and the English second, the reverse of the field order below.
    /// Both default to empty strings, and is_vertical defaults to false.
    /// </summary>
    public TermResultDisplaySpec(string zh_text = "", string en_text = "") {
        this.EnText = en_text;
        this.ZhText = zh_text;
    }

    public string EnText;
    public string ZhText;
    public bool is_vertical = false;
}

public class WebViewEx {
    /// <summary>
    /// Neither field is set here; both start null until the owner assigns the control and its page
    /// data.
    /// </summary>
    public WebBrowser browser;
    public WebPageData data;
}
}
