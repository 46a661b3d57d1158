/*
 * Defines two identifier enums and the IEffidit interface whose members take them. Through
 * IEffidit a caller can ask whether a command is available, run it with optional result and
 * user-data handlers, set options and read them back as strings per map-area layer, and bind,
 * update or read text state as a TextStatus. Apart from About, AvalonVersion and GetPackageCode,
 * every query member either takes a UiCmdId or a layer number or works on TextStatus.
 */
using System.Windows;

#pragma warning disable CA2211
#pragma warning disable IDE1006

namespace Effidit
{
    /// <summary>
    /// Standard UI identifiers: EMPTY plus four numbered DEMO values.
    /// </summary>
    public enum UiStdID
    {
        EMPTY,
        DEMO00,
        DEMO01,
        DEMO02,
        DEMO03
    }

    /// <summary>
    /// Command identifiers taken by AvailabilityCheck, Run and Config; NONE is the value Config
    /// uses for query_cmd when none is given, and many commands have a matching CallBack value.
    /// </summary>
    public enum UiCmdId
    {
        NONE,
        // ElsaRio UI 
        Text2Title,
        Text2Abstract,
        Text2Keywords,
        Text2Tags,
        Text2Article,
        Sentence2Paragraph,
        Paragraph2Article,
        DocCompletion,
        SmartDoc,
        Sentence2Sentence,
        Paragraph2Paragraph,
        LongText2LongText,
        Article2Commit,
        Fix2Continue,
        Cont2Abstract,
        AbsContCallBack,
        ArtiCallBack,
        // CreBasic UI 
        Paraphrase,
        Add2Sents,
        Opening,
        Ending,
        RecmTrans,
        PpRewrite,
        RecmPhrs,
        PolishSent,
        Basic_Abstract,
        Theme,
        OutLine,
        Zh2EnTrans,
        En2ZhTrans,
        CorrectErrors,
        Basic_Completion,
        Add2SentsCallBack,
        OpenCallBack,
        EndCallBack,
        RecmTransCallBack,
        PpRewriteCallBack,
        RecmPhrsCallBack,
        PolishCallBack,
        AbstractCallBack,
        ThemeCallBack,
        OutlineCallBack,
        Zh2EnTransCallBack,
        En2ZhTransCallBack,
        CorrectCallBack,
        CompletionCallBack,
        // GEC
        CorrectGrammar,
        RemoveRedundant,
        // Keyword2 
        Keywords2Phrase,
        Keywords2Title,        
        GenAlternatives,
        GetSynonyms,
        GetNearSynonyms,
        AcquireAssociatedWords,
        GetPolymerization,
        GetVerb,
        GetAdverb,
        GetNoun,
        GetAdjective,
        TwoWaysRecommendation,
        GenIpDistinctive,
        GenerateAntonyms,
        Paraphrase2Phrases,
        Phrase2RecmPage,
        K2XCallBack,
        // Check Errors
        UnadvChineseWords,
        BannedWords,
        BadwordLastTime,
        BadwordAssociate,
        ResultUpdate,
        BannedWordsCheckerCallBack,
        BadwordAssociateCallBack,
        BadwordLastTimeCallBack,
        UnadvChineseWordCheckerCallBack,
        AcceptGrammarError,
        RejectGrammarError,
        AcceptRedundancyError,
        RejectRedundancyError,
        // SwapIp
        SwapIp,
        SwapByAssociation,
        SwapByThesaurus,
        SwapByNearsyn,
        SwapByContinue,
        SwapIpCallBack,
        // Theme
        ChangeTheme,
        ChangeFont,
        ChangeFontColor,
        Italic,
        ChangeIconType,
        // Completion
        Argument,
        CheckDoc,
        BuildArgument,
        CheckArgument,
        CheckTemplateSim,
        RecommendEvd,
        RecommendCloze,
        GetChecklist,
        Smooth,
        GetArticleOutlines,
        SetArgument,
        TemplateSim,
        GetTemplateOutline,
        ArgumentBuild,
        TemplateSimRecommendation,
        NegativeSentence,
        OpposingSentence,
        SimilarSentence,
        SimvalSentence,
        ExpandSimple,
        GuessMatch,
        Open,
        Close,
        JumpToError,
        JumpToArg,
        JumpToArgElems,
        Upload,
        Download,
        AbsArt,
        RecmArg,
        Check,
    }


    // Effidit Interface 
    public interface IEffidit
    {
        bool AvailabilityCheck(UiCmdId cmd_id);

        string About();

        float AvalonVersion();

        /// <summary>
        /// Takes and returns a plain object, so the listener type is not fixed by this signature.
        /// </summary>
        object InstallEventListener(object listener);

        /// <summary>
        /// Both handlers default to null, so a command can be run with no result or user-data
        /// handler supplied.
        /// </summary>
        bool Run(UiCmdId cmd_id, CmdResultHandler cmd_hdl = null, UserDataHandler user_hdl = null);

        /// <summary>
        /// Besides EditOptions, takes an optional layer (default -1), setting text (default null)
        /// and query command (default NONE), and returns a string.
        /// </summary>
        string Config(EditOptions options, int map_area_layer = -1, string setting = null, UiCmdId query_cmd = UiCmdId.NONE);

        /// <summary>
        /// These getters share Config's map_area_layer parameter and its default of -1 when no
        /// layer is given.
        /// </summary>
        string GetEditOptions(int map_area_layer = -1);

        string GetStyleOption(int map_area_layer = -1);

        string GetEditPolicy(int map_area_layer = -1);

        string GetEditTheme();

        int GetPackageCode();

        void BindText(TextStatus status);

        void UpdateText(TextStatus status);

        /// <summary>
        /// clean_pkg defaults to false, so a plain call passes false.
        /// </summary>
        TextStatus GetTextStatus(bool clean_pkg = false);        
    }
}
