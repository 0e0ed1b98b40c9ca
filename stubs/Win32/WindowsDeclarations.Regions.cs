/*
 * Stand-in for the GDI region calls (gdi32) the shape regions use: rectangular and elliptic
 * regions kept as handles into a table, with GDI's point test (right and bottom edges outside).
 */
using System;
using System.Collections.Generic;

namespace Quavinia.Common.Declarations
{
    public static partial class WindowsDeclarations
    {
        private sealed class GdiRegion
        {
            public int Left, Top, Right, Bottom;
            public bool Elliptic;
        }

        private static readonly Dictionary<IntPtr, GdiRegion> _gdiRegions = new Dictionary<IntPtr, GdiRegion>();
        private static int _nextGdiRegion = 1;

        public static IntPtr CreateRectRgn(int left, int top, int right, int bottom)
        {
            return AddRegion(left, top, right, bottom, false);
        }

        public static IntPtr CreateEllipticRgn(int left, int top, int right, int bottom)
        {
            return AddRegion(left, top, right, bottom, true);
        }

        public static bool PtInRegion(IntPtr hrgn, int x, int y)
        {
            GdiRegion r;
            lock (_gdiRegions)
                if (!_gdiRegions.TryGetValue(hrgn, out r)) return false;
            if (x < r.Left || x >= r.Right || y < r.Top || y >= r.Bottom) return false;
            if (!r.Elliptic) return true;
            // the ellipse inscribed in the bounding box, tested at the pixel centre
            double a = (r.Right - r.Left) / 2.0, b = (r.Bottom - r.Top) / 2.0;
            double dx = (x + 0.5 - (r.Left + a)) / a, dy = (y + 0.5 - (r.Top + b)) / b;
            return dx * dx + dy * dy <= 1.0;
        }

        /// <summary>
        /// Releases a region handle.
        /// </summary>
        public static bool DeleteObject(IntPtr hObject)
        {
            lock (_gdiRegions)
                return _gdiRegions.Remove(hObject);
        }

        private static IntPtr AddRegion(int left, int top, int right, int bottom, bool elliptic)
        {
            GdiRegion r = new GdiRegion
            {
                Left = Math.Min(left, right), Right = Math.Max(left, right),
                Top = Math.Min(top, bottom), Bottom = Math.Max(top, bottom), Elliptic = elliptic
            };
            lock (_gdiRegions)
            {
                IntPtr handle = new IntPtr(_nextGdiRegion++);
                _gdiRegions.Add(handle, r);
                return handle;
            }
        }
    }
}
