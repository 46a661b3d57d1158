// Stand-in for the AvalonEdit editor control (not served by any registry here): the editor control.
// A Control that shows its TextArea (a WPF TextBox kept in step with the document) beside a
// line-number margin; written from the callers in src/.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>A 1-based line and column of the view.</summary>
    public struct TextViewPosition
    {
        /// <summary>
        /// AvalonEdit's TextViewPosition also carries VisualColumn and IsAtEndOfLine, and its Line
        /// and Column can be set. This stub keeps only the two read-only values.
        /// </summary>
        public TextViewPosition(int line, int column) { Line = line; Column = column; }
        public TextViewPosition(TextLocation location) : this(location.Line, location.Column) { }
        public int Line { get; }
        public int Column { get; }
    }

    /// <summary>Display options; the view draws the marks for tabs, line ends and control characters.</summary>
    public class TextEditorOptions
    {
        private bool show_end_of_line_, show_tabs_, show_box_for_control_characters_ = true;

        /// <summary>Raised when a mark the view draws is turned on or off.</summary>
        internal event EventHandler Changed;

        public bool InheritWordWrapIndentation { get; set; } = true;
        public double WordWrapIndentation { get; set; }
        public bool ShowColumnRuler { get; set; }
        /// <summary>
        /// Only ShowEndOfLine, ShowTabs and ShowBoxForControlCharacters raise Changed here; setting
        /// any other option notifies nothing. AvalonEdit's TextEditorOptions raises PropertyChanged
        /// for every option.
        /// </summary>
        public bool ShowEndOfLine { get { return show_end_of_line_; } set { show_end_of_line_ = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool ShowTabs { get { return show_tabs_; } set { show_tabs_ = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool ShowSpaces { get; set; }
        public bool ShowBoxForControlCharacters
        {
            get { return show_box_for_control_characters_; }
            set { show_box_for_control_characters_ = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class TextEditor : Control
    {
        private readonly Border border_;
        private readonly LineNumberMargin line_numbers_;

        /// <summary>
        /// The visual tree is built in code here (a Border around a DockPanel), so a control
        /// template set on this editor is not shown. AvalonEdit's TextEditor is templated around a
        /// ScrollViewer and puts its line numbers in TextArea.LeftMargins rather than beside the
        /// view.
        /// </summary>
        public TextEditor()
        {
            TextArea = new TextArea();
            TextArea.DocumentTextChanged += (s, e) => { line_numbers_.Refresh(); TextChanged?.Invoke(this, EventArgs.Empty); };
            line_numbers_ = new LineNumberMargin(TextArea) { Visibility = Visibility.Collapsed };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(line_numbers_, Dock.Left);
            panel.Children.Add(line_numbers_);
            panel.Children.Add(TextArea.TextView);
            border_ = new Border { Child = panel };
            foreach (var (target, source) in new[] {
                (Border.BackgroundProperty, BackgroundProperty), (Border.BorderBrushProperty, BorderBrushProperty),
                (Border.BorderThicknessProperty, BorderThicknessProperty), (Border.PaddingProperty, PaddingProperty) })
                border_.SetBinding(target, new Binding(source.Name) { Source = this });
            TextArea.SetBinding(BackgroundProperty, new Binding("Background") { Source = this });
            TextArea.SetBinding(ForegroundProperty, new Binding("Foreground") { Source = this });
            AddVisualChild(border_);
            AddLogicalChild(border_);
            WordWrap = false;
            Options = new TextEditorOptions();
        }

        public event EventHandler TextChanged;

        public TextArea TextArea { get; }
        public TextEditorOptions Options
        {
            get { return TextArea.TextView.Options; }
            set { TextArea.TextView.Options = value; }
        }

        public TextDocument Document
        {
            get { return TextArea.Document; }
            set { TextArea.Document = value; line_numbers_.Refresh(); }
        }

        /// <summary>Setting the text replaces the document's text and starts a new undo history.</summary>
        public string Text
        {
            get { return Document.Text; }
            set { Document.Text = value; TextArea.ClearUndo(); CaretOffset = 0; }
        }

        public int CaretOffset
        {
            get { return TextArea.CaretIndex; }
            set { TextArea.CaretIndex = value; }
        }
        public int SelectionStart
        {
            get { return TextArea.SelectionStart; }
            set { TextArea.SelectionStart = value; }
        }
        public int SelectionLength
        {
            get { return TextArea.SelectionLength; }
            set { TextArea.SelectionLength = value; }
        }
        public string SelectedText { get { return TextArea.SelectedText; } }

        public bool IsReadOnly
        {
            get { return TextArea.IsReadOnly; }
            set { TextArea.IsReadOnly = value; }
        }
        public bool WordWrap
        {
            get { return TextArea.TextWrapping != TextWrapping.NoWrap; }
            set { TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }
        public bool ShowLineNumbers
        {
            get { return line_numbers_.Visibility == Visibility.Visible; }
            set { line_numbers_.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return TextArea.VerticalScrollBarVisibility; }
            set { TextArea.VerticalScrollBarVisibility = value; }
        }
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return TextArea.HorizontalScrollBarVisibility; }
            set { TextArea.HorizontalScrollBarVisibility = value; }
        }

        public void Select(int start, int length) { TextArea.Select(start, length); }
        public void SelectAll() { TextArea.SelectAll(); }
        public void ScrollToVerticalOffset(double offset) { TextArea.ScrollToVerticalOffset(offset); }
        public void BeginChange() { TextArea.BeginChange(); }
        public void EndChange() { TextArea.EndChange(); }
        public void Copy() { TextArea.Copy(); }
        public void Cut() { TextArea.Cut(); }
        public void Paste() { TextArea.Paste(); }
        public bool Undo() { return TextArea.Undo(); }
        public bool Redo() { return TextArea.Redo(); }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return border_; }
        protected override System.Collections.IEnumerator LogicalChildren { get { yield return border_; } }
        protected override Size MeasureOverride(Size available) { border_.Measure(available); return border_.DesiredSize; }
        protected override Size ArrangeOverride(Size final_size) { border_.Arrange(new Rect(final_size)); return final_size; }
    }
}
