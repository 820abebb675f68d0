using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ICSharpCode.AvalonEdit;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using VaWPFTheming;
#if !NO_XML
using System.Xml.Schema;
using System.Xml.Linq;
#endif

namespace VASnippetEditor
{
    internal partial class SnippetsManager : INotifyPropertyChanged
    {
        internal Snippet AddNewSnippet(Snippet.Scope scope, Snippet.Language language, int filter) // returns null in case of failure
        {
            Snippet ret = null;

            if (SetScopeLanguageFilter(scope, language, filter, true)) // can change selected members of combo boxes
            {
                if (SnippetFilter != null && (ret = SnippetFilter.CreateNewSnippet(this, this.SnippetLanguage) /* can be null*/) != null)
                    CurrentSnippets.Add(ret);
            }

            return ret;
        }

        private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;
            ApplyCheckBoxes();
        }

        private void btn_user_input_Click(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;
            if (CMD_UserInputPreview_CanExecute())
            {
                CMD_UserInputPreview_Execute();
            }
        }

        #region Interface

        internal bool WarningsEnabled { get; set; }

        internal bool Parsing { get { return m_parsing; } set { m_parsing = value; } }

        internal bool IsAnyFileDirty
        {
            get
            {
                for (Int32 i = 0; i < m_snippet_files.Count; i++)
                    foreach (var tpl in m_snippet_files[i])
                        if (tpl.Value.IsDirty) return true;
                return false;
            }
        }
        internal bool IsAnySnippetError
        {
            get
            {
                UIElement toFocus;
                UIElement[] to_adorn_elms;
                string msg = CheckSnippetForValidity(out toFocus, out to_adorn_elms);
                if (msg != null && toFocus != null)
                    return true;
                else
                    return false;
            }
        }

        internal bool WarnUserIfAnyError()
        {
            UIElement toFocus;
            UIElement[] to_adorn_elms;
            string msg = CheckSnippetForValidity(out toFocus, out to_adorn_elms);
            if (msg != null && to_adorn_elms != null && !MessageCenter.IsMessageBoxOpen)
            {
                using (RedAdorner.BeginSineBlinkElements(to_adorn_elms, 33, 20))
                {
                    MessageCenter.ShowInfo(msg, MessageBoxButton.OK);
                    if (toFocus != null) toFocus.Focus();
                }
                return false;
            }
            else
            {
                return true;
            }
        }


        internal string CheckSnippetForValidity(out UIElement toFocus, out UIElement[] to_adorn_elms)
        {
            if (this.SnippetFilter is SF_SuggestionsForType && Current != null)
            {
                if (String.IsNullOrWhiteSpace(Current.Title))
                {
                    toFocus = m_title_src;
                    to_adorn_elms = new UIElement[] { toFocus };
                    return "Title of \"Suggestion for type\" VA Snippet must not be empty.";
                }
                else
                {
                    foreach (Snippet snipp in CurrentSnippets)
                    {
                        if (Current != snipp && Current.Title.Equals(snipp.Title))
                        {
                            toFocus = m_title_src;
                            to_adorn_elms = new UIElement[] { toFocus };
                            return "Title of \"Suggestion for type\"  VA Snippet must be unique.";
                        }
                    }
                }
            }
            else if (Current != null
                     && String.IsNullOrWhiteSpace(Current.Title)
                     && String.IsNullOrWhiteSpace(Current.ShortcutStr)
                     && !m_shortcut_src.IsKeyboardFocused
                     && !m_title_src.IsKeyboardFocused
                     )
            {
                if (this.SnippetFilter is SF_AllByShortcut)
                {
                    toFocus = m_shortcut_src;
                }
                else
                {
                    toFocus = m_title_src;
                }
                to_adorn_elms = new UIElement[] { m_shortcut_src, m_special_shortcut_src, m_title_src };
                return "Either Title or Shortcut of VA Snippet must be defined.";
            }
            toFocus = null;
            to_adorn_elms = null;
            return null;
        }

        #endregion


        internal bool AreSettingsApplicable(Snippet.Scope scope, Snippet.Language lng, SnippetFilter filter)
        {
            return lng != Snippet.Language.Invalid && lng != Snippet.Language.End && scope != Snippet.Scope.None && filter != null;
        }

        internal void ApplyRegistrySettings()
        {
            Patterns = AppSettings.GetDialogSetting<string>("Patterns", null);
            ShowColumnRuler = AppSettings.GetDialogSetting<bool>("ShowColumnIndicator", false);
            ShowUnprintables = AppSettings.GetDialogSetting<bool>("ShowUnprintableChars", false);
            ShowLineNumbers = AppSettings.GetDialogSetting<bool>("ShowLineNumbers", false);
            WordWrap = AppSettings.GetDialogSetting<bool>("WordWrap", false);
            HighlightColor = AppSettings.GetDialogSetting<string>("HighlightColor", null);
        }

        internal bool SetScopeLanguageFilter(Snippet.Scope scope, Snippet.Language language, int filter, bool apply = true)
        {
            if (CanSetScopeLanguageFilter(scope, language, filter))
            {
                try
                {
                    m_setting_scope_lang_type = true;
                    this.SnippetScope = scope;
                    this.SnippetLanguage = language;
                    if (filter >= 0 && filter <= m_filters.Count)
                    {
                        this.FilterIndex = filter;
                    }
                }
                finally
                {
                    m_setting_scope_lang_type = false;
                }

                if (apply)
                    ApplyCurrentSettings();

                if (scope == this.SnippetScope && language == this.SnippetLanguage && (filter == -1 || filter == FilterIndex))
                {
                    return true;
                }
            }

            return false;
        }


        internal void ApplyCurrentSettings(bool force = false)
        {
            if (!AreSettingsApplicable(this.SnippetScope, this.SnippetLanguage, this.SnippetFilter))
                return;

            if (SnippetFilter is SF_Query)
                m_window.filter_grid.Visibility = Visibility.Visible;
            else
                m_window.filter_grid.Visibility = Visibility.Collapsed;

            if (SnippetFilter is SF_Searching)
                m_window.searching_panel.Visibility = Visibility.Visible;
            else
                m_window.searching_panel.Visibility = Visibility.Collapsed;

            ApplyFilterAndLanguage(SnippetFilter, this.SnippetLanguage, force);
            PrecedenceEnabled = UserSortingEnabled;
            m_code_src.ContextMenu = CreateContextMenuForTextEditor();

            m_editor_handler.SetLanguage(SnippetLanguage);

            UpdateHLRanges(m_current);
        }

        private void btn_filter_Click(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;
            String expr;
            String query = m_window.txt_filter.Text;
            if (!((SnippetFilter as SF_Query).SetExpression(query, out expr)))
            {
                MessageCenter.ShowError(expr, MessageBoxButton.OK);
            }
            else
            {
                ApplyCurrentSettings(true);
            }
        }


        bool CurrentSearchDiffers(bool is_user_input, String pattern = null, String target = null)
        {
            if (target == null)
                target = SearchTarget;

            if (pattern == null)
                pattern = GetSearchPattern();

            bool match_case = m_window.chb_match_case.IsChecked ?? false;
            bool use_regex = m_window.chb_use_regex.IsChecked ?? false;
            bool whole_word = m_window.chb_whole_word.IsChecked ?? false;

            return !applySearchingArgs.Equals(is_user_input, match_case, use_regex, whole_word, pattern, target);
        }

        void ApplySearching(bool is_user_input, String pattern = null, String target = null)
        {
            if (target == null)
                target = SearchTarget;

            if (pattern == null)
                pattern = GetSearchPattern();

            bool match_case = m_window.chb_match_case.IsChecked ?? false;
            bool use_regex = m_window.chb_use_regex.IsChecked ?? false;
            bool whole_word = m_window.chb_whole_word.IsChecked ?? false;

            // check arguments
            if (applySearchingArgs.SetAndContinue(is_user_input, match_case, use_regex, whole_word, pattern, target))
            {
                // check pattern 
                var adorn = m_window.combo_pattern_decor.GetChildAdorner<RedAdorner>();
                if (adorn != null) adorn.Visible = false;

                SF_Searching search = SnippetFilter as SF_Searching;
                if (search != null)
                {
                    Exception ex = null;
                    switch (search.SetFilter(target, pattern, match_case, use_regex, whole_word, is_user_input, out ex))
                    {
                        case SF_Searching.SetFilterResult.Error:
                            if (ex != null)
                            {
                                if (is_user_input)
                                {
                                    using (adorn.DisposableSineBlink(50, 20))
                                    {
                                        MessageCenter.ShowError("Error: " + ex.Message, MessageBoxButton.OK);
                                    }
                                }
                                else
                                {
                                    if (adorn != null)
                                    {
                                        adorn.Visible = true;
                                    }
                                }
                            }
                            break;
                        case SF_Searching.SetFilterResult.OK:
                            {
                                ApplyCurrentSettings(true);
                            }
                            break;
                        case SF_Searching.SetFilterResult.Equal:
                            {
                                SaveSearchPattern(search);
                            }
                            break;
                    }
                }
            }
        }

        private void search_filter_RoutedEvents(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;

            ApplySearching(true);
        }

        private void btn_regex_builder_Click(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;

            ContextMenu menu = CreateRegexBuilder();
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            menu.PlacementTarget = m_window.btn_regex_builder;
            menu.IsOpen = true;
        }

        string SearchTarget
        {
            get
            {
                return Convert.ToString((m_window.cb_target.SelectedItem as ComboBoxItem).Tag);
            }
            set
            {
                foreach (var s in m_window.cb_target.Items)
                {
                    ComboBoxItem item = s as ComboBoxItem;
                    if (item != null && String.Compare(Convert.ToString(item.Tag), value, true) == 0)
                    {
                        m_window.cb_target.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        string GetSearchPattern(bool use_selected_item = false)
        {
            if (!use_selected_item || m_window.cb_pattern.SelectedItem == null)
                return m_window.cb_pattern.Text;
            else
            {
                return Convert.ToString((m_window.cb_pattern.SelectedItem is ComboBoxItem) ? 
                    (m_window.cb_pattern.SelectedItem as ComboBoxItem).Content 
                    : m_window.cb_pattern.SelectedItem);
            }
        }

        void SetSearchPattern(String pattern)
        {
            m_window.cb_pattern.Text = pattern;
        }

        private void search_filter_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (m_after_cleanup) return;

            var new_focus = e.NewFocus as DependencyObject;
            if (new_focus != null && m_window.IsParentOf(new_focus) && !(sender as DependencyObject).IsParentOf(new_focus))
            {
                ApplySearching(true);
            }
        }

        private void search_filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_after_cleanup) return;

            if (sender == m_window.cb_pattern)
            {
                m_pattern_selected = true;
            }
            else if (sender == m_window.cb_colors)
            {
                UpdateHLRanges(m_current);
            }
            else
            {
                ApplySearching(true, GetSearchPattern(true));
            }
        }

        private void search_filter_pattern_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (m_after_cleanup) return;

            if (e.Key == Key.Return)
            {
                ApplySearching(true);
                e.Handled = true;
            }
        }

        private void txt_filter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (m_after_cleanup) return;

            if (e.Key == Key.Return)
            {
                btn_filter_Click(null, null);
                e.Handled = true;
            }
        }

        internal bool CanSetScopeLanguageFilter(Snippet.Scope scope, Snippet.Language language, int filter)
        {
            if ((int)scope >= 0 && (int)scope < m_snippet_files.Count
                && (int)language >= 0 && (int)language < (int)Snippet.Language.End
                && filter >= -1 && filter < m_filters.Count)
            {
                Snippet.Language[] availableLangs = GetAvailableLanguages();
                if (availableLangs!=null && Array.IndexOf(availableLangs, language) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        internal bool ApplyFilterAndLanguage(SnippetFilter filter, Snippet.Language language, bool force = false)
        {
            if (m_list == null) return false;

            if (!force && filter.Equals(m_active_snippet_filter) && m_active_snippet_language == language)
                return false;

            if (!AreSettingsApplicable(this.SnippetScope, language, filter))
                return false;


            using (DispCursor.Create(Cursors.Wait))
            {
                try
                {
                    var sel = m_list.SelectedItem;
                    Snippet prev_snippet_after_reorder = null;
                    if (m_apply_sorting_switch != null)
                    {
                        using (m_apply_sorting_switch.CreateLock())
                        {
                            m_apply_sorting_switch.Options["center"] = true;

                            try
                            {
                                filter.ClearLastError();
                                using (m_list_items.IDisposableUpdate())
                                {
                                    m_list_items.Clear();

                                    var adorn = m_window.combo_pattern_decor.GetChildAdorner<RedAdorner>();
                                    if (adorn != null) adorn.Visible = false;

                                    UpdateHLRanges(null);

                                    if (filter.IsValidToApply)
                                    {
                                        foreach (Snippet snippet in CurrentSnippets)
                                        {
                                            snippet.ReleaseCachedUI();
                                            if (snippet.LanguageId == language)
                                            {
                                                if (filter.AppliesTo(snippet) && filter.LastError == null)
                                                {
                                                    m_list_items.Add(snippet);
                                                    if (snippet == sel)
                                                    {
                                                        prev_snippet_after_reorder = snippet;
                                                    }
                                                }
                                            }

                                            if (filter.LastError != null)
                                            {
                                                MessageCenter.ShowError(filter.LastError, MessageBoxButton.OK);
                                                break;
                                            }
                                        }
                                        if (filter.LastError == null)
                                        {
                                            if (filter is SF_Query)
                                            {
                                                String expr = (filter as SF_Query).CurrentExpr;
                                                if (!m_window.txt_filter.Items.Contains(expr))
                                                {
                                                    m_window.txt_filter.Items.Insert(0, expr);
                                                }
                                            }
                                            else if (filter is SF_Searching)
                                            {
                                                SaveSearchPattern(filter as SF_Searching);
                                            }
                                        }
                                    }
                                }
                                if (prev_snippet_after_reorder != null)
                                {
                                    prev_snippet_after_reorder.IsAfterReorder = true;
                                    m_list.SelectedItem = prev_snippet_after_reorder;
                                }
                            }
                            finally
                            {
                                m_active_snippet_filter = filter;
                                m_active_snippet_language = language;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    OnPropertyChanged("Filter");
                }
            }
            return true;
        }
        private void SaveSearchPattern(SF_Searching filt)
        {
            if (filt == null)
                return;
            if (filt.IsPreset)
            {
                var expr = filt.CurrentExpr;
                var index = m_window.cb_pattern.Items.IndexOf(expr);

                try
                {
                    m_window.cb_pattern.SelectionChanged -= search_filter_SelectionChanged;
                    if (index >= 0)
                    {
                        m_window.cb_pattern.Items.RemoveAt(index);
                    }
                    m_window.cb_pattern.Items.Insert(0, expr);

                    while (m_window.cb_pattern.Items.Count > 20)
                    {
                        m_window.cb_pattern.Items.RemoveAt(m_window.cb_pattern.Items.Count - 1);
                    }
                }
                finally
                {
                    if (m_window.cb_pattern.Items.Count > 0)
                    {
                        m_window.cb_pattern.SelectedIndex = 0;
                    }
                    m_window.cb_pattern.SelectionChanged += search_filter_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Determines if obj or its child has focus
        /// </summary>
        internal bool ContainsFocus(DependencyObject obj)
        {
            var curr_focus = m_curr_focus as DependencyObject;
            return obj.IsParentOf(curr_focus);
        }

        internal void ReorderItems(Snippet what, Snippet where)
        {

            if (what == where) return;
            try
            {
                using (m_list_items.IDisposableUpdate())
                {
                    Int32 idx1 = m_list_items.IndexOf(what);
                    Int32 idx2 = m_list_items.IndexOf(where);
                    m_list_items.Remove(what);
                    Int32 idx3 = m_list_items.IndexOf(where);
                    Int32 idx = (idx1 < idx2) ? idx3 + 1 : idx3;
                    if (idx < 0) idx = 0;
                    else if (idx > m_list_items.Count) idx = m_list_items.Count;
                    m_list_items.Insert(idx, what);

                    what.IsAfterReorder = true;
                    m_list.SelectedItem = what;

                    idx1 = CurrentSnippets.IndexOf(what);
                    idx2 = CurrentSnippets.IndexOf(where);
                    CurrentSnippets.Remove(what);
                    idx3 = CurrentSnippets.IndexOf(where);
                    idx = (idx1 < idx2) ? idx3 + 1 : idx3;
                    if (idx < 0) idx = 0;
                    else if (idx > CurrentSnippets.Count) idx = CurrentSnippets.Count;
                    CurrentSnippets.Insert(idx, what);
                }
            }
            catch
            {

            }

        }

        private void m_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_after_cleanup) return;

            if (m_list.SelectedItems.Count > 1)
            {
                Current = SNIPPET_LIST;
            }
            else
            {
                Current = m_list.SelectedItem as Snippet;
            }

        }

        private bool EnableCopy()
        {
            if (Current == null || SnippetFilter == null)
                return false;
            if (!SnippetFilter.EnableNew)
                return false;
            if (Current != SNIPPET_LIST)
                return Current.CanDuplicate;

            foreach (Snippet snippet in this.GetSelectedSnippets())
                if (snippet == null || !snippet.CanDuplicate)
                    return false;

            return true;
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;

            if (m_apply_sorting_switch == null) return;

            using (m_apply_sorting_switch.CreateLock())
            {
                m_apply_sorting_switch.Options["center"] = false;
                if (sender == m_btn_move_up && CMD_MoveUp_CanExecute())
                {
                    CMD_MoveUp_Execute();
                }
                else if (sender == m_btn_move_down && CMD_MoveDown_CanExecute())
                {
                    CMD_MoveDown_Execute();
                }
                else if (sender == m_btn_sort && CMD_Sort_CanExecute())
                {
                    CMD_Sort_Execute();
                }
                else if (sender == m_btn_delete && CMD_Delete_CanExecute())
                {
                    CMD_Delete_Execute();
                }
                else if (sender == m_btn_cut && CMD_Cut_CanExecute())
                {
                    CMD_Cut_Execute();
                }
                else if (sender == m_btn_copy && CMD_Copy_CanExecute())
                {
                    CMD_Copy_Execute();
                }
                else if (sender == m_btn_paste && CMD_Paste_CanExecute())
                {
                    CMD_Paste_Execute();
                }
                else if (sender == m_btn_new && CMD_New_CanExecute())
                {
                    CMD_New_Execute();
                }
                else if (sender == m_btn_insert_keyword && CMD_TE_InsertKeyword_CanExecute())
                {
                    CMD_TE_InsertKeyword_Execute();
                }
                else if (sender == m_btn_code_undo && CMD_TE_Undo_CanExecute())
                {
                    CMD_TE_Undo_Execute();
                }
                else if (sender == m_btn_code_redo && CMD_TE_Redo_CanExecute())
                {
                    CMD_TE_Redo_Execute();
                }
                else if (sender == m_btn_user_input && CMD_UserInputPreview_CanExecute())
                {
                    CMD_UserInputPreview_Execute();
                }
                m_btn_code_redo.IsEnabled = m_code_src.CanRedo ? ContainsFocus(m_code_src) : false;
                m_btn_code_undo.IsEnabled = m_code_src.CanUndo ? ContainsFocus(m_code_src) : false;
            }
        }
        private void InsertKeywordItem_Click(object sender, RoutedEventArgs e)
        {
            if (m_after_cleanup) return;

            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                m_code_src.SelectedText = item.Header.ToString().Replace("__", "_");
                Int32 offset = m_code_src.SelectionLength;
                m_code_src.SelectionLength = 0;
                m_code_src.SelectionStart += offset;
            }
        }

        internal void ApplyCheckBoxes()
        {
            m_editor_handler.ShowColumnRuler = m_column_indicator.IsChecked == true;
            m_editor_handler.ShowLineNumbers = m_line_nums.IsChecked == true;
            m_editor_handler.ShowUnprintables = m_unprintables.IsChecked == true;
            m_editor_handler.WordWrap = m_word_wrap.IsChecked == true;
        }

        void UpdateHLRanges(Snippet snipp)
        {
            // determine what elements need to be highlighted, determine ranges in wich highlighting would be applied
            // apply

            if (SnippetFilter is SF_Searching && snipp != SNIPPET_LIST)
            {
                SF_Searching search = SnippetFilter as SF_Searching;
                HLTextBox descr = m_description_src as HLTextBox;
                HLTextBox sc = m_shortcut_src as HLTextBox;
                HLTextBox ssc = m_special_shortcut_src as HLTextBox;
                HLTextBox title = m_title_src as HLTextBox;

                bool descrInUse = search.IsTargetInUse(SF_Searching.Target.Description);
                bool scInUse = search.IsTargetInUse(SF_Searching.Target.Shortcut);
                bool sscInUse = search.IsTargetInUse(SF_Searching.Target.SpecialShortcut);
                bool titleInUse = search.IsTargetInUse(SF_Searching.Target.Title);
                bool codeInUse = search.IsTargetInUse(SF_Searching.Target.Code);

                var brush = (m_window.cb_colors.SelectedItem as NamedBrush);
                Brush hlBrush = brush != null ? brush.Brush : null;

                descr.UpdateHLRanges(descrInUse ? search : null, hlBrush);
                sc.UpdateHLRanges(scInUse ? search : null, hlBrush);
                ssc.UpdateHLRanges(sscInUse ? search : null, hlBrush);
                title.UpdateHLRanges(titleInUse ? search : null, hlBrush);
                m_editor_handler.UpdateHLRanges(codeInUse ? search : null, hlBrush);
            }
            else // reset
            {
                HLTextBox descr = m_description_src as HLTextBox;
                HLTextBox sc = m_shortcut_src as HLTextBox;
                HLTextBox ssc = m_special_shortcut_src as HLTextBox;
                HLTextBox title = m_title_src as HLTextBox;

                descr.UpdateHLRanges(null, null);
                sc.UpdateHLRanges(null, null);
                ssc.UpdateHLRanges(null, null);
                title.UpdateHLRanges(null, null);
                m_editor_handler.UpdateHLRanges(null, null);
            }
        }
        internal void ReleaseCachedUI()
        {
            foreach (Snippet snippet in CurrentSnippets)
            {
                snippet.ReleaseCachedUI();
            }
        }
        internal void RefreshSnippetsList()
        {
            ReleaseCachedUI();
            m_list.InvalidateVisual();
        }



    }
}
