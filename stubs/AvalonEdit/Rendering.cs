// Stand-in for the AvalonEdit editor control (not served by any registry here): the view.
// TextView hosts the text area and answers geometry questions from it. Above the text box, a layer
// that takes no input draws what the line transformers set for the visible lines (backgrounds,
// underlines) and the marks of the view options (tabs, line ends, control characters).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum VisualYPosition { LineTop, TextTop, LineBottom }

    public class TextView : FrameworkElement
    {
        private readonly TextArea area_;
        private readonly ObservableCollection<IVisualLineTransformer> line_transformers_;
        private readonly MarkLayer marks_;
        private TextEditorOptions options_;

        internal TextView(TextArea area)
        {
            area_ = area;
            AddVisualChild(area);
            AddLogicalChild(area);
            marks_ = new MarkLayer(this);
            AddVisualChild(marks_);
            // two slots that the program fills by index (error marks, suggestion marks)
            line_transformers_ = new ObservableCollection<IVisualLineTransformer> { null, null };
            // AvalonEdit's LineTransformers starts empty; the two null slots here are skipped when
            // the marks are drawn.
            line_transformers_.CollectionChanged += (s, e) => Redraw();
        }

        public event EventHandler ScrollOffsetChanged;

        public IList<IVisualLineTransformer> LineTransformers { get { return line_transformers_; } }

        internal TextEditorOptions Options
        {
            get { return options_; }
            set
            {
                if (options_ != null)
                    options_.Changed -= OnOptionsChanged;
                options_ = value;
                options_.Changed += OnOptionsChanged;
                Redraw();
            }
        }

        private void OnOptionsChanged(object sender, EventArgs e) { Redraw(); }

        public Vector ScrollOffset { get { return new Vector(area_.HorizontalOffset, area_.VerticalOffset); } }
        public double VerticalOffset { get { return area_.VerticalOffset; } }
        public double DefaultLineHeight { get { return area_.FontSize * area_.FontFamily.LineSpacing; } }
        /// <summary>The height of the whole text; the box is laid out first, so a change just made counts.</summary>
        public double DocumentHeight
        {
            get
            {
                area_.UpdateLayout();
                return area_.ExtentHeight > 0 ? area_.ExtentHeight : area_.Document.LineCount * DefaultLineHeight;
            }
        }

        /// <summary>The visual line of a document line, or null while it is out of view.</summary>
        public VisualLine GetVisualLine(int document_line_number)
        {
            DocumentLine line = area_.Document.GetLineByNumber(document_line_number);
            int first = area_.GetFirstVisibleLineIndex(), last = area_.GetLastVisibleLineIndex();
            int index = area_.GetLineIndexFromCharacterIndex(line.Offset);
            if (first < 0 || index < first || index > last)
                return null;
            return new VisualLine(this, line);
        }

        public VisualLine GetOrConstructVisualLine(DocumentLine document_line)
        {
            // Each call builds a new line with no elements; AvalonEdit returns a cached visual
            // line, built from its element generators and transformers.
            return new VisualLine(this, document_line);
        }

        public Point GetVisualPosition(TextViewPosition position, VisualYPosition y_position)
        {
            DocumentLine line = area_.Document.GetLineByNumber(position.Line);
            return GetOrConstructVisualLine(line).GetVisualPosition(position.Column - 1, y_position);
        }

        /// <summary>Point of a document offset, in document coordinates (view point plus scroll offset).</summary>
        internal Point PointAt(int offset, VisualYPosition y_position)
        {
            Rect rect = area_.GetRectFromCharacterIndex(Math.Min(offset, area_.Document.TextLength));
            // An offset the box cannot place gives (0, 0) here rather than a real position.
            if (rect.IsEmpty)
                return new Point(0, 0);
            double y = (y_position == VisualYPosition.LineBottom) ? rect.Bottom : rect.Top;
            return new Point(rect.Left, y) + ScrollOffset;
        }

        /// <summary>The marks are drawn anew at the next render.</summary>
        internal void Redraw()
        {
            marks_?.InvalidateVisual();
        }

        /// <summary>Runs the line transformers over the lines in view and draws what they set.</summary>
        private void DrawMarks(DrawingContext dc)
        {
            TextDocument doc = area_.Document;
            if (!area_.HasLayout(Redraw))
                return;
            int last_index = Math.Min(area_.GetLastVisibleLineIndex(), area_.LineCount - 1);
            int first_index = Math.Min(area_.GetFirstVisibleLineIndex(), last_index);
            if (first_index < 0)
                return;
            int first_line = doc.GetLineByOffset(Math.Max(0, Math.Min(doc.TextLength, area_.GetCharacterIndexFromLineIndex(first_index)))).LineNumber;
            int last_line = doc.GetLineByOffset(Math.Max(0, Math.Min(doc.TextLength, area_.GetCharacterIndexFromLineIndex(last_index)))).LineNumber;
            for (int n = first_line; n <= last_line; ++n)
            {
                VisualLine line = new VisualLine(this, doc.GetLineByNumber(n));
                foreach (IVisualLineTransformer transformer in line_transformers_)
                {
                    // Transformers run only for the lines in view and only when this layer
                    // renders; in AvalonEdit they run while visual lines are built.
                    transformer?.Transform(new TextRunConstructionContext(doc, line), line.Elements);
                }
                foreach (VisualLineElement element in line.Elements)
                {
                    // Of what a transformer sets, only the background brush and the first text
                    // decoration are drawn; the foreground brush and typeface leave the text as it
                    // is, unlike AvalonEdit, which applies them to the text run.
                    VisualLineElementTextRunProperties props = element.TextRunProperties;
                    Pen underline = null;
                    if (props.TextDecorations != null && props.TextDecorations.Count > 0)
                    {
                        Pen pen = props.TextDecorations[0].Pen;
                        // The decoration becomes a 1.5-wide line at the bottom of each row,
                        // whatever its location or pen thickness; its pen's brush gives the
                        // colour, else the foreground brush, else the box's foreground.
                        underline = new Pen((pen != null) ? pen.Brush : (props.ForegroundBrush ?? area_.Foreground), 1.5);
                    }
                    foreach (Rect rect in SpanRects(element.Offset, element.Length))
                    {
                        if (props.BackgroundBrush != null)
                        {
                            // above the text, so the text shows through
                            dc.PushOpacity(0.5);
                            dc.DrawRectangle(props.BackgroundBrush, null, rect);
                            dc.Pop();
                        }
                        if (underline != null)
                            dc.DrawLine(underline, rect.BottomLeft, rect.BottomRight);
                    }
                }
                DrawOptionMarks(dc, line.FirstDocumentLine);
            }
        }

        /// <summary>A mark on each tab and line end, and a box around each control character.</summary>
        private void DrawOptionMarks(DrawingContext dc, DocumentLine line)
        {
            if (options_ == null)
                return;
            string text = area_.Document.GetText(line.Offset, line.Length);
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] == '\t' && options_.ShowTabs)
                    DrawMark(dc, "\u2192", line.Offset + i);
                else if (text[i] != '\t' && char.IsControl(text[i]) && options_.ShowBoxForControlCharacters)
                {
                    foreach (Rect rect in SpanRects(line.Offset + i, 1))
                        dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), new Rect(rect.X, rect.Y, Math.Max(rect.Width, area_.FontSize / 2), rect.Height));
                }
            }
            if (options_.ShowEndOfLine && line.DelimiterLength > 0)
                DrawMark(dc, "\u00B6", line.EndOffset);
        }

        private void DrawMark(DrawingContext dc, string mark, int offset)
        {
            Rect rect = area_.GetRectFromCharacterIndex(offset);
            if (!rect.IsEmpty)
                dc.DrawText(LineNumberMargin.Format(area_, this, mark), rect.TopLeft);
        }

        /// <summary>The rectangles of a span in the text box, one for each row it takes.</summary>
        private IEnumerable<Rect> SpanRects(int offset, int length)
        {
            Rect row = Rect.Empty;
            for (int i = offset; i < offset + length; ++i)
            {
                Rect left = area_.GetRectFromCharacterIndex(i), right = area_.GetRectFromCharacterIndex(i, true);
                if (left.IsEmpty || right.IsEmpty)
                    continue;
                Rect character = new Rect(left.TopLeft, right.BottomRight);
                if (!row.IsEmpty && Math.Abs(row.Top - character.Top) > 0.5)
                {
                    yield return row;
                    row = Rect.Empty;
                }
                row.Union(character);
            }
            if (!row.IsEmpty)
                yield return row;
        }

        internal void OnScrollChanged(bool is_offset_changed)
        {
            Redraw();
            if (is_offset_changed)
                ScrollOffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override int VisualChildrenCount { get { return 2; } }
        protected override Visual GetVisualChild(int index) { return (index == 0) ? area_ : marks_; }
        protected override System.Collections.IEnumerator LogicalChildren { get { yield return area_; } }
        protected override Size MeasureOverride(Size available) { area_.Measure(available); marks_.Measure(available); return area_.DesiredSize; }
        protected override Size ArrangeOverride(Size final_size)
        {
            area_.Arrange(new Rect(final_size));
            marks_.Arrange(new Rect(final_size));
            return final_size;
        }

        /// <summary>The layer above the text box; it takes no input.</summary>
        private sealed class MarkLayer : FrameworkElement
        {
            private readonly TextView view_;

            internal MarkLayer(TextView view)
            {
                view_ = view;
                IsHitTestVisible = false;
                ClipToBounds = true;
            }

            protected override void OnRender(DrawingContext dc) { view_.DrawMarks(dc); }
        }
    }

    /// <summary>A document line as shown in the view; a visual column is a character of the line.</summary>
    public sealed class VisualLine
    {
        private readonly TextView view_;

        internal VisualLine(TextView view, DocumentLine line)
        {
            view_ = view;
            FirstDocumentLine = line;
        }

        public DocumentLine FirstDocumentLine { get; }
        internal List<VisualLineElement> Elements { get; } = new List<VisualLineElement>();

        /// <summary>
        /// A visual column always equals the offset within the line here; in AvalonEdit folded
        /// sections and element generators can make the two differ.
        /// </summary>
        public int GetVisualColumn(int relative_text_offset) { return relative_text_offset; }

        public Point GetVisualPosition(int visual_column, VisualYPosition y_position)
        {
            // A column past the line's end is clamped to that end; AvalonEdit places it in virtual
            // space beyond the end instead.
            return view_.PointAt(FirstDocumentLine.Offset + Math.Min(visual_column, FirstDocumentLine.Length), y_position);
        }
    }

    /// <summary>A part of a line with its own text run properties.</summary>
    public class VisualLineElement
    {
        internal VisualLineElement(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }
        internal int Offset { get; }
        internal int Length { get; }
        public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();
    }

    /// <summary>The look asked for a line part.</summary>
    public sealed class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }
        public Brush BackgroundBrush { get; private set; }
        public TextDecorationCollection TextDecorations { get; private set; }
        public Typeface Typeface { get; private set; }

        public void SetForegroundBrush(Brush brush) { ForegroundBrush = brush; }
        public void SetBackgroundBrush(Brush brush) { BackgroundBrush = brush; }
        public void SetTextDecorations(TextDecorationCollection decorations) { TextDecorations = decorations; }
        public void SetTypeface(Typeface typeface) { Typeface = typeface; }
    }

    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        VisualLine VisualLine { get; }
    }

    internal sealed class TextRunConstructionContext : ITextRunConstructionContext
    {
        internal TextRunConstructionContext(TextDocument document, VisualLine line)
        {
            Document = document;
            VisualLine = line;
        }
        public TextDocument Document { get; }
        public VisualLine VisualLine { get; }
    }

    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }

    /// <summary>Base of transformers that colour parts of one document line at a time.</summary>
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        private IList<VisualLineElement> elements_;

        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            CurrentContext = context;
            elements_ = elements;
            ColorizeLine(context.VisualLine.FirstDocumentLine);
            CurrentContext = null;
            elements_ = null;
        }

        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>Applies an action to the part [start_offset, end_offset) of the current line.</summary>
        protected void ChangeLinePart(int start_offset, int end_offset, Action<VisualLineElement> action)
        {
            DocumentLine line = CurrentContext.VisualLine.FirstDocumentLine;
            if (start_offset < line.Offset || end_offset > line.EndOffset || end_offset < start_offset)
                throw new ArgumentOutOfRangeException(nameof(start_offset), "part outside the current line");
            // One new element covers the whole part; AvalonEdit instead splits the line's existing
            // elements at the bounds and applies the action to each piece.
            VisualLineElement element = new VisualLineElement(start_offset, end_offset - start_offset);
            action(element);
            elements_.Add(element);
        }
    }

    /// <summary>Draws the line numbers beside a text area.</summary>
    internal sealed class LineNumberMargin : FrameworkElement
    {
        private readonly TextArea area_;

        internal LineNumberMargin(TextArea area)
        {
            area_ = area;
            // every scroll change, a re-wrap's extent change too, moves the rows
            area.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => InvalidateVisual()));
            area.SizeChanged += (s, e) => InvalidateVisual();
        }

        internal void Refresh() { InvalidateMeasure(); InvalidateVisual(); }

        /// <summary>Text in the area's font, in grey.</summary>
        internal static FormattedText Format(TextArea area, Visual visual, string text)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(area.FontFamily, area.FontStyle, area.FontWeight, area.FontStretch),
                area.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size available)
        {
            return new Size(Format(area_, this, area_.Document.LineCount.ToString()).Width + 8, 0);
        }

        protected override void OnRender(DrawingContext dc)
        {
            TextDocument doc = area_.Document;
            if (!area_.HasLayout(InvalidateVisual))
                return;
            foreach (DocumentLine line in doc.Lines)
            {
                Rect rect = area_.GetRectFromCharacterIndex(line.Offset);
                if (rect.IsEmpty || rect.Bottom < 0)
                    continue;
                if (rect.Top > ActualHeight)
                    break;
                FormattedText number = Format(area_, this, line.LineNumber.ToString());
                dc.DrawText(number, new Point(ActualWidth - 4 - number.Width, rect.Top));
            }
        }
    }
}
