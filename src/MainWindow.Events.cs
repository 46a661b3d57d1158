/*
 * Wires the main window's events and handles input from the side panels, the editor scroll bars,
 * file drops, the tab strip and the rating stars. RegisterEvents attaches handlers to named
 * controls. It also adds window-level routed handlers that receive key, text, selection, scroll
 * and click events bubbling up from any descendant. Most selection handlers copy the chosen value
 * into main_config_, but only while handle_combobox_selection_changed_ is set, so other code can
 * fill lists without those writes. The layout of the rewriting results is recalculated by
 * AdjustPolishingResultsRows. Star ratings are sent as a record_data request through
 * report_task_table_.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Security.Policy;
using System.Security.RightsManagement;

namespace Effidit
{
    /// <summary>
    /// MainWindow 的事件注册与处理
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Attaches every handler with +=, so a second call would stack a second copy of each
        /// handler. The loop over main_tabs_ covers only the tabs that exist when the call is made.
        /// </summary>
        private void RegisterEvents()
        {
            // 窗体事件
            StateChanged += Window_StateChanged;
            SizeChanged += MainWindow_SizeChanged;

            // 为菜单注册按钮事件
            RegisterMenuEvents(menu_item_group_left_);
            RegisterMenuEvents(menu_item_group_top_);
            RegisterMenuEvents(menu_item_group_tab_);

            // 右键菜单
            RegisterMenuEvents(menu_item_group_ctx1_);
            RegisterMenuEvents(menu_item_group_ctx2_long_);
            RegisterMenuEvents(menu_item_group_ctx2_mid_);
            RegisterMenuEvents(menu_item_group_ctx2_short_);
            RegisterMenuEvents(menu_item_group_ctx3_);
            RegisterMenuEvents(menu_item_group_ctx1_ext_);
            RegisterMenuEvents(menu_item_group_ctx2_ext_);
            RegisterMenuEvents(menu_item_group_ctx3_ext_);
            // The prompts submenu gets handlers for its first set of items here.
            // RewritingPromptMenuButton_PreviewMouseDown later rebuilds those items and registers
            // them again.
            RegisterMenuEvents_RewritingPrompts(menuItemRewritingPrompts);

            // 拖拽打开文件
            windowGrid.Drop += MainWindow_Drop;
            // The title-bar elements get the same Drop handler as the grid. Because
            // MainWindow_Drop sets Handled, a drop on a nested element is not processed a second
            // time by an ancestor that has the handler too.
            titleGrid.Drop += MainWindow_Drop;
            titlePanel.Drop += MainWindow_Drop;
            titleTextBlock.Drop += MainWindow_Drop;
            wordCountTextBlock.Drop += MainWindow_Drop;

            // 工具条初始化
            mainToolBar.Loaded += ToolBar_Loaded;
            leftToolBar.Loaded += ToolBar_Loaded;
            writingAssistantToolBar.Loaded += ToolBar_Loaded;

            this.KeyDown += MainWindow_KeyDown;
            this.KeyUp += MainWindow_KeyUp;

            // 中间页面
            this.PreviewKeyDown += MainWindow_PreviewKeyDown;
            mainTabControl.SelectionChanged += MainTabControl_SelectionChanged;
            subTabControl.SelectionChanged += SubTabControl_SelectionChanged;
            mainTabControl.MouseDoubleClick += MainTabControl_MouseDoubleClick;
            mainTabControl.PreviewMouseRightButtonUp += MainTabControl_PreviewMouseRightButtonUp;
            mainTabControl.MouseRightButtonUp += MainTabControl_MouseRightButtonUp;

            // 右侧页面
            arrangeTabsButton.Click += ArrangeTabsButton_Click;
            advFunctionComboBox.SelectionChanged += AdvFunctionComboBox_SelectionChanged;
            k2xTypeComboBox.SelectionChanged += K2xTypeComboBox_SelectionChanged;
            sentenceIrTargetLangComboBox.SelectionChanged += SentenceIrTargetLangComboBox_SelectionChanged;
            sentenceIrTargetLenComboBox.SelectionChanged += SentenceIrTargetLenComboBox_SelectionChanged;
            polishingTypeComboBox.SelectionChanged += PolishingTypeComboBox_SelectionChanged;
            keywordComboBox.SelectionChanged += KeywordComboBox_SelectionChanged;
            elsarioDomainComboBox.SelectionChanged += ElsarioDomainComboBox_SelectionChanged;
            textCompletionTabControl.SelectionChanged += TextCompletionTabControl_SelectionChanged;
            poetryTypeComboBox.SelectionChanged += PoetryTypeComboBox_SelectionChanged;
            poetryLenComboBox.SelectionChanged += PoetryLenComboBox_SelectionChanged;
            poetryHitTypeComboBox.SelectionChanged += PoetryHitTypeComboBox_SelectionChanged;
            coupletOrderComboBox.SelectionChanged += CoupletOrderComboBox_SelectionChanged;
            coupletCharTypeComboBox.SelectionChanged += CoupletCharTypeComboBox_SelectionChanged;
            k2xTabControl.SelectionChanged += K2xTabControl_SelectionChanged;

            // 句式改写
            inputSentenceTextBox.PreviewKeyDown += InputSentenceTextBox_KeyDown;
            // Both the sentence box and the prompt box share one key handler, so Enter behaves the
            // same in each.
            rewritingPromptTextBox.PreviewKeyDown += InputSentenceTextBox_KeyDown;
            // The menu is rebuilt on PreviewMouseDown, which fires before Click toggles the
            // submenu, so the submenu opens with items that match the current input.
            rewritingPromptMenuButton.PreviewMouseDown += RewritingPromptMenuButton_PreviewMouseDown;
            menuItemRewritingPrompts.PreviewMouseDown += MenuItemRewritingPrompts_PreviewMouseDown;

            // 文本生成
            mainEditorScrollBarV.Scroll += MainEditorScrollBarV_Scroll;
            mainGridScrollBarV.Scroll += MainGridScrollBarV_Scroll;
            textGenResultScrollBarV.Scroll += TextGenResultScrollBarV_Scroll;
            // The first polishing scroll bar drives streaming_result_pages_[1]; index 0 is the
            // text-generation page.
            polishingResultScrollBarV.Scroll += TextGenResultScrollBarV1_Scroll;
            polishingResultScrollBarV2.Scroll += TextGenResultScrollBarV2_Scroll;

            // The tab count is read once before the loop.
            for (int i = 0, n = main_tabs_.TabCount(); i < n; ++i)
            {
                MainTabItem tab = main_tabs_.GetTab(i);
                RegisterEvents(tab.text_editor);
            }

            RegisterEvents(textGenResultEditor, true);
            RegisterEvents(polishingResultEditor, true);
            RegisterEvents(polishingResultEditor2, true);
            RegisterEvents(polishingResultEditor3, true);
            // All three polishing editors share one GotFocus handler. That handler recalculates
            // the visibility of all three copy buttons, not only the sender's.
            polishingResultEditor.GotFocus += PolishingResultEditor_GotFocus;
            polishingResultEditor.LostFocus += PolishingResultEditor_LostFocus;
            polishingResultEditor2.GotFocus += PolishingResultEditor_GotFocus;
            polishingResultEditor2.LostFocus += PolishingResultEditor_LostFocus;
            polishingResultEditor3.GotFocus += PolishingResultEditor_GotFocus;
            polishingResultEditor3.LostFocus += PolishingResultEditor_LostFocus;

            // The TextBox event fields resolve to routed events declared on base classes. Key
            // events therefore arrive from any element, and selection and text changes from any
            // TextBoxBase, including RichTextBox. AddHandler without handledEventsToo skips events
            // a child has already marked handled.
            this.AddHandler(TextBox.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(RichTextBox_PreviewKeyDown));
            this.AddHandler(TextBox.KeyDownEvent, new System.Windows.Input.KeyEventHandler(RichTextBox_KeyDown));
            this.AddHandler(TextBox.SelectionChangedEvent, new RoutedEventHandler(RichTextBox_SelectionChanged));
            this.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(MainTextWindow_TextChanged));
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollViewer_ScrollChanged));
            // ButtonBase.ClickEvent also covers toggle buttons and check boxes. Every such click
            // that is not marked handled reaches Button_Click_All after the button's own Click
            // handlers.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Click_All));

            // 文本生成面板
            textGenRandomButton.Click += TextGenRandomButton_Click;
            textGenClearButton.Click += TextGenClearButton_Click;
            rewritingClearButton.Click += RewritingClearButton_Click;
            rewritingPromptClearButton.Click += RewritingPromptClearButton_Click;

            rewritingPromptMenuButton.Click += RewritingPromptMenuButton_Click;

            textGenCopyButton.Click += TextGenCopyButton_Click;
            // All five stars share one Click handler, which works out the rating from which button
            // sent the event.
            buttonStar1.Click += ButtonStar_Click;
            buttonStar2.Click += ButtonStar_Click;
            buttonStar3.Click += ButtonStar_Click;
            buttonStar4.Click += ButtonStar_Click;
            buttonStar5.Click += ButtonStar_Click;

            showHideRewritingPromptButton.Click += ShowHideRewritingPromptButton_Click;

            polishingCopyButton1.Click += PolishingCopyButton_Click;
            polishingCopyButton2.Click += PolishingCopyButton_Click;
            polishingCopyButton3.Click += PolishingCopyButton_Click;

            firstPageButton.Click += FirstPageButton_Click;
            prevPageButton.Click += PrevPageButton_Click;
            nextPageButton.Click += NextPageButton_Click;
            lastPageButton.Click += LastPageButton_Click;

            // Enter and leave call the same refresh, which reads IsMouseOver on every star rather
            // than relying on the event.
            buttonStar1.MouseEnter += ButtonStar_MouseEnter;
            buttonStar1.MouseLeave += ButtonStar_MouseLeave;
            buttonStar2.MouseEnter += ButtonStar_MouseEnter;
            buttonStar2.MouseLeave += ButtonStar_MouseLeave;
            buttonStar3.MouseEnter += ButtonStar_MouseEnter;
            buttonStar3.MouseLeave += ButtonStar_MouseLeave;
            buttonStar4.MouseEnter += ButtonStar_MouseEnter;
            buttonStar4.MouseLeave += ButtonStar_MouseLeave;
            buttonStar5.MouseEnter += ButtonStar_MouseEnter;
            buttonStar5.MouseLeave += ButtonStar_MouseLeave;

            // Pressing Enter in the prompt, keyword and prefix boxes starts text generation.
            promptTextBox.PreviewKeyDown += PromptTextBox_PreviewKeyDown;
            textGenKeywordsTextBox.PreviewKeyDown += TextGenTextBox_PreviewKeyDown;
            textGenPrefixTextBox.PreviewKeyDown += TextGenTextBox_PreviewKeyDown;

            // 翻译
            translationSourceTextBox.PreviewKeyDown += TranslationSourceTextBox_PreviewKeyDown;

            // 预览面板
            prefixIrResultPage.Navigating += WebBrowserOnNavigating;
            prefixGenResultPage.Navigating += WebBrowserOnNavigating;
            elsarioMainPage.Navigating += WebBrowserOnNavigating;
            errorCorrectionPage.Navigating += WebBrowserOnNavigating;
            polishingPage.Navigating += WebBrowserOnNavigating;
            advResultPage.Navigating += WebBrowserOnNavigating;
            keywordIrResultPage.Navigating += WebBrowserOnNavigating;
            k2sMyTextPage.Navigating += WebBrowserOnNavigating;
            keywordGenResultPage.Navigating += WebBrowserOnNavigating;
            docSearchPage.Navigating += WebBrowserOnNavigating;

            // 错别字检查
            errorCorrectionOptionsComboBox.SelectionChanged += ErrorCorrectionOptionsComboBox_SelectionChanged;

            // 输入法设置
            imeSetupCheckBoxSymbolZh.Checked += ImeSetupCheckBoxSymbol_Checked;
            // Checking and unchecking both go to one handler, so it runs on every toggle in either
            // direction for both boxes.
            imeSetupCheckBoxSymbolZh.Unchecked += ImeSetupCheckBoxSymbol_Checked;
            imeSetupCheckBoxSymbolEn.Checked += ImeSetupCheckBoxSymbol_Checked;
            imeSetupCheckBoxSymbolEn.Unchecked += ImeSetupCheckBoxSymbol_Checked;
        }

        /// <summary>
        /// Picks the prompt language and rebuilds the prompt submenu. When the trimmed input is
        /// empty, the interface language decides. Otherwise StringUtil.IsChineseText on the input
        /// decides, whatever the interface language is. The interface language is still passed on
        /// for the menu captions.
        /// </summary>
        private void RewritingPromptMenuButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs ev)
        {
            LanguageId ui_lang = main_config_.InterfaceLanguage;
            bool is_chinese = (ui_lang == LanguageId.Chs);
            string text = inputSentenceTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                is_chinese = StringUtil.IsChineseText(text);
            }
            // The items are cleared and rebuilt on every press, so handlers must be registered
            // again for the new set of items.
            menuItemRewritingPrompts.Items.Clear();
            MenuHelper.AddMenuItems_RewritingPrompts(menuItemRewritingPrompts, menu_item_group_rewriting_prompts_,
                ui_lang, (is_chinese ? LanguageId.Chs : LanguageId.Eng));
            RegisterMenuEvents_RewritingPrompts(menuItemRewritingPrompts);
        }

        private void MenuItemRewritingPrompts_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs ev)
        {
            
        }

        /// <summary>
        /// Toggles the submenu, so a second click closes it.
        /// </summary>
        private void RewritingPromptMenuButton_Click(object sender, RoutedEventArgs e)
        {
            bool old_open_status = menuItemRewritingPrompts.IsSubmenuOpen;
            menuItemRewritingPrompts.IsSubmenuOpen = !old_open_status;
        }

        /// <summary>
        /// Flips the prompt-row flag. SetElsarioStates runs first so that the row heights measured
        /// by AdjustPolishingResultsRows reflect the new state.
        /// </summary>
        private void ShowHideRewritingPromptButton_Click(object sender, System.Windows.RoutedEventArgs ev)
        {
            is_showing_rewriting_prompt_ = !is_showing_rewriting_prompt_;
            SetElsarioStates();
            AdjustPolishingResultsRows();
        }

        /// <summary>
        /// Turns the clicked star into a zero-based rating: buttonStar1 gives 0 and buttonStar5
        /// gives 4. A sender that is none of the five leaves the rating at -1, and nothing is
        /// recorded.
        /// </summary>
        private void ButtonStar_Click(object sender, System.Windows.RoutedEventArgs ev)
        {
            Button[] stars = new Button[] { buttonStar1, buttonStar2, buttonStar3, buttonStar4, buttonStar5 };
            int rate = -1;
            for (int i = 0; i < stars.Length; ++i)
            {
                if (sender == stars[i])
                {
                    rate = i;
                    break;
                }
            }
            if (rate >= 0)
            {
                int lang_id = (int)main_config_.InterfaceLanguage;
                // Ratings always apply to streaming_result_pages_[0], the text-generation result.
                StreamingResultPage page = streaming_result_pages_[0];
                page.Rate = rate;
                textGenStatusBar.Text = InterfaceText.FeedbackAck[lang_id];

                // Builds the feedback record: text_list holds the article prefix, then the current
                // generated text, and len carries the star rating. The request is queued on
                // report_task_table_, not sent here.
                StdTaskRequest req = new StdTaskRequest();
                ArticleResult art_data = page.GetArticleResult();
                req.fn = "record_data";
                req.style = "prompt_generation";
                req.prompt = art_data.Prompt();
                req.text_list = new List<string>();
                req.text_list.Add(art_data.Prefix());
                req.text_list.Add(textGenResultEditor.Text);
                req.len = page.Rate;
                report_task_table_.PushRequest(req);
            }
        }

        private void ButtonStar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs ev)
        {
            HandleStarMouseOver();
        }

        private void ButtonStar_MouseLeave(object sender, System.Windows.Input.MouseEventArgs ev)
        {
            HandleStarMouseOver();
        }

        /// <summary>
        /// Lights stars up to the hovered one: hovering buttonStar3 (index 2) shows gold on stars 1
        /// to 3 and the plain image on 4 and 5. When no star is under the mouse, SetStarImages sets
        /// the images instead.
        /// </summary>
        private void HandleStarMouseOver()
        {
            // The plain star image follows the theme folder, while the gold image always comes
            // from res_light.
            string theme_res_path = (main_config_.Preferences.ui_theme == InterfaceTheme.Dark)
                ? "res_dark" : "res_light";
            string path1 = String.Format("{0}/star.png", theme_res_path);
            string path2 = "res_light/star_gold.png";
            // Relative URIs resolve against the application's base location. New bitmaps are
            // created on every hover event.
            BitmapImage image1 = new BitmapImage(new Uri(path1, UriKind.Relative));
            BitmapImage image2 = new BitmapImage(new Uri(path2, UriKind.Relative));
            Button[] stars = new Button[] { buttonStar1, buttonStar2, buttonStar3, buttonStar4, buttonStar5 };
            System.Windows.Controls.Image[] images = new System.Windows.Controls.Image[] {
                imageStar1, imageStar2, imageStar3, imageStar4, imageStar5
            };
            int idx_over = -1;
            for (int i = 0; i < stars.Length; ++i)
            {
                if (stars[i].IsMouseOver)
                {
                    idx_over = i;
                    break;
                }
            }
            if (idx_over >= 0)
            {
                for (int i = 0; i < images.Length; ++i)
                {
                    images[i].Source = (i <= idx_over) ? image2 : image1;
                }
            }
            else
            {
                SetStarImages();
            }
        }

        /// <summary>
        /// Ignores size changes that happen before the window has loaded. A direct call with a null
        /// sender takes the init path; a real SizeChanged event passes the window as sender and
        /// does not.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs ev)
        {
            if (this.IsLoaded)
            {
                AdjustPolishingResultsRows(sender == null);
            }
        }

        /// <summary>
        /// Caps each result editor's height at the share its row would get. It switches the rows to
        /// star sizing, forces a layout pass, reads ActualHeight, then sets the rows back to Auto
        /// so they fit content up to that cap. With two results and 300 pixels free, each row
        /// measures 150, so MaxHeight is 150. With only 100 free, each measures 50 and Max lifts
        /// the cap to 80. Result counts other than 1 or 2 change nothing unless is_init is true.
        /// </summary>
        private void AdjustPolishingResultsRows(bool is_init = false)
        {
            const double EditorMinHeight = 80d;
            const double EditorMinHeight_Wider = 120d;

            GridLength star1 = new GridLength(1.0, GridUnitType.Star);
            if (rewriting_result_count_ == 2 || is_init)
            {
                polishingResultRow1.Height = star1;
                polishingResultRow2.Height = star1;
                // UpdateLayout measures and arranges at once, so ActualHeight on the next line
                // already reflects the star sizing.
                this.UpdateLayout();
                polishingResultEditor.MaxHeight = Math.Max(EditorMinHeight, polishingResultRow1.ActualHeight);
                polishingResultEditor2.MaxHeight = Math.Max(EditorMinHeight, polishingResultRow2.ActualHeight);
                polishingResultRow1.Height = GridLength.Auto;
                polishingResultRow2.Height = GridLength.Auto;
            }
            else if (rewriting_result_count_ == 1)
            {
                // A single result gets the taller minimum of 120: a row measuring 100 yields
                // MaxHeight 120.
                polishingResultRow1.Height = star1;
                this.UpdateLayout();
                polishingResultEditor.MaxHeight = Math.Max(EditorMinHeight_Wider, polishingResultRow1.ActualHeight);
                polishingResultRow1.Height = GridLength.Auto;
            }
        }

        /// <summary>
        /// Shows a copy button while its editor's text area has focus and holds text, or while that
        /// editor's scroll bar or the button itself has focus. That last case keeps the button
        /// visible when focus moves onto it for the click. An empty editor never shows its button
        /// through text-area focus.
        /// </summary>
        private void PolishingResultEditor_GotFocus(object sender, System.Windows.RoutedEventArgs ev)
        {
            bool show_1 = (polishingResultEditor.TextArea.IsFocused && (polishingResultEditor.Document.TextLength > 0))
                || (polishingResultScrollBarV.IsFocused || polishingCopyButton1.IsFocused);
            bool show_2 = (polishingResultEditor2.TextArea.IsFocused && (polishingResultEditor2.Document.TextLength > 0))
                || (polishingResultScrollBarV2.IsFocused || polishingCopyButton2.IsFocused);
            bool show_3 = (polishingResultEditor3.TextArea.IsFocused && (polishingResultEditor3.Document.TextLength > 0))
                || (polishingResultScrollBarV3.IsFocused || polishingCopyButton3.IsFocused);
            polishingCopyButton1.Visibility = show_1 ? Visibility.Visible : Visibility.Collapsed;
            polishingCopyButton2.Visibility = show_2 ? Visibility.Visible : Visibility.Collapsed;
            polishingCopyButton3.Visibility = show_3 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PolishingResultEditor_LostFocus(object sender, System.Windows.RoutedEventArgs ev)
        {
        }

        /// <summary>
        /// Fills the three generation inputs from a random example chosen with rng_. Null fields
        /// become empty strings. A null example leaves the boxes unchanged.
        /// </summary>
        private void TextGenRandomButton_Click(object sender, RoutedEventArgs ev)
        {
            // 随机填充灵感短语
            LanguageId lang_id = main_config_.Preferences.interface_lang;
            TextGenExample example = elsario_client_.GetRandomExample_TextGen(lang_id, rng_);
            if (example != null)
            {
                promptTextBox.Text = (example.prompt != null) ? example.prompt : "";
                textGenKeywordsTextBox.Text = (example.keywords != null) ? example.keywords : "";
                textGenPrefixTextBox.Text = (example.prefix != null) ? example.prefix : "";
            }
        }

        /// <summary>
        /// Clearing the input changes how the panel is filled, so the result rows are measured
        /// again.
        /// </summary>
        private void RewritingClearButton_Click(object sender, RoutedEventArgs ev)
        {
            inputSentenceTextBox.Text = "";
            AdjustPolishingResultsRows();
        }

        private void RewritingPromptClearButton_Click(object sender, RoutedEventArgs ev)
        {
            rewritingPromptTextBox.Text = "";
            AdjustPolishingResultsRows();
        }

        private void TextGenClearButton_Click(object sender, RoutedEventArgs ev)
        {
            promptTextBox.Text = "";
            textGenKeywordsTextBox.Text = "";
            textGenPrefixTextBox.Text = "";
        }

        private void TextGenCopyButton_Click(object sender, RoutedEventArgs ev)
        {
            AvalonEditHelper.CopyToClipBoard(textGenResultEditor, AutoSelection.AllText);
        }

        /// <summary>
        /// Any sender other than copy buttons 1 and 2 maps to the third editor. Focus returns to
        /// the text area after copying, so the focus logic keeps that editor's copy button visible.
        /// </summary>
        private void PolishingCopyButton_Click(object sender, RoutedEventArgs ev)
        {
            ICSharpCode.AvalonEdit.TextEditor text_editor = (sender == polishingCopyButton1) ? polishingResultEditor
                : ((sender == polishingCopyButton2) ? polishingResultEditor2 : polishingResultEditor3);
            AvalonEditHelper.CopyToClipBoard(text_editor, AutoSelection.AllText);
            text_editor.TextArea.Focus();
        }

        /// <summary>
        /// Only Shift is masked. Enter and Ctrl+Enter both start generation and are marked handled,
        /// so no newline is inserted. Shift+Enter is left to the text box.
        /// </summary>
        private void TextGenTextBox_PreviewKeyDown(object sender , System.Windows.Input.KeyEventArgs ev)
        {
            if (ev.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Input.ModifierKeys keys = System.Windows.Input.ModifierKeys.Shift;
                if ((ev.KeyboardDevice.Modifiers & keys) == 0)
                {
                    PerformTextGeneration();
                    ev.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same Enter rule as the keyword and prefix boxes: generate unless Shift is held.
        /// </summary>
        private void PromptTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs ev)
        {
            if (ev.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Input.ModifierKeys keys = System.Windows.Input.ModifierKeys.Shift;
                if ((ev.KeyboardDevice.Modifiers & keys) == 0)
                {
                    PerformTextGeneration();
                    ev.Handled = true;
                }
            }
        }

        /// <summary>
        /// A negative index, meaning no selection, is ignored. Otherwise the raw index is stored as
        /// cross_lang_ir_len and the keyword search runs again.
        /// </summary>
        private void SentenceIrTargetLenComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                ElsaRioConfiguration cfg = main_config_.Preferences.elsario;
                int selected_idx = sentenceIrTargetLenComboBox.SelectedIndex;
                if (selected_idx >= 0)
                {
                    cfg.cross_lang_ir_len = selected_idx;
                    Execute_KeywordSearch(true);
                }
            }
        }

        /// <summary>
        /// The index is cast straight to SentenceIrTargetLang, so the combo box items must follow
        /// the enum's order.
        /// </summary>
        private void SentenceIrTargetLangComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                ElsaRioConfiguration cfg = main_config_.Preferences.elsario;
                int selected_idx = sentenceIrTargetLangComboBox.SelectedIndex;
                if (selected_idx >= 0)
                {
                    cfg.sentence_ir_target_lang = (SentenceIrTargetLang)selected_idx;
                    Execute_KeywordSearch(true);
                }
            }
        }

        /// <summary>
        /// Remembers the selected sub-tab separately for each k2x type. Types other than Word and
        /// Sentence store nothing.
        /// </summary>
        private void K2xTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ex)
        {
            ElsaRioConfiguration cfg = main_config_.ElsaRioConfig;
            if (!handle_combobox_selection_changed_)
            {
                return;
            }
            switch (cfg.k2x_type)
            {
                case K2xTypeId.Word:
                    cfg.tab_index_k2w = k2xTabControl.SelectedIndex;
                    break;
                case K2xTypeId.Sentence:
                    cfg.tab_index_k2s = k2xTabControl.SelectedIndex;
                    break;
            }
        }

        /// <summary>
        /// The index is cast to PoetryTypeId, so item order must match the enum. SetElsarioStates
        /// then updates the dependent controls.
        /// </summary>
        private void PoetryTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                main_config_.Preferences.elsario.poetry_config.type_id = (PoetryTypeId)poetryTypeComboBox.SelectedIndex;
                SetElsarioStates();
            }
        }

        /// <summary>
        /// Index 1 gives length 5 and index 2 gives 7. Every other index, including 0 and -1,
        /// stores -1.
        /// </summary>
        private void PoetryLenComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                PoetryConfiguration cfg = main_config_.Preferences.elsario.poetry_config;
                switch (poetryLenComboBox.SelectedIndex)
                {
                    case 1: cfg.len = 5; break;
                    case 2: cfg.len = 7; break;
                    default: cfg.len = -1; break;
                }
            }
        }

        /// <summary>
        /// Maps the list position to a stored code: index 1 gives 2, index 2 gives 0, and anything
        /// else gives 1.
        /// </summary>
        private void PoetryHitTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                PoetryConfiguration cfg = main_config_.Preferences.elsario.poetry_config;
                switch (poetryHitTypeComboBox.SelectedIndex)
                {
                    case 1: cfg.hit_type = 2; break;
                    case 2: cfg.hit_type = 0; break;
                    default: cfg.hit_type = 1; break;
                }
            }
        }

        /// <summary>
        /// After storing the order, the current advanced results are drawn again when they hold
        /// data, so the change shows without a new request.
        /// </summary>
        private void CoupletOrderComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                main_config_.Preferences.elsario.poetry_config.couplet_order = coupletOrderComboBox.SelectedIndex;
                WebViewEx web_view = web_view_group_.AdvResults;
                if (web_view.data != null)
                {
                    page_content_builder_.Display(web_view);
                }
            }
        }

        /// <summary>
        /// Same redraw as the couplet order: the stored char type applies at once to any results
        /// already present.
        /// </summary>
        private void CoupletCharTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            if (handle_combobox_selection_changed_)
            {
                main_config_.Preferences.elsario.poetry_config.char_type = coupletCharTypeComboBox.SelectedIndex;
                WebViewEx web_view = web_view_group_.AdvResults;
                if (web_view.data != null)
                {
                    page_content_builder_.Display(web_view);
                }
            }
        }

        private void TextCompletionTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs ev)
        {
            SetElsarioStates();
        }

        /// <summary>
        /// Opens at most the first 8 dropped paths, in array order; dropping 10 files opens the
        /// first 8. Drops without file data are still marked handled.
        /// </summary>
        private void MainWindow_Drop(object sender, System.Windows.DragEventArgs ev)
        {
            if (ev.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] paths = (string[])ev.Data.GetData(System.Windows.DataFormats.FileDrop);
                int n = (paths != null) ? Math.Min(8, paths.Length) : 0;
                for (int i = 0; i < n; ++i)
                {
                    OpenOrNewFile(paths[i]);
                }
            }
            ev.Handled = true;
        }

        /// <summary>
        /// Right clicks off a tab title are marked handled during the tunnelling phase. This stops
        /// the tab from being selected and also prevents the normal MouseRightButtonUp handler from
        /// running for them.
        /// </summary>
        private void MainTabControl_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs ev)
        {
            var pt = ev.Device.Target as System.Windows.Controls.TextBlock;
            bool is_on_title = (pt != null);
            if (!is_on_title)
            {
                ev.Handled = true;   // 防止选择标签
            }
        }

        /// <summary>
        /// Opens the tab context menu only when a current tab exists and the release happened over
        /// a TextBlock, such as a tab title.
        /// </summary>
        private void MainTabControl_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs ev)
        {
            if (main_tabs_.CurrentTab() != null)
            {
                var pt = ev.Device.Target as System.Windows.Controls.TextBlock;
                bool is_on_title = (pt != null);
                if (is_on_title)
                {
                    TabItem tab = mainTabControl.SelectedItem as TabItem;
                    if (tab != null)
                    {
                        Point point = ev.GetPosition(tab);
                        if ((point.X >= 0.0) && (point.Y >= 0.0))
                        {

                        }
                    }
                    context_menu_tab_.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Only a left double-click on a title TextBlock opens the tab's folder. Right and middle
        /// double-clicks are ignored.
        /// </summary>
        private void MainTabControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs ev)
        {
            bool is_valid_button = (ev.ChangedButton == System.Windows.Input.MouseButton.Left);
            var pt = ev.Device.Target as System.Windows.Controls.TextBlock;
            bool is_on_title = (pt != null);
            if (is_valid_button && is_on_title)
            {
                main_tabs_.OpenTabDir();
            }
        }

        private void TabScroll_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs ev)
        {
        }

        /// <summary>
        /// Turns vertical wheel movement into horizontal scrolling: a positive Delta (wheel up)
        /// moves one line left, a negative Delta moves one line right, and zero does nothing.
        /// </summary>
        private void TabScroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs ev)
        {
            System.Windows.Controls.ScrollViewer scroller = (System.Windows.Controls.ScrollViewer)sender;
            if (scroller != null)
            {
                if (ev.Delta > 0)
                {
                    scroller.LineLeft();
                }
                else if (ev.Delta < 0)
                {
                    scroller.LineRight();
                }
            }
        }

        /// <summary>
        /// Enter starts a translation. Unlike the generation boxes, this checks no modifier and
        /// does not set Handled, so the key still reaches the text box afterwards.
        /// </summary>
        private void TranslationSourceTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs ev)
        {
            if (ev.Key == System.Windows.Input.Key.Return)
            {
                Execute_Translation();
            }
        }

        /// <summary>
        /// Looks up the template part named OverflowGrid and collapses it, hiding the overflow
        /// button. A template without that part is left as it is.
        /// </summary>
        private void ToolBar_Loaded(object sender, System.Windows.RoutedEventArgs ev)
        {
            // from https://stackoverflow.com/questions/996467/how-to-disable-or-hide-toolbar-overflow-button
            var toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The main editor's scroll bar hands the event to the tab set, which scrolls the current
        /// editor.
        /// </summary>
        private void MainEditorScrollBarV_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs ev)
        {
            main_tabs_.OnVerticalScroll(ev);
        }

        private void MainGridScrollBarV_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs ev)
        {
            main_tabs_.OnGridVerticalScroll(ev);
        }

        /// <summary>
        /// The text-generation result scroll bar drives streaming_result_pages_[0], the same page
        /// that star ratings apply to.
        /// </summary>
        private void TextGenResultScrollBarV_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs ev)
        {
            streaming_result_pages_[0].OnVerticalScroll(ev);
        }

        private void TextGenResultScrollBarV1_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs ev)
        {
            streaming_result_pages_[1].OnVerticalScroll(ev);
        }
    }
}
