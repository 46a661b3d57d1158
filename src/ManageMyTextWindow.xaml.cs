/*
 * Drives a window for browsing, filtering, sorting, adding, editing and deleting the records of a
 * TextCollection. Each change to the collection or the query goes through SetMainListView, which
 * fetches the matching records, sorts them by the remembered column and direction, and updates the
 * count label. It then calls RefreshListView to rebuild the rows, select the first one and let
 * SetControlStates rewrite the column headers. The sort column is remembered as a header object
 * whose text is mapped back to an index, so the headers must keep the "name arrow" form that
 * GetWordDictColumnIndex parses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Effidit
{

/// <summary>
/// This is the "Manage My Texts" window, which manages a user's collection of text records.
/// </summary>
public partial class ManageMyTextWindow : Window
{
    public ManageMyTextWindow(ConfigData config, ColorTheme color_theme, TextCollection text_collection)
    {
        config_ = config;
        color_theme_ = color_theme;
        text_collection_ = text_collection;

        InitializeComponent();

        // Time is the initial sort column; if its header text is not yet a mapped name, the sort
        // code falls back to Time descending anyway.
        last_clicked_header_ = WordDict_Time.Header as GridViewColumnHeader;
        InitTextBlockColumnNameMap(word_dict_col_name_map_);

        page_builder_.Initialize(config_, color_theme_);
        // Init text-based menu color
        color_theme_.GetBrushTable(InterfaceTheme.Light);

        bool is_en = (config_.Preferences.interface_lang == LanguageId.En);

        var theme_color = new SolidColorBrush(Color.FromRgb(0x65,0x63,0xff));
        Title = is_en ? "Manage My Text Collection" : "管理我的素材";

        textBlockFilter.Text = is_en ? "Keywords for filtering: " : "过滤条件: ";
        searchButton.ToolTip = is_en ? "Filter results by the keywords" : "按照关键词过滤结果";
        deleteButton.ToolTip = is_en ? "Delete the selected sentences" : "删除所选中的句子";
        addButton.ToolTip = is_en ? "Add new sentences" : "添加新句子";
        searchButton.Foreground = theme_color;
        addButton.Foreground = theme_color;

        // Used here only to count the examples for the import button's visibility and tooltip; the
        // import handler loads its own list.
        example_sentences_ = TextCollection.ExampleSentences_Zh();

        queryTextBox.FontSize = 14;
        statTextBlock.FontSize = 14;
        mainListView.FontSize = 14;

        mainListView.SelectionChanged += MainListView_SelectionChanged;
        mainListView.MouseDoubleClick += MainListView_MouseDoubleClick;

        queryTextBox.PreviewKeyDown += QueryTextBox_PreviewKeyDown;
        searchButton.Click += SearchButton_Click;
        addButton.Click += AddButton_Click;
        importExamplesButton.Click += ImportExamplesButton_Click;
        deleteButton.Click += DeleteButton_Click;

        SetMainListView();
        // With an empty collection no row gets selected, so SelectionChanged never fires; calling
        // it directly shows the hint about the '+' button.
        if (text_collection_.Size() <= 0)
        {
            MainListView_SelectionChanged(null, null);
        }

        SetControlStates();
    }

    private void ImportExamplesButton_Click(object sender, RoutedEventArgs ev)
    {
        // The button is shown only while the collection is empty, as decided in SetControlStates.
        List<TextRecord> sentences = TextCollection.ExampleSentences_Zh();
        text_collection_.Add(sentences);
        SetMainListView();
    }

    private void SearchButton_Click(object sender, RoutedEventArgs ev)
    {
        SetMainListView();
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs ev)
    {
        bool is_en = (config_.Preferences.interface_lang == LanguageId.En);

        // The selection is read before SetMainListView rebuilds the rows, which discards it.
        var sel = mainListView.SelectedItems;
        int selected_count = (sel == null ? 0 : sel.Count);
        if (selected_count <= 0)
            return; // NOP

        string msg = BuildConfirmationMessageForDeletion(selected_count, is_en);
        if (MessageBoxResult.Yes != MessageBox.Show(msg, "Confirm", MessageBoxButton.YesNo))
            return; // NOP
        
        List<ulong> item_keys = new List<ulong>();
        foreach (var item in sel)
        {
            var x = item as TextRecordTabInfoItem;
            if (x == null) continue;
            // Records are deleted by a key computed from the row's displayed text; rows of any
            // other type are skipped.
            item_keys.Add(StringUtil.TextKey(x.Text));
        }
        text_collection_.Delete(item_keys);
        SetMainListView();
    }

    private void AddButton_Click(object sender, RoutedEventArgs ev)
    {
        AddTextRecordWindow win = new AddTextRecordWindow(config_, null);
        win.Owner = this;
        win.ShowDialog();

        var rec = win.TextRecord;
        if (win.IsOK && rec != null && !string.IsNullOrEmpty(rec.str))
        {
            // In batch mode each line of the entered text becomes its own record, copying the
            // other fields from the dialog's record. TrimEnd strips the '\r' of CRLF line ends and
            // trailing spaces, and blank lines are skipped, so "a\r\n\r\nb" adds "a" and "b".
            if (win.BatchMode)
            {
                TextRecord rec2 = new TextRecord();
                rec2.Set(win.TextRecord);

                var strs = win.TextRecord.str.Split(new char[] {'\n'});
                foreach (var str in strs)
                {
                    rec2.str = str.TrimEnd();
                    if (!string.IsNullOrEmpty(rec2.str))
                        text_collection_.Add(rec2);
                }
            }
            else
            {
                text_collection_.Add(win.TextRecord);
            }
            SetMainListView();
        }
    }

    private void MainListView_MouseDoubleClick(object sender, MouseButtonEventArgs ev)
    {
        var sel = mainListView.SelectedItem as TextRecordTabInfoItem;
        if (sel == null)
            return;

        // The key is taken from the text before the dialog runs, so Update can find the stored
        // record even if the edit changes its text.
        ulong text_key = TextCollection.ComputeKey(sel.Record.str);
        AddTextRecordWindow win = new AddTextRecordWindow(config_, sel.Record);
        win.Owner = this;
        win.ShowDialog();

        var rec = win.TextRecord;
        // The update is skipped when the dialog returns a record equal to the original ignoring
        // the time, which the dialog always renews.
        if (win.IsOK && rec != null && !string.IsNullOrEmpty(rec.str)
            && !sel.Record.IsEqualTo(win.TextRecord, include_time: false))
        {
            text_collection_.Update(text_key, win.TextRecord);
            SetMainListView();
        }
    }

    private void QueryTextBox_PreviewKeyDown(object sender, KeyEventArgs ev)
    {
        if (ev.Key == Key.Return)
        {
            // Enter runs the same filter as the search button; that handler ignores its event
            // arguments, so null is passed.
            SearchButton_Click(this.searchButton, null);
        }
    }

    public void SetMainListView()
    {
        bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
        var stat_label = this.statTextBlock;

        string query = queryTextBox.Text.Trim();
        int corpus_size = text_collection_.Size();

        // Find returns the records matching the trimmed query, and SortTextRecords then reorders
        // this list in place.
        sentence_list_ = text_collection_.Find(query);

        SortTextRecords();

        // A shorter result means the query filtered records out, so the label shows matches over
        // total: 3 matches out of 10 gives "Result count: 3/10". Otherwise only the total is
        // shown.
        if (sentence_list_.Count < corpus_size)
        {
            string prefix = is_en ? "Result count: " : "结果数量: ";
            stat_label.Text = string.Format("{0}{1}/{2}", prefix, sentence_list_.Count, corpus_size);
        }
        else
        {
            string prefix = is_en ? "Sentence count: " : "素材库大小: ";
            stat_label.Text = string.Format("{0}{1}", prefix, sentence_list_.Count);
        }

        RefreshListView();
    }

    private void SortTextRecords()
    {
        // A missing or unrecognized header falls back to Time descending and also resets the
        // remembered direction.
        int col_index = GetWordDictColumnIndex(last_clicked_header_);
        if (col_index < 0)
        {
            col_index = 4; // "Time" column
            last_direction_ = ListSortDirection.Descending;
        }

        // Sort the word list
        if (last_direction_ == ListSortDirection.Ascending)
        {
            // Only one of the two switches runs; an index without a case leaves the list in the
            // order Find returned.
            switch (col_index)
            {
            case 1: // "Sentence" column
                sentence_list_.Sort(new TextRecord_LessStr());
                break;
            case 2: // "Remarks" column
                sentence_list_.Sort(new TextRecord_LessRemarks());
                break;
            case 3: // "Tags" column
                sentence_list_.Sort(new TextRecord_LessTags());
                break;
            case 4: // "Time" column
                sentence_list_.Sort(new TextRecord_LessTime());
                break;
            }
        }

        if (last_direction_ == ListSortDirection.Descending)
        {
            switch (col_index)
            {
            case 1: // "Sentence" column
                sentence_list_.Sort(new TextRecord_GreaterStr());
                break;
            case 2: // "Remarks" column
                sentence_list_.Sort(new TextRecord_GreaterRemarks());
                break;
            case 3: // "Tags" column
                sentence_list_.Sort(new TextRecord_GreaterTags());
                break;
            case 4: // "Time" column
                sentence_list_.Sort(new TextRecord_GreaterTime());
                break;
            }
        }
    }

    public void RefreshListView()
    {
        var listview = this.mainListView;
        listview.Items.Clear();

        int order = 0;

        // Selection changes raised while rows are added are ignored. The preview is updated once,
        // by the selection set after the handler is re-enabled.
        this.handle_list_events_ = false;
        foreach (var item in sentence_list_)
        {
            // Rows are numbered 1, 2, 3 after sorting, so Order shows the display position, not
            // the storage order.
            order++;
            listview.Items.Add(new TextRecordTabInfoItem 
            {
                 Order = order,
                 Text = item.str,
                 Remarks = item.remarks,
                 Tags = item.tags,
                 Time = item.time.ToString("yyyy/MM/dd HH:mm"),
                 Record = item,
            });
        }
        this.handle_list_events_ = true;

        if (sentence_list_.Count > 0)
        {
            listview.SelectedIndex = 0; // Select the first record in the list view
        }

        SetControlStates();
    }

    private void SetControlStates()
    {
        bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
        bool is_pure_en = config_.Preferences.IsPureEnglish();

        int col_index = GetWordDictColumnIndex(last_clicked_header_);
        if (col_index < 0)
        {
            col_index = 4; // "Time" column
            last_direction_ = ListSortDirection.Descending;
        }

        WordDict_Order.Header = (is_en ? "Order" : "序号");
        // Only the sorted column's header gets the arrow, so Remarks ascending reads "Remarks ↑";
        // GetWordDictColumnIndex strips the arrow again at the space.
        string arrow = (last_direction_ == ListSortDirection.Ascending ? "↑" : "↓");
        string prefix ;

        prefix = is_en ? "Text" : "文本";
        WordDict_Text.Header = (col_index == 1 ? string.Format("{0} {1}", prefix, arrow) : prefix);

        prefix = is_en ? "Remarks" : "备注";
        WordDict_Remarks.Header = (col_index == 2 ? string.Format("{0} {1}", prefix, arrow) : prefix);

        prefix = is_en ? "Tags" : "Tag标签";
        WordDict_Tags.Header = (col_index == 3 ? string.Format("{0} {1}", prefix, arrow) : prefix);

        prefix = is_en ? "Time" : "时间";
        WordDict_Time.Header = (col_index == 4 ? string.Format("{0} {1}", prefix, arrow) : prefix);

        // The import button appears only when the collection is empty, examples exist and the
        // preferences are not pure English.
        int con_size = example_sentences_!=null? example_sentences_.Count : 0;
        this.importExamplesButton.Visibility = (
            text_collection_.Size() == 0 && con_size > 0 && !is_pure_en)
            ? Visibility.Visible : Visibility.Collapsed;
        this.importExamplesButton.ToolTip = is_en
            ? string.Format("Import {0} example sentences", con_size) 
            : string.Format("导入{0}个示例句子", con_size);
    }

    public int GetWordDictColumnIndex(GridViewColumnHeader header)
    {
        // A null header or null content gives an empty name, which is not in the map, so the
        // result is -1. Text after the first space is the sort arrow: "Time ↓" becomes "Time" and
        // maps to 4.
        string name = (((header == null) || (header.Content == null)) ? "" : header.Content as string);
        int pos = name.IndexOf(" ");
        if (pos > 0)
            name = name.Substring(0, pos);

        int col_index = -1;
        if (!word_dict_col_name_map_.TryGetValue(name, out col_index))
            return -1;

        return col_index;
    }

    private void MainListView_SelectionChanged(object sender, SelectionChangedEventArgs ev)
    {
        bool is_en = (config_.Preferences.interface_lang == LanguageId.En);
        const InterfaceTheme theme = InterfaceTheme.Light;

        if (!this.handle_list_events_)
            return;

        string msg = null;
        var sel = mainListView.SelectedItem as TextRecordTabInfoItem;
        if (sel == null)
        {
            string tip = is_en ? "New sentences can be added by clicking the '+' button at the top right." :
                "请点击右上角的加号(+)按钮添加新句子";
            // With no selection, the preview shows a blue hint instead of the record's fields.
            msg = string.Format("<font color=\"#0000FF\"><b>{0}</b></font>", tip);
        }
        else
        {
            var str_builder = new StringBuilder();
            // Field values are HTML-encoded so that characters such as '<' or '&' in a record
            // appear as typed inside the markup.
            str_builder.AppendFormat("<b>[{0}]</b>: {1}<br>", (is_en ? "Text" : "文本"),
                System.Web.HttpUtility.HtmlEncode(sel.Text));
            str_builder.AppendFormat("<b>[{0}]</b>: {1}<br>", (is_en ? "Remarks" : "备注"),
                System.Web.HttpUtility.HtmlEncode(sel.Remarks));
            str_builder.AppendFormat("<b>[{0}]</b>: {1}", (is_en ? "Tags" : "Tag标签"),
                System.Web.HttpUtility.HtmlEncode(sel.Tags));

            msg = str_builder.ToString();
        }
        
        // The preview always uses the light theme, whatever theme is configured.
        this.page_builder_.DisplaySimpleText(sentencePage, msg, theme);

        SetControlStates();
    }

    private void ListView_ColumnHeaderClicked(object sender, System.Windows.RoutedEventArgs ev)
    {
        GridViewColumnHeader header = ev.OriginalSource as GridViewColumnHeader;
        // Padding headers fill the space past the last column and carry no sort.
        if (header == null || header.Role == GridViewColumnHeaderRole.Padding)
            return;

        // Only columns 1 to 4 sort; an unmapped header gives -1 and is ignored.
        int header_index = GetWordDictColumnIndex(header);
        if (header_index <= 0 || header_index >= 5)
            return;

        ListSortDirection direction = ListSortDirection.Ascending;
        // Clicking the current sort column flips its direction; a newly clicked column starts
        // ascending.
        if (header == last_clicked_header_)
            direction = (last_direction_ == ListSortDirection.Ascending ?
                         ListSortDirection.Descending : ListSortDirection.Ascending);

        if (this.last_clicked_header_ != null && this.last_clicked_header_ != header)
        {
            this.last_clicked_header_.Column.HeaderTemplate = null; // Clear last sort indicators
        }

        last_clicked_header_ = header;
        last_direction_ = direction;

        // The current result list is re-sorted without calling Find again, so the filter and the
        // count label stay as they are.
        SortTextRecords();
        RefreshListView();
    }

    // Map the name of the columns to their column index.
    // The column index 0 is the "Order" column, add the sortable columns are as follows:
    // 1 - "Sentence" column
    // 2 - "Remarks" column
    // 3 - "Tags" column
    // 4 - "Time" column
    //
    private void InitTextBlockColumnNameMap(Dictionary<string, int> name_map)
    {
        // Names in both languages are registered because the header text follows the interface
        // language.
        name_map.Add("Text", 1);
        name_map.Add("Remarks", 2);
        name_map.Add("Tags", 3);
        name_map.Add("Time", 4);

        name_map.Add("文本", 1);
        name_map.Add("备注", 2);
        name_map.Add("Tag标签", 3);
        name_map.Add("时间", 4);
    }

    private string BuildConfirmationMessageForDeletion(int selected_count, bool is_en)
    {
        // The single-item Chinese text is the starting value. It is replaced for English or for
        // more than one item: 3 items in English give "Are you sure to delete the selected 3
        // sentences?".
        string msg = string.Format("确实要删除所选中的句子吗？");
        if (selected_count > 1)
        {
            if (is_en)
            {
                msg = string.Format("Are you sure to delete the selected {0} sentences?", selected_count);
            } else
            {
                msg = string.Format("确实要删除所选中的{0}个句子吗？", selected_count);
            }
        } else
        {
            if (is_en)
            {
                msg = string.Format("Are you sure to delete the selected sentence?");
            }
        }
        return msg;
    }

    private ConfigData config_;
    private ColorTheme color_theme_;
    private TextCollection text_collection_;
    private List<TextRecord> example_sentences_;
    /// <summary>
    /// The filtered, sorted records behind the list rows, rebuilt by SetMainListView.
    /// </summary>
    private List<TextRecord> sentence_list_;
    private PageContentBuilder page_builder_ = new PageContentBuilder();
    private GridViewColumnHeader last_clicked_header_;
    /// <summary>
    /// False only while RefreshListView adds rows.
    /// </summary>
    private bool handle_list_events_ = true;
    /// <summary>
    /// Together with last_clicked_header_, this remembers the sort; descending is the default for
    /// the Time column.
    /// </summary>
    private ListSortDirection last_direction_ = ListSortDirection.Descending;
    private Dictionary<string, int> word_dict_col_name_map_ = new Dictionary<string, int>();
}

}
