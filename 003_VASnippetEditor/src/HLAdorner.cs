/*
 * Draws translucent highlight rectangles over character ranges of a TextBox as a WPF adorner.
 * Callers fill the range list through one of the Reset overloads, which each clear the list and
 * request a redraw, and attach the adorner with AddToLayer. OnRender then turns each range into
 * one rectangle per visual line and paints them all in one call with the brush at 20% opacity. The
 * adorner records which layers it joined, so Cleanup can detach from each before dropping its
 * references. Brush must be set before anything is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace VASnippetEditor
{
    public class HLAdorner : Adorner
    {
        /// <summary>
        /// A start character index plus a count of characters; the Match constructor takes the
        /// match's Index and Length.
        /// </summary>
        public struct Range
        {
            int m_first;
            public int First { get { return m_first; } set { m_first = value; } }
            int m_length;
            public int Length { get { return m_length; } set { m_length = value; } }
            public Range(int first, int length)
            {
                m_first = first;
                m_length = length;
            }
            public Range(Match match)
                : this(match.Index, match.Length) { }
        }

        /// <summary>
        /// Layers this adorner has been added to: AddToLayer checks it to avoid adding twice, and
        /// Cleanup walks it to detach, then sets it to null.
        /// </summary>
        List<AdornerLayer> m_layers = new List<AdornerLayer>();

        public List<Range> Ranges { get; set; }
        public TextBox Textbox { get; set; }
        public Brush Brush { get; set; }

        /// <summary>
        /// With no layer given, falls back to the TextBox's adorner layer; returns false if no
        /// layer is found or this adorner was already added to it.
        /// </summary>
        public bool AddToLayer(AdornerLayer layer = null)
        {
            if (layer == null && Textbox != null)
                layer = AdornerLayer.GetAdornerLayer(Textbox);
            if (layer != null && !m_layers.Contains(layer))
            {
                layer.Add(this);
                m_layers.Add(layer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike AddToLayer, there is no membership check: it returns true whenever a layer is
        /// resolved.
        /// </summary>
        public bool RemoveFromLayer(AdornerLayer layer = null)
        {
            if (layer == null && Textbox != null)
                layer = AdornerLayer.GetAdornerLayer(Textbox);
            if (layer != null)
            {
                m_layers.Remove(layer);
                layer.Remove(this);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each Reset overload replaces the whole list rather than merging, then invalidates so
        /// OnRender redraws with the new ranges.
        /// </summary>
        public void Reset()
        {
            Ranges.Clear();
            InvalidateVisual();
        }
        public void Reset(IEnumerable<Range> rngs)
        {
            Ranges.Clear();
            if (rngs != null)
                Ranges.AddRange(rngs);
            InvalidateVisual();
        }
        /// <summary>
        /// One range per match, e.g. a match at index 5 with length 3 covers characters 5 to 7.
        /// </summary>
        public void Reset(IEnumerable<Match> matches)
        {
            Ranges.Clear();
            if (matches != null)
                foreach (var m in matches)
                    Ranges.Add(new Range(m));
            InvalidateVisual();
        }

        public void Cleanup()
        {
            if (m_layers != null)
            {
                // Iterates a copy because RemoveFromLayer removes entries from m_layers during the
                // loop, and changing a list while enumerating it throws.
                foreach (var layer in m_layers.ToList())
                    RemoveFromLayer(layer);
                m_layers.Clear();
                m_layers = null;
            }
            if (Textbox != null)
                Textbox = null;
            Ranges = null;
        }

        public HLAdorner(TextBox tb)
            : base(tb)
        {
            // With hit testing off, clicks and selection pass through the highlight to the TextBox
            // underneath.
            IsHitTestVisible = false;
            Textbox = tb;
            Ranges = new List<Range>();
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Nothing is drawn until ranges, textbox and brush are all set.
            if (Ranges == null || Textbox == null || Brush == null) return;

            if (Ranges.Count > 0)
            {
                TextBox tb = this.Textbox;

                GeometryGroup geometry = new GeometryGroup();
                foreach (Range r in Ranges)
                {
                    int start = r.First;
                    // end is one past the last highlighted character, so the left edge of its rect
                    // marks where the highlight stops.
                    int end = r.First + r.Length;

                    Rect startLocation = tb.GetRectFromCharacterIndex(start);
                    Rect endLocation = tb.GetRectFromCharacterIndex(end);
                    // Equal rounded tops mean start and end sit on the same visual line, so one
                    // rectangle from start's top-left to end's bottom-right covers the range.
                    if (Math.Round(startLocation.Top) == Math.Round(endLocation.Top))
                    {
                        geometry.Children.Add(new RectangleGeometry(new Rect(startLocation.TopLeft, endLocation.BottomRight)));
                    }
                    else
                    {
                        // Handle the multiline case.
                        int firstVisIdx = tb.GetFirstVisibleLineIndex();
                        int lastVisIdx = tb.GetLastVisibleLineIndex();

                        int startLine = tb.GetLineIndexFromCharacterIndex(start);
                        int endLine = tb.GetLineIndexFromCharacterIndex(end);

                        // Lines scrolled out of view are cut off: start moves to the line just
                        // above the first visible one, and end to the line just below the last
                        // visible one, so the per-line loop walks little more than the visible
                        // part.
                        if (startLine < firstVisIdx)
                        {
                            start = tb.GetCharacterIndexFromLineIndex(firstVisIdx - 1);
                            startLocation = tb.GetRectFromCharacterIndex(start);
                        }
                        if (endLine > lastVisIdx)
                        {
                            end = tb.GetCharacterIndexFromLineIndex(lastVisIdx + 1);
                            endLocation = tb.GetRectFromCharacterIndex(end);
                        }

                        double lineHeight = startLocation.Height;
                        // Number of line steps between start and end, e.g. tops 0 and 48 with a
                        // line height of 16 give 3, so the loop draws 4 rectangles.
                        int lines = (int)Math.Round((endLocation.Top - startLocation.Top) / lineHeight);

                        double curLeft = startLocation.Left;
                        double curTop = startLocation.Top;

                        int markerCharIndex = start;

                        for (int i = 0; i <= lines; i++)
                        {
                            int curLine = tb.GetLineIndexFromCharacterIndex(markerCharIndex);

                            int lineStartIndex = tb.GetCharacterIndexFromLineIndex(curLine);
                            int lineLength = tb.GetLineLength(curLine);

                            // Index of the line's last character, clamped to end so the final
                            // rectangle stops where the range ends.
                            int lineEndIndex = lineStartIndex + lineLength - 1;

                            if (lineEndIndex > end)
                                lineEndIndex = end;

                            Rect endOfLineRect = tb.GetRectFromCharacterIndex(lineEndIndex);

                            double curWidth = endOfLineRect.Right - curLeft;

                            // Check if width is 0 (need to chack for round error value because the rendering of width is double)
                            if (Math.Round(curWidth) <= 0)
                                curWidth = 1.0;

                            geometry.Children.Add(new RectangleGeometry(new Rect(curLeft, curTop, curWidth, lineHeight)));

                            // The next line begins right after this line's characters, line break
                            // included.
                            markerCharIndex = lineStartIndex + lineLength;

                            Rect nextLineStart = tb.GetRectFromCharacterIndex(markerCharIndex);

                            curLeft = nextLineStart.Left;
                            curTop = nextLineStart.Top;
                        }
                    }

                }
                // The whole geometry is filled at 20% opacity, letting the text show through.
                drawingContext.PushOpacity(0.2);
                drawingContext.DrawGeometry(Brush, null, geometry);
            }
        }
    }
}
