/*
 * COM wrapper whose get_Data returns the HRESULT directly and hands back the image payload as a
 * marshaled object, such as a Bitmap.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport]
    [Guid("86FD1A37-A8C2-41DF-98FA-086D79BFD33E")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsUIObject
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Data([MarshalAs(UnmanagedType.Struct)] out object pVar);
    }
}
