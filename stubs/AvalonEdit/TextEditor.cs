// Stands in for AvalonEdit's TextEditor control (ICSharpCode.AvalonEdit): a TextArea (a WPF TextBox)
// showing a TextDocument, with the TextView beneath it for background renderers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
	// A place in the text: Line and Column count from 1.
	public struct TextViewPosition
	{
		public TextViewPosition(TextLocation location) : this() { Location = location; }

		public TextLocation Location { get; private set; }
		public int Line { get { return Location.Line; } }
		public int Column { get { return Location.Column; } }
	}

	// View options; this stand-in keeps them but draws no ruler or whitespace marks.
	public class TextEditorOptions
	{
		public int ColumnRulerPosition { get; set; }
		public bool ShowColumnRuler { get; set; }
		public bool ShowTabs { get; set; }
		public bool ShowSpaces { get; set; }
		public bool ShowEndOfLine { get; set; }
	}

	public class TextEditor : ContentControl
	{
		private readonly DispatcherTimer hoverTimer = new DispatcherTimer();

		public TextEditor()
		{
			TextArea = new TextArea();
			Options = new TextEditorOptions();
			var grid = new Grid();
			grid.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });
			grid.Children.Add(TextArea.TextView);
			grid.Children.Add(TextArea);
			Content = grid;
			Background = SystemColors.WindowBrush;
			TextArea.SetBinding(ContextMenuProperty, new Binding("ContextMenu") { Source = this });

			hoverTimer.Interval = SystemParameters.MouseHoverTime;
			hoverTimer.Tick += delegate
			{
				hoverTimer.Stop();
				if (MouseHover != null)
					MouseHover(this, new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount));
			};
			MouseMove += delegate { hoverTimer.Stop(); hoverTimer.Start(); };
			MouseLeave += delegate { hoverTimer.Stop(); };

			Document = new TextDocument();
		}

		// raised when the document's text changes and when another document is set
		public event EventHandler TextChanged;

		// raised when the mouse rests over the editor
		public event MouseEventHandler MouseHover;

		public TextArea TextArea { get; private set; }

		public TextEditorOptions Options { get; private set; }

		/// <summary>
		/// Only stored in this stub: in AvalonEdit, setting a highlighting definition colours the
		/// text, while here nothing reads it.
		/// </summary>
		public IHighlightingDefinition SyntaxHighlighting { get; set; }

		/// <summary>
		/// A plain property in this stub with no margin behind it, unlike AvalonEdit, which shows
		/// or hides a line number margin as it is set.
		/// </summary>
		public bool ShowLineNumbers { get; set; }

		public Brush LineNumbersForeground { get; set; }

		public TextDocument Document
		{
			get { return TextArea.Document; }
			set
			{
				if (TextArea.Document != null)
					TextArea.Document.TextChanged -= Document_TextChanged;
				TextArea.Document = value;
				if (value != null)
					value.TextChanged += Document_TextChanged;
				Document_TextChanged(this, EventArgs.Empty);
			}
		}

		private void Document_TextChanged(object sender, EventArgs e)
		{
			if (TextChanged != null)
				TextChanged(this, e);
		}

		public string Text
		{
			get { return Document.Text; }
			set { Document.Text = value; }
		}

		public bool IsReadOnly
		{
			get { return TextArea.IsReadOnly; }
			set { TextArea.IsReadOnly = value; }
		}

		public bool WordWrap
		{
			get { return TextArea.TextWrapping == TextWrapping.Wrap; }
			set { TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get { return TextArea.HorizontalScrollBarVisibility; }
			set { TextArea.HorizontalScrollBarVisibility = value; }
		}

		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get { return TextArea.VerticalScrollBarVisibility; }
			set { TextArea.VerticalScrollBarVisibility = value; }
		}

		/// <summary>
		/// Read-only in this stub, while AvalonEdit's CaretOffset can also be set to move the
		/// caret.
		/// </summary>
		public int CaretOffset { get { return TextArea.CaretIndex; } }

		public int SelectionStart
		{
			get { return TextArea.SelectionStart; }
			set { TextArea.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return TextArea.SelectionLength; }
			set { TextArea.SelectionLength = value; }
		}

		public string SelectedText
		{
			get { return TextArea.SelectedText; }
			set { TextArea.SelectedText = value; }
		}

		public void Select(int start, int length) { TextArea.Select(start, length); }
		public void SelectAll() { TextArea.SelectAll(); }
		public void Cut() { TextArea.Cut(); }
		public void Copy() { TextArea.Copy(); }
		public void Paste() { TextArea.Paste(); }

		public bool CanUndo { get { return Document != null && Document.UndoStack.CanUndo; } }
		public bool CanRedo { get { return Document != null && Document.UndoStack.CanRedo; } }
		public void Undo() { if (Document != null) Document.UndoStack.Undo(); }
		public void Redo() { if (Document != null) Document.UndoStack.Redo(); }

		// the editor itself is not focusable: focus goes to its text area
		public new bool Focus() { return TextArea.Focus(); }

		// line counts from 1
		public void ScrollToLine(int line)
		{
			int index = Math.Min(line, TextArea.LineCount) - 1;
			if (index >= 0)
				TextArea.ScrollToLine(index);
		}

		// the position of the character under a point relative to the editor, if any
		public TextViewPosition? GetPositionFromPoint(Point point)
		{
			return TextArea.PositionAt(TranslatePoint(point, TextArea), false);
		}
	}
}
