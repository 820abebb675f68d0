/*
 * Keeps a stored argument array and tells whether a new array matches it element by element, using
 * the optional comparer or else Object.Equals. SetAndContinue stores the new array only when it
 * differs, so a caller can skip repeated work when the same arguments come back.
 */
using System;
using System.Collections.Generic;

namespace VASnippetEditor {
    // Compares <args> to a value and remembers current <args>
    internal class ArgsComparer {
        private object[] m_args;
        private IComparer<object> m_comparer;

        public ArgsComparer(params object[] args) {
            m_args = args;
            m_comparer = null;
        }

        public ArgsComparer(IComparer<object> comparer, params object[] args) {
            m_args = args;
            m_comparer = comparer;
        }

        /// <summary>
        /// The same reference matches first, so two nulls are equal; null on one side or a length
        /// mismatch fails. For example, (1, "a") against stored (1, "b") fails at index 1.
        /// </summary>
        public bool Equals(params object[] args) {
            if (args == m_args) {
                return true; // The args are pointing to the same array
            }

            if (args == null || m_args == null || args.Length != m_args.Length) {
                return false;
            }

            if (m_comparer != null) {
                // This is slow as hell because we don't have an IEqualityComparer
                for (int i = 0; i < args.Length; ++i) {
                    if (m_comparer.Compare(args[i], m_args[i]) != 0) {
                        return false;
                    }
                }
            } else {
                for (int i = 0; i < args.Length; ++i) {
                    if (!Object.Equals(args[i], m_args[i])) {
                        return false;
                    }
                }
            }


            return true;
        }

        public void Set(params object[] args) { m_args = args; }

        /// <summary>
        /// Returns true and stores args only when they differ; false leaves the stored array as it
        /// was.
        /// </summary>
        public bool SetAndContinue(params object[] args) {
            if (!this.Equals(args)) {
                Set(args);
                return true;
            }

            return false;
        }
    }
}
