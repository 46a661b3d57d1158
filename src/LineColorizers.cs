/*
 * Supplies AvalonEdit line transformers that recolor parts of the visible text as each document
 * line is rendered. Each class overrides ColorizeLine to pick the span of the line to style, then
 * passes ChangeLinePart a callback that sets brushes, a typeface or decorations on every visual
 * element in that span. SimpleLineColorizer paints one fixed offset range. IniLineColorizer and
 * ShellLineColorizer style whole lines by their first character. ExtLineColorizer styles error and
 * warning spans looked up by line number. Styling objects are built in the constructors and only
 * read while rendering.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace Effidit
{

/// <summary>
/// A simple line-based text colorizer.
/// </summary>
///
public class SimpleLineColorizer : DocumentColorizingTransformer
{
    /// <summary>
    /// Offsets are document offsets forming a half-open range [start, end). With the defaults of 0
    /// and 0 no line overlaps the range, so nothing is colored. Either brush may be null to leave
    /// that property unchanged.
    /// </summary>
    public SimpleLineColorizer(int start_offset = 0, int end_offset = 0,
            SolidColorBrush background_brush = null, SolidColorBrush foreground_brush = null)
    {
        start_offset_ = start_offset;
        end_offset_ = end_offset;
        background_brush_ = background_brush;
        foreground_brush_ = foreground_brush;
    }

    protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
    {
        // The range is clipped to the line so ChangeLinePart never gets offsets outside it.
        // Example: range 10..25 on a line spanning 0..15 gives start 10 and end 15; a line
        // starting at 25 fails the Offset < end test and is skipped.
        if (!line.IsDeleted && line.Offset < end_offset_ && line.EndOffset > start_offset_)
        {
            int start = Math.Max(line.Offset, start_offset_);
            int end = Math.Min(line.EndOffset, end_offset_);
             ChangeLinePart(start, end, ApplyChanges);
        }
    }

    /// <summary>
    /// Called by ChangeLinePart for each visual element in the clipped span; a null brush is
    /// skipped, so the existing color stays.
    /// </summary>
    private void ApplyChanges(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        if (foreground_brush_ != null)
            element.TextRunProperties.SetForegroundBrush(foreground_brush_);

        if (background_brush_ != null)
            element.TextRunProperties.SetBackgroundBrush(background_brush_);
    }

    private int start_offset_;
    private int end_offset_;
    private SolidColorBrush background_brush_;
    private SolidColorBrush foreground_brush_;
}

/// <summary>
/// A Windows-INI line-based text colorizer.
///     Highlight section lines using a different color and a bold typeface.
///     Highlight comment lines using grey color.
/// </summary> 
public class IniLineColorizer : DocumentColorizingTransformer
{
    /// <summary>
    /// Builds the brushes and the bold typeface once, so the per-element callbacks reuse them on
    /// every render.
    /// </summary>
    public IniLineColorizer(bool is_dark_theme, FontFamily font_family)
    {
        this.is_dark_theme_ = is_dark_theme;

        section_foreground_ = new SolidColorBrush(is_dark_theme ? Colors.ForestGreen : Colors.Blue);
        comment_foreground_ = new SolidColorBrush(is_dark_theme ? Colors.Gray : Colors.Gray);

        TextDecoration text_decoration = new TextDecoration();
        text_decoration.Pen = new Pen(Brushes.Blue, 1);
        text_decoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
        text_decoration_collection = new TextDecorationCollection();
        text_decoration_collection.Add(text_decoration);
        
        // Section lines keep the editor's font family but switch to bold weight.
        section_typeface = new Typeface(
            font_family,
            FontStyles.Normal,
            FontWeights.Bold,
            FontStretches.Normal);
    }

    /// <summary>
    /// Only the line's first character decides its kind, so a section header or comment preceded by
    /// whitespace is left unstyled. Empty lines return first, so GetText only reads a character
    /// that belongs to the line.
    /// </summary>
    protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
    {
        var doc = this.CurrentContext.Document;
        if (line.Length <= 0 || doc == null)
            return;

        string ch_str = doc.GetText(line.Offset, 1);
        char ch = string.IsNullOrEmpty(ch_str) ? ' ' : ch_str[0];
        if (ch == '[') // a [section] line?
        {
            ChangeLinePart(line.Offset, line.Offset + line.Length, ApplyChanges_Section); // apply to the ENTIRE line 
            return;
        }
        if (ch == ';') // a comment line?
        {
            ChangeLinePart(line.Offset, line.Offset + line.Length, ApplyChanges_Comment); // apply to the ENTIRE line 
            return;
        }
    }

    /// <summary>
    /// Section lines change both color and weight on each element, while comment lines change color
    /// only.
    /// </summary>
    private void ApplyChanges_Section(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        element.TextRunProperties.SetForegroundBrush(section_foreground_);
        element.TextRunProperties.SetTypeface(section_typeface);
    }

    private void ApplyChanges_Comment(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        element.TextRunProperties.SetForegroundBrush(comment_foreground_);
    }

    private bool is_dark_theme_;
    private SolidColorBrush section_foreground_;
    private SolidColorBrush comment_foreground_;
    private TextDecorationCollection text_decoration_collection;
    private Typeface section_typeface;
}

/// <summary>
/// A Shell-Process-Command or Shell-Process-Argument line-based text colorizer.
///     Highlight comment lines using grey color.
/// </summary> 
public class ShellLineColorizer : DocumentColorizingTransformer
{
    /// <summary>
    /// Works like IniLineColorizer, except that only lines whose first character is '#' are styled,
    /// and only with the comment brush.
    /// </summary>
    public ShellLineColorizer(bool is_dark_theme, FontFamily font_family)
    {
        this.is_dark_theme_ = is_dark_theme;

        comment_foreground_ = new SolidColorBrush(is_dark_theme ? Colors.Gray : Colors.Gray);

        TextDecoration text_decoration = new TextDecoration();
        text_decoration.Pen = new Pen(Brushes.Blue, 1);
        text_decoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
        text_decoration_collection = new TextDecorationCollection();
        text_decoration_collection.Add(text_decoration);
        
        section_typeface = new Typeface(
            font_family,
            FontStyles.Normal,
            FontWeights.Bold,
            FontStretches.Normal);
    }

    /// <summary>
    /// As in IniLineColorizer, only the first character is tested, so an indented '#' line stays
    /// uncolored.
    /// </summary>
    protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
    {
        var doc = this.CurrentContext.Document;
        if (line.Length <= 0 || doc == null)
            return;

        string ch_str = doc.GetText(line.Offset, 1);
        char ch = string.IsNullOrEmpty(ch_str) ? ' ' : ch_str[0];
        // Highlight comment lines using grey color
        if (ch == '#') // a comment line?
        {
            ChangeLinePart(line.Offset, line.Offset + line.Length, ApplyChanges_Comment); // apply to the ENTIRE line 
            return;
        }
    }

    private void ApplyChanges_Comment(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        element.TextRunProperties.SetForegroundBrush(comment_foreground_);
    }

    private bool is_dark_theme_;
    private SolidColorBrush comment_foreground_;
    private TextDecorationCollection text_decoration_collection;
    private Typeface section_typeface;
}

/// <summary>
/// A "highlight errors" line-based text colorizer.
/// </summary> 
///
public class ExtLineColorizer : DocumentColorizingTransformer
{
    /// <summary>
    /// line_dict maps an AvalonEdit line number (1-based) to the hits on that line, whose pos start
    /// and end are offsets within the line. With style 0, each kind draws an underline in the color
    /// of its background brush instead of filling the background. Any other style leaves the
    /// decoration collections null, so the background brushes are used.
    /// </summary>
    public ExtLineColorizer(
        Dictionary<int, List<ErrorItemHit>> line_dict,
        SolidColorBrush error_background = null,
        SolidColorBrush error_foreground = null,
        SolidColorBrush warning_background = null,
        SolidColorBrush warning_foreground = null,
        int style = 0 /* 0: underline; 1: background+foreground */)
    {
        this.line_dict_ = line_dict;
        this.error_background_brush_ = error_background;
        this.error_foreground_brush_ = error_foreground;
        this.warning_background_brush_ = warning_background;
        this.warning_foreground_brush_ = warning_foreground;
        this.style_ = style;

        if (style == 0) // underline
        {   // Support underline
            TextDecoration text_decoration = new TextDecoration();
            // FontRecommended makes the width a multiple of the font's recommended underline
            // thickness rather than a fixed device size.
            text_decoration.Pen = new Pen(error_background, underline_width_);
            text_decoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
            error_decoration_collection_ = new TextDecorationCollection();
            error_decoration_collection_.Add(text_decoration);

            text_decoration = new TextDecoration();
            text_decoration.Pen = new Pen(warning_background, underline_width_);
            text_decoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
            warning_decoration_collection_ = new TextDecorationCollection();
            warning_decoration_collection_.Add(text_decoration);
        }
    }

    protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
    {
        if (line.IsDeleted || line_dict_ == null)
            return;

        // Lines without hits are left untouched; the dictionary is only read here.
        if (!line_dict_.ContainsKey(line.LineNumber))
            return;

        var item_list = line_dict_[line.LineNumber];
        foreach (var hit in item_list)
        {
            // Hit positions are clamped to the line before being turned into document offsets.
            // Example: a line at offset 100 with length 20 and a hit from -2 to 30 yields
            // 100..120. A hit from 25 to 30 yields start 125 and end 120, so it is dropped.
            int start = line.Offset + Math.Max(0, hit.pos.start);
            int end = line.Offset + Math.Min(line.EndOffset - line.Offset, hit.pos.end);
            if (end <= start)
                continue; // invalid

            // The first entry of types sets the level, and 1 means warning. A missing or empty
            // list gives 0, which, like any value other than 1, is drawn as an error.
            var err_level = (hit.item.types == null || hit.item.types.Count <= 0) ? 0 : hit.item.types[0];

            if (err_level == 1) // A warning?
            {
                ChangeLinePart(start, end, ApplyChanges_Warning);
                continue;
            }

            // An error (or unknown)
            ChangeLinePart(start, end, ApplyChanges_Error);
            continue;
        }
    }

    /// <summary>
    /// The foreground applies in both styles. The underline, when built, takes precedence over the
    /// background fill, so the two never combine.
    /// </summary>
    private void ApplyChanges_Error(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        if (error_foreground_brush_ != null)
            element.TextRunProperties.SetForegroundBrush(error_foreground_brush_);
        if (error_decoration_collection_ != null)
            element.TextRunProperties.SetTextDecorations(error_decoration_collection_);
        else if (error_background_brush_ != null)
            element.TextRunProperties.SetBackgroundBrush(error_background_brush_);
    }

    private void ApplyChanges_Warning(ICSharpCode.AvalonEdit.Rendering.VisualLineElement element)
    {
        if (warning_foreground_brush_ != null)
            element.TextRunProperties.SetForegroundBrush(warning_foreground_brush_);
        if (warning_decoration_collection_ != null)
            element.TextRunProperties.SetTextDecorations(warning_decoration_collection_);
        else if (warning_background_brush_ != null)
            element.TextRunProperties.SetBackgroundBrush(warning_background_brush_);
    }

    /// <summary>
    /// Replaced by the constructor's argument, which may be null; ColorizeLine then does nothing.
    /// </summary>
    private Dictionary<int, List<ErrorItemHit>> line_dict_ = new Dictionary<int, List<ErrorItemHit>>();
    private SolidColorBrush error_background_brush_;
    private SolidColorBrush error_foreground_brush_;
    private SolidColorBrush warning_background_brush_;
    private SolidColorBrush warning_foreground_brush_;

    private TextDecorationCollection error_decoration_collection_;
    private TextDecorationCollection warning_decoration_collection_;

    private int style_;
    /// <summary>
    /// Read by the constructor when the pens are built, since field initializers run before the
    /// constructor body.
    /// </summary>
    private int underline_width_ = 3;
}

}
