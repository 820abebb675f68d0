/*
 * Previews the user-input placeholders of the current snippet and keeps the user-input button's
 * enabled state, which also decides whether the preview can run. The preview pulls user
 * placeholders out of the snippet code and merges them by name. It then fills a modal window with
 * those arguments, the title and the code. Code-editor menu handlers either act on the editor
 * directly or click a toolbar button. Once cleanup has happened, the enable setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Automation;

using Microsoft.VisualBasic;
using System.Windows.Markup;
using VaWPFTheming;



namespace VASnippetEditor {
	/// <summary>
	/// Helper class for the MainWindow class to handle the snippets list, including
	/// the context menus.
	/// </summary>
	partial class SnippetsManager : INotifyPropertyChanged {
		void CMD_UserInputPreview_Execute() {
			if (Current == null) {
				MessageBox.Show("No VA snippet selected.");
				return;
			}
			// Find user input placeholders.
			List<Placeholder> userInputPhs = new List<Placeholder>();
			// Only placeholders flagged as user keywords are collected; the callback returns false
			// for each one.
			Placeholder.FindDollarEnclosed(Current.Code, 0, ph => { if (ph.isUserKW) userInputPhs.Add(ph); return false; }, false);
			// Remove duplicates.
			Dictionary<string, string> userInput = new Dictionary<string, string>();
			foreach (Placeholder ph in userInputPhs) {
				// Index+1 and Length-2 strip the enclosing delimiters. For example, "$name=abc$"
				// gives "name=abc", which splits into name "name" and value "abc"; "$name$" gives
				// an empty value.
				string content = Current.Code.Substring(ph.Index + 1, ph.Length - 2);
				int equalPos = content.IndexOf('=');
				string name = equalPos < 0 ? content : content.Substring(0, equalPos);
				// The first occurrence of a name wins, so later defaults for the same name are
				// ignored.
				if (!userInput.ContainsKey(name)) {
					string value = equalPos < 0 ? string.Empty : content.Substring(equalPos + 1);
					userInput.Add(name, value);
				}
			}
			if (userInput.Count == 0) {
				MessageBox.Show("No user input in VA snippet.");
				return;
			}

			UserInputWindow w = new UserInputWindow();
			w.SetSnippetTitle(Current.Title);
			// Arguments are added only while the window accepts more, so extra names are dropped.
			foreach (var pair in userInput) { if (w.CanAddArgument) w.AddArgument(pair.Key, pair.Value); }
			w.SetSnippetCode(Current.Code, SnippetLanguage);
			w.Owner = m_window;
			w.ShowDialog();
			WindowHelp.RemoveAllEventHandlers(w, true, null);
			w.Owner = null;
		}

		/// <summary>
		/// Preview availability follows the button state, which SetButtons and UpdateBtnEnables
		/// set.
		/// </summary>
		bool CMD_UserInputPreview_CanExecute() { return m_btn_user_input.IsEnabled; }

		static void CleanupSnippet(Snippet s) { s.OnCleanup(); }

		void ReapplySearching() { ApplySearching(false, null, null); }

		void UpdateBtnEnables(bool enable) {
			if (m_after_cleanup)
				return;
			if (m_btn_user_input != null)
				m_btn_user_input.IsEnabled = enable;
		}

		#region Formatting text

		/// <summary>
		/// Prefixes each match with a space, e.g. a match "B" becomes " B".
		/// </summary>
		static string PrefixBoundaryLettersWithSpaceReplacer(Match m) { return " " + m.Value; }

		#endregion

		#region Buttons and code editor menu handlers

		void SetButtons(bool enable) {
			if (m_after_cleanup)
				return;
			if (m_btn_user_input == null)
				return;
			m_btn_user_input.IsEnabled = enable;
		}

		/// <summary>
		/// These act on the code editor itself, not on the snippet list.
		/// </summary>
		void undo_Click(object sender, RoutedEventArgs e) { m_code_src.Undo(); }

		void redo_Click(object sender, RoutedEventArgs e) { m_code_src.Redo(); }

		void cut_Click(object sender, RoutedEventArgs e) { m_code_src.Cut(); }

		void copy_Click(object sender, RoutedEventArgs e) { m_code_src.Copy(); }

		void paste_Click(object sender, RoutedEventArgs e) { m_code_src.Paste(); }

		void delete_Click(object sender, RoutedEventArgs e) { m_code_src.SelectedText = string.Empty; }

		void selectAll_Click(object sender, RoutedEventArgs e) { m_code_src.SelectAll(); }
		
		/// <summary>
		/// These route through the toolbar buttons, so the toolbar's click handling and its
		/// can-execute checks apply.
		/// </summary>
		void code_new_Click(object sender, RoutedEventArgs e) { WindowHelp.ClickButton(m_btn_new); }

		void code_cut_Click(object sender, RoutedEventArgs e) { WindowHelp.ClickButton(m_btn_cut); }

		void code_copy_Click(object sender, RoutedEventArgs e) { WindowHelp.ClickButton(m_btn_copy); }

		void code_paste_Click(object sender, RoutedEventArgs e) { WindowHelp.ClickButton(m_btn_paste); }

		void code_delete_Click(object sender, RoutedEventArgs e) { WindowHelp.ClickButton(m_btn_delete); }

		void code_userdefined_Click(object sender, RoutedEventArgs e)	{ WindowHelp.ClickButton(m_btn_user_input); }

		#endregion
	}
}
