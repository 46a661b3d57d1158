// Stand-in for the AvalonEdit editor control (not served by any registry here): the editing surface.
// TextArea is a WPF TextBox kept in step with its TextDocument; the TextBox does the typing, caret,
// selection, clipboard, undo and scrolling.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        private TextDocument document_;
        private bool syncing_ = false;
        private bool from_box_ = false;

        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            BorderThickness = new Thickness(0);
            // a found text stays marked while a dialog has the focus
            IsInactiveSelectionHighlightEnabled = true;
            // with nothing selected, Ctrl+C goes on to the window's copy, which copies the line
            CommandManager.AddPreviewCanExecuteHandler(this, (s, e) =>
            {
                if (e.Command == ApplicationCommands.Copy && SelectionLength == 0)
                {
                    e.ContinueRouting = true;
                    e.Handled = true;
                }
            });
            Caret = new Caret(this);
            Selection = new SimpleSelection(this);
            TextView = new TextView(this);
            TextChanged += OnBoxTextChanged;
            SelectionChanged += OnBoxSelectionChanged;
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            // the box takes text drags only: a file drag goes on to the window, which opens the file
            DragEventHandler pass_file_drag = (s, e) =>
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = e.AllowedEffects;
                    e.Handled = false;
                }
            };
            AddHandler(DragEnterEvent, pass_file_drag, true);
            AddHandler(DragOverEvent, pass_file_drag, true);
            AddHandler(DropEvent, pass_file_drag, true);
            Document = new TextDocument();
        }

        public Caret Caret { get; }
        public Selection Selection { get; }
        public TextView TextView { get; }

        public TextDocument Document
        {
            get { return document_; }
            set
            {
                if (document_ != null)
                    document_.Changed -= OnDocumentChanged;
                document_ = value ?? new TextDocument();
                document_.Changed += OnDocumentChanged;
                // a new document starts a new undo history
                syncing_ = true;
                Text = document_.Text;
                syncing_ = false;
                ClearUndo();
                TextView.Redraw();
            }
        }

        /// <summary>Turning undo off and on again empties its history.</summary>
        internal void ClearUndo()
        {
            IsUndoEnabled = false;
            IsUndoEnabled = true;
        }

        /// <summary>
        /// False while the box has no line layout, as just after a change, when its line queries
        /// fail or come back empty; the redraw then runs once the layout is done.
        /// </summary>
        internal bool HasLayout(Action redraw)
        {
            if (LineCount > 0)
                return true;
            Dispatcher.BeginInvoke(redraw, DispatcherPriority.Background);
            return false;
        }

        /// <summary>Raised after every change of the document, whoever made it.</summary>
        internal event EventHandler DocumentTextChanged;

        // document -> box: the change is replayed on the box, so the box's undo records it and the
        // caret and selection keep their place relative to the text around them; only the change
        // that came from the box is skipped, not the ones its handlers make
        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (from_box_)
            {
                from_box_ = false;
            }
            else
            {
                int sel_start = SelectionStart, sel_end = SelectionStart + SelectionLength;
                int caret = CaretIndex;
                syncing_ = true;
                bool was_read_only = IsReadOnly;
                IsReadOnly = false;
                Select(e.Offset, e.RemovedLength);
                SelectedText = e.InsertedText;
                IsReadOnly = was_read_only;
                syncing_ = false;
                if (sel_end > sel_start)
                {
                    int start = Shift(sel_start, e), end = Shift(sel_end, e);
                    Select(start, end - start);
                }
                else
                {
                    // text inserted at the caret puts the caret after it
                    Select((caret == e.Offset && e.RemovedLength == 0) ? caret + e.InsertedText.Length : Shift(caret, e), 0);
                }
            }
            TextView.Redraw();
            DocumentTextChanged?.Invoke(this, EventArgs.Empty);
        }

        private static int Shift(int offset, DocumentChangeEventArgs e)
        {
            if (offset <= e.Offset)
                return offset;
            if (offset >= e.Offset + e.RemovedLength)
                return offset - e.RemovedLength + e.InsertedText.Length;
            return e.Offset + e.InsertedText.Length;
        }

        // box -> document: typing, paste, undo and redo land in the box first; the changed span is
        // found by comparing the two texts
        private void OnBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // the editor's inner events stay inside it
            e.Handled = true;
            if (syncing_)
                return;
            string old_text = document_.Text, new_text = Text;
            int prefix = 0, max = Math.Min(old_text.Length, new_text.Length);
            while (prefix < max && old_text[prefix] == new_text[prefix])
                ++prefix;
            int suffix = 0;
            while (suffix < max - prefix && old_text[old_text.Length - 1 - suffix] == new_text[new_text.Length - 1 - suffix])
                ++suffix;
            from_box_ = true;
            document_.Replace(prefix, old_text.Length - prefix - suffix,
                              new_text.Substring(prefix, new_text.Length - prefix - suffix));
            from_box_ = false;
        }

        private void OnBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Caret.RaisePositionChanged();
        }

        // raised for extent and viewport changes too; only a move of the offsets is passed on
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            TextView.OnScrollChanged(e.HorizontalChange != 0 || e.VerticalChange != 0);
        }
    }

    /// <summary>The caret of a text area: its offset, line and column.</summary>
    public sealed class Caret
    {
        private readonly TextArea area_;

        internal Caret(TextArea area) { area_ = area; }

        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return area_.CaretIndex; }
            set { area_.CaretIndex = value; }
        }
        public TextLocation Location { get { return area_.Document.GetLocation(Math.Min(Offset, area_.Document.TextLength)); } }
        public TextViewPosition Position { get { return new TextViewPosition(Location); } }
        public int Line { get { return Location.Line; } }

        public void BringCaretToView()
        {
            int line = area_.GetLineIndexFromCharacterIndex(Offset);
            if (line >= 0)
                area_.ScrollToLine(line);
        }

        internal void RaisePositionChanged() { PositionChanged?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>The selected span of a text area.</summary>
    public abstract class Selection
    {
        public abstract TextViewPosition StartPosition { get; }
        public abstract TextViewPosition EndPosition { get; }
    }

    internal sealed class SimpleSelection : Selection
    {
        private readonly TextArea area_;

        internal SimpleSelection(TextArea area) { area_ = area; }

        public override TextViewPosition StartPosition { get { return PositionAt(area_.SelectionStart); } }
        public override TextViewPosition EndPosition { get { return PositionAt(area_.SelectionStart + area_.SelectionLength); } }

        private TextViewPosition PositionAt(int offset)
        {
            return new TextViewPosition(area_.Document.GetLocation(Math.Min(offset, area_.Document.TextLength)));
        }
    }
}
