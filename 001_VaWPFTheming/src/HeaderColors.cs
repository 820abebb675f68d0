/*
 * Exposes the header color keys as static properties on a ColorsBase<HeaderColors> subclass. Each
 * getter passes GetColor a WPF SystemColors resource key, its own property name as a string, and a
 * theme color name. Nothing is cached here, so every read calls GetColor again.
 */
namespace VaWPFTheming
{
    using System.Reflection;
    using System.Windows;


    [Obfuscation(Feature = "renaming", Exclude = true)]
    class HeaderColors : ColorsBase<HeaderColors>
    {
        public static object SeparatorLineColorKey
        {
            // The second argument repeats the property name exactly, so renaming the property
            // without changing this string would leave the two out of step.
            get { return GetColor(SystemColors.ActiveBorderColorKey, "SeparatorLineColorKey", "VSCOLOR_COMMANDBAR_TOOLBAR_SEPARATOR"); }
        }

        public static object DefaultColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "DefaultColorKey", "VSCOLOR_WINDOW"); }
        }

        public static object DefaultTextColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "DefaultTextColorKey", "VSCOLOR_WINDOWTEXT"); }
        }

        public static object MouseOverColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "MouseOverColorKey", "VSCOLOR_WINDOW"); }
        }

        public static object MouseOverTextColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MouseOverTextColorKey", "VSCOLOR_WINDOWTEXT"); }
        }

        public static object MouseDownColorKey
        {
            // The mouse-down state passes the same SystemColors key and theme name as the
            // mouse-over state, so both currently get identical arguments.
            get { return GetColor(SystemColors.ControlLightColorKey, "MouseDownColorKey", "VSCOLOR_WINDOW"); }
        }

        public static object MouseDownTextColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MouseDownTextColorKey", "VSCOLOR_WINDOWTEXT"); }
        }

        public static object GlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "GlyphColorKey", "VSCOLOR_WINDOWTEXT"); }
        }

        public static object MouseOverGlyphColorKey
        {
            // Unlike the other text-colored keys, this pairs ControlTextColorKey with a combo box
            // glyph name instead of VSCOLOR_WINDOWTEXT.
            get { return GetColor(SystemColors.ControlTextColorKey, "MouseOverGlyphColorKey", "VSCOLOR_COMBOBOX_MOUSEOVER_GLYPH"); }
        }
    }
}
