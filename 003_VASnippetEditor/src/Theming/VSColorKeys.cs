using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Color = System.Windows.Media.Color;

namespace VASnippetEditor.Theming
{
    class VSColorKeys
    {
        /// <summary>
        /// Is called to check if control is used in IDE. Returns true if control is
        /// used in designer or false if control is used in real environment
        /// </summary>
        /// <returns>False if UI-Element is shown in IDE.</returns>
        public static bool IsDesignMode
        {
            get
            {
                if (Application.Current.MainWindow != null)
                    return DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow);
                else
                    return true;
            }
        }

        private static Guid newProjDlgCategory = Guid.Parse("{c36c426e-31c9-4048-84cf-31c111d65ec0}");
        private static Guid ciderCategory = Guid.Parse("{92d153ee-57d7-431f-a739-0931ca3f7f70}");
        private static Guid teamExplorerCategory = Guid.Parse("{4aff231b-f28a-44f0-a66b-1beeb17cb920}");
        private static Guid environmentCategory = Guid.Parse("{624ed9c3-bdfd-41fa-96c3-7c824ea32e3d}");

        private static object GetCategorizedColorKey(ref Guid category, string catAbbr, string name, bool foreground)
        {
            bool isVs11 = Loader.IDEVersion >= 11;
            if (isVs11)
            {
                // Check if key already exists in resource dictionary
                string rscKey = "Va" + catAbbr + "Color" + (foreground ? "Fg_" : "Bg_") + name;
                if (Loader.Resources.Contains(rscKey))
                    return Loader.Resources[rscKey] != null ? rscKey : null;

                var uiShell = Loader.UIShell as IVsUIShell5;
                if (uiShell != null)
                {
                    try
                    {
                        uint colorRgb = uiShell.GetThemedColor(ref category, name, (uint)(foreground ? 1 : 0));
                        if (colorRgb == 0xFF000000)  // Unknown return value black indicator
                        {
                            Loader.Resources[rscKey] = null; // save not available value
                            return null;
                        }
                        else
                        {
                            Color color = Color.FromArgb(
                                (byte)((colorRgb >> 24) & 0xFF),
                                (byte)((colorRgb) & 0xFF),
                                (byte)((colorRgb >> 8) & 0xFF),
                                (byte)((colorRgb >> 16) & 0xFF)); // Build the color

                            Loader.Resources[rscKey] = color;  // using color itself as key causes problems
                            return rscKey;
                        }
                    }
                    catch
                    {
                        Loader.Resources[rscKey] = null; // save not available value
                    }
                }
            }

            return null;
        }

        private static object GetCiderColorKey(string name, bool foreground)
        {
            return GetCategorizedColorKey(ref ciderCategory, "Cider", name, foreground);
        }

        private static object GetNewProjColorKey(string name, bool foreground)
        {
            return GetCategorizedColorKey(ref newProjDlgCategory, "NewProj", name, foreground);
        }

        private static object GetEnvColorKey(string name, bool foreground)
        {
            return GetCategorizedColorKey(ref environmentCategory, "Env", name, foreground);
        }

        public static object GetObject(object design, object vsRscKey)
        {
            if (IsDesignMode)
                return design;
            else
                return vsRscKey;
        }

        public static object GetObjectEx<T>(object design, object vsRscKey, string vs2012Key)
        {
            if (IsDesignMode)
                return design;
            else
            {
                if (Loader.IDEVersion == 10)
                    return vsRscKey;

                return GetColorVS2013<T>.GetColor(vs2012Key);
            }
        }

        public static object GetObjectEnv(object design, object vsRscKey, string vs2012Key)
        {
            return GetObjectEx<EnvironmentColors>(design, vsRscKey, vs2012Key);
        }

        public static object GetObjectNewProj(object design, object vsRscKey, string vs2012Key, bool foreground)
        {
            if (IsDesignMode)
                return design;
            else
            {
                if (Loader.IDEVersion == 10)
                    return vsRscKey;

                object temp = GetNewProjColorKey(vs2012Key, foreground);
                if (temp == null)
                    temp = vsRscKey;
                return temp;
            }
        }


        public static object GetObjectEnv2(object design, object vsRscKey, string vs2012Key, bool foreground)
        {
            if (IsDesignMode)
                return design;
            else
            {
                if (Loader.IDEVersion == 10)
                    return vsRscKey;

                object temp = GetEnvColorKey(vs2012Key, foreground);
                if (temp == null)
                    temp = vsRscKey;
                return temp;
            }
        }

        public static object GetObjectCider(object design, object vsRscKey, string vs2012Key, bool foreground)
        {
            if (IsDesignMode)
                return design;
            else
            {
                if (Loader.IDEVersion == 10)
                    return vsRscKey;

                object temp = GetCiderColorKey(vs2012Key, foreground);
                if (temp == null)
                    temp = vsRscKey;
                return temp;
            }
        }

        public static object PanelBorderKey
        {
            get { return GetObject(SystemColors.ActiveBorderColorKey, VsColors.PanelBorderKey); }
        }

        public static object PanelGradientLightKey
        {
            get { return GetObject(SystemColors.ControlLightColorKey, VsColors.PanelGradientLightKey); }
        }

        public static object PanelGradientDarkKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.PanelGradientDarkKey); }
        }

        public static object PanelTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.PanelTextKey); }
        }

        public static object PanelTitleBarKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.PanelTitleBarKey); }
        }

        public static object PanelTitleBarTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.PanelTitleBarTextKey); }
        }

        public static object ControlOutlineKey
        {
            get { return GetObject(SystemColors.ActiveBorderColorKey, VsColors.ControlOutlineKey); }
        }

        public static object BackgroundKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.EnvironmentBackgroundKey); }
        }

        public static object HyperLinkKey
        {
            get { return GetObject(SystemColors.HighlightColorKey, VsColors.PanelHyperlinkKey); }
        }

        public static object HyperLinkHoverKey
        {
            get { return GetObject(SystemColors.HighlightColorKey, VsColors.PanelHyperlinkHoverKey); }
        }

        public static object HyperLinkPressedKey
        {
            get { return GetObject(SystemColors.HighlightColorKey, VsColors.PanelHyperlinkPressedKey); }
        }

        public static object WindowKey
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.WindowKey); }
        }

        public static object WindowTextKey
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.WindowTextKey); }
        }

        public static object GrayTextKey
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.GrayTextKey); }
        }

        public static object HintTextKey
        {
            get { return GetObject(SystemColors.GrayTextColorKey, VsColors.ControlEditHintTextKey); }
        }

        public static object HighlightKey
        {
            get { return GetObject(SystemColors.HighlightColorKey, VsColors.HighlightKey); }
        }

        public static object InputFocusBorderKey
        {
            get { return GetObjectNewProj(SystemColors.HighlightColorKey, VsColors.HighlightKey, "InputFocusBorder", false); }
        }

        public static object ToolWindowBackground
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.ToolWindowBackgroundKey); }
        }

        public static object ToolWindowBorder
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ToolWindowBorderKey); }
        }

        public static object ToolWindowContentBegin
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ToolWindowContentTabGradientBeginKey); }
        }

        public static object ToolWindowContentEnd
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ToolWindowContentTabGradientEndKey); }
        }

        public static object PushButtonText
        {
            get { return GetObjectEnv2(SystemColors.ControlTextColorKey, VsColors.ButtonTextKey, "ButtonText", false); }
        }

        public static object PushButtonBackground
        {
            get { return GetObjectEnv2(SystemColors.ControlColorKey, VsColors.ButtonFaceKey, "ButtonFace", false); }
        }

        public static object PushButtonHighlight
        {
            get { return GetObjectEnv2(SystemColors.ControlLightColorKey, VsColors.ButtonHighlightKey, "ButtonHighlight", false); }
        }

        public static object PushButtonShadow
        {
            get { return GetObjectEnv2(SystemColors.ControlDarkColorKey, VsColors.ButtonShadowKey, "ButtonShadow", false); }
        }

        public static object CommandBarTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.CommandBarTextActiveKey); }
        }

        public static object CommandBarTextInactiveKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.CommandBarTextInactiveKey); }
        }

        public static object CommandBarBorderKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.CommandBarToolBarBorderKey); }
        }

        public static object CommandBarSeparatorKey
        {

            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.CommandBarToolBarSeparatorKey); }
        }

        public static object CommandBarSeparatorHighlightKey
        {
            get { return GetObjectEnv(SystemColors.ControlDarkColorKey, Colors.Transparent,
                "CommandBarToolBarSeparatorHighlightColorKey"); }
        }

        public static object CommandBarGradientBeginKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.CommandBarGradientBeginKey); }
        }

        public static object CommandBarGradientMiddleKey
        {
            get { return GetObject(SystemColors.ControlLightColorKey, VsColors.CommandBarGradientMiddleKey); }
        }

        public static object CommandBarGradientEndKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.CommandBarGradientEndKey); }
        }

        public static object CommandBarShelfBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.CommandShelfBackgroundGradientBeginKey); }
        }

        public static object DialogBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.NewProjectBackgroundKey); }
        }

        public static object DialogBackgroundLowerRegionKey
        {
            get { return GetObjectNewProj(SystemColors.ControlColorKey, VsColors.NewProjectBackgroundKey, "BackgroundLowerRegion", false); }
        }

        #region Environment

        #region Drop-Down Button

        //
        // Summary:
        //     Drop-down Button Text on button background color.
        //
        // Remarks:
        //     {CA1529E0-DA68-439B-A91D-9AD19B081206} "DropDownButtonText"
        public static object DDNormalText
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey, 
                    VsColors.DropDownMouseOverGlyphKey, 
                "DropDownTextColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button text in hot track color.
        //
        // Remarks:
        //     {E8031E81-484C-4229-829E-E93D868B9B3D} "DropDownButtonMouseOverText"
        public static object DDMouseOverText
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey, 
                    VsColors.DropDownMouseOverGlyphKey,
                    "DropDownMouseOverTextColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button text on pressed color.
        //
        // Remarks:
        //     {8F407953-3F2C-40F0-8514-4BE00468E21F} "DropDownButtonMouseDownText"
        public static object DDPressedText
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey, 
                    VsColors.DropDownMouseOverGlyphKey, 
                    "DropDownMouseDownTextColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button text on disabled color.
        //
        // Remarks:
        //     {BDBE832F-2A1F-4466-B9DA-C6749240BD78} "DropDownButtonDisabledText"
        public static object DDDisabledText
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.GrayTextColorKey,
                    VsColors.DropDownDisabledGlyphKey,
                    "DropDownDisabledTextColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button border color in normal state.
        //
        // Remarks:
        //     {52B20FBF-9CE4-4969-ABD2-7B48E4259401} "DropDownButtonShadowBackground"
        public static object DDNormalBorder
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownBorderKey); }
        }

        //
        // Summary:
        //     Drop-down button border color in hover state.
        //
        // Remarks:
        //     {CC168659-52B2-44CD-8B05-DC53404A990C} "DropDownButtonMouseOverShadowBackground"
        public static object DDMouseOverBorder
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseOverBorderKey); }
        }

        //
        // Summary:
        //     Drop-down button difference color in pressed/open state.
        //
        // Remarks:
        //     {107C51F3-2882-42C9-89B9-FDDF9AC593F7} "DropDownButtonMouseDownShadowBackground"
        public static object DDPressedBorder
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseDownBorderKey); }
        }

        //
        // Summary:
        //     Drop-down button border color in disabled state.
        //
        // Remarks:
        //     {6A6B752E-677D-40B7-A8BE-39A5A3286F76} "DropDownButtonDisabledShadowBackground"
        public static object DDDisabledBorder
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownDisabledBorderKey); }
        }

        //
        // Summary:
        //     Drop-down button arrow glyph color in normal state.
        //
        // Remarks:
        //     {49E780F2-F6E0-4B6E-A6AC-64E743F1DB08} "DropDownButtonGlyph"
        public static object DDNormalGlyph
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.DropDownGlyphKey); }
        }

        //
        // Summary:
        //     Drop-down button arrow glyph color in hover state.
        //
        // Remarks:
        //     {69A56DD3-B945-466B-9B70-79A1B7A01EEE} "DropDownButtonMouseOverGlyph"
        public static object DDMouseOverGlyph
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey,
                    VsColors.DropDownMouseOverGlyphKey, 
                    "DropDownMouseOverGlyphColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button arrow glyph color in pressed/down state.
        //
        // Remarks:
        //     {E4C47589-5ACD-411A-8FE5-AAED17EB62AB} "DropDownButtonMouseDownGlyph"
        public static object DDPressedGlyph
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey, 
                    VsColors.DropDownMouseOverGlyphKey, 
                    "DropDownMouseDownGlyphColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button arrow glyph color in disabled state.
        //
        // Remarks:
        //     {E501B61B-FEDE-445C-B9A4-09537D7E72EF} "DropDownButtonDisabledGlyph"
        public static object DDDisabledGlyph
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.DropDownDisabledGlyphKey); }
        }

        //
        // Summary:
        //     Drop-down button popup background color at top.
        //
        // Remarks:
        //     {37E9A2A0-FB9F-439F-82CB-C7379D16BE36} "DropDownButtonPopupBackgroundTop"
        public static object DDPopupBackground0
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownPopupBackgroundBeginKey); }
        }

        //
        // Summary:
        //     Drop-down button popup background color at bottom.
        //
        // Remarks:
        //     {8AC89C9E-801E-4925-8B62-48023A6384CF} "DropDownButtonPopupBackgroundBottom"
        public static object DDPopupBackground1
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownPopupBackgroundEndKey); }
        }

        //
        // Summary:
        //     Drop-down button popup border color.
        //
        // Remarks:
        //     {167E0249-31FB-4AE5-ACD2-59DD91528A2E} "DropDownButtonPopupBorder"
        public static object DDPopupBorder
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownPopupBorderKey); }
        }

        //
        // Summary:
        //     Drop-down button popup background color in hover state at top.
        //
        // Remarks:
        //     {4112FE18-A321-4DCB-8798-A180DB1F8C0C} "DropDownButtonPopupHoverBackgroundTop"
        public static object DDPopupMouseOverBackground0
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseOverBackgroundBeginKey); }
        }

        //
        // Summary:
        //     Drop-down button popup background color in hover state at middle.
        //
        // Remarks:
        //     {7F654C79-F989-4CA1-8EB3-61ED4CED8C24} "DropDownButtonPopupHoverBackgroundMiddle"
        public static object DDPopupMouseOverBackground1
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseOverBackgroundMiddle1Key); }
        }

        //
        // Summary:
        //     Drop-down button popup background color in hover state at middle.
        //
        // Remarks:
        //     {B4625D6D-AC10-41F9-B608-770AF17363A1} "DropDownButtonPopupHoverBackgroundMiddle2"
        public static object DDPopupMouseOverBackground2
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseOverBackgroundMiddle2Key); }
        }

        //
        // Summary:
        //     Drop-down button popup background color in hover state at bottom.
        //
        // Remarks:
        //     {9B695F44-4F6C-49C5-A342-BB2990C0BEB0} "DropDownButtonPopupHoverBackgroundBottom"
        public static object DDPopupMouseOverBackground3
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownMouseOverBackgroundEndKey); }
        }

        //
        // Summary:
        //     Drop-down button background color in normal state.
        //
        // Remarks:
        //     {79112F21-F2C6-4B01-9F35-02FDD57DD025} "DropDownButtonBackground"
        public static object DDNormalBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownBackgroundKey); }
        }

        //
        // Summary:
        //     Drop-down button background color in hover state at top.
        //
        // Remarks:
        //     {CBA3BD26-F1B3-486D-BF97-2D7BD402AFCB} "DropDownButtonHoverGradient"
        public static object DDMouseOverBackground0
        {
            get
            {
                return GetObject(SystemColors.WindowColorKey, 
                    Loader.IDEVersion == 10 ? VsColors.DropDownBackgroundKey : VsColors.DropDownMouseOverBackgroundBeginKey);
            }
        }

        //
        // Summary:
        //     Drop-down button background color in hover state at middle.
        //
        // Remarks:
        //     {819E8B2D-8F08-45E5-9297-5647EA02F3C0} "DropDownButtonHoverGradient1"
        public static object DDMouseOverBackground1
        {
            get
            {
                return GetObject(SystemColors.WindowColorKey,
                    Loader.IDEVersion == 10 ? VsColors.DropDownBackgroundKey : VsColors.DropDownMouseOverBackgroundMiddle1Key);
            }
        }

        //
        // Summary:
        //     Drop-down button background color in hover state at middle.
        //
        // Remarks:
        //     {1A5B5108-A46D-4BE5-A201-C98D73432D4B} "DropDownButtonHoverGradient2"
        public static object DDMouseOverBackground2
        {
            get
            {
                return GetObject(SystemColors.WindowColorKey,
                    Loader.IDEVersion == 10 ? VsColors.DropDownBackgroundKey : VsColors.DropDownMouseOverBackgroundMiddle2Key);
            }
        }

        //
        // Summary:
        //     Drop-down button background color in hover state at bottom.
        //
        // Remarks:
        //     {EF98A86F-59D3-465C-9264-23EB2DAAA93A} "DropDownButtonHoverGradient3"
        public static object DDMouseOverBackground3
        {
            get
            {
                return GetObject(SystemColors.WindowColorKey,
                    Loader.IDEVersion == 10 ? VsColors.DropDownBackgroundKey : VsColors.DropDownMouseOverBackgroundEndKey);
            }
        }

        //
        // Summary:
        //     Drop-down button background color in pressed/open state.
        //
        // Remarks:
        //     {9FE35A52-0893-4CB4-BE02-BEF208D8A961} "DropDownButtonDownBackground"
        public static object DDPressedBackground
        {
            get
            {
                return GetObject(SystemColors.WindowColorKey,
                    Loader.IDEVersion == 10 ? VsColors.DropDownBackgroundKey : VsColors.DropDownMouseDownBackgroundKey);
            }
        }

        //
        // Summary:
        //     Drop-down button background color in disabled state.
        //
        // Remarks:
        //     {82E1FBB3-106B-4EE3-B4A9-8F5F29C158AE} "DropDownButtonDisabledBackground"
        public static object DDDisabledBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.DropDownDisabledBackgroundKey); }
        }

        //
        // Summary:
        //     Drop-down button background color when secondary button is in hover state at
        //     top.
        //
        // Remarks:
        //     {3C730CCC-5B69-4C6D-B60A-E37F47C83005} "DropDownButtonSecondaryHoverGradientTop"
        public static object DDBMouseOverBackground0
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey, 
                    VsColors.DropDownMouseOverBackgroundBeginKey, 
                    "DropDownButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button background color when secondary button is in hover state at
        //     middle 1.
        //
        // Remarks:
        //     {B087CD01-04FD-403D-ADC2-3641BFDC08C5} "DropDownButtonSecondaryHoverGradientMiddle1"
        public static object DDBMouseOverBackground1
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.DropDownMouseOverBackgroundMiddle1Key, 
                    "DropDownButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button background color when secondary button is in hover state at
        //     middle 2.
        //
        // Remarks:
        //     {EFFB2673-F9A0-4BBA-A087-78301F50F0EF} "DropDownButtonSecondaryHoverGradientMiddle2"
        public static object DDBMouseOverBackground2
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.DropDownMouseOverBackgroundMiddle2Key, 
                    "DropDownButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button background color when secondary button is in hover state at
        //     bottom.
        //
        // Remarks:
        //     {F73DC896-A44F-419F-87FA-A8C3D0EEEA0F} "DropDownButtonSecondaryHoverGradientBottom"
        public static object DDBMouseOverBackground3
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey,
                    VsColors.DropDownMouseOverBackgroundEndKey,
                    "DropDownButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button background color when secondary button is pressed/open.
        //
        // Remarks:
        //     {6851A8BD-1A42-4155-85EC-F6E543011585} "DropDownButtonSecondaryDown"
        public static object DDBPressedBackground
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.DropDownMouseDownBackgroundKey, 
                    "DropDownButtonMouseDownBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button separator color when mouse is hovering.
        //
        // Remarks:
        //     {663BA03A-6A39-4B7C-A339-1EABC44F0952} "DropDownButtonMouseOverSeparator"
        public static object DDBMouseOverSeparator
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlDarkColorKey,
                    VsColors.DropDownMouseOverBorderKey,
                    "DropDownButtonMouseOverSeparatorColorKey");
            }
        }

        //
        // Summary:
        //     Drop-down button separator color when button is pressed.
        //
        // Remarks:
        //     {627AEA13-7A61-4BC0-B704-3EC88149416B} "DropDownButtonSecondaryDownSeparator"
        public static object DDBPressedSeparator
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlDarkColorKey, 
                    VsColors.DropDownMouseDownBorderKey, 
                    "DropDownButtonMouseDownSeparatorColorKey");
            }
        }

        #endregion

        #region Combo-Box

        #region Combo-Box Colors

        //
        // Summary:
        //     Combo Box border color in normal state.
        //
        // Remarks:
        //     {B97A7284-50FD-4C80-B717-A2F0A9B452C4} "ComboBoxBorder"
        public static object CBNormalBorder
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ComboBoxBorderKey); }
        }

        //
        // Summary:
        //     Combo Box border color in hover state.
        //
        // Remarks:
        //     {DAEBC9D3-7C35-46F9-BC2C-35F664CB1C64} "ComboBoxMouseOverBorder"
        public static object CBMouseOverBorder
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ComboBoxMouseOverBorderKey); }
        }

        //
        // Summary:
        //     Combo Box border color in pressed state.
        //
        // Remarks:
        //     {CC884661-59B9-4A4E-9B2E-11AE554EDB2B} "ComboBoxMouseDownBorder"
        public static object CBPressedBorder
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ComboBoxMouseDownBorderKey); }
        }

        //
        // Summary:
        //     Combo Box border color in when focused.
        //
        // Remarks:
        //     "ComboBoxFocusedBorder"
        public static object CBFocusedBorder
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlDarkColorKey,
                    VsColors.ComboBoxMouseDownBorderKey, 
                    "ComboBoxFocusedBorderColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box border color in disabled state.
        //
        // Remarks:
        //     {DC76CA84-9059-48FA-8000-EEF73A80498E} "ComboBoxDisabledBorder"
        public static object CBDisabledBorder
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ComboBoxDisabledBorderKey); }
        }

        //
        // Summary:
        //     Combo Box arrow glyph color in normal state.
        //
        // Remarks:
        //     {16FA4344-3933-4247-88D3-212E540411A9} "ComboBoxGlyph"
        public static object CBNormalGlyph
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.ComboBoxGlyphKey); }
        }

        //
        // Summary:
        //     Combo Box arrow glyph color in hover state.
        //
        // Remarks:
        //     {4B018000-DD3E-4AE0-AC0C-3FA60A140429} "ComboBoxMouseOverGlyph"
        public static object CBMouseOverGlyph
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey,
                    VsColors.ComboBoxMouseOverGlyphKey,
                    "ComboBoxMouseOverGlyphColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box arrow glyph color in pressed state.
        //
        // Remarks:
        //     {492427EE-1374-4253-9AD2-B1B90E4E4849} "ComboBoxMouseDownGlyph"
        public static object CBPressedGlyph
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.WindowTextColorKey,
                    VsColors.ComboBoxMouseOverGlyphKey,
                    "ComboBoxMouseDownGlyphColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box arrow glyph color in disabled state.
        //
        // Remarks:
        //     {FA4CE0CB-7EBA-43C1-A4C2-38F76C1B613D} "ComboBoxDisabledGlyph"
        public static object CBDisabledGlyph
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.ComboBoxDisabledGlyphKey); }
        }

        //
        // Summary:
        //     Combo Box background color in normal state.
        //
        // Remarks:
        //     {28CE76AB-2EFD-4F10-8E65-49445EB663CC} "ComboBoxBackground"
        public static object CBNormalBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxBackgroundKey); }
        }

        //
        // Summary:
        //     Combo Box gradient start color in hover state.
        //
        // Remarks:
        //     {DAFF806C-5B2D-414D-8F4B-330F9EA4176B} "ComboBoxHoverGradientTop"
        public static object CBMouseOverBackground0
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxMouseOverBackgroundBeginKey); }
        }

        //
        // Summary:
        //     Combo Box gradient middle color in hover state.
        //
        // Remarks:
        //     {B3830A21-1A2C-4F87-9325-61D97CA0618E} "ComboBoxHoverGradientMiddle1"
        public static object CBMouseOverBackground1
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxMouseOverBackgroundMiddle1Key); }
        }

        //
        // Summary:
        //     Combo Box gradient middle color in hover state.
        //
        // Remarks:
        //     {A7A82A01-9376-4E77-89EA-EDDCD44DDAB8} "ComboBoxHoverGradientMiddle2"
        public static object CBMouseOverBackground2
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxMouseOverBackgroundMiddle2Key); }
        }

        //
        // Summary:
        //     Combo Box gradient end color in hover state.
        //
        // Remarks:
        //     {7E9036E2-B388-421C-91E8-7EF73ACCF36F} "ComboBoxHoverGradientBottom"
        public static object CBMouseOverBackground3
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxMouseOverBackgroundEndKey); }
        }

        //
        // Summary:
        //     Combo Box background color in pressed state.
        //
        // Remarks:
        //     {7FCE6170-E80D-4549-B21F-B6E2FD4F549E} "ComboBoxDownBackground"
        public static object CBPressedBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxMouseDownBackgroundKey); }
        }

        //
        // Summary:
        //     Combo Box background color in disabled state.
        //
        // Remarks:
        //     {0C84BE19-5341-418A-8C2F-9E48A19A2934} "ComboBoxDisabledBackground"
        public static object CBDisabledBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ComboBoxDisabledBackgroundKey); }
        }

        //
        // Summary:
        //     Combo Box button background color in hover state at top.
        //
        // Remarks:
        //     {52279EE8-2F7A-460E-B047-AB0884956116} "ComboBoxSecondaryHoverGradientTop"
        public static object CBBMouseOverBackground0
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey, 
                    VsColors.ComboBoxMouseOverBackgroundBeginKey, 
                    "ComboBoxButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box background color in  state at middle 1.
        //
        // Remarks:
        //     {131941A4-EA0B-45CC-8F57-95C81B22A0AC} "ComboBoxSecondaryHoverGradientMiddle1"
        public static object CBBMouseOverBackground1
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey, 
                    VsColors.ComboBoxMouseOverBackgroundMiddle1Key, 
                    "ComboBoxButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box background color in  state at middle 2.
        //
        // Remarks:
        //     {84F9A9B1-A603-4211-8A99-873DD57F7D81} "ComboBoxSecondaryHoverGradientMiddle2"
        public static object CBBMouseOverBackground2
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey, 
                    VsColors.ComboBoxMouseOverBackgroundMiddle2Key,
                    "ComboBoxButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box background color in  state at bottom.
        //
        // Remarks:
        //     {E3E0F7E5-B874-4D83-89B7-06C2C02B5FC3} "ComboBoxSecondaryHoverGradientBottom"
        public static object CBBMouseOverBackground3
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey,
                    VsColors.ComboBoxMouseOverBackgroundEndKey,
                    "ComboBoxButtonMouseOverBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box button background color in pressed state.
        //
        // Remarks:
        //     {7937189D-201C-4EFB-9785-A6C2B3100213} "ComboBoxSecondaryDown"
        public static object CBBPressedBackground
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.ComboBoxMouseDownBackgroundKey,
                    "ComboBoxButtonMouseDownBackgroundColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box button separator color in hover state.
        //
        // Remarks:
        //     {4F6FCBAF-A19A-4794-97E0-B6187D9C6322} "ComboBoxMouseOverSeparator"
        public static object CBBMouseOverSeparator
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlDarkColorKey,
                    VsColors.ComboBoxMouseOverBorderKey, 
                    "ComboBoxButtonMouseOverSeparatorColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box button separator color in pressed state.
        //
        // Remarks:
        //     {DE9BA2D7-1894-489D-9E73-9CF598059B9D} "ComboBoxMouseDownSeparator"
        public static object CBBPressedSeparator
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlDarkColorKey, 
                    VsColors.ComboBoxMouseDownBorderKey, 
                    "ComboBoxButtonMouseDownSeparatorColorKey");
            }
        }

        //
        // Summary:
        //     Combo Box popup background at top.
        //
        // Remarks:
        //     {90F5274E-3109-46EC-B765-E0762B806467} "ComboBoxPopupBackgroundBegin"
        public static object ComboPopupBgBeginKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.ComboBoxPopupBackgroundBeginKey); }
        }

        //
        // Summary:
        //     Combo Box popup background at bottom.
        //
        // Remarks:
        //     {57201D81-41FC-4146-891C-6AA616A5B66E} "ComboBoxPopupBackgroundEnd"
        public static object ComboPopupBgEndKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.ComboBoxPopupBackgroundEndKey); }
        }

        #endregion

        #region SearchBox Colors

        //
        // Summary:
        //     Search Box border color in normal state.
        //
        // Remarks:
        //     {A5358BF4-58E7-4B7C-B88D-713DEE215ED2} "SearchBoxBorder"
        public static object SBNormalBorder
        {
            get
            {
                return GetObjectEnv(SystemColors.WindowColorKey,
                    VsColors.SearchBoxBorderKey,
                    "SearchBoxBorderColorKey");
            }
        }

        //
        // Summary:
        //     Search Box border color in hover state.
        //
        // Remarks:
        //     {A59C925A-761F-4173-9D21-DF5814266E3A} "SearchBoxMouseOverBorder"
        public static object SBMouseOverBorder
        {
            get
            {
                return GetObjectEnv(SystemColors.WindowColorKey,
                    VsColors.SearchBoxMouseOverBorderKey,
                    "SearchBoxMouseOverBorderColorKey");
            }
        }

        //
        // Summary:
        //     Search Box border color in pressed state.
        //
        // Remarks:
        //     "SearchBoxPressedBorder"
        public static object SBPressedBorder
        {
            get
            {
                return GetObjectEnv(SystemColors.WindowColorKey,
                    VsColors.SearchBoxPressedBorderKey,
                    "SearchBoxPressedBorderColorKey");
            }
        }

        //
        // Summary:
        //     Search Box background color in normal state.
        //
        // Remarks:
        //     {0D2FBE03-CFE8-4EBA-B19E-A5673FB0BFBA} "SearchBoxBackground"
        public static object SBNormalBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxBackgroundKey); }
        }

        //
        // Summary:
        //     Computed Search Box background color in hover state.
        //
        // Remarks:
        //     {73DF69AC-3C8E-4A63-A30A-683E5ABC7138} "SearchBoxMouseOverBackground0"
        public static object SBMouseOverBackground0
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxMouseOverBackgroundBeginKey); }
        }

        //
        // Summary:
        //     Computed Search Box background color in hover state.
        //
        // Remarks:
        //     {B2EB1838-B7FB-4191-A673-2CFFB014C1F9} "SearchBoxMouseOverBackground1"
        public static object SBMouseOverBackground1
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxMouseOverBackgroundMiddle1Key); }
        }

        //
        // Summary:
        //     Computed Search Box background color in hover state.
        //
        // Remarks:
        //     {12EAA8E4-195E-4C9F-A9F7-B37E2334343E} "SearchBoxMouseOverBackground2"
        public static object SBMouseOverBackground2
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxMouseOverBackgroundMiddle2Key); }
        }

        //
        // Summary:
        //     Computed Search Box background color in hover state.
        //
        // Remarks:
        //     "SearchBoxMouseOverBackground3"
        public static object SBMouseOverBackground3
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxMouseOverBackgroundEndKey); }
        }

        //
        // Summary:
        //     Search Box background color in pressed state.
        //
        // Remarks:
        //     {C68075D5-C27A-48A9-B178-35FE14ACE701} "SearchBoxPressedBackground"
        public static object SBPressedBackground
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.SearchBoxPressedBackgroundKey); }
        }

        #endregion

        #endregion

        #region Scroll Bar

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarThumbGlyphKey"
        public static object ScrollBarArrowGlyphKey
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.ScrollBarThumbGlyphKey,
                    "ScrollBarArrowGlyphColorKey");
            }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.GrayTextKey"
        public static object ScrollBarArrowGlyphMouseOverKey
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.GrayTextKey, 
                    "ScrollBarArrowGlyphMouseOverColorKey");
            }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.WindowTextKey"
        public static object ScrollBarArrowGlyphPressedKey
        {
            get
            {
                return GetObjectEnv(SystemColors.ControlColorKey, 
                    VsColors.WindowTextKey,
                    "ScrollBarArrowGlyphPressedColorKey");
            }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarThumbGlyphKey"
        public static object ScrollBarArrowGlyphDisabledKey
        {
            get
            {
                return GetObjectEnv(
                    SystemColors.ControlColorKey, 
                    VsColors.ScrollBarThumbGlyphKey, 
                    "ScrollBarArrowGlyphDisabledColorKey");
            }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarArrowBackgroundKey"
        public static object ScrollBarArrowBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.ScrollBarArrowBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarArrowDisabledBackgroundKey"
        public static object ScrollBarArrowDisabledBackgroundKey
        {
            get { return GetObject(SystemColors.ControlLightColorKey, VsColors.ScrollBarArrowDisabledBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarArrowMouseOverBackgroundKey"
        public static object ScrollBarArrowMouseOverBackgroundKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ScrollBarArrowMouseOverBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar arrow button "VSColors.ScrollBarArrowPressedBackgroundKey"
        public static object ScrollBarArrowPressedBackgroundKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ScrollBarArrowPressedBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar background "VSColors.ScrollBarBackgroundKey"
        public static object ScrollBarBackgroundKey
        {
            get { return GetObject(SystemColors.WindowColorKey, VsColors.ScrollBarBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar background "VSColors.ScrollBarDisabledBackgroundKey"
        public static object ScrollBarDisabledBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.ScrollBarDisabledBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar background "VSColors.ScrollBarKey"
        public static object ScrollBarKey
        {
            get { return GetObject(SystemColors.WindowTextColorKey, VsColors.ScrollBarKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar thumb "VSColors.ScrollBarThumbBackgroundKey"
        public static object ScrollBarThumbBackgroundKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ScrollBarThumbBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar thumb "VSColors.ScrollBarThumbBorderKey"
        public static object ScrollBarThumbBorderKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.ScrollBarThumbBorderKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar thumb "VSColors.ScrollBarThumbGlyphKey"
        public static object ScrollBarThumbGlyphKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.ScrollBarThumbGlyphKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar thumb "VSColors.ScrollBarThumbMouseOverBackgroundKey"
        public static object ScrollBarThumbMouseOverBackgroundKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.ScrollBarThumbMouseOverBackgroundKey); }
        }

        //
        // Summary:
        //     VS color key for getting the scroll bar thumb "VSColors.ScrollBarThumbPressedBackgroundKey"
        public static object ScrollBarThumbPressedBackgroundKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.ScrollBarThumbPressedBackgroundKey); }
        }

        #endregion

        //
        // Summary:
        //     Border color in file tabs VSColors.FileTabBorderKey
        public static object FileTabBorderKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabBorderKey); }
        }

        //
        // Summary:
        //     File tab channel background color VSColors.FileTabChannelBackgroundKey
        public static object FileTabChannelBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabChannelBackgroundKey); }
        }

        //
        // Summary:
        //     The color of the border around a document portal in a file tab VSColors.FileTabDocumentBorderBackgroundKey
        public static object FileTabDocumentBorderBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabDocumentBorderBackgroundKey); }
        }

        //
        // Summary:
        //     The color of the splotch by the highlighted document VSColors.FileTabDocumentBorderHighlightKey
        public static object FileTabDocumentBorderHighlightKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabDocumentBorderHighlightKey); }
        }

        //
        // Summary:
        //     The color of the splotch by the shadowed document VSColors.FileTabDocumentBorderShadowKey
        public static object FileTabDocumentBorderShadowKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabDocumentBorderShadowKey); }
        }

        //
        // Summary:
        //     The dark color in the file tab background gradient VSColors.FileTabGradientDarkKey
        public static object FileTabGradientDarkKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabGradientDarkKey); }
        }

        //
        // Summary:
        //     The light color in the file tab background gradient VSColors.FileTabGradientLightKey
        public static object FileTabGradientLightKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabGradientLightKey); }
        }

        //
        // Summary:
        //     Border color of a hot file tab VSColors.FileTabHotBorderKey
        public static object FileTabHotBorderKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabHotBorderKey); }
        }

        //
        // Summary:
        //     Glyph color of a hot file tab VSColors.FileTabHotGlyphKey
        public static object FileTabHotGlyphKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabHotGlyphKey); }
        }

        //
        // Summary:
        //     Bottom gradient color of a hot file tab VSColors.FileTabHotGradientBottomKey
        public static object FileTabHotGradientBottomKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabHotGradientBottomKey); }
        }

        //
        // Summary:
        //     Top gradient color of a hot file tab VSColors.FileTabHotGradientTopKey
        public static object FileTabHotGradientTopKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabHotGradientTopKey); }
        }

        //
        // Summary:
        //     Highlighted text color in a file tab VSColors.FileTabHotTextKey
        public static object FileTabHotTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabHotTextKey); }
        }

        //
        // Summary:
        //     Background color of an inactive document portal in a file tab
        //     <para/>
        //     VSColors.FileTabInactiveDocumentBorderBackgroundKey
        public static object FileTabInactiveDocumentBorderBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabInactiveDocumentBorderBackgroundKey); }
        }

        //
        // Summary:
        //     Border color of an inactive document portal in a file tab
        //     <para/>
        //     VSColors.FileTabInactiveDocumentBorderEdgeKey
        public static object FileTabInactiveDocumentBorderEdgeKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.FileTabInactiveDocumentBorderEdgeKey); }
        }

        //
        // Summary:
        //     Bottom color of an inactive file tab gradient
        //     <para/>
        // {0F151748-3A4F-429F-BC47-C55B43EA822F} "FileTabInactiveGradientBottom"
        public static object FileTabInactiveGradientBottomKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabInactiveGradientBottomKey); }
        }

        //
        // Summary:
        //     Top color of an inactive file tab gradient
        //     <para/>
        //     "FileTabInactiveGradientTop"
        public static object FileTabInactiveGradientTopKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabInactiveGradientTopKey); }
        }

        //
        // Summary:
        //     Text color in an inactive file tab
        //     <para/>
        //     {4AC23C85-4EDC-413F-85F7-AA07B5C50893} "FileTabInactiveText"
        public static object FileTabInactiveTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabInactiveTextKey); }
        }

        //
        // Summary:
        //     Background color of the last active document portal in a file tab
        //     <para/>
        //     {CDA8CBC3-E8BD-459D-BF0C-E4B811A1815C} "FileTabLastActiveDocumentBorderBackground"
        public static object FileTabLastActiveDocumentBorderBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabLastActiveDocumentBorderBackgroundKey); }
        }

        //
        // Summary:
        //     Border color of the last active document portal in a file tab
        //     <para/>
        //     {F98CB5BD-DF39-4859-90F5-F91B5DFE432E} "FileTabLastActiveDocumentBorderEdge"
        public static object FileTabLastActiveDocumentBorderEdgeKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.FileTabLastActiveDocumentBorderEdgeKey); }
        }

        //
        // Summary:
        //     Glyph color of the last active document portal in a file tab
        //     <para/>
        //     {3E9B81A8-1956-487D-90D2-6E79704798D0} "FileTabLastActiveGlyph"
        public static object FileTabLastActiveGlyphKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabLastActiveGlyphKey); }
        }

        //
        // Summary:
        //     Bottom color of the last active document portal gradient
        //     <para/>
        //     {384EA7CB-0DCC-45DD-9C27-E7CF2DBEB604} "FileTabLastActiveGradientBottom"
        public static object FileTabLastActiveGradientBottomKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabLastActiveGradientBottomKey); }
        }

        //
        // Summary:
        //     Middle1 color of the last active document portal gradient
        //     <para/>
        //     "FileTabLastActiveGradientMiddle1"
        public static object FileTabLastActiveGradientMiddle1Key
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabLastActiveGradientMiddle1Key); }
        }

        //
        // Summary:
        //     Middle2 color of the last active document portal gradient
        //     <para/>
        //     {DDAC7D92-A7FA-4E8A-82A7-289C050FAF6F} "FileTabLastActiveGradientMiddle2"
        public static object FileTabLastActiveGradientMiddle2Key
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabLastActiveGradientMiddle2Key); }
        }

        //
        // Summary:
        //     Top color of the last active document portal gradient
        //     <para/>
        //     {C9622A58-4CB6-4FDE-A964-03921B5D1B49} "FileTabLastActiveGradientTop"
        public static object FileTabLastActiveGradientTopKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabLastActiveGradientTopKey); }
        }

        //
        // Summary:
        //     Text color of the last active document portal in a file tab
        //     <para/>
        //     {DD464A98-E3B7-4314-90C3-EFEEB890B44D} "FileTabLastActiveText"
        public static object FileTabLastActiveTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabLastActiveTextKey); }
        }

        //
        // Summary:
        //     Background color of a selected document portal in a file tab
        //     <para/>
        //     {76423375-C84E-44A7-8F58-BE96BFE89E9A} "FileTabSelectedBackground"
        public static object FileTabSelectedBackgroundKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabSelectedBackgroundKey); }
        }

        //
        // Summary:
        //     Border color of a selected document portal in a file tab
        //     <para/>
        //     {76DB9FD9-A5B0-4F8A-9522-3ED3FBA663A2} "FileTabSelectedBorder"
        public static object FileTabSelectedBorderKey
        {
            get { return GetObject(SystemColors.ControlDarkColorKey, VsColors.FileTabSelectedBorderKey); }
        }

        //
        // Summary:
        //     Bottom color of the selected file tab gradient
        //     <para/>
        //     {32ABC869-4C8F-4924-8FD5-027AD361BBE6} "FileTabSelectedGradientBottom"
        public static object FileTabSelectedGradientBottomKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabSelectedGradientBottomKey); }
        }

        //
        // Summary:
        //     Middle1 color of the selected file tab gradient
        //     <para/>
        //     {5EE599DF-BCF5-4B33-B071-D5AF9A0E8427} "FileTabSelectedGradientMiddle1"
        public static object FileTabSelectedGradientMiddle1Key
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabSelectedGradientMiddle1Key); }
        }

        //
        // Summary:
        //     Middle2 color of the selected file tab gradient
        //     <para/>
        //     {B343B38D-A587-4723-8D13-6C8FBD489F66} "FileTabSelectedGradientMiddle2"
        public static object FileTabSelectedGradientMiddle2Key
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabSelectedGradientMiddle2Key); }
        }

        //
        // Summary:
        //     Top color of the selected file tab gradient
        //     <para/>
        //     {099FFD2A-0201-4FA7-AC9F-94DF5B2B4372} "FileTabSelectedGradientTop"
        public static object FileTabSelectedGradientTopKey
        {
            get { return GetObject(SystemColors.ControlColorKey, VsColors.FileTabSelectedGradientTopKey); }
        }

        //
        // Summary:
        //     Text color of a selected file tab
        //     <para/>
        //     {48E4C5D7-6861-4FBA-BC77-CC89C1E06E91} "FileTabSelectedText"
        public static object FileTabSelectedTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabSelectedTextKey); }
        }

        //
        // Summary:
        //     Text color in a normal file tab
        //     <para/>
        //     {CF52BBAC-BBBA-487C-BCFB-BB08A21EDB30} "FileTabText"
        public static object FileTabTextKey
        {
            get { return GetObject(SystemColors.ControlTextColorKey, VsColors.FileTabTextKey); }
        }

        #endregion

    }
}
