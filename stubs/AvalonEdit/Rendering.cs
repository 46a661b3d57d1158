// Stand-in for the AvalonEdit editor control (not served by any registry here): the view.
// TextView hosts the text area and answers geometry questions from it. Line transformers are kept
// and run over the visible lines, but their colours are not painted (a renderer is not rebuilt).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum VisualYPosition { LineTop, TextTop, LineBottom, LineMiddle, TextMiddle, Baseline }

    public class TextView : FrameworkElement
    {
        private readonly TextArea area_;
        private readonly ObservableCollection<IVisualLineTransformer> line_transformers_;

        internal TextView(TextArea area)
        {
            area_ = area;
            AddVisualChild(area);
            AddLogicalChild(area);
            // two slots that the program fills by index (error marks, suggestion marks)
            line_transformers_ = new ObservableCollection<IVisualLineTransformer> { null, null };
            line_transformers_.CollectionChanged += (s, e) => Redraw();
        }

        public event EventHandler ScrollOffsetChanged;

        public IList<IVisualLineTransformer> LineTransformers { get { return line_transformers_; } }
        public Vector ScrollOffset { get { return new Vector(area_.HorizontalOffset, area_.VerticalOffset); } }
        public double VerticalOffset { get { return area_.VerticalOffset; } }
        public double DefaultLineHeight { get { return area_.FontSize * area_.FontFamily.LineSpacing; } }
        public double DocumentHeight
        {
            get { return area_.ExtentHeight > 0 ? area_.ExtentHeight : area_.Document.LineCount * DefaultLineHeight; }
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
            if (rect.IsEmpty)
                return new Point(0, 0);
            double y = (y_position == VisualYPosition.LineTop || y_position == VisualYPosition.TextTop) ? rect.Top
                : (y_position == VisualYPosition.LineBottom ? rect.Bottom : (rect.Top + rect.Bottom) / 2);
            return new Point(rect.Left, y) + ScrollOffset;
        }

        /// <summary>Runs the line transformers over the lines in view.</summary>
        internal void Redraw()
        {
            if (line_transformers_ == null)
                return;
            TextDocument doc = area_.Document;
            int first_char = Math.Max(0, area_.GetCharacterIndexFromLineIndex(Math.Max(0, area_.GetFirstVisibleLineIndex())));
            int last_char = area_.GetLastVisibleLineIndex() < 0 ? doc.TextLength
                : Math.Min(doc.TextLength, area_.GetCharacterIndexFromLineIndex(area_.GetLastVisibleLineIndex()));
            int first_line = doc.GetLineByOffset(Math.Min(first_char, doc.TextLength)).LineNumber;
            int last_line = doc.GetLineByOffset(Math.Max(0, last_char)).LineNumber;
            foreach (IVisualLineTransformer transformer in line_transformers_)
            {
                if (transformer == null)
                    continue;
                for (int n = first_line; n <= last_line; ++n)
                {
                    VisualLine line = new VisualLine(this, doc.GetLineByNumber(n));
                    transformer.Transform(new TextRunConstructionContext(doc, line), line.Elements);
                }
            }
        }

        internal void OnScrollOffsetChanged()
        {
            Redraw();
            ScrollOffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return area_; }
        protected override System.Collections.IEnumerator LogicalChildren { get { yield return area_; } }
        protected override Size MeasureOverride(Size available) { area_.Measure(available); return area_.DesiredSize; }
        protected override Size ArrangeOverride(Size final_size) { area_.Arrange(new Rect(final_size)); return final_size; }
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

        public int GetVisualColumn(int relative_text_offset) { return relative_text_offset; }

        public Point GetVisualPosition(int visual_column, VisualYPosition y_position)
        {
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

    /// <summary>The look asked for a line part (kept, not painted).</summary>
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
            area.TextView.ScrollOffsetChanged += (s, e) => InvalidateVisual();
            area.SizeChanged += (s, e) => InvalidateVisual();
        }

        internal void Refresh() { InvalidateMeasure(); InvalidateVisual(); }

        private FormattedText Format(string text)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(area_.FontFamily, area_.FontStyle, area_.FontWeight, area_.FontStretch),
                area_.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size available)
        {
            return new Size(Format(area_.Document.LineCount.ToString()).Width + 8, 0);
        }

        protected override void OnRender(DrawingContext dc)
        {
            TextDocument doc = area_.Document;
            foreach (DocumentLine line in doc.Lines)
            {
                Rect rect = area_.GetRectFromCharacterIndex(line.Offset);
                if (rect.IsEmpty || rect.Bottom < 0)
                    continue;
                if (rect.Top > ActualHeight)
                    break;
                FormattedText number = Format(line.LineNumber.ToString());
                dc.DrawText(number, new Point(ActualWidth - 4 - number.Width, rect.Top));
            }
        }
    }
}
