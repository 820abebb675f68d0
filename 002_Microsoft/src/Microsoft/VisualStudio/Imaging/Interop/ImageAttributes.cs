/*
 * Sequential layout of the image request passed by value to IVsImageService2.GetImage; field order
 * and packing must stay as declared, and callers set StructSize from Marshal.SizeOf.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Imaging.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("EC05985A-3DBD-49E4-B02A-8C111AD14285", "Microsoft.VisualStudio.Imaging.Interop.ImageAttributes")]
    public struct ImageAttributes
    {
        public int StructSize;
        public uint Flags;
        public int LogicalWidth;
        public int LogicalHeight;
        public int Dpi;
        public uint Format;
        public uint ImageType;
        public uint Background;
        public uint GrayscaleBiasColor;
        public int HighContrast;
    }
}
