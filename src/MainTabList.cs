using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Effidit
{
    /// <summary>
    /// The open document tabs: the MainTabItems in the order of the tab strip, and the selected one.
    /// The TabControl is kept in the same order and selection.
    /// </summary>
    public class MainTabList
    {
        private readonly List<MainTabItem> tabs_ = new List<MainTabItem>();
        private readonly TabControl tab_control_;
        private int current_index_ = -1;

        public MainTabList(TabControl tab_control)
        {
            tab_control_ = tab_control;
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
        public void AddTab(MainTabItem tab, object tab_item)
        {
            tabs_.Add(tab);
            tab_control_.Items.Add(tab_item);
            SelectTab(tabs_.Count - 1);
        }

        /// <summary>Removes a tab; the tab after it (or else before it) becomes the current one.</summary>
        public void RemoveTab(int index)
        {
            if (index < 0 || index >= tabs_.Count)
                return;
            tabs_.RemoveAt(index);
            tab_control_.Items.RemoveAt(index);
            SelectTab(Math.Min(index, tabs_.Count - 1));
        }

        public void SelectTab(int index)
        {
            if (index < -1 || index >= tabs_.Count)
                return;
            current_index_ = index;
            tab_control_.SelectedIndex = index;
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
            object item = tab_control_.Items[left];
            tab_control_.Items.RemoveAt(left);
            tab_control_.Items.Insert(right, item);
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
