// Stands in for AvalonEdit's syntax highlighting (ICSharpCode.AvalonEdit.Highlighting): the definition model
// only. No definitions come with this stand-in, so GetDefinition finds none and text shows unhighlighted.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public class HighlightingManager
	{
		private static readonly HighlightingManager instance = new HighlightingManager();

		public static HighlightingManager Instance { get { return instance; } }

		public IHighlightingDefinition GetDefinition(string name)
		{
			// AvalonEdit's manager gives a built-in definition for a registered name such as "C#";
			// this one gives null for every name.
			return null;
		}
	}

	public interface IHighlightingDefinition
	{
		HighlightingRuleSet MainRuleSet { get; }
		IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
		HighlightingColor GetNamedColor(string name);
		HighlightingRuleSet GetNamedRuleSet(string name);
	}

	public class HighlightingRuleSet
	{
		public HighlightingRuleSet()
		{
			Spans = new List<HighlightingSpan>();
			Rules = new List<HighlightingRule>();
		}

		public IList<HighlightingSpan> Spans { get; private set; }
		public IList<HighlightingRule> Rules { get; private set; }
	}

	public class HighlightingSpan
	{
		public Regex StartExpression { get; set; }
		public HighlightingColor StartColor { get; set; }
		public HighlightingColor EndColor { get; set; }
		public HighlightingColor SpanColor { get; set; }
		public HighlightingRuleSet RuleSet { get; set; }
	}

	public class HighlightingRule
	{
		public Regex Regex { get; set; }
		public HighlightingColor Color { get; set; }
	}

	public class HighlightingColor
	{
		public string Name { get; set; }
		public FontWeight? FontWeight { get; set; }
		public HighlightingBrush Foreground { get; set; }
	}

	public abstract class HighlightingBrush
	{
		public abstract Brush GetBrush(ITextRunConstructionContext context);

		public virtual Color? GetColor(ITextRunConstructionContext context)
		{
			var brush = GetBrush(context) as SolidColorBrush;
			return brush != null ? brush.Color : (Color?)null;
		}
	}
}
