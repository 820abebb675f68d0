/*
 * Presents a raw native window handle as a Windows Forms IWin32Window so it can serve as a dialog
 * owner.
 */
using System.Windows.Forms;
using System;

namespace VASnippetEditor
{
	public class OldWindow : IWin32Window
	{
		private IntPtr _handle;

		public OldWindow(IntPtr handle)
		{
			_handle = handle;
		}

		#region IWin32Window Members

		IntPtr IWin32Window.Handle
		{
			get { return _handle; }
		}

		#endregion
	}
}
