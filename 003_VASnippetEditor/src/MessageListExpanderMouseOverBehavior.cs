/*
 * Tracks where the mouse sits over a Control relative to one of its children and reports it
 * through three attached flags: good, exact and wrong. Setting the Type property hooks mouse-move,
 * mouse-leave and unload handlers, and each move recomputes the flags from the pointer position
 * relative to the first child of that type. The CancelLeftClickOnWrong property separately hooks
 * preview button handlers that swallow left clicks while the wrong flag is set. On unload every
 * handler is removed, and on the next load they are re-attached from the current property values,
 * so the order is set, unload, then load again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VaWPFTheming;

namespace VASnippetEditor
{
    public static class MessageListExpanderMouseOverBehavior
    {
        /// <summary>
        /// The three flags are written by the mouse handlers below for triggers or bindings to
        /// read, and they stay at the default false until the first mouse move.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverGood =
            DependencyProperty.RegisterAttached("IsMouseOverGood", typeof(bool), typeof(MessageListExpanderMouseOverBehavior), new UIPropertyMetadata(false));

        public static bool GetIsMouseOverGood(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverGood);
        }

        public static void SetIsMouseOverGood(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverGood, value);
        }

        public static readonly DependencyProperty IsMouseOverWrong =
            DependencyProperty.RegisterAttached("IsMouseOverWrong", typeof(bool), typeof(MessageListExpanderMouseOverBehavior), new UIPropertyMetadata(false));

        public static bool GetIsMouseOverWrong(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverWrong);
        }

        public static void SetIsMouseOverWrong(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverWrong, value);
        }

        public static readonly DependencyProperty IsMouseOverExact =
            DependencyProperty.RegisterAttached("IsMouseOverExact", typeof(bool), typeof(MessageListExpanderMouseOverBehavior), new UIPropertyMetadata(false));

        public static bool GetIsMouseOverExact(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverExact);
        }

        public static void SetIsMouseOverExact(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverExact, value);
        }

        /// <summary>
        /// A non-null type turns tracking on for a Control; setting it back to null removes every
        /// handler, including the click-cancelling ones.
        /// </summary>
        public static DependencyProperty Type = DependencyProperty.RegisterAttached("Type", typeof(System.Type), typeof(MessageListExpanderMouseOverBehavior), new UIPropertyMetadata(null, TypeChanged));

        public static System.Type GetType(DependencyObject obj)
        {
            return (System.Type)obj.GetValue(Type);
        }

        public static void SetType(DependencyObject obj, System.Type value)
        {
            obj.SetValue(Type, value);
        }

        private static void TypeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Control ctrl = sender as Control;

            if (ctrl != null)
            {
                if (e.NewValue != null)
                {
                    ctrl.MouseMove += new MouseEventHandler(control_MouseMove);
                    ctrl.MouseLeave += new MouseEventHandler(control_MouseLeave);
                    // Unloaded is hooked so the handlers can be dropped while the control is out
                    // of the tree and restored when it loads again.
                    ctrl.Unloaded += new RoutedEventHandler(control_Unloaded);
                }
                else
                {
                    // Removing with a fresh delegate works because delegates to the same static
                    // method compare equal, and removing one that was never added does nothing.
                    ctrl.MouseMove -= new MouseEventHandler(control_MouseMove);
                    ctrl.MouseLeave -= new MouseEventHandler(control_MouseLeave);
                    ctrl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                    ctrl.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                    ctrl.Unloaded -= new RoutedEventHandler(control_Unloaded);
                }
            }
        }

        /// <summary>
        /// The wrong flag that this reads is only updated by the mouse-move handler, which the Type
        /// property hooks up.
        /// </summary>
        public static DependencyProperty CancelLeftClickOnWrong =
            DependencyProperty.RegisterAttached("CancelLeftClickOnWrong", typeof(bool), typeof(MessageListExpanderMouseOverBehavior), new UIPropertyMetadata(false, new PropertyChangedCallback(CancelLeftClickOnWrongChanged)));

        public static bool GetCancelLeftClickOnWrong(DependencyObject obj)
        {
            return (bool)obj.GetValue(CancelLeftClickOnWrong);
        }

        public static void SetCancelLeftClickOnWrong(DependencyObject obj, bool value)
        {
            obj.SetValue(CancelLeftClickOnWrong, value);
        }

        private static void CancelLeftClickOnWrongChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as Control;
            if (ctrl != null)
            {
                // true.Equals treats a null or any value other than a boxed true as off.
                if (true.Equals(e.NewValue))
                {
                    ctrl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                    ctrl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                    ctrl.Unloaded += new RoutedEventHandler(control_Unloaded);
                }
                else
                {
                    ctrl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                    ctrl.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                }

            }
        }

        private static void control_Unloaded(object s, RoutedEventArgs ae)
        {
            var ctrl = s as Control;
            if (ctrl != null)
            {
                // Detaches everything so the unloaded control receives none of these events.
                ctrl.MouseMove -= new MouseEventHandler(control_MouseMove);
                ctrl.MouseLeave -= new MouseEventHandler(control_MouseLeave);
                ctrl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                ctrl.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(control_PreviewMouseLeftButton);
                ctrl.Unloaded -= new RoutedEventHandler(control_Unloaded);
                // Removing before adding keeps repeated unloads from stacking the Loaded handler.
                ctrl.Loaded -= new RoutedEventHandler(control_Loaded);
                ctrl.Loaded += new RoutedEventHandler(control_Loaded);
            }
        }

        // loaded again: the handlers come back as the attached properties stand
        private static void control_Loaded(object s, RoutedEventArgs ae)
        {
            var ctrl = (Control)s;
            // It unhooks itself first so the replay runs once per reload; the old values null and
            // false make each callback see the current value as newly set.
            ctrl.Loaded -= new RoutedEventHandler(control_Loaded);
            TypeChanged(ctrl, new DependencyPropertyChangedEventArgs(Type, null, ctrl.GetValue(Type)));
            CancelLeftClickOnWrongChanged(ctrl, new DependencyPropertyChangedEventArgs(CancelLeftClickOnWrong, false, ctrl.GetValue(CancelLeftClickOnWrong)));
        }

        private static void control_MouseLeave(object s, MouseEventArgs ea)
        {
            var ctrl = s as Control;
            if (ctrl != null)
            {
                // Leaving the control clears all three flags so no state from the last move
                // survives.
                ctrl.SetValue(IsMouseOverExact, false);
                ctrl.SetValue(IsMouseOverGood, false);
                ctrl.SetValue(IsMouseOverWrong, false);
            }
        }

        private static void control_PreviewMouseLeftButton(object s, MouseEventArgs ea)
        {
            var ctrl = s as Control;
            if (ctrl != null)
            {
                // A click in the wrong zone is stopped at the preview stage and never reaches the
                // control's own left-button handling.
                ea.Handled = (bool)ctrl.GetValue(IsMouseOverWrong);
            }
        }

        private static void control_MouseMove(object s, MouseEventArgs ea)
        {
            var ctrl = s as Control;
            if (ctrl != null)
            {
                var childType = ctrl.GetValue(Type) as System.Type;
                if (childType != null)
                {
                    // The child must be an IInputElement so that the pointer position and
                    // IsMouseOver can be read relative to it.
                    var child = WindowHelp.GetChildOfType(ctrl, childType) as IInputElement;
                    if (child != null)
                    {
                        var mousePos = Mouse.GetPosition(child);

                        // Positions are relative to the child's top-left corner: at X -5 the
                        // pointer is left of the child and counts as good; at X 20 over the child
                        // it is exact; at X 20 but outside the child's bounds, for example below
                        // it, it is wrong.
                        ctrl.SetValue(IsMouseOverGood, mousePos.X < 0);
                        ctrl.SetValue(IsMouseOverExact, child.IsMouseOver);
                        ctrl.SetValue(IsMouseOverWrong, mousePos.X >= 0 && !child.IsMouseOver);
                        return;
                    }
                }
                // With no type or no matching child, the whole control counts as good and the
                // wrong flag stays false, so no click is cancelled.
                ctrl.SetValue(IsMouseOverExact, false);
                ctrl.SetValue(IsMouseOverGood, true);
                ctrl.SetValue(IsMouseOverWrong, false);
            }
        }
    }
}
