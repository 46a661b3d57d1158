/*
 * Holds one SolidColorBrush per named theme element as public fields, with no constructor or
 * methods, so every brush is null until other code assigns it. Most field names match the Color
 * fields of ThemeColorSet, but the IME entries here are five separate brushes rather than a list.
 */
using System.Windows.Media;

namespace Effidit
{
    /// <summary>
    /// Brush tabl for theme
    /// </summary>
    public class BrushTable
    {
        /// <summary>
        /// Replacing a field swaps only the reference: elements that already took the old brush
        /// keep it, because plain fields raise no change notification.
        /// </summary>
        public SolidColorBrush Background;
        public SolidColorBrush Foreground;
        public SolidColorBrush Border;
        public SolidColorBrush TitleBarBackground;
        public SolidColorBrush TitleBarForeground;
        public SolidColorBrush TitleBorder;
        public SolidColorBrush EditorBackground;

        /// <summary>
        /// The two ButtonCheckedBackground fields are separate brushes, and nothing here ties one
        /// to the other.
        /// </summary>
        public SolidColorBrush SelBackground;
        public SolidColorBrush ButtonForeground;
        public SolidColorBrush MenuPopupBorder;
        public SolidColorBrush MenuHighlightedBackground;
        public SolidColorBrush MenuHighlightedForeground;
        public SolidColorBrush TabForeground;
        public SolidColorBrush TabSelBackground;
        public SolidColorBrush TabSelForeground;
        public SolidColorBrush TabControlBorder;
        public SolidColorBrush TabItemClose;
        public SolidColorBrush TabItemCloseHover;
        public SolidColorBrush ButtonCheckedBackground;
        public SolidColorBrush ButtonCheckedBackground2;

        /// <summary>
        /// Combo brushes form two families, the Combo and Combo2 prefixes plus the ComboBackground2
        /// and ComboBorder2 variants, and each is an independent field.
        /// </summary>
        public SolidColorBrush ComboBackground;
        public SolidColorBrush ComboMouseOverBackground;
        public SolidColorBrush ComboBorder;
        public SolidColorBrush ComboPopupBackground;
        public SolidColorBrush ComboPopupBorder;
        public SolidColorBrush ComboBackground2;
        public SolidColorBrush ComboBorder2;
        public SolidColorBrush Combo2Background;
        public SolidColorBrush Combo2HoverBackground;
        public SolidColorBrush Combo2Border;
        public SolidColorBrush Combo2PopupBackground;
        public SolidColorBrush Combo2Foreground;
        /// <summary>
        /// The TabScrollBar group below has no Border or Foreground counterpart to these ScrollBar
        /// fields.
        /// </summary>
        public SolidColorBrush ScrollBarBackground;
        public SolidColorBrush ScrollBarBorder;
        public SolidColorBrush ScrollBarPageBackground;
        public SolidColorBrush ScrollBarThumbBackground;
        public SolidColorBrush ScrollBarThumbBorder;
        public SolidColorBrush ScrollBarForeground;
        public SolidColorBrush ScrollBarArrowForeground;
        public SolidColorBrush TabScrollBarBackground;
        public SolidColorBrush TabScrollBarPageBackground;
        public SolidColorBrush TabScrollBarThumbBackground;
        public SolidColorBrush TabScrollBarThumbBorder;
        public SolidColorBrush TabScrollBarArrowForeground;

        public SolidColorBrush ElsarioTabText;
        public SolidColorBrush ElsarioTabSelectedText;

        /// <summary>
        /// IME brushes are five named fields, while ThemeColorSet keeps IME colours as a list, so
        /// filling these from a ThemeColorSet needs a mapping from list entries to names that this
        /// class does not define.
        /// </summary>
        public SolidColorBrush ImePopupBackground;
        public SolidColorBrush ImeBorder;
        public SolidColorBrush ImeSelectedBackground;
        public SolidColorBrush ImeForeground;
        public SolidColorBrush ImeForegroundEx;

    }
}
