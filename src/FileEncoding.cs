/*
 * Maps the app's encoding ids to .NET Encoding objects and their names, and holds two small
 * records. ContentMeta compares text cheaply by length plus string hash, and FilePageSpec
 * describes one page of a file as a byte range with its first line and line count.
 */
using System.Text;

namespace Effidit
{
    public class FileEncoding
    {
        public FileEncodingId Id;
        public Encoding Value;

        public static string ToName(FileEncodingId id)
        {
            // UTF-8 with and without BOM share one Encoding whose HeaderName cannot tell them
            // apart, so the BOM variant gets its own name; unknown ids give null.
            if (id == FileEncodingId.UTF8_BOM)
            {
                return "utf-8-bom";
            }
            var enc = FileEncoding.IdToValue(id);
            return enc == null ? null : enc.HeaderName;
        }

        /// <summary>
        /// Ids not listed in the switch return null.
        /// </summary>
        public static Encoding IdToValue(FileEncodingId id)
        {
            Encoding enc = null;
            switch(id)
            {
                case FileEncodingId.UTF8: 
                case FileEncodingId.UTF8_BOM: 
                    enc = Encoding.UTF8;
                    break;
                case FileEncodingId.UTF16_BE_BOM:
                    enc = Encoding.BigEndianUnicode;
                    break;
                case FileEncodingId.UTF16_LE_BOM:
                    enc = Encoding.Unicode;
                    break;
                case FileEncodingId.Win1252:
                    // Code-page encodings come from CodePagesEncodingProvider, which App registers
                    // at start.
                    enc = Encoding.GetEncoding("Windows-1252");
                    break;
                case FileEncodingId.GBK:
                    enc = Encoding.GetEncoding("gb2312");
                    break;
                case FileEncodingId.BIG5:
                    enc = Encoding.GetEncoding("big5");
                    break;
            }

            return enc;
        }
    }

    public class ContentMeta
    {
        public void Set(string content_str)
        {
            length = content_str.Length;
            // string.GetHashCode is not guaranteed stable across processes, so these values are
            // comparable only within one run; equal meta means equal length and hash, not
            // certainly identical text.
            hash_code = content_str.GetHashCode();
        }

        public bool IsEqual(ContentMeta rhs)
        {
            return this.length == rhs.length && this.hash_code == rhs.hash_code;
        }

        public long length;
        public int hash_code;
    }

    public class FilePageSpec
    {
        public long offset;
        public int byte_count;
        public long start_line;
        public int line_count;
    }

}
