/*
 * Shows an item's help once the mouse has rested on its control. AddItem hooks each control's
 * mouse events. Every enter or real move restarts one shared timer, and leaving the tracked
 * control stops it. When the timer ticks, the page is asked to show the tip, but only if the page
 * still allows it at that moment. Cleanup stops and disposes the timer and unhooks every control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VAOpsWinNet
{
    // Shows the help of a page's items: on hover, once the mouse has rested on an item's control
    // for the page's HtmlTipHoverTime

    public class HtmlHelp
    {
        private readonly VaOpsPageBase      m_page;
        private readonly List<HtmlHelpItem> m_items = new List<HtmlHelpItem>();
        private readonly Timer              m_timer = new Timer();
        /// <summary>
        /// The item under the mouse and the screen point of its last accepted move; both are null
        /// or stale after a leave or Cleanup.
        /// </summary>
        private HtmlHelpItem                m_hover_item;
        private Point                       m_hover_point;

        public HtmlHelp(VaOpsPageBase page)
        {
            m_page = page;
            m_timer.Tick += OnHoverTime;
        }

        public void AddItem(HtmlHelpItem item)
        {
            m_items.Add(item);
            item.Control.MouseEnter += OnMouseMove;
            item.Control.MouseMove += OnMouseMove;
            item.Control.MouseLeave += OnMouseLeave;
        }

        ///<summary>
        ///Stops hover tracking and detaches from the items' controls
        ///</summary>
        public void Cleanup()
        {
            m_timer.Stop();
            m_timer.Dispose();
            foreach (HtmlHelpItem item in m_items)
            {
                item.Control.MouseEnter -= OnMouseMove;
                item.Control.MouseMove -= OnMouseMove;
                item.Control.MouseLeave -= OnMouseLeave;
            }
            m_items.Clear();
            m_hover_item = null;
        }

        private HtmlHelpItem ItemOf(object control)
        {
            // Matches by reference and gives the first item found for a control, so a control
            // added twice resolves to its first item; null if none matches.
            return m_items.Find(item => item.Control == control);
        }

        // Entering an item's control or moving over it starts the rest period again
        private void OnMouseMove(object sender, EventArgs e)
        {
            Point point = Control.MousePosition;
            // A MouseMove at the same screen point over the same control keeps the running rest
            // period instead of restarting it, so the tip is not delayed by it.
            if (m_hover_item != null && m_hover_item.Control == sender && point == m_hover_point)
            {
                return;
            }
            m_hover_item = ItemOf(sender);
            m_hover_point = point;
            m_timer.Stop();
            // The interval is read on every restart, so a changed HtmlTipHoverTime applies from
            // the next hover; a WinForms Timer throws ArgumentOutOfRangeException for an interval
            // below 1.
            m_timer.Interval = m_page.HtmlTipHoverTime;
            m_timer.Start();
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // A leave from any control but the tracked one is ignored, so it cannot cancel a rest
            // already begun over another item.
            if (m_hover_item != null && m_hover_item.Control == sender)
            {
                m_timer.Stop();
                m_hover_item = null;
            }
        }

        private void OnHoverTime(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot: one rest gives at most one tip, until the
            // mouse moves again.
            m_timer.Stop();
            // The page's state is checked when the rest ends, not when it began, so a page that
            // became inactive meanwhile shows nothing.
            if (m_hover_item != null && m_page.ShowHelpOnHover && m_page.IsActive && !m_page.IsMouseCaptured() && !m_page.IsMouseOverBrowser)
            {
                m_page.OnHtmlTipInternal(m_hover_item.Control, m_hover_item.FileName, true);
            }
        }
    }
}
