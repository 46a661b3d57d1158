using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Effidit
{
    /// <summary>
    /// The open document tabs: the MainTabItems in the order of the tab strip, and the selected one.
    /// The TabControl, when there is one, is kept in the same order and selection.
    /// </summary>
    public class MainTabList
    {
        private readonly List<MainTabItem> tabs_ = new List<MainTabItem>();
        // the TabControl's items and selection, when there is one (kept as plain types so that
        // the bookkeeping runs without WPF)
        private readonly System.Collections.IList tab_items_;
        private readonly Action<int> show_tab_;
        private int current_index_ = -1;

        public MainTabList() { }

        public MainTabList(TabControl tab_control)
        {
            tab_items_ = tab_control.Items;
            show_tab_ = index => tab_control.SelectedIndex = index;
        }

        /// <summary>The files of the tabs, in tab order.</summary>
        public FileList FileList
        {
            get
            {
                FileList list = new FileList();
                foreach (MainTabItem tab in tabs_)
                {
                    list.item_list.Add(tab.file_data);
                }
                return list;
            }
        }

        public int TabCount() { return tabs_.Count; }

        public int CurrentIndex() { return current_index_; }

        public MainTabItem GetTab(int index)
        {
            return (index >= 0 && index < tabs_.Count) ? tabs_[index] : null;
        }

        public MainTabItem CurrentTab() { return GetTab(current_index_); }

        /// <summary>The index of the tab showing a file, or -1.</summary>
        public int FindTab(string file_path)
        {
            return tabs_.FindIndex(tab => tab.file_data != null && !string.IsNullOrEmpty(tab.file_data.file_path)
                && string.Equals(tab.file_data.file_path, file_path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a tab at the end and selects it.</summary>
        public void AddTab(MainTabItem tab, object tab_item = null)
        {
            tabs_.Add(tab);
            if (tab_items_ != null && tab_item != null)
            {
                tab_items_.Add(tab_item);
            }
            SelectTab(tabs_.Count - 1);
        }

        /// <summary>Removes a tab; the tab after it (or else before it) becomes the current one.</summary>
        public void RemoveTab(int index)
        {
            if (index < 0 || index >= tabs_.Count)
                return;
            tabs_.RemoveAt(index);
            if (tab_items_ != null)
            {
                tab_items_.RemoveAt(index);
            }
            SelectTab(Math.Min(index, tabs_.Count - 1));
        }

        public void SelectTab(int index)
        {
            if (index < -1 || index >= tabs_.Count)
                return;
            current_index_ = index;
            if (show_tab_ != null)
            {
                show_tab_(index);
            }
        }

        public void MoveLeft(int index) { Swap(index - 1, index); }

        public void MoveRight(int index) { Swap(index, index + 1); }

        /// <summary>Swaps two neighbouring tabs; the selection stays with the tab it was on.</summary>
        private void Swap(int left, int right)
        {
            if (left < 0 || right >= tabs_.Count)
                return;
            MainTabItem tab = tabs_[left];
            tabs_[left] = tabs_[right];
            tabs_[right] = tab;
            int current = current_index_ == left ? right : (current_index_ == right ? left : current_index_);
            if (tab_items_ != null)
            {
                object item = tab_items_[left];
                tab_items_.RemoveAt(left);
                tab_items_.Insert(right, item);
            }
            SelectTab(current);
        }

        /// <summary>Opens the folder of the current tab's file with the file selected.</summary>
        public void OpenTabDir()
        {
            MainTabItem tab = CurrentTab();
            if (tab == null || tab.file_data == null || string.IsNullOrEmpty(tab.file_data.file_path))
                return;
            Process.Start("explorer.exe", string.Format("/select,\"{0}\"", tab.file_data.file_path));
        }

        public void OnVerticalScroll(ScrollEventArgs ev)
        {
            MainTabItem tab = CurrentTab();
            if (tab != null && tab.text_editor != null)
            {
                tab.text_editor.ScrollToVerticalOffset(ev.NewValue);
            }
        }

        public void OnGridVerticalScroll(ScrollEventArgs ev)
        {
            MainTabItem tab = CurrentTab();
            if (tab != null && tab.GridScrollViewer != null)
            {
                tab.GridScrollViewer.ScrollToVerticalOffset(ev.NewValue);
            }
        }
    }
}
