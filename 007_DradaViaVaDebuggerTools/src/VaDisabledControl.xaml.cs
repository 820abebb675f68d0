/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
#pragma warning disable 1168

using System.Windows;
using System.Windows.Controls;

namespace DradaVia.VaDebuggerTools
{
    /// <summary>
    /// Interaction logic for VaDisabledControl.xaml
    /// </summary>
    internal partial class VaDisabledControl : UserControl
    {
        public VaDisabledControl()
        {
            InitializeComponent();
        }
    }
}
