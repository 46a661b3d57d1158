// Stand-in for the AvalonEdit editor control (not served by any registry here): the document model.
// Written from the callers in src/; only the members they use, plus the change event the editor needs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A 1-based line and column in a document.</summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column) { Line = line; Column = column; }
        public int Line { get; }
        public int Column { get; }
    }

    /// <summary>One line of a document; Length leaves out the line delimiter.</summary>
    public sealed class DocumentLine
    {
        internal DocumentLine(int number, int offset, int length, int delimiter_length)
        {
            LineNumber = number;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiter_length;
        }
        public int LineNumber { get; }
        public int Offset { get; }
        public int Length { get; }
        public int EndOffset { get { return Offset + Length; } }
        public int DelimiterLength { get; }
        /// <summary>True once an edit has rebuilt the document's lines.</summary>
        public bool IsDeleted { get; internal set; }
    }

    /// <summary>Tells what one change replaced: RemovedLength characters at Offset became InsertedText.</summary>
    public sealed class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, int removed_length, string inserted_text)
        {
            Offset = offset;
            RemovedLength = removed_length;
            InsertedText = inserted_text;
        }
        public int Offset { get; }
        public int RemovedLength { get; }
        public string InsertedText { get; }
    }

    /// <summary>The text of an editor and its lines (delimited by \r\n, \n or \r).</summary>
    public sealed class TextDocument
    {
        private string text_ = "";
        private List<DocumentLine> lines_ = new List<DocumentLine>();

        public TextDocument() { BuildLines(); }

        public event EventHandler<DocumentChangeEventArgs> Changed;

        public string Text
        {
            get { return text_; }
            // A null value becomes empty text here, while AvalonEdit throws ArgumentNullException.
            set { Replace(0, text_.Length, value ?? ""); }
        }
        public int TextLength { get { return text_.Length; } }
        public int LineCount { get { return lines_.Count; } }
        /// <summary>
        /// The wrapper holds the list of the moment, so after an edit it still shows the old lines;
        /// AvalonEdit's Lines follows the document.
        /// </summary>
        public IList<DocumentLine> Lines { get { return new ReadOnlyCollection<DocumentLine>(lines_); } }

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > lines_.Count)
                throw new ArgumentOutOfRangeException(nameof(number));
            return lines_[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            CheckOffset(offset);
            int lo = 0, hi = lines_.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines_[mid].Offset <= offset) lo = mid; else hi = mid - 1;
            }
            return lines_[lo];
        }

        public TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        public string GetText(int offset, int length)
        {
            CheckOffset(offset);
            CheckOffset(offset + length);
            return text_.Substring(offset, length);
        }

        public void Insert(int offset, string text) { Replace(offset, 0, text); }

        public void Replace(int offset, int length, string text)
        {
            CheckOffset(offset);
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length));
            CheckOffset(offset + length);
            text = text ?? "";
            text_ = text_.Substring(0, offset) + text + text_.Substring(offset + length);
            BuildLines();
            // Only Changed is raised; AvalonEdit also raises Changing beforehand and records the
            // edit on its undo stack.
            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, length, text));
        }

        private void CheckOffset(int offset)
        {
            if (offset < 0 || offset > text_.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "offset outside the document");
        }

        private void BuildLines()
        {
            // Every edit marks all old lines deleted, because the lines are rebuilt from scratch;
            // in AvalonEdit only lines the edit removes become deleted, and untouched lines keep
            // their objects.
            foreach (DocumentLine old in lines_)
                old.IsDeleted = true;
            lines_ = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text_.Length; ++i)
            {
                char c = text_[i];
                if (c != '\r' && c != '\n')
                    continue;
                int delimiter = (c == '\r' && i + 1 < text_.Length && text_[i + 1] == '\n') ? 2 : 1;
                lines_.Add(new DocumentLine(lines_.Count + 1, start, i - start, delimiter));
                i += delimiter - 1;
                start = i + 1;
            }
            lines_.Add(new DocumentLine(lines_.Count + 1, start, text_.Length - start, 0));
        }
    }
}
