// Stand-in for the reslicing routines of the suite's native image library (not in the repository):
// axial/coronal/sagittal slices and slabs, oblique slices, curved (panoramic) reformats and Transpose,
// written in managed code over the volume that the study managers hand in as an array of pointers
// to pinned ushort slices.
//
// Layout, as both study managers call these: a slice is [outer, inner] with the inner index fastest;
// the second argument is the inner length, the third the outer length (rows), then the slice count.
// Slab methods: 3 takes the maximum, any other the mean. attn is accepted and not used.
// The curved reformats take the outer length first (LoadPanoramic3PtrArr: outer, inner; StudyManager
// hands LoadPanoramicSlice4 inner, outer) and their curve points are float[n, 2] pairs in the axial
// picture's (x, y) = (outer index, inner index).
// A rotation is a row-major 3x3 matrix turning view coordinates into volume coordinates about the
// volume centre. The routines return 1 on success and 0 on bad arguments.
using System;

namespace Quavinia.Common.Declarations
{
    public static partial class QuaviniaDeclarations
    {
        /// <summary>
        /// Axis-aligned slice, or a slab of ±overlap neighbours, at frame z (1 for the first slice, as 005
        /// counts frames). numBuffers is the direction:
        /// 1 axial (dst [outer, inner]), 2: inner index fixed (dst [outer, nz]),
        /// 3: outer index fixed (dst [inner, nz], the inner axis mirrored, as 005's pane of these
        /// slices draws the other pane's hairline).
        /// </summary>
        public static unsafe int LoadFrame3PtrArr(IntPtr header, ushort headersize, ushort rows, ushort cols, IntPtr data,
            ushort z, ushort numBuffers, int overlap, int method, float attn)
        {
            int nx = headersize, ny = rows, nz = cols;
            int fixedLen = numBuffers == 1 ? nz : numBuffers == 2 ? nx : numBuffers == 3 ? ny : 0;
            if (header == IntPtr.Zero || data == IntPtr.Zero || nx == 0 || ny == 0 || fixedLen == 0 || z < 1 || z > fixedLen)
                return 0;
            IntPtr* slices = (IntPtr*)header;
            ushort* dst = (ushort*)data;
            int lo = Math.Max(0, z - 1 - Math.Max(0, overlap)), hi = Math.Min(fixedLen - 1, z - 1 + Math.Max(0, overlap));
            int outer = numBuffers == 3 ? nx : ny, inner = numBuffers == 1 ? nx : nz;
            for (int a = 0; a < outer; a++)
                for (int b = 0; b < inner; b++)
                {
                    Accumulator acc = new Accumulator(method);
                    for (int k = lo; k <= hi; k++)
                    {
                        if (numBuffers == 1) acc.Add(((ushort*)slices[k])[a * nx + b]);
                        else if (numBuffers == 2) acc.Add(((ushort*)slices[b])[a * nx + k]);
                        else acc.Add(((ushort*)slices[b])[k * nx + nx - 1 - a]);
                    }
                    dst[a * inner + b] = acc.Result;
                }
            return 1;
        }

        /// <summary>
        /// Slice through the volume turned by rotation. viewMatrix is the direction: 2 axial, 1 normal
        /// along the inner axis, 0 normal along the outer axis; the output is [dateCols, dateRows]
        /// like LoadFrame3PtrArr's (2 and 3), mirrored the same way for 0. startSlice = frame - (n + 1) / 2
        /// is the plane's offset from the centre, so frame (1-based) gives LoadFrame3PtrArr's slice when
        /// rotation is the identity. framestep is the in-plane step.
        /// </summary>
        public static unsafe int LoadSlice4(IntPtr header, ushort headersize, ushort rows, ushort cols, float framestep,
            IntPtr data, ushort dateRows, ushort dateCols, float startSlice, IntPtr rotation, ushort numBuffers,
            ushort bufferSize, int viewMatrix, int overlap, int method, float attn)
        {
            if (header == IntPtr.Zero || data == IntPtr.Zero || headersize == 0 || rows == 0 || cols == 0 || viewMatrix < 0 || viewMatrix > 2)
                return 0;
            Volume vol = new Volume(header, headersize, rows, cols, rotation);
            ushort* dst = (ushort*)data;
            for (int a = 0; a < dateCols; a++)
                for (int b = 0; b < dateRows; b++)
                {
                    double u = (b - (dateRows - 1) / 2.0) * framestep, v = (a - (dateCols - 1) / 2.0) * framestep;
                    Accumulator acc = new Accumulator(method);
                    for (int k = -Math.Max(0, overlap); k <= Math.Max(0, overlap); k++)
                    {
                        double w = startSlice + k;
                        if (viewMatrix == 2) acc.Add(vol.Sample(u, v, w));
                        else if (viewMatrix == 1) acc.Add(vol.Sample(w, v, u));
                        else acc.Add(vol.Sample(-v, w, u));
                    }
                    dst[a * dateRows + b] = acc.Result;
                }
            return 1;
        }

        /// <summary>
        /// Curved reformat: header points at the first slice of the window (the top margin). For each
        /// point i and each of height slices h, samples the segment curve1[i]..curve2[i]
        /// (2 * overlap + 1 samples) and combines them; dst is [numPoints, height].
        /// </summary>
        public static unsafe int LoadPanoramic3PtrArr(IntPtr header, ushort sizeX, ushort sizeY, ushort height, IntPtr curve1,
            IntPtr curve2, int numPoints, int overlap, IntPtr data, int method, float attn)
        {
            if (header == IntPtr.Zero || data == IntPtr.Zero || curve1 == IntPtr.Zero || curve2 == IntPtr.Zero || sizeX == 0 || sizeY == 0 || numPoints <= 0)
                return 0;
            IntPtr* slices = (IntPtr*)header;
            for (int h = 0; h < height; h++)
            {
                Volume plane = new Volume(new IntPtr(slices + h), sizeY, sizeX, 1, IntPtr.Zero);
                Panoramic(curve1, curve2, numPoints, overlap, data, height, h, method,
                    (x, y) => plane.SampleVoxel(y, x, 0));
            }
            return 1;
        }

        /// <summary>
        /// Curved reformat in the turned volume: the curve lies in the turned axial view, and slice h of
        /// the output is the view's plane topMargin + h, turned about the volume centre. voxelRatio is the
        /// slice spacing over the in-plane voxel size. dst is [numPoints, height].
        /// </summary>
        public static unsafe int LoadPanoramicSlice4(IntPtr header, ushort sizeX, ushort sizeY, ushort sizeZ, IntPtr curve1,
            IntPtr curve2, int numPoints, int overlap, IntPtr data, IntPtr rotation, int numBuffers, ushort height,
            ushort topMargin, float voxelRatio, int method, float attn)
        {
            if (header == IntPtr.Zero || data == IntPtr.Zero || curve1 == IntPtr.Zero || curve2 == IntPtr.Zero || sizeX == 0 || sizeY == 0 || sizeZ == 0 || numPoints <= 0 || voxelRatio <= 0)
                return 0;
            Volume vol = new Volume(header, sizeX, sizeY, sizeZ, rotation) { ZRatio = voxelRatio };
            for (int h = 0; h < height; h++)
            {
                double w = topMargin + h - vol.Cz;
                Panoramic(curve1, curve2, numPoints, overlap, data, height, h, method,
                    (x, y) => vol.Sample(y - vol.Cx, x - vol.Cy, w));
            }
            return 1;
        }

        /// <summary>Writes src [dimX, dimY] turned into dst [dimY, dimX].</summary>
        public static unsafe void Transpose(IntPtr src, ushort dimX, ushort dimY, ref ushort dst)
        {
            fixed (ushort* d = &dst)
                Transpose(src, dimX, dimY, new IntPtr(d));
        }

        public static unsafe void Transpose(IntPtr src, ushort dimX, ushort dimY, IntPtr dst)
        {
            ushort* s = (ushort*)src, d = (ushort*)dst;
            for (int x = 0; x < dimX; x++)
                for (int y = 0; y < dimY; y++)
                    d[y * dimX + x] = s[x * dimY + y];
        }

        private static unsafe void Panoramic(IntPtr curve1, IntPtr curve2, int numPoints, int overlap, IntPtr data,
            int height, int h, int method, Func<double, double, int> sample)
        {
            float* c1 = (float*)curve1, c2 = (float*)curve2;
            int steps = 2 * Math.Max(0, overlap);
            for (int i = 0; i < numPoints; i++)
            {
                Accumulator acc = new Accumulator(method);
                for (int j = 0; j <= steps; j++)
                {
                    double t = steps == 0 ? 0 : (double)j / steps;
                    acc.Add(sample(c1[2 * i] + t * (c2[2 * i] - c1[2 * i]), c1[2 * i + 1] + t * (c2[2 * i + 1] - c1[2 * i + 1])));
                }
                ((ushort*)data)[i * height + h] = acc.Result;
            }
        }

        /// <summary>Mean (rounded) or, for method 3, maximum of the samples that fell inside the volume.</summary>
        private struct Accumulator
        {
            private readonly bool _max;
            private double _sum;
            private int _count;
            private int _top;

            public Accumulator(int method)
            {
                _max = method == 3;
                _sum = 0;
                _count = 0;
                _top = 0;
            }

            public void Add(int value)
            {
                if (value < 0)
                    return;
                _sum += value;
                _count++;
                _top = Math.Max(_top, value);
            }

            public ushort Result
            {
                get { return (ushort)(_count == 0 ? 0 : _max ? _top : (int)Math.Round(_sum / _count)); }
            }
        }

        /// <summary>The slices with trilinear sampling, optionally through a rotation about the centre.</summary>
        private unsafe struct Volume
        {
            private readonly IntPtr* _slices;
            private readonly int _nx, _ny, _nz;
            private readonly double[] _m;
            public double Cx, Cy, Cz, ZRatio;

            public Volume(IntPtr header, int nx, int ny, int nz, IntPtr rotation)
            {
                _slices = (IntPtr*)header;
                _nx = nx;
                _ny = ny;
                _nz = nz;
                Cx = (nx - 1) / 2.0;
                Cy = (ny - 1) / 2.0;
                Cz = (nz - 1) / 2.0;
                ZRatio = 1;
                _m = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                if (rotation != IntPtr.Zero)
                    for (int i = 0; i < 9; i++)
                        _m[i] = ((double*)rotation)[i];
            }

            /// <summary>Value at view offset (u, v, w) from the centre, or -1 outside the volume.</summary>
            public int Sample(double u, double v, double w)
            {
                w *= ZRatio;
                return SampleVoxel(Cx + _m[0] * u + _m[1] * v + _m[2] * w,
                                   Cy + _m[3] * u + _m[4] * v + _m[5] * w,
                                   Cz + (_m[6] * u + _m[7] * v + _m[8] * w) / ZRatio);
            }

            /// <summary>Trilinear value at voxel coordinates, or -1 outside the volume.</summary>
            public int SampleVoxel(double x, double y, double z)
            {
                const double eps = 1e-6;
                if (x < -eps || y < -eps || z < -eps || x > _nx - 1 + eps || y > _ny - 1 + eps || z > _nz - 1 + eps)
                    return -1;
                x = Math.Min(Math.Max(x, 0), _nx - 1);
                y = Math.Min(Math.Max(y, 0), _ny - 1);
                z = Math.Min(Math.Max(z, 0), _nz - 1);
                int x0 = (int)x, y0 = (int)y, z0 = (int)z;
                int x1 = Math.Min(x0 + 1, _nx - 1), y1 = Math.Min(y0 + 1, _ny - 1), z1 = Math.Min(z0 + 1, _nz - 1);
                double fx = x - x0, fy = y - y0, fz = z - z0;
                ushort* s0 = (ushort*)_slices[z0], s1 = (ushort*)_slices[z1];
                double p0 = Bilinear(s0, x0, x1, y0, y1, fx, fy);
                double p1 = fz == 0 ? 0 : Bilinear(s1, x0, x1, y0, y1, fx, fy);
                return (int)Math.Round(p0 + fz * (p1 - p0));
            }

            private double Bilinear(ushort* s, int x0, int x1, int y0, int y1, double fx, double fy)
            {
                double a = s[y0 * _nx + x0] + fx * (s[y0 * _nx + x1] - s[y0 * _nx + x0]);
                double b = s[y1 * _nx + x0] + fx * (s[y1 * _nx + x1] - s[y1 * _nx + x0]);
                return a + fy * (b - a);
            }
        }
    }
}
