using Effidit;
using Xunit;

namespace Effidit.Tests
{
    public class MainTabListTests
    {
        private static MainTabItem Tab(string path)
        {
            return new MainTabItem { file_data = new FileData { file_path = path, display_name = path } };
        }

        [Fact]
        public void TabsMoveAndCloseWithTheSelectionKept()
        {
            MainTabList tabs = new MainTabList();
            tabs.AddTab(Tab("a.txt"));
            tabs.AddTab(Tab("b.txt"));
            tabs.AddTab(Tab("c.txt"));
            Assert.Equal("c.txt", tabs.CurrentTab().file_data.file_path);

            tabs.SelectTab(0);
            tabs.MoveRight(0);
            Assert.Equal(new[] { "b.txt", "a.txt", "c.txt" }, tabs.FileList.item_list.ConvertAll(f => f.file_path));
            Assert.Equal(1, tabs.CurrentIndex());
            tabs.MoveLeft(0);
            Assert.Equal("b.txt", tabs.GetTab(0).file_data.file_path);
            Assert.Equal(2, tabs.FindTab("C.TXT"));

            tabs.RemoveTab(2);
            Assert.Equal(1, tabs.CurrentIndex());
            tabs.RemoveTab(0);
            tabs.RemoveTab(0);
            Assert.Null(tabs.CurrentTab());
            Assert.Equal(0, tabs.TabCount());
        }
    }
}
