/*
 * Tracks nested locks through disposable tokens: the first CreateLock raises Lock, disposing the
 * last outstanding token raises Unlock, and Locked reports whether any token is still out. It also
 * carries a string-keyed Options dictionary for callers to share values.
 */
using System;
using System.Collections.Generic;

namespace VASnippetEditor {
    // Use to disable processing on trigger and on enabled,
    // sort of preventing continous update looping
    internal class OptionSwitch {
        private int m_locks;
        public event EventHandler Unlock;
        public event EventHandler Lock;

        public Dictionary<string, object> Options {
            get { return m_opts; }
        }

        private void IncrLocks() {
            int prev_count = m_locks++;
            if (prev_count == 0 && Lock != null) { // First lock signals Lock
                Lock(this, EventArgs.Empty);
            }
        }

        private void DecrLocks() {
            int count = --m_locks;
            if (count == 0 && Unlock != null) { // Last unlock signals Unlock
                Unlock(this, EventArgs.Empty);
            }
        }

        public void Cleanup() {
            // Drops all handlers, so the switch no longer holds references to its subscribers.
            this.Unlock = null;
            this.Lock = null;
        }

        public bool Locked {
            get { return m_locks != 0; }
        }

        class disp_lock : IDisposable {
            private OptionSwitch m_parent;

            public disp_lock(OptionSwitch parent) {
                m_parent = parent;
                m_parent.IncrLocks();
            }

            public void Dispose() {
                m_parent.DecrLocks();
            }
        }

        /// <summary>
        /// Pair each token with exactly one Dispose, usually with a using block, so Lock and Unlock
        /// fire once per outermost lock.
        /// </summary>
        public IDisposable CreateLock() {
            return new disp_lock(this);
        }

        private Dictionary<string, object> m_opts = new Dictionary<string, object>();
    }
}
