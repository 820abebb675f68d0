/*
 * Exposes a static catalog of theme color keys for the IDE's command bars, tool window tabs, main
 * window frame, combo boxes, splitters, menus and tool tips. Every property getter forwards to
 * GetColor from the ColorsBase<EnvironmentColors> base. Each call passes a WPF SystemColors
 * resource key first, then one or two name strings; only the MainWindow properties pass two. The
 * class holds no fields, so each read calls GetColor again and returns whatever object it yields.
 * Many properties share name strings, so two keys can differ only in one argument.
 */
using System.Windows;

namespace VaWPFTheming
{
    /// <summary>
    /// Because the class passes itself as the type argument, any static state declared in
    /// ColorsBase&lt;T&gt; is a separate copy for this closed type and is not shared with other
    /// ColorsBase subclasses.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    class EnvironmentColors : ColorsBase<EnvironmentColors>
    {
        /** This color can be used to draw text in the main color space of the IDE. e.g. for text on the dark gray IDE background */
        public static object CommandBarTextActiveColorKey
        {
            // Argument order holds across the class: SystemColors key, then name string, then
            // second string. Both strings here are passed again by MenuForeground, and the name
            // alone by SplitterDots.
            get { return GetColor(SystemColors.ControlTextColorKey, "CommandBarTextActiveColorKey", "VSCOLOR_COMMANDBAR_TEXT_ACTIVE"); }
        }


        /** This color defines the starting color for command bar item gradients */
        public static object CommandBarGradientBeginColorKey
        {
            // The begin, middle and end gradient keys all pass ControlColorKey and differ only in
            // their strings. SplitterBackground reuses the middle name, and TabDialogBackground
            // reuses the middle third string.
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarGradientBeginColorKey", "VSCOLOR_COMMANDBAR_GRADIENT_BEGIN"); }
        }


        /** This color defines the middle of the command bar gradient color, if any */
        public static object CommandBarGradientMiddleColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarGradientMiddleColorKey", "VSCOLOR_COMMANDBAR_GRADIENT_MIDDLE"); }
        }


        /** This color defines the end of the command bar gradient color */
        public static object CommandBarGradientEndColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarGradientEndColorKey", "VSCOLOR_COMMANDBAR_GRADIENT_END"); }
        }


        /** This color defines the border color */
        public static object CommandBarBorderColorKey
        {
            // This name is also the second argument of CommandBarBorder2ColorKey and
            // SplitterBackground2. Its third string is reused by CommandBarBorderSelected and
            // MenuBorderHighlighted.
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarBorderColorKey", "VSCOLOR_COMMANDBAR_BORDER"); }
        }

        /// <summary>
        /// Passes the same first two arguments as CommandBarBorderColorKey and differs only in its
        /// third string, Transparent, which CommandBarToolBarSeparatorHighlightColorKey also
        /// passes.
        /// </summary>
        public static object CommandBarBorder2ColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarBorderColorKey", "Transparent"); }
        }

        /** This color is the text color when an item is mouse down (pressed) */
        public static object CommandBarTextMouseDownColorKey
        {
            // Its third string matches the one CommandBarTextSelected passes, while the
            // SystemColors keys differ: ControlTextColorKey here, ControlColorKey there.
            get { return GetColor(SystemColors.ControlTextColorKey, "CommandBarTextMouseDownColorKey", "VSCOLOR_COMMANDBAR_TEXT_SELECTED"); }
        }


        /** This color is the background color if a command bar item is mouse down (pressed) */
        public static object CommandBarMouseDownBackgroundBeginColorKey
        {
            // The three mouse-down background keys pass ControlColorKey and differ only in their
            // strings, following the begin, middle and end layout of the plain gradient keys.
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarMouseDownBackgroundBeginColorKey", "VSCOLOR_COMMANDBAR_MOUSEDOWN_BACKGROUND_BEGIN"); }
        }


        /** This color is the background middle color if a command bar item is mouse down (pressed) and the gradient has three points */
        public static object CommandBarMouseDownBackgroundMiddleColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarMouseDownBackgroundMiddleColorKey", "VSCOLOR_COMMANDBAR_MOUSEDOWN_BACKGROUND_MIDDLE"); }
        }


        /** This color is the background color at the end of the gradient if a command bar item is mouse down (pressed) */
        public static object CommandBarMouseDownBackgroundEndColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarMouseDownBackgroundEndColorKey", "VSCOLOR_COMMANDBAR_MOUSEDOWN_BACKGROUND_END"); }
        }


        /** This color is the border color if a command bar item is mouse down (pressed) */
        public static object CommandBarMouseDownBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarMouseDownBorderColorKey", "VSCOLOR_COMMANDBAR_MOUSEDOWN_BORDER"); }
        }


        /** This color is the text color if a command bar item is mouse over */
        public static object CommandBarTextHoverColorKey
        {
            // The third string here is also passed by MenuForegroundHighlighted.
            get { return GetColor(SystemColors.ControlTextColorKey, "CommandBarTextHoverColorKey", "VSCOLOR_COMMANDBAR_TEXT_HOVER"); }
        }


        /** This color is the background color at the beginning of the gradient if a command bar item is mouse over */
        public static object CommandBarMouseOverBackgroundBeginColorKey
        {
            // The four mouse-over stops (begin, middle 1, middle 2, end) all pass
            // ControlLightColorKey. Their third strings are passed again, in the same order, by
            // MenuBackgroundHighlighted through MenuBackgroundHighlightedEnd.
            get { return GetColor(SystemColors.ControlLightColorKey, "CommandBarMouseOverBackgroundBeginColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_BEGIN"); }
        }


        /** This color is the background middle color at 25% if a command bar item is mouse over and the gradient contains 5 points */
        public static object CommandBarMouseOverBackgroundMiddle1ColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "CommandBarMouseOverBackgroundMiddle1ColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_MIDDLE1"); }
        }


        /** This color is the background middle color at 75% if a command bar item is mouse over and the gradient contains 5 points */
        public static object CommandBarMouseOverBackgroundMiddle2ColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "CommandBarMouseOverBackgroundMiddle2ColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_MIDDLE2"); }
        }


        /** This color is the background color at the end of the gradient if a command bar item is mouse over */
        public static object CommandBarMouseOverBackgroundEndColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "CommandBarMouseOverBackgroundEndColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_END"); }
        }

        /// <summary>
        /// These three property names lack the ColorKey suffix that their name arguments carry, so
        /// code referring to them must use the property names exactly as declared.
        /// </summary>
        public static object CommandBarSelected
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarSelectedColorKey", "VSCOLOR_COMMANDBAR_SELECTED"); }
        }

        public static object CommandBarTextSelected
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarTextSelectedColorKey", "VSCOLOR_COMMANDBAR_TEXT_SELECTED"); }
        }

        public static object CommandBarBorderSelected
        {
            // The name string here, CommandBarSelectedBorderColorKey, differs from the property
            // name, and its third string is the plain command bar border one.
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarSelectedBorderColorKey", "VSCOLOR_COMMANDBAR_BORDER"); }
        }

        /// <summary>
        /// This border key's third string is passed again by
        /// CommandBarCheckBoxBorderHighlightedColorKey and CommandBarSplitButtonSeparatorColorKey.
        /// </summary>
        public static object CommandBarHoverOverSelectedIconBorderColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "CommandBarHoverOverSelectedIconBorderColorKey", "VSCOLOR_COMMANDBAR_HOVEROVERSELECTEDICON_BORDER"); }
        }

        /// <summary>
        /// Its name string is also passed, with a different SystemColors key and third string, by
        /// CommandBarCheckBoxBorderHighlightedColorKey.
        /// </summary>
        public static object CommandBarHoverOverSelectedIconColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarHoverOverSelectedIconColorKey", "VSCOLOR_COMMANDBAR_HOVEROVERSELECTEDICON"); }
        }

        /// <summary>
        /// All four check box keys pass WindowTextColorKey first; only this one passes a name
        /// matching its property name.
        /// </summary>
        public static object CommandBarCheckBoxColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "CommandBarCheckBoxColorKey", "VSCOLOR_COMMANDBAR_CHECKBOX"); }
        }

        public static object CommandBarCheckBoxBackgroundColorKey
        {
            // Background and border share the name CommandBarSelectedIconColorKey and differ only
            // in their third strings. The background's third string is the same one
            // CommandBarSelected passes.
            get { return GetColor(SystemColors.WindowTextColorKey, "CommandBarSelectedIconColorKey", "VSCOLOR_COMMANDBAR_SELECTED"); }
        }
        public static object CommandBarCheckBoxBorderColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "CommandBarSelectedIconColorKey", "VSCOLOR_COMMANDBAR_SELECTED_BORDER"); }
        }
        public static object CommandBarCheckBoxBorderHighlightedColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "CommandBarHoverOverSelectedIconColorKey", "VSCOLOR_COMMANDBAR_HOVEROVERSELECTEDICON_BORDER"); }
        }

        public static object CommandBarSplitButtonSeparatorColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarSplitButtonSeparatorColorKey", "VSCOLOR_COMMANDBAR_HOVEROVERSELECTEDICON_BORDER"); }
        }

        /// <summary>
        /// The three split button glyph keys pass the same SystemColors key and the same third
        /// string, so they differ only in their name arguments.
        /// </summary>
        public static object CommandBarSplitButtonGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarSplitButtonGlyphColorKey", "VSCOLOR_COMMANDBAR_OPTIONS_GLYPH"); }
        }

        public static object CommandBarSplitButtonMouseOverGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarSplitButtonMouseOverGlyphColorKey", "VSCOLOR_COMMANDBAR_OPTIONS_GLYPH"); }
        }

        public static object CommandBarSplitButtonMouseDownGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarSplitButtonMouseDownGlyphColorKey", "VSCOLOR_COMMANDBAR_OPTIONS_GLYPH"); }
        }


        /** This color is the separator color if a command bar item is rendered as sepearator */
        public static object CommandBarToolBarSeparatorColorKey
        {
            // Both separator keys pass InactiveBorderColorKey. The highlighted one passes
            // Transparent as its third string, as CommandBarBorder2ColorKey does.
            // ToolWindowTabSeparatorColorKey reuses the plain separator's third string.
            get { return GetColor(SystemColors.InactiveBorderColorKey, "CommandBarToolBarSeparatorColorKey", "VSCOLOR_COMMANDBAR_TOOLBAR_SEPARATOR"); }
        }

        /** This color is the separator color if the dropdown item is highlighted */
        public static object CommandBarToolBarSeparatorHighlightColorKey
        {
            get { return GetColor(SystemColors.InactiveBorderColorKey, "CommandBarToolBarSeparatorHighlightColorKey", "Transparent"); }
        }


        /** Tab text color */
        public static object ToolWindowTabTextColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "ToolWindowTabTextColorKey", "VSCOLOR_TOOLWINDOW_TAB_TEXT"); }
        }


        /** This color is the left top starting color of the file tab gradient */
        public static object ToolWindowTabGradientBeginColorKey
        {
            // This third string is also passed by TabBackgroundNoTab, SplitterBackground and
            // SplitterBackground2.
            get { return GetColor(SystemColors.ControlColorKey, "ToolWindowTabGradientBeginColorKey", "VSCOLOR_FILETAB_GRADIENTDARK"); }
        }


        /** This color is the border color of the tool window tab border */
        public static object ToolWindowTabBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "ToolWindowTabBorderColorKey", "VSCOLOR_TOOLWINDOW_TAB_BORDER"); }
        }

        /// <summary>
        /// Selected tab text and background use the HighlightTextColorKey and HighlightColorKey
        /// system pair, unlike the other tab keys.
        /// </summary>
        public static object ToolWindowTabSelectedTextColorKey
        {
            get { return GetColor(SystemColors.HighlightTextColorKey, "ToolWindowTabSelectedTextColorKey", "VSCOLOR_TOOLWINDOW_TAB_SELECTEDTEXT"); }
        }

        public static object ToolWindowTabSelectedTabColorKey
        {
            get { return GetColor(SystemColors.HighlightColorKey, "ToolWindowTabSelectedTabColorKey", "VSCOLOR_TOOLWINDOW_TAB_SELECTEDTAB"); }
        }


        public static object ToolWindowTabSeparatorColorKey
        {
            // Shares its third string with CommandBarToolBarSeparatorColorKey but passes
            // ControlDarkColorKey instead of InactiveBorderColorKey.
            get { return GetColor(SystemColors.ControlDarkColorKey, "ToolWindowTabSeparatorColorKey", "VSCOLOR_COMMANDBAR_TOOLBAR_SEPARATOR"); }
        }


        /** Color used when drawing the file tab text when the mouse is hovering over it. */
        public static object ToolWindowTabMouseOverTextColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "ToolWindowTabMouseOverTextColorKey", "VSCOLOR_TOOLWINDOW_TAB_MOUSEOVER_TEXT"); }
        }


        public static object ToolWindowTabMouseOverBackgroundBeginColorKey
        {
            get { return GetColor(SystemColors.WindowColorKey, "ToolWindowTabMouseOverBackgroundBeginColorKey", "VSCOLOR_TOOLWINDOW_TAB_GRADIENTBEGIN"); }
        }


        public static object ToolWindowTabMouseOverBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "ToolWindowTabMouseOverBorderColorKey", "VSCOLOR_TOOLWINDOW_TAB_MOUSEOVER_BORDER"); }
        }



        /// <summary>
        /// The MainWindow keys are the only ones called with two arguments. GetColor must therefore
        /// accept a call without a third string, through an overload or an optional parameter. Each
        /// maps to the SystemColors key of the matching caption, border or button part.
        /// </summary>
        public static object MainWindowActiveCaptionColorKey
        {
            get { return GetColor(SystemColors.ActiveCaptionColorKey, "MainWindowActiveCaptionColorKey"); }
        }

        public static object MainWindowActiveCaptionTextColorKey
        {
            get { return GetColor(SystemColors.ActiveCaptionTextColorKey, "MainWindowActiveCaptionTextColorKey"); }
        }

        public static object MainWindowActiveBorderColorKey
        {
            // The name string here contains Default, so it differs from the property name.
            get { return GetColor(SystemColors.ActiveBorderColorKey, "MainWindowActiveDefaultBorderColorKey"); }
        }

        /// <summary>
        /// Button keys come in Active, Down, HoverActive, HoverInactive and Inactive groups. Their
        /// borders mostly pass ControlDarkColorKey, and every glyph key passes ControlTextColorKey.
        /// </summary>
        public static object MainWindowButtonActiveBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonActiveBorderColorKey"); }
        }

        public static object MainWindowButtonActiveGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MainWindowButtonActiveGlyphColorKey"); }
        }

        public static object MainWindowButtonDownBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonDownBorderColorKey"); }
        }

        public static object MainWindowButtonDownColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonDownColorKey"); }
        }

        public static object MainWindowButtonDownGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MainWindowButtonDownGlyphColorKey"); }
        }

        /// <summary>
        /// The hover-active border is the only button border key that passes ControlColorKey rather
        /// than ControlDarkColorKey.
        /// </summary>
        public static object MainWindowButtonHoverActiveBorderColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "MainWindowButtonHoverActiveBorderColorKey"); }
        }

        public static object MainWindowButtonHoverActiveColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "MainWindowButtonHoverActiveColorKey"); }
        }

        public static object MainWindowButtonHoverActiveGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MainWindowButtonHoverActiveGlyphColorKey"); }
        }

        public static object MainWindowButtonHoverInactiveBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonHoverInactiveBorderColorKey"); }
        }

        public static object MainWindowButtonHoverInactiveColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonHoverInactiveColorKey"); }
        }

        public static object MainWindowButtonHoverInactiveGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MainWindowButtonHoverInactiveGlyphColorKey"); }
        }

        public static object MainWindowButtonInactiveBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "MainWindowButtonInactiveBorderColorKey"); }
        }

        public static object MainWindowButtonInactiveGlyphColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "MainWindowButtonInactiveGlyphColorKey"); }
        }

        public static object MainWindowInactiveBorderColorKey
        {
            get { return GetColor(SystemColors.InactiveBorderColorKey, "MainWindowInactiveBorderColorKey"); }
        }

        public static object MainWindowInactiveCaptionColorKey
        {
            get { return GetColor(SystemColors.InactiveCaptionColorKey, "MainWindowInactiveCaptionColorKey"); }
        }

        public static object MainWindowInactiveCaptionTextColorKey
        {
            get { return GetColor(SystemColors.InactiveCaptionTextColorKey, "MainWindowInactiveCaptionTextColorKey"); }
        }

        /// <summary>
        /// The two resize grip texture keys pass WindowColorKey and WindowTextColorKey
        /// respectively.
        /// </summary>
        public static object MainWindowResizeGripTexture1ColorKey
        {
            get { return GetColor(SystemColors.WindowColorKey, "MainWindowResizeGripTexture1ColorKey"); }
        }

        public static object MainWindowResizeGripTexture2ColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "MainWindowResizeGripTexture2ColorKey"); }
        }
   
        /// <summary>
        /// Combo box keys pass ControlColorKey for the background, ControlLightColorKey for
        /// mouse-over, and ControlDarkColorKey for the pressed button and the border.
        /// </summary>
        public static object ComboBoxBackgroundColorKey
        {
            get { return GetColor(SystemColors.ControlColorKey, "ComboBoxBackgroundColorKey", "VSCOLOR_COMBOBOX_BACKGROUND"); }
        }

        public static object ComboBoxMouseOverBackgroundBeginColorKey
        {
            get { return GetColor(SystemColors.ControlLightColorKey, "ComboBoxMouseOverBackgroundBeginColorKey", "VSCOLOR_COMBOBOX_MOUSEOVER_BACKGROUND_BEGIN"); }
        }

        public static object ComboBoxButtonMouseDownBackgroundColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "ComboBoxButtonMouseDownBackgroundColorKey", "VSCOLOR_COMBOBOX_MOUSEDOWN_BACKGROUND"); }
        }

        public static object ComboBoxBorderColorKey
        {
            get { return GetColor(SystemColors.ControlDarkColorKey, "ComboBoxBorderColorKey", "VSCOLOR_COMBOBOX_BORDER"); }
        }

        /// <summary>
        /// The text key's third string is the combo box glyph one; the class declares no separate
        /// combo box glyph key.
        /// </summary>
        public static object ComboBoxTextColorKey
        {
            get { return GetColor(SystemColors.ControlTextColorKey, "ComboBoxTextColorKey", "VSCOLOR_COMBOBOX_GLYPH"); }
        }

    
        public static object ToolWindowTextColorKey
        {
            get { return GetColor(SystemColors.WindowTextColorKey, "ToolWindowTextColorKey", "VSCOLOR_TOOLWINDOW_TEXT"); }
        }





        /// <summary>
        /// These two pass Transparent as the name string, not as the third string as
        /// CommandBarBorder2ColorKey does. They differ from each other only in the third string.
        /// </summary>
        public static object TabDialogBackground { get { return GetColor(SystemColors.ControlColorKey, "Transparent", "VSCOLOR_COMMANDBAR_GRADIENT_MIDDLE"); } }
        public static object TabBackgroundNoTab { get { return GetColor(SystemColors.ControlColorKey, "Transparent", "VSCOLOR_FILETAB_GRADIENTDARK"); } }


        /// <summary>
        /// The splitter keys have no names of their own. Background, background 2 and dots reuse
        /// the command bar gradient middle, border and active text names, each with a different
        /// third string.
        /// </summary>
        public static object SplitterBackground { get { return GetColor(SystemColors.ControlColorKey, "CommandBarGradientMiddleColorKey", "VSCOLOR_FILETAB_GRADIENTDARK"); } }
        public static object SplitterBackground2 { get { return GetColor(SystemColors.ControlColorKey, "CommandBarBorderColorKey", "VSCOLOR_FILETAB_GRADIENTDARK"); } }
        public static object SplitterDots { get { return GetColor(SystemColors.ControlDarkColorKey, "CommandBarTextActiveColorKey", "VSCOLOR_WINDOWFRAME"); } }

        /// <summary>
        /// MenuSeparator and MenuBorder share the SystemColors key and the third string and differ
        /// only in the name.
        /// </summary>
        public static object MenuSeparator { get { return GetColor(SystemColors.ActiveBorderColorKey, "CommandBarMenuSeparatorColorKey", "VSCOLOR_COMMANDBAR_MENU_BORDER"); } }
        public static object MenuBorder { get { return GetColor(SystemColors.ActiveBorderColorKey, "CommandBarMenuBorderColorKey", "VSCOLOR_COMMANDBAR_MENU_BORDER"); } }
        public static object MenuBackground { get { return GetColor(SystemColors.MenuColorKey, "CommandBarMenuBackgroundGradientBeginColorKey", "VSCOLOR_COMMANDBAR_MENU_BACKGROUND_GRADIENTBEGIN"); } }
        public static object MenuBackgroundEnd { get { return GetColor(SystemColors.MenuColorKey, "CommandBarMenuBackgroundGradientEndColorKey", "VSCOLOR_COMMANDBAR_MENU_BACKGROUND_GRADIENTEND"); } }
        public static object MenuForeground { get { return GetColor(SystemColors.MenuTextColorKey, "CommandBarTextActiveColorKey", "VSCOLOR_COMMANDBAR_TEXT_ACTIVE"); } }
        /// <summary>
        /// Highlighted text passes ControlColorKey first, while MenuForeground above passes
        /// MenuTextColorKey.
        /// </summary>
        public static object MenuForegroundHighlighted { get { return GetColor(SystemColors.ControlColorKey, "CommandBarMenuItemMouseOverTextColorKey", "VSCOLOR_COMMANDBAR_TEXT_HOVER"); } }
        /// <summary>
        /// The four highlighted background stops share one name string and differ only in their
        /// third strings, which are the four passed by the CommandBarMouseOverBackground keys.
        /// </summary>
        public static object MenuBackgroundHighlighted { get { return GetColor(SystemColors.MenuHighlightColorKey, "CommandBarMenuItemMouseOverColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_BEGIN"); } }
        public static object MenuBackgroundHighlightedMid1 { get { return GetColor(SystemColors.MenuHighlightColorKey, "CommandBarMenuItemMouseOverColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_MIDDLE1"); } }
        public static object MenuBackgroundHighlightedMid2 { get { return GetColor(SystemColors.MenuHighlightColorKey, "CommandBarMenuItemMouseOverColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_MIDDLE2"); } }
        public static object MenuBackgroundHighlightedEnd { get { return GetColor(SystemColors.MenuHighlightColorKey, "CommandBarMenuItemMouseOverColorKey", "VSCOLOR_COMMANDBAR_MOUSEOVER_BACKGROUND_END"); } }
        public static object MenuIconBackground { get { return GetColor(SystemColors.MenuColorKey, "CommandBarMenuIconBackgroundColorKey", "VSCOLOR_COMMANDBAR_MENU_ICONBACKGROUND"); } }
        public static object MenuSubmenuGlyph { get { return GetColor(SystemColors.MenuColorKey, "CommandBarMenuSubmenuGlyphColorKey", "VSCOLOR_COMMANDBAR_MENU_SUBMENU_GLYPH"); } }
        public static object MenuMouseOverSubmenuGlyph { get { return GetColor(SystemColors.MenuColorKey, "CommandBarMenuMouseOverSubmenuGlyphColorKey", "VSCOLOR_COMMANDBAR_MENU_MOUSEOVER_SUBMENU_GLYPH"); } }
        /// <summary>
        /// The highlighted border reuses the highlighted backgrounds' mouse-over name together with
        /// the plain command bar border third string.
        /// </summary>
        public static object MenuBorderHighlighted { get { return GetColor(SystemColors.ControlColorKey, "CommandBarMenuItemMouseOverColorKey", "VSCOLOR_COMMANDBAR_BORDER"); } }

        /// <summary>
        /// Tool tip keys map to the Info system keys for background and text, and to
        /// ActiveBorderColorKey for the border.
        /// </summary>
        public static object ToolTipBackground { get { return GetColor(SystemColors.InfoColorKey, "ToolTipColorKey", "VSCOLOR_INFOBACKGROUND"); } }
        public static object ToolTipText { get { return GetColor(SystemColors.InfoTextColorKey, "ToolTipTextColorKey", "VSCOLOR_INFOTEXT"); } }
        public static object ToolTipBorder { get { return GetColor(SystemColors.ActiveBorderColorKey, "ToolTipBorderColorKey", "VSCOLOR_ACTIVEBORDER"); } }
    }
}
