/*
 * Bundles references to the main window controls that other code uses to update the UI. These
 * include the tab area, the page navigation boxes, the horizontal, vertical and grid scroll bars,
 * the status text and the Markdown context menu.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Effidit
{
    // 翻页相关控件
    public class PageNavigationControls
    {
        public TextBox PageIndexTextBox { get; set; }
        public TextBlock PageCountTextBlock { get; set; }
        public TextBlock FileStatusTextBlock { get; set; }
    }
    
    // 与应用程序对应的控件
    // 用来操作应用程序界面显示
    public class MainControlGroup
    {
        // 显示主体的地方
        public TabControl SubTabControl;
        // 翻页容器
        public PageNavigationControls PageNavigationControls;
        // 横向滚动条
        public ScrollBar HScrollBar;
        // 纵向滚动条
        public ScrollBar VScrollBar;
        // 网格模式纵向滚动条
        public ScrollBar GridVScrollBar;
        
        // 显示在左下角的状态
        public TextBlock StatusItemMain;
        public ContextMenu ContextMenu_MarkdownPage;
    };
}
