/*
 * Provides two snippet collections. SnippetList reports one shared language id: Invalid when it is
 * empty, Variable when languages differ. SnippetBindingList adds single-property sorting to a
 * BindingList by sorting its inner list in place and raising a Reset. It also lets callers batch
 * changes with list-change events turned off until EndUpdate resets the bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VASnippetEditor
{
    // Our own list-like class, contains snippets for easier
    // manipulation; extended with a property to return the language id
    internal class SnippetList : List<Snippet>
    {
        public SnippetList() : base() {
        }

        public SnippetList(int size) : base(size) {
        }

        public Snippet.Language LanguageId
        {
            get
            {
                if (this.Count == 0) {
                    return Snippet.Language.Invalid;
                } else if (this.Count == 1) {
                    return this[0].LanguageId;
                }

                // For example, languages A, A, B return Variable at index 2, while A, A return A.
                Snippet.Language ret_lang = this[0].LanguageId;
                for (int i = 1; i < this.Count; i++) {
                    if (this[i].LanguageId != ret_lang) {
                        return Snippet.Language.Variable;
                    }
                }

                return ret_lang;
            }
        }
    }

    // A binding list that can be sorted with other custom rules
    // besides those defined for the Snippet class
    internal class SnippetBindingList : BindingList<Snippet> {
        private bool m_is_sorted;
        private ListSortDirection m_sort_dir;
        private System.ComponentModel.PropertyDescriptor m_sort_prop;

        protected override bool SupportsSortingCore { get { return true; } }
        protected override bool IsSortedCore { get { return m_is_sorted; } }
        protected override ListSortDirection SortDirectionCore { get { return m_sort_dir; } }
        protected override System.ComponentModel.PropertyDescriptor SortPropertyCore { get { return m_sort_prop; } }

        protected override void RemoveSortCore() {
            m_is_sorted = false;
            m_sort_dir = ListSortDirection.Ascending;
            m_sort_prop = null;
        }

        protected override void ApplySortCore(System.ComponentModel.PropertyDescriptor prop, ListSortDirection direction) {
            m_sort_prop = prop;
            m_sort_dir = direction;

            // Sorting needs the inner store to be a List<Snippet>; otherwise the property and
            // direction are stored but IsSortedCore stays unchanged.
            var items = this.Items as List<Snippet>;
            if (items == null) { return; }

            items.Sort(Compare);
            m_is_sorted = true;
            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, -1));
        }

        private int Compare(Snippet lhs, Snippet rhs) {
            var result = DoCompare(lhs, rhs);
            // Descending order negates the ascending result, so nulls come first when ascending
            // and last when descending.
            return m_sort_dir == ListSortDirection.Descending ? -result : result;
        }

        private int DoCompare(Snippet lhs, Snippet rhs) {
            var lv = lhs != null ? m_sort_prop.GetValue(lhs) : null;
            var rv = rhs != null ? m_sort_prop.GetValue(rhs) : null;

            // A null snippet and a null property value both sort before any value.
            if (lv == null) { return rv == null ? 0 : -1; }
            if (rv == null) { return 1; }

            if (lv is System.IComparable) {
                return ((System.IComparable)lv).CompareTo(rv);
            } else if (lv.Equals(rv)) {
                return 0;
            }

            // Values that are neither comparable nor equal are ordered by their ToString text with
            // string.CompareTo, which is culture-sensitive.
            return lv.ToString().CompareTo(rv.ToString());
        }

        private class DispUpdate : IDisposable {
            public DispUpdate(SnippetBindingList list) {
                list.BeginUpdate();
                m_list = list;
            }

            public void Dispose() {
                m_list.EndUpdate();
            }

            private SnippetBindingList m_list;
        }

        /// <summary>
        /// Calls BeginUpdate now and EndUpdate on Dispose, for a using block around bulk edits.
        /// </summary>
        public IDisposable IDisposableUpdate() {
            return new DispUpdate(this);
        }

        public void BeginUpdate() {
            // Besides muting events, this also turns adding, editing and removing back on for the
            // list.
            this.AllowEdit = this.AllowNew = this.AllowRemove = true; this.RaiseListChangedEvents = false;
        }

        public void EndUpdate() {
            this.RaiseListChangedEvents = true;
            // One Reset makes bound views reload once after all the batched changes.
            ResetBindings();
        }
    }
}
