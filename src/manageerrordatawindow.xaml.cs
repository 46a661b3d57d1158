/*
 * A WPF window with two tabs: one for sentences whose reported errors were ignored, and one for a
 * user word dictionary. Each tab searches its table with the trimmed text of its filter box,
 * clears its list view, refills it with numbered rows and updates a count label. Deleting asks for
 * confirmation, removes the chosen keys from the table and then runs the query again. The word tab
 * keeps its sort state in last_clicked_header_ and last_direction_. It maps header text, minus any
 * arrow suffix, to a column index through word_dict_col_name_map_. Selecting an ignored sentence
 * shows it as HTML with the ignored spans marked, followed by one explanation per error.
 */
using System;
using System.Text;
using System.Windows;
using System.Web;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.Caching;
using System.ComponentModel;
using Effidit.Settings;
using Effidit.UI;
using Effidit.Self.Data;
using Effidit.Self;

namespace Effidit
{
	class TextRecordTabInfoItem
	{
		public int Order { get; set; }
		public string Text { get; set; }
		public string Remarks { get; set; }
		public string Tags { get; set; }
		public string Time { get; set; }
		public TextRecord Record { get; set; }
	}

	public partial class ManageErrorDataWindow : Window
	{
		ConfigData config_ = null;
		ColorTheme color_theme_ = null;
		ErrorIgnoreTable error_ignore_table_ = null;
		ManagedWordTable word_table_ = null;
		/// <summary>
		/// Holds the latest word search result. SetListView_WordDict must assign it before
		/// SortWords sorts it in place or RefreshListView_WordDict reads it.
		/// </summary>
		List<ManagedWord> word_list_ = null;
		PageContentBuilder page_builder_ = new PageContentBuilder();

		/// <summary>
		/// The header of the current sort column, together with last_direction_. A null or unmapped
		/// header makes SortWords and SetControlStates_WordDict fall back to time, descending.
		/// </summary>
		private GridViewColumnHeader last_clicked_header_ = null;
		private ListSortDirection last_direction_ = ListSortDirection.Descending;
		/// <summary>
		/// Maps header labels in either language to a column index: 1 is the word column and 2 is
		/// the time column.
		/// </summary>
		private Dictionary<string, int> word_dict_col_name_map_ = new Dictionary<string, int>();

		public ManageErrorDataWindow(ConfigData config, ColorTheme color_theme, ErrorIgnoreTable error_ignore_table,
									ManagedWordTable word_table)
		{
			this.config_ = config;
			this.color_theme_ = color_theme;
			this.error_ignore_table_ = error_ignore_table;
			this.word_table_ = word_table;
			InitializeComponent();
			// Runs after InitializeComponent, because WordDict_Time exists only then. If its
			// Header is not a GridViewColumnHeader, this is null and the time-descending fallback
			// applies.
			last_clicked_header_ = this.WordDict_Time.Header as GridViewColumnHeader;
			// Must be filled before SetListView_WordDict below, since sorting and header labelling
			// look column names up in this map.
			InitWordDictColumnNameMap(word_dict_col_name_map_);
			page_builder_.Initialize(config_, color_theme_);
			color_theme_.GetBrushTable(InterfaceTheme.Light);
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			SolidColorBrush dark_blue = new SolidColorBrush(Colors.DarkBlue);
			this.addWordButton.Foreground = dark_blue;
			this.searchButton.Foreground = dark_blue;
			this.searchWordButton.Foreground = dark_blue;
			this.Title = is_en ? "Manage My Error Correction Data" : "管理我的纠错数据";
			this.ignoredErrorsTab.Header = is_en ? "Ignored errors" : "错误忽略信息";
			this.wordDictTab.Header = is_en ? "Word dictionary" : "自定义词库";
			this.textBlockFilter1.Text = is_en ? "Keywords for filtering: " : "过滤条件: ";
			this.textBlockFilter2.Text = is_en ? "Keywords for filtering: " : "过滤条件: ";
			this.searchButton.ToolTip = is_en ? "Filter results by the keywords" : "按照关键词过滤结果";
			this.deleteButton.ToolTip = is_en ? "Delete the selected items" : "删除所选中的条目";
			this.searchWordButton.ToolTip = is_en ? "Filter results by the keywords" : "按照关键词过滤结果";
			this.addWordButton.ToolTip = is_en ? "Add new words" : "添加新词";
			this.deleteWordButton.ToolTip = is_en ? "Delete the selected word(s)" : "删除所选中的词";
			this.mainTabControl.FontSize = 13;
			this.keywordTextBox.FontSize = 14;
			this.textBlockStat1.FontSize = 14;
			this.ignoredErrorsListView.FontSize = 14;
			this.wordTextBox.FontSize = 14;
			this.textBlockStat2.FontSize = 14;
			this.wordDictListView.FontSize = 14;
			this.ignoredErrorsListView.SelectionChanged += new SelectionChangedEventHandler(IgnoredErrorsListView_SelectionChanged);
			this.ignoredErrorsListView.MouseDoubleClick += new MouseButtonEventHandler(IgnoredErrorsListView_MouseDoubleClick);
			this.keywordTextBox.PreviewKeyDown += this.KeywordTextBox_PreviewKeyDown;
			this.searchButton.Click += this.SearchButton_Click;
			this.deleteButton.Click += this.DeleteButton_Click;
			this.wordTextBox.PreviewKeyDown += this.WordTextBox_PreviewKeyDown;
			this.searchWordButton.Click += this.SearchWordButton_Click;
			this.addWordButton.Click += this.AddWordButton_Click;
			this.deleteWordButton.Click += this.DeleteWordButton_Click;
			// Both tabs are filled once here; each later search, add or delete calls the same
			// methods again to rebuild them.
			SetListView_IgnoredErrors(ignoredErrorsListView, textBlockStat1);
			SetListView_WordDict(wordDictListView, textBlockStat2);
		}

		private void SearchButton_Click(object sender, RoutedEventArgs ev)
		{
			SetListView_IgnoredErrors(ignoredErrorsListView, textBlockStat1);
		}

		private void SearchWordButton_Click(object sender, RoutedEventArgs ev)
		{
			SetListView_WordDict(wordDictListView, textBlockStat2);
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs ev)
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			System.Collections.IList selected_items = this.ignoredErrorsListView.SelectedItems;
			// A null or empty selection returns before any prompt is shown.
			int selected_count = selected_items == null ? 0 : selected_items.Count;
			if (selected_count <= 0)
				return;
			string message = BuildConfirmationMessageForDeletion(selected_count, is_en);
			MessageBoxResult result = MessageBox.Show(message, "Confirm", MessageBoxButton.YesNo);
			if (result != MessageBoxResult.Yes)
				return;
			// Rows are deleted by StringUtil.TextKey of the sentence text, not by list position.
			// Items that are not SentenceTabInfoItem are skipped.
			List<ulong> keys = new List<ulong>();
			foreach (object item in selected_items)
			{
				SentenceTabInfoItem info = item as SentenceTabInfoItem;
				if (info == null)
					continue;
				ulong k = StringUtil.TextKey(info.Text);
				keys.Add(k);
			}
			this.error_ignore_table_.Delete(keys);
			// The rebuild re-runs the current filter and selects the first remaining row.
			SetListView_IgnoredErrors(ignoredErrorsListView, textBlockStat1);
		}

		private void AddWordButton_Click(object sender, RoutedEventArgs ev)
		{
			AddWordsWindow dlg = new AddWordsWindow(config_);
			dlg.Owner = this;
			dlg.ShowDialog();
			// Add receives dlg.WordList whatever ShowDialog returned. The re-query then shows the
			// words under the current filter and sort.
			word_table_.Add(dlg.WordList);
			SetListView_WordDict(wordDictListView, textBlockStat2);
		}

		private void DeleteWordButton_Click(object sender, RoutedEventArgs ev)
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			System.Collections.IList selected_items = this.wordDictListView.SelectedItems;
			int selected_count = selected_items == null ? 0 : selected_items.Count;
			if (selected_count <= 0)
				return;
			string message = BuildConfirmationMessageForDeletion(selected_count, is_en);
			MessageBoxResult result = MessageBox.Show(message, "Confirm", MessageBoxButton.YesNo);
			if (result != MessageBoxResult.Yes)
				return;
			List<string> keys = new List<string>();
			foreach (object item in selected_items)
			{
				WordTabInfoItem info = item as WordTabInfoItem;
				if (info == null)
					continue;
				// Dictionary entries are deleted by their word string.
				keys.Add(info.Text);
			}
			this.word_table_.Delete(keys);
			SetListView_WordDict(wordDictListView, textBlockStat2);
		}

		private void KeywordTextBox_PreviewKeyDown(object sender, KeyEventArgs ev)
		{
			// Return in a filter box runs the same query as that tab's button.
			if (ev.Key == Key.Return)
				SearchButton_Click(this.searchButton, null);
		}

		private void WordTextBox_PreviewKeyDown(object sender, KeyEventArgs ev)
		{
			if (ev.Key == Key.Return)
				SearchWordButton_Click(this.searchButton, null);
		}

		/// <summary>
		/// Sorts matches with SentenceIgnoredErrorTimeComparer and shows "n/total" only when the
		/// filter narrowed the set, e.g. 3 of 10 gives "Result count: 3/10". Setting SelectedIndex
		/// to 0 on the cleared list raises SelectionChanged, which renders the first sentence.
		/// </summary>
		public void SetListView_IgnoredErrors(ListView list_view, TextBlock stat_text_block)
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			string key = this.keywordTextBox.Text.Trim();
			int total = error_ignore_table_.Size();
			List<SentenceIgnoredError> sentence_list = error_ignore_table_.Search(key);
			sentence_list.Sort(new SentenceIgnoredErrorTimeComparer());
			string suffix = is_en ? "Result count: " : "结果数量: ";
			if (sentence_list.Count < total)
				stat_text_block.Text = string.Format("{0}{1}/{2}", suffix, sentence_list.Count, total);
			else
				stat_text_block.Text = string.Format("{0}{1}", suffix, sentence_list.Count);
			list_view.Items.Clear();
			int order = 0;
			foreach (SentenceIgnoredError sentence in sentence_list)
			{
				++order;
				SentenceTabInfoItem info = new SentenceTabInfoItem();
				info.Order = order;
				info.Text = sentence.str;
				info.Time = sentence.time.ToString("yyyy/MM/dd HH:mm");
				info.Sentence = sentence;
				list_view.Items.Add(info);
			}
			if (sentence_list.Count > 0)
				list_view.SelectedIndex = 0;
			SetControlStates();
		}

		/// <summary>
		/// Sorts word_list_ in place by the remembered column: index 1 uses the string comparers
		/// and 2 the time comparers, ascending or descending by last_direction_. An unmapped header
		/// forces column 2 and resets last_direction_ to descending, so the next header click
		/// toggles from there.
		/// </summary>
		private void SortWords()
		{
			int col_index = GetWordDictColumnIndex(last_clicked_header_);
			if (col_index < 0)
			{
				col_index = 2;
				last_direction_ = ListSortDirection.Descending;
			}
			if (col_index == 1)
			{
				if (last_direction_ == ListSortDirection.Ascending)
					word_list_.Sort(new ManagedWord_LessStr());
				else
					word_list_.Sort(new ManagedWord_GreaterStr());
			}
			else if (col_index == 2)
			{
				if (last_direction_ == ListSortDirection.Ascending)
					word_list_.Sort(new ManagedWord_LessTime());
				else
					word_list_.Sort(new ManagedWord_GreaterTime());
			}
		}

		public void SetListView_WordDict(ListView list_view, TextBlock stat_text_block)
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			string key = this.wordTextBox.Text.Trim();
			int total = word_table_.Size();
			word_list_ = word_table_.Search(key);
			SortWords();
			// With 50 words in total and 50 matches, the label reads "Word count: 50". With 7
			// matches it reads "Result count: 7/50".
			if (word_list_.Count < total)
			{
				string prefix = is_en ? "Result count: " : "结果数量: ";
				stat_text_block.Text = string.Format("{0}{1}/{2}", prefix, word_list_.Count, total);
			}
			else
			{
				string prefix = is_en ? "Word count: " : "词库大小: ";
				stat_text_block.Text = string.Format("{0}{1}", prefix, word_list_.Count);
			}
			RefreshListView_WordDict(list_view);
		}

		/// <summary>
		/// Does not sort or search. Order numbers the rows from 1 in word_list_'s current order, so
		/// they change after each re-sort.
		/// </summary>
		public void RefreshListView_WordDict(ListView list_view)
		{
			list_view.Items.Clear();
			int order = 0;
			foreach (ManagedWord word in word_list_)
			{
				++order;
				WordTabInfoItem info = new WordTabInfoItem();
				info.Order = order;
				info.Text = word.str;
				info.Time = word.time.ToString("yyyy/MM/dd HH:mm");
				list_view.Items.Add(info);
			}
			if (word_list_.Count > 0)
				list_view.SelectedIndex = 0;
			SetControlStates_WordDict();
		}

		private void SetControlStates()
		{
		}

		/// <summary>
		/// Relabels the column headers in the interface language and puts ↑ or ↓ after the sort
		/// column's label, e.g. "Time ↓". GetWordDictColumnIndex strips that suffix when reading
		/// the label back.
		/// </summary>
		private void SetControlStates_WordDict()
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);

			int col_index = GetWordDictColumnIndex(last_clicked_header_);
			if (col_index < 0)
			{
				col_index = 2;
				last_direction_ = ListSortDirection.Descending;
			}
			this.WordDict_Order.Header = is_en ? "Order" : "序号";
			string symbol = (last_direction_ == ListSortDirection.Ascending) ? "↑" : "↓";
			{
				string suffix = is_en ? "Word" : "词语";
				this.WordDict_Word.Header = (col_index == 1) ? string.Format("{0} {1}", suffix, symbol) : suffix;
			}
			{
				string suffix = is_en ? "Time" : "时间";
				this.WordDict_Time.Header = (col_index == 2) ? string.Format("{0} {1}", suffix, symbol) : suffix;
			}
		}

		/// <summary>
		/// Keeps the text before the first space, so "Time ↓" becomes "Time", which maps to 2.
		/// "Order" is not in the map and gives -1. A space at position 0 is not stripped, because
		/// index must be greater than 0.
		/// </summary>
		public int GetWordDictColumnIndex(GridViewColumnHeader header)
		{
			string col_name = ((header == null || header.Content == null) ? "" : header.Content as string);
			int index = col_name.IndexOf(' ');
			if (index > 0)
				col_name = col_name.Substring(0, index);
			int col_index = -1;
			if (!word_dict_col_name_map_.TryGetValue(col_name, out col_index))
				return -1;
			return col_index;
		}

		private void IgnoredErrorsListView_SelectionChanged(object sender, SelectionChangedEventArgs ev)
		{
			bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
			SentenceTabInfoItem info = this.ignoredErrorsListView.SelectedItem as SentenceTabInfoItem;
			if (info == null)
				return;
			// Copies the list so that sorting by offset leaves the sentence's own error_list order
			// untouched.
			List<ErrorIgnoreItem> error_list = new List<ErrorIgnoreItem>();
			foreach (ErrorIgnoreItem item in info.Sentence.error_list)
				error_list.Add(item);
			error_list.Sort(new ErrorIgnoreItem_LessOffset());
			StringBuilder html = new StringBuilder();
			{
				string sentence = info.Sentence.str;
				int html_offset = 0;
				// Text between spans is HTML-encoded and each span is wrapped in bold-underline.
				// For "abcdef" with spans (1,2) and (4,1), the result is
				// "a<b><u>bc</u></b>d<b><u>e</u></b>f". A span starting before the previous one
				// ends emits no gap text, so its characters appear again.
				foreach (ErrorIgnoreItem item in error_list)
				{
					if (item.offset > html_offset)
					{
						string former = sentence.Substring(html_offset, item.offset - html_offset);
						html.Append(HttpUtility.HtmlEncode(former));
					}
					string mid = sentence.Substring(item.offset, item.len);
					html.AppendFormat("<b><u>{0}</u></b>", HttpUtility.HtmlEncode(mid));
					html_offset = item.offset + item.len;
				}
				// Appends whatever follows the last span.
				if (sentence.Length > html_offset)
				{
					string remain = sentence.Substring(html_offset);
					html.Append(HttpUtility.HtmlEncode(remain));
				}
			}
			foreach (ErrorIgnoreItem item in error_list)
			{
				// Each error's explanation from ErrorCorrection.BuildErrorHtmlString goes on its
				// own line, indented by four non-breaking spaces.
				string explanation = ErrorCorrection.BuildErrorHtmlString(info.Sentence.str, item, is_en);
				html.Append("<br>&nbsp;&nbsp;&nbsp;&nbsp;");
				html.Append(explanation);
			}
			// Always rendered with the light theme, matching the brush table requested in the
			// constructor.
			page_builder_.DisplaySimpleText(this.sentencePage, html.ToString(), InterfaceTheme.Light);
			SetControlStates();
		}

		private void IgnoredErrorsListView_MouseDoubleClick(object sender, MouseButtonEventArgs ev)
		{
		}

		private void ListView_ColumnHeaderClicked(object sender, RoutedEventArgs ev)
		{
			GridViewColumnHeader header = ev.OriginalSource as GridViewColumnHeader;
			// Padding headers (the empty area to the right of the last column) are ignored.
			if (header == null || header.Role == GridViewColumnHeaderRole.Padding)
				return;
			int col_index = GetWordDictColumnIndex(header);
			// Only the word (1) and time (2) columns sort. Order and unmapped headers return here.
			if (col_index <= 0 || col_index >= 3)
				return;
			ListSortDirection direction = ListSortDirection.Ascending;
			// Clicking the same header again flips the direction; a newly clicked header starts
			// ascending.
			if (header == last_clicked_header_)
				direction = (last_direction_ == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
			string col_ctrl_name = null;
			Binding binding = header.Column.DisplayMemberBinding as Binding;
			col_ctrl_name = binding?.Path.Path;
			if (col_ctrl_name == null)
				col_ctrl_name = header.Column.Header as string;
			// Clears the template of the previously active header before this header becomes the
			// active one.
			if (last_clicked_header_ != null && last_clicked_header_ != header)
				last_clicked_header_.Column.HeaderTemplate = null;
			last_clicked_header_ = header;
			last_direction_ = direction;
			SortWords();
			// Refreshes without re-querying, so the filtered set stays the same, while row numbers
			// and header arrows follow the new order.
			RefreshListView_WordDict(wordDictListView);
		}

		private void InitWordDictColumnNameMap(Dictionary<string, int> name_map)
		{
			name_map.Add("Word", 1);
			name_map.Add("Time", 2);
			name_map.Add("词语", 1);
			name_map.Add("时间", 2);
		}

		private string BuildConfirmationMessageForDeletion(int selected_count, bool is_en)
		{
			// Defaults to the Chinese singular text. English replaces it when is_en is set, and a
			// count above 1 puts the number in, e.g. 3 gives "Are you sure to delete the selected
			// 3 items?".
			string message = string.Format("确实要删除所选中的条目吗？");
			if (selected_count > 1)
			{
				if (is_en)
					message = string.Format("Are you sure to delete the selected {0} items?", selected_count);
				else
					message = string.Format("确实要删除所选中的{0}个条目吗？", selected_count);
			}
			else
			{
				if (is_en)
					message = string.Format("Are you sure to delete the selected item?");
			}
			return message;
		}
	}
}
