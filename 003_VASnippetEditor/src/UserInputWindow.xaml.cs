/*
 * A WPF dialog that shows a snippet's expanded code in an AvalonEdit editor and collects up to
 * eight argument values in labelled text boxes. SetParams drives setup: it sets the native owner
 * window, the code and its language, the title, and the argument rows. Each row is cloned from
 * hidden template controls. After the first render, each box gets a watermark hint and the first
 * box gets focus. A custom context menu offers edit commands and recent clipboard entries taken
 * from the same UserInputParams object. On OK the box texts are written back into that object, and
 * on close every handler and list is released.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using ICSharpCode.AvalonEdit;
using VaWPFTheming;

namespace VASnippetEditor
{
    /// <summary>
    /// Interaction logic for UserInputWindow.xaml
    /// </summary>
    public partial class UserInputWindow : Window
    {
        /// <summary>
        /// Filled by AddArgument in argument order, so index n here and in m_labels is argument n.
        /// All four lists are set to null in Window_Closed, which is why the getters below check
        /// for null.
        /// </summary>
        List<TextBox> m_textboxes = new List<TextBox>();
        List<Label> m_labels = new List<Label>();
        List<AdornerDecorator> m_decors = new List<AdornerDecorator>();
        /// <summary>
        /// Filled only in Window_ContentRendered, one adorner per decorated text box.
        /// </summary>
        List<WatermarkAdorner> m_adorners = new List<WatermarkAdorner>();
        UserInputParams m_params = null;//using snippet communication path
        
        /// <summary>
        /// Used only to set the native owner window from the handle passed in SetParams.
        /// </summary>
        WindowInteropHelper hwnd_helper;
        AvalonEditHandler m_avalonHandler;

        internal UserInputWindow()
        {
            this.InitializeComponent();
            
            hwnd_helper = new WindowInteropHelper(this);
            
            // The template label and box exist only as sources for XamlClone in AddArgument and
            // stay hidden; each clone is made visible there.
            lbl_template.Visibility = Visibility.Collapsed;
            txt_template.Visibility = Visibility.Collapsed;

            m_avalonHandler = new AvalonEditHandler(textEditor);

            this.Closed += new EventHandler(Window_Closed);
        }

        
        internal void SetSnippetTitle(string title)
        {
            
            // Both prefixes are stripped by length: "Refactor " is 9 characters, so "Refactor
            // Rename" becomes "VA Refactor: Rename".
            if (title.StartsWith("Refactor "))
            {
                this.Title = "VA Refactor: " + title.Substring(9);
            }
            else if (title.StartsWith("SuggestionsForType "))
            {
                // "SuggestionsForType " is 19 characters, so "SuggestionsForType loop" leaves
                // "loop". Any other type, such as "enum", gets the longer form with the word
                // "type".
                string type =title.Substring(19);
                switch (type)
                {
                    case "loop":
                        this.Title = "VA Suggestion for \"loop\"";
                        break;
                    case "switch":
                        this.Title = "VA Suggestion for \"switch\"";
                        break;
                    case "class":
                        this.Title = "VA Suggestion for \"class\"";
                        break;
                    default:
                        this.Title = "VA Suggestion for type \"" + type + "\"";
                        break;
                }
            }
            else
                this.Title = "VA Snippet: " + title;
        }
        /// <summary>
        /// Language.End works as a "no language given" default, so the editor's current
        /// highlighting is kept unless a real language is passed.
        /// </summary>
        internal void SetSnippetCode(string code, Snippet.Language language = Snippet.Language.End)
        {
            textEditor.Text = code;
            if (language != Snippet.Language.End)
            {
                m_avalonHandler.SetLanguage(language);
            }
        }
        internal bool CanAddArgument
        {
            get
            {
                // Eight matches the eight argument slots in UserInputParams; AddArgument refuses
                // further rows once the panel holds eight children.
                return panel_args.Children.Count < 8;
            }
        }
        /// <summary>
        /// Returns -1 for a null title or when the panel is full. Otherwise it returns the new
        /// row's index in panel_args: with one child already present, the new decorator makes two
        /// and 1 is returned.
        /// </summary>
        internal int AddArgument(string title, string default_value)
        {
            if (title == null)
                return -1;

            if (!this.CanAddArgument)
                return -1; //reached limit
            
            if (default_value == null)
                default_value = string.Empty;
           
            // A WPF Label treats an underscore in string content as an access-key marker, so
            // underscores are shown as spaces instead.
            title = title.Replace('_', ' ');

            AdornerDecorator decor = new AdornerDecorator();
            Label lbl_title = WindowHelp.XamlClone<Label>(lbl_template);
            TextBox txt = WindowHelp.XamlClone<TextBox>(txt_template);

            lbl_title.Content = title + ":";
            lbl_title.Visibility = Visibility.Visible;//shows the copied one
            // The label and its box point at each other through Tag so either can be found from
            // the other.
            lbl_title.Tag = txt;

            panel_titles.Children.Add(lbl_title);
            m_labels.Add(lbl_title);
            
            txt.Visibility = Visibility.Visible;
            txt.Tag = lbl_title;
            // Defaults may contain %NAME% environment references, which are replaced with their
            // current values before display.
            txt.Text = Environment.ExpandEnvironmentVariables(default_value);

            txt.ContextMenuOpening += new ContextMenuEventHandler(TextBox_ContextMenuOpening);

            // Each box is wrapped in its own AdornerDecorator so Window_ContentRendered has an
            // adorner layer for the watermark.
            decor.Child = txt;

            panel_args.Children.Add(decor);
            // Turned off again for each box in Window_Closed.
            WindowHelp.MakeTextBoxAutoselectOnFocus(txt, true);

            m_textboxes.Add(txt);
            m_decors.Add(decor);

            return panel_args.Children.Count - 1;
        }
        internal void SetParams(UserInputParams pars)
        {
            m_params = pars;

            hwnd_helper.Owner = new IntPtr(pars.hWndParent);
            this.SetSnippetCode(pars.sExpandedCode,(Snippet.Language)pars.snippetLanguage);
            this.SetSnippetTitle(pars.sTitleOfAutotext);
            
            // AddArgument skips slots whose label is null, so boxes are created only for the
            // labelled slots, in slot order.
            this.AddArgument(pars.sArgLabel0, pars.sArgValue0);
            this.AddArgument(pars.sArgLabel1, pars.sArgValue1);
            this.AddArgument(pars.sArgLabel2, pars.sArgValue2);
            this.AddArgument(pars.sArgLabel3, pars.sArgValue3);
            this.AddArgument(pars.sArgLabel4, pars.sArgValue4);
            this.AddArgument(pars.sArgLabel5, pars.sArgValue5);
            this.AddArgument(pars.sArgLabel6, pars.sArgValue6);
            this.AddArgument(pars.sArgLabel7, pars.sArgValue7);
        }
        internal TextBox GetArgTextBox(int arg)
        {
            // After the window has closed the list is null, and an index past the last row also
            // gives null rather than throwing.
            if(m_textboxes != null && m_textboxes.Count > arg)
                return m_textboxes[arg];
            return null;
        }
        internal Label GetArgLabel(int arg)
        {
            if (m_labels != null && m_labels.Count > arg)
                return m_labels[arg];
            return null;
        }
        internal string GetArgTitle(int arg)
        {
            Label l = GetArgLabel(arg);
            if (l != null)
                return l.Content as string;
            return null;
        }
        internal string GetArgText(int arg)
        {
            TextBox t = GetArgTextBox(arg);
            if (t != null)
                return t.Text;
            return null;
        }
        /// <summary>
        /// Stays at the MessageBoxResult default (None) if the window is closed without either
        /// button.
        /// </summary>
        internal System.Windows.MessageBoxResult ResultButton { get; private set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btn_OK)
            {
                if (m_params != null)
                {
                    // GetArgText returns null for slots with no box, so unused slots are written
                    // back as null.
                    m_params.sArgValue0 = this.GetArgText(0);
                    m_params.sArgValue1 = this.GetArgText(1);
                    m_params.sArgValue2 = this.GetArgText(2);
                    m_params.sArgValue3 = this.GetArgText(3);
                    m_params.sArgValue4 = this.GetArgText(4);
                    m_params.sArgValue5 = this.GetArgText(5);
                    m_params.sArgValue6 = this.GetArgText(6);
                    m_params.sArgValue7 = this.GetArgText(7);
                }
                
                // The result is set before Close, so it is in place when the Closed handlers run.
                ResultButton = System.Windows.MessageBoxResult.OK;
                this.Close();
            }
            else
                ResultButton = System.Windows.MessageBoxResult.Cancel;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            if (m_adorners != null)
            {
                foreach (var item in m_adorners)
                {
                    item.Cleanup();
                }
                m_adorners.Clear();
                m_adorners = null;
            }
            if (m_decors != null)
            {
                foreach (var item in m_decors)
                {
                    item.Child = null;
                }
                m_decors.Clear();
                m_decors = null;
            }
            if (m_textboxes != null)
            {
                foreach (var item in m_textboxes)
                {
                    // A new delegate for the same instance method compares equal, so this removes
                    // the handler added in AddArgument.
                    item.ContextMenuOpening -= new ContextMenuEventHandler(TextBox_ContextMenuOpening);
                    WindowHelp.MakeTextBoxAutoselectOnFocus(item, false);
                }
                m_textboxes.Clear();
                m_textboxes = null;
            }
            if (m_tab != null)
            {
                m_tab.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(TabControl_SelectionChanged);
                m_tab = null;
            }
            if (m_labels != null)
            {
                m_labels.Clear();
                m_labels = null;
            }
            if (btn_OK != null)
            {
                btn_OK.Click -= new RoutedEventHandler(Button_Click);
                btn_OK = null;
            }
            if (btn_Cancel != null)
            {
                btn_Cancel.Click -= new RoutedEventHandler(Button_Click);
                btn_Cancel = null;
            }
            if (hwnd_helper != null)
            {
                hwnd_helper = null;
            }
            if (m_avalonHandler != null)
            {
                m_avalonHandler.Cleanup();
                m_avalonHandler = null;
            }
            // Only clears the message parent if it is still this window, so a window registered
            // later is not unset.
            this.Closed -= new EventHandler(Window_Closed);

            if (MessageCenter.Parent == this)
                MessageCenter.Parent = null;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //register this window as the parent for MessageCenter messages.
            MessageCenter.Parent = this;
        }
        
        private bool size_changed = false;
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The height reached by content sizing becomes the minimum, and switching to Manual
            // sizing lets the later animated resize hold instead of content sizing overriding it.
            this.MinHeight = this.Height;
            SizeToContent = System.Windows.SizeToContent.Manual;
            // Reset here so the code-tab enlargement in TabControl_SelectionChanged can run once
            // after each render.
            size_changed = false;


            foreach (var item in this.panel_args.Children)
            {
                if (item is AdornerDecorator)
                {
                    AdornerDecorator decor = item as AdornerDecorator;
                    if (decor.Child != null)
                    {
                        // A decorator's adorner layer may be unavailable, in which case that box
                        // simply gets no watermark.
                        if (decor.AdornerLayer != null)
                        {
                            AdornerLayer adornerLayer = decor.AdornerLayer;
                            UIElement child = decor.Child;

                            TextBlock tb = new TextBlock();
                            tb.Text = "Right click for more options.";
                            tb.FontSize = 11;
                            tb.FontStyle = System.Windows.FontStyles.Italic;
                            tb.Margin = new Thickness() { Bottom = 3 };
                            tb.VerticalAlignment = VerticalAlignment.Center;
                            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                            WatermarkAdorner wmAdorner = new WatermarkAdorner(child, tb);
                            m_adorners.Add(wmAdorner);
                            adornerLayer.Add(wmAdorner);
                        }
                    }
                }
            }

            // The first argument box is focused with its text selected, so typing replaces the
            // default at once.
            TextBox argText = this.GetArgTextBox(0);
            if (argText != null)
            {
                argText.Focus();
                argText.SelectAll();
            }
        }


        private void ContextMenu_Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem cmi = sender as MenuItem;
            // Top-level entries carry the TextBoxSelectionSaver set when the menu opened. Entries
            // nested under another MenuItem are recent-clipboard items, which find the saver on
            // their parent.
            if (!(cmi.Parent is MenuItem))//this holds the textboxes original data
            {
                TextBoxSelectionSaver sel = cmi.Tag as TextBoxSelectionSaver;
                TextBox txt = sel.TextBox;

                string item = cmi.Header as string;
                if (item != null)
                {
                    switch (item)
                    {
                        // Headers are matched with their access-key underscores, exactly as
                        // TextBox_ContextMenuOpening matches them.
                        case "_Undo":
                            txt.Undo();
                            break;
                        case "Cu_t":
                            txt.Cut();
                            break;
                        case "_Copy":
                            txt.Copy();
                            break;
                        case "_Delete":
                            txt.SelectedText = "";
                            break;
                        case "_Paste":
                            txt.Paste();
                            break;
                        case "Select _All":
                            txt.SelectAll();
                            break;
                    }
                }
                return;
            }
            else //is a recent clipboard item
            {
                TextBoxSelectionSaver sel = (cmi.Parent as MenuItem).Tag as TextBoxSelectionSaver;
                TextBox txt = sel.TextBox;

                // Tag holds the full clipboard text and Header only the shortened form from
                // CleanString, so the header is used only when no tag was set.
                if (cmi.Tag != null)
                    txt.SelectedText = cmi.Tag as string;
                else if (cmi.Header != null)
                    txt.SelectedText = cmi.Header as string;

                // Moves the caret past the selection and collapses it: a selection starting at 4
                // with length 6 leaves the caret at 10.
                txt.SelectionStart = txt.SelectionStart + txt.SelectionLength;
                txt.SelectionLength = 0;

                return;
            }
        }
        /// <summary>
        /// Makes a one-line menu label: tabs become spaces, line breaks are dropped, and the result
        /// is trimmed. Anything over 35 characters keeps its first 32 plus "...", so a 50-character
        /// entry becomes exactly 35.
        /// </summary>
        static string CleanString(string str)
        {
            str = str.Replace("\t", " ");
            str = str.Replace("\r", "");
            str = str.Replace("\n", "");
            
            str = str.Trim();

            const int max_length = 35;
            if (str.Length > max_length)
            {
                str = str.Substring(0, 32) + "...";
            }
            return str;
        }
        private void TextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                ContextMenu cm = textBox.ContextMenu;
                if (cm != null)
                {
                    // Walks the menu with the item collection's current-item cursor; moving past
                    // the last item leaves CurrentItem null, which ends the loop. Items that are
                    // not MenuItems, such as separators, are passed over.
                    cm.Items.MoveCurrentToFirst();
                    while (cm.Items.CurrentItem != null)
                    {
                        if (cm.Items.CurrentItem is MenuItem)
                        {
                            MenuItem mi = cm.Items.CurrentItem as MenuItem;
                            // Each opening stores a fresh saver naming the box that opened the
                            // menu, so ContextMenu_Item_Click acts on that box.
                            mi.Tag = new TextBoxSelectionSaver(textBox);//our selection data holder

                            if (mi.Name == "mi_recent_clipboard")
                            {
                                // The submenu is expected to hold at least eight items, one for
                                // each clipboard slot in the parameters.
                                if (m_params != null)
                                {
                                    (mi.Items[0] as MenuItem).Header = CleanString(m_params.sClipboard0);
                                    (mi.Items[1] as MenuItem).Header = CleanString(m_params.sClipboard1);
                                    (mi.Items[2] as MenuItem).Header = CleanString(m_params.sClipboard2);
                                    (mi.Items[3] as MenuItem).Header = CleanString(m_params.sClipboard3);
                                    (mi.Items[4] as MenuItem).Header = CleanString(m_params.sClipboard4);
                                    (mi.Items[5] as MenuItem).Header = CleanString(m_params.sClipboard5);
                                    (mi.Items[6] as MenuItem).Header = CleanString(m_params.sClipboard6);
                                    (mi.Items[7] as MenuItem).Header = CleanString(m_params.sClipboard7);

                                    (mi.Items[0] as MenuItem).Tag = m_params.sClipboard0;
                                    (mi.Items[1] as MenuItem).Tag = m_params.sClipboard1;
                                    (mi.Items[2] as MenuItem).Tag = m_params.sClipboard2;
                                    (mi.Items[3] as MenuItem).Tag = m_params.sClipboard3;
                                    (mi.Items[4] as MenuItem).Tag = m_params.sClipboard4;
                                    (mi.Items[5] as MenuItem).Tag = m_params.sClipboard5;
                                    (mi.Items[6] as MenuItem).Tag = m_params.sClipboard6;
                                    (mi.Items[7] as MenuItem).Tag = m_params.sClipboard7;

                                }
                                else
                                {
                                    // Without parameters the recent-clipboard entry is disabled.
                                    // The cursor must be advanced before continue, or the loop
                                    // would revisit the same item forever.
                                    mi.IsEnabled = false;
                                    cm.Items.MoveCurrentToNext();
                                    continue;
                                }
                            }

                            string item = mi.Header as string;
                            if (item != null)
                            {
                                switch (item)
                                {
                                    case "_Undo":
                                        mi.IsEnabled = textBox.CanUndo;
                                        break;
                                    case "Cu_t":
                                        mi.IsEnabled = (textBox.SelectionLength > 0);
                                        break;
                                    case "_Copy":
                                        mi.IsEnabled = (textBox.SelectionLength > 0);
                                        break;
                                    case "_Delete":
                                        mi.IsEnabled = (textBox.SelectionLength > 0);
                                        break;
                                    case "_Paste":
                                        mi.IsEnabled = System.Windows.Clipboard.ContainsText();
                                        break;
                                    case "Select _All":
                                        // Enabled only when there is text that is not already
                                        // fully selected: 5 characters with 5 selected disables
                                        // it.
                                        mi.IsEnabled = (!string.IsNullOrEmpty(textBox.Text)
                                                        && (textBox.SelectionLength < textBox.Text.Length));
                                        break;
                                    default:
                                        // Entries with other string headers, including the
                                        // recent-clipboard entry, are always enabled.
                                        mi.IsEnabled = true;
                                        break;
                                }
                            }
                            else
                            {
                                mi.IsEnabled = true;
                            }
                        }
                        cm.Items.MoveCurrentToNext();
                    }
                }
            }
        }
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first time the code tab is shown after a render, the window is animated to at
            // least 510 by 275. The flag stops it growing again on later tab switches.
            if (!size_changed)
            {
                if (tab_code.IsSelected)
                {
                    WindowHelp.AnimateWindowSize(this, Math.Max(510, this.Width), Math.Max(275, this.Height));
                    size_changed = true;
                }
            }
        }
    }
}
