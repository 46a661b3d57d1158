/*
 * Loads temp files through FileLoading under a small config and checks encoding detection, refusal
 * of overlong lines, saving with a chosen encoding, and paging of large files. Paging starts with
 * LoadContent, whose first page seeds a FileLoadingTask; a FileLoadingTaskHandler then finds later
 * pages on each Run, and a finished or failed task is collected once through RetrieveDoneTask.
 * LoadTextContent reads back one page given its spec and the detected encoding.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Effidit.Tests
{
    public class FileLoadingTests
    {
        /// <summary>
        /// GBK and gb2312 need the code pages provider on .NET Core and later; registering it once
        /// for the class lets Encoding.GetEncoding find them.
        /// </summary>
        static FileLoadingTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static FileLoadingConfig Config()
        {
            // Pages hold at most 1000 lines or 1 MiB, and a line must fit the 4096-byte read
            // buffer, so small files can test each limit.
            return new FileLoadingConfig { LargeFileThreshold = 1 << 20, MaxLinesPerPage = 1000, MaxBytesPerPage = 1 << 20, MaxLinesPerBinPage = 1000, BufferLength = 4096 };
        }

        private static string TempFile(byte[] bytes)
        {
            // GetTempFileName creates an empty file, which WriteAllBytes then overwrites.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void OpensUtf8AndGbkFiles()
        {
            string text = "第一行 line one\n第二行\n";
            FileContent utf8 = FileLoading.LoadContent(TempFile(Encoding.UTF8.GetBytes(text)), false, null, Config());
            Assert.Equal(FileLoadingError.None, utf8.error);
            Assert.Equal(FileEncodingId.UTF8, utf8.encoding.Id);
            Assert.Equal(text, utf8.text);

            FileContent gbk = FileLoading.LoadContent(TempFile(Encoding.GetEncoding("gb2312").GetBytes(text)), false, null, Config());
            Assert.Equal(FileEncodingId.GBK, gbk.encoding.Id);
            Assert.Equal(text, gbk.text);

            byte[] bom = new byte[] { 0xEF, 0xBB, 0xBF };
            FileContent with_bom = FileLoading.LoadContent(TempFile(Concat(bom, Encoding.UTF8.GetBytes("abc\n"))), false, null, Config());
            Assert.Equal(FileEncodingId.UTF8_BOM, with_bom.encoding.Id);
            // The BOM is reported in the encoding id but stripped from the text.
            Assert.Equal("abc\n", with_bom.text);

            // in UTF-16 a line end is two bytes, so each later piece is cut inside a character
            string utf16_text = "abc 中文\r\nsecond line\r\n";
            FileContent utf16 = FileLoading.LoadContent(TempFile(Concat(new byte[] { 0xFF, 0xFE }, Encoding.Unicode.GetBytes(utf16_text))), false, null, Config());
            Assert.Equal(FileEncodingId.UTF16_LE_BOM, utf16.encoding.Id);
            // The whole text coming back shows the pieces are joined without a broken character.
            Assert.Equal(utf16_text, utf16.text);
        }

        [Fact]
        public void RefusesALineLongerThanTheBuffer()
        {
            // 10000 bytes on one line exceed the 4096-byte buffer.
            string path = TempFile(Encoding.ASCII.GetBytes(new string('x', 10000) + "\n"));
            FileContent content = FileLoading.LoadContent(path, false, null, Config());
            Assert.Equal(FileLoadingError.LongLine, content.error);

            FileContent missing = FileLoading.LoadContent(path + ".missing", false, null, Config());
            // A missing file gives Unknown rather than throwing.
            Assert.Equal(FileLoadingError.Unknown, missing.error);
        }

        [Fact]
        public void SavesWithTheEncodingAndBomAskedFor()
        {
            string path = Path.GetTempFileName();
            // SaveTextContent returns null on success; the UTF8_BOM id makes it write the three
            // BOM bytes before the text.
            Assert.Null(FileLoading.SaveTextContent("中文", path, FileEncoding.IdToValue(FileEncodingId.UTF8_BOM), FileEncodingId.UTF8_BOM));
            Assert.Equal(Concat(new byte[] { 0xEF, 0xBB, 0xBF }, Encoding.UTF8.GetBytes("中文")), File.ReadAllBytes(path));

            Assert.Null(FileLoading.SaveTextContent("中文", path, FileEncoding.IdToValue(FileEncodingId.GBK), FileEncodingId.GBK));
            Assert.Equal(Encoding.GetEncoding("gb2312").GetBytes("中文"), File.ReadAllBytes(path));

            // The path runs through a file, so the directory cannot exist and the save returns a
            // non-null result instead of throwing.
            Assert.NotNull(FileLoading.SaveTextContent("x", Path.Combine(path, "no", "dir"), Encoding.UTF8, FileEncodingId.UTF8));
        }

        [Fact]
        public void LargeFilesArePagedOnTheLoadingThread()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 2500; ++i)
            {
                text.AppendFormat("line {0}\n", i);
            }
            string path = TempFile(Encoding.UTF8.GetBytes(text.ToString()));
            FileLoadingConfig config = Config();
            // With true the file is paged, and the first page stops at MaxLinesPerPage, 1000 of
            // the 2500 lines.
            FileContent first = FileLoading.LoadContent(path, true, null, config);
            Assert.Equal(1000, first.first_page.line_count);

            FileLoadingTask done = PageAll(path, first, config);
            Assert.Equal(3, done.PageList.Count);
            FileContent last = FileLoading.LoadTextContent(path, done.PageList[2], first.encoding.Value);
            Assert.StartsWith("line 2000\n", last.text);
            Assert.EndsWith("line 2499\n", last.text);
        }

        [Fact]
        public void PagesCappedByBytesEndAtLineEnds()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 300; ++i)
            {
                text.Append('行', 150).Append('\n');
            }
            string path = TempFile(Encoding.UTF8.GetBytes(text.ToString()));
            FileLoadingConfig config = Config();
            // Each line is 150 three-byte UTF-8 characters plus a newline, 451 bytes, so the
            // 20000-byte cap is hit after about 44 lines, long before 1000, and 300 lines need
            // more than two pages.
            config.MaxBytesPerPage = 20000;
            FileContent first = FileLoading.LoadContent(path, true, null, config);
            FileLoadingTask done = PageAll(path, first, config);
            Assert.True(done.PageList.Count > 2);
            foreach (FilePageSpec page in done.PageList)
            {
                string page_text = FileLoading.LoadTextContent(path, page, first.encoding.Value).text;
                // 151 characters per line shows each page ends at a line end, and no U+FFFD shows
                // no character was cut between pages.
                Assert.Equal(page.line_count * 151, page_text.Length);
                Assert.DoesNotContain('\uFFFD', page_text);
            }
        }

        [Fact]
        public void AFailedPagingTaskIsNotHandedOutAgain()
        {
            // a line longer than the buffer after the first page
            string path = TempFile(Encoding.ASCII.GetBytes(new string('\n', 1000) + new string('x', 10000) + "\n"));
            FileLoadingConfig config = Config();
            FileLoadingTaskHandler handler = StartPaging(path, FileLoading.LoadContent(path, true, null, config), config);
            // The first Run meets the long line after the 1000 empty lines and ends the task with
            // an error; the next Run has no task to hand out.
            handler.Run();
            Assert.True(handler.RetrieveDoneTask().HasError);
            handler.Run();
            Assert.Null(handler.RetrieveDoneTask());
        }

        // as the window's file-loading thread does: run until every page is found
        private static FileLoadingTask PageAll(string path, FileContent first, FileLoadingConfig config)
        {
            FileLoadingTaskHandler handler = StartPaging(path, first, config);
            FileLoadingTask done = null;
            // Up to 100 runs, keeping the last task handed back, since RetrieveDoneTask may return
            // null.
            for (int loops = 0; loops < 100 && (done == null || !done.IsDone); ++loops)
            {
                handler.Run();
                done = handler.RetrieveDoneTask() ?? done;
            }
            Assert.True(done.IsDone);
            return done;
        }

        private static FileLoadingTaskHandler StartPaging(string path, FileContent first, FileLoadingConfig config)
        {
            FileLoadingTaskHandler handler = new FileLoadingTaskHandler();
            // The task carries the detected encoding and the first page, so the handler goes on
            // from the end of that page.
            FileLoadingTask task = new FileLoadingTask { FilePath = path, Encoding = first.encoding.Value, Config = config };
            task.PageList.Add(first.first_page);
            handler.AddTask(task);
            return handler;
        }

        [Fact]
        public void BinaryAndTabSeparatedFilesGetTheirViews()
        {
            string bin_path = TempFile(new byte[] { 0x00, 0x01, 0x41, 0xFF });
            FileContent bin = FileLoading.LoadContent(bin_path, false, null, Config());
            Assert.True(bin.is_binary);
            // These bytes are detected as binary, and the text shown is their hex dump in order.
            Assert.StartsWith("00 01 41 FF", bin.text);
            Assert.Equal(FileType.Binary, FileData.GetFileType(new FileInfo(bin_path), bin));

            string tsv_path = TempFile(Encoding.UTF8.GetBytes("a\tb\tc\n1\t2\t3\n4\t5\t6\n"));
            FileContent tsv = FileLoading.LoadContent(tsv_path, false, null, Config());
            Assert.Equal(FileType.Table, FileData.GetFileType(new FileInfo(tsv_path), tsv));
            StdTableRow row = new StdTableRow();
            // C1 holds the second tab-separated field of the line, "2".
            row.Set(1, "1\t2\t3");
            Assert.Equal("2", row.C1);
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
