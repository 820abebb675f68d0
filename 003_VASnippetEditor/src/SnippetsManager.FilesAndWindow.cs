/*
 * Loads, saves and edits the snippet template files and connects the snippet manager to the main
 * window. LoadSnippets makes sure the template folder and its file exist, parses the file into
 * m_snippet_files and switches to the loaded scope. SaveDirtyTemplates walks m_snippet_files by
 * scope and by language and passes each writable file that needs saving to SaveTemplateFile, which
 * writes records separated by form feeds. Attach stores the window's controls in fields and
 * subscribes the handlers below, most of which return at once when m_after_cleanup is set. Closing
 * asks about unsaved changes and records the answer in ResultButton; Closed reads it to decide
 * whether to save, then stores view settings and calls Cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using VaWPFTheming;


namespace VASnippetEditor
{
	partial class SnippetsManager : INotifyPropertyChanged
	{
		/// <summary>
		/// Every record is built in memory before File.Create runs, so a failure while formatting
		/// leaves the existing file untouched. Any exception is shown in a message box and is not
		/// rethrown. A null list returns without creating or truncating the file.
		/// </summary>
		private void SaveTemplateFile(IEnumerable<Snippet> snippets, String sFullPath)
		{
			if (snippets == null)
			{
				return;
			}

			var write_buffer = new List<String>();

			// Encoding Note: It's not necessary to save in unicode unless there are unicode chars.

			try
			{
				foreach (var snipp in snippets)
				{
					// Snippets still in their initial state are never written to the file.
					if (snipp.IsInitialState)
					{
						continue;
					}
					// CRLF is turned into LF so every field uses the same line ending as the "\n"
					// separators of the record, e.g. "a\r\nb" becomes "a\nb".
					var title = snipp.FullTitle.Replace("\r\n", "\n");
					var shortcut = snipp.FullShortcut.Replace("\r\n", "\n");
					var buffer = snipp.Code.Replace("\r\n", "\n");
					var desc = snipp.Description.Replace("\r\n", "\n");
					// A blank or whitespace-only description is dropped. Any other description is
					// trimmed and wrapped in its own block ended by a form feed, e.g. "  hi \r\n"
					// becomes "readme:\nhi\n\f\n".
					if (!String.IsNullOrWhiteSpace(desc))
					{
						desc = desc.Trim();
						desc = String.Format("readme:\n{0}\n\f\n", desc);
					}
					else
					{
						desc = String.Empty;
					}

					// A record is written only when the title, shortcut or code is non-empty, so a
					// snippet that has only a description is left out.
					if (!String.IsNullOrEmpty(title) || !String.IsNullOrEmpty(shortcut) || !String.IsNullOrEmpty(buffer))
					{
						//                 format is: readme\na:title:shortcut:\ncode{sep_char}
						var item = String.Format("{0}a:{1}:{2}:\n{3}\f\n", desc, title, shortcut, buffer);
						// Example: title "For", shortcut "fr", code "x" and no description give
						// "a:For:fr:\nx\f\n".
						write_buffer.Add(item);
					}
				}

				// The encoding stays Encoding.Default unless AllowUnicode is set and some
				// character is above 255, in which case the file is written as UTF-16. With
				// AllowUnicode off, such characters go through the default encoding.
				var encoding = Encoding.Default;

				if (this.AllowUnicode)
				{
					foreach (var s in write_buffer)
					{
						foreach (var ch in s)
						{
							if (ch > 255)
							{
								//use unicode
								encoding = Encoding.Unicode;
								// Only the inner loop over characters ends here; the outer loop
								// goes on, but the encoding stays Unicode once it is chosen.
								break;
							}
						}
					}
				}
				

				// File.Create truncates an existing file; disposing the writer flushes and closes
				// it. StreamWriter writes a byte-order mark when the encoding is Unicode.
				using (var write_stream = new StreamWriter(System.IO.File.Create(sFullPath), encoding))
				{
					foreach (var s in write_buffer)
					{
						write_stream.Write(s);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(m_window, ex.Message, @"Visual Assist Snippet Editor", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The outer index of m_snippet_files is cast to Snippet.Scope, so list positions must
		/// match the enum values; a snippet found in m_snippet_files[1] yields (Snippet.Scope)1.
		/// The first file that contains the snippet wins. If none does, the method returns false
		/// and reports Private.
		/// </summary>
		internal bool TryGetScope(Snippet snipp, out Snippet.Scope scope_out)
		{
			for (int scope = 0; scope < m_snippet_files.Count; ++scope)
			{
				var by_lang = m_snippet_files[scope];
				foreach (var by_lang_entry in by_lang)
				{
					if (by_lang_entry.Value.Snippets.Contains(snipp))
					{
						scope_out = (Snippet.Scope)scope;
						return true;
					}
				}
			}
			scope_out = Snippet.Scope.Private;
			return false;
		}


		/// <summary>
		/// Only writable files are saved. A file is rewritten when it is dirty, or, when
		/// sort_before_save is true, when it is not yet in ForSave order, so a clean but unsorted
		/// file is sorted in memory and saved. With sort_before_save false, only dirty files are
		/// written, in their current order.
		/// </summary>
		internal void SaveDirtyTemplates(bool sort_before_save = true)
		{
			for (int scope = 0; scope < m_snippet_files.Count; ++scope)
			{
				var by_lang = m_snippet_files[scope];
				foreach (var by_lang_entry in by_lang)
				{
					if (by_lang_entry.Value.IsWritable)
					{
						if (by_lang_entry.Value.IsDirty || (sort_before_save && !SnippetComparers.IsSortedBy(by_lang_entry.Value.Snippets, SnippetComparers.ForSave)))
						{
							if (sort_before_save)
							{
								by_lang_entry.Value.Snippets.Sort(SnippetComparers.ForSave);
							}

							this.SaveTemplateFile(by_lang_entry.Value.Snippets, by_lang_entry.Value.FileName);
						}
					}
				}
			}
		}

		/// <summary>
		/// A null or empty tpl_dir falls back to VisualAssist\Autotext under the roaming
		/// application-data folder. A missing folder or cpp.tpl is created first; any error there
		/// is shown and the method returns before any parsing.
		/// </summary>
		internal void LoadSnippets(String tpl_dir = null, String scope = "User")
		{
			// Load Snippets From "%AppData%\VisualAssist\Autotext"
			if (String.IsNullOrEmpty(tpl_dir))
			{
				String fold_app_data = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				tpl_dir = Path.Combine(fold_app_data, @"VisualAssist\Autotext");
			}

			try
			{
				if (!Directory.Exists(tpl_dir))
				{
					Directory.CreateDirectory(tpl_dir);
				}

				String[] file_names = { "cpp.tpl" };

				foreach (String file_name in file_names)
				{
					// Check if file exists, if not create a new one.
					String file_full_path = Path.Combine(tpl_dir, file_name);

					if (!File.Exists(file_full_path))
					{
						// The empty using creates a zero-length file and closes its handle at
						// once, so the parse below always finds a file.
						using (var fs = File.Create(file_full_path))
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageCenter.ShowException(ex);

				return;
			}

			var file_paths = new List<String>();
			String[] paths = { "cpp.tpl" };
			foreach (var path in paths)
			{
				file_paths.Add(Path.Combine(tpl_dir, path));
			}

			// scope is looked up by its text among the scope combo's items. That scope's list is
			// cleared before parsing so a reload does not add the same snippets twice. Before
			// Attach has set m_scope_cb, the clearing is skipped.
			int index = -1;
			if (m_scope_cb != null)
			{
				index = m_scope_cb.Items.IndexOf(scope);
				if (index != -1 && m_snippet_files.Count > index && m_snippet_files[index] != null)
				{
					m_snippet_files[index].Clear();
				}
			}

			foreach (var file_path in file_paths)
			{
				ParseTemplateFile(file_path, scope);
			}

			// The lookup is tried again after parsing when it gave -1 before.
			if (index == -1)
			{
				index = m_scope_cb.Items.IndexOf(scope);
			}

			// The scope is switched only when it differs from the current one, e.g. "User" at
			// index 0 while SnippetScope is 1 makes it 0, and the settings are then reapplied by
			// force.
			if (index != -1 && (int)this.SnippetScope != index)
			{
				this.SnippetScope = (Snippet.Scope)index;
				ApplyCurrentSettings(force: true);
			}
		}

		/// <summary>
		/// The fields assigned here are used by the handlers in this file and by LoadSnippets. The
		/// starting enabled states of the buttons come from the current editor focus, undo history
		/// and selection. Attached is set only as the last step.
		/// </summary>
		internal void Attach(MainWindow window,
								KBCommandManager kb_man,
								ListBox snippet_list, 
								ComboBox scope_cb,
								ComboBox language_cb,
								ComboBox type_cb,
								Button btn_new, 
								Button btn_cut, 
								Button btn_copy, 
								Button btn_paste,
								Button btn_delete, 
								Button btn_insert_keyword,
								Button btn_move_up,
								Button btn_move_down,
								Button btn_sort, 
								TextBox title_src, 
								TextBox shortcut_src, 
								TextBox special_shortcut_src,
								TextBox description_src,
								Button btn_user_input_preview,
								ICSharpCode.AvalonEdit.TextEditor code_src, 
								Button btn_code_undo, 
								Button btn_code_redo, 
								CheckBox line_nums, 
								CheckBox column_indicator, 
								CheckBox unprintables, 
								CheckBox word_wrap)
		{
			m_kb_man = kb_man;

			m_window = window;
			m_window.Closed += m_window_Closed;
			m_window.Closing += m_window_Closing;
			m_window.PreviewGotKeyboardFocus += this.KeyboardFocusChanged;

			m_window.snippets_grid.PreviewKeyDown += snippets_grid_PreviewKeyDown;

			m_window.btn_filter.Click += btn_filter_Click;
			m_window.txt_filter.PreviewKeyDown += txt_filter_PreviewKeyDown;

			m_window.cb_pattern.PreviewKeyDown += search_filter_pattern_PreviewKeyDown;
			m_window.cb_pattern.SelectionChanged += search_filter_SelectionChanged;
			m_window.cb_pattern.LostKeyboardFocus += search_filter_LostKeyboardFocus;

			m_window.cb_target.SelectionChanged += search_filter_SelectionChanged;
			m_window.cb_colors.SelectionChanged += search_filter_SelectionChanged;

			m_window.chb_match_case.Checked += search_filter_RoutedEvents;
			m_window.chb_match_case.Unchecked += search_filter_RoutedEvents;
			m_window.chb_whole_word.Checked += search_filter_RoutedEvents;
			m_window.chb_whole_word.Unchecked += search_filter_RoutedEvents;
			m_window.chb_use_regex.Checked += search_filter_RoutedEvents;
			m_window.chb_use_regex.Unchecked += search_filter_RoutedEvents;

			m_window.btn_regex_builder.Click += btn_regex_builder_Click;

			// The editable pattern combo's inner TextBox is looked up in its visual tree; its text
			// and size handlers are attached only if it is found.
			var edit_box = WindowHelp.GetChildOfType<TextBox>(m_window.cb_pattern);
			if(edit_box != null)
			{
				edit_box.TextChanged += cb_pattern_edit_TextChanged;
				edit_box.SizeChanged += cb_pattern_edit_SizeChanged;
			}

			var but = WindowHelp.GetChildOfType<ToggleButton>(m_window.message_expander);
			if (but != null)
			{
				but.Focusable = false;
			}

			// The message list, its expander and the filter grid start collapsed.
			m_window.message_list.Visibility = System.Windows.Visibility.Collapsed;
			m_window.message_expander.Visibility = System.Windows.Visibility.Collapsed;
			m_window.filter_grid.Visibility = System.Windows.Visibility.Collapsed;

			m_list = snippet_list;
			m_list.ItemsSource = m_list_items;
			// Built-in text search is off because m_list_PreviewTextInput does its own prefix
			// matching on the snippet strings.
			m_list.IsTextSearchEnabled = false;
			m_list.PreviewTextInput += m_list_PreviewTextInput;
			m_list.SelectionChanged += m_list_SelectionChanged;
			m_list.PreviewMouseDown += m_list_PreviewMouseDown;
			m_list.PreviewKeyDown += m_list_PreviewKeyDown;
			// When item containers are regenerated, focus may need to move back onto the current
			// item; see ItemContainerGenerator_StatusChanged.
			m_list.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

			// Enable drag and drop on m_list
			m_drag_drop = new ListBoxDragDrop(m_list, this);
			// Drag and drop in the list is enabled only when PrecedenceEnabled is true.
			m_drag_drop.IsEnabled = this.PrecedenceEnabled;

			m_code_src = code_src;
			m_code_src.TextChanged += m_code_src_TextChanged;
			m_code_src.ContextMenuOpening += m_code_src_ContextMenuOpening;
			m_code_src.PreviewMouseDoubleClick += m_code_src_PreviewMouseDoubleClick;
			m_code_src.PreviewMouseDown += m_code_src_PreviewMouseDown;

			m_btn_code_undo = btn_code_undo;
			m_btn_code_undo.Click += ToolbarButton_Click;
			// Undo and redo start enabled only when the editor has history in that direction and
			// holds the focus.
			m_btn_code_undo.IsEnabled = m_code_src.CanUndo && this.ContainsFocus(m_code_src);

			m_btn_code_redo = btn_code_redo;
			m_btn_code_redo.Click += ToolbarButton_Click;
			m_btn_code_redo.IsEnabled = m_code_src.CanRedo && this.ContainsFocus(m_code_src);

			m_editor_handler = new AvalonEditHandler(m_code_src);
			m_line_nums = line_nums;
			m_line_nums.Checked += CheckBox_CheckedChanged;
			m_line_nums.Unchecked += CheckBox_CheckedChanged;

			m_column_indicator = column_indicator;
			m_column_indicator.Checked += CheckBox_CheckedChanged;
			m_column_indicator.Unchecked += CheckBox_CheckedChanged;

			m_unprintables = unprintables;
			m_unprintables.Checked += CheckBox_CheckedChanged;
			m_unprintables.Unchecked += CheckBox_CheckedChanged;

			m_word_wrap = word_wrap;
			m_word_wrap.Checked += CheckBox_CheckedChanged;
			m_word_wrap.Unchecked += CheckBox_CheckedChanged;

			// The checkbox handlers are already subscribed, so setting IsChecked from the editor
			// state can raise Checked or Unchecked into CheckBox_CheckedChanged.
			m_column_indicator.IsChecked = m_editor_handler.ShowColumnRuler;
			m_line_nums.IsChecked = m_editor_handler.ShowLineNumbers;
			m_unprintables.IsChecked = m_editor_handler.ShowUnprintables;
			m_word_wrap.IsChecked = m_editor_handler.WordWrap;

			m_btn_user_input = btn_user_input_preview;
			m_btn_user_input.Click += btn_user_input_Click;

			m_scope_cb = scope_cb;
			m_scope_cb.SelectionChanged += ComboBox_SelectionChanged;

			m_language_cb = language_cb;
			m_language_cb.SelectionChanged += ComboBox_SelectionChanged;

			m_type_cb = type_cb;
			m_type_cb.SelectionChanged += ComboBox_SelectionChanged;

			m_btn_new = btn_new;
			m_btn_new.Click += ToolbarButton_Click;
			m_btn_new.IsEnabled = false;

			m_btn_cut = btn_cut;
			m_btn_cut.Click += ToolbarButton_Click;

			m_btn_copy = btn_copy;
			m_btn_copy.Click += ToolbarButton_Click;

			m_btn_paste = btn_paste;
			m_btn_paste.Click += ToolbarButton_Click;

			m_btn_delete = btn_delete;
			m_btn_delete.Click += ToolbarButton_Click;

			m_btn_insert_keyword = btn_insert_keyword;
			m_btn_insert_keyword.Click += ToolbarButton_Click;
			m_btn_insert_keyword.IsEnabled = this.ContainsFocus(m_code_src);

			m_btn_move_up = btn_move_up;
			m_btn_move_up.Click += ToolbarButton_Click;
			m_btn_move_up.IsEnabled = CurrentCanMoveUp;

			m_btn_move_down = btn_move_down;
			m_btn_move_down.Click += ToolbarButton_Click;
			m_btn_move_down.IsEnabled = CurrentCanMoveDown;

			m_btn_sort = btn_sort;
			m_btn_sort.Click += ToolbarButton_Click;
			m_btn_sort.IsEnabled = false;

			m_title_src = title_src;
			m_title_src.TextChanged += title_src_TextChanged;
			m_title_src.PreviewTextInput += title_src_PreviewTextInput;
			// The built-in undo of the title, shortcut, special shortcut and description boxes is
			// turned off.
			m_title_src.IsUndoEnabled = false;

			m_shortcut_src = shortcut_src;
			m_shortcut_src.TextChanged += shortcut_src_TextChanged;
			m_shortcut_src.PreviewTextInput += shortcut_src_PreviewTextInput;
			m_shortcut_src.IsUndoEnabled = false;

			m_special_shortcut_src = special_shortcut_src;
			m_special_shortcut_src.TextChanged += special_shortcut_src_TextChanged;
			m_special_shortcut_src.PreviewTextInput += special_shortcut_src_PreviewTextInput;
			m_special_shortcut_src.IsUndoEnabled = false;

			m_description_src = description_src;
			m_description_src.TextChanged += description_src_TextChanged;
			m_description_src.IsUndoEnabled = false;

			// Set the context menu for ListBox snippet
			m_list.ContextMenu = CreateContextMenuForSnippetList();

			// Watch the clipboard for snippets
			m_cb_monitor = new ClipboardMonitor();
			// Each clipboard change reparses the clipboard text into pasteable snippets and
			// updates the Paste button.
			m_cb_monitor.ClipboardContentChanged += ClipboardContentChanged;
			m_cb_monitor.Attach(window);

			// Both delayed invokers run their work at ApplicationIdle priority on the window's
			// dispatcher.
			m_pattern_invoke = new DelayedInvoke(m_window.Dispatcher, DispatcherPriority.ApplicationIdle);
			m_apply_to_UI_invoke = new DelayedInvoke(m_window.Dispatcher, DispatcherPriority.ApplicationIdle);

			this.Attached = true;
		}



		void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// After containers are generated, if the list itself and not one of its items holds
			// keyboard focus, focus moves to the current item.
			if (m_list.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				if (m_list.IsKeyboardFocused)
				{
					ListBoxItem item = System.Windows.Input.Keyboard.FocusedElement as ListBoxItem;
					if (item == null)
					{
						this.FocusCurrent();
					}
				}
			}
		}
		private void m_list_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
		}

		private void snippets_grid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// Only repeated Delete key-downs are swallowed; a single press still reaches the list.
			if (e.Key == Key.Delete && e.IsRepeat)
			{
				e.Handled = true; //prevent the key repeat from sucking focus out of the snippet list (force-deletes can be very unexpected behavior)
			}
		}

		private void m_list_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// When the list lacks keyboard focus and the current snippet's Version differs from
			// m_current_sort_version, the item under the mouse is focused before the click is
			// handled.
			if (!m_list.IsKeyboardFocusWithin && Current != null && Current.Version != m_current_sort_version)
			{
				ListBoxItem lbi = WindowHelp.GetContainerAtPoint<ListBoxItem>(m_list, e.GetPosition(m_list));
				if (lbi != null)
				{
					lbi.Focus();
				}
			}
		}

		/// <summary>
		/// Typed text is matched as a prefix of each item's PrimaryString, or of SecondaryString
		/// when the primary one is blank. The first pass is case-sensitive and the second pass, run
		/// only without a hit, ignores case. Example: with items "For" then "foo", typing "f"
		/// selects "foo". The event is always marked handled, and exceptions are swallowed.
		/// </summary>
		private void m_list_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			try
			{
				Snippet hit = null;
				for (int attempt = 0; (hit == null) && attempt < 2; ++attempt)
				{
					StringComparison comparison = attempt == 0 ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
					foreach (Snippet snipp in this.m_list_items)
					{
						String str = snipp.PrimaryString;
						if (String.IsNullOrWhiteSpace(str))
						{
							str = snipp.SecondaryString;
						}

						if (str != null && str.StartsWith(e.Text, comparison))
						{
							hit = snipp;
							break;
						}
					}
				}
				if (hit != null)
				{
					this.Current = hit;

					// The selection mode is forced to Single while the list scrolls and takes
					// focus, and the finally block restores it even if either step throws.
					var mode = m_list.SelectionMode;
					try
					{
						m_list.SelectionMode = SelectionMode.Single;
						this.ScrollToViewIndex(m_list.SelectedIndex);
						this.FocusCurrent();
					}
					finally
					{
						m_list.SelectionMode = mode;
					}
				}

				e.Handled = true;
			}
			catch
			{
			}
		}

		private void ClipboardContentChanged(object sender, EventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// The cached snippets are reset first, so text that holds no snippets leaves nothing
			// to paste.
			m_clipboard_snippets = null;
			if (System.Windows.Forms.Clipboard.ContainsText())
			{
				string xml = string.Empty;
				try
				{
					xml = System.Windows.Forms.Clipboard.GetText();
				}
				catch { }  // If we cannot, it's ok - just treat it as no text.
						   // This is necessary because some clipboard info would return an exception we don't know how to handle.

				m_clipboard_snippets = new SnippetList();

				using (XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null))
				{
					// With no resolver, external resources referenced by the clipboard XML are not
					// fetched. Snippets are read one after another until ReadXml reports that no
					// more can be read.
					reader.XmlResolver = null;

					while (true)
					{
						Snippet item = new Snippet(this);
						if (!item.ReadXml(reader))
						{
							break;
						}
						m_clipboard_snippets.Add(item);
					}
				}
			}
			// Paste is enabled only when at least one snippet was parsed, the file is not
			// read-only, and either the snippet grid holds focus or no snippet is current.
			m_btn_paste.IsEnabled = m_clipboard_snippets != null && m_clipboard_snippets.Count > 0 && !this.IsReadOnlyFile && (ContainsFocus(m_window.snippets_grid) || Current == null);
		}

		private void m_code_src_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// A Ctrl+click on a placeholder selects the whole placeholder and suppresses the
			// editor's own caret placement.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				Point pos = e.GetPosition(m_code_src);
				var start_and_len = new AvalonEditHandler.StartAndLength();
				String str = AvalonEditHandler.PlaceholderFromPoint(m_code_src, ref pos, true, true, start_and_len);
				if (!String.IsNullOrEmpty(str))
				{
					e.Handled = true;
					m_code_src.Select(start_and_len.Start, start_and_len.Length);
				}
			}
		}

		private void m_code_src_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			Point pos = e.GetPosition(m_code_src);
			var start_and_len = new AvalonEditHandler.StartAndLength();
			String str = AvalonEditHandler.PlaceholderFromPoint(m_code_src, ref pos, true, true, start_and_len);
			if (!String.IsNullOrEmpty(str))
			{
				e.Handled = true;
				m_code_src.Select(start_and_len.Start, start_and_len.Length);
				// A double-click selects the placeholder under the mouse. For a reserved string
				// starting with "$", a menu of the enabled reserved strings opens over the editor,
				// and choosing one goes to InsertKeywordItem_Click.
				if (str.StartsWith("$") && ReservedString.IsReservedString(str))
				{ 
					ContextMenu menu = new ContextMenu();
					menu.FontSize = 12;
					ReservedString.FillMenuItems(menu.Items, double.NaN, InsertKeywordItem_Click, EnabledReservedStrings);
					menu.PlacementTarget = m_code_src;
					menu.IsOpen = true;
				}
			}
		}

		private void m_code_src_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			// Menu items are matched by Name. Editing items are disabled when the editor is
			// read-only, and copy, cut and delete need a selection. Select all is disabled when
			// everything is already selected, e.g. 10 of 10 characters, and also when the text is
			// empty, since 0 equals 0.
			foreach (Object item in m_code_src.ContextMenu.Items)
			{
				MenuItem mi = item as MenuItem;
				if (mi != null)
				{
					switch (mi.Name)
					{
						case "mi_undo":
							mi.IsEnabled = !m_code_src.IsReadOnly ? m_code_src.CanUndo : false;
							break;
						case "mi_redo":
							mi.IsEnabled = !m_code_src.IsReadOnly ? m_code_src.CanRedo : false;
							break;
						case "mi_cut":
							mi.IsEnabled = !m_code_src.IsReadOnly ? m_code_src.SelectionLength > 0 : false;
							break;
						case "mi_copy":
							mi.IsEnabled = m_code_src.SelectionLength > 0;
							break;
						case "mi_delete":
							mi.IsEnabled = !m_code_src.IsReadOnly ? m_code_src.SelectionLength > 0 : false;
							break;
						case "mi_paste":
							mi.IsEnabled = !m_code_src.IsReadOnly ? System.Windows.Clipboard.ContainsText() : false;
							break;
						case "mi_select_all":
							mi.IsEnabled = !(m_code_src.SelectionLength == m_code_src.Text.Length);
							break;
						case "mi_reserved_string":
							mi.IsEnabled = !m_code_src.IsReadOnly;
							break;
						default:
							break;
					}
				}
			}
		}

		private void m_window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			var main_window = sender as MainWindow;

			// The question is asked only when ResultButton is Cancel or None and some file is
			// dirty. Cancel keeps the window open and resets ResultButton to None; Yes sets it to
			// OK and No to Cancel, which Closed reads to decide whether to save.
			if (main_window.ResultButton == MessageBoxResult.Cancel || main_window.ResultButton == MessageBoxResult.None)
			{
				if (this.IsAnyFileDirty)
				{
					var ms_res = MessageCenter.ShowQuestion("Save changes before closing?", MessageBoxButton.YesNoCancel);
					if (ms_res == MessageBoxResult.Cancel)
					{
						e.Cancel = true;
						main_window.ResultButton = MessageBoxResult.None;
						return;
					}
					if (ms_res == MessageBoxResult.Yes)
					{
						main_window.ResultButton = MessageBoxResult.OK;
					}
					else
					{
						main_window.ResultButton = MessageBoxResult.Cancel;
					}
				}
			}
		}
		
		private void m_window_Closed(object sender, EventArgs e)
		{
			if (m_after_cleanup)
			{
				return;
			}
			try
			{
				var dlg = sender as MainWindow;
				// Templates are saved only when closing ended with OK. SaveTemplateFile shows its
				// own errors, so the settings below are still stored when a file fails to save.
				if (dlg.ResultButton == MessageBoxResult.OK)
				{
					this.SaveDirtyTemplates();
				}

				AppSettings.SaveDialogSetting("Patterns", this.Patterns);
				AppSettings.SaveDialogSetting("Branch Node", this.BranchNode);
				// "Root Node" holds the snippet language and "SnippetType" holds the filter index,
				// each stored as an integer.
				AppSettings.SaveDialogSetting("Root Node", (int)this.SnippetLanguage);
				AppSettings.SaveDialogSetting("SnippetScope", (int)this.SnippetScope);
				AppSettings.SaveDialogSetting("SnippetType", this.FilterIndex);
				AppSettings.SaveDialogSetting("ShowColumnIndicator", this.ShowColumnRuler);
				AppSettings.SaveDialogSetting("ShowUnprintableChars", this.ShowUnprintables);
				AppSettings.SaveDialogSetting("ShowLineNumbers", this.ShowLineNumbers);
				AppSettings.SaveDialogSetting("WordWrap", this.WordWrap);
				AppSettings.SaveDialogSetting("HighlightColor", this.HighlightColor);

				Cleanup();
			}
			catch (Exception ex)
			{
				MessageCenter.ShowException(ex);
			}
		}

		/// <summary>
		/// The name and the filter are appended in the same order, so index i of the type combo
		/// matches m_filters[i] as long as items are added only through this method.
		/// </summary>
		internal void AddFilter(SnippetFilter filter)
		{
			m_type_cb.Items.Add(filter.Name);
			m_filters.Add(filter);
		}

	}
}
