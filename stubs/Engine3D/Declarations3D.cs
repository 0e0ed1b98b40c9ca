// Plain stand-in for the native 3-D rendering engine that Declarations3D declared (glv* functions, not in the
// repository). It is not a renderer: a window is a plain child control that shows the state it was given as
// text; datasets are kept as given; the state set on a window is kept and answered back; connecting a dataset
// to a window posts the engine's loading messages (1052 start of a step, 1054 progress, 1053 end of a step,
// two steps) to the window registered with option 256; a set state posts 1064 (wParam the engine window,
// lParam the request id); a snapshot (engine properties, type 1) is a 32-bit DIB of the window. Mouse input
// on a window is posted as the engine posts it: 1035 the message (512 move, 513 left down, 514 left up),
// 1036 its wParam, 1037 its lParam (x in the low, y in the high 16 bits).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quavinia.Common.Declarations;

namespace Quavinia._3DCT.Viewing.Declarations
{
    public enum RenderMode3D
    {
        GPU_Shaders = 0,
        GPU_Textures3D = 1,
        GPU_Textures2D = 2,
        CPU = 3
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EngineProperties3D
    {
        public int screenShotType;
        public int screenShotSize;
        public int screenShotWidth;
        public int screenShotHight;
        public int texMode;
        public int maxTextureSize;
        public IntPtr pDib;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataSet3D
    {
        public int BigDatasetMatrix;
        public int XS;
        public int YS;
        public int ZS;
        public int Packing;
        public IntPtr Dataset;
        public float VoxelX;
        public float VoxelY;
        public float VoxelZ;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Transparent3DBitmap
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int Rounded;
        public IntPtr Bm;
    }

    public static class Declarations3D
    {
        private class EngineWindow : Control
        {
            public State3D State;
            public int Dataset;
            public IntPtr Notify;
            public int Objects;

            public EngineWindow()
            {
                BackColor = Color.Black;
                ForeColor = Color.White;
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            }

            protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); PostMouse(512, e); }
            protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (e.Button == MouseButtons.Left) PostMouse(513, e); }
            protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (e.Button == MouseButtons.Left) PostMouse(514, e); }

            private void PostMouse(int msg, MouseEventArgs e)
            {
                IntPtr target = Target(this);
                int keys = (e.Button == MouseButtons.Left ? 1 : 0) | ((ModifierKeys & Keys.Shift) != 0 ? 4 : 0);
                Post(target, 1035, IntPtr.Zero, new IntPtr(msg));
                Post(target, 1036, IntPtr.Zero, new IntPtr(keys));
                Post(target, 1037, IntPtr.Zero, new IntPtr((e.Y << 16) | (e.X & 0xFFFF)));
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                string text = string.Format("3-D  W {0} L {1}  A {2:0.###} C {3:0.###} S {4:0.###}",
                    State.HUWindow, State.HULevel, State.SliceA, State.SliceC, State.SliceS);
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
                e.Graphics.DrawString(text, Font, Brushes.White, 4, 4);
            }
        }

        private static readonly MethodInfo _wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<IntPtr, EngineWindow> _windows = new Dictionary<IntPtr, EngineWindow>();
        private static readonly Dictionary<int, DataSet3D> _datasets = new Dictionary<int, DataSet3D>();
        private static readonly HashSet<int> _shown = new HashSet<int>();
        private static IntPtr _notify = IntPtr.Zero;
        private static int _lastDataset;
        private static int _lastRequest;

        public static IntPtr glvWndCreate(IntPtr parent, int flags, int x, int y, int width, int height)
        {
            EngineWindow w = new EngineWindow();
            w.Bounds = new Rectangle(x, y, width, height);
            w.State.cbCount = 1310;
            Control p = Control.FromHandle(parent);
            if (p != null) p.Controls.Add(w);
            _windows[w.Handle] = w;
            return w.Handle;
        }

        public static int glvWndDestroy(IntPtr wnd)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            _windows.Remove(wnd);
            w.Dispose();
            return 1;
        }

        public static int glvWndResize(IntPtr wnd, int width, int height)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            w.Size = new Size(width, height);
            return 1;
        }

        public static int glvWndDraw(IntPtr wnd, bool wait)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            w.Invalidate();
            if (wait) w.Update();
            return 1;
        }

        public static int glvWndSwitchToMainTexture(IntPtr wnd, int main)
        {
            return Find(wnd) == null ? 0 : 1;
        }

        public static int glvWndMouseMessage(IntPtr wnd, int flags, int msg, int wParam, int lParam)
        {
            return Find(wnd) == null ? 0 : 1;
        }

        public static int glvSetOptionsEx(int flags, IntPtr wnd, int reserved, int option, int value)
        {
            if (option == 256)
            {
                if (wnd == IntPtr.Zero) _notify = new IntPtr(value);
                else if (Find(wnd) != null) Find(wnd).Notify = new IntPtr(value);
            }
            return wnd == IntPtr.Zero || Find(wnd) != null ? 1 : 0;
        }

        public static int glvCreateDataset(int mode, ref DataSet3D dataset, int flags, int copy)
        {
            if (dataset.XS <= 0 || dataset.YS <= 0 || dataset.ZS <= 0) return 0;
            _datasets[++_lastDataset] = dataset;
            return _lastDataset;
        }

        public static int glvDeleteDataset(int id)
        {
            _shown.Remove(id);
            return _datasets.Remove(id) ? 1 : 0;
        }

        public static int glvBreakDatasetCreation(int id)
        {
            return _datasets.ContainsKey(id) ? 1 : 0;
        }

        public static int glvConnectWindowAndData(IntPtr wnd, int id)
        {
            EngineWindow w = Find(wnd);
            if (w == null || !_datasets.ContainsKey(id)) return 0;
            w.Dataset = id;
            if (_shown.Add(id))
            {
                IntPtr target = Target(w);
                for (int step = 1; step <= 2; step++)
                {
                    Post(target, 1052, IntPtr.Zero, IntPtr.Zero);
                    Post(target, 1054, IntPtr.Zero, new IntPtr(1000));   // tenths of a percent: the step is done
                    Post(target, 1053, IntPtr.Zero, IntPtr.Zero);
                }
            }
            return 1;
        }

        public static int glvDisconnectWindowAndData(IntPtr wnd)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            w.Dataset = 0;
            return 1;
        }

        public static int glvGetEngineProperties(IntPtr wnd, ref EngineProperties3D properties, int type)
        {
            if (type == 2)
            {
                properties.maxTextureSize = 512 * 1024 * 1024;
                return 1;
            }
            EngineWindow w = Find(wnd);
            if (w == null || w.Width <= 0 || w.Height <= 0) return 0;
            int width = w.Width, height = w.Height;
            properties.screenShotWidth = width;
            properties.screenShotHight = height;
            properties.screenShotSize = 40 + width * height * 4;
            if (properties.pDib != IntPtr.Zero)
            {
                byte[] dib = new byte[properties.screenShotSize];
                BitConverter.GetBytes(40).CopyTo(dib, 0);
                BitConverter.GetBytes(width).CopyTo(dib, 4);
                BitConverter.GetBytes(height).CopyTo(dib, 8);
                BitConverter.GetBytes((short)1).CopyTo(dib, 12);
                BitConverter.GetBytes((short)32).CopyTo(dib, 14);
                using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    w.DrawToBitmap(bmp, new Rectangle(0, 0, width, height));
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    for (int row = 0; row < height; row++)   // a DIB's rows run bottom-up
                        Marshal.Copy(data.Scan0 + (height - 1 - row) * data.Stride, dib, 40 + row * width * 4, width * 4);
                    bmp.UnlockBits(data);
                }
                Marshal.Copy(dib, 0, properties.pDib, dib.Length);
            }
            return 1;
        }

        public static int glvWndGetState(IntPtr wnd, int mask, ref State3D state)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            state = w.State;
            return 1;
        }

        public static int glvWndSetState(IntPtr wnd, int async, int mask, int reserved, ref State3D state, int preview)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            w.State = state;
            w.Invalidate();
            int request = ++_lastRequest;
            Post(Target(w), 1064, wnd, new IntPtr(request));
            return request;
        }

        public static int glvWndSetWindowLevelHU(IntPtr wnd, int flags, int window, int level, int preview)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return 0;
            w.State.HUWindow = window;
            w.State.HULevel = level;
            w.Invalidate();
            return 1;
        }

        public static int glvGetBrightnessContrast(float scale, float bias, ref float contrast, ref float brightness)
        {
            contrast = scale;
            brightness = bias;
            return 1;
        }

        public static int glvConvertBrightnessContrast(float contrast, float brightness, ref float scale, ref float bias)
        {
            scale = contrast;
            bias = brightness;
            return 1;
        }

        public static int glvWndAddObject(IntPtr wnd, int type, int id, ref Transparent3DBitmap bitmap, int flags, int preview)
        {
            EngineWindow w = Find(wnd);
            if (w == null) return -1;
            return id > 0 ? id : ++w.Objects;
        }

        public static int glvWndRemoveObject(IntPtr wnd, int id, int flags)
        {
            return Find(wnd) == null ? 0 : 1;
        }

        private static EngineWindow Find(IntPtr wnd)
        {
            EngineWindow w;
            return _windows.TryGetValue(wnd, out w) && !w.IsDisposed ? w : null;
        }

        private static IntPtr Target(EngineWindow w)
        {
            return w.Notify != IntPtr.Zero ? w.Notify : _notify;
        }

        private static void Post(IntPtr target, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control c = Control.FromHandle(target);
            if (c == null || c.IsDisposed) return;
            c.BeginInvoke((MethodInvoker)delegate
            {
                if (!c.IsDisposed) _wndProc.Invoke(c, new object[] { Message.Create(target, msg, wParam, lParam) });
            });
        }
    }
}
