/*
 * Draws a red three-stroke frame that fades outward over a WPF element and animates it with
 * DispatcherTimers, either by toggling visibility or by driving opacity along a sine wave. The
 * static methods create a fresh adorner and add it to the element's adorner layer; the instance
 * methods animate an existing adorner. Open-ended animations return a Blinker whose Dispose clears
 * the timer's Tag. On its next tick the handler sees the null Tag, stops the timer, and removes
 * the adorner or restores its earlier state. BlinkElement and Blink stop themselves after a set
 * number of blinks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace VASnippetEditor
{
    class RedAdorner : Adorner
    {
        /// <summary>
        /// Backing field for Visible; OnRender draws nothing while it is false.
        /// </summary>
        private bool m_visible;

        /// <summary>
        /// Used by the static helpers, which always start with the frame shown.
        /// </summary>
        protected RedAdorner(UIElement adornedElement) : base(adornedElement) { Visible = true; }
        internal RedAdorner(UIElement adornedElement, bool initial_visibility) : base(adornedElement) { Visible = initial_visibility; }

        internal bool Visible
        {
            get { return m_visible; }
            // Invalidating makes OnRender run again, so a toggle shows on screen at once.
            set { m_visible = value; this.InvalidateVisual(); }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Visible)
            {
                // Three strokes are drawn, each one unit further out than the last, with opacities
                // 1.0, 0.7 and 0.4, so the frame fades from the element's edge outward.
                Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);
                for (int i = 0; i < 3; ++i)
                {
                    Pen renderPen = new Pen(new SolidColorBrush { Color = System.Windows.Media.Colors.Red, Opacity = 1.0 - (i * 0.3) }, 1);
                    drawingContext.DrawRectangle(null, renderPen, adornedElementRect);
                    adornedElementRect.Inflate(1, 1);
                }
            }
        }
        /// <summary>
        /// Starts one independent sine blink per element, and disposing the result disposes all of
        /// them; Blinker.Current is left pointing at the last element's blinker.
        /// </summary>
        internal static IDisposable BeginSineBlinkElements(IEnumerable<UIElement> adornedElements, int ms_interval, int steps)
        {
            List<IDisposable> disps = new List<IDisposable>();
            foreach (UIElement element in adornedElements)
                disps.Add(BeginSineBlinkElement(element, ms_interval, steps));
            return new MultiDisposable(disps);
        }
        internal static IDisposable BeginSineBlinkElement(UIElement adornedElement, int ms_interval, int steps)
        {
            // The element must already sit under an adorner layer, because GetAdornerLayer returns
            // null when none is found.
            var myAdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            var adorner = new RedAdorner(adornedElement);
            myAdornerLayer.Add(adorner);
            double cycle = Math.PI * 2;
            // Worked example: steps = 20 gives a step of 2π/20. Opacity starts at 0.5, reaches 1.0
            // after 5 ticks and 0.0 after 15, and the wave repeats every 20 ticks, that is, every
            // 20 × ms_interval.
            double cycle_step = cycle / steps;
            double current_in = 0;
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (s, e) =>
            {
                adorner.Opacity = 0.5 * (Math.Sin(current_in) + 1);
                adorner.InvalidateVisual();
                current_in += cycle_step;
                // Wrapping keeps the phase within one cycle so it never grows without bound.
                if (current_in >= cycle)
                    current_in -= cycle;
                // Only Blinker.Dispose clears Tag, so teardown happens on the first tick after
                // disposal. That can be up to one interval later, and it follows that tick's
                // opacity update.
                if (null == dispatcherTimer.Tag)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                    myAdornerLayer.Remove(adorner);
                    myAdornerLayer = null;
                    adorner = null;
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ms_interval);
            // Any non-null Tag marks the timer as live; the value itself is never read.
            dispatcherTimer.Tag = adorner;
            dispatcherTimer.Start();
            return new Blinker(dispatcherTimer);
        }
        internal static IDisposable BeginBlinkElement(UIElement adornedElement, int ms_interval)
        {
            var myAdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            var adorner = new RedAdorner(adornedElement);
            myAdornerLayer.Add(adorner);
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (s, e) =>
            {
                // Each tick flips the frame on or off, so one on-off blink takes two intervals.
                adorner.Visible = !adorner.Visible;
                if (null == dispatcherTimer.Tag)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                    myAdornerLayer.Remove(adorner);
                    myAdornerLayer = null;
                    adorner = null;
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ms_interval);
            dispatcherTimer.Tag = adorner;
            dispatcherTimer.Start();
            return new Blinker(dispatcherTimer);
        }
        /// <summary>
        /// Returns no handle; it removes its own adorner after count blinks.
        /// </summary>
        internal static void BlinkElement(UIElement adornedElement, int ms_interval, int count)
        {
            var myAdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            var adorner = new RedAdorner(adornedElement);
            myAdornerLayer.Add(adorner);
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (s, e) =>
            {
                adorner.Visible = !adorner.Visible;
                // count drops only when the frame turns off. For example, count = 3 at 100 ms ends
                // after six ticks (600 ms), and the frame is hidden before it is removed.
                if (false == adorner.Visible)
                {
                    if (0 == --count)
                    {
                        dispatcherTimer.Stop();
                        dispatcherTimer = null;
                        myAdornerLayer.Remove(adorner);
                        myAdornerLayer = null;
                        adorner = null;
                    }
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ms_interval);
            dispatcherTimer.Tag = adorner;
            dispatcherTimer.Start();
        }
        /// <summary>
        /// Blinks this adorner count times without removing it, and leaves it hidden when the timer
        /// stops.
        /// </summary>
        internal void Blink(int ms_interval, int count)
        {
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (s, e) =>
            {
                this.Visible = !this.Visible;
                if (false == this.Visible)
                {
                    if (0 == --count)
                    {
                        dispatcherTimer.Stop();
                        dispatcherTimer = null;
                    }
                }
            };
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(ms_interval);
            dispatcherTimer.Start();
        }
        internal IDisposable DisposableBlink(int ms_interval)
        {
            var dispatcherTimer = new DispatcherTimer();
            // Captured so that the visibility from before the blink is restored on disposal.
            bool visible_state = this.Visible;
            dispatcherTimer.Tick += (s, e) =>
            {
                this.Visible = !this.Visible;
                if (null == dispatcherTimer.Tag)
                {
                    this.Visible = visible_state;
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ms_interval);
            dispatcherTimer.Tag = 1;//this non-null value allows the periodic timer to know when another has taken over
            dispatcherTimer.Start();
            return new Blinker(dispatcherTimer);
        }
        //continue an existing blink pattern using a sine function
        internal IDisposable DisposableSineBlink(int ms_interval, int steps)
        {
            var dispatcherTimer = new DispatcherTimer();
            double cycle = Math.PI * 2;
            double cycle_step = cycle / steps;
            double current_in = 0;
            // The frame is forced visible so the opacity wave shows; disposal restores both the
            // saved visibility and the saved opacity.
            bool visible_state = this.Visible;
            double opacity_state = this.Opacity;
            this.Visible = true;
            dispatcherTimer.Tick += (s, e) =>
            {
                this.Opacity = 0.5 * (Math.Sin(current_in) + 1);
                this.InvalidateVisual();
                current_in += cycle_step;
                if (current_in >= cycle)
                    current_in -= cycle;
                if (null == dispatcherTimer.Tag)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                    this.Visible = visible_state;
                    this.Opacity = opacity_state;
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ms_interval);
            dispatcherTimer.Tag = 1;//this non-null value allows the periodic timer to know when another has taken over
            dispatcherTimer.Start();
            return new Blinker(dispatcherTimer);
        }
        class Blinker : IDisposable
        {
            /// <summary>
            /// Set by each new Blinker and cleared by any Blinker's Dispose.
            /// </summary>
            internal static Blinker Current = null;
            DispatcherTimer m_timer;
            public Blinker(DispatcherTimer timer) { Blinker.Current = this; m_timer = timer; }
            /// <summary>
            /// Only clears the Tag; the timer keeps running until its next tick sees the null Tag
            /// and stops itself.
            /// </summary>
            public void Dispose() { Blinker.Current = null; m_timer.Tag = null; }
        }
        class MultiDisposable : IDisposable
        {
            IEnumerable<IDisposable> m_disps;
            public MultiDisposable(IEnumerable<IDisposable> disps) { m_disps = disps; }
            /// <summary>
            /// Disposes each wrapped blinker in the order of the list that was passed in.
            /// </summary>
            public void Dispose() { foreach (IDisposable disp in m_disps) disp.Dispose(); }
        }
    }
}
