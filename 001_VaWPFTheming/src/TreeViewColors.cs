/*
 * Supplies tree view color keys through static properties of a ColorsBase<TreeViewColors>
 * subclass. Each getter forwards a WPF SystemColors key, its own name and a theme color string to
 * GetColor on every read.
 */
namespace VaWPFTheming
{
    using System.Reflection;
    using System.Windows;


    [Obfuscation(Feature = "renaming", Exclude = true)]
    class TreeViewColors : ColorsBase<TreeViewColors>
    {
        public static object BackgroundColorKey
        {
            get { return GetColor(SystemColors.WindowColorKey, "BackgroundColorKey", "VSCOLOR_WINDOW"); }
        }

        public static object GlyphColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "GlyphColorKey", "VSCOLOR_WINDOWTEXT"); }
        }

        public static object SelectedItemActiveColorKey
        {
            // The third argument here is a percent-delimited string rather than a VSCOLOR name,
            // and it is passed to GetColor unchanged.
            get { return GetColor(SystemColors.HighlightColorKey, "SelectedItemActiveColorKey", "%Highlight%40"); }
        }

        public static object SelectedItemActiveGlyphColorKey
        {
            get { return GetColor(SystemColors.HighlightTextColorKey, "SelectedItemActiveGlyphColorKey", "VSCOLOR_DROPDOWN_GLYPH"); }
        }

        public static object GlyphMouseOverColorKey
        {
            get { return GetColor(SystemColors.MenuTextColorKey, "GlyphMouseOverColorKey", "VSCOLOR_DROPDOWN_MOUSEOVER_GLYPH"); }
        }

        public static object SelectedItemInactiveColorKey
        {
            // Inactive selection uses ControlDarkColorKey where the active case uses
            // HighlightColorKey, while both selected-glyph keys pass the same
            // VSCOLOR_DROPDOWN_GLYPH name.
            get { return GetColor(SystemColors.ControlDarkColorKey, "SelectedItemInactiveColorKey", "%ControlDark%40"); }
        }

        public static object SelectedItemInactiveGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "SelectedItemInactiveGlyphColorKey", "VSCOLOR_DROPDOWN_GLYPH"); }
        }
    }
}
