/*
 * Draws a half-transparent hint over a text box or editable combo box while the box is empty and,
 * unless ShowWithoutFocus is set, keyboard-focused. The constructor hooks text and focus events on
 * the adorned text box, or on the text box found inside a combo box. Each of those events calls
 * update_visibility, which sets Visibility from the current text and focus. Cleanup unhooks the
 * same handlers, after which update_visibility does nothing. The adorner has a single visual
 * child, a ContentPresenter holding the hint, and is laid out at the adorned control's size.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using VaWPFTheming;

namespace VASnippetEditor
{
	internal class WatermarkAdorner : Adorner
	{
		private readonly ContentPresenter contentPresenter;
		private TextBox adorTextBox;
		private bool showWOFocus = false;

		internal WatermarkAdorner(UIElement adornedElement, object watermark) : base(adornedElement)
		{
			// Clicks pass through the hint to the box underneath, so the user can still place the
			// caret where the hint is drawn.
			this.IsHitTestVisible = false;

			if (adornedElement is TextBox)
			{
				var tb = adornedElement as TextBox;
				tb.TextChanged += this.elm_TextChanged;
				tb.GotKeyboardFocus += this.elm_GotKeyboardFocus;
				tb.LostKeyboardFocus += this.elm_LostKeyboardFocus;
				this.adorTextBox = tb;
			}
			else
			{
				if (adornedElement is ComboBox)
				{
					var cb = adornedElement as ComboBox;
					// For a combo box the hint follows its inner editable text box; if none is
					// found, adorTextBox stays null and visibility is never updated by events.
					TextBox c = WindowHelp.GetChildOfType<TextBox>(cb);
					if (c != null)
					{
						c.TextChanged += this.elm_TextChanged;
						c.GotKeyboardFocus += this.elm_GotKeyboardFocus;
						c.LostKeyboardFocus += this.elm_LostKeyboardFocus;
					}
					this.adorTextBox = c;
				}
			}

			// Create the content of the adorner by the watermark style of the adorned element.
			this.contentPresenter = new ContentPresenter { Content = watermark };
			this.contentPresenter.Opacity = 0.5;
			// Offsets the hint by the control's left and top margin plus padding so it starts near
			// where typed text begins; for example, margin 2 and padding 3 give an offset of 5.
			this.contentPresenter.Margin = new Thickness(Control.Margin.Left + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top, 0, 0);
			// This places the content in the center of *items* controls.
			if ((Control is ItemsControl) && !(Control is ComboBox))
			{
				this.contentPresenter.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				this.contentPresenter.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			}
			// Hide the content when the adorned element have a content or is not focused.
			var binding = new Binding("IsVisible");
			binding.Source = adornedElement;
			binding.Converter = new BooleanToVisibilityConverter();
			this.SetBinding(UIElement.VisibilityProperty, binding);
			if (adornedElement is TextBox || adornedElement is ComboBox)
				update_visibility();
		}

		internal void Cleanup()
		{
			if (this.adorTextBox != null)
			{
				this.adorTextBox.GotKeyboardFocus -= this.elm_GotKeyboardFocus;
				this.adorTextBox.LostKeyboardFocus -= this.elm_LostKeyboardFocus;
				this.adorTextBox.TextChanged -= elm_TextChanged;
				this.adorTextBox = null;
			}
		}

		internal void update_visibility()
		{
			if (this.adorTextBox != null)
			{
		  		// Example: with empty text, no focus and showWOFocus false, show_w_focus is false
		  		// and the hint is Hidden; on focus it becomes Visible; typing "a" hides it again.
		  		bool show_w_focus = (this.showWOFocus || this.adorTextBox.IsKeyboardFocused);
		  		this.Visibility = (!String.IsNullOrEmpty(this.adorTextBox.Text) || !show_w_focus)
		  							? Visibility.Hidden
		  							: Visibility.Visible;
		  		InvalidateVisual();
	  	}
	    }

		public bool ShowWithoutFocus // use this property to display the watermark even if the textbox is not focused
		{
			get { return this.showWOFocus; }
			set { 
				this.showWOFocus = value;
				// Re-evaluates at once so a change to the property takes effect without waiting
				// for a text or focus event.
				update_visibility();
			}
		}

 
		private void elm_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			update_visibility();
		}

		private void elm_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			update_visibility();
		}

		private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			update_visibility();
		}

		private void elm_TextChanged(object sender, TextChangedEventArgs e)
		{
			update_visibility();
		}

		// COMPOSITION CODE BEGINS HERE //

		protected override int VisualChildrenCount
		{
			// There is always exactly one child, the content presenter, so GetVisualChild ignores
			// its index.
			get { return 1; }
		}

		private Control Control
		{
			get { return (Control)this.AdornedElement; }
		}

		// Override the VisualChild-indexer. Here you return your content element.
		protected override Visual GetVisualChild(int index)
		{
			return this.contentPresenter;
		}

		// MeasureOverride method of FrameworkElement, measuring the visual child element
		protected override Size MeasureOverride(Size constraint)
		{
			// Measures the hint against the adorned control's rendered size and reports that size,
			// so the adorner covers the whole control.
			this.contentPresenter.Measure(this.Control.RenderSize);
			return this.Control.RenderSize;
		}

		// ArrangeOverride method of FrameworkElement, arranging all visual child elements
		protected override Size ArrangeOverride(Size finalSize)
		{
			this.contentPresenter.Arrange(new Rect(finalSize));
			return finalSize;
		}
	}
}
