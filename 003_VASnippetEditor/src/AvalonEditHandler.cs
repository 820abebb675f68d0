/*
 * Sets up an AvalonEdit TextEditor for snippet text: it colors $-enclosed placeholders and
 * %-enclosed environment variables, shows hover tooltips for them, offers reserved-string
 * completion while typing after an unpaired '$', paints background rectangles for search matches
 * and adjusts the built-in language highlighting. The AvalonEditHandler constructor creates the
 * colorizer, match renderer and tooltip handler and subscribes to editor events, but the colorizer
 * and renderer join the TextView only when SetLanguage runs. UpdateHLRanges starts a worker thread
 * whose match list is handed to the renderer on the UI thread and read by its Draw. Cleanup must
 * come last, since most members dereference the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;


namespace VASnippetEditor
{
   /// <summary>
   /// Owns one editor for its whole life; all instance members except Cleanup assume m_editor is
   /// still set.
   /// </summary>
   internal class AvalonEditHandler
   {
      private ICSharpCode.AvalonEdit.TextEditor     m_editor;
      private CompletionWindow                      m_completionWindow;
      private VAPlaceholdersColorizer               m_colorizer;
      private HLBackgroundRenderer                  m_hl_render;
      private ToolTipHandler                        m_ttHandler;
      private Pen                                   col_rul_pen;

      private static string[]                       hl_names;

      static AvalonEditHandler()
      {
         // Indexed by (int)Snippet.Language, so there must be one entry for every value below
         // Language.End; a null entry means that language gets no syntax highlighting, and several
         // values share one definition name.
         hl_names = new string[]{
            "C++",
            "C#",
            "HTML",
            "Java",
            "JavaScript",
            null,
            null,
            "VBNET",
            "VBNET",
            "XML",
            "XML",
            "C#"
         };
      }

      /// <summary>
      /// Frozen pen for the column ruler; a frozen Freezable can no longer be modified, so
      /// ShowColumnRuler can hand the same instance to the TextView each time.
      /// </summary>
      internal AvalonEditHandler(ICSharpCode.AvalonEdit.TextEditor editor)
      {
         m_editor       = editor;
         m_colorizer    = new VAPlaceholdersColorizer();
         m_hl_render    = new HLBackgroundRenderer(m_editor);
         m_ttHandler    = new ToolTipHandler(m_editor);

         m_editor.TextChanged += new EventHandler(m_editor_TextChanged);
         m_editor.TextArea.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextArea_LostKeyboardFocus);
         m_editor.TextArea.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(TextArea_GotKeyboardFocus);
         m_editor.LineNumbersForeground = System.Windows.Media.Brushes.Teal;

         // No rounded corners and no border until the first focus change sets the selection look
         // below.
         m_editor.TextArea.SelectionCornerRadius   = 0;
         m_editor.TextArea.SelectionBorder         = null;

         col_rul_pen = new Pen(System.Windows.Media.Brushes.Tomato, 1.5);
         col_rul_pen.DashStyle               = DashStyles.Dot;
         col_rul_pen.DashCap                 = PenLineCap.Round;
         col_rul_pen.Freeze();
      }

      /// <summary>
      /// Focused selection uses the system highlight color at 40% alpha; the border pen reuses the
      /// same brush so it blends in, and a null SelectionForeground keeps the syntax colors of
      /// selected text visible.
      /// </summary>
      private void TextArea_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         System.Windows.Media.Color selection = SystemColors.HighlightColor;
         selection.ScA = 0.4f;

         m_editor.TextArea.SelectionBrush       = new SolidColorBrush(selection);
         m_editor.TextArea.SelectionBorder      = new Pen(m_editor.TextArea.SelectionBrush, 1.0);
         m_editor.TextArea.SelectionForeground  = null;
         m_editor.InvalidateVisual();
      }

      /// <summary>
      /// Unfocused selection switches to the darker control color at 30% alpha, so an inactive
      /// selection stays visible but looks different from an active one.
      /// </summary>
      private void TextArea_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         System.Windows.Media.Color selection = SystemColors.ControlDarkColor;
         selection.ScA = 0.3f;

         m_editor.TextArea.SelectionBrush       = new SolidColorBrush(selection);
         m_editor.TextArea.SelectionBorder      = new Pen(m_editor.TextArea.SelectionBrush, 1.0);
         m_editor.TextArea.SelectionForeground  = null;
         m_editor.InvalidateVisual();
      }

      /// <summary>
      /// Unsubscribing comes before detaching the document so m_editor_TextChanged does not run
      /// against a half-torn-down editor; removal with new delegate instances works because
      /// delegates compare equal by target and method.
      /// </summary>
      internal void Cleanup()
      {
         if (m_editor != null)
         {
            m_editor.TextChanged -= new EventHandler(m_editor_TextChanged);
            m_editor.TextArea.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextArea_LostKeyboardFocus);
            m_editor.TextArea.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextArea_GotKeyboardFocus);

            m_editor.Document = null;
            m_editor.SyntaxHighlighting = null;

            m_editor = null;
         }

         m_colorizer = null;

         if (m_ttHandler != null)
         {
            m_ttHandler.Cleanup();
            m_ttHandler = null;
         }

         if (m_hl_render != null)
         {
            m_hl_render.Cleanup();
            m_hl_render = null;
         }

         col_rul_pen = null;
         m_completionWindow = null;
      }

      /// <summary>
      /// Maps a point in editor coordinates to a text position; a point outside any text yields
      /// null without looking further. The point is not changed.
      /// </summary>
      internal static string PlaceholderFromPoint(ICSharpCode.AvalonEdit.TextEditor textEditor, ref Point pt, bool dollar, bool percent, StartAndLength start_and_length = null)
      {
         TextViewPosition? pos = textEditor.GetPositionFromPoint(pt);

         return pos.HasValue ? PlaceholderFromPosition(textEditor, pos.Value, dollar, percent, start_and_length) : null;
      }

      /// <summary>
      /// Returns the placeholder text under a position, or null for an empty line or when nothing
      /// covers it. Dollar placeholders are checked before percent ones, so a column inside both
      /// yields the dollar one.
      /// </summary>
      internal static string PlaceholderFromPosition(ICSharpCode.AvalonEdit.TextEditor textEditor, TextViewPosition pos, bool dollar, bool percent, StartAndLength start_and_length = null)
      {
         DocumentLine line       = textEditor.Document.GetLineByNumber(pos.Line);
         string       lineText   = textEditor.Document.GetText(line.Offset, line.Length);

         if (!string.IsNullOrEmpty(lineText))
         {
            // TextViewPosition columns are 1-based while placeholder and match indexes are 0-based
            // in the line.
            int column = pos.Column - 1;

            if (dollar)
            {
               foreach (Placeholder ph in Placeholder.GetAllDollarEnclosed(lineText, true))
               {
                  Placeholder actualPh = ph;

                  // Half-open hit test: a placeholder with Index 2 and Length 6 covers columns 2
                  // to 7, and column 8 already misses it.
                  if (actualPh.Index <= column && actualPh.Index + actualPh.Length > column)
                  {
                     // For a user keyword with nested items, the innermost sub-item under the
                     // column wins; if none covers it, the outer placeholder is kept.
                     if (actualPh.isUserKW && actualPh.subItems.Count > 0)
                     {
                        foreach (Placeholder subPh in actualPh.subItems)
                        {
                           if (subPh.Index <= column && subPh.Index + subPh.Length > column)
                           {
                              actualPh = subPh;
                              break;
                           }
                        }
                     }
                     if (start_and_length != null)
                     {
                        // Start is an absolute document offset (line offset plus index), ready for
                        // document APIs rather than line-relative use.
                        start_and_length.Start     = line.Offset + actualPh.Index;
                        start_and_length.Length    = actualPh.Length;
                     }
                     return lineText.Substring(actualPh.Index, actualPh.Length);
                  }
               }
            }
            if (percent)
            {
               var allMatches = Placeholder.GetPercentMatches(lineText);

               foreach (Match m in allMatches)
               {
                  if (m.Index <= column && m.Index + m.Length > column)
                  {
                     if (start_and_length != null)
                     {
                        start_and_length.Start  = line.Offset + m.Index;
                        start_and_length.Length = m.Length;
                     }
                     return m.Value;
                  }
               }
            }
         }

         return null;
      }

      #region XshdSyntaxDefinition stuff

      /// <summary>
      /// Optional out-holder for the placeholder lookups; left untouched when no placeholder is
      /// found.
      /// </summary>
      internal class StartAndLength
      {
         public int Start;
         public int Length;
         public StartAndLength()
         {
         }
      }


      /// <summary>
      /// Paints background rectangles for matches of an SF_Searching filter. Matches are computed
      /// off the UI thread and stored together with the hash of the text they came from; Draw
      /// paints nothing once the current text's hash differs, so after an edit the old rectangles
      /// vanish until UpdateAsync runs again.
      /// </summary>
      internal class HLBackgroundRenderer : IBackgroundRenderer
      {
         /// <summary>
         /// Fixed offset and length pair; a zero length is allowed and Draw widens such rectangles.
         /// </summary>
         private class MatchSegment : ISegment
         {
            private int index;
            private int length;

            public MatchSegment(Match m)
            {
               this.index = m.Index;
               this.length = m.Length;
            }

            public MatchSegment(int index, int length)
            {
               this.index = index;
               this.length = length;
            }

            public int Offset { get { return index; } }

            public int Length { get { return length; } }

            public int EndOffset { get { return index + length; } }
         }

         /// <summary>
         /// One search run: the constructor snapshots the editor text on the calling thread and
         /// starts a new thread on it. ShouldStop is only checked between matches, so a single
         /// GetMatch or GetNextMatch call runs to its end.
         /// </summary>
         private class Worker
         {
            private SF_Searching    m_filter;
            private string          m_str;
            private List<MatchSegment> m_segments;
            private Thread          m_thread;
            private HLBackgroundRenderer m_parent;
            private TextEditor      m_editor;

            public volatile bool IsBusy;
            public volatile bool ShouldStop;

            private void DoWork()
            {
               try
               {
                  // A fresh list per run, so the list handed to the parent is never touched by a
                  // later worker.
                  m_segments = new List<MatchSegment>();

                  Match m = m_filter.GetMatch(m_str, 0);

                  while (!ShouldStop && m != null)
                  {
                     m_segments.Add(new MatchSegment(m));
                     m = m_filter.GetNextMatch(m_str, m);
                  }

                  // A stopped run publishes nothing, leaving whatever UpdateAsync already cleared.
                  if (!ShouldStop)
                  {
                     // Invoke runs the lambda on the editor's UI thread and blocks this thread
                     // until it finishes, so the parent fields are only written on the thread
                     // where Draw reads them.
                     m_editor.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                           m_parent.m_segments = m_segments;
                           // Hash of the snapshot text, not the live text; Draw compares it with
                           // the current document to reject results from older text.
                           m_parent.m_segments_hash = m_str.GetHashCode();

                           TextView textView = m_editor.TextArea.TextView;

                           try
                           {
                              // Turns the viewport corners into document offsets; when a corner
                              // has no text position, the range falls back to the document start
                              // or end, and only that visible range is redrawn.
                              Point docStart    = new Point(0, 0) + textView.ScrollOffset;
                              Point docEnd      = new Point(textView.ActualWidth, textView.ActualHeight) + textView.ScrollOffset;
                              TextViewPosition? start = textView.GetPosition(docStart);
                              TextViewPosition? end   = textView.GetPosition(docEnd);
                              int start_index      = start.HasValue ? textView.Document.GetOffset(start.Value.Location) : 0;
                              int end_index        = end.HasValue ? textView.Document.GetOffset(end.Value.Location) : textView.Document.TextLength;

                              textView.Redraw(start_index, end_index - start_index, DispatcherPriority.Normal);
                           }
                           catch
                           {
                           }
                        }));
                  }
               }
               finally
               {
                  // Cleared even after a stop or exception, so UpdateAsync treats this worker as
                  // finished.
                  IsBusy = false;
               }
            }

            public Worker(SF_Searching filter, HLBackgroundRenderer parent)
            {
               m_filter       = filter;
               m_parent       = parent;
               m_editor       = m_parent.m_editor;
               m_str          = m_parent.m_editor.Text;
               m_thread       = new Thread(new ThreadStart(this.DoWork));

               // Set before the thread starts so there is no window in which a newer UpdateAsync
               // could see the worker as idle and skip stopping it.
               IsBusy = true; // from the start, so that a newer update stops this one
               m_thread.Start();
            }
         }

         private List<MatchSegment>       m_segments;
         private int                      m_segments_hash;

         private TextEditor               m_editor;
         private Worker                   m_worker;

         public HLBackgroundRenderer(ICSharpCode.AvalonEdit.TextEditor editor)
         {
            m_editor = editor;
         }

         /// <summary>
         /// Signals a running worker to stop and drops all state; the worker keeps its own editor
         /// reference, so a publish already under way can still reach the UI thread.
         /// </summary>
         public void Cleanup()
         {
            if (m_worker != null && m_worker.IsBusy)
               m_worker.ShouldStop = true;
            m_worker = null;

            if (m_segments != null)
               m_segments.Clear();
            m_segments = null;
            m_editor = null;
         }

         /*
          * SF_Searching
          */
         public bool UpdateAsync(SF_Searching filter, TextEditor editor)
         {
            if (m_worker != null && m_worker.IsBusy)
            {
               m_worker.ShouldStop = true;
               m_worker = null;
            }

            if (m_segments != null)
            {
               m_segments.Clear();
               m_segments = null;
            }
            m_segments_hash = 0;

            if (filter == null || editor == null)
               return false;

            m_worker = new Worker(filter, this);
            return true;
         }

         #region IBackgroundRenderer implementation

         /// <summary>
         /// Fill for match rectangles; null makes Draw skip all painting.
         /// </summary>
         public Brush BGBrush
         {
            get;
            set;
         }

         /// <summary>
         /// Drawn in the selection layer, so match backgrounds sit under the text like selection
         /// does.
         /// </summary>
         public KnownLayer Layer
         {
            get { return KnownLayer.Selection; }
         }

         public void Draw(TextView textView, DrawingContext drawingContext)
         {
            if (textView == null || m_segments == null || m_segments.Count == 0 || BGBrush == null)
               return;

            // Rejects segments computed for different text; an empty document never draws.
            if (textView.Document.Text.Length == 0 || textView.Document.Text.GetHashCode() != m_segments_hash)
               return;

            var source = PresentationSource.FromVisual(textView);
            Matrix m = source.CompositionTarget.TransformToDevice;

            // Thickness of one device pixel in device-independent units: at 150% scaling M11 is
            // 1.5, giving about 0.667.
            double device_pen_thickness            = 1 / m.M11;
            
            Pen separator_pen                      = new Pen(SystemColors.WindowBrush, 1 * device_pen_thickness);

            Func<Point, Point> pointPixelAligner   = textView.GetPointPixelAligner();

            // new Rect() is at 0,0 with zero size, so a first rectangle whose left edge lies
            // within half a unit of 0 also gets a separator.
            Rect prev_rect                         = new Rect();
            Action<Rect> DrawMatch = new Action<Rect>((curr) =>
            {
               drawingContext.DrawRectangle(BGBrush, null, curr);

               // When a rectangle's left edge touches the previous one's right edge, a one-pixel
               // line in the window color keeps adjacent matches apart; for example Right 120.3
               // and Left 120.6 differ by 0.3, which rounds to 0, so the line is drawn.
               if (Math.Round(Math.Abs(curr.Left - prev_rect.Right)) < 0.5)
               {
                  Point p0    = pointPixelAligner(curr.TopLeft);
                  Point p1    = pointPixelAligner(curr.BottomLeft);

                  drawingContext.DrawLine(separator_pen, p0, p1);
               }

               prev_rect = curr;
            });

            // Without a pixel aligner nothing is drawn at all.
            if (pointPixelAligner != null)
            {
               Point docStart    = new Point(0, 0) + textView.ScrollOffset;
               Point docEnd      = new Point(textView.ActualWidth, textView.ActualHeight) + textView.ScrollOffset;
               TextViewPosition? start = textView.GetPosition(docStart);
               TextViewPosition? end = textView.GetPosition(docEnd);
               int start_index = start.HasValue ? textView.Document.GetOffset(start.Value.Location) : 0;
               int end_index = end.HasValue ? textView.Document.GetOffset(end.Value.Location) : textView.Document.TextLength;

               // Rectangles from GetRectsForSegment are in view coordinates, so clipping uses the
               // view's own size at the origin.
               Rect textview_rect = new Rect(new System.Windows.Size(textView.ActualWidth, textView.ActualHeight));

               foreach (var segment in m_segments)
               {
                  // The early break relies on segments being in ascending offset order.
                  if (segment.EndOffset < start_index)
                     continue;
                  if (segment.Offset > end_index)
                     break;
                  // false keeps rectangles to the text itself instead of extending a line-end
                  // segment to the full view width.
                  var segment_rects = BackgroundGeometryBuilder.GetRectsForSegment(textView, segment, false);

                  foreach (Rect r in segment_rects)
                  {
                     Rect visible_r = r;

                     if (r.Width < 2)           /* NOTE. empty 'string.Empty' patterns, e.g. '$' will result in .Width = 0.0 */
                        visible_r.Width = 2;    /* so I do add some width to deal with zero-length patterns */
                     
                     visible_r.Intersect(textview_rect);
                     // A rectangle outside the view intersects to Rect.Empty, whose width is
                     // negative infinity, so this test drops it.
                     if (visible_r.Width > 0 && visible_r.Height > 0)
                     {
                        DrawMatch(visible_r);
                     }
                  }
               }
            }
         }


         #endregion
      }


      /// <summary>
      /// Shows one reused ToolTip describing the placeholder under the mouse on hover, and closes
      /// it when the mouse leaves or drifts away.
      /// </summary>
      internal class ToolTipHandler
      {
         private ICSharpCode.AvalonEdit.TextEditor m_code_src;
         private ToolTip                          m_toolTip;
         private Point                            m_toolTipPos;

         /* ctor/dtor */
         internal ToolTipHandler(ICSharpCode.AvalonEdit.TextEditor edit)
         {
            m_code_src = edit;

            m_code_src.MouseHover += new MouseEventHandler(m_code_src_MouseHover);
            m_code_src.MouseLeave += new MouseEventHandler(m_code_src_MouseLeave);
            m_code_src.MouseMove += new MouseEventHandler(m_code_src_MouseMove);
         }

         internal void Cleanup()
         {
            if (m_code_src != null)
            {
               m_code_src.MouseHover -= new MouseEventHandler(m_code_src_MouseHover);
               m_code_src.MouseLeave -= new MouseEventHandler(m_code_src_MouseLeave);
               m_code_src.MouseMove -= new MouseEventHandler(m_code_src_MouseMove);

               m_code_src = null;
            }

            if (m_toolTip != null)
            {
               m_toolTip.PlacementTarget = null;
               m_toolTip                 = null;
            }
         }

         /* tooltip handler */
         private void m_code_src_MouseMove(object sender, MouseEventArgs e)
         {
            // Closes once the mouse moves more than 10 units on either axis from the hover point;
            // from (100,50) to (105,62) the Y change of 12 closes it.
            if (m_toolTip != null && m_toolTip.IsOpen == true)
            {
               Point End_Pos  = e.GetPosition(m_code_src);

               if (Math.Abs(End_Pos.X - m_toolTipPos.X) > 10 || Math.Abs(End_Pos.Y - m_toolTipPos.Y) > 10)
               {
                  m_toolTip.IsOpen = false;
               }
            }
         }

         private void m_code_src_MouseLeave(object sender, MouseEventArgs e)
         {
            if (m_toolTip != null && m_toolTip.IsOpen == true)
            {
               m_toolTip.IsOpen = false;
            }
         }

         /// <summary>
         /// Any open tooltip closes first, so a hover over plain text leaves none showing.
         /// </summary>
         private void m_code_src_MouseHover(object sender, MouseEventArgs e)
         {
            if (m_toolTip != null && m_toolTip.IsOpen == true)
            {
               m_toolTip.IsOpen = false;
            }

            try
            {
               Point      mouse_pos  = e.GetPosition(m_code_src);
               string            ph_text;

               if (!string.IsNullOrEmpty(ph_text = PlaceholderFromPoint(m_code_src, ref mouse_pos, true, true)))
               {
                  // Dollar text known to ReservedString shows the keyword's description, or the
                  // category name when the keyword index is negative; any other dollar text is
                  // labelled as user input.
                  if (ph_text[0] == '$')
                  {
                     ReservedString       reserved = ReservedString.Find(ph_text);

                     if (reserved != null)
                     {
                        int           kw_id       = reserved.KeywordIndex(ph_text);

                        m_toolTipPos              = mouse_pos;

                        if (m_toolTip == null)
                        {
                           m_toolTip = new ToolTip();
                        }

                        m_toolTip.PlacementTarget  = m_code_src;
                        if (kw_id >= 0)
                        {
                           /* reserved keyword is known with its description */
                           m_toolTip.Content = reserved.Descriptions[kw_id];
                        }
                        else
                        {
                           m_toolTip.Content = string.Format("{0} Reserved String", reserved.Category.Name);
                        }

                        m_toolTip.IsOpen           = true;
                        e.Handled                  = true;
                     }
                     else
                     {
                        m_toolTipPos               = mouse_pos;

                        if (m_toolTip == null)
                        {
                           m_toolTip = new ToolTip();
                        }
                        m_toolTip.PlacementTarget  = m_code_src;

                        m_toolTip.Content          = "User input";
                        m_toolTip.IsOpen           = true;
                        e.Handled                  = true;
                     }
                  }
                  else if (ph_text.Length > 2 && ph_text[0] == '%')
                  {
                     /* environment variables support */
                     m_toolTipPos               = mouse_pos;

                     if (m_toolTip == null)
                     {
                        m_toolTip = new ToolTip();
                     }
                     m_toolTip.PlacementTarget  = m_code_src;

                     string env_var_val         = Environment.GetEnvironmentVariable(ph_text.Substring(1, ph_text.Length - 2));
                     if (env_var_val == null)
                     {
                        m_toolTip.Content          = "Environment variable currently does not exist";
                     }
                     else
                     {
                        m_toolTip.Content          = string.Format("Environment variable currently expands to \"{0}\"", env_var_val);
                     }
                     m_toolTip.IsOpen           = true;
                     e.Handled                  = true;
                  }
               }
            }
            catch (Exception eIt)
            {
               // A failure during hover goes to MessageCenter.ShowException instead of escaping
               // the mouse event.
               MessageCenter.ShowException(eIt);
            }
         }

      }

      /// <summary>
      /// Line transformer that recolors placeholders on each visual line as AvalonEdit builds it.
      /// </summary>
      internal class VAPlaceholdersColorizer : DocumentColorizingTransformer
      {
         /// <summary>
         /// Paints each placeholder red; style is always normal, while weight is bold for non-user
         /// keywords and normal for user keywords. Sub-items are colored after their parent, so
         /// their own weight overrides the parent's on the inner range.
         /// </summary>
         private void ColorizePlaceholders(List<Placeholder> phList, int lineStartOffset)
         {
            // Both top-level results and sub-item lists may be null.
            if (phList == null)
               return;

            foreach (var ph in phList)
            {
               base.ChangeLinePart(
                  lineStartOffset + ph.Index, // startOffset
                  lineStartOffset + ph.Index + ph.Length, // endOffset
                  (VisualLineElement element) =>
                  {
                     Typeface tf = element.TextRunProperties.Typeface;
                     element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Red);
                     element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily,
                         ph.isUserKW == true ? FontStyles.Normal : FontStyles.Normal,
                         ph.isUserKW == false ? FontWeights.Bold : FontWeights.Normal,
                         tf.Stretch
                     ));
                  });

               if (ph.subItems != null)
               {
                  ColorizePlaceholders(ph.subItems, lineStartOffset);
               }
            }
         }

         // Do the coloring
         protected override void ColorizeLine(DocumentLine line)
         {
            int lineStartOffset = line.Offset;
            string text = CurrentContext.Document.GetText(line);

            ColorizePlaceholders(Placeholder.GetAllDollarEnclosed(text, true), lineStartOffset);

            Match m = Placeholder.PercentEnclosedRegex.Match(text);
            while (m != null && m.Success)
            {
               string env_var = Environment.GetEnvironmentVariable(m.Groups[1].Value);

               if (env_var != null)
               {
                  base.ChangeLinePart(
                     lineStartOffset + m.Index, // startOffset
                     lineStartOffset + m.Index + m.Length, // endOffset
                     (VisualLineElement element) =>
                     {
                        Typeface tf = element.TextRunProperties.Typeface;
                        element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Magenta);
                        element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily,
                            FontStyles.Normal,FontWeights.Normal,
                            tf.Stretch
                        ));
                     });

                  // After a colored match, the search continues past its closing sign.
                  m = m.NextMatch();
               }
               else
               {
                  // For a missing variable the search restarts on the match's last character; with
                  // a match at index 0 of length 6 it resumes at 5, so that closing percent sign
                  // can open the next candidate, which NextMatch would skip.
                  m = Placeholder.PercentEnclosedRegex.Match(text, m.Index + m.Length - 1);
               }
            }
         }
      }

      #endregion

      #region Language highlighting

      /// <summary>
      /// This property and the ones below pass straight through to the editor or its options and
      /// need m_editor set.
      /// </summary>
      internal int ColumnRulerPosition
      {
         get
         {
            return m_editor.Options.ColumnRulerPosition;
         }
         set
         {
            m_editor.Options.ColumnRulerPosition = value;
         }
      }

      internal bool WordWrap
      {
         get
         {
            return m_editor.WordWrap;
         }
         set
         {
            m_editor.WordWrap = value;
         }
      }

      internal bool ShowColumnRuler
      {
         get
         {
            return m_editor.Options.ShowColumnRuler;
         }
         set
         {
            // The dotted tomato pen is installed before the ruler is enabled; turning it off
            // leaves the pen in place.
            if (value == true)
               m_editor.TextArea.TextView.ColumnRulerPen = col_rul_pen;
            m_editor.Options.ShowColumnRuler = value;
         }
      }

      internal bool ShowLineNumbers
      {
         get
         {
            return m_editor.ShowLineNumbers;
         }
         set
         {
            m_editor.ShowLineNumbers = value;
         }
      }

      internal bool ShowTabs
      {
         get
         {
            return m_editor.Options.ShowTabs;
         }
         set
         {
            m_editor.Options.ShowTabs = value;
         }
      }

      internal bool ShowSpaces
      {
         get
         {
            return m_editor.Options.ShowSpaces;
         }
         set
         {
            m_editor.Options.ShowSpaces = value;
         }
      }

      internal bool ShowEndOfLine
      {
         get
         {
            return m_editor.Options.ShowEndOfLine;
         }
         set
         {
            m_editor.Options.ShowEndOfLine = value;
         }
      }

      /// <summary>
      /// The getter takes a majority vote of tabs, spaces and line ends and writes the result back
      /// to all three. With tabs and spaces on but line ends off, true_cnt is 2, so all three
      /// become true and it returns true.
      /// </summary>
      internal bool ShowUnprintables
      {
         get
         {
            int true_cnt   = 0;
            int false_cnt  = 0;

            if (ShowTabs == true)
               ++true_cnt;
            else
               ++false_cnt;
            
            if (ShowSpaces == true)
               ++true_cnt;
            else
               ++false_cnt;

            if (ShowEndOfLine == true)
               ++true_cnt;
            else
               ++false_cnt;

            if (false_cnt > true_cnt)
            {
               ShowEndOfLine  = ShowSpaces = ShowTabs = false;
               return false;
            }
            else
            {
               ShowEndOfLine  = ShowSpaces = ShowTabs = true;
               return true;
            }
         }
         set
         {
            ShowEndOfLine  = ShowSpaces = ShowTabs = value;
         }
      }

      /// <summary>
      /// Clears FontWeight on rule colors and span start and end colors, then recurses into each
      /// span's nested rule set. The affected list holds every rule and span already handled, so
      /// items shared between rule sets, or rule sets reached again, are handled once and the
      /// recursion ends.
      /// </summary>
      internal void UnboldRuleset(HighlightingRuleSet ruleSet, List<object> affected = null)
      {
         if (affected == null)
         {
            affected = new List<object>();
         }
         if (ruleSet != null)
         {
            if (ruleSet.Rules != null)
            {
               foreach (HighlightingRule rule in ruleSet.Rules)
               {
                  if (!affected.Contains(rule))
                  {
                     if (rule.Color != null)
                     {
                        rule.Color.FontWeight = null;
                     }
                     affected.Add(rule);
                  }
               }
            }
            if (ruleSet.Spans != null)
            {
               foreach (HighlightingSpan span in ruleSet.Spans)
               {
                  if (!affected.Contains(span))
                  {
                     if (span.StartColor != null)
                     {
                        span.StartColor.FontWeight = null;
                     }
                     if (span.EndColor != null)
                     {
                        span.EndColor.FontWeight = null;
                     }
                     affected.Add(span);
                     UnboldRuleset(span.RuleSet, affected);
                  }
               }
            }
         }
      }

      /// <summary>
      /// The brush is set before the worker starts; a null filter clears the highlights.
      /// </summary>
      internal void UpdateHLRanges(SF_Searching filter, Brush bg_brush = null)
      {
         m_hl_render.BGBrush = bg_brush;
         m_hl_render.UpdateAsync(filter, m_editor);
      }

      /// <summary>
      /// Values outside 0..End return before the try, so that path leaves the colorizer and
      /// renderer unregistered.
      /// </summary>
      internal void SetLanguage(Snippet.Language language)
      {
         if (language < 0 || language >= Snippet.Language.End)
            return;

         try
         {
            if (!string.IsNullOrEmpty(hl_names[(int)language]))
            {
               // HighlightingManager.Instance hands back its registered definition object, so the
               // edits below change that definition for every editor using it.
               m_editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(hl_names[(int)language]);

               if (m_editor.SyntaxHighlighting != null)
               {
                  if (language == Snippet.Language.Cpp || language == Snippet.Language.CSharp)
                  {
                     var syntaxHighlighting = m_editor.SyntaxHighlighting;
                     var ruleSet = syntaxHighlighting.MainRuleSet;
                     // The first span of the main rule set is treated as the preprocessor span and
                     // reshaped.
                     var oldPreprocessorDirectives = ruleSet.Spans[0];
                     // The start expression covers only the directive word, such as "  # include"
                     // at a line start; Multiline lets ^ match at every line.
                     oldPreprocessorDirectives.StartExpression = new Regex(@"^\s*\#\s*\b\w+\b", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                     oldPreprocessorDirectives.StartColor = syntaxHighlighting.GetNamedColor("Preprocessor");
                     // With no span color, the rest of a directive line is colored only by the
                     // rules in the new nested rule set.
                     oldPreprocessorDirectives.SpanColor = null;
                     oldPreprocessorDirectives.RuleSet = new HighlightingRuleSet();

                     // The nested rule set receives the main rule set's other spans, so they still
                     // apply inside a directive line.
                     for (int i = 1; i < ruleSet.Spans.Count; i++)
                     {
                        oldPreprocessorDirectives.RuleSet.Spans.Add(ruleSet.Spans[i]);
                     }

                     HighlightingColor digitColor = syntaxHighlighting.GetNamedColor("Digits");
                     HighlightingColor punctuationColor = syntaxHighlighting.GetNamedColor("Punctuation");
                     // Rules are matched to the named Digits and Punctuation colors by reference,
                     // and those rules are also applied inside directives.
                     foreach (HighlightingRule rule in ruleSet.Rules)
                     {
                        if (rule.Color == digitColor || rule.Color == punctuationColor)
                        {
                           oldPreprocessorDirectives.RuleSet.Rules.Add(rule);
                        }
                     }

                     if (language == Snippet.Language.Cpp)
                     {
                        // Adds a rule that colors "defined" and the listed words inside a
                        // directive line with the directive color.
                        var newDirectives = new HighlightingRule();
                        newDirectives.Color = oldPreprocessorDirectives.StartColor;
                        var keywords = "alloc_text|auto_inline|bss_seg|check_stack|code_seg|comment|component|conform" +
                           "|const_seg|data_seg|deprecated|detect_mismatch|fenv_access|float_control" +
                           "|fp_contract|function|hdrstop|include_alias|init_seg|inline_depth|inline_recursion" +
                           "|intrinsic|loop|make_public|managed|message|omp|once|optimize|pack" +
                           "|pointers_to_members|pop_macro|push_macro|region|endregion|runtime_checks" +
                           "|section|setlocale|strict_gs_check|unmanaged|vtordisp|warning";
                        newDirectives.Regex = new Regex(@"\b(?:defined|" + keywords + @")\b",
                           RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                        oldPreprocessorDirectives.RuleSet.Rules.Add(newDirectives);
                     }

                     #region CSharp Mods
                     if (language == Snippet.Language.CSharp)
                     {
                        // Emptying this named rule set stops any extra highlighting it would add
                        // inside comments.
                        HighlightingRuleSet commentMarkerSet = syntaxHighlighting.GetNamedRuleSet("CommentMarkerSet");

                        if (commentMarkerSet != null)
                        {
                           commentMarkerSet.Rules.Clear();
                           commentMarkerSet.Spans.Clear();
                        }
                     }

                     // Order matters: a name starting with "Method" turns brown and then loses its
                     // foreground in the next test, so it ends with the default color; a name
                     // passing the last test ends blue whatever earlier tests set.
                     foreach (HighlightingColor s in syntaxHighlighting.NamedHighlightingColors)
                     {
                        if (s.Name == "String" || s.Name.StartsWith("Char") || s.Name.StartsWith("Method"))
                        {
                           s.Foreground = new ColorHLBrush(Colors.Brown);
                        }
                        if (s.Name.StartsWith("Method") || s.Name == "Punctuation")
                        {
                           s.Foreground = null;
                        }
                        if (s.Name == "Operators" || s.Name.StartsWith("Boolean") || s.Name.StartsWith("Namespace") ||
                           s.Name.StartsWith("This") || s.Name.StartsWith("Exception") || s.Name == "Friend" ||
                           s.Name == "Preprocessor" || s.Name == "Visibility" || s.Name == "Modifiers" ||
                           s.Name == "TrueFalse" || s.Name == "GetSetAddRemove" || s.Name.Contains("Type") || s.Name.Contains("Keyword"))
                        {
                           s.Foreground = new ColorHLBrush(Colors.Blue);
                        }

                        s.FontWeight = null;
                     }
                     #endregion

                     UnboldRuleset(syntaxHighlighting.MainRuleSet);
                  }
                  else
                  {
                     var syntaxHighlighting = m_editor.SyntaxHighlighting;

                     foreach (HighlightingColor s in syntaxHighlighting.NamedHighlightingColors)
                     {
                        if (s.Foreground != null)
                        {
                           // For other languages, any named color resolving to pure red becomes
                           // blue, which keeps red, used by VAPlaceholdersColorizer for
                           // placeholders, out of syntax coloring.
                           Color? fore_color = s.Foreground.GetColor(null);
                           if (fore_color.HasValue && fore_color.Value == Colors.Red)
                           {
                              s.Foreground = new ColorHLBrush(Colors.Blue);
                           }
                        }

                        s.FontWeight = null;
                     }

                     UnboldRuleset(syntaxHighlighting.MainRuleSet);
                  }
               }
            }
            else
            {
               m_editor.SyntaxHighlighting = null;
            }
         }
         finally
         {
            // Runs after any highlighting change, including none. The colorizer is removed and
            // inserted right after the first line transformer; transformers run in order, so its
            // colors override the first one's where they overlap.
            if (m_colorizer != null)
            {
               if (m_editor.TextArea.TextView.LineTransformers.Contains(m_colorizer))
                  m_editor.TextArea.TextView.LineTransformers.Remove(m_colorizer);
               if (m_editor.TextArea.TextView.LineTransformers.Count > 0)
                  m_editor.TextArea.TextView.LineTransformers.Insert(1, m_colorizer);
               else
                  m_editor.TextArea.TextView.LineTransformers.Add(m_colorizer);
            }
            if (m_hl_render != null)
            {
               // Remove-then-add avoids a duplicate registration and puts the match renderer last
               // among background renderers.
               m_editor.TextArea.TextView.BackgroundRenderers.Remove(m_hl_render);
               m_editor.TextArea.TextView.BackgroundRenderers.Add(m_hl_render);
            }
         }
      }

      /// <summary>
      /// Highlighting brush holding one frozen solid color; it serializes only the color as an
      /// invariant string and rebuilds the brush from it.
      /// </summary>
      [Serializable]
      internal class ColorHLBrush : HighlightingBrush, System.Runtime.Serialization.ISerializable
      {
         private readonly SolidColorBrush brush;

         /// <summary>
         /// The caller's brush is frozen in place, so it cannot be modified afterwards.
         /// </summary>
         internal ColorHLBrush(SolidColorBrush brush)
         {
            brush.Freeze();
            this.brush = brush;
         }

         internal ColorHLBrush(Color color)
            : this(new SolidColorBrush(color))
         {
         }

         public override Brush GetBrush(ITextRunConstructionContext context)
         {
            return brush;
         }

         public override string ToString()
         {
            return brush.ToString();
         }

         private ColorHLBrush(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
         {
            this.brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
            this.brush.Freeze();
         }

         void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
         {
            info.AddValue("color", brush.Color.ToString(System.Globalization.CultureInfo.InvariantCulture));
         }
      }
      #endregion

      /// <summary>
      /// Opens or refreshes reserved-string completion when the text just before the caret is a '$'
      /// token inside an unpaired '$', and closes the window otherwise.
      /// </summary>
      void m_editor_TextChanged(object sender, EventArgs e)
      {
         ICSharpCode.AvalonEdit.TextEditor    editor      = sender as ICSharpCode.AvalonEdit.TextEditor;
         DocumentLine                         curr_line;

         if (editor.Document == null)
         {
            /* before setting up the document 'm_editor' comes here and we are starting */
            if (m_completionWindow != null)
               m_completionWindow.Close();
            return;
         }

         try
         {
            curr_line = editor.Document.GetLineByNumber(editor.TextArea.Caret.Line);

            /* get the current token */
            int         caret_offset         = editor.CaretOffset;
            // Scans back from the caret to the nearest '$' or whitespace on the line. For "echo
            // $DA" with the caret at the end it stops on the '$' at index 5, giving token "$DA";
            // stopping on whitespace yields a token starting with that space, which is rejected
            // below.
            while (caret_offset > curr_line.Offset)
            {
               char     c     = editor.Document.GetCharAt(--caret_offset);
               if (c == '$' || char.IsWhiteSpace(c))
                  break;
            }
            string      current_token            = editor.Document.GetText(caret_offset, editor.CaretOffset - caret_offset);

            if (!string.IsNullOrEmpty(current_token) && current_token[0] == '$')
            {
               /* '$' is always 1-st in 'token' */
               List<KeyValuePair<ReservedString, List<int>>> mapping = new List<KeyValuePair<ReservedString, List<int>>>();

               foreach (var grp in ReservedString.Groups)
               {
                  foreach (var rsstr in grp.Value)
                  {
                     IList<string>   kws = rsstr.Keywords;
                     List<int>       kw_ids = new List<int>();

                     for(int i = 0; i < kws.Count; i++)
                     {
                        // Case-insensitive prefix test with the token including its '$', so only
                        // keywords that begin with '$' can match.
                        if (kws[i].StartsWith(current_token, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                           kw_ids.Add(i);
                        }
                     }

                     if (kw_ids.Count > 0)
                     {
                        mapping.Add(new KeyValuePair<ReservedString, List<int>>(rsstr, kw_ids));
                     }
                  }
               }

               if (mapping.Count > 0)
               {
                  string            line     = editor.Document.GetText(curr_line.Offset, curr_line.Length);
                  // close_pos counts '$' signs left of the caret, open_pos is the absolute offset
                  // of the first '$' at or right of it, and cnt counts all '$' on the line.
                  int               right    = editor.CaretOffset - curr_line.Offset;
                  int               cnt      = 0;
                  int               close_pos= 0;
                  int               open_pos = -1;

                  for (int i = 0; i < line.Length; i++)
                  {
                     if (line[i] == '$')
                     {
                        if (i < right)
                           close_pos++;
                        else if (open_pos == -1)
                           open_pos = i + curr_line.Offset;
                        cnt++;
                     }
                  }

                  // && binds tighter than ||: an odd total, or an odd count left of the caret with
                  // a '$' still to the right. For "x $DA$ y" with the caret after "A", cnt is 2
                  // but close_pos is 1 and open_pos is set, so completion opens and will replace
                  // through the closing '$'.
                  if (cnt % 2 != 0 || close_pos % 2 != 0 && open_pos >= 0)
                  {
                     // One window is reused while open; its Closed handler clears the field so the
                     // next popup builds a new one.
                     if (m_completionWindow == null)
                     {
                        m_completionWindow = new CompletionWindow(m_editor.TextArea);

                        // With filtering off, the list shows every item added below rather than
                        // narrowing them itself.
                        m_completionWindow.CompletionList.IsFiltering = false;

                        m_completionWindow.AllowsTransparency = true;
                        m_completionWindow.BorderBrush = System.Windows.Media.Brushes.Black;
                        m_completionWindow.Closed += delegate
                        {
                           m_completionWindow = null;
                        };
                     }

                     IList<ICompletionData> data         = m_completionWindow.CompletionList.CompletionData;
                           
                     data.Clear();

                     foreach (var i in mapping)
                     {
                        foreach (int j in i.Value)
                        {
                           data.Add(new ResStrCompData(i.Key, j));
                        }
                     }

                     // The replaced range starts at the token's '$', and ends at the caret for an
                     // odd total or just past the closing '$' otherwise.
                     m_completionWindow.StartOffset   = caret_offset;
                     m_completionWindow.EndOffset     = cnt % 2 != 0 ? editor.TextArea.Caret.Offset : open_pos + 1;

                     // data is never empty here, since each mapping entry holds at least one
                     // keyword index.
                     m_completionWindow.CompletionList.SelectedItem = data[ 0 ];
                     m_completionWindow.Show();
                     // Returning skips the close below, which runs whenever no completion applies
                     // or an exception was swallowed.
                     return;
                  }
               }
            }
         }
         catch
         {
         }
         
         if (m_completionWindow != null)
            m_completionWindow.Close();
      }

      #region Completion Window

      /// <summary>
      /// Completion item for one keyword of a ReservedString; Keywords and Descriptions are read at
      /// the same index, so they must be parallel lists.
      /// </summary>
      internal class ResStrCompData : ICompletionData
      {
         private ReservedString  m_rstr;
         private int             m_kw_id;

         public ResStrCompData(ReservedString rstr, int kw_id)
         {
            this.m_rstr = rstr;
            this.m_kw_id = kw_id;
         }

         public ImageSource Image
         {
            get { return null; }
         }

         public string Text
         {
            get { return this.m_rstr.Keywords[this.m_kw_id]; }
         }

         // Use this property if you want to show a fancy UIElement in the list.
         public object Content
         {
            get { return this.Text; }
         }

         public object Description
         {
            get { return m_rstr.Descriptions[m_kw_id]; }
         }

         /// <summary>
         /// Priority is 1 when the category type has the General bit set and 0 otherwise.
         /// </summary>
         public double Priority
         {
            get { return (this.m_rstr.Category.Type & ReservedStringGroup.TypeMask.General) == ReservedStringGroup.TypeMask.General ? 1 : 0; }
         }

         /// <summary>
         /// Replaces the completion segment, from the token's '$' to the end offset chosen in
         /// m_editor_TextChanged, with the full keyword.
         /// </summary>
         public void Complete(TextArea textArea, ISegment completionSegment,
             EventArgs insertionRequestEventArgs)
         {
            textArea.Document.Replace(completionSegment.Offset, completionSegment.Length, this.Text);
         }
      }

      #endregion
   }
}
