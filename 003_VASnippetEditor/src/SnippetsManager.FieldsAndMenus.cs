/*
 * Backs the snippet editor window's filter and editing controls. The pattern combo box is saved as
 * newline-joined text, and the highlight colour combo is saved either as an index or as a colour
 * string. The language list is filled from m_snippet_files for the current scope. Selection-change
 * and text-change handlers turn UI edits into property-change notifications, ApplyCurrentSettings
 * calls and updates to Current. The shortcut, special-shortcut and title boxes have characters
 * they refuse at keystroke time and strip again afterwards. The two context-menu builders insert
 * regex fragments into the pattern box or drive the code editor. Each of the UI event handlers
 * does nothing once m_after_cleanup is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Text;
using System.ComponentModel;
using System.Xml.XPath;
using VaWPFTheming;

namespace VASnippetEditor
{
    partial class SnippetsManager : INotifyPropertyChanged
    {
        #region Internal values and accessors for snippet filter
        // Snippet filter //////////////////////////////////////////////////////////
        //
        internal string Patterns
        {
            // Joins the pattern combo items into one string with a line break between entries and
            // none at the end. Plain strings are used as they are, ComboBoxItem entries contribute
            // their Content, and anything else goes through Convert.ToString. Items "a", "" and
            // "b" give "a", newline, "b". The result is empty when there is no window or no items.
            get
            {
                StringBuilder sb = new StringBuilder();
                if ((m_window != null) && (m_window.cb_pattern.Items.Count > 0))
                {
                    string line; 
                    foreach(object val in m_window.cb_pattern.Items)
                    {
                        line = null;
                        if (val is string)
                        {
                            line = val as string;
                        } 
                        else if (val is ComboBoxItem)
                        {
                            line = Convert.ToString((val as ComboBoxItem).Content);
                        }
                        else
                        {
                            line = Convert.ToString(val);
                        }
                        if (!String.IsNullOrEmpty(line))
                        {
                            // A separator is appended before every entry except the first, so
                            // empty items never produce blank lines.
                            if (sb.Length == 0)
                                sb.Append(line);
                            else
                                sb.AppendLine().Append(line);
                        }
                    }
                }
                return sb.ToString();
            }
            // Rebuilds the pattern list from text, one item per non-empty line. It adds plain
            // strings, which the getter reads back unchanged. An empty or null value just leaves
            // the list cleared.
            set
            {
                if (m_window != null)
                {
                    m_window.cb_pattern.Items.Clear();
                    if (!String.IsNullOrEmpty(value))
                    {
                        using (StringReader sr = new StringReader(value))
                        {
                            // Reading stops once 20 items are in the list, so later lines of a
                            // longer value are dropped.
                            for (string line = sr.ReadLine(); 
                                (line != null) && (m_window.cb_pattern.Items.Count < 20); 
                                line = sr.ReadLine())
                            {
                                if (!String.IsNullOrEmpty(line))
                                {
                                    m_window.cb_pattern.Items.Add(line);
                                }
                            }
                        }
                    }
                }
            }
        }
        //
        // Highlight Color
        private string HighlightColor
        {
            // Returns "0" when nothing is selected. A selected Custom entry with a brush returns
            // the brush's text form, which the setter can parse back as a colour. Otherwise the
            // selected position is returned as a number.
            get
            {
                NamedBrush nb = m_window.cb_colors.SelectedItem as NamedBrush;
                if (nb == null)
                {
                    return "0";
                }
                else if(((nb.Name == "Custom") && (nb.Brush != null)))
                {
                    return nb.Brush.ToString();
                }
                else
                {
                    // a saved index counts no Custom entry: on reload there is none
                    int custom = (((NamedBrush)m_window.cb_colors.Items[0]).Name == "Custom") ? 1 : 0;
                    // With a Custom entry at 0 and the next item selected, this gives 1 - 1 = "0".
                    // Math.Max keeps the result at 0 when position 0 is selected while it is the
                    // Custom entry but it has no brush.
                    return Math.Max(0, m_window.cb_colors.SelectedIndex - custom).ToString();
                }
            }
            // The value is read first as an integer index. If that fails, it is read as a colour
            // through ColorConverter. A string that is neither is swallowed by the empty catch and
            // ends up selecting position 0, as does an empty or whitespace value.
            set
            {
                Object color_or_index = null;
                if (!String.IsNullOrWhiteSpace(value))
                {
                    int index;
                    if (Int32.TryParse(value, out index))
                    {
                        color_or_index = index;
                    }
                    else
                    {
                        try
                        {
                            color_or_index = (Color)ColorConverter.ConvertFromString(value);
                        }
                        catch
                        {
                        }
                    }
                }
                // A colour puts a Custom entry at position 0. An existing one gets the new brush
                // instead of a second entry, so there is never more than one Custom item there.
                if ((color_or_index != null) && (color_or_index is Color))
                {
                    Color color = (Color)color_or_index;
                    if (m_window.cb_colors.Items.Count > 0)
                    {
                        NamedBrush nb = m_window.cb_colors.Items[0] as NamedBrush;
                        if ((nb != null) && (nb.Name == "Custom"))
                            nb.Brush = new SolidColorBrush(color);
                        else
                            m_window.cb_colors.Items.Insert(0, new NamedBrush()
                            {
                                Name = "Custom",
                                Brush = new SolidColorBrush(color)
                            });
                    }
                    else
                        m_window.cb_colors.Items.Add(new NamedBrush()
                            {
                                Name = "Custom",
                                Brush = new SolidColorBrush(color)
                            });
                }
                // The standard list is built only while the combo holds at most one item, that is,
                // nothing or just Custom. Later calls reuse the existing list and only change
                // Custom and the selection.
                if (m_window.cb_colors.Items.Count <= 1)
                {
                    m_window.cb_colors.Items.Add(new NamedBrush()
                    {
                        Name = "Default",
                        Brush = new SolidColorBrush(Color.FromArgb(0xFF, 0xE0, 0xFF, 0xFF))
                    });
                    m_window.cb_colors.Items.Add(new NamedBrush()
                    {
                        Name = "None",
                        Brush = null
                    });

                    // Every public static property of Brushes is read through reflection, and only
                    // solid brushes are considered.
                    Type brushes_type = typeof(System.Windows.Media.Brushes);

                    System.Reflection.PropertyInfo[] props = brushes_type.GetProperties();
                    System.Text.RegularExpressions.Regex camelCase
                        = new Regex("[A-Z]");
                    ColorConverter cc = new ColorConverter();

                    // The R + G + B sum can reach 765. Only brushes summing to between 381 and 720
                    // are kept, and they also need full green or blue. For example (0x00, 0xFF,
                    // 0xFF) sums to 510 with G = 255 and is kept, while (0xFF, 0x00, 0x00) sums to
                    // 255 and is skipped.
                    int lightness_min = 381;
                    int lightness_max = 720;

                    string highlight_color;
                    foreach (System.Reflection.PropertyInfo pi in props)
                    {
                        SolidColorBrush scb = pi.GetValue(null, null) as SolidColorBrush;
                        if (scb != null)
                        {
                            int lightness = scb.Color.R + scb.Color.G + scb.Color.B;
                            if ((lightness_min <= lightness) && (lightness <= lightness_max))
                            {
                                if ((scb.Color.G == 255) || (scb.Color.B == 255))
                                {
                                    // A space is put before every capital letter and the leading
                                    // one is trimmed, so a property named "LightGreen" is listed
                                    // as "Light Green".
                                    highlight_color = camelCase.Replace(pi.Name, (Match m) => { return " " + m.Value; }).Trim();
                                    m_window.cb_colors.Items.Add(new NamedBrush()
                                    {
                                        Name = highlight_color,
                                        Brush = pi.GetValue(null, null) as Brush
                                    });
                                }
                            }
                        }
                    }
                }
                // An index is applied only if it falls inside the finished list. Anything else,
                // including a colour value, selects position 0, which is Custom when a colour was
                // just set.
                if ((color_or_index is int) && ((int)color_or_index >= 0) 
                    && ((int)color_or_index < m_window.cb_colors.Items.Count))
                    m_window.cb_colors.SelectedIndex = (int)color_or_index;
                else
                    m_window.cb_colors.SelectedIndex = 0;
            }
        }
        /////////////////////////////////////////////////////////////////////////////

        // Snippet language ////////////////////////////////////////////////////////
        internal Snippet.Language[] GetAvailableLanguages()
        {
            // m_snippet_files is indexed by the scope's integer value, and each entry is keyed by
            // language. Returns the languages available in the current scope in that collection's
            // key order, or null when the scope is out of range or has none.
            int scope = (int)SnippetScope;
            if ((scope < m_snippet_files.Count) && (m_snippet_files[scope].Count > 0))
            {
                Snippet.Language[] langs = new Snippet.Language[m_snippet_files[scope].Count];
                m_snippet_files[scope].Keys.CopyTo(langs, 0);
                return langs;
            }
            return null;
        }
        /// <summary>
        /// The getter maps the selected combo text back to a language and gives Cpp when no
        /// language combo exists. The setter first fills an empty combo from the current scope,
        /// adding " (read-only)" to languages whose file cannot be written. It then selects the
        /// first item that maps to the requested language. If none matches, the selection is left
        /// as it was.
        /// </summary>
        internal Snippet.Language SnippetLanguage
        {
            get
            {
                if (m_language_cb != null)
                    return Snippet.LanguageByName(m_language_cb.SelectedItem);
                return Snippet.Language.Cpp;
            }
            set
            {
                if (m_language_cb != null)
                {
                    if (m_language_cb.Items.Count == 0)
                    {
                        foreach (Snippet.Language lang in m_snippet_files[(int)SnippetScope].Keys)
                        {
                            if (m_snippet_files[(int)SnippetScope][lang].IsWritable)
                                m_language_cb.Items.Add(Snippet.GetLanguageName(lang));
                            else
                                m_language_cb.Items.Add(Snippet.GetLanguageName(lang) + " (read-only)");
                        }
                    }
                    foreach (object lang in m_language_cb.Items)
                    {
                        if (value == Snippet.LanguageByName(lang))
                        {
                            // The item is reassigned only when it differs, so selecting the
                            // language that is already chosen changes nothing.
                            if (m_language_cb.SelectedItem != lang)
                                m_language_cb.SelectedItem = lang;
                            break;
                        }
                    }
                }
            }
        }
        /////////////////////////////////////////////////////////////////////////////
        #endregion Internal values and accessors for 'this.SnippetFilter'

        #region Snippet Methods
        //
        internal bool IsAutoSortingEnabled
        {
            // Auto sorting is simply the opposite of PrecedenceEnabled.
            get
            {
                return !PrecedenceEnabled;
            }
        }
        /////////////////////////////////////////////////////////////////////////////
        #endregion Snippet

        #region Event Handlers
        // Event Handlers //////////////////////////////////////////////////////////
        //
        private void ComboBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // These checks stop the handler from running during teardown and before the window has
            // finished initialising, when the combos are still being filled.
            if (m_after_cleanup)
                return;
            if (m_window == null)
                return;
            if (!m_window.IsInitialized)
                return;
            if (sender == m_language_cb)
            {
                OnPropertyChanged("SnippetLanguage");
            }
            else if (sender == m_scope_cb)
            {
                // On a scope change the language list is emptied and the previous language is set
                // again. The SnippetLanguage setter then refills the list from the new scope and
                // reselects that language if the scope has it. While m_setting_scope_lang_type is
                // set, the caller sets the language itself, so this step and the
                // ApplyCurrentSettings call below are skipped.
                Snippet.Language last_lang = SnippetLanguage;
                m_language_cb.Items.Clear();
                if (!m_setting_scope_lang_type)
                    SnippetLanguage = last_lang;

                // The active filter is dropped because it belongs to the previous scope.
                m_active_snippet_filter = null;
                OnPropertyChanged("SnippetScope");
            }
            else if (sender == m_type_cb)
            {
                OnPropertyChanged("SnippetFilter");
            }
            if (!m_setting_scope_lang_type)
                ApplyCurrentSettings(false);
        }

        //
        // Code textbox
        private void m_code_src_TextChanged(object sender, EventArgs e)
        {
            if (m_after_cleanup)
                return;
            // The user-input button starts disabled. The asynchronous check re-enables it through
            // the window dispatcher only if the current snippet reports user input.
            m_btn_user_input.IsEnabled = false;
            if (Current != null)
            {
                Current.IsUserInputAsync(this.m_window.Dispatcher, (user_input) => { if (user_input)m_btn_user_input.IsEnabled = true; });
            }
            // Undo and redo are enabled only while the code editor holds focus and has something
            // to undo or redo.
            m_btn_code_redo.IsEnabled = m_code_src.CanRedo && ContainsFocus(m_code_src);
            m_btn_code_undo.IsEnabled = m_code_src.CanUndo && ContainsFocus(m_code_src);
            m_special_shortcut_src.IsReadOnly = IsReadOnlyFile
                || (Current == null) || !Current.CanEditShortcut || Current.IsWithSelected;
            // Search highlighting applies only when the active filter is a search and a real
            // snippet, not SNIPPET_LIST, is shown. A search that does not target code clears the
            // highlights instead.
            if ((this.SnippetFilter is SF_Searching) && (Current != null)
                && (Current != SNIPPET_LIST))
            {
                SF_Searching sf_searching = this.SnippetFilter as SF_Searching;
                if ((sf_searching != null)
                    && !sf_searching.IsTargetInUse(SF_Searching.Target.Code))
                {
                    m_editor_handler.UpdateHLRanges(null, null);
                    return;
                }
                NamedBrush nb = m_window.cb_colors.SelectedItem as NamedBrush;
                // The highlight brush comes from the colour combo and is null when nothing is
                // selected or the "None" entry is chosen.
                Brush hl_color = (nb == null) ? null : nb.Brush;

                m_editor_handler.UpdateHLRanges(sf_searching, hl_color);
            }
        }
        /// <summary>
        /// Copies the description text straight into the current snippet on every change.
        /// </summary>
        private void description_src_TextChanged(object sender, EventArgs e)
        {
            if (m_after_cleanup)
                return;

            if (Current != null)
                Current.Description = (sender as TextBox).Text;
        }

        /// <summary>
        /// Removes forbidden text according to which box is passed. The shortcut box loses leading
        /// digits, whitespace runs and colons. The special shortcut box loses whitespace and
        /// colons, and the title box loses colons only. Any other box returns false and leaves the
        /// text and caret untouched.
        /// </summary>
        private bool CheckTextBoxText(ref string tb_text, ref int caret_pos, TextBox tb)
        {
            string regex = null;
            if (tb == m_shortcut_src)
                regex = @"^\d+|\s+|[:]+";
            else if (tb == m_special_shortcut_src)
                regex = @"\s+|[:]+";
            else if (tb == m_title_src)
                regex = @"[:]+";
            else
                return false;
            int new_caret = caret_pos;
            int count = 0;
            if (regex != null)
            {
                MatchCollection matches = Regex.Matches(tb_text, regex);
                // Matches are removed from last to first so the indexes of earlier matches stay
                // valid. The caret moves left by the part of each match that lies before it. For
                // example, "a b:c" with the caret at 5 loses ":" (caret 4) and then " " (caret 3),
                // giving "abc" with the caret at 3.
                for (int i = matches.Count - 1; i >= 0; --i)
                {
                    Match match = matches[i];
                    if (match.Index < new_caret)
                    {
                        int start = match.Index;
                        int end = Math.Min(new_caret, match.Index + match.Length);
                        new_caret -= (end - start);
                    }
                    ++count;
                    tb_text = tb_text.Remove(match.Index, match.Length);
                }
            }
            // The caret is clamped to the new text length, and the method returns true only if
            // something was removed.
            if (new_caret < 0)
                new_caret = 0;
            else if (new_caret > tb_text.Length)
                new_caret = tb_text.Length;
            caret_pos = new_caret;
            return (count > 0);
        }

        //
        // shortcut_src
        private void shortcut_src_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks a typed colon, and a digit typed at the very start, before it reaches the
            // shortcut box, and blinks the box red. Whitespace is not blocked here; the
            // TextChanged handler strips it.
            if (m_after_cleanup)
                return;

            TextBox tb = sender as TextBox;
            if ((tb == null) || tb.IsReadOnly)
                return;
            if (String.IsNullOrEmpty(e.Text))
                return;

            if ((e.Text == ":")
                || ((tb.SelectionStart == 0) && Char.IsDigit(e.Text[0])))
            {
                RedAdorner.BlinkElement(tb, 200, 1);
                e.Handled = true;
            }
        }
        private void shortcut_src_TextChanged(object sender, EventArgs e)
        {
            if (m_after_cleanup)
                return;

            if (Current != null)
            {
                TextBox tb = sender as TextBox;
                string tb_text = tb.Text;
                int caret_pos = tb.SelectionStart;

                // The cleaned text is written back with this handler detached so the assignment
                // does not re-enter it. The finally block reattaches it even if setting the text
                // or caret throws. A new delegate for the same method and instance counts as
                // equal, so the removal takes effect.
                if (CheckTextBoxText(ref tb_text, ref caret_pos, tb))
                {
                    RedAdorner.BlinkElement(tb, 200, 1);
                    try
                    {
                        tb.TextChanged -= new TextChangedEventHandler(shortcut_src_TextChanged);
                        if (tb.Text.CompareTo(tb_text) != 0)
                            tb.Text = tb_text;
                        tb.SelectionStart = caret_pos;
                    }
                    finally
                    {
                        tb.TextChanged += new TextChangedEventHandler(shortcut_src_TextChanged);
                    }
                }
                // The box's final text, cleaned or not, becomes the snippet's shortcut.
                if (Current != null)
                    Current.Shortcut = tb.Text;
            }
        }
        // SpecialShortcut
        private void special_shortcut_src_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only a colon is refused at keystroke time for the special shortcut.
            if (m_after_cleanup)
                return;

            TextBox tb = sender as TextBox;
            if ((tb == null) || tb.IsReadOnly)
                return;
            if (e.Text == ":")
            {
                RedAdorner.BlinkElement(tb, 200, 1);
                e.Handled = true;
            }
        }
        /// <summary>
        /// The special shortcut holds a single character. When the cleaned text is longer, the
        /// character just before the caret, that is the one just typed, is kept, or the first one
        /// when the caret is at 0. For example, "a" plus a typed "b" gives "ab" with the caret at
        /// 2, and 'b' is kept. The caret is then placed after that character.
        /// </summary>
        private void special_shortcut_src_TextChanged(object sender, EventArgs e)
        {
            if (m_after_cleanup)
                return;

            if (Current != null)
            {
                TextBox tb = sender as TextBox;
                string tb_text = tb.Text;
                int caret_pos = tb.SelectionStart;
                bool text_changed = CheckTextBoxText(ref tb_text, ref caret_pos, tb);
                if (text_changed || (tb_text.Length > 1))
                {
                    if (text_changed)
                    {
                        RedAdorner.BlinkElement(tb, 200, 1);
                    }
                    if (tb_text.Length > 1)
                    {
                        if (caret_pos == 0)
                        {
                            tb_text = new String(tb_text[0], 1);
                        }
                        else
                        {
                            tb_text = new String(tb_text[caret_pos - 1], 1);
                        }
                    }
                    try
                    {
                        // The same detach-and-reattach pattern as the shortcut box stops the
                        // write-back from re-running this handler.
                        tb.TextChanged -= new TextChangedEventHandler(special_shortcut_src_TextChanged);
                        if (tb.Text.CompareTo(tb_text) != 0)
                            tb.Text = tb_text;
                        tb.SelectionStart = 1;
                    }
                    finally
                    {
                        tb.TextChanged += new TextChangedEventHandler(special_shortcut_src_TextChanged);
                    }
                    
                }
                if (Current != null)
                    Current.SpecialShortcut = tb.Text;
            }
        }
        // 
        // title_src
        private void title_src_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The title box refuses only colons as they are typed.
            if (m_after_cleanup)
                return;

            TextBox tb = sender as TextBox;
            if ((tb == null) || tb.IsReadOnly)
                return;  

            if (e.Text == ":")
            {
                RedAdorner.BlinkElement(tb, 200, 1);
                e.Handled = true;
            }
        }
        private void title_src_TextChanged(object sender, EventArgs e)
        {
            if (m_after_cleanup)
                return;

            if (Current != null)
            {
                // The title box is an HLTextBox that is passed to CheckTextBoxText as a TextBox,
                // where it matches m_title_src and so has colons removed.
                HLTextBox tb = sender as HLTextBox;
                string tb_text = tb.Text;
                int caret_pos = tb.SelectionStart;
                if (CheckTextBoxText(ref tb_text, ref caret_pos, tb))
                {
                    RedAdorner.BlinkElement(tb, 200, 1);
                    try
                    {
                        tb.TextChanged -= new TextChangedEventHandler(title_src_TextChanged);
                        if (tb.Text.CompareTo(tb_text) != 0)
                            tb.Text = tb_text;
                        tb.SelectionStart = caret_pos;
                    }
                    finally
                    {
                        tb.TextChanged += new TextChangedEventHandler(title_src_TextChanged);
                    }
                }
                if (Current != null)
                    Current.Title = tb.Text;
            }
        }

        /// <summary>
        /// Asks Snippet.FindFilter for the filter in m_filters that best fits the current snippet.
        /// A negative result means no match and leaves FilterIndex as it was.
        /// </summary>
        private void  SetBestSnippetFilter()
        {
            int best_filter = Snippet.FindFilter(m_filters, Current, false);
            if (best_filter >= 0)
                this.FilterIndex = best_filter;
        }
        /////////////////////////////////////////////////////////////////////////////
        #endregion Event Handlers

        #region Regex Builder
        ////
        //// Regex builder/////////////////////////////////////////////////////////
        private ContextMenu CreateRegexBuilder()
        {
            // Each row is a regex fragment with a caption. An empty pattern becomes a separator,
            // and a type of "#" would become a bold, non-clickable heading.
            var column_data = new[] {
                new {pattern = @".",                    description="Any character one time",          type="" },
                new {pattern= @".*",                    description="Any character zero or more times",type="" },
                new {pattern= @".+",                    description="Any character one or more times",type="" },
                new {pattern = @"[abc]",                description="Any single character in the set 'abc'",type="" },
                new {pattern = @"[^abc]",               description="Any single character not in the set 'abc'",type="" },
                new {pattern = @"[a-f]",                description="Any character in the range a to f",type="" },
                new {pattern = @"\w",                   description="Any word character",type="" },
                new {pattern = @"\d",                   description="Any decimal digit",type="" },
                new {pattern = @"[ \t]",                description="Space or tab",type="" },
                new {pattern = @"",                     description="",type="" },
                new {pattern = @"\b",                   description="Beginning or end of word",type="" },
                new {pattern = @"^",                    description="Beginning of line",type="" },
                new {pattern = @"(?=\r?$)",             description="End of line",type="" },
                new {pattern = @"\A",                   description="Beginning of text",type="" },
                new {pattern = @"\Z",                   description="End of text",type="" },
                new {pattern = @"",                     description="",type="" },
                new {pattern = @"//.*?$|(?s:/\*.*?\*/)",description="Comments",type="" },
                new {pattern = @"%[^=]+%",              description="Environment variable",type="" },
                new {pattern = @"[ \t]+(?=\r?$)",       description="Trailing whitespace",type="" },
                new {pattern = "\".+?\"|'.+?'",         description="Quoted string",type="" },
                new {pattern = @"^\t* +",               description="Spaces used to indent",type="" },
                new {pattern = @"\A\Z",                 description="Zero length text",type="" },
                new {pattern = @"",                     description="",type="" },
                new {pattern = "(?i:delete|restore)",   description="Automatically restored VA Snippets",type="Description" },
                new {pattern = @"\$clipboard\$",        description="VA Snippets with $clipboard$",type="Code" },
            };

            // Calculate width of pattern column
            double width = 0;
            // Each pattern is measured at the menu's font size of 12. The widest one, plus 20,
            // sets a fixed first column so the descriptions line up.
            foreach (var column_datum in column_data)
            {
                var text = new TextBlock() { Text = column_datum.pattern, FontSize = 12 };
                text.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                if (text.DesiredSize.Width > width)
                    width = text.DesiredSize.Width;
            }
            ContextMenu result = new ContextMenu() { FontSize = 12 };
            // The editable text box inside the pattern combo is looked up once. If it is not
            // found, the menu items do nothing when clicked.
            TextBox tbox = WindowHelp.GetChildOfType<TextBox>(m_window.cb_pattern);
            foreach (var column_datum in column_data)
            {
                RoutedEventHandler menu_item_pressed = null;
                if (column_datum.pattern.Length == 0)
                {
                    result.Items.Add(new Separator());
                }
                else if (column_datum.type == "#")  // Heading
                {
                    result.Items.Add(
                        new MenuItem()
                        {
                            Height = Double.NaN,
                            Header = new TextBlock() { Text = column_datum.description, FontWeight = FontWeights.Bold, FontStyle = FontStyles.Italic },
                            IsHitTestVisible = false
                        }
                    );
                }
                else
                {
                    var itemPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    itemPanel.Children.Add(new TextBlock() { Text = column_datum.pattern, Width = width + 20 });
                    itemPanel.Children.Add(new TextBlock() { Text = column_datum.description });
                    MenuItem pattern_item = new MenuItem()
                    {
                        Height = Double.NaN,
                        Header = itemPanel
                    };
                    // Replaces the current selection in the pattern box with the fragment and
                    // leaves the inserted text selected. With the caret at 3 and ".*" chosen,
                    // characters 3 to 5 end up selected.
                    menu_item_pressed = (sender, e) => {
                        if (tbox != null)
                        {
                            int start = tbox.SelectionStart;
                            tbox.SelectedText = column_datum.pattern;
                            tbox.SelectionStart = start;
                            tbox.SelectionLength = column_datum.pattern.Length;
                        }
                    };
                    pattern_item.Click += menu_item_pressed;
                    result.Items.Add(pattern_item);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds the code editor's menu. Every item acts on m_code_src and then gives it focus
        /// back. The InputGestureText values are labels only and bind no keys. Cut, Copy and Delete
        /// act only when the editor's TextArea.Selection is not null.
        /// </summary>
        private ContextMenu CreateContextMenuForTextEditor()
        {
            ContextMenu result = new ContextMenu() { FontSize = 12 };
            MenuItem menu_item = null;
            menu_item = new MenuItem() { Name = "mi_undo", Header = "_Undo", InputGestureText = "Ctrl+Z", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                m_code_src.Undo();
                m_code_src.Focus();
            };
            menu_item = new MenuItem() { Name = "mi_redo", Header = "_Redo", InputGestureText = "Ctrl+Y", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                m_code_src.Redo();
                m_code_src.Focus();
            };
            result.Items.Add(new Separator());
            menu_item = new MenuItem() { Name = "mi_cut", Header = "Cu_t", InputGestureText = "Ctrl+X", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                if (m_code_src.TextArea.Selection != null)
                {
                    m_code_src.Cut();
                    m_code_src.Focus();
                }
            };
            menu_item = new MenuItem() { Name = "mi_copy", Header = "_Copy", InputGestureText = "Ctrl+C", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                if (m_code_src.TextArea.Selection != null)
                {
                    m_code_src.Copy();
                    m_code_src.Focus();
                }
            };
            menu_item = new MenuItem() { Name = "mi_paste", Header = "_Paste", InputGestureText = "Ctrl+V", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                m_code_src.Paste();
                m_code_src.Focus();
            };
            menu_item = new MenuItem() { Name = "mi_delete", Header = "_Delete", InputGestureText = "Delete", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                if (m_code_src.TextArea.Selection != null)
                {
                    // Delete clears the selection by replacing it with an empty string.
                    m_code_src.SelectedText = String.Empty;
                    m_code_src.Focus();
                }
            };
            result.Items.Add(new Separator());
            menu_item = new MenuItem() { Name = "mi_select_all", Header = "Select _All", InputGestureText = "Ctrl+A", Height = Double.NaN };
            result.Items.Add(menu_item);
            menu_item.Click += (sender, e) =>
            {
                m_code_src.SelectAll();
                m_code_src.Focus();
            };
            result.Items.Add(new Separator());

            // Keywords
            menu_item = new MenuItem() { Name = "mi_reserved_string", Header = "_Insert reserved string", InputGestureText = "Ctrl+I", Height = Double.NaN };
            // The reserved-string submenu is filled by ReservedString.FillMenuItems, which
            // receives InsertKeywordItem_Click and EnabledReservedStrings.
            ReservedString.FillMenuItems(menu_item.Items, Double.NaN, new RoutedEventHandler(InsertKeywordItem_Click), EnabledReservedStrings);
            result.Items.Add(menu_item);
            return result;
        }
        #endregion Regex Builder
    }
}
