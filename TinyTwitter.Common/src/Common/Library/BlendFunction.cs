using System.Runtime.InteropServices;

namespace TinyTwitter.Common.Library
{
    /// <summary>
    /// The four-byte BLENDFUNCTION structure AlphaBlend takes by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
