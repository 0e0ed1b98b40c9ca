/*
 * The other half of _3DPic: the state it hands the 3-D engine. InitState starts a default state
 * (the three slices at the centre, the view's window/level, cube, letters and slices shown);
 * InitFromROI takes the state and palette saved in a region of interest; SetPreset takes a
 * preset's palette and window/level; the tilt (the MPR rotation matrix) and the rotation view
 * (a navigation preset such as "A" or "L") are kept for the engine with the state; Restore goes
 * back to the default state.
 */
using System;
using Quavinia.Common.Declarations;
using Quavinia._3DCT.Viewing.Entity._3D;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public partial class _3DPic
    {
        private string _cubeNames = "";
        private double[] _tilt = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        private string _rotationView = "";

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
            if (m9 != null && m9.Length == 9)
                _tilt = (double[])m9.Clone();
        }

        public void InitRotationView(string preset)
        {
            _rotationView = preset ?? "";
        }

        public void Restore()
        {
            _tilt = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            _rotationView = "";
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
