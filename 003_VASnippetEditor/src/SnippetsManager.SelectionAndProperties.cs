/*
 * Keeps the snippet editor's detail fields, code editor and toolbar buttons in step with the
 * selected list entry, and exposes the properties that choose which file, scope and filter the
 * list shows. Setting Current first switches scope or filter so the snippet can be listed, then
 * pushes the selection into the list box, and finally calls ApplySnippetToUI, which copies the
 * snippet's text into the editors and recomputes the toolbar buttons' enabled state. The
 * SNIPPET_LIST marker stands for a multi-item selection, and null means nothing is selected. When
 * an edit field loses focus, KeyboardFocusChanged re-checks validity and sort order. Sorting
 * always ends in EnsureVisibleSelection, which scrolls the selection into view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace VASnippetEditor
{
	internal partial class SnippetsManager
	{
		/// <summary>
		/// Handles three cases. A single snippet fills the fields and unlocks them as far as the
		/// file and snippet allow. SNIPPET_LIST and null both clear and lock the fields, but only
		/// SNIPPET_LIST keeps delete, copy, cut and sort available. With set_text false, only the
		/// read-only flags and buttons are refreshed and the field text is left alone;
		/// KeyboardFocusChanged calls it this way. Any exception is swallowed, so a UI refresh
		/// never throws to its caller.
		/// </summary>
		private void ApplySnippetToUI(Snippet snipp, bool set_text)
		{
			if (m_after_cleanup)
			{
				return;
			}
			try
			{
				bool is_readonly_file = this.IsReadOnlyFile;

				bool focus_list = ContainsFocus(m_window.snippets_grid);

				// Paste needs clipboard content, a writable file, and either the list focused or
				// nothing selected, so pasting is not offered while an edit field holds focus.
				m_btn_paste.IsEnabled = m_clipboard_snippets != null && m_clipboard_snippets.Count > 0 && !is_readonly_file
										&& (focus_list || snipp == null);
				m_btn_new.IsEnabled = !is_readonly_file && SnippetFilter != null ? SnippetFilter.EnableNew : false;
				if (snipp != null && snipp != SNIPPET_LIST)
				{
					if (set_text)
					{
						// Clears the editor handler's highlight ranges before the new snippet's
						// text is assigned.
						m_editor_handler.UpdateHLRanges(null);
						if (m_title_src.Text != snipp.Title)
						{
							// Each assignment detaches its TextChanged handler first, so loading a
							// snippet is not treated as a user edit. The equality check skips the
							// reassignment when the text is already the same.
							m_title_src.TextChanged -= title_src_TextChanged;
							m_title_src.Text = snipp.Title;
							m_title_src.TextChanged += title_src_TextChanged;
						}
						if (m_shortcut_src.Text != snipp.Shortcut)
						{
							m_shortcut_src.TextChanged -= shortcut_src_TextChanged;
							m_shortcut_src.Text = snipp.Shortcut;
							m_shortcut_src.TextChanged += shortcut_src_TextChanged;
						}
						if (m_special_shortcut_src.Text != snipp.SpecialShortcut)
						{
							m_special_shortcut_src.TextChanged -= special_shortcut_src_TextChanged;
							m_special_shortcut_src.Text = snipp.SpecialShortcut;
							m_special_shortcut_src.TextChanged += special_shortcut_src_TextChanged;
						}
						if (m_description_src.Text != snipp.Description)
						{
							m_description_src.TextChanged -= description_src_TextChanged;
							m_description_src.Text = snipp.Description;
							m_description_src.TextChanged += description_src_TextChanged;
						}
						// Documents over 5000 characters are attached later. The editor is emptied
						// now, and the real document is set after DelayedInvoke.KeyRepeatDelay, so
						// rapid selection changes, such as holding an arrow key, only load the
						// last one.
						if (snipp.CodeDocument != null && snipp.CodeDocument.TextLength > 5000)
						{
							m_code_src.TextChanged -= m_code_src_TextChanged;
							m_code_src.Document = null; //clear
							m_code_src.TextChanged += m_code_src_TextChanged;
							m_apply_to_UI_invoke.BeginAction(DelayedInvoke.KeyRepeatDelay, delegate()
							{
								//huge files are slow, so scroll to view before assigning the document
								int curr_begin = m_code_src.SelectionStart;
								int curr_length = m_code_src.SelectionLength;
								// Min and Abs normalise a negative selection length: start 120
								// with length -20 gives begin 100 and length 20.
								int begin = Math.Min(curr_begin, curr_begin + curr_length);
								int length = Math.Abs(curr_length);
								int line_num = snipp.CodeDocument.GetLineByOffset(begin).LineNumber;
								m_code_src.ScrollToLine(Math.Max(0, line_num - 3));
								m_code_src.TextChanged -= m_code_src_TextChanged;
								m_code_src.Document = snipp.CodeDocument;
								m_code_src.SelectionStart = begin;
								m_code_src.SelectionLength = length;
								m_code_src.TextChanged += m_code_src_TextChanged;
								UpdateHLRanges(snipp);
							});
						}
						else
						{
							// A small document loads at once. Cancelling the pending delayed
							// action stops an earlier large snippet's load from replacing it
							// afterwards.
							m_apply_to_UI_invoke.CancelPendingAction();

							m_code_src.TextChanged -= m_code_src_TextChanged;
							m_code_src.Document = snipp.CodeDocument;
							m_code_src.SelectionLength = 0;
							m_code_src.SelectionStart = 0;
							m_code_src.TextChanged += m_code_src_TextChanged;
							UpdateHLRanges(snipp);
						}
					}

					// Lock states are applied even when set_text is false, so they stay current
					// after focus changes.
					m_code_src.IsReadOnly = is_readonly_file;
					m_code_src.IsEnabled = true;

					m_title_src.IsReadOnly = is_readonly_file || !snipp.CanEditTitle;
					m_shortcut_src.IsReadOnly = is_readonly_file || !snipp.CanEditShortcut;
					m_special_shortcut_src.IsReadOnly = is_readonly_file || !snipp.CanEditShortcut || snipp.IsWithSelected;
					m_description_src.IsReadOnly = is_readonly_file;

					// List actions need keyboard focus inside the list. Cut is offered only when
					// both copy and delete are.
					m_btn_delete.IsEnabled = focus_list && !is_readonly_file ? snipp.CanBeDeleted : false;
					m_btn_copy.IsEnabled = focus_list ? this.EnableCopy() : false;
					m_btn_cut.IsEnabled = m_btn_copy.IsEnabled && m_btn_delete.IsEnabled;
					m_btn_move_up.IsEnabled = focus_list && !is_readonly_file && this.CurrentCanMoveUp;
					m_btn_move_down.IsEnabled = focus_list && !is_readonly_file && this.CurrentCanMoveDown;
					m_btn_sort.IsEnabled = focus_list && !is_readonly_file && m_list_items.Count > 0 && this.SnippetFilter != null && this.SnippetFilter.EnableReorder;
					// Whether the snippet has user input is found asynchronously. The button is
					// disabled now, and the callback, given the window's dispatcher, enables it
					// when the answer is true.
					m_btn_user_input.IsEnabled = false; //clear this
					snipp.IsUserInputAsync(m_window.Dispatcher, delegate(bool has_input)
					{
						m_btn_user_input.IsEnabled = has_input;
					});
				}
				else if (snipp == SNIPPET_LIST)
				{
					if (set_text)
					{
						m_title_src.TextChanged -= title_src_TextChanged;
						m_title_src.Text = String.Empty;
						m_title_src.TextChanged += title_src_TextChanged;
						m_shortcut_src.TextChanged -= shortcut_src_TextChanged;
						m_shortcut_src.Text = String.Empty;
						m_shortcut_src.TextChanged += shortcut_src_TextChanged;
						m_special_shortcut_src.TextChanged -= special_shortcut_src_TextChanged;
						m_special_shortcut_src.Text = String.Empty;
						m_special_shortcut_src.TextChanged += special_shortcut_src_TextChanged;
						m_description_src.TextChanged -= description_src_TextChanged;
						m_description_src.Text = String.Empty;
						m_description_src.TextChanged += description_src_TextChanged;
						((HLTextBox)m_description_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_shortcut_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_special_shortcut_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_title_src).UpdateHLRanges(null, null, true);
						m_editor_handler.UpdateHLRanges(null);
					}
					m_title_src.IsReadOnly = true;
					m_shortcut_src.IsReadOnly = true;
					m_special_shortcut_src.IsReadOnly = true;
					m_description_src.IsReadOnly = true;
					// Points the code editor at the shared placeholder document, emptied first, so
					// no snippet text remains visible; the editor is then disabled.
					m_code_default_doc.Text = string.Empty;
					m_code_src.Document = m_code_default_doc; //clear current text.
					m_code_src.IsEnabled = false;
					m_code_src.IsReadOnly = false;

					bool enable_move = this.SnippetFilter != null ? this.SnippetFilter.EnableReorder : false;
					// Deleting a multi-selection needs only list focus and a writable file. Move
					// up and move down are always off for several items, while sort follows the
					// filter's EnableReorder.
					m_btn_delete.IsEnabled = focus_list && !is_readonly_file;
					m_btn_copy.IsEnabled = focus_list ? EnableCopy() : false;
					m_btn_cut.IsEnabled = m_btn_copy.IsEnabled && m_btn_delete.IsEnabled;
					m_btn_move_up.IsEnabled = false;
					m_btn_move_down.IsEnabled = false;
					m_btn_sort.IsEnabled = focus_list && !is_readonly_file && enable_move;
					m_btn_user_input.IsEnabled = false; //clear this.
				}
				else
				{
					if (set_text)
					{
						m_title_src.TextChanged -= title_src_TextChanged;
						m_title_src.Text = String.Empty;
						m_title_src.TextChanged += title_src_TextChanged;
						m_shortcut_src.TextChanged -= shortcut_src_TextChanged;
						m_shortcut_src.Text = String.Empty;
						m_shortcut_src.TextChanged += shortcut_src_TextChanged;
						m_special_shortcut_src.TextChanged -= special_shortcut_src_TextChanged;
						m_special_shortcut_src.Text = String.Empty;
						m_special_shortcut_src.TextChanged += special_shortcut_src_TextChanged;
						m_description_src.TextChanged -= description_src_TextChanged;
						m_description_src.Text = String.Empty;
						m_description_src.TextChanged += description_src_TextChanged;
						((HLTextBox)m_description_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_shortcut_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_special_shortcut_src).UpdateHLRanges(null, null, true);
						((HLTextBox)m_title_src).UpdateHLRanges(null, null, true);
						m_editor_handler.UpdateHLRanges(null);
					}
					m_title_src.IsReadOnly = true;
					m_shortcut_src.IsReadOnly = true;
					m_special_shortcut_src.IsReadOnly = true;
					m_description_src.IsReadOnly = true;
					m_code_default_doc.Text = string.Empty;
					m_code_src.Document = m_code_default_doc; //clear current text.
					m_code_src.IsEnabled = false;
					m_code_src.IsReadOnly = false;
					// With nothing selected, every list action is disabled.
					m_btn_cut.IsEnabled = false;
					m_btn_delete.IsEnabled = false;
					m_btn_copy.IsEnabled = false;
					m_btn_move_up.IsEnabled = false;
					m_btn_move_down.IsEnabled = false;
					m_btn_sort.IsEnabled = false;
					m_btn_user_input.IsEnabled = false; //clear this.
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Records the previous and new focus, and enables insert-keyword, undo and redo only while
		/// the code editor's text area has focus. When focus leaves the title, shortcut, special
		/// shortcut or code field, the current snippet is re-checked; leaving the description
		/// triggers no check. Always ends by refreshing locks and buttons without touching the
		/// field text.
		/// </summary>
		private void KeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			m_prev_focus = e.OldFocus;
			m_curr_focus = e.NewFocus;
			if (m_code_src.TextArea == e.NewFocus)
			{
				m_btn_insert_keyword.IsEnabled = !IsReadOnlyFile;
				m_btn_code_undo.IsEnabled = m_code_src.CanUndo;
				m_btn_code_redo.IsEnabled = m_code_src.CanRedo;
			}
			else if (m_code_src.TextArea == e.OldFocus)
			{
				m_btn_insert_keyword.IsEnabled = false;
				m_btn_code_undo.IsEnabled = false;
				m_btn_code_redo.IsEnabled = false;
			}
			if (Current != SNIPPET_LIST)
			{
				if (e.OldFocus == m_shortcut_src ||
					e.OldFocus == m_title_src ||
					e.OldFocus == m_special_shortcut_src ||
					e.OldFocus == m_code_src.TextArea)
				{
					string err = null;
					if (Current != null && !Current.IsValidWithinContext(ref err))
					{
						if (!Snippet.AppliesTo(Current, this.SnippetFilter))
						{//snippet is not valid for this filter...
							this.SetBestSnippetFilter(); //switch to one where the snippet is valid, else no-op
						}
					}
					// A Version different from the one recorded when the snippet became current
					// means its place in the sort may be stale. The list is re-sorted unless the
					// sorting switch is locked, and the version is recorded either way, so the
					// next focus change does not re-sort again.
					if (Current != null && Current.Version != m_current_sort_version)
					{
						if (!m_apply_sorting_switch.Locked)
						{
							ApplySortingAndEnsureVisible();
						}
						m_current_sort_version = Current.Version;
					}
				}
			}
			ApplySnippetToUI(Current, false);
		}

		/// <summary>
		/// An out-of-range first does nothing, and an out-of-range last is ignored. When centring,
		/// first and then last are centred, so last wins when both cannot fit. Otherwise, if first
		/// and last already fall within offset to offset+height (offset 10 and height 15 accept 10
		/// through 24), the captured offset is restored synchronously through the dispatcher after
		/// ScrollIntoView, so the view does not jump. Errors go to MessageCenter.
		/// </summary>
		internal void ScrollToViewIndex(int first, int last = -1, bool center_in_view = false)
		{
			try
			{
				if (m_after_cleanup)
				{
					return;
				}
				if (first < 0 || first >= m_list_items.Count)
				{
					return;
				}
				if (last < 0 || last >= m_list_items.Count)
				{
					last = -1;//invalid...
				}
				if (center_in_view)
				{
					m_list.ScrollToCenterOfView(m_list_items[first]);
					if (last >= 0 && first != last)
					{
						m_list.ScrollToCenterOfView(m_list_items[last]);
					}
				}
				else
				{
					var info = m_list.GetScrollInfo();
					if (info != null)
					{
						double offset = info.VerticalOffset; //the first item is at this... for the firs_index = 0
						double height = info.ViewportHeight;
						Action delegate_work = delegate()
						{
							info.SetVerticalOffset(offset);
						};
						if (first >= offset && first < offset + height)
						{//the first item is visible this way. Check the last:
							if (last < 0 || last == first || (last >= offset && last < offset + height))
							{//invalid last item or last == first... so we can skip if necessary: the 
								//last desired item is also visible at the given offset!
								m_list.ScrollIntoView(m_list_items[first]);
								m_list.Dispatcher.Invoke(DispatcherPriority.Normal, delegate_work);
								return;
							}
						}
					}
					m_list.ScrollIntoView(m_list_items[first]);
					if (last >= 0 && first != last)
					{
						m_list.ScrollIntoView(m_list_items[last]);
					}
				}
			}
			catch (System.Exception ex)
			{
				MessageCenter.ShowException(ex);
			}
		}

		/// <summary>
		/// Selects the first row when nothing is selected and the list is not empty; this happens
		/// even when scrolling is skipped. m_ignore_scroll_into_view counts calls to skip: each
		/// call while it is positive uses one up and returns, so a value of 2 skips the next two
		/// calls. Otherwise Current follows the list selection unless it is SNIPPET_LIST, and the
		/// selected range or index is scrolled into view.
		/// </summary>
		internal void EnsureVisibleSelection(bool center_in_view = false)
		{
			if (m_list.SelectedItem == null)
			{
				if (m_list_items.Count > 0)
				{
					m_list.SelectedIndex = 0;
				}
			}
			if (m_ignore_scroll_into_view > 0)
			{
				--m_ignore_scroll_into_view;
				return;
			}
			if (m_list.SelectedItem != null)
			{
				if (Current != m_list.SelectedItem && Current != SNIPPET_LIST)
				{
					Current = m_list.SelectedItem as Snippet;
				}
				if (Current == SNIPPET_LIST)
				{
					int first, last;
					if (m_list.GetSelectionRange(out first, out last))
					{
						ScrollToViewIndex(first, last, center_in_view);
					}
				}
				else if (Current != null)
				{
					if (m_list.SelectedIndex >= 0)
					{
						ScrollToViewIndex(m_list.SelectedIndex, -1, center_in_view);
					}
				}
			}
		}

		/// <summary>
		/// Builds the menu of reserved strings allowed by EnabledReservedStrings for the current
		/// snippet and filter. Choosing an entry is handled by InsertKeywordItem_Click.
		/// </summary>
		internal ContextMenu CreateRSContextMenu()
		{
			return ReservedString.GetContextMenu(InsertKeywordItem_Click, this.EnabledReservedStrings);
		}

		/// <summary>
		/// Runs the sort that the locked switch held back. A "center" option must hold a bool,
		/// since any other type throws at the cast.
		/// </summary>
		private void m_apply_sorting_switch_Unlock(object sender, EventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			OptionSwitch sw = sender as OptionSwitch;
			object obj;
			if (sw.Options.TryGetValue("center", out obj))
			{
				this.ApplySortingAndEnsureVisible((bool)obj);
			}
			else
			{
				this.ApplySortingAndEnsureVisible();
			}
		}

		/// <summary>
		/// Shows the wait cursor throughout. Auto sorting adds a single ascending sort on
		/// CompareData when none is set, and turning it off removes every sort description.
		/// ResetBindings then makes the list apply the change. The selection is made visible in
		/// finally, so this happens even if sorting throws.
		/// </summary>
		internal void ApplySortingAndEnsureVisible(bool center_in_view = false)
		{
			using (DispCursor.Create(Cursors.Wait))
			{
				try
				{
					ReleaseCachedUI();
					if (this.IsAutoSortingEnabled)
					{
						if (m_list.Items.SortDescriptions.Count == 0)
						{
							m_list.Items.SortDescriptions.Add(new SortDescription("CompareData", ListSortDirection.Ascending));
						}
					}
					else
					{
						if (m_list.Items.SortDescriptions.Count > 0)
						{
							m_list.Items.SortDescriptions.Clear();
						}
					}
					m_list_items.ResetBindings(); //tell list box about the new sorting
				}
				finally
				{
					this.EnsureVisibleSelection(center_in_view);
				}
			}
		}

		/// <summary>
		/// Reads true only when all three reorder buttons are visible and drag and drop is on.
		/// Setting it shows or collapses the three buttons and switches drag and drop together.
		/// </summary>
		internal bool UserSortingEnabled
		{
			get
			{
				return m_btn_move_down.Visibility == Visibility.Visible
					&& m_btn_move_up.Visibility == Visibility.Visible
					&& m_btn_sort.Visibility == Visibility.Visible
					&& m_drag_drop.IsEnabled;
			}
			set
			{
				m_btn_move_down.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				m_btn_move_up.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				m_btn_sort.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				m_drag_drop.IsEnabled = value;
			}
		}
		
		internal bool AllowUnicode { get; set; }
		private int InUpdate { get; set; }
		internal AvalonEditHandler EditorHandler
		{
			get { return m_editor_handler; }
		}
		
		internal System.Windows.Controls.ListBox SnippetList
		{
			get { return m_list; }
		}

		/// <summary>
		/// A missing file counts as read-only, so every editing control stays locked when no file
		/// exists for the chosen scope and language.
		/// </summary>
		internal bool IsReadOnlyFile
		{
			get
			{
				var file = this.CurrentFile;
				return file == null ? true : !file.IsWritable;
			}
		}
		
		/// <summary>
		/// Scope, cast to int, indexes m_snippet_files, and the language selects the entry within
		/// it. A language at or past Language.End, or a scope beyond the list, gives null.
		/// </summary>
		internal TPLFileInfo CurrentFile
		{
			get
			{
				int scope = (int)this.SnippetScope;
				int lang = (int)this.SnippetLanguage;
				if (lang < (int)Snippet.Language.End && scope < m_snippet_files.Count)
				{
					return m_snippet_files[scope][this.SnippetLanguage];
				}
				return null;
			}
		}

		/// <summary>
		/// With no file, a new empty SnippetList is returned, so callers can count and search
		/// without null checks; anything added to it belongs to no file.
		/// </summary>
		internal SnippetList CurrentSnippets
		{
			get
			{
				var file = this.CurrentFile;
				return file == null ? new SnippetList() : file.Snippets;
			}
		}

		/// <summary>
		/// This and the three view properties below forward to the editor handler and mirror the
		/// value in their checkable control, so setting them in code keeps that control in step.
		/// </summary>
		internal bool ShowColumnRuler
		{
			get
			{
				return m_editor_handler.ShowColumnRuler;
			}
			set
			{
				m_editor_handler.ShowColumnRuler = value;
				m_column_indicator.IsChecked = value;
			}
		}

		internal bool ShowLineNumbers
		{
			get
			{
				return m_editor_handler.ShowLineNumbers;
			}
			set
			{
				m_editor_handler.ShowLineNumbers = value;
				m_line_nums.IsChecked = value;
			}
		}

		internal bool WordWrap
		{
			get
			{
				return m_editor_handler.WordWrap;
			}
			set
			{
				m_editor_handler.WordWrap = value;
				m_word_wrap.IsChecked = value;
			}
		}

		internal bool ShowUnprintables
		{
			get
			{
				return m_editor_handler.ShowUnprintables;
			}
			set
			{
				m_editor_handler.ShowUnprintables = value;
				m_unprintables.IsChecked = value;
			}
		}

		internal bool Attached { get; private set; }

		/// <summary>
		/// The index of Current in CurrentSnippets, or -1 when it is absent. Setting an
		/// out-of-range value leaves the selection unchanged and only makes it visible.
		/// </summary>
		internal int BranchNode
		{
			get { return this.CurrentSnippets.IndexOf(this.Current); }
			set
			{
				if (value < 0 || value >= CurrentSnippets.Count)
				{
					EnsureVisibleSelection();
				}
				else
				{
					this.Current = CurrentSnippets[value];
				}
			}
		}

		/// <summary>
		/// Returns an empty array when nothing is selected and the single current snippet
		/// otherwise; for SNIPPET_LIST it returns a copy of the list box's selected items.
		/// </summary>
		internal Snippet[] GetSelectedSnippets()
		{
			if (this.Current == null)
			{
				return new Snippet[] { };
			}
			if (this.Current != SNIPPET_LIST)
			{
				return new Snippet[] { this.Current };
			}
			Snippet[] snippets = new Snippet[m_list.SelectedItems.Count];
			m_list.SelectedItems.CopyTo(snippets, 0);
			return snippets;
		}

		/// <summary>
		/// Setting works in stages. If the snippet is not in the shown list, the view is switched
		/// so it can be: the filter changes when the snippet belongs to the current file, and
		/// otherwise the scope, or scope, language and filter together, change when TryGetScope
		/// finds its scope. Then, if the list box's selection differs, only that selection is set
		/// and the method returns without updating m_current.
		/// </summary>
		internal Snippet Current
		{
			get { return m_current; }
			set
			{
				if (value != null && value != SNIPPET_LIST && !m_list_items.Contains(value))
				{
					if (this.CurrentSnippets.Contains(value))
					{
						if (!Snippet.AppliesTo(value, this.SnippetFilter))
						{
							int index = Snippet.FindFilter(m_filters, value);
							if (index >= 0)
							{
								this.FilterIndex = index;
							}
						}
					}
					else
					{
						Snippet.Scope scope;
						if (this.TryGetScope(value, out scope))
						{
							if (Snippet.AppliesTo(value, this.SnippetFilter, this.SnippetLanguage))
							{
								this.SnippetScope = scope;
							}
							else
							{
								int index = Snippet.FindFilter(m_filters, value);
								if (index >= 0)
								{
									this.SetScopeLanguageFilter(scope, value.LanguageId, index);
								}
							}
						}
					}
				}

				if (m_list.SelectedItem != value && value != SNIPPET_LIST)
				{
					m_list.SelectedItem = value;
					return;
				}
				// m_current is replaced, or refreshed after a reorder even when it is unchanged;
				// IsAfterReorder is cleared so that refresh happens once. The sort version is
				// recorded for KeyboardFocusChanged's staleness check, and PropertyChanged is
				// raised from finally.
				if (m_current != value || (value != null && value.IsAfterReorder))
				{
					try
					{
						if (value != null && value.IsAfterReorder)
						{
							value.IsAfterReorder = false;
						}
						m_current = value;
						if (m_current != null)
						{
							m_current_sort_version = m_current.Version;
						}
						else
						{
							m_current_sort_version = 0;
						}
						ApplySnippetToUI(m_current, true);
					}
					finally
					{
						this.OnPropertyChanged("Current");
					}
				}
			}
		}

		/// <summary>
		/// Toggles drag and drop, re-sorts unless the sorting switch is locked, and recomputes the
		/// move and sort buttons. Before the switch exists, only the flag and drag and drop change.
		/// </summary>
		internal bool PrecedenceEnabled
		{
			get
			{
				return m_precedence_enabled;
			}
			set
			{
				if (m_drag_drop != null)
				{
					m_drag_drop.IsEnabled = value;
				}
				m_precedence_enabled = value;
				if (m_apply_sorting_switch == null)
				{
					return;
				}
				if (!m_apply_sorting_switch.Locked)
				{
					this.ApplySortingAndEnsureVisible();
				}
				if (m_btn_move_up != null)
				{
					m_btn_move_up.IsEnabled = this.CurrentCanMoveUp;
				}
				if (m_btn_move_down != null)
				{
					m_btn_move_down.IsEnabled = this.CurrentCanMoveDown;
				}
				if (m_btn_sort != null)
				{
					m_btn_sort.IsEnabled = value && !this.IsReadOnlyFile && 
						m_list_items.Count > 0 && this.SnippetFilter != null ? this.SnippetFilter.EnableReorder : false;
				}
			}
		}

		/// <summary>
		/// Requires precedence, a current snippet, a writable file, a reordering filter and
		/// CanMove. The index comes from the list box when Current is its selected item, and
		/// otherwise from m_list_items. Index 0 cannot move up.
		/// </summary>
		internal bool CurrentCanMoveUp
		{
			get
			{
				if (!this.PrecedenceEnabled)
				{
					return false;
				}
				if (m_current == null)
				{
					return false;
				}
				if (this.IsReadOnlyFile)
				{
					return false;
				}
				if (this.SnippetFilter == null || !this.SnippetFilter.EnableReorder)
				{
					return false;
				}
				int index = m_list.SelectedItem == m_current ? m_list.SelectedIndex : m_list_items.IndexOf(m_current);
				return m_current.CanMove ? index > 0 : false;
			}
		}

		/// <summary>
		/// Uses the same checks as CurrentCanMoveUp. With 5 items, index 4 gives false, and a
		/// snippet missing from the list (index -1) cannot move.
		/// </summary>
		internal bool CurrentCanMoveDown
		{
			get
			{
				if (!this.PrecedenceEnabled)
				{
					return false;
				}
				if (m_current == null)
				{
					return false;
				}
				if (this.IsReadOnlyFile)
				{
					return false;
				}
				if (this.SnippetFilter == null || !this.SnippetFilter.EnableReorder)
				{
					return false;
				}
				int index = m_list.SelectedItem == m_current ? m_list.SelectedIndex : m_list_items.IndexOf(m_current);
				return m_current.CanMove ? (index >= 0 ? index < m_list_items.Count - 1 : false) : false;
			}
		}

		/// <summary>
		/// Returns None without a current snippet. Under the refactoring filter it allows every
		/// kind, minus the from-usage group unless the snippet IsCreateFromUsage. Any other filter
		/// allows only the non-refactoring kinds.
		/// </summary>
		internal ReservedStringGroup.TypeMask EnabledReservedStrings
		{
			get
			{
				if (this.Current == null)
				{
					return ReservedStringGroup.TypeMask.None;
				}
				if (this.SnippetFilter is SF_Refactoring)
				{
					var mask = ReservedStringGroup.TypeMask.Any;
					if (!this.Current.IsCreateFromUsage)
					{
						mask &= ~ReservedStringGroup.TypeMask.Refactor_FromUsage;
					}
					return mask;
				}
				return ReservedStringGroup.TypeMask.NonRefactoring;
			}
		}

		/// <summary>
		/// The scope combo's index is used directly as the Scope value. With no combo, or a
		/// disabled one, the scope is Private. Setting writes the index only when it differs.
		/// </summary>
		internal Snippet.Scope SnippetScope
		{
			get
			{
				if (m_scope_cb != null && m_scope_cb.IsEnabled)
				{
					return (Snippet.Scope)m_scope_cb.SelectedIndex;
				}
				return Snippet.Scope.Private;
			}
			set
			{
				if (m_scope_cb != null && m_scope_cb.SelectedIndex != (int)value)
				{
					m_scope_cb.SelectedIndex = (int)value;
				}
			}
		}

		/// <summary>
		/// Returns the first filter whose runtime type equals type exactly, so subclasses do not
		/// match, unlike the generic overload's is test. Returns -1 if none matches.
		/// </summary>
		internal int GetFilterIndex(Type type)
		{
			for (int i = 0; i < m_filters.Count; ++i)
			{
				SnippetFilter filter = m_filters[i];
				if (filter != null && filter.GetType().Equals(type))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Compares Name with ordinal string equality; the first match wins, and -1 means none.
		/// </summary>
		internal int GetFilterIndex(string name)
		{
			for (int i = 0; i < m_filters.Count; ++i)
			{
				SnippetFilter filter = m_filters[i];
				if (filter != null && filter.Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		internal int GetFilterIndex<TSnippetFilter>()
		{
			for (int i = 0; i < m_filters.Count; ++i)
			{
				if (m_filters[i] is TSnippetFilter)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns false and leaves the filter unchanged when no filter matches.
		/// </summary>
		internal bool SetFilter(Type type)
		{
			int index = this.GetFilterIndex(type);
			if (index >= 0)
			{
				this.FilterIndex = index;
				return true;
			}
			return false;
		}

		internal bool SetFilter(string name)
		{
			int index = this.GetFilterIndex(name);
			if (index >= 0)
			{
				this.FilterIndex = index;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Focuses the selected row's container only after containers have been generated; a row
		/// without a container is left unfocused.
		/// </summary>
		internal void FocusCurrent()
		{
			if (m_list != null && m_list.SelectedIndex >= 0)
			{
				var gen = m_list.ItemContainerGenerator;
				if (gen != null && gen.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
				{
					var lbitem = gen.ContainerFromIndex(m_list.SelectedIndex) as ListBoxItem;
					if (lbitem != null)
					{
						Keyboard.Focus(lbitem);
					}
				}
			}
		}

		internal bool FilterIs<TSnippetFilter>()
		{
			return this.SnippetFilter is TSnippetFilter;
		}

		/// <summary>
		/// The type combo's selected index is the filter index; it is -1 when there is no combo.
		/// </summary>
		internal int FilterIndex
		{
			get
			{
				return m_type_cb != null ? m_type_cb.SelectedIndex : -1;
			}
			set
			{
				if (m_type_cb != null && m_type_cb.SelectedIndex != value)
				{
					m_type_cb.SelectedIndex = value;
				}
			}
		}

		/// <summary>
		/// Null when there are no filters or when the combo's index is out of range for m_filters.
		/// </summary>
		internal SnippetFilter SnippetFilter
		{
			get
			{
				if (m_filters == null || m_filters.Count == 0)
				{
					return null;
				}
				if (m_type_cb != null && m_type_cb.SelectedIndex >= 0 && m_type_cb.SelectedIndex < m_filters.Count)
				{
					return m_filters[m_type_cb.SelectedIndex];
				}
				return null;
			}
		}
	}
}
