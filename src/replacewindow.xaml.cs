/*
 * Runs a find-and-replace dialog over the text editor of the main window's active tab, with labels
 * in English or Chinese depending on the configured interface language. The buttons and the Return
 * key route to FindNext, Replace and ReplaceAll. Each of these reads the search text and option
 * check boxes afresh, then re-syncs the target editor with the currently active tab before
 * searching. A single status text line reports results in blue, or in red when nothing was found.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;

namespace Effidit {
  public partial class ReplaceWindow : Window {
    ConfigData config_;
    MainTabList tab_list_;

    /// <summary>
    /// Editor the dialog currently works on; it is replaced whenever the active tab shows a
    /// different editor, so the dialog follows tab switches while it stays open.
    /// </summary>
    TextEditor current_editor_;
    /// <summary>
    /// Set from the constructor argument and reset to the caret position whenever the target editor
    /// changes.
    /// </summary>
    int offset_;
    string text_to_find_;
    string replace_with_;

    Brush default_foreground_;

    public ReplaceWindow(ConfigData config, MainTabList tab_list = null,
                         TextEditor text_editor = null,
                         int offset = 0, string text_to_find = "")
    {
      config_ = config;
      tab_list_ = tab_list;
      current_editor_ = text_editor;
      offset_ = offset;
      // A null or empty argument is normalized to "", so the text box is always given a non-null
      // string.
      text_to_find_ = string.IsNullOrEmpty(text_to_find) ? "" : text_to_find;

      InitializeComponent();

      // Captured after InitializeComponent, because the status item exists only once the XAML has
      // been loaded.
      default_foreground_ = statusItemMain.Foreground;

      // Any language other than En falls back to the Chinese labels.
      bool isEn = config_.InterfaceLanguage == LanguageId.En;
      textBlockHead.Text = isEn ? "Find what:" : "查找文本：";
      textBlockHead2.Text = isEn ? "Replace with:" : "替换为：";
      buttonFindNext.Content = isEn ? "Find Next" : "查找";
      buttonReplace.Content = isEn ? "_Replace" : "替换 (_R)";
      buttonReplaceAll.Content = isEn ? "Replace _All" : "替换所有 (_A)";
      buttonClose.Content = isEn ? "Close" : "关闭";

      checkBoxMatchCase.Content = isEn ? "Match case" : "大小写相关";
      checkBoxMatchWholeWordOnly.Content = isEn ? "Match whole word only" : "匹配整个单词";
      checkBoxBackwards.Content = isEn ? "Find backwards" : "向前查找";

      textBoxTextToFind.Text = text_to_find_;
      // Selecting the prefilled text lets the user overtype it straight away.
      textBoxTextToFind.SelectAll();
      textBoxTextToFind.Focus();

      textBoxTextToFind.TextChanged += TextBoxTextToFind_TextChanged;
      checkBoxBackwards.Checked += CheckBoxBackwards_StateChanged;
      checkBoxBackwards.Unchecked += CheckBoxBackwards_StateChanged;

      buttonFindNext.Click += ButtonFindNext_Click;
      buttonReplace.Click += ButtonReplace_Click;
      buttonReplaceAll.Click += ButtonReplaceAll_Click;
      buttonClose.Click += ButtonClose_Click;

      // Runs once here so the buttons match the prefilled text: an empty search string starts with
      // all three buttons disabled.
      SetControlState();
    }

    void TextBoxTextToFind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs ev)
    {
      SetControlState();
    }

    /// <summary>
    /// 根据文本框是否为空，来设置其它控制元素的活跃状态
    /// </summary>
    void SetControlState()
    {
      // An empty search string disables every action button, so the click handlers are never
      // reached with nothing to search for.
      bool has_text = !string.IsNullOrEmpty(textBoxTextToFind.Text);
      buttonFindNext.IsEnabled = has_text;
      buttonReplaceAll.IsEnabled = has_text;
      buttonReplace.IsEnabled = has_text;
    }

    // 快捷键中的Command处理
    void CommandBinding_CanExecute_Always(object sender, System.Windows.Input.CanExecuteRoutedEventArgs ev)
    {
      ev.CanExecute = true;
    }

    // 快捷键中的Command处理
    void CommandBinding_CloseWindow_Executed(object sender, ExecutedRoutedEventArgs ev)
    {
      Close();
    }

    void CheckBoxBackwards_StateChanged(Object sender, RoutedEventArgs ev)
    {
      bool isEn = config_.InterfaceLanguage == LanguageId.En;
      // IsChecked is a nullable bool, so comparing with true treats the indeterminate state as
      // unchecked. The same pattern is used for every check box below.
      bool backwards = checkBoxBackwards.IsChecked == true;
      if (isEn) {
        buttonFindNext.Content = backwards ? "Find Previous" : "Find Next";
      }
      else {
        buttonFindNext.Content = backwards ? "向前查找" : "查找";
      }
    }

    void TextBox_OnKeyDown(object sender, KeyEventArgs ev)
    {
      // Return in the text box searches without going through the button. Unlike the button, it is
      // not blocked by SetControlState when the text is empty.
      if (ev.Key == Key.Return) {
        FindNext();
      }
    }

    // 查找下一个
    void ButtonFindNext_Click(object sender, RoutedEventArgs e)
    {
      FindNext();
    }

    // 替换
    void ButtonReplace_Click(object sender, RoutedEventArgs e)
    {
      Replace();
    }

    // 替换所有
    void ButtonReplaceAll_Click(object sender, RoutedEventArgs ev)
    {
      ReplaceAll();
    }

    void ButtonClose_Click(object sender, RoutedEventArgs ev)
    {
      Close();
    }

    // ------------------ 工作流程函数 ------------------
    int CalculateCount()
    {
      string text_to_find = textBoxTextToFind.Text;

      FindOptions options = new FindOptions();
      options.IsCaseSensitive = checkBoxMatchCase.IsChecked == true;
      options.IsWholeWordOnly = checkBoxMatchWholeWordOnly.IsChecked == true;

      // Returns 0 for empty input before touching the editor or the status line.
      if (string.IsNullOrEmpty(text_to_find)) {
        return 0;
      }

      // 在编辑窗口中查找
      statusItemMain.Foreground = Brushes.Blue;
      statusItemMain.Text = "";

      MainTabItem tabItem = tab_list_.CurrentTab();
      // If no tab is active, the previously used editor is kept. If the active tab holds another
      // editor, the dialog switches to it and restarts from that editor's caret, clamped to at
      // least 0.
      if (tabItem != null && tabItem.text_editor != current_editor_) {
        current_editor_ = tabItem.text_editor;
        offset_ = Math.Max(0, current_editor_.CaretOffset);
      }

      return AvalonEditHelper.FindCount(current_editor_, text_to_find, options);
    }

    /// <summary>
    /// 查找下一个
    /// </summary>
    void FindNext()
    {
      bool isEn = config_.InterfaceLanguage == LanguageId.En;
      string text_to_find = textBoxTextToFind.Text;
      bool backwards = checkBoxBackwards.IsChecked == true;

      FindOptions options = new FindOptions();
      options.IsCaseSensitive = checkBoxMatchCase.IsChecked == true;
      options.IsWholeWordOnly = checkBoxMatchWholeWordOnly.IsChecked == true;

      // 在编辑窗口中查找
      MainTabItem tabItem = tab_list_.CurrentTab();
      if (tabItem != null && tabItem.text_editor != current_editor_) {
        current_editor_ = tabItem.text_editor;
        offset_ = Math.Max(0, current_editor_.CaretOffset);
      }

      TextHit hit = AvalonEditHelper.FindNext(current_editor_, text_to_find, backwards, options, -1);
      // A null hit means no occurrence; the status turns red. Any hit clears the message back to
      // blue.
      if (hit == null) {
        statusItemMain.Foreground = Brushes.Red;
        statusItemMain.Text = isEn ? "Cannot find the specified text." : "没有查找到结果";
      }
      else {
        statusItemMain.Foreground = Brushes.Blue;
        statusItemMain.Text = "";
      }
    }

    /// <summary>
    /// 替换
    /// </summary>
    void Replace()
    {
      string text_to_find = textBoxTextToFind.Text;
      string replace_text = textBoxReplaceWith.Text;
      bool backwards = checkBoxBackwards.IsChecked == true;

      FindOptions options = new FindOptions();
      options.IsCaseSensitive = checkBoxMatchCase.IsChecked == true;
      options.IsWholeWordOnly = checkBoxMatchWholeWordOnly.IsChecked == true;

      statusItemMain.Foreground = Brushes.Blue;
      statusItemMain.Text = "";

      // 在编辑窗口中查找
      MainTabItem tabItem = tab_list_.CurrentTab();
      if (tabItem != null && tabItem.text_editor != current_editor_) {
        current_editor_ = tabItem.text_editor;
        offset_ = Math.Max(0, current_editor_.CaretOffset);
      }

      // 替换
      bool isSameText = current_editor_.SelectionLength == text_to_find.Length;
      if (isSameText) {
        string selected_text = current_editor_.Document.GetText(current_editor_.SelectionStart,
                       current_editor_.SelectionLength);
        // The selection counts as a match only under the same case rule as the search. For
        // example, with "abc" searched and "ABC" selected, it is replaced when Match case is off
        // and skipped when it is on.
        StringComparison stringComparison = options.IsCaseSensitive
                       ? StringComparison.Ordinal
                       : StringComparison.OrdinalIgnoreCase;
        isSameText = text_to_find.Equals(selected_text, stringComparison);
      }
      // Only a selection that equals the search text is replaced. Otherwise the button just moves
      // to the next occurrence, so the first press selects a match and later presses replace it
      // and advance.
      if (isSameText) {
        current_editor_.Document.Replace(current_editor_.SelectionStart,
                                        current_editor_.SelectionLength,
                                        replace_text);
        AvalonEditHelper.MoveTo(current_editor_,
                                current_editor_.SelectionStart, replace_text.Length);
      }

      // 查找
      AvalonEditHelper.FindNext(current_editor_, text_to_find, backwards, options, -1);
    }

    /// <summary>
    /// 替换所有
    /// </summary>
    bool ReplaceAll()
    {
      bool isEn = config_.InterfaceLanguage == LanguageId.En;
      string text_to_find = textBoxTextToFind.Text;
      string replace_text = textBoxReplaceWith.Text;

      FindOptions options = new FindOptions();
      options.IsCaseSensitive = checkBoxMatchCase.IsChecked == true;
      options.IsWholeWordOnly = checkBoxMatchWholeWordOnly.IsChecked == true;

      if (string.IsNullOrEmpty(text_to_find)) {
        return false;
      }

      // 在编辑窗口中查找
      MainTabItem tabItem = tab_list_.CurrentTab();
      if (tabItem != null && tabItem.text_editor != current_editor_) {
        current_editor_ = tabItem.text_editor;
        offset_ = Math.Max(0, current_editor_.CaretOffset);
      }

      // The count is taken before any edit and bounds the loop below, so the loop performs at most
      // that many replacements.
      int count = AvalonEditHelper.FindCount(current_editor_, text_to_find, options);
      if (count <= 0) {
        statusItemMain.Foreground = Brushes.Red;
        statusItemMain.Text = isEn ? "Cannot find the specified text." : "没有查找到结果";
        return false;
      }
      statusItemMain.Foreground = Brushes.Blue;
      statusItemMain.Text = "";

      string msg = string.Format("Text to find: {0}\r\nOccurrences: {1}\r\nReplace with: {2}\r\n\r\nAre you sure to replace all?",
                                 text_to_find, count, replace_text);
      if (!isEn) {
        msg = string.Format("被替换的文本: {0}\r\n出现次数：{1}\r\n替换成：{2}\r\n\r\n确实要替换吗？",
                            text_to_find, count, replace_text);
      }
      // Any answer other than Yes cancels without changing the document.
      if (MessageBox.Show(msg, "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
        return false;
      }

      // BeginChange and EndChange group all the replacements into one undoable change.
      current_editor_.BeginChange();
      current_editor_.CaretOffset = 0;

      int start = 0;
      for (int i = 0; i < count; i++) {
        TextHit hit = AvalonEditHelper.FindNext(current_editor_, text_to_find, false, options, start);
        if (hit != null) {
          current_editor_.Document.Replace(hit.Start, hit.Length, replace_text);
          // The next search position moves past the inserted text so the replacement itself is not
          // matched again. For example, replacing "a" with "aa", a hit at 0 moves start to 2.
          start = hit.Start + replace_text.Length;
        }
      }

      current_editor_.EndChange();
      return true;
    }
  }
  // End of ReplaceWindow
}
