/*
 * Drives a read-only AvalonEdit text editor that is paired with an external vertical ScrollBar and
 * a status TextBlock. Init must run first, because every other method uses the controls it stores.
 * SetupTextEditor styles the editor and hides its own vertical scroll bar. SetScrollBarStates then
 * copies the view's height and offset onto the external bar, and OnVerticalScroll sends bar moves
 * back to the editor. The shared handle_scroll_events_ flag stops these two directions from
 * triggering each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace Effidit {
  public class StreamingResultPage {
    protected ArticleResult prompt_result_;
    protected ICSharpCode.AvalonEdit.TextEditor text_editor_;
    protected ScrollBar v_bar_;
    protected TextBlock status_bar_;

    public void Init(ArticleResult prompt_result, TextEditor text_editor, ScrollBar v_bar, TextBlock status_bar) {
      prompt_result_ = prompt_result;
      text_editor_ = text_editor;
      v_bar_ = v_bar;
      status_bar_ = status_bar;
    }

    public ArticleResult GetArticleResult() {
      return prompt_result_;
    }
    public TextEditor GetTextEditor() {
      return text_editor_;
    }

    /// <summary>
    /// False while one direction of the bar–editor sync is being applied, so handlers in the other
    /// direction return early.
    /// </summary>
    protected bool handle_scroll_events_ = true;
    protected int rate_ = -1; // -1: null; 0: unlike; 1: like
    public int Rate { get { return rate_; } set { rate_ = value; } }

    public void SetupTextEditor(ConfigData config, 
                                ColorTheme color_theme, int font_size) {
      TextEditor editor = text_editor_;

      Preferences pref = config.Preferences;
      InterfaceTheme ui_theme = pref.ui_theme;
      BrushTable brush_table = color_theme.GetBrushTable(ui_theme);
      string ffamily = (string.IsNullOrEmpty(config.Preferences.font_family) ?
                        Preferences.FontData.DefaultFontFamily : config.Preferences.font_family);

      TextEditorOptions opt = new TextEditorOptions();
      opt.InheritWordWrapIndentation = false;
      opt.WordWrapIndentation = -1;
      opt.ShowColumnRuler = false;
      opt.ShowEndOfLine = false;
      opt.ShowTabs = false;
      opt.ShowSpaces = false;
      opt.ShowBoxForControlCharacters = config.Preferences.symbol_showing.box_for_ctrl;
      editor.Options = opt;
      editor.IsReadOnly = true;
      editor.HorizontalAlignment = HorizontalAlignment.Stretch;
      editor.VerticalAlignment = VerticalAlignment.Stretch;
      editor.ShowLineNumbers = false;
      editor.WordWrap = true;
      editor.FontFamily = new FontFamily(ffamily);
      editor.FontSize = font_size;
      editor.Margin = new Thickness(0, 0, 0, 0);
      editor.Padding = new Thickness(6, 3, 3, 3);
      editor.MinWidth = 30;
      // The editor's own vertical bar stays hidden because v_bar_ takes its place, while
      // horizontal scrolling remains automatic.
      editor.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
      editor.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
      editor.BorderThickness = new Thickness(0);
      editor.BorderBrush = brush_table.EditorBackground;

      SetScrollBarStates();
    }

    /// <summary>
    /// Size changes from any editor other than this page's own are ignored.
    /// </summary>
    public void OnViewSizeChanged(object sender) {
      if (text_editor_ == sender) {
        SetScrollBarStates();
      }
    }

    /// <summary>
    /// The status bar shows the word count from AvalonEditHelper and is left blank when the count
    /// is zero. A null status bar is skipped.
    /// </summary>
    public void OnTextChanged() {
      WordCountStat wc = AvalonEditHelper.GetWordCountStat(text_editor_);
      if (status_bar_ != null) {
        if (wc.WordCount == 0) {
          status_bar_.Text = "";
        } else {
          status_bar_.Text = wc.WordCount.ToString();
        }
      }
      if (handle_scroll_events_) {
        SetScrollBarStates();
      }
    }

    public void ScrollOffsetChanged() {
      if (!handle_scroll_events_) {
        return;
      }
      SetScrollBarStates();
    }

    public void OnVerticalScroll(ScrollEventArgs ev) {
      if (!handle_scroll_events_) {
        return;
      }
      // The flag is cleared around ScrollToVerticalOffset, so ScrollOffsetChanged, if it fires
      // during the scroll, returns without rewriting the bar.
      handle_scroll_events_ = false;
      text_editor_.ScrollToVerticalOffset(ev.NewValue);
      handle_scroll_events_ = true;
    }

    private void SetScrollBarStates() {
      TextView view = text_editor_.TextArea.TextView;
      // The bar is shown only when the document is taller than the view. For DocumentHeight 1000
      // and ActualHeight 300 this gives Maximum 700, ViewportSize 300 and LargeChange 295. The
      // Math.Max(1, …) keeps LargeChange positive when the view is 6 units tall or less.
      bool need_v_bar = view.ActualHeight < view.DocumentHeight;
      ScrollBar v_bar = v_bar_;
      v_bar.Visibility = need_v_bar ? Visibility.Visible : Visibility.Hidden;
      // The flag is off while the bar's values are assigned, and on again afterwards.
      handle_scroll_events_ = false;
      if (need_v_bar) {
        v_bar.Minimum = 0;
        v_bar.Maximum = view.DocumentHeight - view.ActualHeight;
        v_bar.Value = view.VerticalOffset;
        v_bar.ViewportSize = view.ActualHeight;
        v_bar.SmallChange = view.DefaultLineHeight;
        v_bar.LargeChange = Math.Max(1, view.ActualHeight - 5);
      }
      handle_scroll_events_ = true;
    }
  }
}
