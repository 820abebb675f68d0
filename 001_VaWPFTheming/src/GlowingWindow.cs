/*
 * A WPF window base that, when IsThemed is set, removes the native border, uses its template's
 * caption bar and buttons, and after the first render wraps itself in a native glow frame coloured
 * from the main window's active and inactive border resources. The work is split across the window
 * lifecycle. OnSourceInitialized makes the window borderless, or for unthemed windows applies the
 * system menu, as soon as the handle exists. OnApplyTemplate caches the caption buttons.
 * OnContentRendered builds the glow. The minimize and maximize properties keep the system menu and
 * the cached buttons in step whenever they change. Dialog OK and Cancel buttons get their default
 * and cancel roles only while the window is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Windows.Shell;
using Microsoft.VisualStudio.Shell;
using System.Windows.Automation;
using Microsoft.VisualStudio.Shell.Interop;
using VaWPFTheming.WindowGlow;
using IntSize = System.Drawing.Size;

namespace VaWPFTheming
{
    public class GlowingWindow : Window
    {
        #region ThemedWindow Definition

        /// <summary>
        /// The default grip size is 12. AffectsParentArrange makes a change re-run the parent's
        /// arrange pass. LengthConverter lets XAML give the value with a unit suffix instead of
        /// plain device-independent pixels.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public static readonly DependencyProperty ResizeGripSizeProperty = DependencyProperty.RegisterAttached(
            "ResizeGripSize",
            typeof(double),
            typeof(GlowingWindow),
            new FrameworkPropertyMetadata((double)12, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        [TypeConverter(typeof(LengthConverter))]
        public double ResizeGripSize
        {
            get
            {
                return (double)GetValue(ResizeGripSizeProperty);
            }
            set
            {
                SetValue(ResizeGripSizeProperty, value);
            }
        }

        // Determines if we prohibit minimizing the window.
        public static readonly DependencyProperty MinimizeEnabledProperty = DependencyProperty.RegisterAttached(
            "MinimizeEnabled", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(false, OnMinMaxEnabledChanged));
        public bool MinimizeEnabled
        {
            get { return (bool)GetValue(MinimizeEnabledProperty); }
            set { SetValue(MinimizeEnabledProperty, value); }
        }
        // Determines if we prohibit maximizing the window.
        public static readonly DependencyProperty MaximizeEnabledProperty = DependencyProperty.RegisterAttached(
            "MaximizeEnabled", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(false, OnMinMaxEnabledChanged));
        public bool MaximizeEnabled
        {
            get { return (bool)GetValue(MaximizeEnabledProperty); }
            set { SetValue(MaximizeEnabledProperty, value); }
        }
        /// <summary>
        /// Both min and max properties share this callback. It reads both current values rather
        /// than e.NewValue, so one call updates the system menu and both buttons. Before the handle
        /// exists the system menu is skipped, and before the template is applied the buttons are
        /// null; OnApplyTemplate picks up the values later in that case.
        /// </summary>
        static void OnMinMaxEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            GlowingWindow wnd = sender as GlowingWindow;
            if (wnd != null)
            {
                bool window_created = new WindowInteropHelper(wnd).Handle != IntPtr.Zero;
                if (window_created)
                {
                    WindowHelp.SetSysMenu(wnd, wnd.MinimizeEnabled, wnd.MaximizeEnabled);
                }
                if (wnd.m_themed_minimize_button != null)
                {
                    wnd.m_themed_minimize_button.Visibility = wnd.MinimizeEnabled ? Visibility.Visible : Visibility.Collapsed;
                }
                if (wnd.m_themed_maximize_button != null)
                {
                    wnd.m_themed_maximize_button.Visibility = wnd.MaximizeEnabled ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        // Determines if we have themed window style.
        public static readonly DependencyProperty IsThemedProperty = DependencyProperty.RegisterAttached(
            "IsThemed", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(false));
        public bool IsThemed
        {
            get { return (bool)GetValue(IsThemedProperty); }
            set { SetValue(IsThemedProperty, value); }
        }
        // Determines if we show close button in caption.
        public static readonly DependencyProperty ThemedCloseButtonVisibleProperty = DependencyProperty.RegisterAttached(
            "ThemedCloseButtonVisible", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(true));
        public bool ThemedCloseButtonVisible
        {
            get { return (bool)GetValue(ThemedCloseButtonVisibleProperty); }
            set { SetValue(ThemedCloseButtonVisibleProperty, value); }
        }
        // Determines if we show help button in caption.
        public static readonly DependencyProperty ThemedHelpButtonVisibleProperty = DependencyProperty.RegisterAttached(
            "ThemedHelpButtonVisible", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(true));
        public bool ThemedHelpButtonVisible
        {
            get { return (bool)GetValue(ThemedHelpButtonVisibleProperty); }
            set { SetValue(ThemedHelpButtonVisibleProperty, value); }
        }

        public static readonly DependencyProperty HasGlowProperty = DependencyProperty.RegisterAttached(
            "HasGlow", typeof(bool), typeof(GlowingWindow), new UIPropertyMetadata(false));
        public bool HasGlow
        {
            get { return (bool)GetValue(HasGlowProperty); }
            set { SetValue(HasGlowProperty, value); }
        }
        /// <summary>
        /// The maximize command toggles between Maximized and Normal. The help command's CanExecute
        /// is true only when the subclass implements IHelpWindow, so ShowHelp's cast in Executed
        /// cannot fail while that check is honoured.
        /// </summary>
        public GlowingWindow()
        {
            ThemeContext.AttachWindow(this);
            // The commands of the themed template's caption buttons.
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => WindowState = WindowState.Minimized));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized));
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => Close()));
            CommandBindings.Add(new CommandBinding(HelpCommand, (s, e) => ((WindowHelp.IHelpWindow)this).ShowHelp(), (s, e) => e.CanExecute = this is WindowHelp.IHelpWindow));
        }
        // The caption's help button; it has no key gesture, F1 goes through OnPreviewKeyDown.
        public static readonly RoutedCommand HelpCommand = new RoutedCommand("Help", typeof(GlowingWindow));
        // To be overriden
        protected virtual void OnLoaded(RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Forwards the Loaded event to the virtual OnLoaded so subclasses override a method
        /// instead of subscribing.
        /// </summary>
        void GlowingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded(e);
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // OnSourceInitialized can run after the window is already loaded. In that case
            // OnLoaded is called directly instead of waiting for a Loaded event that has already
            // fired.
            if (new WindowInteropHelper(this).Handle != IntPtr.Zero)
            {
                if (IsLoaded)
                    OnLoaded(new RoutedEventArgs());
                else
                    Loaded += new RoutedEventHandler(GlowingWindow_Loaded);

                // We have to make them borderless at once, so that we do not
                // see the non-client border at 1st WndProc() WM_NCPAINT
                if (IsThemed)
                {
                    WindowHelp.MakeBorderLess(this);
                }
                else
                {
                    WindowHelp.SetSysMenu(this, MinimizeEnabled, MaximizeEnabled);
                }
                // Runs for themed and unthemed windows alike, each time a handle is present here.
                WindowHelp.ShowTaskBarButton(this, false);
            }
        }
        Button m_themed_minimize_button;
        Button m_themed_maximize_button;
        /// <summary>
        /// The button references are kept so OnMinMaxEnabledChanged can update visibility later. A
        /// template lacking these named parts leaves them null, and later changes then only reach
        /// the system menu.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_themed_minimize_button = GetTemplateChild("CaptionMinButton") as Button;
            if (m_themed_minimize_button != null)
            {
                m_themed_minimize_button.Visibility = MinimizeEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            m_themed_maximize_button = GetTemplateChild("CaptionMaxButton") as Button;
            if (m_themed_maximize_button != null)
            {
                m_themed_maximize_button.Visibility = MaximizeEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            // The window has no native caption once borderless; the template's caption moves it.
            UIElement caption = GetTemplateChild("CaptionBar") as UIElement;
            if (caption != null)
            {
                // DragMove must be called while the left button is down, which holds inside this
                // handler.
                caption.MouseLeftButtonDown += (s, e) => DragMove();
            }
        }
        /// <summary>
        /// Only unmodified F1 on a themed window with the help button shown is intercepted. Handled
        /// is set to ShowHelp's result, so when it returns false the key keeps routing. The base
        /// call runs in every case.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handle F1 key
            if (e.Key == Key.F1 && e.KeyboardDevice.Modifiers == ModifierKeys.None
                                && IsThemed && ThemedHelpButtonVisible)
            {
                WindowHelp.IHelpWindow wnd_help = this as WindowHelp.IHelpWindow;
                if (wnd_help != null)
                {
                    e.Handled = wnd_help.ShowHelp();
                }
            }
            base.OnPreviewKeyDown(e);
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The m_glow null check means the glow is built only once per window. With no main
            // window registered in ThemeContext no glow is made and HasGlow keeps its false
            // default.
            if (IsThemed && m_glow == null && ThemeContext.MainWnd != null)
            {
                Color color_active_border = (Color)ThemeContext.FindResourceInMainWnd(EnvironmentColors.MainWindowActiveBorderColorKey);
                Color color_inactive_border = (Color)ThemeContext.FindResourceInMainWnd(EnvironmentColors.MainWindowInactiveBorderColorKey);
                IntPtr handle = new WindowInteropHelper(this).Handle;
                // Make glow border 1pt bigger - so the glow will cover the white edge
                int nBorderSizePx = WindowHelp.GetBorderSize() + 1;
                // Size of the client border. Make the size 8pt in WPF units
                float delta_x_wpf = 8f;
                float delta_y_wpf = 8f;
                // PointsToPixels converts both values in place, so they hold pixels from here on.
                WinGlowAPI.PointsToPixels(handle, ref delta_x_wpf, ref delta_y_wpf);
                // Add glow border
                float width_l_wpf = 1f;
                float width_t_wpf = 1f;
                WinGlowAPI.PointsToPixels(handle, ref width_l_wpf, ref width_t_wpf);
                // The cast applies to the rounded sum before the integer division. For example,
                // two converted widths of 1.5 sum to 3, round to 3, and 3 / 2 gives 1 pixel, which
                // is then added to the total border.
                int nGlowBorderSizePx = (int)Math.Round(width_l_wpf + width_t_wpf) / 2;
                nBorderSizePx += nGlowBorderSizePx;

                // Active and inactive states get the same sizes; only the colour differs, and only
                // RGB is copied, so any alpha in the theme colour is dropped. The size grip flag
                // is true for both resizable modes.
                m_glow = new GlowNativeWindow(handle,
                    System.Drawing.Color.FromArgb(color_active_border.R, color_active_border.G, color_active_border.B),
                    nBorderSizePx, nGlowBorderSizePx,
                    System.Drawing.Color.FromArgb(color_inactive_border.R, color_inactive_border.G, color_inactive_border.B),
                    nBorderSizePx, nGlowBorderSizePx,
                    new System.Drawing.Point((int)Math.Round(delta_x_wpf), (int)Math.Round(delta_y_wpf)), // translate corner points (client coordinates, y points down)
                    ResizeMode == System.Windows.ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip, // have size grip
                    GlowNativeWindow.InitialState.Normal,
                    false);
                // HasGlow is set only on this path, after construction, and reports whether the
                // native glow window is usable.
                HasGlow = m_glow != null && m_glow.IsValid;
            }
        }
        /// <summary>
        /// Stays null for unthemed windows or when no main window was available at first render.
        /// </summary>
        GlowNativeWindow m_glow = null;
        public GlowNativeWindow Glow { get { return m_glow; } }

        // Avoid window closing call OnClosing when vs is closing
        private bool m_avoid_closing_events = false;
        /// <summary>
        /// While the flag is set, the base call is skipped, so Closing handlers are not raised and
        /// cannot cancel the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (m_avoid_closing_events)
            {
                return;
            }
            base.OnClosing(e);
        }

        Button m_default_button = null;
        Button m_cancel_button = null;
        /// <summary>
        /// The roles are applied in OnActivated. If this is called while the window is already
        /// active, they take effect only at the next activation.
        /// </summary>
        protected void AttachOKCancel(Button ok, Button cancel)
        {
            m_default_button = ok;
            m_cancel_button = cancel;
        }
        /// <summary>
        /// Drops the button references and the Loaded subscription so the closed window holds no
        /// further hooks to them.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            m_default_button = null;
            m_cancel_button = null;
            Loaded -= GlowingWindow_Loaded;
        }
        /// <summary>
        /// Enter and Esc map to these buttons only while this window is active; OnDeactivated
        /// clears the roles again.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (m_default_button != null)
            {
                m_default_button.IsDefault = true;
                m_default_button.InvalidateVisual(); // to show button style
            }
            if (m_cancel_button != null)
            {
                m_cancel_button.IsCancel = true;
                m_cancel_button.InvalidateVisual(); // to show button style
            }
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (m_default_button != null)
            {
                m_default_button.IsDefault = false;
                m_default_button.InvalidateVisual(); // to show button style
            }
            if (m_cancel_button != null)
            {
                m_cancel_button.IsCancel = false;
                m_cancel_button.InvalidateVisual(); // to show button style
            }
        }
        #endregion
    }
}
