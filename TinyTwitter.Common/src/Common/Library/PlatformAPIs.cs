/*
 * Exposes the native AlphaBlend function from coredll.dll to managed code through platform invoke,
 * with blending settings passed as a BlendFunction.
 */
using System;
using System.Runtime.InteropServices;

namespace TinyTwitter.Common.Library
{
    public class PlatformAPIs
    {
        [DllImport("coredll.dll", EntryPoint = "AlphaBlend")]
        public static extern int AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest,
                    IntPtr hdcSrc, int xSrc, int ySrc, int cxSrc, int cySrc, BlendFunction blendFunction);
    }
}
