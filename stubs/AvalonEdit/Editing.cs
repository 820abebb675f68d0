// Stands in for AvalonEdit's editing area (ICSharpCode.AvalonEdit.Editing): built on WPF's TextBox, which
// does the typing, selection and clipboard; the TextDocument it shows keeps the text and the undo stack.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
	public class TextArea : TextBox
	{
		private TextDocument document;
		private bool syncing;

		public TextArea()
		{
			AcceptsReturn = true;
			AcceptsTab = true;
			IsUndoEnabled = false;
			Background = Brushes.Transparent;
			BorderThickness = new Thickness(0);
			Caret = new Caret(this);
			TextView = new TextView(this);
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => { if (!IsReadOnly && document != null) document.UndoStack.Undo(); }));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => { if (!IsReadOnly && document != null) document.UndoStack.Redo(); }));
			AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => TextView.InvalidateVisual()));
		}

		public TextView TextView { get; private set; }

		public Caret Caret { get; private set; }

		// null when nothing is selected
		public Selection Selection { get { return SelectionLength > 0 ? new Selection() : null; } }

		public double SelectionCornerRadius { get; set; }
		public Pen SelectionBorder { get; set; }
		public Brush SelectionForeground { get; set; }

		public TextDocument Document
		{
			get { return document; }
			set
			{
				if (document != null)
					document.Changed -= Document_Changed;
				document = value;
				if (document != null)
					document.Changed += Document_Changed;
				Show(document != null ? document.Text : string.Empty, 0);
			}
		}

		// a change made to the document, not typed here: show it, caret after the changed text
		private void Document_Changed(int offset, int insertedLength)
		{
			if (!syncing)
				Show(document.Text, offset + insertedLength);
			TextView.InvalidateVisual();
		}

		private void Show(string text, int caret)
		{
			syncing = true;
			try
			{
				Text = text;
				CaretIndex = Math.Min(caret, text.Length);
			}
			finally
			{
				syncing = false;
			}
		}

		// a change typed here: hand it to the document as one replace
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (syncing || document == null)
				return;
			string was = document.Text, now = Text;
			int start = 0, end = 0;
			while (start < was.Length && start < now.Length && was[start] == now[start])
				start++;
			while (end < was.Length - start && end < now.Length - start && was[was.Length - 1 - end] == now[now.Length - 1 - end])
				end++;
			syncing = true;
			try
			{
				document.Replace(start, was.Length - start - end, now.Substring(start, now.Length - start - end));
			}
			finally
			{
				syncing = false;
			}
		}

		internal TextViewPosition? PositionAt(Point point, bool snapToText)
		{
			int offset = GetCharacterIndexFromPoint(point, snapToText);
			if (offset < 0 || document == null)
				return null;
			return new TextViewPosition(document.GetLocation(offset));
		}
	}

	public sealed class Caret
	{
		private readonly TextArea textArea;

		internal Caret(TextArea textArea) { this.textArea = textArea; }

		public int Offset { get { return textArea.CaretIndex; } }
		public TextViewPosition Position { get { return new TextViewPosition(textArea.Document.GetLocation(Offset)); } }
		public int Line { get { return Position.Line; } }
	}

	// The selected text of a TextArea.
	public sealed class Selection
	{
		internal Selection() { }
	}
}
