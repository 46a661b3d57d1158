/*
 * Turns a list of Markdown source lines into an HTML page. BuildHtmlText wraps the header and body
 * start from a PageContentBuilder around the output of RenderLines. RenderLines walks the lines
 * once: it hands runs of lines to BuildList and BuildTable and renders headings and paragraph text
 * itself. BuildList and BuildTable return the index of the last line they consumed, and
 * RenderLines resumes after it. ParseHeadingLine, ParseList and GetTableSpec only inspect lines
 * and report levels, offsets and column specs. RenderLine and RenderSubline write rules and inline
 * emphasis, and every output entry is one HTML fragment string in document order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Effidit
{
    /// <summary>
    /// Parse result for one line, filled by ParseHeadingLine or ParseList.
    /// </summary>
    public class LineLevelData
    {
        /// <summary>
        /// Kind of line found; stays Unknown when the parser rejects the line.
        /// </summary>
        public LineType type;
        /// <summary>
        /// Heading level, the number of leading '#' characters; zero when the line is not a
        /// heading.
        /// </summary>
        public int level;
        /// <summary>
        /// Leading whitespace of the line as StartingSpaceCount measures it; BuildList reads its
        /// width to decide whether a line after a blank one continues a list item.
        /// </summary>
        public SpaceData space_data;
        /// <summary>
        /// Index where the text after the heading hashes or the list marker begins.
        /// </summary>
        public int content_start;
        /// <summary>
        /// Exclusive end index of heading text, after trailing spaces and a closing '#' run are cut
        /// off.
        /// </summary>
        public int content_end;
        /// <summary>
        /// Number written before an ordered list marker, e.g. 12 for "12. Item".
        /// </summary>
        public int data;
        public LineLevelData (LineType t = LineType.Unknown)
        {
            this.type = t;
            this.space_data.count = 0;
            this.space_data.len = 0;
        }
    }

    /// <summary>
    /// Column layout parsed from a table's separator line, with column names filled in from the
    /// header line above it.
    /// </summary>
    public class MarkdownTableSpec
    {
        public List<ColumnSpec> ColumnList { get => column_list_; set => column_list_ = value; }

        /// <summary>
        /// Returns zero instead of failing when ColumnList has been set to null.
        /// </summary>
        public int ColumnCount()
        {
            if (column_list_ != null)
            {
                return column_list_.Count;
            }

            return 0;
        }

        List<ColumnSpec> column_list_ = new List<ColumnSpec>();

        public class ColumnSpec
        {
            string name_;
            /// <summary>
            /// Alignment code as GetTableSpec sets it and BuildTable reads it: 0 none, 1 left
            /// (":--"), 2 right ("--:"), 3 center (":-:"). Name holds the trimmed header cell text.
            /// </summary>
            int align_;
            public string Name { set => name_ = value; get => name_; }
            public int Align { set => align_ = value; get => align_; }
            public ColumnSpec () { }
        }
    }

    public class Markdown
    {
        /// <summary>
        /// Writes the header and body start through the builder before any content, then the
        /// rendered fragments one per line, and closes BODY and HTML itself. When rendering yields
        /// no fragments, a "[Empty]" paragraph is written instead.
        /// </summary>
        public static string BuildHtmlText(List<string> lines, PageContentBuilder builder)
        {
            int def_style_type = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<HTML>");

            WebPageStyle styleSpec = new WebPageStyle();
            styleSpec.FontSizeP = 20;
            styleSpec.EnableMathStyle = true;
            string title = "Markdown Document Preview";
            builder.AppendHeader(sb, styleSpec, title);
            builder.AppendBodyStart(sb);

            bool is_empty = true;
            if (def_style_type == 0)
            {
                List<string> output_lines = RenderLines(lines);
                is_empty = output_lines == null || output_lines.Count <= 0;
                foreach (var ol in output_lines)
                {
                    sb.AppendLine(ol);
                }
            }

            if (is_empty)
            {
                sb.AppendLine("<P>[Empty]</P>");
            }

            sb.AppendLine("</BODY>");
            sb.AppendLine("</HTML>");

            return sb.ToString();
        }

        /// <summary>
        /// Walks the lines with one index that list and table handling may move forward. State
        /// carried between lines: pre_type is the kind of the previous rendered line,
        /// para_open_token the closing tag owed for an open paragraph (or null), and new_para_flag
        /// is set by blank lines, rules and kind changes so that the next text line opens a new
        /// &lt;p&gt;. Headings are written outside paragraphs, and any paragraph still open after
        /// the last line is closed.
        /// </summary>
        static List<string> RenderLines (List<string> lines)
        {
            List<string> output_lines = new List<string>();

            LineType pre_type = LineType.Unknown;
            string para_open_token = null;
            bool new_para_flag = true;

            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];

                SpaceData ssc = StartingSpaceCount(line);
                // Measured on the untrimmed line, because the Trim below removes the trailing
                // spaces that mark a line break.
                int esc = EndingSpaceCount(line);
                int ssc_count = ssc.count;

                // An empty or whitespace-only line writes nothing; it only makes the next text
                // line start a new paragraph.
                if (ssc_count >= line.Length)
                {
                    new_para_flag = true;
                    continue;
                }

                char first_ch = line[ssc_count];

                #region check list
                // A possible list marker is tried before any other check.
                if (first_ch == '-' || first_ch == '*' || first_ch == '+' || Char.IsDigit(first_ch))
                {
                    // BuildList returns the index of the last line it used, or i - 1 when this
                    // line does not start a list; the line then falls through to the checks below.
                    // Because a '*' followed by a space starts a list here, a rule written "* * *"
                    // becomes a list item, and only forms such as "***" reach the rule test in
                    // RenderLine.
                    int continued_line = BuildList(output_lines, lines, i);
                    if (continued_line >= i)
                    {
                        i = continued_line;
                        continue;
                    }
                }
                #endregion

                line = line.Trim();
                #region check table
                // A table needs a separator on the following line. Its rows start at i + 2;
                // BuildTable returns the last row used, or i + 1 when there are none, so the
                // loop's increment moves past the whole table.
                if (i + 1 < lines.Count)
                {
                    MarkdownTableSpec ts = GetTableSpec(line, lines[i + 1]);
                    if (ts != null && ts.ColumnCount() > 0)
                    {
                        i = BuildTable(output_lines, ts, lines, i + 2);
                        continue;
                    }
                }
                #endregion

                LineLevelData levelData = null;

                #region check heading
                // line[0] exists because whitespace-only lines were skipped above and Trim removes
                // the same Char.IsWhiteSpace characters. A '#' line that ParseHeadingLine rejects,
                // such as "#tag", keeps a non-heading type and is rendered as paragraph text.
                if (line[0] == '#')
                {
                    levelData = ParseHeadingLine(line);
                }
                #endregion

                StringBuilder sb = new StringBuilder();
                LineType type = levelData != null ? levelData.type : 0;
                // A change of kind, e.g. a text line after a heading, closes any open paragraph
                // before this line is written.
                if (type != pre_type)
                {
                    if (!String.IsNullOrEmpty(para_open_token))
                    {
                        output_lines.Add(para_open_token);
                        para_open_token = null;
                    }
                    // text after a line of another type starts a new paragraph
                    new_para_flag = true;
                }
                pre_type = type;

                if (type == LineType.Heading)
                {
                    // Example: "## Title ##" gives content_start 3 and content_end 8, so len is 5
                    // and the heading text is "Title". A negative length gives an empty heading
                    // instead of an exception.
                    int len = levelData.content_end - levelData.content_start;
                    string content_text = len >= 0 ? line.Substring(levelData.content_start, len) : "";
                    sb.AppendFormat ("<h{0}>{1}</h{0}>", levelData.level, content_text);
                    output_lines.Add(sb.ToString());
                }
                else
                {
                    // Opening a paragraph first writes the closing tag of the one still open, so
                    // one paragraph is closed before the next opens.
                    if (new_para_flag)
                    {
                        if (!String.IsNullOrEmpty(para_open_token))
                        {
                            output_lines.Add(para_open_token);
                        }

                        output_lines.Add("<p>");
                        para_open_token = "</p>";
                    }

                    // the line is trimmed, so its content starts at 0
                    type = RenderLine(sb, line, new SpaceData());
                    // Two or more trailing spaces in the source line end the output line with
                    // <br>, e.g. "text  " becomes "text<br>".
                    if (esc >= 2)
                    {
                        sb.Append("<br>");
                    }
                    output_lines.Add(sb.ToString());
                }

                new_para_flag = false;
                // A rendered rule ends the paragraph flow: the next text line opens a new <p>.
                if (type == LineType.HR)
                {
                    new_para_flag = true;
                }
            }

            if (!String.IsNullOrEmpty(para_open_token))
            {
                output_lines.Add(para_open_token);
            }

            return output_lines;
        }

        /// <summary>
        /// Tests for a horizontal rule starting at space_data.count: the first character must be
        /// '*', the rest may only be '*', spaces or tabs, and there must be at least three '*'. "**
        /// *" gives count 3 and becomes &lt;HR&gt;; in "**bold**" the 'b' resets count to 0, and
        /// the line goes to RenderSubline as inline text. RenderSubline receives the whole string,
        /// not only the part after the skipped whitespace.
        /// </summary>
        static LineType RenderLine (StringBuilder sb, string line_str, SpaceData space_data)
        {
            int start = space_data.count;
            if (line_str.Length >= start + 3 && line_str[start] == '*')
            {
                int count = 1;
                for (int i = start + 1; i < line_str.Length; i++)
                {
                    if (line_str[i] == ' ' || line_str[i] == '\t')
                    {
                        continue;
                    }
                    if (line_str[i] != '*')
                    {
                        count = 0;
                        break;
                    }
                    count++;
                }
                if (count >= 3)
                {
                    sb.Append("<HR>");
                    return LineType.HR;
                }
            }

            return RenderSubline(sb, line_str);
        }

        /// <summary>
        /// Converts emphasis markers in one line and appends the result to sb; it always reports
        /// LineType.Std. A run is one '*', two '*' or two '_'; a single '_' is ordinary text.
        /// written_start is where unwritten text begins, and mark_len is the length of the open
        /// run, 0 when none. A run of the same length as the open one closes it. Any other run
        /// writes the pending text, including the earlier marker, literally and becomes the new
        /// open run. Text left at the end, including an unclosed marker, is appended as it stands.
        /// </summary>
        static LineType RenderSubline(StringBuilder sb, string line_str)
        {
            int written_start = 0;
            int mark_len = 0;
            for (int i = 0; i < line_str.Length; i++)
            {
                char ch = line_str[i];
                // Past the end ch2 is a space, so a marker at the last index counts as a single
                // run.
                char ch2 = (i + 1 < line_str.Length ? line_str[i + 1] : ' ');
                if (ch == '*' || (ch == '_' && ch2 == ch))
                {
                    int new_len = 1;
                    if (ch2 == ch)
                    {
                        i++;
                        new_len = 2;
                    }
                    // Example "a *b* c": the first '*' writes "a " and opens a run of 1 at index
                    // 2. The second, at index 4, gives len 5 - 1 - 3 = 1 and writes "<em>b</em>".
                    // Runs are matched by length only, so "**x__" also becomes <strong>x</strong>.
                    if (new_len > 0 && mark_len == new_len)
                    {
                        sb.Append (new_len == 1 ? "<em>" : "<strong>");
                        int len = i + 1 - mark_len - (written_start + mark_len);
                        sb.Append(line_str.Substring(written_start + mark_len, len));
                        sb.Append(new_len == 1 ? "</em>" : "</strong>");
                        written_start = i + 1;
                        mark_len = 0;
                    }
                    else
                    {
                        // elem_end is the index of the run's first character. Text before it is
                        // written, and the run itself stays pending in case it is never closed.
                        int elem_end = i + 1 - new_len;
                        if (elem_end > written_start)
                        {
                            sb.Append(line_str.Substring(written_start, elem_end - written_start));
                        }
                        written_start = elem_end;
                        mark_len = new_len;
                    }
                }
            }
            if (line_str.Length > written_start)
            {
                sb.Append(written_start == 0 ? line_str : line_str.Substring(written_start));
            }

            return LineType.Std;
        }

        /// <summary>
        /// Counts '#' characters up to the first space as the level, then starts the content at the
        /// first character after that space. Any other character before the space, as in "#tag",
        /// resets the level to 0, and the type stays Unknown. For a heading, a second pass from the
        /// end trims trailing whitespace and a closing '#' run. The run is cut only when whitespace
        /// precedes it, so "## C#" keeps "C#" while "## Title ##" ends at index 8.
        /// </summary>
        static LineLevelData ParseHeadingLine (string line_str)
        {
            LineLevelData data = new LineLevelData (LineType.Unknown);

            bool hash_end = false;
            for (int i = 0; i < line_str.Length; i++)
            {
                char ch = line_str[i];
                if (ch == '#')
                {
                    if (!hash_end)
                    {
                        data.level++;
                    }
                    continue;
                }

                if (ch == ' ')
                {
                    hash_end = true;
                    continue;
                }

                if (hash_end)
                {
                    data.content_start = i;
                    break;
                }
                else
                {
                    data.level = 0;
                    break;
                }
            }

            if (data.level > 0)
            {
                data.type = LineType.Heading;
                data.content_end = line_str.Length;
                bool starting_space = true;
                bool space_mode = false;
                bool mode_end = false;
                // space_mode is set while the trailing '#' run is read, so the whitespace just
                // before that run moves content_end back. mode_end keeps an earlier '#' run from
                // doing the same.
                for (int i = line_str.Length - 1; i >= 0; i--)
                {
                    char ch = line_str[i];
                    if (Char.IsWhiteSpace(ch))
                    {
                        if (starting_space || space_mode)
                        {
                            data.content_end = i;
                        }
                        space_mode = false;
                    }
                    else
                    {
                        starting_space = false;
                        if (ch != '#')
                        {
                            break;
                        }
                        space_mode = mode_end == false || space_mode;
                        mode_end = true;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Recognizes an unordered marker ('-', '*' or '+' followed by a space or tab) or an
        /// ordered one (one to ten digits, a '.', then a space or tab) after any leading
        /// whitespace. Whitespace-only lines get type Std; other non-list lines keep Unknown but
        /// still carry space_data. content_start is moved past the marker and the whitespace after
        /// it, so "12. Item" gives OL, data 12 and content_start 4.
        /// </summary>
        static LineLevelData ParseList (string line_str)
        {
            int line_end = line_str.Length;
            var ssc = StartingSpaceCount(line_str);
            LineLevelData data = new LineLevelData (LineType.Unknown);

            data.space_data = ssc;
            int start = ssc.count;
            if (start >= line_end)
            {
                data.type = LineType.Std;
                return data;
            }
            int content_start = start;

            char ch = line_str[start];
            char ch2 = (start + 1 < line_end) ? line_str[start + 1] : ' ';
            // unordered list (UL)
            if (ch == '-' || ch == '*' || ch == '+')
            {
                if (ch2 != ' ' && ch2 != '\t')
                {
                    return data;
                }
                data.type = LineType.UL;
                content_start = start + 2;
            }
            // ordered list (OL)
            else if (ch >= '0' && ch <= '9')
            {
                int digit_end = start + 1;
                for (int i = start + 1; i < Math.Min(start + 10, line_end); i++)
                {
                    if (line_str[i] < '0' || line_str[i] > '9')
                    {
                        break;
                    }
                    digit_end = i + 1;
                }
                ch2 = line_end > digit_end ? line_str[digit_end] : ' ';
                char ch3 = line_end > digit_end + 1 ? line_str[digit_end + 1] : ' ';
                if (ch2 != '.' || (ch3 != ' ' && ch3 != '\t'))
                {
                    return data;
                }
                data.type = LineType.OL;
                content_start = digit_end + 1;
                data.data = Convert.ToInt32(line_str.Substring(0, digit_end));
            }

            for (int i = content_start; i < line_str.Length; i++)
            {
                char ch_s = line_str[i];
                if (ch_s != ' ' && ch_s != '\t')
                {
                    data.content_start = i;
                    break;
                }
            }

            return data;
        }

        #region checking markdown syntax

        /// <summary>
        /// Returns the column spec when next_line is a table separator and line is a matching
        /// header, otherwise null. The first pass accepts only '-', '|', ':' and whitespace, and it
        /// rejects a '|' that follows another '|' with no '-' between them. The second pass builds
        /// one ColumnSpec per dash run, with its colon alignment. The third pass cuts line into
        /// trimmed cells and names the columns. The header must have exactly as many cells as the
        /// separator has columns.
        /// </summary>
        static MarkdownTableSpec GetTableSpec (string line, string next_line)
        {
            bool has_splitter = false;
            bool has_column = false;
            bool has_align = false;
            for (int i = 0; i < next_line.Length; i++)
            {
                char ch = next_line[i];
                if (ch == '-')
                {
                    has_column = true;
                    has_align = true;
                    continue;
                }


                if (ch == '|')
                {
                    if (!has_align && has_splitter)
                    {
                        return null;
                    }
                    has_splitter = true;
                    has_align = false;
                    continue;
                }

                if (Char.IsWhiteSpace(ch) || ch == ':')
                {
                    continue;
                }
                return null;
            }

            if (!has_column)
            {
                return null;
            }

            MarkdownTableSpec table_spec = new MarkdownTableSpec();
            MarkdownTableSpec.ColumnSpec column_spec = new MarkdownTableSpec.ColumnSpec();

            int column_len = 0;
            bool left_align = false;
            bool right_align = false;
            for (int i = 0; i < next_line.Length; i++)
            {
                char ch = next_line[i];
                if (ch == '|')
                {
                    // A '|' closes a column only once the column has dashes, so a leading pipe
                    // does not create an empty column.
                    if (column_len > 0)
                    {
                        column_spec.Align = left_align ? (right_align ? 3 : 1) : (right_align ? 2 : 0);
                        table_spec.ColumnList.Add(column_spec);

                        column_spec = new MarkdownTableSpec.ColumnSpec();
                        column_len = 0;
                        left_align = false;
                        right_align = false;
                    }
                    continue;
                }

                // A '-' after a trailing ':', as in "-:-", means the colon sat inside the dashes;
                // the table is rejected.
                if (ch == '-')
                {
                    if (right_align)
                    {
                        return null;
                    }
                    column_len++;
                    continue;
                }

                if (ch == ':')
                {
                    // Rejects a second colon on the same side, as in "::--" or "--::".
                    if (column_len == 0 && left_align || column_len > 0 && right_align)
                    {
                        return null;
                    }
                    if (column_len == 0)
                    {
                        left_align = true;
                    }
                    else
                    {
                        right_align = true;
                    }
                }
            }

            if (column_len > 0)
            {
                column_spec.Align = left_align ? (right_align ? 3 : 1) : (right_align ? 2 : 0);
                table_spec.ColumnList.Add(column_spec);
            }

            // Header cells: start and end bound the trimmed text of the current cell. A '|'
            // records a cell when that cell has text or a pipe came before it. "| A | B |" yields
            // "A" and "B": the first pipe only sets has_splitter, and the empty segment after the
            // last pipe is ignored. Inner spaces are kept, as in "First name", and "||" between
            // cells records an empty name.
            has_splitter = false;
            int start = 0;
            int end = 0;
            int col = 0;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (ch == '|')
                {
                    if ((end > start) || has_splitter)
                    {
                        if (col >= table_spec.ColumnCount())
                        {
                            return null;
                        }
                        string col_name = line.Substring(start, end - start);
                        table_spec.ColumnList[col].Name = col_name;
                        col++;

                        start = i + 1;
                        end = i + 1;
                    }
                    has_splitter = true;
                }
                else if (!Char.IsWhiteSpace(ch))
                {
                    if (end <= start)
                    {
                        start = i;
                        end = i + 1;
                    }
                    else
                    {
                        end = i + 1;
                    }
                }
            }
            if (end > start)
            {
                if (col >= table_spec.ColumnCount())
                {
                    return null;
                }
                string col_name = line.Substring(start, end - start);
                table_spec.ColumnList[col].Name = col_name;
                col++;
            }

            // Fewer header cells than separator columns also rejects the table.
            if (col != table_spec.ColumnCount())
            {
                table_spec = null;
            }

            return table_spec;
        }

        /// <summary>
        /// Writes the header row from the spec, then one row per following line, until a line with
        /// no '|' (a blank line included) ends the table. Returns the index of the last row line
        /// used, or start_line - 1, the separator line, when no rows follow.
        /// </summary>
        static int BuildTable (List<string> output_lines, MarkdownTableSpec table_spec, List<string> lines, int start_line)
        {
            int last_line = start_line - 1;
            int column_count = table_spec.ColumnCount();

            output_lines.Add("<TABLE border=\"1px\">");
            output_lines.Add("<TR>");
            for (int i = 0; i < column_count; i++)
            {
                var column_spec = table_spec.ColumnList[i];
                // Codes 1, 2 and 3 map to left, right and center; 0 writes no align attribute.
                if (column_spec.Align > 0)
                {
                    string align = column_spec.Align == 1 ? "left" : (column_spec.Align == 2 ? "right" : "center");
                    output_lines.Add(String.Format("<TH align=\"{1}\">{0}</TH>", column_spec.Name, align));
                }
                else
                {
                    output_lines.Add(String.Format("<TH>{0}</TH>", column_spec.Name));
                }
            }
            output_lines.Add("</TR>");

            for (int i = start_line; i < lines.Count; i++)
            {
                string line = lines[i];

                bool has_splitter = false;
                int start = 0;
                int end = 0;
                int col = 0;

                List<string> col_list = new List<string>();
                // Cells are split as in GetTableSpec's header pass. Scanning stops once
                // column_count cells are found, so text after that is dropped, and a row with
                // fewer cells writes fewer <TD> elements.
                for (int k = 0; k < line.Length && col < column_count; k++)
                {
                    char ch = line[k];
                    if (ch == '|')
                    {
                        if ((end > start) || has_splitter)
                        {
                            string col_str = line.Substring(start, end - start);
                            col_list.Add(col_str);
                            col++;

                            start = k + 1;
                            end = k + 1;
                        }
                        has_splitter = true;
                    }
                    else if (!Char.IsWhiteSpace(ch))
                    {
                        if (end <= start)
                        {
                            start = k;
                            end = k + 1;
                        }
                        else
                        {
                            end = k + 1;
                        }
                    }
                }
                if (end > start && col < column_count)
                {
                    string col_str = line.Substring(start, end - start);
                    col_list.Add(col_str);

                    col++;
                }

                if (!has_splitter)
                {
                    break;
                }

                output_lines.Add("<TR>");
                for (int k = 0; k < Math.Min(column_count, col_list.Count); k++)
                {
                    var column_spec = table_spec.ColumnList[k];
                    if (column_spec.Align > 0)
                    {
                        string align = column_spec.Align == 1 ? "left" : (column_spec.Align == 2 ? "right" : "center");
                        output_lines.Add(String.Format("<TD align=\"{1}\">{0}</TD>", col_list[k], align));
                    }
                    else
                    {
                        output_lines.Add(String.Format("<TD>{0}</TD>", col_list[k]));
                    }
                }
                output_lines.Add("</TR>");

                last_line = i;
            }

            output_lines.Add("</TABLE>");
            return last_line;
        }

        /// <summary>
        /// Tries to render a list starting at start_line and returns the index of the last line it
        /// used, or start_line - 1 when that line is not a list item. The open item lives in sb and
        /// gets its &lt;/LI&gt; only when the next item starts or the list ends. ParseList skips
        /// leading whitespace before a marker, so an indented marker starts another item of the
        /// same list. A marker of the other list kind stops the list, and RenderLines then starts
        /// over on that line.
        /// </summary>
        static int BuildList (List<string> output_lines, List<string> lines, int start_line)
        {
            int last_line = start_line - 1;
            StringBuilder sb = null;
            LineType cur_type = LineType.Unknown;
            string ul_end_token = "</UL>";

            for (int i = start_line; i < lines.Count; i++)
            {
                string line = lines[i];

                // Two trailing spaces on the previous line put a <br> into the open item before
                // this line's text; blank lines do not get one.
                if (i > start_line && EndingSpaceCount(lines[i-1]) >= 2 && sb != null && StartingSpaceCount(line).count < line.Length)
                {
                    sb.Append("<br>");
                }

                LineLevelData ld = ParseList(line);

                var t = (ld == null) ? LineType.Unknown : ld.type;
                if (t != LineType.OL && t != LineType.UL)
                {
                    if (i <= start_line)
                    {
                        break;
                    }

                    // Blank lines are skipped without moving last_line, so trailing blank lines
                    // are left to RenderLines, which uses them to end the paragraph.
                    if (ld.space_data.count < line.Length)
                    {
                        string pre_line = lines[i - 1];
                        var pre_ssc = StartingSpaceCount(pre_line);
                        // A non-list line right after a list line continues the item whatever its
                        // indent. After a blank line it needs a whitespace width of 4 or more (a
                        // tab counts 4); otherwise the list ends.
                        if (pre_ssc.count >= pre_line.Length)
                        {
                            if (ld.space_data.len < 4)
                            {
                                break;
                            }
                            if (sb != null)
                            {
                                sb.Append("<br>");
                            }
                        }

                        // The item text so far is written without </LI>. The continuation goes
                        // into a fresh builder, which the next item or the end of the list closes.
                        if (sb != null)
                        {
                            output_lines.Add(sb.ToString());
                        }
                        sb = new StringBuilder();

                        RenderLine(sb, line, ld.space_data);
                        last_line = i;
                    }
                }
                else
                {
                    if (i == start_line)
                    {
                        cur_type = t;
                        // An ordered list not numbered 1 starts only on the first line or after a
                        // blank line, so text like "1999. was" inside a paragraph stays text.
                        if (t == LineType.OL && ld.data != 1 && start_line > 0)
                        {
                            string pre_line = lines[start_line - 1];
                            var pre_ssc = StartingSpaceCount(pre_line);
                            if (pre_ssc.count < pre_line.Length)
                            {
                                break;
                            }
                        }

                        ul_end_token = (t == LineType.OL) ? "</OL>" : "</UL>";
                        string str_start = (t == LineType.OL) ? "<OL>" : "<UL>";
                        if (t == LineType.OL && ld.data != 1)
                        {
                            // E.g. "3. a" opens <OL start="3">.
                            str_start = String.Format("<OL start=\"{0}\">", ld.data);
                        }
                        output_lines.Add(str_start);
                    }
                    else if (t != cur_type)
                    {
                        break;
                    }

                    string line_str = line.Substring(ld.content_start);

                    if (sb != null)
                    {
                        sb.Append("</LI>");
                        output_lines.Add(sb.ToString());
                    }
                    sb = new StringBuilder();
                    sb.Append("<LI>");
                    RenderSubline(sb, line_str);
                    last_line = i;
                }
            }

            // Closing tags are written only when at least one line was used.
            if (last_line >= start_line)
            {
                if (sb != null)
                {
                    sb.Append("</LI>");
                    output_lines.Add(sb.ToString());
                }
                output_lines.Add(ul_end_token);
            }

            return last_line;
        }

        /// <summary>
        /// count is the number of leading white-space characters, and len is their width, with each
        /// tab adding tab_size. A tab, two spaces and "x" give count 3 and len 6. A count equal to
        /// the line length marks a blank line for callers.
        /// </summary>
        static SpaceData StartingSpaceCount (string line_str, int tab_size = 4)
        {
            SpaceData data;
            data.count = 0;
            data.len = 0;
            for (int i = 0; i < line_str.Length; i++)
            {
                char ch = line_str [i];
                if (!Char.IsWhiteSpace (ch))
                {
                    break;
                }

                data.count++;
                if (ch == '\t')
                {
                    data.len += tab_size;
                }
                else
                {
                    data.len++;
                }
            }

            return data;
        }

        // new_line_required if >= 2
        static int EndingSpaceCount (string line_str)
        {
            int count = 0;
            for (int i = line_str.Length - 1; i >= 0; i--)
            {
                char ch = line_str [i];
                if (ch != ' ')
                {
                    break;
                }
                count++;
            }

            return count;
        }

        #endregion
    }
}
