// Stands in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document): the text of a document,
// its lines and offsets, replacing text, change notification and an undo stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ICSharpCode.AvalonEdit.Document
{
	public interface ISegment
	{
		int Offset { get; }
		int Length { get; }
		int EndOffset { get; }
	}

	public interface ITextSource
	{
		string Text { get; }
	}

	public struct TextLocation : IEquatable<TextLocation>
	{
		public TextLocation(int line, int column) { Line = line; Column = column; }

		public int Line { get; private set; }
		public int Column { get; private set; }

		public bool Equals(TextLocation other) { return Line == other.Line && Column == other.Column; }
		public override bool Equals(object obj) { return obj is TextLocation && Equals((TextLocation)obj); }
		public override int GetHashCode() { return Line * 1000003 + Column; }
		public static bool operator ==(TextLocation a, TextLocation b) { return a.Equals(b); }
		public static bool operator !=(TextLocation a, TextLocation b) { return !a.Equals(b); }
	}

	// A line of a document: Offset and Length cover its text without the line break.
	public sealed class DocumentLine : ISegment
	{
		internal DocumentLine(int lineNumber, int offset, int length) { LineNumber = lineNumber; Offset = offset; Length = length; }

		public int LineNumber { get; private set; }
		public int Offset { get; private set; }
		public int Length { get; private set; }
		public int EndOffset { get { return Offset + Length; } }
	}

	public static class TextUtilities
	{
		public static string NormalizeNewLines(string input, string newLine)
		{
			return input == null ? null : Regex.Replace(input, "\r\n|\r|\n", newLine);
		}
	}

	/// <summary>
	/// Unlike AvalonEdit's TextDocument, this one does no owner-thread check, and it finds a line
	/// by scanning the whole text on every lookup instead of keeping a line tree.
	/// </summary>
	public sealed class TextDocument : ITextSource
	{
		private string text = string.Empty;

		public TextDocument() { UndoStack = new UndoStack(this); }

		public TextDocument(ITextSource source) : this() { text = source.Text; }

		public event EventHandler TextChanged;

		// offset and inserted length of each change, for the editor showing the document
		internal event Action<int, int> Changed;

		public UndoStack UndoStack { get; private set; }

		public string Text
		{
			get { return text; }
			set { Replace(0, text.Length, value ?? string.Empty); }
		}

		public int TextLength { get { return text.Length; } }

		public char GetCharAt(int offset) { return text[offset]; }

		public string GetText(int offset, int length) { return text.Substring(offset, length); }

		public string GetText(ISegment segment) { return GetText(segment.Offset, segment.Length); }

		// replacing nothing with nothing changes nothing: no undo step, no events
		public void Replace(int offset, int length, string newText)
		{
			if (length == 0 && newText.Length == 0)
				return;
			string removed = text.Substring(offset, length);
			text = text.Remove(offset, length).Insert(offset, newText);
			UndoStack.Push(offset, removed, newText);
			if (Changed != null)
				Changed(offset, newText.Length);
			if (TextChanged != null)
				TextChanged(this, EventArgs.Empty);
		}

		private IEnumerable<DocumentLine> Lines()
		{
			int number = 1, start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\r' || text[i] == '\n')
				{
					yield return new DocumentLine(number++, start, i - start);
					if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					start = i + 1;
				}
			}
			yield return new DocumentLine(number, start, text.Length - start);
		}

		public DocumentLine GetLineByNumber(int number)
		{
			if (number < 1)
				throw new ArgumentOutOfRangeException("number");
			return Lines().ElementAt(number - 1);
		}

		public DocumentLine GetLineByOffset(int offset)
		{
			if (offset < 0 || offset > text.Length)
				throw new ArgumentOutOfRangeException("offset");
			return Lines().Last(line => line.Offset <= offset);
		}

		// lines and columns count from 1
		public TextLocation GetLocation(int offset)
		{
			DocumentLine line = GetLineByOffset(offset);
			return new TextLocation(line.LineNumber, offset - line.Offset + 1);
		}

		public int GetOffset(TextLocation location)
		{
			DocumentLine line = GetLineByNumber(location.Line);
			return line.Offset + Math.Max(0, Math.Min(location.Column - 1, line.Length));
		}
	}

	// Every change of its document, undone and redone in order; a new change drops what was undone.
	public sealed class UndoStack
	{
		private readonly TextDocument document;
		private readonly List<Tuple<int, string, string>> undo = new List<Tuple<int, string, string>>();
		private readonly List<Tuple<int, string, string>> redo = new List<Tuple<int, string, string>>();
		private bool applying;

		internal UndoStack(TextDocument document) { this.document = document; }

		public bool CanUndo { get { return undo.Count > 0; } }
		public bool CanRedo { get { return redo.Count > 0; } }

		internal void Push(int offset, string removed, string inserted)
		{
			if (applying)
				return;
			undo.Add(Tuple.Create(offset, removed, inserted));
			redo.Clear();
		}

		/// <summary>
		/// Undo and Redo return nothing here and do nothing when their list is empty; AvalonEdit's
		/// return whether a step was taken, and its stack also groups changes, which this one never
		/// does.
		/// </summary>
		public void Undo() { Move(undo, redo, true); }

		public void Redo() { Move(redo, undo, false); }

		private void Move(List<Tuple<int, string, string>> from, List<Tuple<int, string, string>> to, bool back)
		{
			if (from.Count == 0)
				return;
			var change = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			applying = true;
			try
			{
				if (back)
					document.Replace(change.Item1, change.Item3.Length, change.Item2);
				else
					document.Replace(change.Item1, change.Item2.Length, change.Item3);
			}
			finally
			{
				applying = false;
			}
			to.Add(change);
		}

		public void ClearAll()
		{
			undo.Clear();
			redo.Clear();
		}
	}
}
