/*
 * Pairs a brush with a display name and builds a tooltip from a solid brush's color channels, or
 * from the name for any other brush.
 */
using System.Windows.Media;

namespace VASnippetEditor {
    // This class is used to display named brushes
    internal class NamedBrush {
        public Brush Brush { get; set; }
        public string Name { get; set; }

        public string ToolTip {
            get {
                var sb = Brush as SolidColorBrush;
                if (sb != null) {
                    // Alpha is shown only when the color is not fully opaque, for example "R: 255
                    // G: 0 B: 0" for opaque red.
                    if (sb.Color.A != 255) {
                        return string.Format("A: {0} R: {1} G: {2} B: {3}",
                            sb.Color.A, sb.Color.R, sb.Color.G, sb.Color.B);
                    } else {
                        return string.Format("R: {0} G: {1} B: {2}",
                            sb.Color.R, sb.Color.G, sb.Color.B);
                    }
                } else {
                    return Name;
                }
            }
        }
    }
}
