/*
 * Runs the writing assistant pane and the cloud input method inside the main window. Buttons,
 * commands, keys and page links build StdTaskRequest objects and push them into per-kind task
 * tables. Background loops started by StartThreads serve those tables through the client, and
 * UiTimer_Tick on the UI thread pops the replies and draws them into the result web views or
 * streaming editors. Polishing and translation are single pool-thread calls that hand their result
 * to the timer through fields guarded by result_lock_. Error detection runs in batches, each reply
 * queuing the next, and its table drives the underlines and the adopt, ignore and add-word
 * actions. Code that refills or selects combo boxes itself turns
 * handle_combobox_selection_changed_ off around the change so the handlers do not react.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;

namespace Effidit
{
    /// <summary>
    /// The writing assistant and the cloud input method: the pane, its commands, the worker
    /// threads that run the client's request loops, and the pages that show their results.
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // one task table per kind of request
        private StdTaskTable completion_task_table_ = new StdTaskTable();
        /// <summary>
        /// Each table is the hand-off between the UI thread and one worker loop in StartThreads:
        /// the UI pushes requests, the worker answers them, and UiTimer_Tick pops the replies.
        /// Because the tables are separate, the timer routes each reply by the table it came from,
        /// and kinds served by different worker threads do not queue behind each other.
        /// </summary>
        private StdTaskTable k2w_task_table_ = new StdTaskTable();
        private StdTaskTable k2s_task_table_ = new StdTaskTable();
        private StdTaskTable k2s_gen_task_table_ = new StdTaskTable();
        private StdTaskTable doc_search_task_table_ = new StdTaskTable();
        private StdTaskTable error_task_table_ = new StdTaskTable();
        private StdTaskTable poetry_task_table_ = new StdTaskTable();
        private StdTaskTable couplet_task_table_ = new StdTaskTable();
        private StdTaskTable restore_case_task_table_ = new StdTaskTable();
        private StdTaskTable ime_task_table_ = new StdTaskTable();
        private StdTaskTable text_gen_task_table_ = new StdTaskTable();
        private StdTaskTable rewriting_task_table_ = new StdTaskTable();
        // polishing and translation are single calls, run on a pool thread
        private TextPolishResponseEx polishing_result_;
        /// <summary>
        /// Written by the pool thread in RunPolishing together with polishing_result_, always under
        /// result_lock_, so the type and source text that UiTimer_Tick reads belong to the same
        /// reply. Only polishing_result_ is cleared after reading; a null there already means
        /// nothing new.
        /// </summary>
        private PolishingTypeId polishing_result_type_;
        private string polishing_result_text_;
        private AutoTranslationResponse translation_result_;
        /// <summary>
        /// Kept apart from translation_result_ because the client can hand back null: a true flag
        /// with a null result is how UiTimer_Tick tells a finished but failed translation, shown as
        /// a connection error, from no translation having finished.
        /// </summary>
        private bool has_translation_result_;
        /// <summary>
        /// Guards the single-call result fields above. The writers in RunPolishing and
        /// Execute_Translation and the reader in UiTimer_Tick all take it, and the reader copies
        /// and clears inside one lock, so a result stored between the copy and the clear cannot be
        /// lost.
        /// </summary>
        private object result_lock_ = new object();
        /// <summary>
        /// The popup and its paging data are created once and reused for every input method run;
        /// ShowImeCandidates refills auto_suggestion_data_ and calls Setup again, and InitElsario
        /// builds the text block grid the popup fills.
        /// </summary>
        private AutoSuggestionWindow auto_suggestion_window_ = new AutoSuggestionWindow();
        private AutoSuggestionData auto_suggestion_data_ = new AutoSuggestionData();
        /// <summary>
        /// The text piece of the run whose candidates are awaited or shown. HandleImeResponse shows
        /// a reply only while this is non-null, and CloseImeSession sets it back to null, so
        /// replies that arrive after a run ends are dropped.
        /// </summary>
        private TextPiece ime_text_piece_;
        // whether the open candidates are a punctuation key's symbols
        private bool is_showing_symbols_;
        // the last key pressed in the editor, and whether it typed input-method text
        private Key last_key_down_;
        /// <summary>
        /// Set in RichTextBox_PreviewKeyDown before the text changes and read in
        /// OnEditorTextChanged. It is true for a letter, for a punctuation key the Chinese input
        /// method handles, and during a run for Backspace or the quote key; these are the
        /// keystrokes that ask for new candidates.
        /// </summary>
        private bool last_typed_letter_;

        #region setup
        /// <summary>
        /// Wires the pane once the window's controls exist: it binds each result web view to a
        /// browser, sets up the three streaming result editors, builds the candidate grid, loads
        /// the input method's learned adjustments and sets the button contents. The combo box
        /// handlers are switched on only at the very end.
        /// </summary>
        private void InitElsario()
        {
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;

            // The web views are the units the rest of this code works with, each a browser plus
            // the data it shows. Several share one browser, so the view drawn last decides what
            // that page shows.
            web_view_group_.ElsarioMain.browser = elsarioMainPage;
            web_view_group_.PrefixIrResults.browser = prefixIrResultPage;
            web_view_group_.PrefixGenResults.browser = prefixGenResultPage;
            web_view_group_.ErrorCorrection.browser = errorCorrectionPage;
            web_view_group_.Polishing.browser = polishingPage;
            // TextGraphResults and KeywordIrResults both draw into keywordIrResultPage, and
            // BilingualDictResults shares keywordGenResultPage with KeywordGenResults. A word
            // search therefore fills the two K2X tabs with the term graph and the bilingual
            // dictionary, which is why SetElsarioInterfaceText renames those tab headers for the
            // Word type.
            web_view_group_.TextGraphResults.browser = keywordIrResultPage;
            web_view_group_.KeywordIrResults.browser = keywordIrResultPage;
            web_view_group_.KeywordMyTextResults.browser = k2sMyTextPage;
            web_view_group_.KeywordGenResults.browser = keywordGenResultPage;
            web_view_group_.DocSearch.browser = docSearchPage;
            web_view_group_.AdvResults.browser = advResultPage;
            web_view_group_.BilingualDictResults.browser = keywordGenResultPage;

            // Page 0 streams text generation and owns the status bar; page 1 streams the
            // prompt-driven rewriting into the first polishing result editor; page 2 is the second
            // polishing result editor. StartThreads, UiTimer_Tick and the scroll handlers address
            // the pages by these indexes, so the order must not change.
            streaming_result_pages_[0].Init(new ArticleResult(), textGenResultEditor, textGenResultScrollBarV, textGenStatusBar);
            streaming_result_pages_[1].Init(new ArticleResult(), polishingResultEditor, polishingResultScrollBarV, null);
            streaming_result_pages_[2].Init(new ArticleResult(), polishingResultEditor2, polishingResultScrollBarV2, null);
            foreach (StreamingResultPage page in streaming_result_pages_)
            {
                page.SetupTextEditor(main_config_, color_theme_, main_config_.Preferences.default_font_size);
                // The lambdas capture the loop variable of a foreach, so each editor's scroll and
                // size changes reach only its own page.
                page.GetTextEditor().TextArea.TextView.ScrollOffsetChanged += (s, e) => page.ScrollOffsetChanged();
                page.GetTextEditor().SizeChanged += (s, e) => page.OnViewSizeChanged(s);
            }
            // The third polishing editor is made read-only and word-wrapped, but its pane and
            // scroll bar start collapsed; nothing in this code makes them visible.
            polishingResultEditor3.IsReadOnly = true;
            polishingResultEditor3.WordWrap = true;
            polishingResultScrollBarV3.Visibility = Visibility.Collapsed;
            polishingResultPane3.Visibility = Visibility.Collapsed;

            // the candidate popup of the input method
            List<List<TextBlock>> matrix = new List<List<TextBlock>>();
            // One TextBlock per cell: MaxColumnCount columns by page_capacity rows, each placed in
            // autoSuggestionGrid by Grid.SetColumn and Grid.SetRow. With 3 columns and 9 rows that
            // is 27 blocks, created once here and handed to the popup as a list of columns.
            for (int i = 0; i < auto_suggestion_window_.MaxColumnCount; ++i)
            {
                List<TextBlock> column = new List<TextBlock>();
                for (int j = 0; j < auto_suggestion_data_.page_capacity; ++j)
                {
                    TextBlock text_block = new TextBlock();
                    text_block.Margin = new Thickness(4, 1, 8, 1);
                    Grid.SetColumn(text_block, i);
                    Grid.SetRow(text_block, j);
                    autoSuggestionGrid.Children.Add(text_block);
                    column.Add(text_block);
                }
                matrix.Add(column);
            }
            auto_suggestion_window_.Initialize(main_config_, color_theme_, elsario_data_, auto_suggestion_data_, autoSuggestionPopup,
                autoSuggestionPanel, autoSuggestionBorder, autoSuggestionGrid, autoSuggestionPageCtrl, matrix);

            // the input method learns from the choices made in it
            ImeAdjustmentData adjustment_data = new ImeAdjustmentData(true);
            // The learned adjustments are rebuilt in two steps: first the block saved through the
            // transaction block, then delta.dat on top of it. The result replaces
            // elsario_data_.ime.adjustment_data, which ShowImeCandidates passes to SetItems with
            // every candidate list.
            TransactionDataBlock adjustment_block = new TransactionDataBlock();
            adjustment_block.Init(elsario_data_.ime.UpdateDir.FullName, "adjustment.dat");
            string adjustment_path = adjustment_block.GetFilePathForLoading();
            // An empty path means no saved block to load; the adjustments then start empty and
            // only delta.dat adds to them.
            if (!string.IsNullOrEmpty(adjustment_path))
            {
                adjustment_data.Load(adjustment_path);
            }
            // the choices not yet merged into adjustment.dat
            adjustment_data.AppendFromFile(elsario_data_.ime.UpdateDir.FullName + "/delta.dat");
            elsario_data_.ime.adjustment_data = adjustment_data;

            // Row combines each tab button's image and caption into the button's content; the
            // caption texts themselves are set per language in SetElsarioInterfaceText.
            buttonElsarioHome.Content = Row(imageInstant, textBlockInstant);
            buttonTextCompletion.Content = Row(imageTextCompletion, textBlockTextCompletion);
            buttonTextGeneration.Content = Row(imageTextGeneration, textBlockTextGeneration);
            buttonSpellCheck.Content = Row(imageSpellCheck, textBlockErrorCorrection);
            buttonPolish.Content = Row(imagePolish, textBlockPolishing);
            buttonK2X.Content = Row(imageSampleSentences, textBlockK2X);
            buttonDocSearchView.Content = Row(imageDocSearch, textBlockDocSearch);
            buttonAdv.Content = Row(imageAdv, textBlockAdv);

            // combo boxes; the order of their items is the order of the enums they store
            elsario_tab_index_ = ElsaRioTabIndex.Home;
            imeSetupCheckBoxSymbolZh.IsChecked = cfg.ime.enable_symbol_ime_zh;
            imeSetupCheckBoxSymbolEn.IsChecked = cfg.ime.enable_symbol_ime_en;
            // From here on the combo box handlers react to selection changes. Every later refill
            // or programmatic selection turns this off and restores its previous value around the
            // change.
            handle_combobox_selection_changed_ = true;
        }

        /// <summary>
        /// Replaces all items and then selects selected_index, so the caller's index must follow
        /// the order of the items given. An index of -1 leaves nothing selected. Setting
        /// SelectedIndex fires SelectionChanged, which is why callers hold the handlers off first.
        /// </summary>
        private static void Fill(ComboBox combo_box, int selected_index, params string[] items)
        {
            combo_box.Items.Clear();
            foreach (string item in items)
            {
                combo_box.Items.Add(item);
            }
            combo_box.SelectedIndex = selected_index;
        }

        /// <summary>
        /// Texts and combo items of the writing-assistant pane; the combo handlers are held off
        /// while the items are refilled.
        /// </summary>
        private void SetElsarioInterfaceText()
        {
            // ui is the index into every two-entry text array of InterfaceText and
            // TooltipCollection: 0 for Chinese, 1 for English, as LanguageId defines.
            LanguageId lang = main_config_.InterfaceLanguage;
            int ui = (int)lang;
            bool is_en = lang == LanguageId.En;
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
            PoetryConfiguration poetry = cfg.poetry_config;
            // The previous value is restored at the end rather than forced to true, so a call made
            // while the handlers are already held off, for example from inside a combo handler,
            // does not switch them back on early.
            bool old_handle = handle_combobox_selection_changed_;
            handle_combobox_selection_changed_ = false;

            textBlockInstant.Text = InterfaceText.ElsarioBriefInstant[ui];
            textBlockTextCompletion.Text = InterfaceText.ElsarioBriefCompletion[ui];
            textBlockTextGeneration.Text = InterfaceText.ElsarioBriefGeneration[ui];
            textBlockErrorCorrection.Text = InterfaceText.ElsarioBriefErrorCorrection[ui];
            textBlockPolishing.Text = InterfaceText.ElsarioBriefPolishing[ui];
            textBlockK2X.Text = InterfaceText.ElsarioBriefK2X[ui];
            textBlockDocSearch.Text = InterfaceText.ElsarioBriefDocSearch[ui];
            textBlockAdv.Text = InterfaceText.ElsarioBriefMore[ui];
            buttonTextCompletion.ToolTip = TooltipCollection.TextCompletion[ui];
            buttonTextGeneration.ToolTip = TooltipCollection.TextGeneration[ui];
            buttonSpellCheck.ToolTip = TooltipCollection.SpellCheck[ui];
            buttonPolish.ToolTip = TooltipCollection.Polish[ui];
            buttonK2X.ToolTip = TooltipCollection.K2X[ui];
            buttonDocSearchView.ToolTip = TooltipCollection.PaperSearch[ui];
            buttonAdv.ToolTip = TooltipCollection.WritingAssistantAdv[ui];
            buttonRefresh.ToolTip = TooltipCollection.Refresh[ui];
            buttonCloudIme.ToolTip = cfg.ime.enable_cloud_ime ? TooltipCollection.CloudIme1[ui] : TooltipCollection.CloudIme2[ui];
            buttonImeZhEn.ToolTip = cfg.ime.is_zh_ime ? TooltipCollection.CloudImeZh[ui] : TooltipCollection.CloudImeEn[ui];
            textGenRandomButton.ToolTip = TooltipCollection.RandomExamples[ui];
            textGenExecutionButton.Content = TooltipCollection.RunTextGeneration[ui];
            textGenClearButton.Content = TooltipCollection.TextGenClear[ui];
            buttonStar1.ToolTip = TooltipCollection.Star1[ui];
            buttonStar2.ToolTip = TooltipCollection.Star2[ui];
            buttonStar3.ToolTip = TooltipCollection.Star3[ui];
            buttonStar4.ToolTip = TooltipCollection.Star4[ui];
            buttonStar5.ToolTip = TooltipCollection.Star5[ui];
            rewritingPromptMenuButton.ToolTip = TooltipCollection.ExampleRewritingPrompts[ui];
            showHideRewritingPromptButton.ToolTip = is_showing_rewriting_prompt_ ? TooltipCollection.HideRewritingPrompt[ui] : TooltipCollection.ShowRewritingPrompt[ui];
            translationButton.Content = TooltipCollection.Translate[ui];
            translationPasteButton.ToolTip = TooltipCollection.TransPaste[ui];
            translationCopyButton.ToolTip = TooltipCollection.TransCopy[ui];
            textGenCopyButton.ToolTip = TooltipCollection.EditCopy[ui];

            promptTextBlock.Text = InterfaceText.TextGenPrompt[ui];
            textGenKeywordsTextBlock.Text = InterfaceText.TextGenKeywords[ui];
            textGenPrefixTextBlock.Text = InterfaceText.TextGenPrefix[ui];
            inputSentenceTextBlock.Text = InterfaceText.InputText[ui];
            rewritingPromptTextBlock.Text = InterfaceText.RewritingPrompt[ui];
            polishingResTextBlock.Text = InterfaceText.Result[ui];
            polishingResTextBlock1.Text = InterfaceText.Result1[ui];
            polishingResTextBlock2.Text = InterfaceText.Result2[ui];
            // These few labels pick their text inline from is_en instead of from the InterfaceText
            // arrays.
            polishingExecutionButton.Content = is_en ? "Run" : "执行";
            rewritingClearButton.Content = TooltipCollection.TextGenClear[ui];
            rewritingPromptClearButton.Content = TooltipCollection.TextGenClear[ui];
            prefixExecutionButton.Content = is_en ? "Run" : "执行";
            keywordExecuteButton.Content = is_en ? "Search" : "查询";
            advExecuteButton.Content = is_en ? "Run" : "执行";
            translationSourceTextBlock.Text = InterfaceText.TranslationSourceText[ui];
            translationTargetTextBlock.Text = InterfaceText.TranslationTargetText[ui];
            sentenceIrTargetLangTextBlock.Text = InterfaceText.SentenceIrTargetLang[ui];
            sentenceIrTargetLenTextBlock.Text = InterfaceText.SentenceIrTargetLen[ui];
            errorCorrectionOptionsTextBlock.Text = InterfaceText.ErrorDetectionOptions[ui];
            cloudImeSymbolOptionsGroupBox.Header = InterfaceText.CloudIme[ui];
            imeSetupCheckBoxSymbolZh.Content = InterfaceText.SymbolImeZh[ui];
            imeSetupCheckBoxSymbolEn.Content = InterfaceText.SymbolImeEn[ui];
            prefixStyleTextBlock.Text = is_en ? "Style: " : "风格：";
            tabSampleSentences1.Header = InterfaceText.TabItemSampleSentences[ui];
            tabAIGen1.Header = InterfaceText.TabItemAIGen[ui];
            // For the Word keyword type the second and last K2X tabs show the term graph and the
            // bilingual dictionary instead of sample sentences and AI generation, matching the
            // browsers shared in InitElsario.
            tabSampleSentences2.Header = (cfg.k2x_type == K2xTypeId.Word) ? InterfaceText.TabItemTextGraph[ui] : InterfaceText.TabItemSampleSentences[ui];
            tabMyLibrary.Header = InterfaceText.TabMyLibrary[ui];
            tabAIGen2.Header = (cfg.k2x_type == K2xTypeId.Word) ? InterfaceText.TabItemBilingualDict[ui] : InterfaceText.TabItemAIGen[ui];

            // Each Fill selects the stored setting by casting its enum to an index, which only
            // works while the item order matches the enum; a new item has to be added to both at
            // the same position.
            Fill(advFunctionComboBox, (int)cfg.other_fn_id, InterfaceText.FnTranslation[ui], InterfaceText.FnPoetry[ui], InterfaceText.FnLyrics[ui]);
            Fill(polishingTypeComboBox, (int)cfg.polishing_type, InterfaceText.PolishingType_StdRewriting[ui], InterfaceText.PolishingType_Expansion[ui],
                InterfaceText.PolishingType_Summarization[ui], InterfaceText.PolishingType_ToClassicalZh[ui], InterfaceText.PolishingType_ToModernZh[ui],
                InterfaceText.PolishingType_RewritingAndExpansion[ui]);
            // The items cover Word, Sentence and Doc in K2xTypeId order, so the stored type is
            // used directly as the index.
            Fill(k2xTypeComboBox, (int)cfg.k2x_type, InterfaceText.K2X_Word[ui], InterfaceText.K2X_Sentence[ui], InterfaceText.K2X_Article[ui]);
            Fill(prefixStyleComboBox, (int)cfg.text_style, InterfaceText.TextStyle_Std[ui], InterfaceText.TextStyle_MilitaryHistory[ui],
                InterfaceText.TextStyle_Fiction[ui], InterfaceText.TextStyle_Urban[ui], InterfaceText.TextStyle_WuxiaFantasy[ui]);
            // The stored flag maps only to index 0 or 1, while the handler treats any index above
            // 0 as automatic detection; picking the third item therefore shows as the second after
            // the next refill.
            Fill(errorCorrectionOptionsComboBox, cfg.enable_auto_error_detection ? 1 : 0, InterfaceText.ErrorDetectionOption1[ui],
                InterfaceText.ErrorDetectionOption2[ui], InterfaceText.ErrorDetectionOption3[ui]);
            Fill(sentenceIrTargetLangComboBox, (int)cfg.sentence_ir_target_lang, InterfaceText.SentenceIrTargetLang_Std[ui], InterfaceText.SentenceIrTargetLang_En[ui]);
            Fill(sentenceIrTargetLenComboBox, cfg.cross_lang_ir_len, InterfaceText.SentenceIrTargetLen_Short[ui], InterfaceText.SentenceIrTargetLen_Mid[ui],
                InterfaceText.SentenceIrTargetLen_Long[ui]);
            Fill(poetryTypeComboBox, (int)poetry.type_id, InterfaceText.PoetryType_Poetry[ui], InterfaceText.PoetryType_Couplet[ui]);
            // The stored length maps to the items as 5 to index 1, 7 to index 2 and anything else
            // to index 0, the random length; a stored len of 7 selects the third item.
            Fill(poetryLenComboBox, poetry.len == 5 ? 1 : (poetry.len == 7 ? 2 : 0), InterfaceText.PoetryLen_Random[ui], InterfaceText.PoetryLen_L5[ui], InterfaceText.PoetryLen_L7[ui]);
            // The hit type maps 2 to index 1, 0 to index 2 and any other value to index 0; a
            // stored hit_type of 0 selects the third item.
            Fill(poetryHitTypeComboBox, poetry.hit_type == 2 ? 1 : (poetry.hit_type == 0 ? 2 : 0), InterfaceText.PoetryHitType1[ui], InterfaceText.PoetryHitType2[ui], InterfaceText.PoetryHitType3[ui]);
            Fill(coupletOrderComboBox, poetry.couplet_order, InterfaceText.CoupletOrder1[ui], InterfaceText.CoupletOrder2[ui]);
            Fill(coupletCharTypeComboBox, poetry.char_type, InterfaceText.CoupletSimplifiedChar[ui], InterfaceText.CoupletTraditionalChar[ui]);
            DomainMap domain_map = main_config_.GetDomainMap();
            // The domain box is filled with no selection; SetElsarioStates, called at the end,
            // selects the domain stored for the tab shown.
            Fill(elsarioDomainComboBox, -1, domain_map.IdToName(DomainId.General, lang), domain_map.IdToName(DomainId.Academic, lang));

            List<TranslationLang> languages = elsario_data_.translation_lang_table.LanguageList();
            // The translation language selections survive the refill; Math.Max turns an unset -1
            // into 0. The source list gets the automatic-detection item first, so a language sits
            // one index higher there than in the target list, which Execute_Translation accounts
            // for.
            int source_idx = Math.Max(0, translationSourceLangComboBox.SelectedIndex);
            int target_idx = Math.Max(0, translationTargetLangComboBox.SelectedIndex);
            translationSourceLangComboBox.Items.Clear();
            translationTargetLangComboBox.Items.Clear();
            translationSourceLangComboBox.Items.Add(InterfaceText.AutoLanguageDetection[ui]);
            foreach (TranslationLang language in languages)
            {
                translationSourceLangComboBox.Items.Add(is_en ? language.en_name : language.zh_name);
                translationTargetLangComboBox.Items.Add(is_en ? language.en_name : language.zh_name);
            }
            translationSourceLangComboBox.SelectedIndex = source_idx;
            translationTargetLangComboBox.SelectedIndex = target_idx;

            // The keyword history is kept per keyword type, so switching type shows that type's
            // past queries; PopulateComboBox gets null when the type has no history yet.
            WindowUtil.PopulateComboBox(keywordComboBox, cfg.k2x_history_map.ContainsKey(cfg.k2x_type) ? cfg.k2x_history_map[cfg.k2x_type] : null);
            // The K2X tab control remembers one selected tab for word searches and another for
            // sentence and document searches.
            k2xTabControl.SelectedIndex = (cfg.k2x_type == K2xTypeId.Word) ? cfg.tab_index_k2w : cfg.tab_index_k2s;

            // Only after the handlers are restored are the pane states set and every result page
            // drawn again from the data it holds.
            handle_combobox_selection_changed_ = old_handle;
            SetElsarioStates();
            RefreshResultPages();
        }
        #endregion

        #region pane states
        /// <summary>
        /// Shows the panel of the current assistant tab and the controls that belong to it.
        /// </summary>
        private void SetElsarioStates()
        {
            int ui = (int)main_config_.InterfaceLanguage;
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
            // The three arrays are parallel and in ElsaRioTabIndex order, so the tab index picks
            // one button, one panel and one title. A new tab needs an entry in each at its enum
            // position, and Button_Click_All relies on the same button order.
            ToggleButton[] buttons = new ToggleButton[] { buttonElsarioHome, buttonTextCompletion, buttonTextGeneration, buttonSpellCheck,
                buttonPolish, buttonK2X, buttonDocSearchView, buttonAdv };
            UIElement[] panels = new UIElement[] { instantPanel, prefixPanel, textGenPanel, errorCorrectionPanel,
                polishingPanel, k2xPanel, docSearchPane, advFnPanel };
            string[][] titles = new string[][] { InterfaceText.ElsarioBriefInstant, TooltipCollection.TextCompletion, TooltipCollection.TextGeneration,
                TooltipCollection.SpellCheck, TooltipCollection.Polish, TooltipCollection.K2X, TooltipCollection.PaperSearch, TooltipCollection.WritingAssistantAdv };
            // Exactly one button is checked and one panel visible: the one whose position equals
            // the current tab's enum value.
            int idx = (int)elsario_tab_index_;
            for (int i = 0; i < buttons.Length; ++i)
            {
                buttons[i].IsChecked = (i == idx);
                panels[i].Visibility = (i == idx) ? Visibility.Visible : Visibility.Collapsed;
            }
            elsarioResultTitle.Text = titles[idx][ui];

            advFunctionComboBox.Visibility = (elsario_tab_index_ == ElsaRioTabIndex.Adv) ? Visibility.Visible : Visibility.Collapsed;
            polishingTypeComboBox.Visibility = (elsario_tab_index_ == ElsaRioTabIndex.Polishing) ? Visibility.Visible : Visibility.Collapsed;
            k2xTypeComboBox.Visibility = (elsario_tab_index_ == ElsaRioTabIndex.K2X) ? Visibility.Visible : Visibility.Collapsed;
            bool has_domain = elsario_tab_index_ == ElsaRioTabIndex.AutoComplete || elsario_tab_index_ == ElsaRioTabIndex.DocSearch
                || (elsario_tab_index_ == ElsaRioTabIndex.K2X && cfg.k2x_type != K2xTypeId.Word);
            elsarioDomainComboBox.Visibility = has_domain ? Visibility.Visible : Visibility.Collapsed;
            bool old_handle = handle_combobox_selection_changed_;
            handle_combobox_selection_changed_ = false;
            // The domain box is set with the handlers held off, so merely showing a tab does not
            // rerun its job. The DocSearch tab shows the domain stored for K2X, the same one
            // Execute_KeywordSearch sends for document searches.
            elsarioDomainComboBox.SelectedIndex = (int)cfg.GetDomainId(elsario_tab_index_ == ElsaRioTabIndex.DocSearch ? ElsaRioTabIndex.K2X : elsario_tab_index_);
            handle_combobox_selection_changed_ = old_handle;
            keyword_query_row_.Visibility = (elsario_tab_index_ == ElsaRioTabIndex.K2X || elsario_tab_index_ == ElsaRioTabIndex.DocSearch)
                ? Visibility.Visible : Visibility.Collapsed;
            // The rating buttons are hidden on the tabs for which CurrentWebView returns null
            // (Home, TextGeneration and ErrorCorrection), since ReportFeedback would find no shown
            // result there.
            feedbackPanel.Visibility = (elsario_tab_index_ == ElsaRioTabIndex.Home || elsario_tab_index_ == ElsaRioTabIndex.TextGeneration
                || elsario_tab_index_ == ElsaRioTabIndex.ErrorCorrection) ? Visibility.Collapsed : Visibility.Visible;

            // text completion: the style only matters for AI generation
            sentenceIrOptionsGrid.Visibility = (textCompletionTabControl.SelectedIndex == 1) ? Visibility.Visible : Visibility.Collapsed;

            // polishing: the prompt rows and the streamed results
            Visibility prompt_visibility = is_showing_rewriting_prompt_ ? Visibility.Visible : Visibility.Collapsed;
            rewritingPromptTextBlock.Visibility = prompt_visibility;
            rewritingPromptMenuButton.Visibility = prompt_visibility;
            rewritingPromptClearButton.Visibility = prompt_visibility;
            rewritingPromptTextBox.Visibility = prompt_visibility;
            pathShowRewritingPrompt.Visibility = is_showing_rewriting_prompt_ ? Visibility.Collapsed : Visibility.Visible;
            pathHideRewritingPrompt.Visibility = prompt_visibility;
            // rewriting_result_count_ drives the polishing layout: 0 shows the web result pane, 1
            // the streamed result grid with its first editor, 2 or more also the second editor and
            // its label.
            polishingResultGrid.Visibility = (rewriting_result_count_ > 0) ? Visibility.Visible : Visibility.Collapsed;
            polishingResultPane2.Visibility = (rewriting_result_count_ > 1) ? Visibility.Visible : Visibility.Collapsed;
            polishingResTextBlock2.Visibility = polishingResultPane2.Visibility;
            polishingResultPane.Visibility = (rewriting_result_count_ > 0) ? Visibility.Collapsed : Visibility.Visible;

            // keywords: the sentence options only for sample sentences
            sentenceIrOptionsPane.Visibility = (cfg.k2x_type == K2xTypeId.Sentence) ? Visibility.Visible : Visibility.Collapsed;
            tabMyLibrary.Visibility = (cfg.k2x_type == K2xTypeId.Sentence) ? Visibility.Visible : Visibility.Collapsed;

            // translation or poetry
            bool is_translation = cfg.other_fn_id == ElsaRioOtherFnId.Translation;
            translationSetupPane.Visibility = is_translation ? Visibility.Visible : Visibility.Collapsed;
            poetrySetupPane.Visibility = is_translation ? Visibility.Collapsed : Visibility.Visible;
            bool is_couplet = cfg.poetry_config.type_id == PoetryTypeId.Couplet;
            poetryLenComboBox.Visibility = is_couplet ? Visibility.Collapsed : Visibility.Visible;
            poetryHitTypeComboBox.Visibility = poetryLenComboBox.Visibility;
            coupletOrderComboBox.Visibility = is_couplet ? Visibility.Visible : Visibility.Collapsed;
            coupletCharTypeComboBox.Visibility = coupletOrderComboBox.Visibility;

            // While the Home tab is shown its tips are redrawn each time the states are set.
            if (elsario_tab_index_ == ElsaRioTabIndex.Home)
            {
                ShowInstantTips();
            }
        }

        /// <summary>
        /// Stars up to and including the page's Rate are gold: Rate -1, which PerformTextGeneration
        /// sets, leaves all five plain, Rate 0 lights one and Rate 4 all five. The plain star
        /// follows the theme; the gold one always comes from the light resources.
        /// </summary>
        private void SetStarImages()
        {
            string theme_res_path = (main_config_.Preferences.ui_theme == InterfaceTheme.Dark) ? "res_dark" : "res_light";
            BitmapImage star = new BitmapImage(new Uri(string.Format("{0}/star.png", theme_res_path), UriKind.Relative));
            BitmapImage star_gold = new BitmapImage(new Uri("res_light/star_gold.png", UriKind.Relative));
            Image[] images = new Image[] { imageStar1, imageStar2, imageStar3, imageStar4, imageStar5 };
            int rate = streaming_result_pages_[0].Rate;
            for (int i = 0; i < images.Length; ++i)
            {
                images[i].Source = (i <= rate) ? star_gold : star;
                images[i].Width = 16;
                images[i].Height = 16;
            }
        }

        /// <summary>
        /// Both input method buttons take their images from the theme's resource folder: on or off
        /// for the cloud input method, Chinese or English for its language.
        /// </summary>
        private void SetImeImages()
        {
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            string res = (main_config_.Preferences.ui_theme == InterfaceTheme.Dark) ? "res_dark" : "res_light";
            SetImage(res, ime.enable_cloud_ime ? "cloud_ime_on.png" : "cloud_ime_off.png", cloudImeImage);
            SetImage(res, ime.is_zh_ime ? "ime_zh.png" : "ime_en.png", cloudImeLangImage);
        }

        private void ShowInstantTips()
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab != null && elsarioMainPage.IsVisible)
            {
                // Tips are drawn only for a current tab while the Home page is visible; drawing
                // them also yields the word count statistics kept in word_count_stat_.
                word_count_stat_ = page_content_builder_.DisplayInstantTips(elsarioMainPage, tab, tab.error_detection_data);
            }
        }

        /// <summary>
        /// Redraws every result page from the data it already holds, without any new request, then
        /// rebuilds the error underlines and list.
        /// </summary>
        private void RefreshResultPages()
        {
            foreach (WebViewEx web_view in new WebViewEx[] { web_view_group_.PrefixIrResults, web_view_group_.PrefixGenResults,
                web_view_group_.Polishing, web_view_group_.KeywordIrResults, web_view_group_.KeywordMyTextResults,
                web_view_group_.KeywordGenResults, web_view_group_.DocSearch, web_view_group_.AdvResults })
            {
                page_content_builder_.Display(web_view);
            }
            RefreshErrorUnderlines();
        }

        /// <summary>
        /// Takes a button of the pane as a switch to its tab.
        /// </summary>
        private void SelectElsarioTab(ElsaRioTabIndex tab_index)
        {
            // Selecting a tab opens the assistant pane if it was hidden, so a command aimed at a
            // tab always shows its results. Switching to ErrorCorrection also rebuilds the
            // underlines and the error list for the current document.
            elsario_tab_index_ = tab_index;
            if (!main_config_.Preferences.show_writing_assistant)
            {
                ShowAssistantPane(true);
            }
            SetElsarioStates();
            if (tab_index == ElsaRioTabIndex.ErrorCorrection)
            {
                RefreshErrorUnderlines();
            }
        }
        #endregion

        #region buttons and combo boxes
        /// <summary>
        /// The window-level click handler: the pane's tab buttons and the buttons that have no
        /// handler of their own.
        /// </summary>
        private void Button_Click_All(object sender, RoutedEventArgs ev)
        {
            // OriginalSource is compared rather than sender because this handler sits at window
            // level and sees clicks bubbling up from any button inside it.
            object src = ev.OriginalSource;
            ToggleButton[] buttons = new ToggleButton[] { buttonElsarioHome, buttonTextCompletion, buttonTextGeneration, buttonSpellCheck,
                buttonPolish, buttonK2X, buttonDocSearchView, buttonAdv };
            // A button's position in this array is its ElsaRioTabIndex value, so the index found
            // is cast straight to the tab.
            int idx = Array.IndexOf(buttons, src);
            if (idx >= 0)
            {
                SelectElsarioTab((ElsaRioTabIndex)idx);
                // document search is the keyword search for documents
                ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
                // Document search and sentence search share the keyword controls: the DocSearch
                // button sets the type to Doc, and the K2X button pressed while the type is Doc
                // sets it back to Sentence; the interface texts and combos are then refilled for
                // the new type.
                if (src == buttonDocSearchView || (src == buttonK2X && cfg.k2x_type == K2xTypeId.Doc))
                {
                    cfg.k2x_type = (src == buttonDocSearchView) ? K2xTypeId.Doc : K2xTypeId.Sentence;
                    SetElsarioInterfaceText();
                }
            }
            else if (src == buttonTheme || src == leftButtonTheme)
            {
                // The theme button toggles between dark and the light theme last used
                // (ui_theme_light), so a user who had picked a light variant such as blue returns
                // to it.
                Preferences pref = main_config_.Preferences;
                SetTheme(pref.ui_theme == InterfaceTheme.Dark ? pref.ui_theme_light : InterfaceTheme.Dark);
            }
            else if (src == buttonCloudIme)
            {
                CommandBinding_CloudImeOnOff_Executed(sender, null);
            }
            else if (src == buttonImeZhEn)
            {
                CommandBinding_CloudImeLang_Executed(sender, null);
            }
            else if (src == buttonRefresh || src == prefixExecutionButton || src == polishingExecutionButton || src == keywordExecuteButton || src == advExecuteButton)
            {
                // The refresh button and all the run buttons share one path, which repeats the job
                // of whichever tab is shown.
                ExecuteElsarioTab();
            }
            else if (src == textGenExecutionButton)
            {
                PerformTextGeneration();
            }
            else if (src == translationButton)
            {
                Execute_Translation();
            }
            else if (src == translationPasteButton)
            {
                // The clipboard text is appended to what the source box already holds, not put in
                // its place.
                translationSourceTextBox.Text += Clipboard.GetText();
            }
            else if (src == translationCopyButton)
            {
                // The copy button copies the translation last stored in elsario_data_ by
                // UiTimer_Tick; nothing is copied when none has arrived or its text is empty.
                AutoTranslationResponse res = (elsario_data_.translation_data != null && elsario_data_.translation_data.TaskResponse != null)
                    ? elsario_data_.translation_data.TaskResponse.response as AutoTranslationResponse : null;
                if (res != null && !string.IsNullOrEmpty(res.auto_translation))
                {
                    Clipboard.SetText(res.auto_translation);
                }
            }
            else if (src == buttonThumbsUp || src == buttonThumbsDown)
            {
                // Thumbs up reports 1, thumbs down 0.
                ReportFeedback(src == buttonThumbsUp ? 1 : 0);
            }
        }

        /// <summary>
        /// Runs the current assistant tab's job again on its input.
        /// </summary>
        private void ExecuteElsarioTab()
        {
            // K2X and DocSearch both run the keyword search; which service is asked depends on the
            // stored k2x_type, not on the tab. Adv runs translation for the Translation function
            // and poetry for any other, Lyrics included.
            switch (elsario_tab_index_)
            {
                case ElsaRioTabIndex.Home:
                    ShowInstantTips();
                    break;
                case ElsaRioTabIndex.AutoComplete:
                    RequestTextCompletion(true, true);
                    break;
                case ElsaRioTabIndex.TextGeneration:
                    PerformTextGeneration();
                    break;
                case ElsaRioTabIndex.ErrorCorrection:
                    StartErrorDetection(true);
                    break;
                case ElsaRioTabIndex.Polishing:
                    PolishPaneInput();
                    break;
                case ElsaRioTabIndex.K2X:
                case ElsaRioTabIndex.DocSearch:
                    Execute_KeywordSearch(false);
                    break;
                case ElsaRioTabIndex.Adv:
                    if (main_config_.ElsaRioConfig.other_fn_id == ElsaRioOtherFnId.Translation)
                        Execute_Translation();
                    else
                        Execute_Poetry();
                    break;
            }
        }

        /// <summary>
        /// Thumbs up (1) or down (0) on the result the pane shows, sent as a report.
        /// </summary>
        private void ReportFeedback(int rate)
        {
            // Feedback covers only the result the pane shows now; without both a request and a
            // reply behind it nothing is sent.
            WebViewEx web_view = CurrentWebView();
            TaskResponse shown = (web_view != null && web_view.data != null) ? web_view.data.TaskResponse : null;
            if (shown == null || shown.request == null || shown.response == null)
            {
                return;
            }
            // The report reuses the request fields: fn names the report, style carries the tab's
            // enum name such as Polishing, len the rating, and text_list the shown reply
            // serialized to JSON with Newtonsoft.Json.
            StdTaskRequest req = new StdTaskRequest();
            req.fn = "record_data";
            req.style = elsario_tab_index_.ToString();
            req.len = rate;
            // the report pairs the request's text with the reply that was shown
            StdTaskRequest asked = shown.request;
            // The request text comes from the first field that is set: the text piece, else the
            // keywords joined by spaces, else the text list joined by newlines, else an empty
            // string. A keyword search for rain and night is reported as "rain night".
            string request_text = (asked.text_piece != null) ? asked.text_piece.Str
                : ((asked.keyword_array != null) ? string.Join(" ", asked.keyword_array)
                : ((asked.text_list != null) ? string.Join("\n", asked.text_list) : ""));
            req.text_piece = new TextPiece { Str = request_text };
            req.text_list = new List<string> { Newtonsoft.Json.JsonConvert.SerializeObject(shown.response) };
            // The report table is served by the worker that also runs poetry, couplets and case
            // restoration; the acknowledgement on the status bar shows at once, before the report
            // is sent.
            report_task_table_.PushRequest(req);
            statusItemSub.Text = InterfaceText.FeedbackAck[(int)main_config_.InterfaceLanguage];
        }

        private WebViewEx CurrentWebView()
        {
            switch (elsario_tab_index_)
            {
                case ElsaRioTabIndex.AutoComplete:
                    // Index 1 of the completion tab control is AI generation and any other index
                    // counts as retrieval, matching how RequestTextCompletion picks its page.
                    return (textCompletionTabControl.SelectedIndex == 1) ? web_view_group_.PrefixGenResults : web_view_group_.PrefixIrResults;
                case ElsaRioTabIndex.Polishing: return web_view_group_.Polishing;
                case ElsaRioTabIndex.K2X: return web_view_group_.KeywordIrResults;
                case ElsaRioTabIndex.DocSearch: return web_view_group_.DocSearch;
                case ElsaRioTabIndex.Adv: return web_view_group_.AdvResults;
                default: return null;
            }
        }

        private void AdvFunctionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && advFunctionComboBox.SelectedIndex >= 0)
            {
                ElsaRioOtherFnId fn_id = (ElsaRioOtherFnId)advFunctionComboBox.SelectedIndex;
                main_config_.ElsaRioConfig.other_fn_id = fn_id;
                if (fn_id == ElsaRioOtherFnId.Lyrics)
                {
                    // Lyrics has no service: a fixed not-implemented page is stored and drawn
                    // straight into the browser, without going through AdvResults.data.
                    elsario_data_.lyrics_data = WebPageData.CreateSimple(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.NotImplementedYet);
                    page_content_builder_.DisplayData(advResultPage, elsario_data_.lyrics_data);
                }
                else
                {
                    // Translation and poetry keep their last results in elsario_data_, so
                    // switching back redraws the earlier result without a new request; with
                    // nothing stored yet the page keeps its current content.
                    WebPageData data = (fn_id == ElsaRioOtherFnId.Translation) ? elsario_data_.translation_data : elsario_data_.poetry_data;
                    web_view_group_.AdvResults.data = data;
                    if (data != null) page_content_builder_.Display(web_view_group_.AdvResults);
                }
                SetElsarioStates();
            }
        }

        private void K2xTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && k2xTypeComboBox.SelectedIndex >= 0)
            {
                // The combo index is the K2xTypeId value; refilling the interface texts swaps the
                // tab headers, the history list and the selected tab for the new type.
                main_config_.ElsaRioConfig.k2x_type = (K2xTypeId)k2xTypeComboBox.SelectedIndex;
                SetElsarioInterfaceText();
            }
        }

        private void PolishingTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && polishingTypeComboBox.SelectedIndex >= 0)
            {
                // Only the type is stored and the layout refreshed; the next polishing run uses
                // it.
                main_config_.ElsaRioConfig.polishing_type = (PolishingTypeId)polishingTypeComboBox.SelectedIndex;
                SetElsarioStates();
            }
        }

        private void KeywordComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && keywordComboBox.SelectedItem != null)
            {
                // Picking a history entry copies it into the editable text and searches at once.
                // Execute_KeywordSearch repopulates this box with the handlers held off, so its
                // own refill does not come back here.
                keywordComboBox.Text = keywordComboBox.SelectedItem.ToString();
                Execute_KeywordSearch(false);
            }
        }

        private void ElsarioDomainComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && elsarioDomainComboBox.SelectedIndex >= 0)
            {
                // The domain is stored for the tab shown, then that tab's job runs again so its
                // results match the new domain.
                main_config_.ElsaRioConfig.SetDomainId((DomainId)elsarioDomainComboBox.SelectedIndex, elsario_tab_index_);
                ExecuteElsarioTab();
            }
        }

        private void ErrorCorrectionOptionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_ && errorCorrectionOptionsComboBox.SelectedIndex >= 0)
            {
                // Index 0 turns automatic detection off and any higher index turns it on and
                // starts a non-manual run; turning it off leaves the current marks as they are.
                main_config_.ElsaRioConfig.enable_auto_error_detection = errorCorrectionOptionsComboBox.SelectedIndex > 0;
                if (main_config_.ElsaRioConfig.enable_auto_error_detection)
                {
                    StartErrorDetection(false);
                }
            }
        }

        private void InputSentenceTextBox_KeyDown(object sender, KeyEventArgs ev)
        {
            // Enter runs polishing on the pane's input; Shift+Enter is left to the text box as a
            // line break.
            if (ev.Key == Key.Return && (ev.KeyboardDevice.Modifiers & ModifierKeys.Shift) == 0)
            {
                PolishPaneInput();
                ev.Handled = true;
            }
        }

        private void KeywordComboBox_OnKeyDown(object sender, KeyEventArgs ev)
        {
            if (ev.Key == Key.Return)
            {
                Execute_KeywordSearch(false);
                ev.Handled = true;
            }
        }

        private void AdvQueryComboBox_OnKeyDown(object sender, KeyEventArgs ev)
        {
            if (ev.Key == Key.Return)
            {
                Execute_Poetry();
                ev.Handled = true;
            }
        }

        private void TextGenResultScrollBarV2_Scroll(object sender, ScrollEventArgs ev)
        {
            // The second polishing result editor has its own scroll bar, forwarded to page 2.
            streaming_result_pages_[2].OnVerticalScroll(ev);
        }

        /// <summary>
        /// A prompt item puts its prompt text into the prompt box; its Tag holds the list (high
        /// 16 bits) and the entry index (low 16 bits).
        /// </summary>
        private void RegisterMenuEvents_RewritingPrompts(MenuItem parent_item)
        {
            // Items without an int Tag are skipped, so only prompt entries get the click handler.
            foreach (object item in parent_item.Items)
            {
                MenuItem menu_item = item as MenuItem;
                if (menu_item == null || !(menu_item.Tag is int))
                {
                    continue;
                }
                menu_item.Click += (s, e) =>
                {
                    // The tag is read from the sender at click time.
                    int tag = (int)((MenuItem)s).Tag;
                    // A high part of 0 selects the Chinese prompt map and any other high part the
                    // English one: tag 0x00000003 looks up entry 3 of the Chinese map, tag
                    // 0x00010003 entry 3 of the English map.
                    bool is_zh_input = (tag >> 16) == 0;
                    Dictionary<int, MenuItemSpec> map = is_zh_input ? menu_item_group_rewriting_prompts_.ZhRewritingPromptMap : menu_item_group_rewriting_prompts_.EnRewritingPromptMap;
                    MenuItemSpec spec;
                    // An unknown index does nothing; a known one replaces the prompt box's text
                    // with the entry's meaning and closes the submenu.
                    if (map.TryGetValue(tag & 0xFFFF, out spec) && spec != null)
                    {
                        rewritingPromptTextBox.Text = spec.meaning;
                        menuItemRewritingPrompts.IsSubmenuOpen = false;
                    }
                };
            }
        }

        private void ImeSetupCheckBoxSymbol_Checked(object sender, RoutedEventArgs ev)
        {
            // One handler serves both check boxes and reads both each time, so either event leaves
            // both flags matching the boxes; an indeterminate box counts as off.
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            ime.enable_symbol_ime_zh = imeSetupCheckBoxSymbolZh.IsChecked == true;
            ime.enable_symbol_ime_en = imeSetupCheckBoxSymbolEn.IsChecked == true;
        }
        #endregion

        #region result page links
        /// <summary>
        /// The result pages' links point under the fake-link prefix; each is decoded into its
        /// action and the navigation is cancelled. Other links open in the browser.
        /// </summary>
        private void WebBrowserOnNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs ev)
        {
            // A navigation without a Uri is let through; every other one is cancelled, so the
            // result pages never leave their generated content.
            if (ev.Uri == null)
            {
                return;
            }
            ev.Cancel = true;
            string url = ev.Uri.OriginalString;
            string prefix = page_content_builder_.FakeLinkPrefix;
            // Ordinary links, such as the source page of a result, open in the external browser
            // through OpenUrl.
            if (!url.StartsWith(prefix))
            {
                OpenUrl(url);
                return;
            }
            // The part after the prefix is URL-decoded, everything from its last dot on is dropped
            // unless the dot is the first character, and the rest is split at underscores. For
            // example k2x_1_sunny%20day.html becomes "k2x_1_sunny day", with parts k2x, 1 and
            // "sunny day".
            string name = System.Web.HttpUtility.UrlDecode(url.Substring(prefix.Length));
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                name = name.Substring(0, dot);
            }
            // The fixed names below are matched on the whole name; only the later branches use the
            // parts.
            string[] parts = name.Split('_');
            MainTabItem tab = main_tabs_.CurrentTab();
            if (name == "start_error_detection")
            {
                StartErrorDetection(true);
            }
            else if (name == "stop_error_detection")
            {
                StopErrorDetection();
            }
            else if (name == "to_error_detection")
            {
                SelectElsarioTab(ElsaRioTabIndex.ErrorCorrection);
            }
            else if (name == "setup_web_search")
            {
                OnSetupPreferences(null, null);
            }
            else if (name.StartsWith("web_search_"))
            {
                OpenUrl(main_config_.GetSearchUrl(name.Substring("web_search_".Length), false));
            }
            else if (name.StartsWith("k2x_") && parts.Length >= 3)
            {
                int type;
                // parts[1] is the target type as a CheckForXType number: 0 switches to words, 2 to
                // documents, and any other number to sentences.
                if (int.TryParse(parts[1], out type))
                {
                    // The query is the whole rest after "k2x_<type>_", not parts[2], so keywords
                    // containing underscores survive: k2x_0_big_data gives the query big_data.
                    keywordComboBox.Text = name.Substring(parts[0].Length + parts[1].Length + 2);
                    main_config_.ElsaRioConfig.k2x_type = ((CheckForXType)type == CheckForXType.ToDoc) ? K2xTypeId.Doc
                        : (((CheckForXType)type == CheckForXType.ToWord) ? K2xTypeId.Word : K2xTypeId.Sentence);
                    SelectElsarioTab(main_config_.ElsaRioConfig.k2x_type == K2xTypeId.Doc ? ElsaRioTabIndex.DocSearch : ElsaRioTabIndex.K2X);
                    // SetElsarioInterfaceText repopulates the keyword box from history, which can
                    // replace its text, so the query is saved first and put back before the search
                    // runs.
                    string query = keywordComboBox.Text;
                    SetElsarioInterfaceText();
                    keywordComboBox.Text = query;
                    Execute_KeywordSearch(false);
                }
            }
            else if ((parts[0] == "copy" || parts[0] == "add") && parts.Length == 3)
            {
                int res_id, item_no;
                // The link's page is found through its browser, and the item is read from the data
                // that browser currently shows.
                WebViewEx web_view = FindWebView(sender as WebBrowser);
                if (int.TryParse(parts[1], out res_id) && int.TryParse(parts[2], out item_no) && web_view != null && web_view.data != null)
                {
                    // Item numbers in the links start at 1; ResultItemText takes a 0-based index,
                    // so item 1 is index 0.
                    string text = ResultItemText(web_view.data.TaskResponse, (EffiditResId)res_id, item_no - 1, parts[0] == "add");
                    if (text == null)
                    {
                        return;
                    }
                    if (parts[0] == "copy")
                    {
                        Clipboard.SetText(text);
                    }
                    else if (tab != null && !tab.text_editor.IsReadOnly)
                    {
                        // An add replaces the main editor's selection, or inserts at the caret
                        // when nothing is selected, and returns focus to the editor; a read-only
                        // tab is left unchanged.
                        tab.text_editor.Document.Replace(tab.text_editor.SelectionStart, tab.text_editor.SelectionLength, text);
                        tab.text_editor.TextArea.Focus();
                    }
                }
            }
            else if ((parts[0] == "ignore" || parts[0] == "adopt") && parts.Length == 3 && tab != null)
            {
                int i, j;
                // i indexes the refined error list and j a sub-item of it; FindErrorHit gives null
                // for any pair out of range, so a stale link does nothing.
                if (int.TryParse(parts[1], out i) && int.TryParse(parts[2], out j))
                {
                    ErrorItemHit hit = FindErrorHit(tab, i, j);
                    if (hit != null && parts[0] == "ignore")
                        IgnoreErrorHit(hit);
                    else if (hit != null)
                        AdoptErrorHit(tab, tab.error_detection_data.error_list[i].line_id, hit);
                }
            }
            else if (parts[0] == "locate" && parts.Length == 6 && tab != null)
            {
                int row, start, len;
                // The link gives a 1-based row plus a start column and a length within it; rows
                // outside the document are ignored.
                if (int.TryParse(parts[1], out row) && int.TryParse(parts[2], out start) && int.TryParse(parts[3], out len)
                    && row >= 1 && row <= tab.text_editor.Document.LineCount)
                {
                    DocumentLine line = tab.text_editor.Document.GetLineByNumber(row);
                    // Start and length are clipped to the line: on a 10-character line, start 12
                    // with length 5 becomes start 10 with length 0, and start 8 with length 5
                    // becomes length 2.
                    AvalonEditHelper.MoveTo(tab.text_editor, line.Offset + Math.Min(start, line.Length), Math.Min(len, line.Length - Math.Min(start, line.Length)));
                    tab.text_editor.TextArea.Focus();
                }
            }
        }

        private WebViewEx FindWebView(WebBrowser browser)
        {
            foreach (WebViewEx web_view in new WebViewEx[] { web_view_group_.PrefixIrResults, web_view_group_.PrefixGenResults,
                web_view_group_.Polishing, web_view_group_.KeywordIrResults, web_view_group_.KeywordMyTextResults,
                web_view_group_.KeywordGenResults, web_view_group_.DocSearch, web_view_group_.AdvResults })
            {
                // A view whose data is null is skipped even when its browser matches, which
                // matters for the browsers shared by two views.
                if (web_view.browser == browser && web_view.data != null)
                {
                    return web_view;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of the n-th item of a shown result, as the copy_ and add_ links address it; an
        /// add leaves out the part of a completion already typed (prefix_pos).
        /// </summary>
        private static string ResultItemText(TaskResponse task_response, EffiditResId res_id, int idx, bool is_add)
        {
            // The reply's type decides which list is read: completion items, cross-language items
            // (their English text) or the polishing lists. Any other reply type, or an index out
            // of range, gives null and the link does nothing.
            ElsaRioResponse res = (task_response != null) ? task_response.response : null;
            TextCompletionResponse completion = res as TextCompletionResponse;
            CrossLangIrResponse cross_lang = res as CrossLangIrResponse;
            TextPolishResponse polish = res as TextPolishResponse;
            if (completion != null && idx >= 0 && idx < completion.item_list.Count)
            {
                TextCompletionResItem item = completion.item_list[idx];
                // For an add the already typed part is left out: text "abcdef" with prefix_pos [0,
                // 3] adds "def", and a prefix position past the end adds an empty string. A copy
                // always takes the whole text.
                bool has_prefix = is_add && item.text != null && item.prefix_pos != null && item.prefix_pos.Count > 1;
                return has_prefix ? item.text.Substring(Math.Min(item.prefix_pos[1], item.text.Length)) : item.text;
            }
            if (cross_lang != null && idx >= 0 && idx < cross_lang.item_list.Count && cross_lang.item_list[idx].en_text != null)
            {
                return cross_lang.item_list[idx].en_text.str;
            }
            if (polish != null)
            {
                // Expansion links read expand_list and every other result id rewriting_list,
                // except that a rewriting link falls back to phrase_list when only phrases came
                // back.
                List<StdResponseItem> list = (res_id == EffiditResId.Sentence_Expansion) ? polish.expand_list : polish.rewriting_list;
                if (res_id == EffiditResId.Sentence_Rewriting && polish.phrase_list.Count > 0 && polish.rewriting_list.Count == 0)
                {
                    list = polish.phrase_list;
                }
                return (idx >= 0 && idx < list.Count) ? list[idx].text : null;
            }
            return null;
        }
        #endregion

        #region text completion
        private bool CanUseAssistant()
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            // The assistant commands need a current tab that is not binary and whose editor has
            // keyboard focus.
            return tab != null && !tab.is_binary && tab.text_editor.IsKeyboardFocusWithin;
        }

        private void CommandBinding_TextCompletion_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = CanUseAssistant();
        }

        private void CommandBinding_TermCompletion_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            RequestTextCompletion(false, true);
        }

        private void CommandBinding_SentenceCompletion_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            RequestTextCompletion(true, true);
        }

        /// <summary>
        /// With a selection the selection is rewritten; otherwise the term at the caret is
        /// completed.
        /// </summary>
        private void CommandBinding_TermCompletionOrPolishing_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            // One command serves both: it rewrites when there is a selection and completes the
            // term otherwise.
            TextEditor editor = CurrentEditor();
            if (editor != null && editor.SelectionLength > 0)
                CommandBinding_PolishText_Executed(sender, ev);
            else
                RequestTextCompletion(false, true);
        }

        /// <summary>
        /// Queues a completion request for the text before the caret: sample sentences (retrieval,
        /// also across languages) or AI generation, by the tab shown.
        /// </summary>
        private void RequestTextCompletion(bool is_sentence, bool show_tab)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab == null)
            {
                return;
            }
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
            // The style shown in the box is stored in the configuration at request time, so an AI
            // completion always uses the style the user sees.
            if (prefixStyleComboBox.SelectedIndex >= 0)
            {
                cfg.text_style = (TextStyleId)prefixStyleComboBox.SelectedIndex;
            }
            if (show_tab)
            {
                SelectElsarioTab(ElsaRioTabIndex.AutoComplete);
            }
            TextPiece text_piece = AvalonEditHelper.GetTextToAssistant(tab.text_editor, 200);
            // The completion tab shown decides the kind: index 0 is retrieval and its reply goes
            // to the retrieval page, anything else is AI generation.
            bool is_ir = textCompletionTabControl.SelectedIndex == 0;
            WebViewEx web_view = is_ir ? web_view_group_.PrefixIrResults : web_view_group_.PrefixGenResults;
            // Text before the caret that is empty or only whitespace gives a hint page instead of
            // a request.
            if (string.IsNullOrEmpty(text_piece.Str.Trim()))
            {
                web_view.data = WebPageData.CreateSimple(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.NoPrefixRefText);
                page_content_builder_.Display(web_view);
                return;
            }
            bool is_zh = StringUtil.IsChineseText(text_piece.Str);
            StdTaskRequest req = new StdTaskRequest();
            req.text_piece = text_piece;
            req.is_ir = is_ir;
            req.is_prefix = true;
            // Cross-language retrieval needs all three: retrieval, English as the sentence target
            // and Chinese input. Chinese input with the Std target stays in Chinese (target zh),
            // and English input always targets en.
            req.is_cross_lang = is_ir && cfg.sentence_ir_target_lang == SentenceIrTargetLang.En && is_zh;
            req.fn = req.is_cross_lang ? "cross_lang_ir" : "text_completion";
            req.target_lang = req.is_cross_lang ? "en" : (is_zh ? "zh" : "en");
            // Domains are sent by their enum names in lower case: general or academic.
            req.domain = cfg.GetDomainId(ElsaRioTabIndex.AutoComplete).ToString().ToLower();
            // Retrieval sends sentence or term as the style; generation sends the lower-cased text
            // style instead, for example wuxiafantasy for WuxiaFantasy.
            req.style = is_ir ? (is_sentence ? "sentence" : "term") : cfg.text_style.ToString().ToLower();
            // The length is 30 for a sentence and 8 for a term, for retrieval and generation
            // alike.
            req.len = is_sentence ? 30 : 8;
            web_view.data = WebPageData.CreateWaiting(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage,
                is_ir ? InterfaceText.SentenceRetrievalInProgress : InterfaceText.SentenceGenerationInProgress);
            page_content_builder_.Display(web_view);
            // The waiting page is drawn before the request is queued; the reply replaces it in
            // UiTimer_Tick.
            completion_task_table_.PushRequest(req);
        }
        #endregion

        #region text generation
        /// <summary>
        /// Streams an article for the prompt, the keywords and the prefix into the result editor.
        /// </summary>
        private void PerformTextGeneration()
        {
            // Keywords go into the prompt on a line of their own: prompt "a story" with keywords
            // "rain, bridge" sends "a story\nrain, bridge", and keywords alone become the whole
            // prompt.
            string prompt = promptTextBox.Text.Trim();
            string keywords = textGenKeywordsTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(keywords))
            {
                prompt = string.IsNullOrEmpty(prompt) ? keywords : string.Format("{0}\n{1}", prompt, keywords);
            }
            // Nothing runs without a prompt, keywords or a non-blank prefix.
            if (string.IsNullOrEmpty(prompt) && string.IsNullOrEmpty(textGenPrefixTextBox.Text.Trim()))
            {
                return;
            }
            SelectElsarioTab(ElsaRioTabIndex.TextGeneration);
            StreamingResultPage page = streaming_result_pages_[0];
            ArticleResult result = page.GetArticleResult();
            // The page's ArticleResult is reset and given the prompt and prefix before the request
            // is queued; the streaming worker for page 0 fills that same object and
            // ConsumeArticleChunks drains it.
            result.Clear(true);
            result.SetPrompt(prompt);
            result.SetPrefix(textGenPrefixTextBox.Text);
            // Rate -1 means no rating yet, so SetStarImages shows all stars plain for the new
            // article.
            page.Rate = -1;
            SetStarImages();
            // The editor starts with the prefix, so the streamed chunks appended at its end
            // continue it.
            textGenResultEditor.Text = textGenPrefixTextBox.Text;
            // The message pane stays hidden unless the stream ends with an error.
            textGenPane.Visibility = Visibility.Collapsed;
            textGenStatusBar.Text = InterfaceText.TextGenerationInProgress[(int)main_config_.InterfaceLanguage];
            StdTaskRequest req = ElsaRioClient.BuildArticleGenerationRequest(prompt, StringUtil.IsChineseText(prompt), "general");
            // The prefix is sent untrimmed, as the box holds it; only the emptiness check above
            // used the trimmed text.
            if (!string.IsNullOrEmpty(textGenPrefixTextBox.Text))
            {
                req.text_piece = new TextPiece { Str = textGenPrefixTextBox.Text };
            }
            text_gen_task_table_.PushRequest(req);
        }

        /// <summary>
        /// Appends the chunks streamed so far to the page's editor, and shows an error once the
        /// stream has ended with one.
        /// </summary>
        private void ConsumeArticleChunks(StreamingResultPage page, TextBlock status_bar)
        {
            // Called on every timer tick for pages 0 and 1, whether or not a stream is running.
            ArticleResult result = page.GetArticleResult();
            ArticleResultChunk chunk;
            // the result editor's TextChanged keeps the page's word count and scroll bar in step
            while ((chunk = result.NextChunk()) != null)
            {
                // A chunk with null text appends nothing.
                page.GetTextEditor().Document.Insert(page.GetTextEditor().Document.TextLength, chunk.chunk ?? "");
            }
            // a stream ends with its last chunk, or with a connection error before any chunk
            bool is_ended = result.HasAllChunks() || result.GetErrorType() == ArticleResult.ErrorType.Connection;
            // IsInProgress makes the end handling run once per stream: it is cleared here, so
            // later ticks only drain chunks.
            if (is_ended && result.IsInProgress())
            {
                result.SetIsInProgress(false);
                int ui = (int)main_config_.InterfaceLanguage;
                // Connection, Busy and Other map to their messages; any other error type counts as
                // success and leaves error null.
                string[] error = null;
                switch (result.GetErrorType())
                {
                    case ArticleResult.ErrorType.Connection: error = InterfaceText.ConnectionError; break;
                    case ArticleResult.ErrorType.Busy: error = InterfaceText.Busy; break;
                    case ArticleResult.ErrorType.Other: error = InterfaceText.OtherError; break;
                }
                if (status_bar != null && error != null)
                {
                    status_bar.Text = error[ui];
                }
                else if (status_bar != null)
                {
                    // the word count replaces the in-progress text, also when no chunk came
                    page.OnTextChanged();
                }
                // Only the text generation page has a separate message page; it is shown with the
                // error and otherwise stays hidden.
                if (error != null && page == streaming_result_pages_[0])
                {
                    textGenPane.Visibility = Visibility.Visible;
                    page_content_builder_.DisplaySimpleText(textGenPage, error[ui]);
                }
                else if (error != null)
                {
                    // the rewriting stream has no status bar: its result editor says what failed
                    TextDocument doc = page.GetTextEditor().Document;
                    // The error goes on a new line after any text already streamed, or stands
                    // alone when nothing came.
                    doc.Insert(doc.TextLength, (doc.TextLength > 0 ? "\n" : "") + error[ui]);
                }
            }
        }
        #endregion

        #region error correction
        private void CommandBinding_SpellCheck_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            // Checking needs a text tab but, unlike the other assistant commands, not keyboard
            // focus in its editor.
            ev.CanExecute = tab != null && !tab.is_binary;
        }

        private void CommandBinding_SpellCheck_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            SelectElsarioTab(ElsaRioTabIndex.ErrorCorrection);
            StartErrorDetection(true);
        }

        /// <summary>
        /// Checks the current tab from its first line; the worker's replies come back batch by
        /// batch and the next batch is queued until every line is done.
        /// </summary>
        private void StartErrorDetection(bool is_manual)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab == null || tab.is_binary)
            {
                return;
            }
            ErrorDetectionData data = tab.error_detection_data;
            // A manual start is remembered in has_manually_started; an automatic restart leaves
            // the flag as it was.
            if (is_manual)
            {
                data.has_manually_started = true;
            }
            // The internal name tags every error request of the tab and is made once per tab as a
            // GUID in 32 hex digits; HandleErrorResponse drops replies tagged with another name.
            if (string.IsNullOrEmpty(tab.file_data.internal_name))
            {
                tab.file_data.internal_name = Guid.NewGuid().ToString("N");
            }
            data.line_to_process = 0;
            data.line_done = 0;
            data.failure_count = 0;
            data.is_in_progress = true;
            data.has_new_text_changes = false;
            error_progress_ = 0;
            web_view_group_.ErrorCorrection.data = WebPageData.CreateWaiting(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.WritingInProgress);
            page_content_builder_.Display(web_view_group_.ErrorCorrection);
            // Queuing the first batch can already finish the run when no line needs a request.
            QueueNextErrorBatch(tab);
        }

        private void QueueNextErrorBatch(MainTabItem tab)
        {
            ErrorDetectionData data = tab.error_detection_data;
            // lines whose sentences are all known already need no request
            while (data.line_to_process < tab.text_editor.Document.LineCount)
            {
                // This loop changes no counter itself: it ends only when a built request has texts
                // or data.line_to_process reaches the line count, so each
                // BuildErrorCheckingRequest call has to move line_to_process on.
                StdTaskRequest req = ErrorCorrection.BuildErrorCheckingRequest(tab, data);
                if (req.text_list.Count > 0)
                {
                    // The language of each batch is decided from the whole document, not from the
                    // batch's own text.
                    req.target_lang = StringUtil.IsChineseText(tab.text_editor.Text) ? "zh" : "en";
                    error_task_table_.PushRequest(req);
                    return;
                }
            }
            // With every line done, the run ends and the marks are rebuilt.
            data.is_in_progress = false;
            RefreshErrorUnderlines();
        }

        private void StopErrorDetection()
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab != null)
            {
                tab.error_detection_data.is_in_progress = false;
                tab.error_detection_data.has_manually_started = false;
                // Clearing the table drops the queued batches; replies still arriving are dropped
                // by HandleErrorResponse because is_in_progress is now false.
                error_task_table_.Clear();
                // what was found goes too, so nothing is marked until detection starts again
                tab.error_detection_data.error_table = new TextErrorTable();
                tab.error_detection_data.completed_sentence_map.Clear();
                tab.error_detection_data.error_lines = new Dictionary<int, List<ErrorItemHit>>();
                tab.error_detection_data.error_list = new List<RefinedErrorItem>();
                ErrorCorrection.ShowErrors(tab.text_editor, tab.error_detection_data.error_lines, false);
                ShowInstantTips();
            }
        }

        private void HandleErrorResponse(TaskResponse res)
        {
            // Replies are matched by tab_sid, the internal name StartErrorDetection gave the tab;
            // a reply for a tab that is no longer current is dropped even when its run was not
            // stopped.
            MainTabItem tab = main_tabs_.CurrentTab();
            // a reply that comes after a stop is dropped
            if (tab == null || res.request == null || res.request.tab_sid != tab.file_data.internal_name || !tab.error_detection_data.is_in_progress)
            {
                return;
            }
            ErrorDetectionData data = tab.error_detection_data;
            ErrorCorrectionResponse response = res.response as ErrorCorrectionResponse;
            if (response == null)
            {
                // A failed batch is counted, and the run goes on with the next batch.
                data.failure_count += 1;
            }
            else
            {
                // The table gets the batch's sentences together with their reply, and the
                // request's keys mark those sentences as completed.
                data.error_table.Add(res.request.text_list, response);
                foreach (ulong key in res.request.key_list)
                {
                    data.completed_sentence_map[key] = 1;
                }
                latest_network_latency_ = (int)res.end2end_time_cost;
            }
            data.line_done = res.request.id;
            error_progress_ = (tab.text_editor.Document.LineCount > 0) ? 100 * data.line_done / tab.text_editor.Document.LineCount : 100;
            // Still true here, since replies after a stop return early above; the next batch is
            // queued before the marks are drawn.
            if (data.is_in_progress)
            {
                QueueNextErrorBatch(tab);
            }
            // The marks are rebuilt after every batch, so errors appear while the check is still
            // running.
            RefreshErrorUnderlines();
        }

        /// <summary>
        /// Underlines the current tab's errors and lists them on the error page.
        /// </summary>
        private void RefreshErrorUnderlines()
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab == null || tab.error_detection_data == null || page_content_builder_ == null)
            {
                return;
            }
            ErrorDetectionData data = tab.error_detection_data;
            bool is_dark = main_config_.Preferences.ui_theme == InterfaceTheme.Dark;
            // The line map and the list are rebuilt from the whole error table on every refresh,
            // leaving out ignored errors and own words, so a new ignore or word takes effect
            // everywhere at once.
            data.error_lines = ErrorCorrection.BuildLineDict(tab.text_editor, data.error_table, elsario_data_.ErrorIgnoreTable, elsario_data_.MyWordDict);
            data.error_list = ErrorCorrection.BuildErrorList(tab.text_editor, data.error_table, elsario_data_.ErrorIgnoreTable, elsario_data_.MyWordDict);
            ErrorCorrection.ShowErrors(tab.text_editor, data.error_lines, is_dark);
            web_view_group_.ErrorCorrection.data = WebPageData.CreateErrorDetection(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, data);
            page_content_builder_.Display(web_view_group_.ErrorCorrection, tab.text_editor);
            ShowInstantTips();
        }

        private static ErrorItemHit FindErrorHit(MainTabItem tab, int i, int j)
        {
            List<RefinedErrorItem> list = tab.error_detection_data.error_list;
            // Any out-of-range index gives null rather than an exception.
            if (list == null || i < 0 || i >= list.Count || j < 0 || j >= list[i].sub_items.Count)
            {
                return null;
            }
            return list[i].sub_items[j];
        }

        /// <summary>
        /// The error under the caret, with its line number.
        /// </summary>
        private ErrorItemHit ErrorHitAtCaret(MainTabItem tab, out int line_number)
        {
            line_number = 0;
            if (tab == null || tab.error_detection_data.error_lines == null)
            {
                return null;
            }
            // The caret's line decides which hits are looked at; line_number is set even when no
            // hit is found.
            DocumentLine line = tab.text_editor.Document.GetLineByOffset(tab.text_editor.CaretOffset);
            line_number = line.LineNumber;
            List<ErrorItemHit> hits;
            if (tab.error_detection_data.error_lines.TryGetValue(line.LineNumber, out hits))
            {
                // col is the caret's column within its line, the same frame as the hit positions.
                int col = tab.text_editor.CaretOffset - line.Offset;
                foreach (ErrorItemHit hit in hits)
                {
                    // The caret counts as on an error from its start to its end inclusive, and on
                    // a zero-length error also one column after it: an error at 4 to 4 matches
                    // columns 4 and 5, one at 4 to 7 matches 4 to 7. The first matching hit of the
                    // line wins.
                    if (col >= hit.pos.start && col <= Math.Max(hit.pos.end, hit.pos.start + 1))
                    {
                        return hit;
                    }
                }
            }
            return null;
        }

        private void AdoptErrorHit(MainTabItem tab, int line_number, ErrorItemHit hit)
        {
            // The hit's columns are relative to the line; an error that runs past the line's
            // current length, because the text changed since the check, is not applied.
            if (line_number < 1 || line_number > tab.text_editor.Document.LineCount || tab.text_editor.IsReadOnly)
            {
                return;
            }
            DocumentLine line = tab.text_editor.Document.GetLineByNumber(line_number);
            if (hit.pos.end > line.Length)
            {
                return;
            }
            string target = hit.item.GetTargetString() ?? "";
            // A delete removes the span; an insert with a non-empty span puts the target in front
            // of the span's text, so target "x" on span "bc" gives "xbc"; a replace puts the
            // target in place of the span.
            if (hit.item.GetActionType() == (int)ErrorActionType.DeleteAction)
            {
                target = "";
            }
            else if (hit.item.GetActionType() == (int)ErrorActionType.InsertAction && hit.pos.Length() > 0)
            {
                target = target + tab.text_editor.Document.GetText(line.Offset + hit.pos.start, hit.pos.Length());
            }
            // Adopting edits the document, so the marks are rebuilt right after.
            tab.text_editor.Document.Replace(line.Offset + hit.pos.start, hit.pos.Length(), target);
            RefreshErrorUnderlines();
        }

        private void IgnoreErrorHit(ErrorItemHit hit)
        {
            ErrorIgnoreItem item = new ErrorIgnoreItem();
            // The ignore entry keeps the error's position and action, plus the target for a
            // replace or an insert, and is filed under the hit's text so later refreshes leave
            // that error out.
            item.offset = hit.item.pos.offset;
            item.len = hit.item.pos.len;
            item.type = hit.item.GetActionType();
            if (item.type == (int)ErrorActionType.ReplaceAction || item.type == (int)ErrorActionType.InsertAction)
            {
                item.target = hit.item.GetTargetString();
            }
            elsario_data_.ErrorIgnoreTable.Add(hit.text, item);
            RefreshErrorUnderlines();
        }

        private void OnAdoptErrorCorrection(object sender, RoutedEventArgs ev)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            int line_number;
            ErrorItemHit hit = ErrorHitAtCaret(tab, out line_number);
            if (hit != null)
            {
                AdoptErrorHit(tab, line_number, hit);
            }
        }

        private void OnIgnoreError(object sender, RoutedEventArgs ev)
        {
            int line_number;
            ErrorItemHit hit = ErrorHitAtCaret(main_tabs_.CurrentTab(), out line_number);
            if (hit != null)
            {
                IgnoreErrorHit(hit);
            }
        }

        /// <summary>
        /// Adds the selected word (or the text of the error under the caret) to the own words.
        /// </summary>
        private void OnAddToWordDict(object sender, RoutedEventArgs ev)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab == null)
            {
                return;
            }
            string word = tab.text_editor.SelectedText.Trim();
            int line_number;
            ErrorItemHit hit = ErrorHitAtCaret(tab, out line_number);
            // Without a selection the error under the caret supplies the word, its length clipped
            // to the end of the line.
            if (string.IsNullOrEmpty(word) && hit != null)
            {
                DocumentLine line = tab.text_editor.Document.GetLineByNumber(line_number);
                word = tab.text_editor.Document.GetText(line.Offset + hit.pos.start, Math.Min(hit.pos.Length(), line.Length - hit.pos.start));
            }
            if (!string.IsNullOrEmpty(word))
            {
                elsario_data_.MyWordDict.Add(new ManagedWord { str = word });
                RefreshErrorUnderlines();
            }
        }

        /// <summary>
        /// The editor's context menu follows the selection and the error under the caret.
        /// </summary>
        private void TextEditor_ContextMenuOpening(object sender, ContextMenuEventArgs ev)
        {
            TextEditor editor = sender as TextEditor;
            MainTabItem tab = main_tabs_.CurrentTab();
            if (editor == null || tab == null || tab.text_editor != editor)
            {
                return;
            }
            int line_number;
            ErrorItemHit hit = ErrorHitAtCaret(tab, out line_number);
            int sel_len = editor.SelectionLength;
            // rewriting_text_length_type_ grades the selection: -1 for none, 0 under 20
            // characters, 1 under 200, 2 for longer. A 50-character selection is type 1.
            rewriting_text_length_type_ = (sel_len <= 0) ? -1 : (sel_len < 20 ? 0 : (sel_len < 200 ? 1 : 2));
            ContextMenu menu;
            // An error under the caret wins. Otherwise a selection with no inner space and at most
            // 32 characters gets the short menu when under 20 characters and the ext menu
            // otherwise; longer selections get the long or mid menu by length type; no selection
            // gets the plain menu. A 25-character token therefore gets context_menu_edit3_ext_.
            if (hit != null)
                menu = (sel_len > 0) ? context_menu_edit2_ext_ : context_menu_edit1_ext_;
            else if (sel_len > 0 && editor.SelectedText.Trim().IndexOf(' ') < 0 && editor.SelectedText.Length <= 32)
                menu = (rewriting_text_length_type_ == 0) ? context_menu_edit2_short_ : context_menu_edit3_ext_;
            else if (sel_len > 0)
                menu = (rewriting_text_length_type_ == 2) ? context_menu_edit2_long_ : context_menu_edit2_mid_;
            else
                menu = context_menu_edit1_;
            editor.TextArea.ContextMenu = menu;
        }
        #endregion

        #region polishing
        private void CommandBinding_PolishText_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            // Polishing also runs from the pane's input box, so focus there counts as well.
            ev.CanExecute = CanUseAssistant() || inputSentenceTextBox.IsKeyboardFocusWithin;
        }

        private void CommandBinding_ExpandText_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = CanUseAssistant();
        }

        private void CommandBinding_SummarizeText_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = CanUseAssistant();
        }

        private void CommandBinding_PolishText_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            // From the main editor a stored Summarization type runs as standard rewriting, since
            // summarizing has its own command.
            if (inputSentenceTextBox.IsKeyboardFocusWithin)
                PolishPaneInput();
            else
                PolishMainText(main_config_.ElsaRioConfig.polishing_type == PolishingTypeId.Summarization ? PolishingTypeId.StdRewriting : main_config_.ElsaRioConfig.polishing_type);
        }

        private void CommandBinding_ExpandText_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            PolishMainText(PolishingTypeId.Expansion);
        }

        private void CommandBinding_SummarizeText_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            PolishMainText(PolishingTypeId.Summarization);
        }

        /// <summary>
        /// Rewrites, expands or summarizes the selection (or the sentence at the caret) of the
        /// main editor; the results are shown on the polishing page.
        /// </summary>
        private void PolishMainText(PolishingTypeId type_id)
        {
            TextEditor editor = CurrentEditor();
            if (editor == null)
            {
                return;
            }
            Segment seg = AvalonEditHelper.GetSegmentForWritingAssistant(editor);
            RunPolishing(new TextPolishingArgs { seg = seg, type_id = type_id, is_from_main_editor = true, prompt = null });
        }

        /// <summary>
        /// The text typed in the pane: with a prompt it is rewritten as the prompt asks and
        /// streamed into the result editor, otherwise polished by the chosen type.
        /// </summary>
        private void PolishPaneInput()
        {
            string text = inputSentenceTextBox.Text.Trim();
            string prompt = is_showing_rewriting_prompt_ ? rewritingPromptTextBox.Text.Trim() : "";
            PolishingTypeId type_id = main_config_.ElsaRioConfig.polishing_type;
            // The prompt is read only while the prompt rows are shown; with both a prompt and a
            // text the rewrite streams into page 1 instead of going through RunPolishing.
            if (!string.IsNullOrEmpty(prompt) && !string.IsNullOrEmpty(text))
            {
                SelectElsarioTab(ElsaRioTabIndex.Polishing);
                bool is_zh = StringUtil.IsChineseText(text);
                StreamingResultPage page = streaming_result_pages_[1];
                page.GetArticleResult().Clear(true);
                page.GetArticleResult().SetPrompt(prompt);
                page.GetArticleResult().SetPrefix(text);
                polishingResultEditor.Text = "";
                // A count of 1 switches the polishing panel to the single streamed result editor.
                rewriting_result_count_ = 1;
                SetElsarioStates();
                AdjustPolishingResultsRows();
                rewriting_task_table_.PushRequest(ElsaRioClient.BuildStreamRewritingRequest(text, prompt, is_zh, "general"));
                return;
            }
            // Without a prompt the whole input is the segment: offset 0 and its full length.
            Segment seg = new Segment { str = text, offset = 0, len = text.Length };
            RunPolishing(new TextPolishingArgs { seg = seg, type_id = type_id, is_from_main_editor = false, prompt = prompt });
        }

        private void RunPolishing(TextPolishingArgs args)
        {
            SelectElsarioTab(ElsaRioTabIndex.Polishing);
            // RunPolishing shows its results on the web page, so the streamed editors are hidden
            // again.
            rewriting_result_count_ = 0;
            SetElsarioStates();
            WebViewEx web_view = web_view_group_.Polishing;
            // A missing or empty segment shows a hint instead of sending a request.
            if (args.seg == null || string.IsNullOrEmpty(args.seg.str) || args.seg.len <= 0)
            {
                web_view.data = WebPageData.CreateSimple(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.NoTextForPolishing);
                page_content_builder_.Display(web_view);
                return;
            }
            if (args.is_from_main_editor)
            {
                // Text taken from the main editor is mirrored into the pane's input box as the
                // part of seg.str that the segment covers.
                inputSentenceTextBox.Text = args.seg.str.Substring(args.seg.offset, args.seg.len);
            }
            string[] waiting = (args.type_id == PolishingTypeId.Expansion) ? InterfaceText.TextExpansionInProgress
                : ((args.type_id == PolishingTypeId.Summarization) ? InterfaceText.TextSummarizationInProgress : InterfaceText.TextPolishingInProgress);
            web_view.data = WebPageData.CreateWaiting(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, waiting);
            page_content_builder_.Display(web_view);
            // The client is copied to a local before the work item is queued; the work item writes
            // its result only under result_lock_ and UiTimer_Tick shows it on the UI thread. When
            // two runs finish before one tick, only the one stored last is shown.
            ElsaRioClient client = elsario_client_;
            ThreadPool.QueueUserWorkItem(state =>
            {
                TextPolishResponseEx res = client.ProcessPolishingRequest(args);
                lock (result_lock_)
                {
                    polishing_result_ = res;
                    polishing_result_type_ = args.type_id;
                    // polishing_result_text_ is seg.str, which ShowPolishingResult puts into the
                    // request it builds for the page.
                    polishing_result_text_ = args.seg.str;
                }
            });
        }

        private void ShowPolishingResult(TextPolishResponseEx res, PolishingTypeId type_id, string text)
        {
            WebViewEx web_view = web_view_group_.Polishing;
            // A missing reply picks its message by the error text: none means empty results,
            // "Empty response." a connection error, and any other text an invalid format.
            if (res.res == null)
            {
                string[] msg = string.IsNullOrEmpty(res.error_message) ? InterfaceText.EmptyResults
                    : (res.error_message == "Empty response." ? InterfaceText.ConnectionError : InterfaceText.InvalidResponseFormat);
                web_view.data = WebPageData.CreateSimple(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, msg);
            }
            else
            {
                // The reply is wrapped in a TaskResponse with a text_polish request, so the page
                // builder, the copy and add links and ReportFeedback handle it like the
                // table-based replies.
                TaskResponse task_res = new TaskResponse();
                task_res.response = res.res;
                task_res.request = new StdTaskRequest { fn = "text_polish", text_piece = new TextPiece { Str = text } };
                task_res.end2end_time_cost = res.end2end_time_cost;
                web_view.data = WebPageData.CreateTextPolishingRes(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, task_res, type_id);
            }
            page_content_builder_.Display(web_view);
        }
        #endregion

        #region keywords, documents, translation, poetry
        private void CommandBinding_K2X_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            // The keyword search can always run; an empty keyword box makes Execute_KeywordSearch
            // return without a request.
            ev.CanExecute = true;
        }

        /// <summary>
        /// Ctrl+K looks up the selection (or the keyword box) as keywords.
        /// </summary>
        private void CommandBinding_K2X_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            TextEditor editor = CurrentEditor();
            // The selection is used only when there is one; otherwise the keyword box keeps its
            // text. The tab shown follows the stored keyword type.
            string selected = (editor != null) ? AvalonEditHelper.GetTextForSearch(editor, 64) : null;
            if (editor != null && editor.SelectionLength > 0 && !string.IsNullOrEmpty(selected))
            {
                keywordComboBox.Text = selected;
            }
            if (main_config_.ElsaRioConfig.k2x_type == K2xTypeId.Doc)
                SelectElsarioTab(ElsaRioTabIndex.DocSearch);
            else
                SelectElsarioTab(ElsaRioTabIndex.K2X);
            Execute_KeywordSearch(false);
        }

        /// <summary>
        /// Looks up the keywords of the keyword box: words (k2w), sentences (k2s, plus the own-text
        /// library) or documents; is_option_change re-runs the sentence search after an option
        /// changed.
        /// </summary>
        private void Execute_KeywordSearch(bool is_option_change)
        {
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
            string query = (keywordComboBox.Text ?? "").Trim();
            // Empty queries are ignored, and an option change reruns only sentence searches.
            if (string.IsNullOrEmpty(query) || (is_option_change && cfg.k2x_type != K2xTypeId.Sentence))
            {
                return;
            }
            // The query goes into the history of its type, and the box is refilled with the
            // handlers held off so the refill cannot start a second search.
            cfg.UpdateHistory(cfg.k2x_type, query);
            bool old_handle = handle_combobox_selection_changed_;
            handle_combobox_selection_changed_ = false;
            WindowUtil.PopulateComboBox(keywordComboBox, cfg.k2x_history_map[cfg.k2x_type]);
            handle_combobox_selection_changed_ = old_handle;

            bool is_zh = StringUtil.IsChineseText(query);
            StdTaskRequest req = new StdTaskRequest();
            // Keywords are split at spaces, tabs and both ASCII and full-width commas and
            // semicolons: "雨，夜 lamp" gives the three keywords 雨, 夜 and lamp.
            req.keyword_array = query.Split(new char[] { ' ', '\t', ',', '，', ';', '；' }, StringSplitOptions.RemoveEmptyEntries);
            // Every keyword type, documents included, sends the domain stored for K2X.
            req.domain = cfg.GetDomainId(ElsaRioTabIndex.K2X).ToString().ToLower();
            req.target_lang = is_zh ? "zh" : "en";
            string[] waiting = InterfaceText.SentenceRetrievalInProgress;
            InterfaceTheme theme = main_config_.Preferences.ui_theme;
            LanguageId lang = main_config_.InterfaceLanguage;
            switch (cfg.k2x_type)
            {
                case K2xTypeId.Word:
                    req.fn = "k2w";
                    web_view_group_.KeywordIrResults.data = WebPageData.CreateWaiting(theme, lang, waiting);
                    page_content_builder_.Display(web_view_group_.KeywordIrResults);
                    k2w_task_table_.PushRequest(req);
                    break;
                case K2xTypeId.Sentence:
                    req.fn = "k2s";
                    req.is_ir = true;
                    if (cfg.sentence_ir_target_lang == SentenceIrTargetLang.En)
                    {
                        req.target_lang = "en";
                    }
                    // The sentence length setting 0, 1 or 2 becomes a len of 20, 40 or 60.
                    req.len = (cfg.cross_lang_ir_len + 1) * 20;
                    web_view_group_.KeywordIrResults.data = WebPageData.CreateWaiting(theme, lang, waiting);
                    page_content_builder_.Display(web_view_group_.KeywordIrResults);
                    k2s_task_table_.PushRequest(req);
                    // The generation request copies the retrieval request through Set and changes
                    // only its kind and style, and the own-text library is searched locally at the
                    // same time.
                    StdTaskRequest gen_req = new StdTaskRequest();
                    gen_req.Set(req);
                    gen_req.is_ir = false;
                    gen_req.style = "generation";
                    web_view_group_.KeywordGenResults.data = WebPageData.CreateWaiting(theme, lang, InterfaceText.SentenceGenerationInProgress);
                    page_content_builder_.Display(web_view_group_.KeywordGenResults);
                    k2s_gen_task_table_.PushRequest(gen_req);
                    ShowMyLibraryResults(query);
                    break;
                default:
                    req.fn = "doc_search";
                    // A document search started from another tab switches to the DocSearch tab
                    // first.
                    if (elsario_tab_index_ != ElsaRioTabIndex.DocSearch)
                    {
                        SelectElsarioTab(ElsaRioTabIndex.DocSearch);
                    }
                    web_view_group_.DocSearch.data = WebPageData.CreateWaiting(theme, lang, waiting);
                    page_content_builder_.Display(web_view_group_.DocSearch);
                    doc_search_task_table_.PushRequest(req);
                    break;
            }
        }

        /// <summary>
        /// The own-text library's records for the keywords, shown as sample sentences.
        /// </summary>
        private void ShowMyLibraryResults(string query)
        {
            TextCollection collection = elsario_data_.MyTextCollection;
            TextCompletionResponse response = new TextCompletionResponse();
            // Without a ready library the page shows an empty result list, not an error; a null
            // search result is treated as empty.
            if (collection != null && collection.IsDataReady())
            {
                foreach (TextRecord rec in collection.Search(query) ?? new List<TextRecord>())
                {
                    response.item_list.Add(new TextCompletionResItem { text = rec.str });
                }
            }
            TaskResponse task_res = new TaskResponse();
            task_res.response = response;
            WebPageData data = WebPageData.CreateSentenceRes(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, task_res);
            // Marked MyText so the page draws the records as own-text results.
            data.SentenceResType = SentenceResultType.MyText;
            web_view_group_.KeywordMyTextResults.data = data;
            page_content_builder_.Display(web_view_group_.KeywordMyTextResults);
        }

        private void CommandBinding_Executed_TranslateText(object sender, ExecutedRoutedEventArgs ev)
        {
            TextEditor editor = CurrentEditor();
            // The editor's text for translation replaces the source box only when there is some;
            // otherwise what the box already holds is translated.
            string text = (editor != null) ? AvalonEditHelper.GetTextForTranslation(editor, 2048) : null;
            if (!string.IsNullOrEmpty(text))
            {
                translationSourceTextBox.Text = text;
            }
            // The function is stored before the combo box is set, so its handler, if the change
            // fires it, sees Translation as well.
            main_config_.ElsaRioConfig.other_fn_id = ElsaRioOtherFnId.Translation;
            advFunctionComboBox.SelectedIndex = (int)ElsaRioOtherFnId.Translation;
            SelectElsarioTab(ElsaRioTabIndex.Adv);
            Execute_Translation();
        }

        /// <summary>
        /// Translates the source box into the target language; the source language is detected
        /// when the first item is chosen.
        /// </summary>
        private void Execute_Translation()
        {
            string text = translationSourceTextBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            List<TranslationLang> languages = elsario_data_.translation_lang_table.LanguageList();
            int source_idx = translationSourceLangComboBox.SelectedIndex;
            bool is_zh = StringUtil.IsChineseText(text);
            // Source index 0 is automatic, and the text decides between zh and en; index n above 0
            // is languages[n - 1] because of that extra first item.
            string source_lang = (source_idx > 0) ? languages[source_idx - 1].id : (is_zh ? "zh" : "en");
            int target_idx = translationTargetLangComboBox.SelectedIndex;
            // The target list has no extra item, so its index maps directly; with no selection the
            // target is en.
            string target_lang = (target_idx >= 0) ? languages[target_idx].id : "en";
            // The same language on both sides flips the target to the other of zh and en:
            // auto-detected Chinese with target zh is sent as zh to en, and any other equal pair
            // goes to zh.
            if (target_lang == source_lang)
            {
                target_lang = (source_lang == "zh") ? "en" : "zh";
            }
            web_view_group_.AdvResults.data = WebPageData.CreateWaiting(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.WritingInProgress);
            page_content_builder_.Display(web_view_group_.AdvResults);
            // As with polishing, the call runs on a pool thread and hands its reply to
            // UiTimer_Tick through result_lock_; the flag is set even when the reply is null.
            ElsaRioClient client = elsario_client_;
            ThreadPool.QueueUserWorkItem(state =>
            {
                AutoTranslationResponse res = client.AutoTranslation(text, source_lang, target_lang);
                lock (result_lock_)
                {
                    translation_result_ = res;
                    has_translation_result_ = true;
                }
            });
        }

        /// <summary>
        /// Acrostic poems or couplets for the query, by the poetry type chosen.
        /// </summary>
        private void Execute_Poetry()
        {
            string query = (advQueryComboBox.Text ?? "").Trim();
            if (string.IsNullOrEmpty(query))
            {
                return;
            }
            PoetryConfiguration poetry = main_config_.ElsaRioConfig.poetry_config;
            StdTaskRequest req = new StdTaskRequest();
            req.text_list = new List<string> { query };
            req.poetry_config = poetry;
            // The poetry configuration object itself goes with the request, and its type picks
            // both the service name and the table.
            req.fn = (poetry.type_id == PoetryTypeId.Couplet) ? "couplet" : "poetry";
            web_view_group_.AdvResults.data = WebPageData.CreateWaiting(main_config_.Preferences.ui_theme, main_config_.InterfaceLanguage, InterfaceText.WritingInProgress);
            page_content_builder_.Display(web_view_group_.AdvResults);
            if (poetry.type_id == PoetryTypeId.Couplet)
                couplet_task_table_.PushRequest(req);
            else
                poetry_task_table_.PushRequest(req);
        }

        /// <summary>
        /// Restores the letter case of the selection (or the current line) through the language
        /// analysis service.
        /// </summary>
        private void OnEditRestoreCase(object sender, RoutedEventArgs ev)
        {
            TextEditor editor = CurrentEditor();
            if (editor == null || editor.IsReadOnly)
            {
                return;
            }
            // Without a selection the current line is selected first, so the text read below is
            // that line.
            if (editor.SelectionLength == 0)
            {
                OnEditSelectLine(null, null);
            }
            // The piece records where the selection was, so the reply can be put back in the same
            // place.
            TextPiece text_piece = new TextPiece { Str = editor.SelectedText };
            text_piece.Selection.Start = editor.SelectionStart;
            text_piece.Selection.Length = editor.SelectionLength;
            StdTaskRequest req = new StdTaskRequest();
            req.fn = "restore_case";
            req.text_piece = text_piece;
            // The tab is identified by its index at the time of the request.
            req.tab_sid = main_tabs_.CurrentIndex().ToString();
            restore_case_task_table_.PushRequest(req);
        }

        /// <summary>
        /// Puts the cased text back when the selection is still the text that was sent.
        /// </summary>
        private void HandleRestoreCaseResponse(TaskResponse res)
        {
            TexSmartResponse response = res.response as TexSmartResponse;
            // tab_sid holds the tab index as text; an index that no longer has a tab gives null
            // and the reply is dropped.
            MainTabItem tab = main_tabs_.GetTab(int.Parse(res.request.tab_sid));
            if (response == null || tab == null || string.IsNullOrEmpty(response.norm_str))
            {
                return;
            }
            TextHit sel = res.request.text_piece.Selection;
            TextDocument document = tab.text_editor.Document;
            // The cased text replaces the range only while it still holds exactly the text that
            // was sent; an edit or move in between leaves the document alone.
            if (sel.Start + sel.Length <= document.TextLength && document.GetText(sel.Start, sel.Length) == res.request.text_piece.Str)
            {
                document.Replace(sel.Start, sel.Length, response.norm_str);
            }
        }
        #endregion

        #region input method
        private void CommandBinding_CloudImeOnOff_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            ev.CanExecute = true;
        }

        private void CommandBinding_CloudImeLang_CanExecute(object sender, CanExecuteRoutedEventArgs ev)
        {
            // Switching the language is offered only while the cloud input method is on.
            ev.CanExecute = main_config_.ElsaRioConfig.ime.enable_cloud_ime;
        }

        private void CommandBinding_CloudImeOnOff_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            // Turning the input method on or off ends any open run without applying its letters,
            // then updates the images, tooltips and texts.
            ime.enable_cloud_ime = !ime.enable_cloud_ime;
            CloseImeSession(false);
            SetImeImages();
            SetElsarioInterfaceText();
        }

        private void CommandBinding_CloudImeLang_Executed(object sender, ExecutedRoutedEventArgs ev)
        {
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            // The language switch likewise ends any open run first, so a run never spans both
            // languages.
            ime.is_zh_ime = !ime.is_zh_ime;
            CloseImeSession(false);
            SetImeImages();
            SetElsarioInterfaceText();
        }

        /// <summary>
        /// Ends the candidate popup; with apply_raw the typed letters stay as they are.
        /// </summary>
        private void CloseImeSession(bool apply_raw)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            // The editor side is reset only while a run is open; the popup, the run flag and the
            // awaited piece are reset in every case, so this can be called when nothing is open.
            if (tab != null && elsario_data_.is_in_auto_suggestion)
            {
                if (apply_raw)
                {
                    AutoSuggestionWindow.ApplyImeRawInput(elsario_data_.ime, tab.text_editor);
                }
                tab.ime_session.Clear();
                tab.text_editor.TextArea.TextView.LineTransformers[1] = null;
            }
            auto_suggestion_window_.CloseAutoSuggestionBox();
            elsario_data_.is_in_auto_suggestion = false;
            ime_text_piece_ = null;
        }

        /// <summary>
        /// After a letter is typed with the cloud input method on, asks for candidates of the
        /// pinyin (or English prefix) before the caret; cached pinyin is answered at once.
        /// </summary>
        private void RequestImeCandidates(MainTabItem tab)
        {
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            // "no suggestion" for English sends nothing
            if (!ime.enable_cloud_ime || tab.text_editor.IsReadOnly || tab.text_editor.SelectionLength > 0 || (!ime.is_zh_ime && ime.en_delay == int.MaxValue))
            {
                // A run only starts in an editable editor without a selection, and English with
                // en_delay at int.MaxValue asks for nothing.
                return;
            }
            if (!elsario_data_.is_in_auto_suggestion)
            {
                // On the first key of a run its start is placed one character before the caret, at
                // the letter just typed; later keys only move the end.
                elsario_data_.ime.offset_range.start = tab.text_editor.CaretOffset - 1;
                tab.ime_session.Clear();
            }
            // the typed input ends at the caret
            elsario_data_.ime.offset_range.end = tab.text_editor.CaretOffset;
            // From here the run is open: later keys extend it, and the caret and scroll handlers
            // watch it.
            elsario_data_.is_in_auto_suggestion = true;
            elsario_data_.suggestion_type = SuggestionType.Ime;
            bool is_dark = main_config_.Preferences.ui_theme == InterfaceTheme.Dark;
            TextPiece text_piece = AvalonEditHelper.GetTextToAssistant(tab, true, elsario_data_.ime, true, is_dark);
            // For Chinese an empty selected part means nothing to convert, so the run ends.
            if (ime.is_zh_ime && text_piece.Selection.Length <= 0)
            {
                CloseImeSession(false);
                return;
            }
            // word is the run's own text: the selected part of the piece's string.
            string word = text_piece.Str.Substring(text_piece.Selection.Start, text_piece.Selection.Length);
            // A single punctuation or symbol character under the Chinese input method shows its
            // symbol choices instead of asking the service.
            is_showing_symbols_ = ime.is_zh_ime && word.Length == 1 && (char.IsPunctuation(word[0]) || char.IsSymbol(word[0]));
            if (is_showing_symbols_)
            {
                // a punctuation key: with the symbol option on, its symbols are the candidates
                List<SymbolImeItem> symbols;
                // When symbol choices are off or the character has none, the run ends and the
                // character stays as typed.
                if (!ime.IsSymbolImeEnabled() || !elsario_data_.ime.symbol_data.TryGetValue(word[0], out symbols))
                {
                    CloseImeSession(false);
                    return;
                }
                // The symbols become a local reply, each keeping the typed character as its
                // source, so the popup handles them like service candidates.
                StdResponse symbol_response = new StdResponse();
                foreach (SymbolImeItem symbol in symbols)
                {
                    symbol_response.item_list.Add(new StdResponseItem { text = symbol.str, ext_str = symbol.ext_str, source_str = word, score = symbol.score });
                }
                ime_text_piece_ = text_piece;
                ShowImeCandidates(tab, symbol_response, text_piece);
                return;
            }
            ime_text_piece_ = text_piece;
            // The cache key is the pinyin plus the position chosen up to; only the Chinese input
            // method reads the cache.
            string pinyin = ImeCacheKey(tab.ime_session);
            StdResponse cached = ime.is_zh_ime ? elsario_data_.GetCachedImeResponse(pinyin) : null;
            if (cached != null)
            {
                ShowImeCandidates(tab, cached, text_piece);
                return;
            }
            StdTaskRequest req = new StdTaskRequest();
            req.fn = "cloud_ime";
            req.text_piece = text_piece;
            req.target_lang = ime.is_zh_ime ? "zh" : "en";
            req.ime_session = ime.is_zh_ime ? tab.ime_session : null;
            // English requests carry the configured delay and no session; Chinese ones carry the
            // session and no delay.
            req.delay = ime.is_zh_ime ? 0 : ime.en_delay;
            // tab_sid carries the cache key, so HandleImeResponse can both cache the reply and
            // tell whether it still matches the run.
            req.tab_sid = pinyin;
            ime_task_table_.PushRequest(req);
        }

        private void HandleImeResponse(TaskResponse res)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            StdResponse response = res.response as StdResponse;
            if (tab == null || response == null)
            {
                return;
            }
            CloudImeConfig ime = main_config_.ElsaRioConfig.ime;
            // Every reply with a session is cached for 30 minutes under its key, including warm-up
            // requests from UiTimer_Tick and replies that come too late to be shown.
            if (res.request.ime_session != null && !string.IsNullOrEmpty(res.request.tab_sid))
            {
                elsario_data_.AddImeToCache(res.request.tab_sid, response, TimeSpan.FromMinutes(30));
            }
            // A reply is shown only while a run is open and, for Chinese, while the run's key
            // still equals the request's key: a reply keyed "nih/0" that arrives after the key
            // became "niha/0" is dropped.
            if (ime_text_piece_ == null || !elsario_data_.is_in_auto_suggestion || (ime.is_zh_ime && res.request.tab_sid != ImeCacheKey(tab.ime_session)))
            {
                return;
            }
            latest_network_latency_ = (int)res.end2end_time_cost;
            ShowImeCandidates(tab, response, ime_text_piece_);
        }

        /// <summary>
        /// Requests and their cached replies are keyed by the pinyin and the position chosen up to.
        /// </summary>
        private static string ImeCacheKey(ImeSession session)
        {
            // Pinyin "zhongguo" with pos 5 gives the key "zhongguo/5".
            return string.Format("{0}/{1}", session.pinyin, session.pos);
        }

        private void ShowImeCandidates(MainTabItem tab, StdResponse response, TextPiece text_piece)
        {
            // An empty candidate list closes the popup but leaves the run open, so the next key
            // can still bring candidates.
            if (response.item_list == null || response.item_list.Count == 0)
            {
                auto_suggestion_window_.CloseAutoSuggestionBox();
                return;
            }
            // Each new list starts on its first page and at the editor's font size.
            auto_suggestion_data_.page_idx = 0;
            auto_suggestion_data_.font_size = (int)tab.text_editor.FontSize;
            auto_suggestion_data_.SetItems(response.item_list, text_piece, elsario_data_.ime.adjustment_data);
            auto_suggestion_window_.Setup(tab, auto_suggestion_data_, this, SuggestionType.Ime);
        }

        /// <summary>
        /// Keys of the candidate popup: digits and space choose, arrows and page keys move,
        /// Escape and Enter keep the typed letters. Returns whether the key was used.
        /// </summary>
        private bool HandleImeKey(MainTabItem tab, KeyEventArgs ev)
        {
            if (!auto_suggestion_window_.IsShowingAutoSuggestion())
            {
                return false;
            }
            // With Alt held the real key arrives in SystemKey.
            Key key = (ev.Key == Key.System) ? ev.SystemKey : ev.Key;
            // While symbols are shown, every key except Space, Up and Down ends the run and is
            // passed on to the editor.
            if (is_showing_symbols_ && key != Key.Space && key != Key.Up && key != Key.Down)
            {
                // a symbol list takes only Space and the arrows; any other key keeps the symbol and is typed
                CloseImeSession(false);
                return false;
            }
            int sel_idx = -1;
            // Number keys 1 to 9 on either row give that number (Key.D3 gives 3), and Space and
            // Tab give 0; ApplySuggestion decides which candidate each number takes.
            if (key >= Key.D1 && key <= Key.D9) sel_idx = key - Key.D1 + 1;
            else if (key >= Key.NumPad1 && key <= Key.NumPad9) sel_idx = key - Key.NumPad1 + 1;
            else if (key == Key.Space || key == Key.Tab) sel_idx = 0;
            if (sel_idx >= 0)
            {
                // a choice that used only part of the pinyin leaves the rest to choose for
                bool is_partial = auto_suggestion_window_.ApplySuggestion(sel_idx, tab);
                // A choice that leaves part of the pinyin asks at once for candidates for the
                // rest; a full choice ends the run.
                if (is_partial)
                {
                    RequestImeCandidates(tab);
                }
                else
                {
                    CloseImeSession(false);
                }
                return true;
            }
            switch (key)
            {
                case Key.Down: auto_suggestion_window_.MoveToNextItem(true, false); return true;
                case Key.Up: auto_suggestion_window_.MoveToNextItem(false, false); return true;
                // Page keys, plus and minus, and period and comma turn the page of the list.
                case Key.PageDown: case Key.OemPlus: case Key.OemPeriod: auto_suggestion_window_.MoveToNextItem(true, true); return true;
                case Key.PageUp: case Key.OemMinus: case Key.OemComma: auto_suggestion_window_.MoveToNextItem(false, true); return true;
                // Escape and Enter end the run keeping the letters as typed.
                case Key.Escape: case Key.Return: CloseImeSession(true); return true;
            }
            // Any other key goes on to the editor.
            return false;
        }
        #endregion

        #region editor events
        /// <summary>
        /// The editor's own events; the result editors only keep their page in step.
        /// </summary>
        private void RegisterEvents(TextEditor editor, bool is_result_editor = false)
        {
            // Result editors only update the page that owns them; the main editors get the full
            // set of handlers.
            if (is_result_editor)
            {
                editor.TextChanged += (s, e) =>
                {
                    foreach (StreamingResultPage page in streaming_result_pages_)
                    {
                        if (page.GetTextEditor() == editor) page.OnTextChanged();
                    }
                };
                return;
            }
            editor.TextChanged += (s, e) => OnEditorTextChanged(editor);
            editor.TextArea.Caret.PositionChanged += (s, e) =>
            {
                // The caret handler acts only while this editor is the current one.
                if (editor == CurrentEditor())
                {
                    SetStatusBar();
                    if (elsario_tab_index_ == ElsaRioTabIndex.Home)
                    {
                        ShowInstantTips();
                    }
                    if (elsario_data_.is_in_auto_suggestion)
                    {
                        // once the key is handled, a caret away from the end of the typed input ends the run
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Deferred to background priority so it runs after the key's own
                            // handling, including the RequestImeCandidates call that moves the
                            // run's end; a caret that still differs from that end then closes the
                            // run keeping its letters.
                            if (elsario_data_.is_in_auto_suggestion && editor.CaretOffset != elsario_data_.ime.offset_range.end)
                            {
                                CloseImeSession(true);
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            };
            editor.TextArea.TextView.ScrollOffsetChanged += (s, e) =>
            {
                // a scroll keeps the run; its list is shown anew, from its first page, at the caret's new place
                if (auto_suggestion_window_.IsShowingAutoSuggestion() && editor == CurrentEditor())
                {
                    // Setup is called again for the current tab so the popup moves with the text.
                    auto_suggestion_data_.page_idx = 0;
                    auto_suggestion_window_.Setup(main_tabs_.CurrentTab(), auto_suggestion_data_, this, SuggestionType.Ime);
                }
            };
        }

        private void OnEditorTextChanged(TextEditor editor)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            // Changes made while handle_text_change is off, or in an editor other than the current
            // tab's, are ignored.
            if (tab == null || tab.text_editor != editor || !tab.handle_text_change)
            {
                return;
            }
            bool was_changed = tab.has_new_changes;
            // The modified state compares the text's content meta with the one saved for the file,
            // so undoing back to the saved text clears it; the tab header is redrawn only when the
            // state flips.
            tab.has_new_changes = !ContentMetaEquals(tab.file_data.content_meta, editor.Text);
            tab.has_new_for_preview = true;
            // Any change marks the error data as stale and restarts the 20-tick wait counted in
            // UiTimer_Tick.
            tab.error_detection_data.has_new_text_changes = true;
            tab.error_detection_data.counter_for_restart = 0;
            // With automatic detection off the marks are rebuilt on every edit, as long as the
            // table holds anything.
            if (!main_config_.ElsaRioConfig.enable_auto_error_detection && tab.error_detection_data.error_table.Size() > 0)
            {
                // the marks, found by hand or before a switch from automatic detection, follow the
                // text before adopt or ignore uses them
                RefreshErrorUnderlines();
            }
            if (was_changed != tab.has_new_changes)
            {
                UpdateTabHeader(main_tabs_.CurrentIndex());
            }
            // The key flag is used up by the first focused text change after a key press: a typed
            // letter or symbol asks for candidates, while any other change ends an open run
            // without applying its letters.
            if (has_new_text_changing_key_down_ && tab.text_editor.IsKeyboardFocusWithin)
            {
                has_new_text_changing_key_down_ = false;
                if (main_config_.ElsaRioConfig.ime.enable_cloud_ime && last_typed_letter_)
                {
                    RequestImeCandidates(tab);
                }
                else if (elsario_data_.is_in_auto_suggestion)
                {
                    CloseImeSession(false);
                }
            }
            // tips_counter_ counts edits; UiTimer_Tick shows a new tip once it passes 200.
            tips_counter_ += 1;
            SetTitle();
        }

        private static bool ContentMetaEquals(ContentMeta meta, string text)
        {
            // A file without saved content meta always counts as changed.
            return meta != null && meta.IsEqual(FileData.CreateContentMeta(text));
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs ev)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            // The preview stage lets the popup take digits, Space, arrows and page keys before the
            // editor types or moves with them.
            if (tab != null && tab.text_editor.IsKeyboardFocusWithin && HandleImeKey(tab, ev))
            {
                ev.Handled = true;
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs ev)
        {
            if (ev.Key == Key.Escape && is_full_screen_mode_)
            {
                OnFullScreenOnOff(sender, ev);
            }
        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs ev)
        {
            // a lone Shift switches the input method between Chinese and English
            if ((ev.Key == Key.LeftShift || ev.Key == Key.RightShift) && last_key_down_ == ev.Key
                && main_config_.ElsaRioConfig.ime.enable_cloud_ime && CurrentEditor() != null && CurrentEditor().IsKeyboardFocusWithin)
            {
                // last_key_down_ still equals the released Shift only if no other key went down
                // after it, so Shift used for a capital letter does not switch the language.
                CommandBinding_CloudImeLang_Executed(sender, null);
            }
        }

        private void RichTextBox_PreviewKeyDown(object sender, KeyEventArgs ev)
        {
            last_key_down_ = ev.Key;
            // Keys pressed with Ctrl or Alt count as commands, not typing.
            bool is_typed = (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == 0;
            // Letters A to Z count regardless of Shift.
            bool is_letter = ev.Key >= Key.A && ev.Key <= Key.Z && is_typed;
            // punctuation keys go through the Chinese input method's symbol handling
            bool is_symbol = is_typed && main_config_.ElsaRioConfig.ime.is_zh_ime && (ev.Key >= Key.OemSemicolon && ev.Key <= Key.OemBackslash
                || (Keyboard.Modifiers == ModifierKeys.Shift && ev.Key >= Key.D0 && ev.Key <= Key.D9));
            // During a run Backspace and the quote key also count as typing, so they ask for new
            // candidates.
            last_typed_letter_ = is_letter || is_symbol || (elsario_data_.is_in_auto_suggestion && (ev.Key == Key.Back || ev.Key == Key.OemQuotes));
            // Set on every key press; OnEditorTextChanged clears it at the next focused text
            // change.
            has_new_text_changing_key_down_ = true;
        }

        private void RichTextBox_KeyDown(object sender, KeyEventArgs ev)
        {
            // Moving the caret with Left, Right, Home or End during a run ends it keeping the
            // letters.
            if ((ev.Key == Key.Left || ev.Key == Key.Right || ev.Key == Key.Home || ev.Key == Key.End) && elsario_data_.is_in_auto_suggestion)
            {
                CloseImeSession(true);
            }
        }

        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs ev)
        {
            MainTabItem tab = main_tabs_.CurrentTab();
            if (tab != null && tab.text_editor.IsKeyboardFocusWithin)
            {
                SetStatusBar();
                if (elsario_tab_index_ == ElsaRioTabIndex.Home)
                {
                    ShowInstantTips();
                }
            }
        }

        private void RichTextBox_LostFocus(object sender, RoutedEventArgs ev)
        {
            if (elsario_data_.is_in_auto_suggestion)
            {
                // Leaving the editor with a run open applies its letters as typed.
                AutoSuggestionWindow.ApplyImeRawInput(elsario_data_.ime, richTextBox);
            }
        }

        private void MainTextWindow_TextChanged(object sender, TextChangedEventArgs ev)
        {
            // Typing in the input or prompt box resizes the polishing rows.
            if (ev.OriginalSource == inputSentenceTextBox || ev.OriginalSource == rewritingPromptTextBox)
            {
                AdjustPolishingResultsRows();
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs ev)
        {
            // a scroll of the current editor keeps the run
            TextEditor editor = CurrentEditor();
            // A vertical scroll outside the current editor, such as in the pane or the window,
            // ends the run keeping its letters; the editor's own scrolling is handled by its
            // ScrollOffsetChanged handler.
            if (elsario_data_.is_in_auto_suggestion && ev.VerticalChange != 0 && (editor == null || !editor.IsAncestorOf((DependencyObject)ev.OriginalSource)))
            {
                CloseImeSession(true);
            }
        }
        #endregion

        #region worker threads
        /// <summary>
        /// Each worker repeats its step until is_closing_ is set; the thread is a background
        /// thread, so it does not keep the process alive once the window is gone.
        /// </summary>
        private Thread StartWorker(Action step)
        {
            Thread thread = new Thread(() =>
            {
                while (!is_closing_)
                {
                    step();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Each thread runs one of the client's request loops over its task tables until the
        /// window closes.
        /// </summary>
        private void StartThreads()
        {
            // The client and the message queue are copied to locals that all the worker lambdas
            // capture.
            ElsaRioClient client = elsario_client_;
            MessageQueue queue = message_queue_;
            text_ir_thread_ = StartWorker(() => client.ProcessElsarioRequest(completion_task_table_, ElsarioResponseType.TextCompletion, queue));
            // The keyword kinds share one thread: each round visits the word, sentence, sentence
            // generation and document tables in that order.
            text_generation_thread_ = StartWorker(() =>
            {
                client.ProcessElsarioRequest(k2w_task_table_, ElsarioResponseType.TextGraph, queue);
                client.ProcessElsarioRequest(k2s_task_table_, ElsarioResponseType.TextCompletion, queue);
                client.ProcessElsarioRequest(k2s_gen_task_table_, ElsarioResponseType.TextCompletion, queue);
                client.ProcessElsarioRequest(doc_search_task_table_, ElsarioResponseType.DocSearch, queue);
            });
            error_detection_thread_ = StartWorker(() => client.ProcessElsarioRequest(error_task_table_, ElsarioResponseType.ErrorDetection, queue));
            // Poetry, couplets, case restoration and feedback reports share this thread.
            elsario_tasks_thread_ = StartWorker(() =>
            {
                client.ProcessElsarioRequest(poetry_task_table_, ElsarioResponseType.Poetry, queue);
                client.ProcessElsarioRequest(couplet_task_table_, ElsarioResponseType.Couplet, queue);
                client.ProcessTexSmartRequest(restore_case_task_table_, ElsarioResponseType.TextNorm, queue);
                client.ProcessElsarioReport(report_task_table_, queue);
            });
            // Input method replies are tagged Unknown; HandleImeResponse checks for a StdResponse
            // itself.
            ime_thread_ = StartWorker(() => client.ProcessElsarioRequest(ime_task_table_, ElsarioResponseType.Unknown, queue));
            // The two streaming workers write into the ArticleResult objects of pages 0 and 1,
            // which ConsumeArticleChunks drains on the UI thread.
            streaming_text_gen_thread_ = StartWorker(() => client.ProcessStreamingTextGenRequest(
                streaming_result_pages_[0].GetArticleResult(), text_gen_task_table_, ElsarioResponseType.TextCompletion, queue));
            streaming_text_gen_thread2_ = StartWorker(() => client.ProcessStreamingTextGenRequest(
                streaming_result_pages_[1].GetArticleResult(), rewriting_task_table_, ElsarioResponseType.TextCompletion, queue));
            file_loading_thread_ = StartWorker(() =>
            {
                file_loading_task_handler_.Run();
                Thread.Sleep(10);
            });
            assistant_data_update_thread_ = StartWorker(() =>
            {
                // The input method data is updated once a minute; is_closing_ is checked again
                // after the sleep so a closing window gets no last update.
                Thread.Sleep(60 * 1000);
                if (!is_closing_)
                {
                    elsario_data_.ImeUpdate();
                }
            });
        }

        /// <summary>
        /// Takes the workers' replies on the UI thread and shows them.
        /// </summary>
        private void UiTimer_Tick(object sender, EventArgs ev)
        {
            InterfaceTheme theme = main_config_.Preferences.ui_theme;
            LanguageId lang = main_config_.InterfaceLanguage;
            TaskResponse res;

            // Most kinds take one reply per tick through PopLatestResponse and rebuild their page
            // from it.
            if ((res = completion_task_table_.PopLatestResponse()) != null)
            {
                // The request's is_ir picks the page, so the reply lands where its request showed
                // its waiting message even if the completion tab changed since.
                WebViewEx web_view = res.request.is_ir ? web_view_group_.PrefixIrResults : web_view_group_.PrefixGenResults;
                WebPageData data = WebPageData.CreateSentenceRes(theme, lang, res);
                data.SentenceResType = res.request.is_ir ? SentenceResultType.IR : SentenceResultType.Generation;
                data.IsPrefix = res.request.is_prefix;
                web_view.data = data;
                page_content_builder_.Display(web_view);
                latest_network_latency_ = (int)res.end2end_time_cost;
            }
            if ((res = k2w_task_table_.PopLatestResponse()) != null)
            {
                web_view_group_.KeywordIrResults.data = WebPageData.CreateTermGraphRes(theme, lang, res);
                page_content_builder_.Display(web_view_group_.KeywordIrResults);
                // A word search fills the bilingual dictionary view with the same data; the two
                // views draw into different browsers.
                web_view_group_.BilingualDictResults.data = web_view_group_.KeywordIrResults.data;
                page_content_builder_.Display(web_view_group_.BilingualDictResults);
            }
            if ((res = k2s_task_table_.PopLatestResponse()) != null)
            {
                WebPageData data = WebPageData.CreateSentenceRes(theme, lang, res);
                data.SentenceResType = SentenceResultType.IR;
                web_view_group_.KeywordIrResults.data = data;
                page_content_builder_.Display(web_view_group_.KeywordIrResults);
            }
            if ((res = k2s_gen_task_table_.PopLatestResponse()) != null)
            {
                web_view_group_.KeywordGenResults.data = WebPageData.CreateSentenceRes(theme, lang, res);
                page_content_builder_.Display(web_view_group_.KeywordGenResults);
            }
            if ((res = doc_search_task_table_.PopLatestResponse()) != null)
            {
                web_view_group_.DocSearch.data = WebPageData.CreateDocRes(theme, lang, res);
                page_content_builder_.Display(web_view_group_.DocSearch);
            }
            // Error replies are all taken in a loop, since each one advances the run and queues
            // the next batch.
            while ((res = error_task_table_.PopResponse()) != null)
            {
                HandleErrorResponse(res);
            }
            if ((res = poetry_task_table_.PopLatestResponse()) != null)
            {
                // Poetry and couplet results are kept in elsario_data_.poetry_data, so
                // AdvFunctionComboBox_SelectionChanged can show them again later.
                elsario_data_.poetry_data = new WebPageData(WebPageDataType.PoetryResults, theme, lang);
                elsario_data_.poetry_data.TaskResponse = res;
                web_view_group_.AdvResults.data = elsario_data_.poetry_data;
                page_content_builder_.Display(web_view_group_.AdvResults);
            }
            if ((res = couplet_task_table_.PopLatestResponse()) != null)
            {
                elsario_data_.poetry_data = new WebPageData(WebPageDataType.CoupletResults, theme, lang);
                elsario_data_.poetry_data.TaskResponse = res;
                web_view_group_.AdvResults.data = elsario_data_.poetry_data;
                page_content_builder_.Display(web_view_group_.AdvResults);
            }
            if ((res = restore_case_task_table_.PopLatestResponse()) != null)
            {
                HandleRestoreCaseResponse(res);
            }
            if ((res = ime_task_table_.PopLatestResponse()) != null)
            {
                HandleImeResponse(res);
            }

            // The single-call results are copied out and cleared under the lock, then shown
            // outside it.
            TextPolishResponseEx polishing = null;
            AutoTranslationResponse translation = null;
            bool has_translation = false;
            PolishingTypeId polishing_type;
            string polishing_text;
            lock (result_lock_)
            {
                polishing = polishing_result_;
                polishing_type = polishing_result_type_;
                polishing_text = polishing_result_text_;
                translation = translation_result_;
                has_translation = has_translation_result_;
                polishing_result_ = null;
                translation_result_ = null;
                has_translation_result_ = false;
            }
            if (polishing != null)
            {
                ShowPolishingResult(polishing, polishing_type, polishing_text);
            }
            // A finished call with a null reply shows a connection error on the advanced page.
            if (has_translation && translation == null)
            {
                web_view_group_.AdvResults.data = WebPageData.CreateSimple(theme, lang, InterfaceText.ConnectionError);
                page_content_builder_.Display(web_view_group_.AdvResults);
            }
            else if (translation != null)
            {
                // The translation is wrapped with an auto_translation_block request holding its
                // source text and stored in elsario_data_, where the copy button and the function
                // box find it.
                TaskResponse task_res = new TaskResponse();
                task_res.response = translation;
                task_res.request = new StdTaskRequest { fn = "auto_translation_block", text_piece = new TextPiece { Str = translation.source_text } };
                elsario_data_.translation_data = new WebPageData(WebPageDataType.TranslationResults, theme, lang);
                elsario_data_.translation_data.TaskResponse = task_res;
                web_view_group_.AdvResults.data = elsario_data_.translation_data;
                page_content_builder_.Display(web_view_group_.AdvResults);
            }

            // the most common pinyin are asked for while the input method is idle, and cached
            CloudImeConfig ime_config = main_config_.ElsaRioConfig.ime;
            List<string> pinyin_for_caching = elsario_data_.PinyinForCaching;
            // Warm-up runs only while the Chinese input method is on, no run is open and the input
            // method table has no request waiting, stepping through the list one pinyin per tick.
            if (ime_config.enable_cloud_ime && ime_config.is_zh_ime && !elsario_data_.is_in_auto_suggestion
                && pinyin_for_caching_idx_ < pinyin_for_caching.Count && !ime_task_table_.HasRequest())
            {
                string pinyin = pinyin_for_caching[pinyin_for_caching_idx_++];
                TextPiece piece = new TextPiece { Str = pinyin };
                piece.Selection.Length = pinyin.Length;
                ImeSession session = new ImeSession { pinyin = pinyin };
                // The warm-up piece selects the whole pinyin and its session holds that pinyin, so
                // its reply is cached under the key a typed run with the same session state would
                // look up.
                ime_task_table_.PushRequest(new StdTaskRequest { fn = "cloud_ime", text_piece = piece, tab_sid = ImeCacheKey(session),
                    ime_session = session });
            }

            // automatic error detection starts again a second after the text stops changing
            MainTabItem current_tab = main_tabs_.CurrentTab();
            if (current_tab != null && main_config_.ElsaRioConfig.enable_auto_error_detection && !current_tab.is_binary)
            {
                ErrorDetectionData error_data = current_tab.error_detection_data;
                // The counter grows only while the text has changed and no run is going; at 20
                // ticks a non-manual run starts and the counter restarts, and every edit resets it
                // in OnEditorTextChanged.
                if (error_data.has_new_text_changes && !error_data.is_in_progress && ++error_data.counter_for_restart >= 20)
                {
                    error_data.counter_for_restart = 0;
                    StartErrorDetection(false);
                }
            }

            // Both streaming pages are drained every tick; only page 0 has a status bar.
            ConsumeArticleChunks(streaming_result_pages_[0], textGenStatusBar);
            ConsumeArticleChunks(streaming_result_pages_[1], null);
            CheckFileLoading();

            // tips on the status bar
            if (main_config_.Preferences.show_tips_on_status_bar && tips_counter_ > 200)
            {
                // After more than 200 edits a random tip in the interface language replaces the
                // status text.
                tips_counter_ = 0;
                string[] tips = (main_config_.InterfaceLanguage == LanguageId.En) ? InterfaceText.EnTips : InterfaceText.ZhTips;
                statusItemSub.Text = tips[rng_.Next(tips.Length)];
                has_tips_on_status_bar_ = true;
            }
            // the tutor balloon points at the input method button once
            balloon_tutor_counter_ += 1;
            // The counter only grows, so each check fires once: at tick 100 the balloon opens if
            // the first tutor item is due and the pane is visible, and at tick 400 it is closed
            // whether or not it opened.
            if (balloon_tutor_counter_ == 100 && main_config_.Preferences.next_tutor_item == 0 && assistantPane.IsVisible)
            {
                balloonPopup.IsOpen = true;
            }
            if (balloon_tutor_counter_ == 400)
            {
                balloonPopup.IsOpen = false;
            }
        }
        #endregion
    }
}
