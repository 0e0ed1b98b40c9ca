/*
 * The other half of _3DPic: the state it hands the 3-D engine. InitState starts a default state
 * (the three slices at the centre, the view's window/level, cube, letters and slices shown);
 * InitFromROI takes the state and palette saved in a region of interest; SetPreset takes a
 * preset's palette and window/level and tells PresetChanged; the tilt (the MPR rotation matrix)
 * goes into the state as its angles, the rotation view (a navigation preset such as "A" or "L")
 * as the cube face it names; Restore goes back to the default state.
 */
using System;
using System.Runtime.InteropServices;
using Quavinia.Common.Declarations;
using Quavinia._3DCT.Viewing.Entity._3D;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public partial class _3DPic
    {
        private string _cubeNames = "";

        /// <summary>The six orientation letters written on the cube's faces (e.g. "SILRAP").</summary>
        public string CubeNames
        {
            get { return _cubeNames; }
            set { _cubeNames = value ?? ""; }
        }

        public void InitState()
        {
            _currentState = new State3D();
            _currentState.cbCount = 1310;
            _currentState.SliceA = _sliceA;
            _currentState.SliceC = _sliceC;
            _currentState.SliceS = _sliceS;
            _currentState.HUWindow = _window;
            _currentState.HULevel = _level;
            _currentState.PixelTransferScale = 1;
            _currentState.PixelTransferBias = 0;
            _currentState.bCube = 1;
            _currentState.bLetters = 1;
            _currentState.bSlices = 1;
            _currentState.bHidden = 0;
        }

        public void InitFromROI(ROI roi)
        {
            if (roi == null || roi.Params3D == null || !roi.Params3D.Initialized)
                return;
            _currentState = roi.Params3D.State;
            _currentState.cbCount = 1310;
            _window = _currentState.HUWindow;
            _level = _currentState.HULevel;
            _sliceA = _currentState.SliceA;
            _sliceC = _currentState.SliceC;
            _sliceS = _currentState.SliceS;
            if (!string.IsNullOrEmpty(roi.Params3D.PalleteName))
                _paletteName = roi.Params3D.PalleteName;
        }

        public void InitTilt(double[] m9)
        {
            if (m9 == null || m9.Length != 9)
                return;
            double ax = 0, ay = 0, az = 0;
            GCHandle matrix = GCHandle.Alloc(m9, GCHandleType.Pinned);
            QuaviniaDeclarations.Mat2Angles(matrix.AddrOfPinnedObject(), ref ax, ref ay, ref az);
            matrix.Free();
            _currentState.TiltX = (float)ax;
            _currentState.TiltY = (float)ay;
            _currentState.TiltZ = (float)az;
        }

        public void InitRotationView(string preset)
        {
            // The navigation presets are the cube's face letters (S, I, L, R, A, P).
            _currentState.ViewFace = Math.Max(0, _cubeNames.IndexOf(preset ?? "", StringComparison.Ordinal));
        }

        public void Restore()
        {
            InitState();
            if (_3DWindowHandle != IntPtr.Zero)
                SetState(false, -1, false);
        }

        public void SetPreset(Preset3D preset, bool preview)
        {
            if (preset == null) return;
            _paletteName = preset.Name;
            _window = preset.Window;
            _level = preset.Level;
            _currentState.HUWindow = preset.Window;
            _currentState.HULevel = preset.Level;
            if (_3DWindowHandle != IntPtr.Zero)
                SetState(false, -1, preview);
            if (PresetChanged != null)
                PresetChanged(preset);
        }
    }
}
