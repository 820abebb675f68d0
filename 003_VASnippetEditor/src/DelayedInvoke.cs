/*
 * Runs at most one pending action after a delay on a WPF dispatcher through a single
 * DispatcherTimer. BeginAction replaces any earlier action and restarts the timer, and a tick
 * stops the timer and runs the action once. After Cleanup detaches the timer, BeginAction does
 * nothing. Two static properties turn the keyboard repeat settings into millisecond periods.
 */
using System;
using System.Windows.Threading;
using System.Windows;

namespace VASnippetEditor {
    // Invokes an action after a delay on a dispatcher
    internal class DelayedInvoke {
        private object m_mutex;
        private DispatcherTimer m_timer;
        private Action m_action;

        public DelayedInvoke(Dispatcher dispatcher = null,
            DispatcherPriority disp_priority = DispatcherPriority.ApplicationIdle)
        {
            if (dispatcher == null) {
                dispatcher = Dispatcher.CurrentDispatcher;
            }

            m_mutex = new object();
            m_timer = new DispatcherTimer(disp_priority, dispatcher);
            m_timer.Tick += timer_Tick;
        }

        static int? m_key_repeat_delay = null;
        static int? m_key_repeat_speed = null;

        public static int KeyRepeatDelay { // Value in milliseconds
            get {
                if (m_key_repeat_delay.HasValue) { return m_key_repeat_delay.Value; }
                int key_delay = SystemParameters.KeyboardDelay;
                if (key_delay < 0 || key_delay > 3) { key_delay = 0; }
                // KeyboardDelay 0 to 3 maps to 250 to 1000 ms, for example 1 gives 500;
                // out-of-range values give 250. The result is cached.
                m_key_repeat_delay = (key_delay + 1) * 250;
                return m_key_repeat_delay.Value;
            }
        }

        public static int KeyRepeatSpeed {
            get {
                if (m_key_repeat_speed.HasValue) { return m_key_repeat_speed.Value; }
                int speed = SystemParameters.KeyboardSpeed;
                if (speed < 0 || speed > 31) { speed = 31; }
                // Speed 0 to 31 maps linearly from 400 down to 33 ms; for example 15 gives
                // 16*367/31 = 189, plus 33, which is 222.
                m_key_repeat_speed = (31 - speed) * (400 - 33) / 31 + 33;
                return m_key_repeat_speed.Value;
            }
        }

        private void timer_Tick(object sender, EventArgs e) {
            lock (m_mutex) {
                m_timer.Stop();
                if (m_action != null) {
                    Action action = m_action;
                    // Cleared before the call, so an action that calls BeginAction keeps the new
                    // action scheduled.
                    m_action = null;
                    action();
                }
            }
        }

        internal void Cleanup() {
            lock (m_mutex) {
                if (m_timer != null) {
                    m_timer.Stop();
                    m_timer.Tick -= timer_Tick;
                    m_timer = null;
                }

                m_action = null;
            }
        }

        public void BeginAction(int ms_period, Action action) {
            lock (m_mutex) {
                if (m_timer != null) {
                    m_timer.Stop();
                    m_timer.Interval = TimeSpan.FromMilliseconds(ms_period);
                    m_action = action;
                    if (m_action != null) {
                        m_timer.Start();
                    }
                }
            }
        }

        public void CancelPendingAction() {
            this.BeginAction(0, null);
        }
    }
}
