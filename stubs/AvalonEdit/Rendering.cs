// Stands in for AvalonEdit's rendering (ICSharpCode.AvalonEdit.Rendering). No drawing engine: the TextView lies
// beneath its TextArea's text and draws only its background renderers; line transformers are kept, not run.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
	public enum KnownLayer { Selection }

	public enum VisualYPosition { TextBottom }

	public interface IBackgroundRenderer
	{
		KnownLayer Layer { get; }
		void Draw(TextView textView, DrawingContext drawingContext);
	}

	public interface IVisualLineTransformer
	{
	}

	public interface ITextRunConstructionContext
	{
		TextDocument Document { get; }
	}

	public class TextView : FrameworkElement
	{
		internal TextView(TextArea textArea)
		{
			TextArea = textArea;
			IsHitTestVisible = false;
			LineTransformers = new List<IVisualLineTransformer>();
			BackgroundRenderers = new List<IBackgroundRenderer>();
		}

		internal TextArea TextArea { get; private set; }

		public TextDocument Document { get { return TextArea.Document; } }

		public IList<IVisualLineTransformer> LineTransformers { get; private set; }

		public IList<IBackgroundRenderer> BackgroundRenderers { get; private set; }

		public Pen ColumnRulerPen { get; set; }

		public Vector ScrollOffset { get { return new Vector(TextArea.HorizontalOffset, TextArea.VerticalOffset); } }

		// the character nearest a point of the scrolled text (a point of the view plus ScrollOffset)
		public TextViewPosition? GetPosition(Point visualPosition)
		{
			return TextArea.PositionAt(visualPosition - ScrollOffset, true);
		}

		// where a position shows in the view: the left of its character, at the bottom of its text
		public Point GetVisualPosition(TextViewPosition position, VisualYPosition yPositionMode)
		{
			return TextArea.GetRectFromCharacterIndex(Document.GetOffset(position.Location)).BottomLeft;
		}

		public void Redraw(int offset, int length, DispatcherPriority redrawPriority)
		{
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			foreach (IBackgroundRenderer renderer in BackgroundRenderers)
				renderer.Draw(this, drawingContext);
		}
	}

	public static class BackgroundGeometryBuilder
	{
		// the rectangles of a segment's text in the view, one per row it covers
		public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment, bool extendToFullWidthAtLineEnd = false)
		{
			TextArea area = textView.TextArea;
			string text = area.Text;
			Rect row = area.GetRectFromCharacterIndex(segment.Offset);
			for (int i = segment.Offset; i < segment.EndOffset && i < text.Length; i++)
			{
				if (text[i] == '\r' || text[i] == '\n')
					continue;
				Rect c = Rect.Union(area.GetRectFromCharacterIndex(i), area.GetRectFromCharacterIndex(i, true));
				if (c.Top != row.Top)
				{
					if (!row.IsEmpty)
						yield return row;
					row = c;
				}
				else
					row.Union(c);
			}
			if (!row.IsEmpty)
				yield return row;
		}
	}

	// Colours parts of lines; this stand-in builds no visual lines, so nothing calls ColorizeLine.
	public abstract class DocumentColorizingTransformer : IVisualLineTransformer
	{
		protected ITextRunConstructionContext CurrentContext { get; private set; }

		protected abstract void ColorizeLine(DocumentLine line);

		// applies a change to the element covering startOffset to endOffset
		protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
		{
			action(new VisualLineElement());
		}
	}

	public class VisualLineElement
	{
		internal VisualLineElement() { TextRunProperties = new VisualLineElementRunProperties(); }

		public VisualLineElementRunProperties TextRunProperties { get; private set; }
	}

	public class VisualLineElementRunProperties
	{
		internal VisualLineElementRunProperties()
		{
			Typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
		}

		public Typeface Typeface { get; private set; }
		public Brush ForegroundBrush { get; private set; }

		public void SetTypeface(Typeface typeface) { Typeface = typeface; }
		public void SetForegroundBrush(Brush brush) { ForegroundBrush = brush; }
	}
}
