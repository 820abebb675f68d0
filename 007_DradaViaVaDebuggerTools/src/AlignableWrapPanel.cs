/*
 * Lays children out left to right in wrapped lines, and within each line groups them into left,
 * centred and right runs. MeasureOverride and ArrangeOverride apply the same line-breaking rule to
 * the children's desired sizes. A child that would overflow the current line starts a new one, and
 * a child wider than the available width gets a line of its own. ArrangeOverride passes each line
 * to ArrangeLine as a half-open index range, and ArrangeLine places each child by its alignment.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;

namespace DradaVia.VaDebuggerTools
{
    class AlignableWrapPanel : Panel
    {
        /// <summary>
        /// Defaults to Left and only affects arrange, so changing it re-runs ArrangeOverride
        /// without a new measure pass; ArrangeLine reads it only for children that are not
        /// FrameworkElements and are not forced left.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment),
            typeof(AlignableWrapPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size();

            UIElementCollection children = InternalChildren;
            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];
                // Each child is measured against the whole constraint, not the space left on the
                // line, so it may report a width larger than the panel.
                child.Measure(constraint);
                Size childSize = child.DesiredSize;
                // if the limit is exceeded
                if (curLineSize.Width + childSize.Width > constraint.Width)
                {
                    // Closing the current line: the panel is as wide as its widest line and as
                    // tall as the sum of its line heights. With width 100 and children 40, 50, 30,
                    // the first line is 90 wide, 30 starts the second, and the panel width is 90.
                    panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
                    panelSize.Height += curLineSize.Height;
                    curLineSize = childSize;
                    // if the child is too wide occupy the whole line
                    if (childSize.Width > constraint.Width)
                    {
                        // The over-wide child is counted as a finished line, and an empty line
                        // starts after it.
                        panelSize.Width = Math.Max(childSize.Width, panelSize.Width);
                        panelSize.Height += childSize.Height;
                        curLineSize = new Size();
                    }
                }
                else
                {
                    curLineSize.Width += childSize.Width;
                    curLineSize.Height = Math.Max(childSize.Height, curLineSize.Height);
                }
            }

            // The last line is never closed inside the loop, so it is added here; with no children
            // both sizes stay zero.
            panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
            panelSize.Height += curLineSize.Height;

            return panelSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            Size curLineSize = new Size();
            double accumulatedHeight = 0;
            UIElementCollection children = InternalChildren;

            int curLine = 0;
            for (int i = 0; i < children.Count; i++)
            {
                Size childSize = children[i].DesiredSize;

                if (curLineSize.Width + childSize.Width > arrangeBounds.Width) //need to switch to another line
                {
                    // The closed line covers children from firstInLine up to, but not including,
                    // i.
                    ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, i, curLine++);

                    accumulatedHeight += curLineSize.Height;
                    curLineSize = childSize;
                    firstInLine = i;

                    if (childSize.Width > arrangeBounds.Width) //the element is wider then the constraint - give it a separate line                    
                    {
                        // The oversized child has its line alone; the next line starts with the
                        // child after it, which the loop then adds as usual.
                        ArrangeLine(accumulatedHeight, childSize, arrangeBounds.Width, i, ++firstInLine, curLine++);
                        accumulatedHeight += childSize.Height;
                        curLineSize = new Size();
                    }
                }
                else //continue to accumulate a line
                {
                    curLineSize.Width += childSize.Width;
                    curLineSize.Height = Math.Max(childSize.Height, curLineSize.Height);
                }
            }

            // After an over-wide last child, firstInLine equals the count, so no empty line is
            // arranged.
            if (firstInLine < children.Count) //arrange the leftover line
                ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, children.Count, curLine++);

            return arrangeBounds;
        }

        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end, int curLine)
        {
            UIElementCollection children = InternalChildren;
            // A line wider than the bounds holds one over-wide child, fitted to the full width.
            if (lineSize.Width > boundsWidth)  // only one child to arrange in line
            {
                if ((end - start) > 0) // line might be empty
                    children[start].Arrange(new Rect(0, y, boundsWidth, lineSize.Height));
                return;
            }

            // Each child goes into one of three buckets by its effective alignment; every bucket
            // keeps the children's order.
            Dictionary<HorizontalAlignment, List<UIElement>> lines = new Dictionary<HorizontalAlignment, List<UIElement>>() { { HorizontalAlignment.Left, new List<UIElement>() }, { HorizontalAlignment.Center, new List<UIElement>() }, { HorizontalAlignment.Right, new List<UIElement>() } };
            for (int i = start; i < end; i++)
            {
                var child = children[i];

                HorizontalAlignment? forced_alignment = null;
                // The first child of a line is always placed left, and so is every later child
                // whose FrameworkElement alignment matches the first child's, so a line led by a
                // centred element starts at the left edge.
                if (i == start)
                {
                    forced_alignment = HorizontalAlignment.Left;
                }
                else if ((child is FrameworkElement) && (children[start] is FrameworkElement) && ((child as FrameworkElement).HorizontalAlignment == (children[start] as FrameworkElement).HorizontalAlignment))
                {
                    forced_alignment = HorizontalAlignment.Left;
                }

                // A child not forced left uses its own HorizontalAlignment if it is a
                // FrameworkElement, otherwise the panel's HorizontalContentAlignment.
                HorizontalAlignment actual_hor_alignment = (forced_alignment == null) ? HorizontalContentAlignment : forced_alignment ?? default(HorizontalAlignment);
                var feChild = child as FrameworkElement;
                if (feChild != null)
                {
                    actual_hor_alignment = (forced_alignment == null) ? feChild.HorizontalAlignment : forced_alignment ?? default(HorizontalAlignment);
                }

                // Stretch has no bucket, so it is rejected here instead of failing on the
                // dictionary lookup.
                if (actual_hor_alignment == HorizontalAlignment.Stretch)
                    throw new InvalidOperationException(HorizontalAlignment.Stretch + " horizontal alignment isn't supported.");

                var line = lines[actual_hor_alignment];
                line.Add(child);
            }

            // The free width is split into two gaps, one after the left run and one after the
            // centred run. With bounds 100 and line width 60 each gap is 20: a left child 20 wide
            // sits at 0, a centred child 20 wide at 40, and a right child 20 wide at 80, ending
            // flush at 100.
            var sideIndent = (boundsWidth - lineSize.Width) / 2;
            double x = 0;
            {
                foreach (var alignment in new HorizontalAlignment[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                {
                    var line = lines[alignment];
                    foreach (var child in line)
                    {
                        // Each child gets its desired width and the full line height.
                        child.Arrange(new Rect(x, y, child.DesiredSize.Width, lineSize.Height));
                        x += child.DesiredSize.Width;
                    }
                    x += sideIndent;
                }
            }
        }
    }
}
