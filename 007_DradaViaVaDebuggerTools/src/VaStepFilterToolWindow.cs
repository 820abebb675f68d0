using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("4193beee-0a23-4619-bf2f-6d609ceacc01")]
    internal class VaStepFilterToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public VaStepFilterToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.ToolWindowTitle;
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            // Offset into the 16x16 bitmap strip; 0 takes the first image.
            this.BitmapIndex = 0;

            // The choice of content is made once, when the pane is built, so turning the add-on on
            // or off afterwards does not swap what an open window shows.
            if (!VaDebuggerToolsPackage.me.disabled)
            {
                // The control gets both the package and this pane.
                this.Content = new VaStepFilterControl(VaDebuggerToolsPackage.me, this);
            }
            else
            {
                // Shown in place of the editor while the package reports itself disabled.
                this.Content = new VaDisabledControl();
            }
        }
    }
}
