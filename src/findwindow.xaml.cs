/*
 * A find dialog over the current AvalonEdit editor of the main tab list. Find Next searches
 * through AvalonEditHelper and reports a miss in the status line, and Count shows how many matches
 * exist. Find All only sets a flag and closes, so its results are read afterwards through
 * IsFindingAll, TextToFind and FindOptions. Each search first copies the text box and check boxes
 * into text_to_find_ and options_. It then rebinds to the current tab's editor if the user has
 * switched tabs since the window opened. Labels switch between English and Chinese according to
 * the configured interface language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Effidit
{
	/// <summary>
	/// Interaction logic for FindWindow.xaml
	/// </summary>
	public partial class FindWindow : Window
	{
		private ConfigData config_;
		private MainTabList tab_list_;
		private ICSharpCode.AvalonEdit.TextEditor current_editor_;
		/// <summary>
		/// Caret offset supplied by the caller, refreshed together with current_editor_ when the
		/// active tab has changed.
		/// </summary>
		private int offset_;
		private string text_to_find_;
		public string TextToFind { get { return text_to_find_; } }
		private FindOptions options_ = new FindOptions();
		public FindOptions FindOptions { get { return options_; } }
		private bool is_finding_all_;
		public bool IsFindingAll { get { return is_finding_all_; } }
		private Brush default_foreground_; // 保存默认前景色


		public FindWindow(ConfigData config, MainTabList tab_list = null, ICSharpCode.AvalonEdit.TextEditor text_editor = null, int offset = 0, string text_to_find = "")
		{
			this.config_ = config;
			this.tab_list_ = tab_list;
			this.current_editor_ = text_editor; // 外部初始赋值，而不是在MainWindow中PreviewMouseLeftButtonDown时通过tab_list_.CurrentTab().text_editor获得。因为此时editor访问鼠标左键操作，导致插入点被移动。
			this.offset_ = offset; // 外部初始赋值，而不是在MainWindow中PreviewMouseLeftButtonDown时通过CaretOffset属性获得。这是因为CaretOffset会因为点击鼠标而移动。
			// A null initial text becomes empty, so the text box and TextToFind start from a
			// string.
			this.text_to_find_ = string.IsNullOrEmpty(text_to_find) ? "" : text_to_find;

			InitializeComponent();

			// Captured after InitializeComponent so that a successful search can restore the
			// status line after red or blue messages.
			default_foreground_ = statusItemMain.Foreground; // 保存默认前景色

			// 设定控件文本的内容
			bool is_en = config_.InterfaceLanguage == LanguageId.En;
			textBlockHead.Text = is_en ? "Find what:" : "查找文本：";
			buttonFindNext.Content = is_en ? "Find Next" : "查找";
			buttonFindAll.Content = is_en ? "Find _All" : "查找所有 (_A)";
			buttonCount.Content = is_en ? "_Count" : "出现次数 (_C)";
			buttonClose.Content = is_en ? "Close" : "关闭";
			checkBoxMatchCase.Content = is_en ? "Match case" : "大小写相关";
			checkBoxMatchWholeWordOnly.Content = is_en ? "Match whole word only" : "匹配整个单词";
			checkBoxBackwards.Content = is_en ? "Find backwards" : "向前查找";

			this.textBoxTextToFind.Text = this.text_to_find_; // 初始文本
			this.textBoxTextToFind.SelectAll(); // 便于直接点击查找进行另一次的查找
			this.textBoxTextToFind.Focus(); // 便于直接查找
			// Handlers are attached after the initial text is set, so that assignment fires none
			// of them; SetControlState is therefore called once by hand below.
			this.textBoxTextToFind.TextChanged += new TextChangedEventHandler(TextBoxTextToFind_TextChanged);
			this.checkBoxBackwards.Checked += CheckBoxBackwards_StateChanged;
			this.checkBoxBackwards.Unchecked += CheckBoxBackwards_StateChanged;
			this.buttonFindNext.Click += new RoutedEventHandler(ButtonFindNext_Click);
			this.buttonFindAll.Click += new RoutedEventHandler(ButtonFindAll_Click);
			this.buttonCount.Click += new RoutedEventHandler(ButtonCount_Click);
			this.buttonClose.Click += new RoutedEventHandler(ButtonClose_Click);
			SetControlState();
		}


		private void TextBoxTextToFind_TextChanged(object sender, TextChangedEventArgs ev)
		{
			SetControlState();
		}

		
		private void SetControlState()
		{
			// Find Next and Count are enabled only while there is text to search for.
			bool is_text_non_empty = !string.IsNullOrEmpty(this.textBoxTextToFind.Text);
			this.buttonFindNext.IsEnabled = is_text_non_empty;
			this.buttonFindAll.IsEnabled = false;
			this.buttonCount.IsEnabled = is_text_non_empty;
		}


		// A CommandBinding's event mean this window should"always" accept command
		private void CommandBinding_CanExecute_Always(object sender, CanExecuteRoutedEventArgs ev)
		{
			ev.CanExecute = true;
		}


		// close command
		private void CommandBinding_CloseWindow_Executed(object sender, ExecutedRoutedEventArgs ev)
		{
			Close();
		}


		private void CheckBoxBackwards_StateChanged(object sender, RoutedEventArgs ev)
		{
			bool is_en = config_.InterfaceLanguage == LanguageId.En;
			// Only the button label changes here; the search direction is read from the check box
			// at each search.
			bool is_backwards = checkBoxBackwards.IsChecked.Value;
			if(is_en)
			{
				this.buttonFindNext.Content = is_backwards ? "Find Previous" : "Find Next";
			}
			else
			{
				this.buttonFindNext.Content = is_backwards ? "向前查找" : "查找";
			}
		}


		// 找到后马上回车，而不是关闭窗体，避免不停地打开和关闭
		private void TextBox_OnKeyDown(object sender, KeyEventArgs ev)
		{
			// Enter runs another search without closing the window, so repeated presses step
			// through the matches.
			if(ev.Key == Key.Return)
			{
				FindNext();
			}
		}


		private void ButtonFindNext_Click(object sender, RoutedEventArgs e)
		{
			FindNext();
		}


		private void ButtonFindAll_Click(object sender, RoutedEventArgs e)
		{
			// Setting the flag is the only work done here; it tells whoever reads IsFindingAll
			// that this button closed the dialog.
			is_finding_all_ = true;
			this.Close();
		}


		private void ButtonCount_Click(object sender, RoutedEventArgs ev)
		{
			int count = this.CalculateCount();
			this.statusItemMain.Foreground = Brushes.Blue;
			// Example: a count of 1 shows "1 match", while 0 or 2 show "0 matches" and "2
			// matches".
			this.statusItemMain.Text = string.Format("{0} {1}", count, count > 1 ? "matches" : "match");
		}


		private void ButtonClose_Click(object sender, RoutedEventArgs ev)
		{
			Close();
		}


		// 统计出现次数
		private int CalculateCount()
		{
			string text_to_find = this.textBoxTextToFind.Text;
			// Stored even when empty, so TextToFind and the options reflect the last attempted
			// search.
			this.text_to_find_ = text_to_find;
			options_.IsCaseSensitive = this.checkBoxMatchCase.IsChecked.Value;
			options_.IsWholeWordOnly = this.checkBoxMatchWholeWordOnly.IsChecked.Value;

			if(string.IsNullOrEmpty(text_to_find))
			{
				return 0;
			}

			MainTabItem tab_item = tab_list_.CurrentTab();
			// 判断此编辑窗口是否在初始化本窗口后被改变了。如果有这个情况，则重置为当前窗口。
			if(tab_item != null && tab_item.text_editor != current_editor_)
			{
				current_editor_ = tab_item.text_editor;
				// The caret offset is clamped so it is never negative.
				offset_ = Math.Max(0, current_editor_.CaretOffset);
			}
			return AvalonEditHelper.FindCount(this.current_editor_, text_to_find, options_);
		}


		private void FindNext()
		{
			bool is_en = config_.Preferences.interface_lang == LanguageId.En;
			string text_to_find = this.textBoxTextToFind.Text;
			bool is_backwards = this.checkBoxBackwards.IsChecked.Value;
			bool is_whole_word = this.checkBoxMatchWholeWordOnly.IsChecked.Value;
			bool is_case_sensitive = checkBoxMatchCase.IsChecked.Value;
			this.text_to_find_ = text_to_find;
			options_.IsCaseSensitive = is_case_sensitive;
			options_.IsWholeWordOnly = is_whole_word;

			MainTabItem tab_item = tab_list_.CurrentTab();
			// 判断此编辑窗口是否在初始化本窗口后被改变了。如果有这个情况，则重置为当前窗口。
			if(tab_item != null && tab_item.text_editor != current_editor_)
			{
				current_editor_ = tab_item.text_editor;
				offset_ = Math.Max(0, current_editor_.CaretOffset);
			}

			// A null result means no match; any hit only clears the status line here.
			TextHit found_text = AvalonEditHelper.FindNext(this.current_editor_, text_to_find, is_backwards, options_, -1);
			if(found_text == null)
			{
				this.statusItemMain.Foreground = Brushes.Red;
				this.statusItemMain.Text = is_en ? "Cannot find the specified text." : "找不到对应的文本";
			}
			else
			{
				// The saved default brush replaces any red or blue colour left by an earlier
				// message.
				this.statusItemMain.Foreground = default_foreground_;
				this.statusItemMain.Text = "";
			}
		}
	}
}
