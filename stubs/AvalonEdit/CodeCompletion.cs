// Stands in for AvalonEdit's code completion (ICSharpCode.AvalonEdit.CodeCompletion): a window under the caret
// listing completion data; Up/Down choose, Enter/Tab or a double click complete, Escape closes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
	public interface ICompletionData
	{
		// shown in the list
		object Content { get; }
		void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
	}

	public class CompletionList : ListBox
	{
		public CompletionList()
		{
			CompletionData = new ObservableCollection<ICompletionData>();
			ItemsSource = CompletionData;
			DisplayMemberPath = "Content";
		}

		public IList<ICompletionData> CompletionData { get; private set; }

		// filtering the list by the typed text; this stand-in always shows the whole list
		public bool IsFiltering { get; set; }
	}

	public class CompletionWindow : Window
	{
		private sealed class Segment : ISegment
		{
			public Segment(int offset, int length) { Offset = offset; Length = length; }
			public int Offset { get; private set; }
			public int Length { get; private set; }
			public int EndOffset { get { return Offset + Length; } }
		}

		private readonly TextArea textArea;

		public CompletionWindow(TextArea textArea)
		{
			this.textArea = textArea;
			CompletionList = new CompletionList();
			Content = CompletionList;
			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;
			ShowActivated = false;
			ShowInTaskbar = false;
			SizeToContent = SizeToContent.WidthAndHeight;
			MaxHeight = 300;
			BorderThickness = new Thickness(1);
			Owner = Window.GetWindow(textArea);
			CompletionList.MouseDoubleClick += (s, e) => Complete(e);
			textArea.PreviewKeyDown += TextArea_PreviewKeyDown;
			Closed += (s, e) => textArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
		}

		public CompletionList CompletionList { get; private set; }

		// the text the chosen item replaces
		public int StartOffset { get; set; }
		/// <summary>
		/// Both default to 0 in this stub, whereas AvalonEdit starts them at the caret offset and
		/// moves EndOffset as text is typed.
		/// </summary>
		public int EndOffset { get; set; }

		public new void Show()
		{
			Point p = textArea.PointToScreen(textArea.GetRectFromCharacterIndex(textArea.CaretIndex).BottomLeft);
			PresentationSource source = PresentationSource.FromVisual(textArea);
			if (source != null)
				p = source.CompositionTarget.TransformFromDevice.Transform(p);
			Left = p.X;
			Top = p.Y;
			base.Show();
		}

		/// <summary>
		/// Only Up, Down, Enter, Tab and Escape are handled here; AvalonEdit's list also pages with
		/// PageUp, PageDown, Home and End.
		/// </summary>
		private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
				case Key.Down:
					int index = CompletionList.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
					CompletionList.SelectedIndex = Math.Max(0, Math.Min(CompletionList.Items.Count - 1, index));
					CompletionList.ScrollIntoView(CompletionList.SelectedItem);
					break;
				case Key.Enter:
				case Key.Tab:
					Complete(e);
					break;
				case Key.Escape:
					Close();
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		private void Complete(EventArgs e)
		{
			var data = CompletionList.SelectedItem as ICompletionData;
			Close();
			if (data != null)
				data.Complete(textArea, new Segment(StartOffset, EndOffset - StartOffset), e);
		}
	}
}
