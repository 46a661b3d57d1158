using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Effidit
{
    /// <summary>A span of a rich text box between two pointers.</summary>
    public class TextPointerRange
    {
        public TextPointer start;
        public TextPointer end;
    }

    /// <summary>Offsets and colours in a RichTextBox.</summary>
    public static class RichTextBoxHelper
    {
        /// <summary>The number of text characters from the start of the document to the pointer.</summary>
        public static int PointerToOffset(RichTextBox rtb, TextPointer pointer)
        {
            return new TextRange(rtb.Document.ContentStart, pointer).Text.Length;
        }

        /// <summary>The pointer that lies offset text characters after start (or the document end).</summary>
        public static TextPointer GetTextPointAt(TextPointer start, int offset)
        {
            TextPointer pointer = start;
            while (pointer != null && offset > 0)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int run = pointer.GetTextRunLength(LogicalDirection.Forward);
                    if (run >= offset)
                        return pointer.GetPositionAtOffset(offset, LogicalDirection.Forward);
                    offset -= run;
                    pointer = pointer.GetPositionAtOffset(run, LogicalDirection.Forward);
                }
                else
                {
                    TextPointer next = pointer.GetNextContextPosition(LogicalDirection.Forward);
                    if (next == null)
                        break;
                    pointer = next;
                }
            }
            return pointer;
        }

        public static void SetBackgroundColor(RichTextBox rtb, TextPointerRange range, Color color)
        {
            if (range.start == null || range.end == null)
                return;
            new TextRange(range.start, range.end).ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(color));
        }
    }
}
