using System;
using System.Windows.Forms;

namespace VAOpsWinNet
{
    // Pairs a page's control with the HTML help file shown for it

    public class HtmlHelpItem
    {
        public HtmlHelpItem(Control control, string fileName)
        {
            Control = control;
            FileName = fileName;
        }

        ///<summary>
        ///The control the help is for; it is the Target of the page's HtmlTip event
        ///</summary>
        public Control Control
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }
    }
}
