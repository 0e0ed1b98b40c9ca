// Stand-in for the rotation routines of the suite's native image library used by the MPR view (not in the
// repository), in managed code. The matrix is 3x3, row-major, nine doubles at m9; the MPR view's axes are
// 0 coronal (about y), 1 sagittal (about x), 2 axial (about z); angles given are in degrees, angles returned in
// radians, from M = Rz(z) * Ry(y) * Rx(x).
using System;
using System.Runtime.InteropServices;

namespace Quavinia.Common.Declarations
{
    public static partial class QuaviniaDeclarations
    {
        /// <summary>Turns the matrix by angle degrees about the view's axis (M = R * M).</summary>
        public static int Update3DMatrix(IntPtr m9, double angle, int axis)
        {
            double[] m = new double[9];
            Marshal.Copy(m9, m, 0, 9);
            double a = angle * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            double[] r;
            switch (axis)
            {
                case 0: r = new[] { c, 0, s, 0, 1, 0, -s, 0, c }; break;
                case 1: r = new[] { 1, 0, 0, 0, c, -s, 0, s, c }; break;
                case 2: r = new[] { c, -s, 0, s, c, 0, 0, 0, 1 }; break;
                default: return 0;
            }
            double[] p = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    p[i * 3 + j] = r[i * 3] * m[j] + r[i * 3 + 1] * m[3 + j] + r[i * 3 + 2] * m[6 + j];
            Marshal.Copy(p, 0, m9, 9);
            return 1;
        }

        public static int Mat2Angles(IntPtr m9, ref double ax, ref double ay, ref double az)
        {
            double[] m = new double[9];
            Marshal.Copy(m9, m, 0, 9);
            ay = Math.Asin(Math.Max(-1, Math.Min(1, -m[6])));
            ax = Math.Atan2(m[7], m[8]);
            az = Math.Atan2(m[3], m[0]);
            return 1;
        }

        /// <summary>The coronal (v), sagittal (h) and axial (p) turns of the matrix.</summary>
        public static int Mat2XYZAngles(IntPtr m9, ref double v, ref double h, ref double p)
        {
            return Mat2Angles(m9, ref h, ref v, ref p);
        }
    }
}
