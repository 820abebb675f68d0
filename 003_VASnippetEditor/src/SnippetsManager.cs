/*
 * Manages the snippets loaded from template files and connects them to the editor window's lists,
 * toolbar, text boxes and search controls. ParseTemplateFile reads one file into Snippet objects
 * and stores them in m_snippet_files, keyed first by the scope's position in the scope combo box
 * and then by language. ForEachSnippet walks every stored snippet. Cleanup uses it first, then
 * unhooks handlers and drops references. Cleanup sets m_after_cleanup, and from then on
 * ForEachSnippet and the search-pattern handlers return at once. The pattern handlers show a
 * tooltip when the pattern text is too wide for its box and schedule searching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using System.Reflection;
using VaWPFTheming;


namespace VASnippetEditor
{
	// Snippets manager
	internal partial class SnippetsManager : INotifyPropertyChanged
	{
		/// <summary>
		/// Set once by Cleanup and never reset; handlers and ForEachSnippet check it so that late
		/// events do nothing once the window and controls have been released.
		/// </summary>
		private bool m_after_cleanup;
		private Snippet m_current;
		private uint m_current_sort_version;
		private OptionSwitch m_apply_sorting_switch;
		private uint m_ignore_scroll_into_view;
		private IInputElement m_prev_focus;
		private IInputElement m_curr_focus;
		private MainWindow m_window;
		private KBCommandManager m_kb_man;
		private ClipboardMonitor m_cb_monitor;
		private ListBox m_list;
		private SnippetFilter m_active_snippet_filter;
		private Snippet.Language m_active_snippet_language;
		private List<SnippetFilter> m_filters;
		private PropertyInfo m_txtComp_Text;
		private Button m_btn_new;
		private Button m_btn_cut;
		private Button m_btn_copy;
		private Button m_btn_paste;
		private Button m_btn_delete;
		private Button m_btn_insert_keyword;
		private Button m_btn_move_up;
		private Button m_btn_move_down;
		private Button m_btn_sort;
		private TextBox m_title_src;
		private TextBox m_shortcut_src;
		private TextBox m_special_shortcut_src;
		private TextBox m_description_src;
		private ComboBox m_scope_cb;
		private ComboBox m_language_cb;
		private ComboBox m_type_cb;
		internal TextEditor m_code_src;
		private TextDocument m_code_default_doc;
		private CheckBox m_line_nums;
		private CheckBox m_column_indicator;
		private CheckBox m_unprintables;
		private CheckBox m_word_wrap;
		/// <summary>
		/// The list index is the scope's index in m_scope_cb.Items, and each dictionary holds one
		/// TPLFileInfo per language for that scope; ParseTemplateFile pads the list with empty
		/// dictionaries so every combo index has a slot.
		/// </summary>
		private List<Dictionary<Snippet.Language, TPLFileInfo>> m_snippet_files;
		private SnippetBindingList m_list_items;
		private ListBoxDragDrop m_drag_drop;
		private Button m_btn_code_undo;
		private Button m_btn_code_redo;
		private Button m_btn_user_input;
		private AvalonEditHandler m_editor_handler;
		private DelayedInvoke m_pattern_invoke;
		private DelayedInvoke m_apply_to_UI_invoke;

		// Internal members
		private ArgsComparer applySearchingArgs = new ArgsComparer();

		// Constructors
		internal SnippetsManager(bool restrict_to_primary_langs = true)
		{
			// Caches the reflected Text property of TextComposition; Cleanup sets it back to null.
			m_txtComp_Text = typeof(TextComposition).GetProperty("Text");

			m_precedence_enabled = true;
			m_restrict_to_primary_langs = restrict_to_primary_langs;

			m_filters = new List<SnippetFilter>();

			SNIPPET_LIST = new Snippet(this, "C++", "SNIPPET_LIST");

			m_apply_sorting_switch = new OptionSwitch();
			// The Unlock handler subscribed here is removed again in Cleanup before the switch is
			// cleaned up.
			m_apply_sorting_switch.Unlock += m_apply_sorting_switch_Unlock;
			m_code_default_doc = new TextDocument();
			m_ignore_scroll_into_view = 0;
			m_snippet_files = new List<Dictionary<Snippet.Language, TPLFileInfo>>();
			m_list_items = new SnippetBindingList();

			m_after_cleanup = false;
			m_setting_scope_lang_type = true;
		}

		// Iterates over snippets and performs a given action
		private void ForEachSnippet(Action<Snippet> action)
		{
			// Returns without doing anything after Cleanup, when action is null, or when the file
			// table is already gone; null dictionaries, file infos and snippets are skipped rather
			// than passed to the action.
			if (m_after_cleanup) { return; }

			if (action != null && m_snippet_files != null)
			{
				foreach (var lang in m_snippet_files)
				{
					if (lang == null) { continue; }
					foreach (var info in lang.Values)
					{
						if (info == null) { continue; }
						foreach (var snippet in info.Snippets)
						{
							if (snippet == null) { continue; }
							action(snippet);
						}
					}
				}
			}
		}

		// Performs cleanup
		private void Cleanup()
		{
			// Must run before m_after_cleanup is set, because ForEachSnippet returns early once
			// that flag is true and the snippets would not be cleaned up.
			ForEachSnippet(CleanupSnippet);

			m_after_cleanup = true;

			if (m_filters != null)
			{
				m_filters.Clear(); m_filters = null;
			}

			if (m_window != null)
			{
				if (m_window.message_expander != null)
				{
					// The message header and each message item are passed to Undo_ElementCleanup
					// before the list is emptied, so the items can still be reached while they are
					// cleaned.
					Undo_ElementCleanup(m_window.message_expander.Header as UIElement);
				}
				if (m_window.message_list != null)
				{
					foreach (var item in m_window.message_list.Items)
					{
						Undo_ElementCleanup(item as UIElement);
					}
					m_window.message_list.Items.Clear();
				}
				
				m_window.Closed -= m_window_Closed;
				m_window.Closing -= m_window_Closing;
				m_window.PreviewGotKeyboardFocus -= KeyboardFocusChanged;

				m_window.snippets_grid.PreviewKeyDown -= snippets_grid_PreviewKeyDown;

				// filter controls
				m_window.btn_filter.Click -= btn_filter_Click;
				m_window.txt_filter.PreviewKeyDown -= txt_filter_PreviewKeyDown;
				m_window.cb_pattern.PreviewKeyDown -= search_filter_pattern_PreviewKeyDown;
				m_window.cb_pattern.SelectionChanged -= search_filter_SelectionChanged;
				m_window.cb_pattern.LostKeyboardFocus -= search_filter_LostKeyboardFocus;
				m_window.cb_target.SelectionChanged -= search_filter_SelectionChanged;
				m_window.cb_colors.SelectionChanged -= search_filter_SelectionChanged;
				m_window.chb_match_case.Checked -= search_filter_RoutedEvents;
				m_window.chb_match_case.Unchecked -= search_filter_RoutedEvents;
				m_window.chb_whole_word.Checked -= search_filter_RoutedEvents;
				m_window.chb_whole_word.Unchecked -= search_filter_RoutedEvents;
				m_window.chb_use_regex.Checked -= search_filter_RoutedEvents;
				m_window.chb_use_regex.Unchecked -= search_filter_RoutedEvents;
				m_window.btn_regex_builder.Click -= btn_regex_builder_Click;

				// The pattern combo's editable TextBox is found in the control's visual children,
				// because the TextChanged and SizeChanged handlers were attached to that inner box
				// rather than to the combo itself.
				TextBox editbox = WindowHelp.GetChildOfType<TextBox>(m_window.cb_pattern);
				if (editbox != null)
				{
					editbox.TextChanged -= cb_pattern_edit_TextChanged;
					editbox.SizeChanged -= cb_pattern_edit_SizeChanged;
				}

				// The pattern handlers dereference m_window, so after this point they depend on
				// the m_after_cleanup check to avoid a null reference.
				m_window = null;
			}

			if (m_pattern_invoke != null)
			{
				m_pattern_invoke.Cleanup(); m_pattern_invoke = null;
			}
			if (m_apply_to_UI_invoke != null)
			{
				m_apply_to_UI_invoke.Cleanup(); m_apply_to_UI_invoke = null;
			}

			if (m_list != null)
			{
				m_list.SelectionChanged -= m_list_SelectionChanged;
				m_list.PreviewMouseDown -= m_list_PreviewMouseDown;
				m_list.PreviewKeyDown -= m_list_PreviewKeyDown;
				m_list.PreviewTextInput -= m_list_PreviewTextInput;
				m_list.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;

				m_list.ContextMenu = null; m_list = null;
			}
		
			if (m_code_src != null)
			{
				m_code_src.TextChanged -= m_code_src_TextChanged;
				m_code_src.ContextMenuOpening -= m_code_src_ContextMenuOpening;
				m_code_src.PreviewMouseDoubleClick -= m_code_src_PreviewMouseDoubleClick;
				m_code_src.PreviewMouseDown -= m_code_src_PreviewMouseDown;
				m_code_src.ContextMenu = null; 
				
				m_code_src = null;
			}

			if (m_btn_code_undo != null) { m_btn_code_undo.Click -= ToolbarButton_Click; m_btn_code_undo = null; }
			if (m_btn_code_redo != null) { m_btn_code_redo.Click -= ToolbarButton_Click; m_btn_code_redo = null; }

			if (m_line_nums != null) { m_line_nums.Checked -= CheckBox_CheckedChanged; m_line_nums.Unchecked -= CheckBox_CheckedChanged; m_line_nums = null; }
			if (m_column_indicator != null) { m_column_indicator.Checked -= CheckBox_CheckedChanged; m_column_indicator.Unchecked -= CheckBox_CheckedChanged; m_column_indicator = null; }
			if (m_unprintables != null) { m_unprintables.Checked -= CheckBox_CheckedChanged; m_unprintables.Unchecked -= CheckBox_CheckedChanged; m_unprintables = null; }
			if (m_word_wrap != null) { m_word_wrap.Checked -= CheckBox_CheckedChanged; m_word_wrap.Unchecked -= CheckBox_CheckedChanged; m_word_wrap = null; }
		
			if (m_btn_user_input != null) { m_btn_user_input.Click -= btn_user_input_Click; m_btn_user_input = null; }

			if (m_scope_cb != null) { m_scope_cb.SelectionChanged -= ComboBox_SelectionChanged; m_scope_cb = null; }
			if (m_language_cb != null) { m_language_cb.SelectionChanged -= ComboBox_SelectionChanged; m_language_cb = null; }
			if (m_type_cb != null) { m_type_cb.SelectionChanged -= ComboBox_SelectionChanged; m_type_cb = null; }

			if (m_btn_new != null) { m_btn_new.Click -= ToolbarButton_Click; m_btn_new = null; }
			if (m_btn_cut != null) { m_btn_cut.Click -= ToolbarButton_Click; m_btn_cut = null; }
			if (m_btn_copy != null) { m_btn_copy.Click -= ToolbarButton_Click; m_btn_copy = null; }
			if (m_btn_paste != null) { m_btn_paste.Click -= ToolbarButton_Click; m_btn_paste = null; }
			if (m_btn_delete != null) { m_btn_delete.Click -= ToolbarButton_Click; m_btn_delete = null; }
			if (m_btn_insert_keyword != null) { m_btn_insert_keyword.Click -= ToolbarButton_Click; m_btn_insert_keyword = null; }
			if (m_btn_move_up != null) { m_btn_move_up.Click -= ToolbarButton_Click; m_btn_move_up = null; }
			if (m_btn_move_down != null) { m_btn_move_down.Click -= ToolbarButton_Click; m_btn_move_down = null; }
			if (m_btn_sort != null) { m_btn_sort.Click -= ToolbarButton_Click; m_btn_sort = null; }

			if (m_title_src != null)
			{
				m_title_src.TextChanged -= this.title_src_TextChanged;
				m_title_src.PreviewTextInput -= this.title_src_PreviewTextInput;
				m_title_src = null;
			}
			if (m_shortcut_src != null)
			{
				m_shortcut_src.TextChanged -= this.shortcut_src_TextChanged;
				m_shortcut_src.PreviewTextInput -= this.shortcut_src_PreviewTextInput;
				m_shortcut_src = null;
			}
			if (m_special_shortcut_src != null)
			{
				m_special_shortcut_src.TextChanged -= this.special_shortcut_src_TextChanged;
				m_special_shortcut_src.PreviewTextInput -= this.special_shortcut_src_PreviewTextInput;
				m_special_shortcut_src = null;
			}
			if (m_description_src != null)
			{
				m_description_src.TextChanged -= this.description_src_TextChanged;
				m_description_src = null;
			}

			if (m_cb_monitor != null)
			{
				// The monitor is detached before its event handler is removed, and then the
				// reference is dropped.
				m_cb_monitor.Detach();
				m_cb_monitor.ClipboardContentChanged -= ClipboardContentChanged; m_cb_monitor = null;
			}

			if (m_apply_sorting_switch != null)
			{
				m_apply_sorting_switch.Unlock -= m_apply_sorting_switch_Unlock;
				m_apply_sorting_switch.Cleanup(); m_apply_sorting_switch = null;
			}

			Attached = false;

			m_current = null;
			m_clipboard_snippets = null;
			m_prev_focus = m_curr_focus = null;
			m_kb_man = null;

			m_active_snippet_filter = null;
			m_txtComp_Text = null;
			m_code_default_doc = null;

			if (m_snippet_files != null)
			{
				m_snippet_files.Clear(); m_snippet_files = null;
			}

			if (m_drag_drop != null)
			{
				m_drag_drop.Cleanup(); m_drag_drop = null;
			}

			if (m_editor_handler != null)
			{
				m_editor_handler.Cleanup(); m_editor_handler = null;
			}

			// Unregister all events
			PropertyChanged = null;

			// Each command is cleaned up and then nulled, so running this block a second time
			// skips all of them.
			if (m_cmd_Copy != null) { m_cmd_Copy.Cleanup(); m_cmd_Copy = null; }
			if (m_cmd_Cut != null) { m_cmd_Cut.Cleanup(); m_cmd_Cut = null; }
			if (m_cmd_Delete != null) { m_cmd_Delete.Cleanup(); m_cmd_Delete = null; }
			if (m_cmd_MoveDown != null) { m_cmd_MoveDown.Cleanup(); m_cmd_MoveDown = null; }
			if (m_cmd_MoveUp != null) { m_cmd_MoveUp.Cleanup(); m_cmd_MoveUp = null; }
			if (m_cmd_New != null) { m_cmd_New.Cleanup(); m_cmd_New = null; }
			if (m_cmd_Paste != null) { m_cmd_Paste.Cleanup(); m_cmd_Paste = null; }
			if (m_cmd_Sort != null) { m_cmd_Sort.Cleanup(); m_cmd_Sort = null; }

			if (m_cmd_TE_InsertKeyword != null) { m_cmd_TE_InsertKeyword.Cleanup(); m_cmd_TE_InsertKeyword = null; }
			if (m_cmd_TE_Redo != null) { m_cmd_TE_Redo.Cleanup(); m_cmd_TE_Redo = null; }
			if (m_cmd_TE_Undo != null) { m_cmd_TE_Undo.Cleanup(); m_cmd_TE_Undo = null; }

			if (m_cmd_UserInputPreview != null) { m_cmd_UserInputPreview.Cleanup(); m_cmd_UserInputPreview = null; }
		}

		/// <summary>
		/// Raised through OnPropertyChanged; Cleanup clears the whole invocation list.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		private void cb_pattern_edit_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (m_after_cleanup) { return; }
			// Passing null event args re-runs only the tooltip width check on resize, because the
			// watermark update and the search are guarded by e != null.
			cb_pattern_edit_TextChanged(sender, null);
		}

		private void cb_pattern_edit_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (m_after_cleanup) { return; }

			var editbox = sender as TextBox;
			// Measures the current pattern text with the edit box's own font so that its width can
			// be compared with the space the box actually has.
			var typeface = new Typeface(editbox.FontFamily, editbox.FontStyle, editbox.FontWeight, editbox.FontStretch);
			var ft = new FormattedText(editbox.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, editbox.FontSize, Brushes.Black);
			// A tooltip with the full text appears only when the measured width is wider than the
			// box; otherwise any earlier tooltip is removed.
			if (ft.Width > editbox.ActualWidth)
			{
				ToolTip tooltip = new ToolTip
				{
					Content = editbox.Text,
					PlacementTarget = editbox,
					Placement = System.Windows.Controls.Primitives.PlacementMode.Relative
				};
				m_window.cb_pattern.ToolTip = tooltip;

				if (m_window.cb_pattern.IsKeyboardFocused)
				{
					// While the combo has keyboard focus the tooltip is shown for 5000 ms; without
					// focus Int32.MaxValue keeps it up for as long as the pointer stays.
					ToolTipService.SetShowDuration(m_window.cb_pattern, 5000);
				}
				else
				{
					ToolTipService.SetShowDuration(m_window.cb_pattern, Int32.MaxValue);
				}
			}
			else
			{
				m_window.cb_pattern.ToolTip = null;
			}

			if (e != null)
			{
				// The remaining steps run only for real text changes: the event is marked handled,
				// the first watermark adorner refreshes its visibility, and a search is started.
				e.Handled = true;

				Adorner[] adorners = m_window.combo_pattern_decor.GetChildAdorners();
				if (adorners != null && adorners.Length > 0)
				{
					foreach (Adorner adorner in adorners)
					{
						if (adorner is WatermarkAdorner)
						{
							(adorner as WatermarkAdorner).update_visibility();
							break;
						}
					}
				}

				// A pattern picked from the list searches at once and clears the flag; typed text
				// is debounced at 1.2 times the key-repeat delay in integer math, so a delay of
				// 500 would give 600, and each keystroke restarts the wait.
				if (m_pattern_selected)
				{
					m_pattern_selected = false;
					ApplySearching(true, null, null);
				}
				else
				{
					m_pattern_invoke.BeginAction(DelayedInvoke.KeyRepeatDelay * 12 / 10,
													() => ApplySearching(true, null, null));
				}
			}
		}

		protected void OnPropertyChanged(string name)
		{
			// Does nothing when there are no subscribers, which is always the case after Cleanup.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private bool m_restrict_to_primary_langs;
		private bool m_precedence_enabled;
		/// <summary>
		/// Cleared in the finally block of ParseTemplateFile, so it is false again after every
		/// parse attempt, including early returns and failures.
		/// </summary>
		private bool m_parsing;
		private bool m_setting_scope_lang_type;
		/// <summary>
		/// When set, the next pattern text change runs the search at once instead of waiting out
		/// the debounce delay.
		/// </summary>
		private bool m_pattern_selected;

		private SnippetList m_clipboard_snippets;
		private Snippet SNIPPET_LIST;

		private RelayCommand m_cmd_MoveUp;
		private RelayCommand m_cmd_MoveDown;
		private RelayCommand m_cmd_Sort;
		private RelayCommand m_cmd_Delete;
		private RelayCommand m_cmd_Cut;
		private RelayCommand m_cmd_Copy;
		private RelayCommand m_cmd_Paste;
		private RelayCommand m_cmd_New;

		private RelayCommand m_cmd_TE_InsertKeyword;
		private RelayCommand m_cmd_TE_Undo;
		private RelayCommand m_cmd_TE_Redo;

		private RelayCommand m_cmd_UserInputPreview;

		private void ParseTemplateFile(string sTemplateFile, string scope)
		{
			try
			{
			// These early returns happen inside the try, so the finally block still updates scope
			// visibility and clears m_parsing even when the file is missing or its language is not
			// recognized.
			if (!File.Exists(sTemplateFile)) { return; }

			var name = Snippet.FileNameToLanguageName(sTemplateFile);
			if (name == null) { return; }
			var language = Snippet.LanguageByName(name);
			if (language == Snippet.Language.End) { return; }

			// An unknown scope is added to the combo box, and the index returned by Add becomes
			// its slot. For example, with an empty combo, "User" is added at 0 and one empty
			// dictionary is appended so that m_snippet_files[0] exists.
			var index = m_scope_cb.Items.IndexOf(scope);
			if (index == -1) { index = m_scope_cb.Items.Add(scope); }

			while (index + 1 > m_snippet_files.Count)
				m_snippet_files.Add(new Dictionary<Snippet.Language, TPLFileInfo>());

			TPLFileInfo fileData;
			// An existing TPLFileInfo for this scope and language is reused, so snippets from a
			// second parse are added to the same list and FileName is overwritten.
			if (!m_snippet_files[index].TryGetValue(language, out fileData))
			{
				fileData = new TPLFileInfo();
				m_snippet_files[index][language] = fileData;
			}

			fileData.FileName = sTemplateFile;

			var fp = new FileIOPermission(FileIOPermissionAccess.Write, sTemplateFile);
			var permission_set = new PermissionSet(PermissionState.None);
			permission_set.AddPermission(fp);

			// A file marked read-only is never writable; otherwise it is writable only if a write
			// FileIOPermission for this path is a subset of the current AppDomain's permission
			// set.
			fileData.IsWritable = ((File.GetAttributes(sTemplateFile) & FileAttributes.ReadOnly) != 0
																	? false
																	: permission_set.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet));

			string entry = "";
			StringBuilder code_data = new StringBuilder();
			int skip_lines = -1;
			bool readme_section = false;
			StringBuilder text_data = new StringBuilder();
			string title = "";
			string shortcut = "";
			int branch = 0;
			string code = "";

			try
			{
				// The reader starts from the system default encoding but detects a byte order
				// mark; CurrentEncoding is read after ReadToEnd so it holds the detected encoding.
				// Line endings are reduced to \n so that splitting only has to look for '\n'.
				using (StreamReader sr = new StreamReader(File.OpenRead(sTemplateFile), Encoding.Default, true))
				{
					code = sr.ReadToEnd().Replace("\r\n", "\n");
					fileData.Encoding = sr.CurrentEncoding;
				}
			}
			catch (Exception exc2)
			{
				MessageCenter.ShowException(exc2);
				// A read failure is reported and no snippets are added; this return is still
				// inside the outer try, so the finally block runs.
				return;
			}

			string template_line = "";
			string code_start = "";
			bool past_first_colon = false;
			bool one_char = false;

			try
			{
				SnippetList snippets = fileData.Snippets;
				int pos = 0;
				while (pos < code.Length)
				{
					int index_of_newline = code.IndexOf('\n', pos);
					if (-1 == index_of_newline)
					{
						template_line = code.Substring(pos);
						pos = code.Length;
					}
					else
					{
						template_line = code.Substring(pos, index_of_newline - pos);
						pos = index_of_newline + 1;
					}

					// Blank lines are kept as CRLF in whichever buffer is active, the readme text
					// or the code.
					if (template_line.Length == 0)
					{
						if (readme_section)
							text_data.Append("\r\n");
						else
							code_data.Append("\r\n");
						continue;
					}

					// The line after a caretPosChar header is consumed only for its first
					// character, which is then removed from the code of every snippet built later
					// in this file, because code_start is never reset.
					if (one_char)
					{
						one_char = false;
						code_start = template_line[0].ToString();
						continue;
					}

					int colon_index = template_line.IndexOf(':');
					// Only the first colon line of an entry is read as a header; after it, lines
					// containing colons are treated as body text until a form feed resets
					// past_first_colon.
					if (colon_index >= 0 && !past_first_colon)
					{
						past_first_colon = true;
						if (colon_index == 0)
							continue;

						string property_name = template_line.Substring(0, colon_index);
						if (property_name == "readme")
						{
							entry = "";
							skip_lines = 0;
							readme_section = true;
							continue;
						}
						else if (property_name == "caretPosChar")
						{
							one_char = true;
							entry = "";
							skip_lines = 0;
							continue;
						}
						else if (property_name == "a")
						{
							// Autotext
							string[] property = template_line.Split(':');
							title = property[1].Trim();
							shortcut = property[2].Trim();
							entry = shortcut;
							skip_lines = 0;
						}
					}
					else
					{
						int form_feed_index = template_line.IndexOf('\x0C');
						// A form feed ends the entry: any text before it is appended without a
						// trailing CRLF, and clearing past_first_colon lets the block below build
						// the snippet.
						if (form_feed_index > 0)
						{
							// Form feed
							past_first_colon = false;

							string s = template_line.Substring(0, form_feed_index);

							if (readme_section)
							{
								readme_section = false;
								text_data.Append(s);
							}
							else
							{
								code_data.Append(s);
							}
						}
						else if (form_feed_index == 0)
						{
							// Form feed first in line
							past_first_colon = false;

							if (readme_section)
								readme_section = false;
						}
						else if (readme_section)
						{
							// These fixed banner lines in a readme section are dropped; any other
							// readme line is added to the description text and clears the code
							// buffer.
							if (template_line == "Autotext and Code Templates for Visual Assist X" ||
								template_line == "Code Templates follow. All entry names contain a space." ||
								template_line == "AutoText follows. None of the entry names contain a space.")
							{
								entry = "";
								code_data.Length = 0;
								continue;
							}

							text_data.Append(template_line);
							text_data.Append("\r\n");

							entry = "";
							code_data.Length = 0;
						}
						else
						{
							code_data.Append(template_line);
							code_data.Append("\r\n");
						}
					}

					// Lines outside an entry reach here with skip_lines still -1, so they are
					// discarded. skip_lines is 0 only after a recognised header, and then a
					// snippet is built unless entry, title and code are all empty.
					if (!past_first_colon)
					{
						// An empty entry skips building, and skip_lines keeps its value, so text
						// gathered from a readme section stays in text_data and becomes the
						// Description of the next snippet that is built.
						if (entry == "" && title == "" && code_data.Length == 0)
							continue;

						if (skip_lines == 0)
						{
							Snippet snip = new Snippet(this, name);
							snip.FullTitle = title.Trim();
							// LoadBranchId numbers the snippets of one file in load order,
							// starting at 0.
							snip.LoadBranchId = branch;
							branch++;
							snip.FullShortcut = shortcut;
							if (code_start.Length > 0)
								code_data.Replace(code_start, "");
							snip.Code = code_data.ToString();
							snip.Description = text_data.ToString();
							// The loaded values are recorded as the original state, and the undo
							// stack is cleared so that setting the code during loading cannot be
							// undone.
							snip.SaveOriginalState();

							snip.CodeDocument.UndoStack.ClearAll();

							snippets.Add(snip);
							text_data.Length = 0;
							readme_section = false;
						}
						else
							skip_lines = -1;

						// The per-entry buffers are reset after every entry, whether a snippet was
						// built or not, so one entry's title, shortcut or code never leaks into
						// the next.
						title = "";
						shortcut = "";
						entry = "";
						code_data.Length = 0;
					}
				}
			}
			catch (Exception exc3)
			{
				// A parsing error is reported, and snippets added before it stay in the list.
				MessageCenter.ShowException(exc3);
			}

			}
			catch (Exception exc)
			{
				MessageCenter.ShowException(exc);
			}
			finally
			{
				// The scope combo and its label are shown only when more than one scope slot
				// exists, so a single scope stays hidden.
				m_scope_cb.Visibility = (m_snippet_files == null || m_snippet_files.Count <= 1)
															? Visibility.Collapsed : Visibility.Visible;
				m_window.lbl_scope.Visibility = m_scope_cb.Visibility;

				m_parsing = false;
			}
		}
	}
}
