/*
 * A dialog that lists the main window's open tabs in order and lets the user move the selected tab
 * left or right, or double-click a tab to switch to it. Every change goes to the shared
 * MainTabList first. SetListView then rebuilds the whole list from its FileList so the row numbers
 * and order match, and the main window is asked to scroll to its selected tab. SetControlStates
 * hides each move button when the selected row is at that end.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.Caching;

namespace Effidit
{
	/// <summary>
	/// One row of the list view; Order is the tab's 1-based position.
	/// </summary>
	class TabInfoItem
	{
		public int Order { get; set; }
		public string DisplayName { get; set; }
		public string FilePath { get; set; }
	}

	/// <summary>
	/// Interaction logic for ArrangeTabsWindow.xaml
	/// </summary>
	public partial class ArrangeTabsWindow : Window
	{
		MainTabList tab_list_;
		/// <summary>
		/// The tab the main window shows; it is refreshed after each move so a double-click can
		/// tell whether a different row was chosen.
		/// </summary>
		int current_tab_index_;
		MainWindow main_window_;

		public ArrangeTabsWindow(LanguageId interface_lang, MainTabList tab_list, int current_tab_index, MainWindow main_window)
		{
			InitializeComponent();

			this.tab_list_ = tab_list;
			this.current_tab_index_ = current_tab_index;
			this.main_window_ = main_window;
			
			moveUpButton.Click += MoveUpButton_Click;
			moveDownButton.Click += MoveDownButton_Click;
			mainListView.SelectionChanged += MainListView_SelectionChanged;
			mainListView.MouseDoubleClick += MainListView_MouseDoubleClick;

			bool is_en = interface_lang == LanguageId.En;
			this.Title = is_en ? "Arrange Tabs" : "整理标签页";
			moveUpButton.ToolTip = is_en ? "Move left" : "左移";
			moveDownButton.ToolTip = is_en ? "Move right" : "右移";

			SetListView(current_tab_index_);
		}


		public void SetListView(int selected_index)
		{
			int order = 0;
			FileList file_list = tab_list_.FileList;
			this.mainListView.Items.Clear();
			foreach(FileData fd in file_list.item_list)
			{
				order += 1;
				// A tab without a saved file shows an empty path column.
				string display_path = string.IsNullOrEmpty(fd.file_path) ? "" : fd.file_path;
				mainListView.Items.Add(new TabInfoItem { Order = order, DisplayName = fd.display_name, FilePath = display_path });
			}
			// The rebuilt list has no selection, so the requested row must be reselected before
			// the button states are computed.
			mainListView.SelectedIndex = selected_index;
			SetControlStates();
		}


		private void MainListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetControlStates();
		}


		private void MoveDownButton_Click(object sender, RoutedEventArgs ev)
		{
			int tab_count = tab_list_.TabCount();
			int selected_index = this.mainListView.SelectedIndex;
			// The row needs a right neighbour; with 3 tabs, row 1 can move (2 < 3) but row 2
			// cannot.
			if(selected_index + 1 < tab_count)
			{
				tab_list_.MoveRight(selected_index);
				// The selection follows the moved tab to its new row.
				SetListView(selected_index+1);
				// the tab list keeps the selection on the tab it was on
				this.current_tab_index_ = tab_list_.CurrentIndex();
				this.main_window_.ScrollToSelectedItem();
			}
		}


		private void MoveUpButton_Click(object sender, RoutedEventArgs ev)
		{
			int tab_count = tab_list_.TabCount();
			int selected_index = this.mainListView.SelectedIndex;
			// Row 0 has no left neighbour, and this test also rejects having no selection (-1).
			if(selected_index > 0)
			{
				tab_list_.MoveLeft(selected_index);
				SetListView(selected_index-1);
				// the tab list keeps the selection on the tab it was on
				this.current_tab_index_ = tab_list_.CurrentIndex();
				this.main_window_.ScrollToSelectedItem();
			}
		}


		private void MainListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			int tab_count = tab_list_.TabCount();
			int selected_index = this.mainListView.SelectedIndex;
			if(selected_index >= 0)
			{
				// The list is rebuilt only when the double-clicked row differs from the current
				// tab; the tab is selected in the main window either way.
				if(selected_index != this.current_tab_index_)
				{
					this.current_tab_index_ = selected_index;
					SetListView(selected_index);
				}
				tab_list_.SelectTab(this.current_tab_index_);
				this.main_window_.ScrollToSelectedItem();
			}
		}


		private void SetControlStates()
		{
			int tab_count = tab_list_.TabCount();
			int selected_index = this.mainListView.SelectedIndex;
			bool selected_valid = selected_index >= 0 && selected_index < tab_count;
			// Hidden rather than Collapsed keeps the buttons' layout space, so the dialog does not
			// shift as the selection moves.
			moveUpButton.Visibility = selected_valid && selected_index > 0 ? Visibility.Visible : Visibility.Hidden;
			moveDownButton.Visibility = selected_valid && (selected_index + 1) < tab_count ? Visibility.Visible : Visibility.Hidden;
		}
	}
}
