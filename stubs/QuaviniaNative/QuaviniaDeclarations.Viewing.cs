/*
 * Stand-in for the native viewer routines of the suite's image library (not in the repository):
 * spline tracing of curves in 2-D and 3-D, offset curves, the nerve tube's distance, sections and
 * projections, pixel extraction and statistics of a region, byte transposition and the 2-D image
 * filter, written in managed code. Arrays are passed as pointers to pinned memory as before.
 */
using System;

namespace Quavinia.Common.Declarations
{
    public static unsafe partial class QuaviniaDeclarations
    {
        private const int TraceCurveCapacity = 10000;

        /// <summary>
        /// Hermite spline through n 2-D points (tangents (1 - alpha) * (next - previous) / 2),
        /// resampled every step along its length into dst: outN + 1 points from the first to the
        /// last control point, outN reported. 0 when the curve has no length.
        /// </summary>
        public static ushort TraceCurve(int n, IntPtr srcXY, ref int outN, IntPtr dstXY, double alpha, double step)
        {
            return Trace((float*)srcXY, n, 2, ref outN, (float*)dstXY, alpha, step);
        }

        public static ushort TraceCurve3D(int n, IntPtr srcXYZ, ref int outN, IntPtr dstXYZ, double alpha, double step)
        {
            return Trace((float*)srcXYZ, n, 3, ref outN, (float*)dstXYZ, alpha, step);
        }

        private static ushort Trace(float* src, int n, int dim, ref int outN, float* dst, double alpha, double step)
        {
            outN = 0;
            if (n < 2 || step <= 0) return 0;
            double[] m = new double[n * dim];
            for (int i = 0; i < n; i++)
            {
                int prev = Math.Max(0, i - 1), next = Math.Min(n - 1, i + 1);
                double f = (1 - alpha) / (next - prev);
                for (int k = 0; k < dim; k++)
                    m[i * dim + k] = f * (src[next * dim + k] - src[prev * dim + k]);
            }

            double[] p = new double[dim], last = new double[dim];
            for (int k = 0; k < dim; k++) last[k] = src[k];
            Write(dst, 0, dim, last);
            int count = 1;
            double sinceLast = 0;
            const int sub = 64;
            for (int i = 0; i < n - 1; i++)
            {
                for (int s = 1; s <= sub; s++)
                {
                    double t = (double)s / sub, t2 = t * t, t3 = t2 * t;
                    double h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                    double d = 0;
                    for (int k = 0; k < dim; k++)
                    {
                        double v = h00 * src[i * dim + k] + h10 * m[i * dim + k] + h01 * src[(i + 1) * dim + k] + h11 * m[(i + 1) * dim + k];
                        d += (v - last[k]) * (v - last[k]);
                        p[k] = v;
                    }
                    d = Math.Sqrt(d);
                    while (sinceLast + d >= step && count < TraceCurveCapacity)
                    {
                        double r = (step - sinceLast) / d;
                        double[] q = new double[dim];
                        for (int k = 0; k < dim; k++) q[k] = last[k] + (p[k] - last[k]) * r;
                        Write(dst, count++, dim, q);
                        d -= step - sinceLast;
                        sinceLast = 0;
                        Array.Copy(q, last, dim);
                    }
                    sinceLast += d;
                    Array.Copy(p, last, dim);
                }
            }
            if (count == 1) return 0;
            if (sinceLast > 1e-6 && count < TraceCurveCapacity) Write(dst, count++, dim, last);
            outN = count - 1;
            return 1;
        }

        private static void Write(float* dst, int row, int dim, double[] v)
        {
            for (int k = 0; k < dim; k++) dst[row * dim + k] = (float)v[k];
        }

        /// <summary>
        /// The two curves parallel to the n-point curve at halfThickness / pixelSize to the left
        /// (out1) and right (out2) of its direction.
        /// </summary>
        public static ushort OffsetCurves(int n, IntPtr curveXY, float pixelSize, int halfThickness, IntPtr out1, IntPtr out2)
        {
            if (n < 2 || pixelSize <= 0) return 0;
            float* c = (float*)curveXY, a = (float*)out1, b = (float*)out2;
            double h = halfThickness / pixelSize;
            for (int i = 0; i < n; i++)
            {
                int prev = Math.Max(0, i - 1), next = Math.Min(n - 1, i + 1);
                double dx = c[next * 2] - c[prev * 2], dy = c[next * 2 + 1] - c[prev * 2 + 1];
                double len = Math.Sqrt(dx * dx + dy * dy);
                double nx = len == 0 ? 0 : -dy / len, ny = len == 0 ? 0 : dx / len;
                a[i * 2] = (float)(c[i * 2] + nx * h);
                a[i * 2 + 1] = (float)(c[i * 2 + 1] + ny * h);
                b[i * 2] = (float)(c[i * 2] - nx * h);
                b[i * 2 + 1] = (float)(c[i * 2 + 1] - ny * h);
            }
            return 1;
        }

        /// <summary>
        /// Distance of the 3-D point to the axis of the tube through n points; -1 when it is more
        /// than r away.
        /// </summary>
        public static float TubeDistance(int n, IntPtr pts3D, float r, IntPtr pt)
        {
            if (n < 1) return -1f;
            float* p = (float*)pt;
            double d = DistanceToPolyline((float*)pts3D, n, p[0], p[1], p[2]);
            return d <= r ? (float)d : -1f;
        }

        /// <summary>
        /// Marks in the h x w mask (rows along axisY, columns along axisX, scale units a cell,
        /// centred on centre) the cells whose distance to the tube axis lies in (ringDist, radius]:
        /// the outline of the tube's section by that plane.
        /// </summary>
        public static int TubeSectionEx(int n, IntPtr pts3D, float r0, float radius, float ringDist, IntPtr centre, IntPtr axisX, IntPtr axisY, IntPtr mask, int w, int h, float scale)
        {
            if (n < 1 || w <= 0 || h <= 0) return 0;
            float* pts = (float*)pts3D, c = (float*)centre, ax = (float*)axisX, ay = (float*)axisY;
            byte* m = (byte*)mask;
            for (int row = 0; row < h; row++)
                for (int col = 0; col < w; col++)
                {
                    double u = (col - w / 2.0) * scale, v = (row - h / 2.0) * scale;
                    double d = DistanceToPolyline(pts, n, c[0] + u * ax[0] + v * ay[0], c[1] + u * ax[1] + v * ay[1], c[2] + u * ax[2] + v * ay[2]);
                    m[row * w + col] = (byte)(d <= radius && d > ringDist ? 1 : 0);
                }
            return 1;
        }

        /// <summary>
        /// Along the vertical line through the axial point (x, y), marks each of the h rows z
        /// whose point (x, y, z) lies between r2 and r1 from the tube axis.
        /// </summary>
        public static int PointArrayProjectionOnVerticalLine(IntPtr axPt, IntPtr countT, int h, float step, IntPtr pts3D, int n, float r1, float r2)
        {
            if (n < 1) return 0;
            float* a = (float*)axPt, pts = (float*)pts3D;
            byte* count = (byte*)countT;
            for (int z = 0; z < h; z++)
            {
                double d = DistanceToPolyline(pts, n, a[0], a[1], z);
                count[z] = (byte)(d <= r1 && d > r2 ? 1 : 0);
            }
            return 1;
        }

        private static double DistanceToPolyline(float* pts, int n, double x, double y, double z)
        {
            double best = double.MaxValue;
            if (n == 1) return Math.Sqrt(Sq(x - pts[0]) + Sq(y - pts[1]) + Sq(z - pts[2]));
            for (int i = 0; i < n - 1; i++)
            {
                float* a = pts + i * 3, b = pts + (i + 1) * 3;
                double ex = b[0] - a[0], ey = b[1] - a[1], ez = b[2] - a[2];
                double len2 = ex * ex + ey * ey + ez * ez;
                double t = len2 == 0 ? 0 : ((x - a[0]) * ex + (y - a[1]) * ey + (z - a[2]) * ez) / len2;
                t = Math.Max(0, Math.Min(1, t));
                double d = Sq(x - a[0] - t * ex) + Sq(y - a[1] - t * ey) + Sq(z - a[2] - t * ez);
                best = Math.Min(best, d);
            }
            return Math.Sqrt(best);
        }

        private static double Sq(double v)
        {
            return v * v;
        }

        /// <summary>
        /// Copies the values of the n (x, y) points of the picture [x, y] (rows x values along x,
        /// cols along y) into outValues; 0 when a point lies outside the picture.
        /// </summary>
        public static int ExtractData(IntPtr pic, IntPtr outValues, IntPtr pts, ref int n, int rows, int cols)
        {
            ushort* p = (ushort*)pic, o = (ushort*)outValues;
            float* xy = (float*)pts;
            for (int i = 0; i < n; i++)
            {
                int x = (int)xy[i * 2], y = (int)xy[i * 2 + 1];
                if (x < 0 || y < 0 || x >= rows || y >= cols) return 0;
                o[i] = p[x * cols + y];
            }
            return 1;
        }

        /// <summary>
        /// Mean and (sample) standard deviation of n values; 0 for fewer than two.
        /// </summary>
        public static int Stat(IntPtr values, int n, ref double mean, ref double stdDev)
        {
            if (n < 2) return 0;
            ushort* v = (ushort*)values;
            double sum = 0;
            for (int i = 0; i < n; i++) sum += v[i];
            double avg = sum / n, sq = 0;
            for (int i = 0; i < n; i++) sq += (v[i] - avg) * (v[i] - avg);
            mean = avg;
            stdDev = Math.Sqrt(sq / (n - 1));
            return 1;
        }

        /// <summary>
        /// dst (cols x rows) = transpose of src (rows x cols).
        /// </summary>
        public static void TransposeByte(IntPtr src, ushort rows, ushort cols, IntPtr dst)
        {
            byte* s = (byte*)src, d = (byte*)dst;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    d[c * rows + r] = s[r * cols + c];
        }

        /// <summary>
        /// Convolves the h x w image in place with the maskWidth-square kernel (signed values),
        /// then divides by factor and adds offset, clamped to 0..65535; border pixels within half
        /// the kernel stay. pixMin and pixMax get the range of the result.
        /// </summary>
        public static int ApplyFilter(IntPtr data, ushort w, ushort h, IntPtr mask, ushort maskWidth, ushort offset, double factor, ref ushort pixMin, ref ushort pixMax)
        {
            if (factor == 0) factor = 1;
            ushort* img = (ushort*)data;
            short* k = (short*)mask;
            int half = maskWidth / 2;
            ushort[] result = new ushort[w * h];
            for (int i = 0; i < result.Length; i++) result[i] = img[i];
            for (int y = half; y < h - half; y++)
                for (int x = half; x < w - half; x++)
                {
                    double sum = 0;
                    for (int j = 0; j < maskWidth; j++)
                        for (int i = 0; i < maskWidth; i++)
                            sum += k[j * maskWidth + i] * img[(y + j - half) * w + (x + i - half)];
                    double v = sum / factor + offset;
                    result[y * w + x] = (ushort)Math.Max(0, Math.Min(65535, Math.Round(v)));
                }
            pixMin = ushort.MaxValue;
            pixMax = 0;
            for (int i = 0; i < result.Length; i++)
            {
                img[i] = result[i];
                if (result[i] < pixMin) pixMin = result[i];
                if (result[i] > pixMax) pixMax = result[i];
            }
            return 1;
        }
    }
}
