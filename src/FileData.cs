/*
 * Holds the state of one open file in the editor and classifies files by their contents. Set
 * copies every field from another instance. FileLength and EncodingString read the meta and
 * encoding fields, with fallbacks when those are missing. GetFileType first picks a type from the
 * file extension and the binary flag. It then samples the first lines of the text and switches the
 * result to Table when tab use is dense and consistent.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace Effidit
{
    public class FileData
    {
        public string display_name;
        public string file_path;

        public string internal_name;
        public bool is_tutorial;
        public bool is_text_changed;
        public bool cache_is_newer;
        public FileType type;
        // 字体大小
        public int font_size = 16;
        public string content;
        public FileEncodingId encoding_id;
        public string encoding;
        public ContentMeta content_meta;
        public ContentMeta content_cache;
        public DateTime last_write_time;
        // 是否显示内容为预览
        public bool is_in_preview;
        // 是否换行
        public bool is_word_wrap = true;
        // 页面数
        public int page_count = 1;
        // 当前页
        public int current_page = 0;

        // 复制
        public void Set(FileData rhs)
        {
            // Each field, including the view and paging settings, is copied one by one, so any
            // field added to the class must also be added here or copies will lose it.
            this.display_name = rhs.display_name;
            this.file_path = rhs.file_path;
            this.internal_name = rhs.internal_name;
            this.is_tutorial = rhs.is_tutorial;
            this.is_text_changed = rhs.is_text_changed;
            this.cache_is_newer = rhs.cache_is_newer;
            this.type = rhs.type;
            this.font_size = rhs.font_size;
            this.content = rhs.content;
            this.encoding_id = rhs.encoding_id;
            this.encoding = rhs.encoding;
            this.content_meta = rhs.content_meta;
            this.content_cache = rhs.content_cache;
            this.last_write_time = rhs.last_write_time;
            this.is_word_wrap = rhs.is_word_wrap;
            this.is_in_preview = rhs.is_in_preview;
            this.page_count = rhs.page_count;
            this.current_page = rhs.current_page;
        }

        // 文件长度
        public long FileLength()
        {
            // Returns 0 when no meta has been set, instead of failing.
            if (content_meta == null)
                return 0;
            return content_meta.length;
        }

        public static ContentMeta CreateContentMeta(string content_str)
        {
            ContentMeta ret = new ContentMeta();
            ret.Set(content_str);
            return ret;
        }

        public string EncodingString()
        {
            // The name known for encoding_id takes priority; when the lookup gives null, the
            // stored encoding text is returned instead.
            string str = FileEncoding.ToName(encoding_id);
            if (str == null)
                return encoding;
            return str;
        }

        public void SetDisplayName(string str)
        {
            // Names up to 55 characters are kept whole; longer ones become their first 50
            // characters plus "...", so a 60-character name ends up 53 characters long. str must
            // not be null.
            if (str.Length <= 55)
                display_name = str;
            else
                display_name = String.Format("{0}...", str.Substring(0, 50));
        }

        public static FileType GetFileType(FileInfo file_info, FileContent file_content)
        {
            FileType type = FileType.Unknown;
            // Null content counts as not binary, and it also skips the tab analysis below, so only
            // the extension can decide the type.
            bool is_binary = (file_content != null) && file_content.is_binary;
            // The extension is checked before the binary flag, so a binary .pdf file stays Pdf
            // rather than Binary.
            if (file_info.Extension.Equals(".md", StringComparison.OrdinalIgnoreCase))
                type = FileType.Markdown;
            else if (file_info.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                type = FileType.Pdf;
            else if (is_binary)
                type = FileType.Binary;

            // The tab analysis runs only on non-binary content that has text, and it can replace a
            // Markdown or Pdf type taken from the extension with Table.
            if ((!is_binary) && (file_content != null) && (file_content.text != null))
            {
                if (type == FileType.Unknown)
                    type = FileType.Std;
                
                // Ignore big size line file.
                // Parse only limited line.

                List<int> tab_list = new List<int>();
                Dictionary<int, int> tab_dict = new Dictionary<int, int>();
                // A line longer than 64K characters returns at once with the type found so far,
                // which skips table detection. Sampling ends after about 20 lines.
                int LINE_SIZE_LIMIT = 1024 * 64;
                int LINE_COUNT_LIMIT = 20;
                int line_len = 0;
                int line_start = 0;
                int temp_tab = 0;

                for (int i = 0; i < file_content.text.Length; i++)
                {
                    char ch = file_content.text[i];
                    if (ch == '\t')
                    {
                        temp_tab++;
                    }
                    else if (ch == '\n')
                    {
                        // A space as the default makes the carriage-return check fail when the
                        // newline is the very first character.
                        int prev_ch = (' ');
                        if (i > 0)
                        {
                            prev_ch = file_content.text[i - 1];
                        }

                        // The length leaves out a trailing '\r', so CRLF and LF lines measure the
                        // same.
                        int content_len = i - line_start;
                        if (prev_ch == '\r')
                            content_len--;

                        if (content_len > LINE_SIZE_LIMIT)
                            return type;

                        // Only lines ended by '\n' are recorded; a last line with no newline is
                        // never counted.
                        tab_list.Add(temp_tab);

                        // tab_dict counts how many lines share each nonzero tab count.
                        if (temp_tab > 0)
                        {
                            int temp_tab_count = 0;
                            if (tab_dict.TryGetValue(temp_tab, out temp_tab_count))
                            {
                                tab_dict[temp_tab] = 1 + temp_tab_count;
                            }
                            else
                            {
                                tab_dict.Add(temp_tab, 1);
                            }
                        }

                        line_len++;
                        line_start = i + 1;
                        temp_tab = 0;

                        // The scan stops at 20 lines only when the current line has content, so
                        // empty lines after the 20th keep it going.
                        if ((content_len > 0) && (tab_list.Count >= LINE_COUNT_LIMIT))
                            break;
                    }
                }

                int line_count = tab_list.Count;
                int line_with_tab_count = 0;
                int max_tab_count_of_same_size = 0;
                foreach (int temp in tab_list)
                {
                    if (temp > 0)
                        line_with_tab_count++;
                }
                foreach (KeyValuePair<int, int> temp in tab_dict)
                {
                    if (max_tab_count_of_same_size < temp.Value)
                        max_tab_count_of_same_size = temp.Value;
                }

                // Example: with 6 lines, 5 of which contain tabs and 4 of which have exactly 2
                // tabs, 5 >= 6*2/3 = 4 and 4 >= 6/2 = 3, so the file becomes Table.
                if ((line_count >= 2)
                    && (line_with_tab_count >= (line_count * 2 / 3))
                    && (max_tab_count_of_same_size >= (line_count / 2)))
                {
                    type = FileType.Table;
                }
            }

            return type;
        }
    };

}
