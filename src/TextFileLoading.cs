/*
 * Reads text files page by page and shows other files as hex dumps. LoadContent reads the first
 * page and detects the encoding from a BOM or from the bytes. BuildSpecOfPages then scans further
 * in steps and records each later page on a FileLoadingTask as a byte offset, byte length and line
 * range. LoadTextContent or LoadBinaryContent reads one recorded range back. Every text page ends
 * right after a '\n' byte or at the end of the file, and SaveTextContent writes text back with an
 * optional BOM.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;


namespace Effidit
{
    public class FileLoadingConfig
    {
        public int LargeFileThreshold { get; set; }

        /// <summary>
        /// Page limits for files read in pages: lines and bytes per text page.
        /// </summary>
        public int MaxLinesPerPage { get; set; }
        public int MaxBytesPerPage { get; set; }
        /// <summary>
        /// Caps the hex rows of a binary file's first load.
        /// </summary>
        public int MaxLinesPerBinPage { get; set; }
        /// <summary>
        /// Read buffer size in bytes; a single line longer than this stops loading with an error.
        /// </summary>
        public int BufferLength { get; set; }

        public FileLoadingConfig ()
        {
        }
    }

    /// <summary>
    /// State of an incremental page scan that BuildSpecOfPages advances: it reads the last entry of
    /// PageList, appends new pages, sets IsDone at the end of the file and HasError on failure.
    /// </summary>
    public class FileLoadingTask
    {
        public string FilePath;
        public bool HasError;
        public bool IsDone;
        public Encoding Encoding;
        public FileLoadingConfig Config;
        public List<FilePageSpec> PageList = new List<FilePageSpec>();

        /// <summary>
        /// The copy gets its own PageList, so pages added to it leave this task's list unchanged;
        /// Config and Encoding refer to the same objects.
        /// </summary>
        public FileLoadingTask Clone()
        {
            FileLoadingTask cloned = new FileLoadingTask();
            cloned.FilePath = FilePath;
            cloned.HasError = HasError;
            cloned.IsDone = IsDone;
            cloned.Encoding = Encoding;
            cloned.Config = Config;
            cloned.PageList = new List<FilePageSpec>();
            foreach (var page in PageList)
            {
                cloned.PageList.Add(page);
            }

            return cloned;
        }
    }

    public class FileLoading
    {
        /// <summary>
        /// Returns -1 when no file exists at the path, otherwise the size in bytes.
        /// </summary>
        public static long FileLength (string file_path)
        {
            FileInfo info = new FileInfo(file_path);
            if (!info.Exists)
            {
                return -1;
            }
            return info.Length;
        }

        /// <summary>
        /// Loads the first page into content.text. For a large file it stops at MaxLinesPerPage
        /// lines or MaxBytesPerPage bytes; otherwise it stops only at the end of the file, at a
        /// too-long line or at MaxLinesPerBinPage. first_page records where the text starts after
        /// any BOM, its byte length and its line count, and BuildSpecOfPages continues from there.
        /// Any exception sets the Unknown error and keeps the text decoded so far.
        /// </summary>
        public static FileContent LoadContent(string file_path, bool is_large, Encoding encoding, FileLoadingConfig config)
        {
            FileContent content = new FileContent();
            content.first_page = new FilePageSpec();
            content.encoding.Value = encoding;
            StringBuilder sb = new StringBuilder();

            int max_lines = is_large ? config.MaxLinesPerPage : Int32.MaxValue;
            int max_lines_bin_page = config.MaxLinesPerBinPage;
            int max_bytes_one_time = is_large ? config.MaxBytesPerPage : Int32.MaxValue;
            int buf_len = config.BufferLength;

            byte[] buf = new byte[buf_len];

            try
            {
                // the using declaration closes the file when a read or decoding error is thrown too
                using FileStream stream = new FileStream(file_path, FileMode.Open, FileAccess.Read);

                // A BOM fixes the encoding and is skipped. Without one, the passed encoding is
                // kept and may be replaced by detection below.
                FileEncoding file_encoding = SkipUnicodeBOM(stream);
                if (file_encoding != null && file_encoding.Value != null)
                {
                    content.encoding = file_encoding;
                }

                content.first_page.offset = stream.Position;

                int loaded_line_num = 0;
                int loaded_lines_bin_page = 0;
                int loaded_bytes = 0;
                int buffered_num = 0;
                // one decoder for the whole load carries a character cut between two pieces over to the next
                Decoder decoder = null;

                while (loaded_line_num < max_lines && loaded_lines_bin_page < max_lines_bin_page && loaded_bytes < max_bytes_one_time)
                {
                    // Bytes of an unfinished line from the previous pass stay at the front of buf,
                    // so the read fills only the rest.
                    int read_num = buf_len - buffered_num;
                    int cur_num = stream.Read(buf, buffered_num, read_num);
                    content.loaded_byte_num += cur_num;
                    cur_num += buffered_num;
                    // A read that does not fill the buffer is taken as the end of the file. The
                    // final byte then counts as a line end, so a last line without '\n' is still
                    // loaded.
                    bool is_last = cur_num < buf_len;
                    if (cur_num <= 0)
                    {
                        break;
                    }

                    Encoding enc = content.encoding.Value;
                    // Detection runs while no encoding is known or the encoding is US-ASCII. A
                    // zero byte means binary; bytes valid as UTF-8 within the first half of the
                    // buffer mean UTF-8, ASCII-only text included; anything else means GB2312.
                    if (enc == null || enc.HeaderName.Equals("us-ascii"))
                    {
                        if (IsBinary(buf, cur_num))
                        {
                            content.encoding.Value = System.Text.Encoding.ASCII;
                            content.is_binary = true;
                        }
                        else if (IsUTF8Bytes(buf, Math.Min(cur_num, buf_len / 2)))
                        {
                            content.encoding.Id = FileEncodingId.UTF8;
                            content.encoding.Value = System.Text.Encoding.UTF8;
                        }
                        else
                        {
                            content.encoding.Id = FileEncodingId.GBK;
                            content.encoding.Value = System.Text.Encoding.GetEncoding("GB2312");
                        }
                    }

                    // Binary content is turned into hex rows from whole buffers, ignoring line
                    // ends, until a short read or a limit stops it.
                    if (content.is_binary)
                    {
                        max_bytes_one_time = 1600000;
                        loaded_lines_bin_page = BuildTextForBinary(sb, buf, cur_num, loaded_lines_bin_page);
                        loaded_bytes += cur_num;
                        if (!is_last)
                        {
                            continue;
                        }

                        break;
                    }

                    int line_start = 0;
                    decoder = decoder ?? content.encoding.Value.GetDecoder();
                    for (int i = 0; i < cur_num; i++)
                    {
                        if (buf[i] == '\n' || (i + 1 == cur_num && is_last))
                        {
                            char[] chars = new char[decoder.GetCharCount(buf, line_start, i + 1 - line_start)];
                            sb.Append(chars, 0, decoder.GetChars(buf, line_start, i + 1 - line_start, chars, 0));
                            line_start = i + 1;
                            loaded_line_num++;
                            // bytes read up to this line end, against the page's byte budget
                            loaded_bytes = content.first_page.byte_count + line_start;
                            // Stopping here leaves the remaining bytes out of byte_count, so the
                            // first page ends exactly after its last line.
                            if (loaded_line_num >= max_lines)
                            {
                                break;
                            }
                        }
                    }

                    // No line end in a full buffer means a line longer than BufferLength, and
                    // loading stops with LongLine.
                    if (line_start == 0)
                    {
                        content.error = FileLoadingError.LongLine;
                        break;
                    }

                    // Moves the unfinished tail to the front of buf for the next read; e.g. with
                    // 4096 bytes in the buffer and the last line ending at 4000, 96 bytes move.
                    buffered_num = cur_num - line_start;
                    for (int i = 0; i < buffered_num; i++)
                    {
                        buf[i] = buf[i + line_start];
                    }

                    // byte_count grows only by complete lines, which is also what loaded_bytes
                    // measures above.
                    content.first_page.byte_count += line_start;
                    if (is_last)
                    {
                        break;
                    }
                }

                content.first_page.line_count = loaded_line_num;

                stream.Close();
            }
            catch (Exception)
            {
                content.error = FileLoadingError.Unknown;
            }

            content.text = sb.ToString();

            return content;
        }

        /// <summary>
        /// Extends task.PageList past its last page, which must exist, e.g. the first page from
        /// LoadContent; an empty list returns false and leaves the task unchanged. Each call reads
        /// at most ten buffers and counts lines without decoding them. A page closes when it
        /// reaches MaxLinesPerPage lines or MaxBytesPerPage bytes, checked after each line, so a
        /// page can pass the byte limit by part of one line. The list is replaced as a whole at the
        /// end, on error too, keeping the pages completed before the error.
        /// </summary>
        public static bool BuildSpecOfPages (FileLoadingTask task)
        {
            bool has_error = false;
            string file_path = task.FilePath;
            List<FilePageSpec> page_list = task.PageList;
            FileLoadingConfig config = task.Config;

            if (page_list.Count <= 0)
            {
                return false;
            }

            FilePageSpec cursor_page = page_list[page_list.Count - 1];

            List<FilePageSpec> new_page_list = new List<FilePageSpec>();
            foreach (var page_spec in page_list)
            {
                new_page_list.Add(page_spec);
            }

            int max_lines_each_page = config.MaxLinesPerPage;
            int max_bytes_each_page = config.MaxBytesPerPage;
            int buf_len = config.BufferLength;
            byte[] buf = new byte[buf_len];

            FilePageSpec new_page = new FilePageSpec();
            new_page.start_line = cursor_page.start_line + cursor_page.line_count;

            try
            {
                using FileStream stream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
                // Resumes right after the last recorded page. Bytes past its last line end were
                // never counted, so this position is a line start.
                stream.Seek(cursor_page.offset + cursor_page.byte_count, SeekOrigin.Begin);

                new_page.offset = stream.Position;

                int loops = 0;
                int buffered_num = 0;
                do
                {
                    int read_num = buf_len - buffered_num;
                    int cur_num = stream.Read(buf, buffered_num, read_num);
                    cur_num += buffered_num;
                    bool is_last = cur_num < buf_len;
                    if (cur_num <= 0)
                    {
                        task.IsDone = is_last;
                        break;
                    }

                    int line_start = 0;
                    int new_line_start = 0;
                    for (int i = 0; i < cur_num; i++)
                    {
                        if (buf[i] == '\n' || (i + 1 == cur_num && is_last))
                        {
                            line_start = i + 1;
                            new_page.byte_count += line_start - new_line_start;
                            new_page.line_count++;
                            new_line_start = line_start;
                            if (new_page.line_count >= max_lines_each_page || new_page.byte_count >= max_bytes_each_page)
                            {
                                new_page_list.Add(new_page);
                                var old_page = new_page;    
                                new_page = new FilePageSpec();
                                // The next page starts where this one ended, both in lines and in
                                // bytes.
                                new_page.start_line = old_page.start_line + old_page.line_count;
                                new_page.offset = old_page.offset + old_page.byte_count;
                            }
                        }
                    }

                    // No line end in a full buffer means a line longer than BufferLength, which
                    // stops the scan as an error.
                    if (line_start == 0)
                    {
                        has_error = true;
                        break;
                    }

                    buffered_num = cur_num - line_start;
                    for (int i = 0; i < buffered_num; i++)
                    {
                        buf[i] = buf[i + line_start];
                    }

                    if (is_last)
                    {
                        task.IsDone = is_last;
                        break;
                    }

                    loops++;
                } while (loops < 10);

                stream.Close();
            }
            catch (Exception)
            {
                has_error = true;
            }

            // The unfinished page is kept too, also when the ten-buffer limit stopped the scan, so
            // the next call starts after it instead of extending it.
            if (!has_error && new_page.byte_count > 0)
            {
                new_page_list.Add(new_page);
            }

            task.HasError = has_error;
            task.PageList = new_page_list;

            return !has_error;
        }

        /// <summary>
        /// Reads one recorded page with a single Read of byte_count bytes from its offset and
        /// decodes the bytes as a whole with the given encoding.
        /// </summary>
        public static FileContent LoadTextContent(string file_path, FilePageSpec page_spec, Encoding encoding)
        {
            FileContent content = new FileContent();
            content.encoding.Value = encoding;

            int buffer_len = page_spec.byte_count;
            byte[] buf = new byte[buffer_len];

            try
            {
                using FileStream stream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
                stream.Seek(page_spec.offset, SeekOrigin.Begin);

                int cur_num = stream.Read(buf, 0, buffer_len);
                content.loaded_byte_num += cur_num;

                content.text = encoding.GetString(buf, 0, cur_num);

                stream.Close();
            }
            catch (Exception)
            {
                content.error = FileLoadingError.Unknown;
            }

            return content;
        }

        /// <summary>
        /// Returns null on success; otherwise it returns the exception message, or "Unknown Error"
        /// when that message is empty. An existing file is truncated before writing.
        /// Encoding.GetBytes produces no preamble, so a BOM appears only when encoding_id asks for
        /// one, and it is written ahead of the text bytes.
        /// </summary>
        public static string SaveTextContent (string file_text, string file_path, Encoding encoding, FileEncodingId encoding_id)
        {
            string error_message = null;

            try
            {
                byte[] buf = encoding.GetBytes(file_text);
                bool exists = File.Exists(file_path);
                FileStream stream = null;
                if (exists)
                {
                    stream = new FileStream(file_path, FileMode.Truncate, FileAccess.Write);
                }
                else
                {
                    stream = new FileStream(file_path, FileMode.OpenOrCreate, FileAccess.Write);
                }

                byte[] bom_utf8 = new byte[]{ 0xEF, 0xBB, 0xBF };
                byte[] bom_utf16_be = new byte[] { 0xFE, 0xFF };
                byte[] bom_utf16_le = new byte[] { 0xFF, 0xFE };

                switch (encoding_id)
                {
                    case FileEncodingId.UTF8_BOM:
                        {
                            stream.Write(bom_utf8, 0, bom_utf8.Length);
                        }
                        break;
                    case FileEncodingId.UTF16_BE_BOM:
                        {
                            stream.Write(bom_utf16_be, 0, bom_utf16_be.Length);
                        }
                        break;
                    case FileEncodingId.UTF16_LE_BOM:
                        {
                            stream.Write(bom_utf16_le, 0, bom_utf16_le.Length);
                        }
                        break;
                    default:
                        break;
                }

                stream.Write(buf, 0, buf.Length);
                stream.Close();
            }
            catch (Exception exc)
            {
                error_message = exc.Message;
                if (String.IsNullOrEmpty(error_message))
                {
                    error_message = "Unknown Error";
                }
            }

            return error_message;
        }

        // for binary file
        public static FileContent LoadBinaryContent(string file_path, long offset, int byte_count)
        {
            // Dumps byte_count bytes from offset as hex rows; the result is reported as ASCII
            // text.
            FileContent content = new FileContent();
            StringBuilder sb = new StringBuilder();

            int buffer_len = byte_count;
            byte[] buf = new byte[buffer_len];
            int loaded_row_num = 0;

            try
            {
                using FileStream stream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
                stream.Seek(offset, SeekOrigin.Begin);

                int cur_num = stream.Read(buf, 0, buffer_len);
                content.loaded_byte_num += cur_num;

                loaded_row_num = BuildTextForBinary(sb, buf, cur_num, loaded_row_num);

                stream.Close();
            }
            catch (Exception)
            {
                content.error = FileLoadingError.Unknown;
            }

            content.text = sb.ToString();
            content.encoding.Value = Encoding.ASCII;

            return content;
        }

        /// <summary>
        /// Appends 16 bytes per row: each byte as two hex digits and a space, then three spaces and
        /// the bytes as characters, with '?' for anything below 32 or above 126. A row is finished
        /// when the next row starts or after the loop, so the last row has no line break. A call
        /// with base_line_num above 0 first ends the previous call's row. The returned count grows
        /// by one at each row break and once for the final row.
        /// </summary>
        static int BuildTextForBinary(StringBuilder text_builder, byte[] buf, int count, int base_line_num)
        {
            int new_line_num = base_line_num;
            StringBuilder txt_buf = new StringBuilder();

            int i;
            for (i = 0; i < count; i++)
            {
                if (i > 0 || base_line_num > 0)
                {
                    if (i % 16 == 0)
                    {
                        text_builder.Append(String.Format("   {0}", txt_buf.ToString()));
                        txt_buf.Clear();
                        text_builder.AppendLine();
                        new_line_num++;
                    }
                }

                text_builder.Append(String.Format("{0:X2} ", buf[i]));
                txt_buf.Append(buf[i] < 32 || buf[i] > 126 ? '?' : (char)buf[i]);
            }

            if (txt_buf.Length > 0)
            {
                // A short last row is padded with three spaces per missing byte so its characters
                // line up; 20 bytes leave 4 in the last row and 12 pads.
                if (i % 16 != 0)
                {
                    int lack = 16 - i % 16;
                    for (int j = 0; j < lack; j++)
                    {
                        text_builder.Append("   ");
                    }
                }

                text_builder.Append(String.Format("   {0}", txt_buf.ToString()));
                new_line_num++;
            }

            return new_line_num;
        }

        /// <summary>
        /// Returns the encoding named by the file's BOM, or default_encoding when there is none.
        /// </summary>
        public static Encoding GetFileEncoding(string file_name, Encoding default_encoding)
        {
            FileStream stream = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            Encoding encoding = GetStreamEncoding(stream, default_encoding);
            stream.Close();
            return encoding;
        }

        /// <summary>
        /// Files under two bytes are not checked. The stream is put back at the position it had on
        /// entry.
        /// </summary>
        public static Encoding GetStreamEncoding(FileStream stream, Encoding default_encoding = null)
        {
            Encoding encoding = default_encoding;
            if (stream != null && stream.Length >= 2)
            {
                long start_pos = stream.Position;

                stream.Seek(0, SeekOrigin.Begin);
                FileEncoding file_encoding = SkipUnicodeBOM(stream);
                if (file_encoding != null && file_encoding.Value != null)
                {
                    encoding = file_encoding.Value;
                }

                stream.Seek(start_pos, SeekOrigin.Begin);
            }
            return encoding;
        }

        // skip 0xEF 0xBB 0xBF
        static FileEncoding SkipUnicodeBOM (FileStream stream)
        {
            FileEncoding encoding = new FileEncoding();
            byte[] buf = new byte[3];

            int len = (int)Math.Min(3, stream.Length);
            stream.Read(buf, 0, len);

            if (buf[0] == 0xFE && buf[1] == 0xFF)
            {
                encoding.Id = FileEncodingId.UTF16_BE_BOM;
                encoding.Value = Encoding.BigEndianUnicode;
                stream.Seek(2, SeekOrigin.Begin);
            }
            else if (buf[0] == 0xFF && buf[1] == 0xFE && buf[2] != 0xFF)
            {
                encoding.Id = FileEncodingId.UTF16_LE_BOM;
                encoding.Value = Encoding.Unicode;
                stream.Seek(2, SeekOrigin.Begin);
            }
            else if (buf[0] == 0xEF && buf[1] == 0xBB && buf[2] == 0xBF)
            {
                encoding.Id = FileEncodingId.UTF8_BOM;
                encoding.Value = Encoding.UTF8;
                stream.Seek(3, SeekOrigin.Begin);
            }
            else
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            return encoding;
        }

        /// <summary>
        /// Checks that the first max_byte_num bytes form UTF-8 sequences. charByte holds the bytes
        /// still expected for the current character. A lead byte's count is its number of leading 1
        /// bits, so 0xC3 gives 2 and must be followed by one byte of the form 10xxxxxx, as 0xA9 is.
        /// A lead of the form 10xxxxxx, or one with more than six 1 bits, fails. A sequence cut off
        /// at the limit fails only when the limit covers the whole array.
        /// </summary>
        static bool IsUTF8Bytes (byte[] data, int max_byte_num)
        {
            int charByte = 1;
            byte curByte = 0;

            for (var k = 0; k < System.Math.Min(max_byte_num, data.Length); k++)
            {
                curByte = data[k];
                if (charByte == 1)
                {
                    if (curByte >= 0x80)
                    {
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByte++;
                        }

                        if (charByte == 1 || charByte > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }

                    charByte--;
                }
            }

            if (data.Length <= max_byte_num && charByte > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any zero byte in the first max_byte_num bytes marks the data as binary.
        /// </summary>
        static bool IsBinary (byte[] data, int max_byte_num)
        {
            bool is_binary = false;
            for (var k = 0; k < System.Math.Min(max_byte_num, data.Length); k++)
            {
                if (data [k] == 0)
                {
                    is_binary = true;
                    break;
                }
            }
            return is_binary;
        }
    }
}
