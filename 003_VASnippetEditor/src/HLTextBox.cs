/*
 * Text box that highlights the search filter's matches in its text through an HLAdorner.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace VASnippetEditor
{
    public class HLTextBox : TextBox
    {
        HLAdorner m_adorner;
        SF_Searching m_filter;
        Brush m_brush;

        // A null filter clears the highlights; reset also takes the adorner off its layer.
        internal void UpdateHLRanges(SF_Searching filter, Brush brush, bool reset = false)
        {
            m_filter = filter;
            m_brush = brush;
            if (m_adorner == null)
                m_adorner = new HLAdorner(this);

            var matches = new List<Match>();
            for (Match m = filter != null ? filter.GetMatch(Text, 0) : null; m != null; m = filter.GetNextMatch(Text, m))
                matches.Add(m);

            m_adorner.Brush = brush;
            m_adorner.Reset(matches);
            if (reset)
                m_adorner.RemoveFromLayer();
            else
                m_adorner.AddToLayer();
            m_adorner.InvalidateVisual();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (m_filter != null)
                UpdateHLRanges(m_filter, m_brush);
        }
    }
}
