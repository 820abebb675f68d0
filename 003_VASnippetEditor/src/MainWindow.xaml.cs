/*
 * Hosts the snippet editor window, either on its own or owned by a native parent window whose
 * handle comes from the load parameters. Window_Loaded sets up the editor font, registers keyboard
 * shortcuts with a KBCommandManager, and hands the list, combo boxes, text fields, buttons and
 * code editor to a SnippetsManager that does the editing. The last scope, language, filter and
 * selection are read from stored settings and may be overridden by the load parameters; the window
 * then either seeds a new snippet from supplied text or restores the previous view. Window
 * placement is restored in the constructor and saved on Closing. Closed detaches what loading and
 * rendering attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VaWPFTheming;

namespace VASnippetEditor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, WindowHelp.IHelpWindow
	{
		///////////////////////////////////////////////////////////////////////////

		SnippetsManager snippMan;
		/// <summary>
		/// Created only when load parameters exist, to set the native owner; released in
		/// MainWindow_Closed.
		/// </summary>
		System.Windows.Interop.WindowInteropHelper hwnd_helper;
		KBCommandManager kbMan;

		/// <summary>
		/// Last known window position, refreshed in Window_Loaded and on every LocationChanged.
		/// </summary>
		double m_last_top, m_last_left;

		///////////////////////////////////////////////////////////////////////////

		internal EditorParams LoadParams { get; private set; }

		///////////////////////////////////////////////////////////////////////////

		public MainWindow() : this(null)
		{
		}

		/// <summary>
		/// A null load_params, as passed by the parameterless constructor, means standalone mode:
		/// no native owner and its own taskbar button.
		/// </summary>
		internal MainWindow(EditorParams load_params)
		{
			InitializeComponent();

			LoadParams = load_params;

			if (LoadParams != null)
			{
				// The handle in mParentWnd becomes the Win32 owner, so the dialog stays above the
				// host window and is minimized with it.
				hwnd_helper = new System.Windows.Interop.WindowInteropHelper(this);
				hwnd_helper.Owner = new IntPtr(LoadParams.mParentWnd);
			}
			else
			{
				ShowInTaskbar = true;
			}

			Closing += (MainWindow_Closing);
			Closed += (MainWindow_Closed);

			// The key and value names must match the ones MainWindow_Closing saves to, or
			// placement would not round-trip.
			AppSettings.LoadWindowPlacement(this, @"Software\Whole Tomato\Visual Assist X", "VATE\\Autotext Dialog", "WindowPlacement");
		}

		/// <summary>
		/// Undoes, piece by piece, the setup from the constructor, Window_Loaded and
		/// Window_ContentRendered, and drops the manager references.
		/// </summary>
		void MainWindow_Closed(object sender, EventArgs e)
		{
			kbMan = null;
			snippMan = null;

			System.Windows.Data.BindingOperations.ClearAllBindings(this);
			this.CommandBindings.Clear();

			// Turns off the auto-select that Window_Loaded turned on for these same four text
			// boxes.
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_title, false);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_shortcut, false);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_special_shortcut, false);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_description, false);

			hwnd_helper = null;

			Closing -= (MainWindow_Closing);
			Closed -= (MainWindow_Closed);

			btn_Cancel.Click -= (OK_Cancel_Click);
			btn_OK.Click -= (OK_Cancel_Click);

			// Removes the watermark and red adorners added in Window_ContentRendered; watermark
			// adorners get Cleanup before removal.
			var adorns = combo_pattern_decor.AdornerLayer.GetAdorners(combo_pattern_decor.Child);
			if (adorns != null && adorns.Length > 0)
			{
				foreach (var adorn in adorns)
				{
					var watermark = adorn as WatermarkAdorner;
					if (watermark != null)
						watermark.Cleanup();

					combo_pattern_decor.AdornerLayer.Remove(adorn);
				}
			}

			// The shared parent is cleared only if it still points at this window, so a window
			// that took it over keeps it.
			if (MessageCenter.Parent == this)
				MessageCenter.Parent = null;
		}

		void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			AppSettings.SaveWindowPlacement(this, @"Software\Whole Tomato\Visual Assist X", "VATE\\Autotext Dialog", "WindowPlacement");
		}

		///////////////////////////////////////////////////////////////////////////

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Messages shown through MessageCenter are parented to this window while it is open.
			MessageCenter.Parent = this;

			Window w = sender as Window;
			m_last_left = w.Left;
			m_last_top = w.Top;

			if (w != null)
			{
				WindowHelp.SetWindowHelpCaption(w);
			}

			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_title, true);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_shortcut, true);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_special_shortcut, true);
			WindowHelp.MakeTextBoxAutoselectOnFocus(txt_description, true);

			// Font setting

			string font_face = "Consolas";
			// Load parameters override the Consolas 10 default only with a non-empty face or a
			// positive size; a size of 0 keeps 10.
			int font_size = 10;

			if (LoadParams != null)
			{
				if (!string.IsNullOrEmpty(LoadParams.mFontFace))
					font_face = LoadParams.mFontFace;

				if (LoadParams.mFontSize > 0)
					font_size = LoadParams.mFontSize;
			}

			var font_conv = new System.Windows.Media.FontFamilyConverter();
			// If the converter yields no FontFamily, the editor keeps its existing font.
			var font_fam = font_conv.ConvertFromString(font_face) as System.Windows.Media.FontFamily;

			if (font_fam != null)
				textEditor.FontFamily = font_fam;

			textEditor.Focusable = false; // this is a cute way of disabling the built in mouse handler
			textEditor.TextArea.Focusable = true;

			var pt_conv = new FontSizeConverter();
			// The size is parsed as points: "10pt" becomes 10 × 96 / 72 ≈ 13.33 device-independent
			// units.
			textEditor.FontSize = (double)pt_conv.ConvertFromString(string.Format("{0}pt", font_size));

			// KBCommandManager setup

			kbMan = new KBCommandManager(this);

			// The first argument groups related shortcuts; Alt+W appears twice, once in the "txt"
			// group for txt_special_shortcut and once in the "filter" group for chb_whole_word.
			kbMan.AddFocus("cb", cb_scope, "Alt+P");
			kbMan.AddFocus("cb", cb_language, "Alt+L");
			kbMan.AddFocus("cb", cb_type, "Alt+Y");

			kbMan.AddFocus("txt", txt_title, "Alt+T");
			kbMan.AddFocus("txt", txt_shortcut, "Alt+S");
			kbMan.AddFocus("txt", txt_special_shortcut, "Alt+W");
			kbMan.AddFocus("txt", txt_description, "Alt+D");

			kbMan.AddClick("tools", btn_UserInput, null, "Ctrl+P");

			kbMan.AddClick("te", chb_line_nums, null, "Ctrl+Shift+L");
			kbMan.AddClick("te", chb_column_indicator, null, "Ctrl+Shift+C");
			kbMan.AddClick("te", chb_unprintables, null, "Ctrl+Shift+U");
			kbMan.AddClick("te", chb_word_wrap, null, "Ctrl+Shift+W");

			kbMan.AddClick("dlg", btn_OK, null, "Alt+O");

			kbMan.AddClick("filter", chb_match_case, null, "Alt+C");
			kbMan.AddClick("filter", chb_whole_word, null, "Alt+W");
			kbMan.AddClick("filter", chb_use_regex, null, "Alt+E");

			// Snippet Setup

			bool restrict_to_primary_languages = false;

			if (LoadParams != null)
				restrict_to_primary_languages = (LoadParams.mRestrictToPrimaryLangs != 0);

			// A nonzero mRestrictToPrimaryLangs restricts the manager to primary languages; in
			// standalone mode it stays false.
			snippMan = new SnippetsManager(restrict_to_primary_languages);
			snippMan.Attach(this, kbMan, snippetsList, cb_scope, cb_language, cb_type,
				btn_new, btn_cut, btn_copy, btn_paste, btn_delete, btn_insert_rs, btn_move_up, btn_move_down, btn_sort, 

				txt_title, txt_shortcut, txt_special_shortcut, txt_description, btn_UserInput, 
				textEditor, btn_code_undo, btn_code_redo, 

				chb_line_nums, chb_column_indicator, chb_unprintables, chb_word_wrap);

			// Filters are indexed in the order added; GetFilterIndex<SF_Refactoring> below relies
			// on them being registered before it runs.
			snippMan.AddFilter(new SF_AllByTitle());
			snippMan.AddFilter(new SF_AllByShortcut());
			snippMan.AddFilter(new SF_WithSelected());
			snippMan.AddFilter(new SF_WithClipboard());
			snippMan.AddFilter(new SF_WithTitleOnly());
			snippMan.AddFilter(new SF_SuggestionsForType());
			snippMan.AddFilter(new SF_Refactoring());
			snippMan.AddFilter(new SF_Required());
			snippMan.AddFilter(new SF_Searching());
			snippMan.AddFilter(new SF_Query());

			kbMan.AddFunc("tools", () =>
			{
				try
				{
					var cxt_menu = this.snippMan.CreateRSContextMenu();
					cxt_menu.PlacementTarget = this.textEditor.TextArea.TextView;
					cxt_menu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
					var pt = this.textEditor.TextArea.TextView.GetVisualPosition(textEditor.TextArea.Caret.Position, ICSharpCode.AvalonEdit.Rendering.VisualYPosition.TextBottom);
					cxt_menu.HorizontalOffset = pt.X;
					cxt_menu.VerticalOffset = pt.Y;
					cxt_menu.IsOpen = true;

					var first_item = cxt_menu.Items[0] as System.Windows.Controls.MenuItem;

					if (first_item != null)
						first_item.Focus();

					return true;
				}
				catch
				{
				}

				return false;
			}, () =>
			{
				return this.btn_insert_rs.IsEnabled;
			}
			, "Ctrl+I");

			kbMan.AddFunc("tools", () =>
			{
				try
				{
					var cxt_menu = this.snippMan.CreateRSContextMenu();
					cxt_menu.PlacementTarget = this.textEditor.TextArea.TextView;
					cxt_menu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
					var pt = this.textEditor.TextArea.TextView.GetVisualPosition(textEditor.TextArea.Caret.Position, ICSharpCode.AvalonEdit.Rendering.VisualYPosition.TextBottom);
					cxt_menu.HorizontalOffset = pt.X;
					cxt_menu.VerticalOffset = pt.Y;

					// Unlike Ctrl+I, this first checks whether the caret lies in a placeholder; if
					// the placeholder starts somewhere other than the caret, the whole span is
					// selected before the menu opens.
					var ph_span = new AvalonEditHandler.StartAndLength();
					var cp = this.textEditor.TextArea.Caret.Position;
					var ph = AvalonEditHandler.PlaceholderFromPosition(textEditor, cp, true, true, ph_span);

					if (!string.IsNullOrEmpty(ph))
					{
						var pos = textEditor.Document.GetLocation(ph_span.Start);
						if (pos != cp.Location)
						{
							textEditor.Select(ph_span.Start, ph_span.Length);
						}
					}

					cxt_menu.IsOpen = true;

					var first_item = cxt_menu.Items[0] as System.Windows.Controls.MenuItem;

					if (first_item != null)
						first_item.Focus();

					return true;
				}
				catch
				{
				}

				return false;
			}, () =>
			{
				return this.btn_insert_rs.IsEnabled;
			}
			, "Ctrl+Shift+I");

			kbMan.AddFunc("tools", () =>
			{
				// Widens the column by 10, capped at the smaller of MaxWidth and max(20, grid
				// width − 20); with a 300-wide grid and width 275, the cap is 280, so the width
				// becomes 280.
				var dim = System.Math.Min(vsplit_col.MaxWidth, System.Math.Max(20, vsplit_grid.ActualWidth - 20));
				vsplit_col.Width = new GridLength(System.Math.Min(dim, vsplit_col.Width.Value + 10), vsplit_col.Width.GridUnitType);

				return true;
			}, () => { return true; }, "Alt+Ctrl+Right");

			kbMan.AddFunc("tools", () =>
			{
				// Narrows the column by 10, floored at max(MinWidth, 20); width 25 with MinWidth 0
				// becomes 20.
				var dim = System.Math.Max(vsplit_col.MinWidth, 20);
				vsplit_col.Width = new GridLength(System.Math.Max(dim, vsplit_col.Width.Value - 10), vsplit_col.Width.GridUnitType);

				return true;
			}, () => { return true; }, "Alt+Ctrl+Left");

			kbMan.AddFunc("tools", () =>
			{
				// Same growth rule as the column, applied to the row height against the grid's
				// actual height.
				var dim = System.Math.Min(hsplit_row.MaxHeight, System.Math.Max(20, hsplit_grid.ActualHeight - 20));
				hsplit_row.Height = new GridLength(System.Math.Min(dim, hsplit_row.Height.Value + 10), hsplit_row.Height.GridUnitType);

				return true;
			}, () => { return true; }, "Alt+Ctrl+Down");

			kbMan.AddFunc("tools", () =>
			{
				// Same shrink rule as the column, applied to the row height with a floor of at
				// least 20.
				var dim = System.Math.Max(hsplit_row.MinHeight, 20);
				hsplit_row.Height = new GridLength(System.Math.Max(dim, hsplit_row.Height.Value - 10), hsplit_row.Height.GridUnitType);

				return true;
			}, () => { return true; }, "Alt+Ctrl+Up");

			snippMan.UserSortingEnabled = false;

			// where unicode setting is read, from registry.

			snippMan.AllowUnicode = AppSettings.GetDialogSetting<bool>("Unicode", false);

			// Private snippets always load, from mAutotextFileDirectory or from null in standalone
			// mode; shared ones load only when a shared directory is given.
			snippMan.LoadSnippets(LoadParams != null ? LoadParams.mAutotextFileDirectory : null, "Private");

			bool has_shared = false;

			if (LoadParams != null && !string.IsNullOrEmpty(LoadParams.mSharedAutotextFileDirectory))
			{
				snippMan.LoadSnippets(LoadParams.mSharedAutotextFileDirectory, "Shared");
				has_shared = true;
			}

			// From registry

			int last_filter_on_type = AppSettings.GetDialogSetting<int>("SnippetType", -1);
			// Stored settings from the last session, with defaults for a first run: no type filter
			// (-1), Private scope, C++ and the first entry.
			Snippet.Scope last_scope = AppSettings.GetDialogSetting<Snippet.Scope>("SnippetScope", Snippet.Scope.Private);

			Snippet.Language last_lang = AppSettings.GetDialogSetting<Snippet.Language>("Root Node", Snippet.Language.Cpp);
			int last_snippet_selection = AppSettings.GetDialogSetting<int>("Branch Node", 0);

			// Now from config

			string new_snippet_text = null;

			if (LoadParams != null)
			{
				// A selection index from the caller wins over the stored one and, when shared
				// snippets were loaded, switches the scope to Shared.
				if (LoadParams.mSnippetSelectionIndex >= 0)
				{
					last_snippet_selection = LoadParams.mSnippetSelectionIndex;

					if (has_shared)
						last_scope = Snippet.Scope.Shared;
				}

				if (LoadParams.mRootSnippetLanguage >= 0)
				{
					last_lang = (Snippet.Language)LoadParams.mRootSnippetLanguage;
				}

				// A caller asking for the refactor filter gets SF_Refactoring's index in place of
				// the stored type filter.
				if (LoadParams.mSnippetFilter == (int)VA_SnippetFilter.Refactor)
				{
					// Refactoring

					last_filter_on_type = snippMan.GetFilterIndex<SF_Refactoring>();
				}

				new_snippet_text = LoadParams.mNewSnippetText;
			}

			// Language.End is treated as no language and replaced by the first available language,
			// if any.
			if (last_lang == Snippet.Language.End)
			{
				var langs = snippMan.GetAvailableLanguages();

				if (langs != null && langs.Length > 0)
					last_lang = langs[0];
			}

			if (!string.IsNullOrEmpty(new_snippet_text))
			{
				// New text from the caller creates a Private snippet in the chosen language, and
				// the stored scope, filter and selection are not applied.
				var new_s = snippMan.AddNewSnippet(Snippet.Scope.Private, last_lang, -1);

				if (new_s != null)
				{
					new_s.Code = new_snippet_text;
					new_s.SetShortcutByCode();
					// When no shortcut can be derived from the code, the snippet gets the default
					// title.
					if (string.IsNullOrWhiteSpace(new_s.FullShortcut))
					{
						new_s.Title = Snippet.DefaultTitle;
					}

					new_s.IsNew = true;
					// Clearing the undo stack keeps the seeded text from being undone back to an
					// empty snippet.
					new_s.CodeDocument.UndoStack.ClearAll();
					snippMan.Current = new_s; // no dirty flag, don't want to save it as part of OK operation if nothing was modified
				}
			}
			else
			{
				snippMan.SetScopeLanguageFilter(last_scope, last_lang, last_filter_on_type, true);

				// A negative selection leaves BranchNode as SetScopeLanguageFilter left it.
				if (last_snippet_selection >= 0)
					snippMan.BranchNode = last_snippet_selection;
			}

			// Warnings are switched on only after all loading and selection setup is done.
			snippMan.ApplyRegistrySettings();
			snippMan.WarningsEnabled = true;

			// Bindings see the manager only after it is fully loaded and configured.
			this.DataContext = snippMan;
		}

		void Window_LocationChanged(object sender, EventArgs e)
		{
			Window w = sender as Window;
			m_last_left = w.Left;
			m_last_top = w.Top;
		}

		///////////////////////////////////////////////////////////////////////////

		internal MessageBoxResult ResultButton { get; set; }
		internal bool IsManualClose { get; set; }

		/// <summary>
		/// Cancel only records the result in this handler; only OK closes the window here.
		/// </summary>
		private void OK_Cancel_Click(object sender, RoutedEventArgs e)
		{
			if (sender == btn_Cancel)
			{
				ResultButton = MessageBoxResult.Cancel;
			}
			else
			{
				ResultButton = MessageBoxResult.OK;
				Close();
			}
		}

		///////////////////////////////////////////////////////////////////////////

		public bool ShowHelp()
		{
			// Opens the help page through the shell and always reports the request as handled.
			System.Diagnostics.Process.Start("http://www.telvovan.com/support/tooltip.asp?option=VASnippetsEdit2");
			return true;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// this is a late time to call because it uses the dispatcher to do its work on top of any other pending activity
			// so should happen after what's up there right now.

			if (snippMan != null)
			{
				snippMan.EnsureVisibleSelection(true);
				snippMan.FocusCurrent();
			}

			// Adds a watermark and a red adorner to the search box's child; both are removed again
			// in MainWindow_Closed.
			var dec = combo_pattern_decor;
			if (dec.Child != null && dec.AdornerLayer != null)
			{
				var adorner_layer = dec.AdornerLayer;
				var ctrl = dec.Child;

				var label = new System.Windows.Controls.TextBlock();
				label.Text = "enter search string";
				label.FontSize = 12;
				label.Margin = new Thickness(3, 0, 0, 3);
				label.VerticalAlignment = VerticalAlignment.Center;
				label.HorizontalAlignment = HorizontalAlignment.Left;

				var watermark = new WatermarkAdorner(ctrl, label);
				watermark.ShowWithoutFocus = true; // in a case like a combobox where we consume keyboard events as keyboard shortcuts, this needs to be specified.
				adorner_layer.Add(watermark);

				var red = new RedAdorner(dec.Child, false);
				adorner_layer.Add(red);
			}
		}
	}
}
