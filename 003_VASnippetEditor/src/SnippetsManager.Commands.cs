/*
 * Builds the snippet list's context menu and implements the list and code-editor commands of the
 * snippet manager. Each command is a lazily created RelayCommand pairing an Execute method with a
 * CanExecute check that follows the matching toolbar button's IsEnabled, usually also requiring a
 * writable file and keyboard focus inside the snippet grid or the code editor. List edits change
 * CurrentSnippets, the file's snippets, and m_list_items, the displayed list, together, mark
 * CurrentFile dirty, and then call RefreshSnippetsList. Deleting installs a one-shot undo that is
 * shown as a hyperlink in the message expander header and bound to Ctrl+Z on the window, with
 * earlier messages moved into the list below it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using System.Windows.Input;//Custom Commands

using System.Xml;//For "SelectWithinXmlComment"

using Microsoft.Win32;//OpenFileDialog

using System.Windows.Controls.Primitives;//for "button.IsPressed"

//regular expressions

//for collection synchronization
using System.ComponentModel.Design;

using ICSharpCode.AvalonEdit;

//for XObject, etc.
using System.Xml.Linq;

//for context menus
using System.Windows.Media.Effects;

//for syntax highlighting
using System.Windows.Media.TextFormatting;

using System.Windows.Documents.Serialization;
using VaWPFTheming;

namespace VASnippetEditor
{
    internal partial class SnippetsManager : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every item copies its toolbar button's current IsEnabled and follows later changes
        /// through an IsEnabledChanged handler. Callers rebuild the menu after each delete and undo
        /// so that the Undo Delete item picks up the newest undo hyperlink.
        /// </summary>
        private System.Windows.Controls.ContextMenu CreateContextMenuForSnippetList()
        {
            ContextMenu ctxMenu = new ContextMenu() { FontSize = 12 };
            {
                MenuItem subItem_new;
                ctxMenu.Items.Add(subItem_new = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Ctrl+N",
                    IsEnabled = (m_btn_new.IsEnabled),
                    Header = "_New",
                });
                // Click runs the Execute method directly; the item's enabled state, kept in step
                // with the button below, is what gates it.
                subItem_new.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_New_Execute();
                };
                m_btn_new.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_new.IsEnabled = (m_btn_new.IsEnabled);
                };
            }
            {
                MenuItem subItem_cut;
                ctxMenu.Items.Add(subItem_cut = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Ctrl+X",
                    IsEnabled = (m_btn_cut.IsEnabled),
                    Header = "Cu_t",
                });
                subItem_cut.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_Cut_Execute();
                };
                m_btn_cut.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_cut.IsEnabled = (m_btn_cut.IsEnabled);
                };
            }
            {
                MenuItem subItem_copy;
                ctxMenu.Items.Add(subItem_copy = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Ctrl+C",
                    IsEnabled = (m_btn_copy.IsEnabled),
                    Header = "_Copy",
                });
                subItem_copy.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_Copy_Execute();
                };
                m_btn_copy.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_copy.IsEnabled = (m_btn_copy.IsEnabled);
                };
            }
            {
                MenuItem subItem_paste;
                ctxMenu.Items.Add(subItem_paste = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Ctrl+V",
                    IsEnabled = (m_btn_paste.IsEnabled),
                    Header = "_Paste",
                });
                subItem_paste.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_Paste_Execute();
                };
                m_btn_paste.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_paste.IsEnabled = (m_btn_paste.IsEnabled);
                };
            }
            {
                MenuItem subItem_delete;
                ctxMenu.Items.Add(subItem_delete = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Delete",
                    IsEnabled = (m_btn_delete.IsEnabled),
                    Header = "_Delete",
                });
                subItem_delete.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_Delete_Execute();
                };
                m_btn_delete.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_delete.IsEnabled = (m_btn_delete.IsEnabled);
                };
            }
            {
                // The Undo Delete item appears only when the expander header holds a hyperlink,
                // which AddUndoCommand puts there. It reuses that hyperlink's command, so the menu
                // and the header run the same undo, and WPF derives the item's enabled state from
                // that command's CanExecute.
                var header = m_window.message_expander.Header as UIElement;
                if (header != null)
                {
                    var hlink = WindowHelp.GetChildOfType<Hyperlink>(header);
                    if (hlink != null)
                    {
                        MenuItem subItem_undelete = null;

                        var undelete_command = hlink.Command;
                        ctxMenu.Items.Add(subItem_undelete = new MenuItem()
                        {
                            Height = double.NaN,
                            InputGestureText = "Ctrl+Z",
                            IsEnabled = (true),
                            Header = "_Undo Delete"
                        });

                        subItem_undelete.Command = undelete_command;
                    }
                }
            }
            ctxMenu.Items.Add(new Separator());
            {
                MenuItem subItem_preview_input;
                ctxMenu.Items.Add(subItem_preview_input = new MenuItem()
                {
                    Height = double.NaN,
                    InputGestureText = "Ctrl+P",
                    IsEnabled = (m_btn_user_input.IsEnabled),
                    Header = "_Preview Input Dialog",
                });
                subItem_preview_input.Click += delegate(object sender, RoutedEventArgs e)
                {
                    CMD_UserInputPreview_Execute();
                };
                m_btn_user_input.IsEnabledChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    subItem_preview_input.IsEnabled = (m_btn_user_input.IsEnabled);
                };
            }
            return ctxMenu;
        }
        //commands
        //m_cmd_MoveUp
        public ICommand CMD_MoveUp { get { return m_cmd_MoveUp ?? (m_cmd_MoveUp = new RelayCommand(this.CMD_MoveUp_Execute, this.CMD_MoveUp_CanExecute)); } }
        /// <summary>
        /// Hands the selected snippet and the one just above it to ReorderItems. Index 0 has
        /// nothing above it, and -1 means no selection; neither changes anything.
        /// </summary>
        void CMD_MoveUp_Execute()
        {
            int sel_index = m_list.SelectedIndex;
            if (sel_index > 0)
            {
                var cur = m_list_items[sel_index];
                var before = m_list_items[sel_index - 1];

                ReorderItems(cur, before);
                CurrentFile.IsDirty = true;
            }
        }
        bool CMD_MoveUp_CanExecute()
        {
            bool b = (m_btn_move_up.IsEnabled && !IsReadOnlyFile);
            // The focus test keeps the command unavailable while keyboard focus is elsewhere in
            // the window, such as in the code editor.
            if (b){ b = WindowHelp.ContainsFocus(m_window.snippets_grid, m_window); }
            return b;
        }
        //m_cmd_MoveDown
        public ICommand CMD_MoveDown { get { return m_cmd_MoveDown ?? (m_cmd_MoveDown = new RelayCommand(this.CMD_MoveDown_Execute, this.CMD_MoveDown_CanExecute)); } }
        void CMD_MoveDown_Execute()
        {
            int sel_index = m_list.SelectedIndex;
            // The last item has nothing below it, and -1 means no selection; both are ignored.
            if (sel_index >= 0 && sel_index < m_list_items.Count - 1)
            {
                var cur = m_list_items[sel_index];
                var after = m_list_items[sel_index + 1];

                ReorderItems(cur, after);
                CurrentFile.IsDirty = true;
            }
        }
        bool CMD_MoveDown_CanExecute()
        {
            bool b = (m_btn_move_down.IsEnabled && !IsReadOnlyFile);
            if (b) { b = WindowHelp.ContainsFocus(m_window.snippets_grid, m_window); }
            return b;
        }
        //m_cmd_Sort
        public ICommand CMD_Sort { get { return m_cmd_Sort ?? (m_cmd_Sort = new RelayCommand(this.CMD_Sort_Execute, this.CMD_Sort_CanExecute)); } }
        /// <summary>
        /// Sorts a copy of the displayed list by title and shortcut, then walks the positions in
        /// order, passing ReorderItems each sorted snippet together with the item currently at that
        /// position. The file is marked dirty even if the order was already sorted.
        /// </summary>
        void CMD_Sort_Execute()
        {
            Snippet[] snippets = new Snippet[m_list_items.Count];
            for (int i = 0; i < m_list_items.Count; i++)
            {
                snippets[i] = m_list_items[i];
            }
            Array.Sort(snippets, SnippetComparers.TitleShortcut);

            for (int i = 0; i < snippets.Length; i++)
            {
                ReorderItems(snippets[i], m_list_items[i]);
            }

            CurrentFile.IsDirty = true;
        }
        bool CMD_Sort_CanExecute()
        {
            // Unlike the move commands, sorting also needs the sort button to be visible.
            bool b = (m_btn_sort.Visibility == Visibility.Visible && m_btn_sort.IsEnabled && !IsReadOnlyFile);
            if (b) { b = WindowHelp.ContainsFocus(m_window.snippets_grid, m_window); }
            return b;
        }
        //m_cmd_Delete
        public ICommand CMD_Delete { get { return m_cmd_Delete ?? (m_cmd_Delete = new RelayCommand(this.CMD_Delete_Execute, this.CMD_Delete_CanExecute)); } }
        /// <summary>
        /// Finds the undo hyperlink inside the element, calls Cleanup on its RelayCommand and
        /// clears the command, so the element no longer holds an undo action.
        /// </summary>
        private static void Undo_ElementCleanup(UIElement undelete_item)
        {
            if (undelete_item != null)
            {
                var hlink = WindowHelp.GetChildOfType<Hyperlink>(undelete_item);
                if (hlink != null)
                {
                    {//destroy any command bindings for cleanup
                        var cmd = hlink.Command as RelayCommand;
                        if (cmd != null)
                        {
                            cmd.Cleanup();
                        }
                    }
                    hlink.Command = null;
                }
            }
        }
        /// <summary>
        /// Builds a new expander header from the user message, the optional content and an "Undo
        /// (Ctrl+Z)" hyperlink, and adds a Ctrl+Z key binding for the same command to the window. A
        /// string as content is shown as text in a bordered box, and a UIElement is placed in a
        /// border; any other content type is ignored.
        /// </summary>
        private void AddUndoCommand(string undo_name, string action_name, string user_message, System.Action undo_action, Object content = null, System.Func<bool> can_execute = null)
        {
            var msg_expander = m_window.message_expander;
            var msg_list = m_window.message_list;
            {//ensure room for scrollbars
                msg_list.Padding = new Thickness(2 + WindowHelp.GetExpanderToggleWidth(msg_expander), 0, 0, 0);
            }
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(3, 0, 3, 0), Width = double.NaN, };
            panel.Children.Add(new TextBlock()
            {
                Text = user_message,
                VerticalAlignment = VerticalAlignment.Center,
            });
            if (content != null)
            {
                if (content is String)
                {
                    TextBlock tbx = new TextBlock()
                    {
                        Text = content as string,
                        Width = double.NaN,
                        Background = new SolidColorBrush(Color.FromArgb(0x7F, 255, 255, 255)),
                        Margin = new Thickness(3, 0, 3, 0),
                    };
                    Border brdr = new Border()
                    {
                        Child = tbx,
                        //
                        CornerRadius = new CornerRadius(1),
                        BorderBrush = new SolidColorBrush(Color.FromArgb(0x7f, 170, 170, 170)),
                        BorderThickness = new Thickness(1),
                    };
                    panel.Children.Add(brdr);
                }
                else if (content is UIElement)
                {
                    Border brdr = new Border()
                    {
                        Child = content as UIElement,
                        //
                        CornerRadius = new CornerRadius(1),
                        BorderBrush = new SolidColorBrush(Color.FromArgb(0x7f, 170, 170, 170)),
                        BorderThickness = new Thickness(1),
                    };
                    panel.Children.Add(brdr);
                }
            }
            TextBlock tb1 = new TextBlock()
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            Hyperlink undo_hlink = new Hyperlink() { Focusable = false };
            KeyBinding undo_keybinding = null;
            ICommand undo_command = null;
            // The first run performs the undo, removes this Ctrl+Z binding from the window and
            // drops the action, so clicking the hyperlink again does nothing. The key binding is
            // read when the command runs, so it is already assigned by then.
            undo_command = new RelayCommand(() =>
            {
                if (undo_action != null)
                {
                    undo_action();
                }
                if (undo_keybinding != null)
                {
                    m_window.InputBindings.Remove(undo_keybinding);
                    undo_action = null;
                }
            }, () => { return can_execute == null || can_execute(); });
            undo_keybinding = new KeyBinding(undo_command, Key.Z, ModifierKeys.Control);
            undo_hlink.Inlines.Add(String.Format("{0} (Ctrl+Z)",undo_name));
            undo_hlink.Command = undo_command;
            tb1.Inlines.Add(undo_hlink);
            panel.Children.Add(tb1);
            m_window.InputBindings.Add(undo_keybinding);
            panel.Children.Add(new ParentBindingHandler(m_window, undo_keybinding));
            var old_header = msg_expander.Header as UIElement;
            if (old_header != null)
            {
                msg_expander.Header = panel;
                // The old header's link text is replaced with action_name, for example "Undelete"
                // in place of "Undo (Ctrl+Z)", but its command is left in place, so older entries
                // moved into the list can still run their own undo.
                var hlink = WindowHelp.GetChildOfType<Hyperlink>(old_header);
                if (hlink != null)
                {
                    hlink.Inlines.Clear();
                    hlink.Inlines.Add(action_name);
                }
                panel.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // Caps the list at five header heights. A panel that measures 20 pixels high, with
                // its top and bottom margins of 0, gives 20 * 5 + 0 + 0 + 2 = 102.
                msg_list.MaxHeight = panel.DesiredSize.Height * 5 + panel.Margin.Bottom + panel.Margin.Top + 2;//+2 - to prevent scroll bars appearing from off by round-off errors when auto-sizing
                msg_list.Items.Add(old_header);
                msg_list.Visibility = Visibility.Visible;
                msg_expander.Visibility = Visibility.Visible;
                WindowHelp.SetExpanderToggleVisibility(msg_expander, true);
            }
            else
            {
                // With no earlier header there is nothing to list, so the expander's toggle is
                // hidden.
                msg_expander.Header = panel;
                msg_expander.Visibility = Visibility.Visible;
                WindowHelp.SetExpanderToggleVisibility(msg_expander, false);
            }
        }
        /// <summary>
        /// Removes every selected snippet from both collections inside one IDisposableUpdate scope,
        /// then offers an undo with a preview when one snippet can be restored, or a counted
        /// message when several can. Afterwards the same index stays selected, moved to the last
        /// item if it is now past the end; deleting index 4 of five items leaves four and selects
        /// index 3.
        /// </summary>
        private void CMD_Delete_Execute()
        {
            int sel_index = m_list.SelectedIndex;
            if (sel_index >= 0 && sel_index < m_list_items.Count)
            {
                List<Snippet> valid_snippets = new List<Snippet>();
                using (m_list_items.IDisposableUpdate()) {
                    var selection = GetSelectedSnippets();
                    for (int i = 0; i < selection.Length; i++)
                    {
                        var snipp = selection[i];
                        CurrentSnippets.Remove(snipp);
                        CurrentFile.IsDirty = true;
                        m_list_items.Remove(snipp);
                        // Snippets whose IsInitialState is true are deleted without being offered
                        // for undo.
                        if (!snipp.IsInitialState)
                        {
                            valid_snippets.Add(snipp);
                        }
                    }
                }
                if (valid_snippets.Count == 1)
                {
                    var snipp = valid_snippets[0];
                    var undelete_command = snipp.Get_UndoElement();
                    undelete_command.Width = double.NaN;
                    undelete_command.Background = new SolidColorBrush(Color.FromArgb(0x7F, 255, 255, 255));
                    undelete_command.Margin = new Thickness(3, 0, 3, 0);
                    AddUndoCommand("Undo", "Undelete", "You deleted a snippet: ", delegate
                    {
                        // Restores the snippet just after Current in the file, or at index 0 when
                        // Current is not found, and in the displayed list just after the position
                        // the filter's LastIndexOf gives.
                        CurrentSnippets.Insert(CurrentSnippets.IndexOf(Current) + 1, snipp);
                        {
                            int i = this.SnippetFilter.LastIndexOf(this.m_list_items, snipp);
                            m_list_items.Insert(i + 1, snipp);
                        }
                        // Detaches the preview element's own undo command once the snippet is
                        // back.
                        Undo_ElementCleanup(undelete_command);//no longer needed (cleanup)
                        RefreshSnippetsList();//required - refresh the list
                        m_list.ContextMenu = CreateContextMenuForSnippetList();
                    }, content: undelete_command);
                }
                else if (valid_snippets.Count > 1)
                {
                    AddUndoCommand("Undo", "Undelete", String.Format("You deleted {0} snippets: ", valid_snippets.Count), delegate
                    {
                        foreach (var snipp in valid_snippets)
                        {
                            // Each snippet is inserted at the same index just after Current, so
                            // when Current stays the same, a later snippet lands before an earlier
                            // one; restoring A then B yields B, A.
                            CurrentSnippets.Insert(CurrentSnippets.IndexOf(Current) + 1, snipp);
                            {
                                int i = this.SnippetFilter.LastIndexOf(this.m_list_items, snipp);
                                m_list_items.Insert(i + 1, snipp);
                            }
                        }
                        RefreshSnippetsList();//required - refresh the list
                        m_list.ContextMenu = CreateContextMenuForSnippetList();
                    });
                }
                RefreshSnippetsList();//required - refresh the list
                m_list.ContextMenu = CreateContextMenuForSnippetList();

                if (m_list_items.Count > 0)
                {
                    if (sel_index < m_list_items.Count)
                    {
                        m_list.SelectedIndex = sel_index;
                    }
                    else
                    {
                        m_list.SelectedIndex = m_list_items.Count - 1;
                    }
                }
                else
                {
                    m_list.SelectedIndex = -1;
                }
            }
        }
        bool CMD_Delete_CanExecute()
        {
            bool b = (m_btn_delete.IsEnabled && !IsReadOnlyFile);
            if (b) { b = WindowHelp.ContainsFocus(m_window.snippets_grid, m_window); }
            return b;
        }
        //m_cmd_Cut
        public ICommand CMD_Cut { get { return m_cmd_Cut ?? (m_cmd_Cut = new RelayCommand(this.CMD_Cut_Execute, this.CMD_Cut_CanExecute)); } }
        /// <summary>
        /// Delete runs only when the copy succeeded, so a clipboard failure leaves the selected
        /// snippets in place.
        /// </summary>
        void CMD_Cut_Execute()
        {
            if (CMD_Copy_CanExecute() && CMD_Delete_CanExecute())
            {
                if (CMD_Copy_Execute())
                    CMD_Delete_Execute();
            }
        }
        bool CMD_Cut_CanExecute()
        {
            return (CMD_Copy_CanExecute() && CMD_Delete_CanExecute());
        }
        //m_cmd_Copy
        public ICommand CMD_Copy { get { return m_cmd_Copy ?? (m_cmd_Copy = new RelayCommand(() => this.CMD_Copy_Execute(), this.CMD_Copy_CanExecute)); } }
        /// <summary>
        /// Joins the XML of each selected snippet with a blank line between entries and puts the
        /// result on the system clipboard as Unicode text. It returns false only when the clipboard
        /// call throws; an empty selection returns true.
        /// </summary>
        bool CMD_Copy_Execute()
        {
            bool copied = true;
            Snippet[] sel = GetSelectedSnippets();
            if (sel != null && sel.Length > 0)
            {
                StringBuilder xml = new StringBuilder();
                foreach (var snipp in GetSelectedSnippets())
                {
                    if (xml.Length > 0)
                    {
                        xml.AppendLine().AppendLine();
                    }
                    xml.Append(snipp.GetXML(Encoding.Unicode));
                }
                try
                {
                    System.Windows.Forms.Clipboard.SetText(xml.ToString(), System.Windows.Forms.TextDataFormat.UnicodeText);
                }
                catch (Exception ex)
                {
                    MessageCenter.ShowError("Error: " + ex.Message, MessageBoxButton.OK);
                    copied = false;
                }
                m_ignore_scroll_into_view++;
            }
            return copied;
        }
        bool CMD_Copy_CanExecute()
        {
            bool b = (m_btn_copy.IsEnabled);
            if (b) { b = WindowHelp.ContainsFocus(m_window.snippets_grid, m_window); }
            return b;
        }
        //m_cmd_Paste
        public ICommand CMD_Paste { get { return m_cmd_Paste ?? (m_cmd_Paste = new RelayCommand(this.CMD_Paste_Execute, this.CMD_Paste_CanExecute)); } }
        /// <summary>
        /// Inserts copies of the snippets in m_clipboard_snippets, not the clipboard text, while
        /// the sorting switch is locked with its "center" option off. If the current filter does
        /// not accept them, the first filter that does becomes active. The pasted copies become the
        /// new selection.
        /// </summary>
        void CMD_Paste_Execute()
        {
            if (m_clipboard_snippets != null && m_clipboard_snippets.Count > 0)
            {
                using (m_apply_sorting_switch.CreateLock())
                {
                    m_apply_sorting_switch.Options["center"] = (false);
                    if (this.SnippetFilter == null || !this.SnippetFilter.AppliesTo(m_clipboard_snippets, true))
                    {
                        // A negative index means no filter accepts the snippets, and the current
                        // filter stays active.
                        int idx = Snippet.FindFilter(m_filters, m_clipboard_snippets, true);
                        if (idx >= 0)
                        {
                            FilterIndex = idx;
                        }
                    }
                    m_list.SelectedItems.Clear();
                    foreach (var o in m_clipboard_snippets)
                    {
                        // Each paste inserts what Duplicate returns rather than the clipboard
                        // object itself; a null result is skipped.
                        var snipp_to_paste = o.Duplicate;
                        if (snipp_to_paste != null)
                        {
                            snipp_to_paste.IsPasted = true;
                            snipp_to_paste.LanguageId = SnippetLanguage;
                            if (this.SnippetFilter != null)
                            {
                                // The filter picks the slot in both collections, so a pasted
                                // snippet lands after the position IndexOf or LastIndexOf reports
                                // for it.
                                var idx = SnippetFilter.IndexOf(CurrentSnippets, snipp_to_paste);
                                CurrentSnippets.Insert(idx + 1, snipp_to_paste);
                                var jdx = SnippetFilter.LastIndexOf(m_list_items, snipp_to_paste);
                                m_list_items.Insert(jdx + 1, snipp_to_paste);
                            }
                            else
                            {
                                CurrentSnippets.Add(snipp_to_paste);
                                // Math.Max turns "no selection" (-1) into index 0.
                                m_list_items.Insert(Math.Max(0, m_list.SelectedIndex), snipp_to_paste);
                            }
                            CurrentFile.IsDirty = true;
                            m_list.SelectedItems.Add(snipp_to_paste);
                        }
                    }
                }
                RefreshSnippetsList();

                FocusCurrent();
            }
        }
        /// <summary>
        /// Pasting is allowed with focus in the snippet grid, and from anywhere else only when no
        /// snippet is current.
        /// </summary>
        bool CMD_Paste_CanExecute()
        {
            bool b = (m_btn_paste.IsEnabled && !IsReadOnlyFile);
            if (b)
            {
                if (WindowHelp.ContainsFocus(m_window.snippets_grid, m_window))
                {
                    return true;
                }
                else
                {
                    return (Current == null);
                }
            }
            return false;
        }
        //m_cmd_New
        public ICommand CMD_New { get { return m_cmd_New ?? (m_cmd_New = new RelayCommand(this.CMD_New_Execute, this.CMD_New_CanExecute)); } }
        /// <summary>
        /// The active filter creates the new snippet, so without a filter nothing is created. The
        /// snippet is inserted before Current in the file, or at index 0 when Current is not found,
        /// then selected before the list is refreshed.
        /// </summary>
        void CMD_New_Execute()
        {
            Snippet new_snippet = this.SnippetFilter == null ? null : SnippetFilter.CreateNewSnippet(this, SnippetLanguage);
            if (new_snippet != null)
            {
                new_snippet.IsNew = true;
                CurrentSnippets.Insert(Math.Max(0, CurrentSnippets.IndexOf(Current)), new_snippet);
                CurrentFile.IsDirty = true;
                if (this.SnippetFilter != null)
                {
                    var idx = SnippetFilter.LastIndexOf(m_list_items, new_snippet);
                    m_list_items.Insert(idx + 1, new_snippet);
                }
                else
                {
                    m_list_items.Insert(Math.Max(0, m_list.SelectedIndex), new_snippet);
                }
                m_list.SelectedItem = new_snippet;
                RefreshSnippetsList();
            }
        }
        bool CMD_New_CanExecute()
        {
            return (m_btn_new.IsEnabled && !IsReadOnlyFile);
        }
        //m_cmd_TE_InsertKeyword
        public ICommand CMD_TE_InsertKeyword { get { return m_cmd_TE_InsertKeyword ?? (m_cmd_TE_InsertKeyword = new RelayCommand(this.CMD_TE_InsertKeyword_Execute, this.CMD_TE_InsertKeyword_CanExecute)); } }
        void CMD_TE_InsertKeyword_Execute()
        {
            ((UIElement)m_code_src).Focus();
            // A fresh menu of the enabled reserved strings is built on every call and opened below
            // the keyword button; choosing an item goes to InsertKeywordItem_Click.
            var ctxMenu = ReservedString.GetContextMenu(this.InsertKeywordItem_Click, this.EnabledReservedStrings);
            ctxMenu.PlacementTarget = m_btn_insert_keyword;
            ctxMenu.Placement = PlacementMode.Bottom;
            ctxMenu.IsOpen = true;
        }
        bool CMD_TE_InsertKeyword_CanExecute()
        {
            bool b = (m_btn_insert_keyword.IsEnabled && !IsReadOnlyFile);
            // Requires keyboard focus inside the code editor rather than the snippet grid.
            if (b) { b = ContainsFocus(m_code_src); }
            return b;
        }
        //m_cmd_TE_Undo
        public ICommand CMD_TE_Undo { get { return m_cmd_TE_Undo ?? (m_cmd_TE_Undo = new RelayCommand(this.CMD_TE_Undo_Execute, this.CMD_TE_Undo_CanExecute)); } }
        void CMD_TE_Undo_Execute()
        {
            // CanUndo is checked again because Execute can be reached without CanExecute being
            // re-queried.
            if (m_code_src.CanUndo)
            {
                m_code_src.Undo();
            }
        }
        bool CMD_TE_Undo_CanExecute()
        {
            bool b = (m_btn_code_undo.IsEnabled && !IsReadOnlyFile && m_code_src.CanUndo);
            if (b) { b = ContainsFocus(m_code_src); }
            return b;
        }
        //m_cmd_TE_Redo
        public ICommand CMD_TE_Redo { get { return m_cmd_TE_Redo ?? (m_cmd_TE_Redo = new RelayCommand(this.CMD_TE_Redo_Execute, this.CMD_TE_Redo_CanExecute)); } }
        void CMD_TE_Redo_Execute()
        {
            // Same guard as undo: the editor is asked to redo only when it reports something to
            // redo.
            if (m_code_src.CanRedo)
            {
                m_code_src.Redo();
            }
        }
        bool CMD_TE_Redo_CanExecute()
        {
            bool b = (m_btn_code_redo.IsEnabled && !IsReadOnlyFile && m_code_src.CanRedo);
            if (b) { b = ContainsFocus(m_code_src); }
            return b;
        }
        //m_cmd_UserInputPreview
        public ICommand CMD_UserInputPreview { get { return m_cmd_UserInputPreview ?? (m_cmd_UserInputPreview = new RelayCommand(this.CMD_UserInputPreview_Execute, this.CMD_UserInputPreview_CanExecute)); } }
    }
}
