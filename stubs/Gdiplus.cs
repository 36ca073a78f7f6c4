// Stand-in for GDI+: its object shells, and the flat API calls the module makes over tables of live
// graphics, images and started tokens. It draws nothing. Handles are small numbers, since the
// module keeps them in 32-bit fields.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gdiplus {
    internal enum Status {
        Ok,
        GenericError,
        InvalidParameter,
    }

    internal enum InterpolationMode {
        Invalid = -1,
        Default,
        LowQuality,
        HighQuality,
        Bilinear,
        Bicubic,
        NearestNeighbor,
        HighQualityBilinear,
        HighQualityBicubic,
    }

    internal enum SmoothingMode {
        Invalid = -1,
        Default,
        HighSpeed,
        HighQuality,
        None,
        AntiAlias,
    }

    /// <summary>
    /// The native handle at +0, the last status at +4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Graphics {
    }

    /// <summary>
    /// The native handle at +4, the last status at +8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Image {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Bitmap {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct Color {
    }

    internal struct GpImage {
    }
}

/// <summary>
/// The modes kept on a live graphics.
/// </summary>
internal class GpGraphics {
    internal Gdiplus.InterpolationMode Interpolation;
    internal Gdiplus.SmoothingMode Smoothing;
}

internal partial class Module1 {
    internal static Dictionary<int, GpGraphics> GdipGraphics = new Dictionary<int, GpGraphics>();
    internal static HashSet<int> GdipImages = new HashSet<int>();
    internal static HashSet<uint> GdipTokens = new HashSet<uint>();
    internal static HashSet<nint> GdipBlocks = new HashSet<nint>();
    private static uint lastGdiObject = 0x100;

    internal static Gdiplus.Status GdipSetInterpolationMode(int graphics, Gdiplus.InterpolationMode interpolationMode) {
        if (!GdipGraphics.TryGetValue(graphics, out GpGraphics live)) {
            return Gdiplus.Status.InvalidParameter;
        }

        live.Interpolation = interpolationMode;
        return Gdiplus.Status.Ok;
    }

    internal static Gdiplus.Status GdipSetSmoothingMode(int graphics, Gdiplus.SmoothingMode smoothingMode) {
        if (!GdipGraphics.TryGetValue(graphics, out GpGraphics live)) {
            return Gdiplus.Status.InvalidParameter;
        }

        live.Smoothing = smoothingMode;
        return Gdiplus.Status.Ok;
    }

    internal static unsafe Gdiplus.Status GdipDrawImageRectI(int graphics, Gdiplus.GpImage* image, int x, int y, int width, int height) {
        bool live = GdipGraphics.ContainsKey(graphics) && GdipImages.Contains((int)(nint)image);
        return live ? Gdiplus.Status.Ok : Gdiplus.Status.InvalidParameter;
    }

    internal static unsafe Gdiplus.Status GdipCreateHBITMAPFromBitmap(int bitmap, HBITMAP__** hbmReturn, uint background) {
        if (!GdipImages.Contains(bitmap)) {
            return Gdiplus.Status.InvalidParameter;
        }

        *hbmReturn = (HBITMAP__*)NewGdiObject();
        return Gdiplus.Status.Ok;
    }

    internal static unsafe Gdiplus.Status GdipCreateHICONFromBitmap(int bitmap, HICON__** hbmReturn) {
        if (!GdipImages.Contains(bitmap)) {
            return Gdiplus.Status.InvalidParameter;
        }

        *hbmReturn = (HICON__*)NewGdiObject();
        return Gdiplus.Status.Ok;
    }

    private static uint NewGdiObject() {
        lastGdiObject += 4;
        GdiObjects.Add(lastGdiObject);
        return lastGdiObject;
    }

    /// <summary>
    /// Frees a block that GDI+ allocated.
    /// </summary>
    internal static unsafe void GdipFree(void* ptr) {
        if (GdipBlocks.Remove((nint)ptr)) {
            NativeMemory.Free(ptr);
        }
    }

    internal static void GdiplusShutdown(uint token) {
        GdipTokens.Remove(token);
    }

    /// <summary>
    /// C++ delete of a Gdiplus::Image, whose 32-bit value is its handle: disposes the image.
    /// </summary>
    internal static void delete(uint image) {
        GdipImages.Remove((int)image);
    }
}
