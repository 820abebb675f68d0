/*
 * COM interface over the Visual Studio image service; GetImage renders a moniker with the given
 * attributes and returns the result as an IVsUIObject.
 */
using Microsoft.VisualStudio.Imaging.Interop;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport]
    [Guid("676CE47B-7375-4D53-B0BC-EF9322A2AE62")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsImageService2 : IVsImageService
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IVsUIObject GetImage([In] ImageMoniker moniker, [In] ImageAttributes attributes);
    }
}
