/*
 * Holds a GDI bitmap handle that is freed with DeleteObject on release, only when constructed as
 * owning it; zero and -1 count as invalid handles.
 */
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System;

namespace VASnippetEditor
{
	internal class SafeHBitmapHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		[SecurityCritical]
		internal SafeHBitmapHandle(IntPtr preexistingHandle, bool ownsHandle)
			: base(ownsHandle)
		{
			this.SetHandle(preexistingHandle);
		}

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		protected override bool ReleaseHandle()
		{
			return DeleteObject(this.handle);
		}
	}
}
