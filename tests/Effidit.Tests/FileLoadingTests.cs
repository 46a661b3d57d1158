using System.IO;
using System.Text;
using Effidit;
using Xunit;

namespace Effidit.Tests
{
    public class FileLoadingTests
    {
        static FileLoadingTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static FileLoadingConfig Config()
        {
            return new FileLoadingConfig { LargeFileThreshold = 1 << 20, MaxLinesPerPage = 1000, MaxBytesPerPage = 1 << 20, MaxLinesPerBinPage = 1000, BufferLength = 4096 };
        }

        private static string TempFile(byte[] bytes)
        {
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
            Assert.Equal("abc\n", with_bom.text);
        }

        [Fact]
        public void RefusesALineLongerThanTheBuffer()
        {
            string path = TempFile(Encoding.ASCII.GetBytes(new string('x', 10000) + "\n"));
            FileContent content = FileLoading.LoadContent(path, false, null, Config());
            Assert.Equal(FileLoadingError.LongLine, content.error);

            FileContent missing = FileLoading.LoadContent(path + ".missing", false, null, Config());
            Assert.Equal(FileLoadingError.Unknown, missing.error);
        }

        [Fact]
        public void SavesWithTheEncodingAndBomAskedFor()
        {
            string path = Path.GetTempFileName();
            Assert.Null(FileLoading.SaveTextContent("中文", path, FileEncoding.IdToValue(FileEncodingId.UTF8_BOM), FileEncodingId.UTF8_BOM));
            Assert.Equal(Concat(new byte[] { 0xEF, 0xBB, 0xBF }, Encoding.UTF8.GetBytes("中文")), File.ReadAllBytes(path));

            Assert.Null(FileLoading.SaveTextContent("中文", path, FileEncoding.IdToValue(FileEncodingId.GBK), FileEncodingId.GBK));
            Assert.Equal(Encoding.GetEncoding("gb2312").GetBytes("中文"), File.ReadAllBytes(path));

            Assert.NotNull(FileLoading.SaveTextContent("x", Path.Combine(path, "no", "dir"), Encoding.UTF8, FileEncodingId.UTF8));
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
