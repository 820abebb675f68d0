/*
 * Click-to-edit text control. It shows a label until the label is clicked, then shows an edit box
 * in the same spot and moves focus to it. Losing focus or pressing Return hides the box and shows
 * the label again. Return also copies the box's text into Text, which raises TextChanged. The
 * handlers find their partner element by position in the shared parent Grid: the label is child 0
 * and the edit box is child 1.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DradaVia.VaDebuggerTools
{
    partial class ClickToEditTextboxControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Changing Text raises the bubbling TextChanged routed event through
        /// OnTextChangedCallBack once the user has opened the edit box (the value a binding first
        /// gives raises nothing), so both the label and the edit box follow this one value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextProperty =
            System.Windows.DependencyProperty.Register("Text", typeof(String), typeof(ClickToEditTextboxControl),
            new System.Windows.UIPropertyMetadata(new PropertyChangedCallback(OnTextChangedCallBack)));

        public static readonly System.Windows.RoutedEvent TextChangedEvent =
            System.Windows.EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(ClickToEditTextboxControl));

        /// <summary>
        /// Handler signature for TextChanged, whose arguments carry the old and new text.
        /// </summary>
        public delegate void TextChangedEventHandler(Object sender, TextChangedRoutedEventArgs args);

        /// <summary>
        /// False until the label is first clicked, and never reset after that. Text changes that
        /// arrive before the first click raise no TextChanged.
        /// </summary>
        private bool edited;

        public ClickToEditTextboxControl()
        {
            InitializeComponent();
        }

        public String Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        private static void OnTextChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ClickToEditTextboxControl control = sender as ClickToEditTextboxControl;
            // OldText is passed as null here, and NewText is the current Text.
            if (control != null && control.edited) control.RaiseEvent(new TextChangedRoutedEventArgs(control, TextChangedEvent, null, control.Text));
        }

        /// <summary>
        /// Handlers attached here run for the bubbling event on this control and on its ancestors.
        /// </summary>
        public event RoutedEventHandler TextChanged { add { AddHandler(TextChangedEvent, value); } remove { RemoveHandler(TextChangedEvent, value); } }

        private void textBoxName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The casts require the sender's parent to be a Grid with the label as its first
            // child; any other layout throws InvalidCastException.
            TextBlock text = (TextBlock)((Grid)((TextBox)sender).Parent).Children[0];
            text.Visibility = System.Windows.Visibility.Visible;
            ((TextBox)sender).Visibility = System.Windows.Visibility.Collapsed;
        }

        private void textBlockName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The edit box must be the second child of the same Grid as the clicked label.
            TextBox txtBox = (TextBox)((Grid)((TextBlock)sender).Parent).Children[1];
            edited = true;
            txtBox.Visibility = System.Windows.Visibility.Visible;
            ((TextBlock)sender).Visibility = System.Windows.Visibility.Collapsed;
            // Focus is queued on the dispatcher instead of being called directly. It then runs
            // after this handler returns, once the box has been made visible.
            txtBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                txtBox.Focus();
            }));
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Keyboard.ClearFocus();
                // This is called directly with the TextBox as sender, so the label is shown again
                // even if no LostFocus event follows.
                textBoxName_LostFocus(sender, null); // required to fix issue when changed event doedn't fire.
                TextBox txtBox = sender as TextBox;
                // Only a TextBox sender copies its text into Text, which is what raises
                // TextChanged.
                if (txtBox != null)
                    Text = txtBox.Text;
            }
        }

    }

    /// <summary>
    /// Routed event arguments for TextChanged, holding the text before and after the change.
    /// </summary>
    internal class TextChangedRoutedEventArgs : RoutedEventArgs
    {
        public string OldText { get; private set; }
        public string NewText { get; private set; }

        public TextChangedRoutedEventArgs(object source, RoutedEvent routedEvent, string oldText, string newText)
            : base(routedEvent, source)
        {
            this.OldText = oldText;
            this.NewText = newText;
        }
    }
}
