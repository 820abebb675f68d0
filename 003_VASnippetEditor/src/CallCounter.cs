/*
 * Counts nested entries into a code path through disposable tokens: each GetDisposable raises a
 * shared counter and disposing the token lowers it. Entering while already inside marks a
 * reinvoke, and ReInvoke reports when the outermost exit has happened after such a nested entry
 * while a Func is stored, so that Func can be run once.
 */
using System;

namespace VASnippetEditor {
    internal class CallCounter<TFunc> {
        class val {
            internal int v;
            internal bool reinvoke;
            internal bool disabled;

            internal void Increase() {
                if (!disabled) {
                    int t = ++v;
                    // Recomputed on every entry: going from 0 to 1 clears the flag, and a nested
                    // entry from 1 to 2 sets it.
                    reinvoke = t > 1;
                }
            }

            internal void Decrease() {
                if (!disabled) {
                    --v;
                }
            }
        }

        private val m_val;

        internal TFunc Func { get; set; }
        /// <summary>
        /// True only while counting is enabled, the count is back at 0, a nested entry happened,
        /// and Func is not its default value.
        /// </summary>
        internal bool ReInvoke { get { return !m_val.disabled
            && m_val.v == 0 && m_val.reinvoke && !Object.Equals(default(TFunc), this.Func); } }

        internal void Disable() {
            Reset(0);
            // Nothing clears this flag, so after Disable the tokens stop changing the count and
            // ReInvoke stays false.
            m_val.disabled = true;
        }

        internal bool IsNested { get { return m_val.v > 1; } }

        internal void Reset(int val) {
            m_val.v = val;
            m_val.reinvoke = false;
            Func = default(TFunc);
        }

        class disp : IDisposable {
            private val m_val;

            internal disp(val v) {
                m_val = v;
                m_val.Increase();
            }

            public void Dispose() {
                m_val.Decrease();
            }
        }

        internal CallCounter(int val) {
            m_val = new val() { v = val };
            m_val.reinvoke = false;
        }

        internal IDisposable GetDisposable() { return new disp(m_val); }
        internal int Count { get { return m_val.v; } }
    }
}
