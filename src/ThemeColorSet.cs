/*
 * Groups a theme's colours as plain Color values beside the ColorThemeSpec they belong to, with no
 * logic of its own. Color is a struct, so each colour field always holds a value, and one left
 * unassigned holds the default struct rather than null; a missing entry cannot be told apart from
 * a set one.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Effidit
{
	/// <summary>
	/// A Color set for a specified theme
	/// </summary>
	public class ThemeColorSet
	{
        public ColorThemeSpec ThemeSpec;
		public Color Background;
		public Color Foreground;
		public Color Border;
		public Color TitleBarBackground;
		public Color TitleBarForeground;
		public Color TitleBorder;

		/// <summary>
		/// LinkForeground has no matching brush field in BrushTable.
		/// </summary>
		public Color LinkForeground;
		public Color EditorBackground;
		public Color SelBackground;
		public Color ButtonForeground;
        public Color MenuPopupBorder;
        public Color MenuHighlightedBackground;
        public Color MenuHighlightedForeground;
		public Color TabForeground;
		public Color TabSelBackground;
		public Color TabSelForeground;
		public Color TabControlBorder;
		public Color TabItemClose;
		public Color TabItemCloseHover;
		public Color ButtonCheckedBackground;
		public Color ButtonCheckedBackground2;
		
		public Color ComboBackground;
		public Color ComboMouseOverBackground;
		public Color ComboBorder;
		public Color ComboPopupBackground;
		public Color ComboPopupBorder;
		public Color ComboBackground2;
		public Color ComboBorder2;
		public Color Combo2Background;
		public Color Combo2HoverBackground;
		public Color Combo2Border;
		public Color Combo2PopupBackground;
		public Color Combo2Foreground;
		public Color ScrollBarBackground;
		public Color ScrollBarBorder;
		public Color ScrollBarPageBackground;
		public Color ScrollBarThumbBackground;
		public Color ScrollBarThumbBorder;
		public Color ScrollBarForeground;
		public Color ScrollBarArrowForeground;
		public Color TabScrollBarBackground;
		public Color TabScrollBarPageBackground;
		public Color TabScrollBarThumbBackground;
		public Color TabScrollBarThumbBorder;
		public Color TabScrollBarArrowForeground;
		public Color ElsarioTabText;
		public Color ElsarioTabSelectedText;
		/// <summary>
		/// Unlike the Color fields, this list is a reference that starts null and is not created
		/// here, so code must assign it before adding or reading entries.
		/// </summary>
		public List<ImeColorSpec> ImeBackgroundColors;
	}
}
