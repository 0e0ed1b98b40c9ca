/*
 * Hosts a native 3D rendering window inside a user control, loads a CT volume into it, and turns
 * mouse input from the engine into window/level or brightness/contrast changes, overlay drawing
 * and snapshots. OpenStudy creates the render window and the dataset and connects them. The engine
 * then reports downsampling steps, progress, hairline moves, state replies and mouse events as
 * custom window messages, which WndProc dispatches. Most changes edit the shared _currentState and
 * push it with SetState under a field mask. A snapshot copies the current state to a separate
 * selection window and is read back when the matching state reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quavinia.Common.Declarations;
using System.Runtime.InteropServices;
using Quavinia._3DCT.Viewing.Entity._3D;
using Quavinia.Common.Mouse;
using System.Drawing.Imaging;
using System.Drawing;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia._3DCT.Viewing.Declarations;
using Quavinia.Common.Logic.Entity.Viewing;

namespace Quavinia._3DCT.Viewing.UI.Views
{
	#region DELEGATES
	/// <summary>
	/// preview is true when a finished snapshot is delivered from HandleStateChanged, and false
	/// when a second click on the marker hands over the selection that was already captured.
	/// </summary>
	#endregion

	public partial class _3DPic: UserControl
	{
		#region EVENTS
		public event Sel3DDelegate PictureSelected;
		public event BaseDelegate SelectionFailed;
		public event Int2Delegate WLChanged;
		public event PresetDelegate PresetChanged;
		#endregion

		#region CONSTRUCTORS / DESTRUCTORS
		public _3DPic()
		{
			InitializeComponent();

			ctrlNavigation.ButtonPressed += new StringDelegate(ctrlNavigation_ButtonPressed);
			// The navigation panel stays hidden until FinalInit has drawn the overlays, so preset
			// buttons can't reach the engine earlier.
			ctrlNavigation.Visible = false;
            InitCursors();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The wheel hook is bound to the native render window, so it is unregistered and
				// detached here before the control goes away.
				if (_wheel != null)
				{
					_wheel.Unregister();
					_wheel.OnMouseWheel -= new WheelDelegate(_wheel_OnMouseWheel);
					_wheel = null;
				}
                if (_cursors != null)
                {
                    _cursors = null;
                }
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region EVENTS IMPLEMENTATION
		private void _wheel_OnMouseWheel(int direction, int shift)
		{
			int stepCoef = 5;

			// One notch is 120 units, the usual Windows wheel step, and shift multiplies it by
			// stepCoef; the product is then shifted into the high 16 bits, e.g. direction 1 with
			// shift gives 600 * 65536.
			int val = direction * 120;
			if (shift != 0)
				val *= stepCoef;

			val *= Convert.ToInt32(Math.Pow(2, 16));
			Declarations3D.glvWndMouseMessage(_3DWindowHandle, 0, 522, val, 0);
		}

		private void ctrlNavigation_ButtonPressed(string val)
		{
			// Rotation presets are ignored until the volume is fully displayed.
			if (_loadState == LoadingState.Displayed)
				SetRotationView(val, true);
		}

		private void SetRotationView(string val, bool preview)
		{
			InitRotationView(val);
			// Mask 2 pushes only the view part of _currentState after InitRotationView has changed
			// it; a preview rotation also clears any pending snapshot.
			SetState(false, 2, false);
			if (preview)
				IsSelected = false;
		}
		#endregion

		#region PROPERTIES
		public override Color ForeColor
		{
			get { return _foreColor; }
			set 
            {
                // Red and blue are swapped on the way in, so the getter returns the swapped value:
                // setting (255, 0, 0) stores (0, 0, 255), and the overlay text is drawn with that
                // stored colour.
                _foreColor = Color.FromArgb(value.B, value.G, value.R); 
            }
		}

		public string PaletteName
		{
			get { return _paletteName; }
			set { _paletteName = value; }
		}

		public void SetColors(Color axial, Color sagittal, Color coronal)
		{
			_colorA = axial;
			_colorS = sagittal;
			_colorC = coronal;
		}

		public void InitHairlines(float axial, float coronal, float sagittal)
		{
			// While a hairline drag is reported through MovedHairline or MouseActionEnded, outside
			// updates are dropped so they can't overwrite the positions the user is moving.
			if (_movingHairline)
				return;
			_sliceA = axial;
			_sliceC = sagittal;
			_sliceS = coronal;

			_currentState.SliceA = axial;
			_currentState.SliceC = sagittal;
			_currentState.SliceS = coronal;
		}

		public void SetHairlines(float axial, float coronal, float sagittal)
		{
			if (_movingHairline)
				return;
			InitHairlines(axial, coronal, sagittal);
			// Mask 16 is the one GetState(16) uses to read the slice fields, so only slice
			// positions are sent; before OpenStudy the values are just stored in _currentState.
			if (_3DWindowHandle != IntPtr.Zero)
			{
				SetState(false, 16, true);
			}
		}

		private int GetColor(Color clr)
		{
			// Builds a BBGGRR hex string from two-digit channels and parses it, so R=0x12, G=0x34,
			// B=0x56 gives 0x563412, with red in the low byte.
			string red = clr.R.ToString("X");
			if (red.Length == 1)
				red = "0" + red;
			string green = clr.G.ToString("X");
			if (green.Length == 1)
				green = "0" + green;
			string blue = clr.B.ToString("X");
			if (blue.Length == 1)
				blue = "0" + blue;
			string str = blue + green + red;
			int res = int.Parse(str, System.Globalization.NumberStyles.HexNumber);
			return res;
		}

		public void FinalInit()
		{
			// Called once loading is done: draws the preset label, the palette name and the
			// selection marker, then shows the navigation panel.
			DrawAllOverlay();
			ctrlNavigation.Visible = true;
		}
        #endregion

        #region OVERRIDED METHODS
        protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// Don't paint background
		}
		#endregion

		#region IMPLEMENTATION
		private void MovedHairline(HairlineType type, float value)
		{
            // Stays true until action 5 in MouseActionEnded clears it, so every incoming hairline
            // position is ignored during the drag.
            _movingHairline = true;
		}

		private void MouseActionEnded(int action)
		{
            switch (action)
            {
                // Every finished mouse action redraws the selection marker; any active selection
                // is cleared afterwards.
                case 1: DrawObject(ObjectType.Selection, true); break;
                case 2: DrawObject(ObjectType.Selection, true); break;
                case 3: DrawObject(ObjectType.Selection, true); break;
                case 4: DrawObject(ObjectType.Selection, true); break;
                // The flag is held while HairlineMoved runs, so a listener that calls SetHairlines
                // back into this control is ignored; it is cleared before the marker is redrawn.
                case 5: _movingHairline = true;
                    State3D state = GetState(16);
                    if (HairlineMoved != null)
                        HairlineMoved(state.SliceA, state.SliceC, state.SliceS);
                    _movingHairline = false;
                    DrawObject(ObjectType.Selection, true); break;
                case 6: DrawObject(ObjectType.Selection, true); break;
            }
			if (_isSelected)
				IsSelected = false;
		}
		#endregion

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				// The first 1052 switches the state to Downsampling; each one counts a step, and
				// HandleProgress uses the count to split the progress bar.
				case 1052:
					if (_downStep == 0)
						_loadState = LoadingState.Downsampling;
					_downStep++;
					break;

				case 1053:

                    // When StopDatasetCreation has asked for a stop, the end message marks the
                    // stop as done for its Wait loop instead of reporting success; otherwise only
                    // the end of the second step raises DownsamplingFinished.
                    if (_loadState == LoadingState.StoppingDownsampling)
                    {
                        _loadState = LoadingState.DownsamplingStopped;
                    }
                    else
                    {
					if (_downStep == 2)
					{
						if (DownsamplingFinished != null)
							DownsamplingFinished(); //DOWNSAMPLING FINISHED!!!
					}
                    }
					break;

				case 1064:

					// WParam carries the engine window that answered and LParam the request id,
					// which HandleStateChanged matches against the pending snapshot.
					HandleStateChanged(m.WParam, m.LParam.ToInt32());
					break;

				case 1065:
					break;
				case 1054:
					HandleProgress(m.LParam.ToInt32());
					break;

				case 1034: //moved axial hairline
					// The hairline and mouse cases return without calling base.WndProc, so these
					// messages are fully consumed here.
					MovedHairline(HairlineType.Axial, (long)m.LParam / 1000f);
					return;

				case 1032: //moved coronal hairline
					MovedHairline(HairlineType.Coronal, (long)m.LParam / 1000f);
					return;

					//sagittal hairline
				case 1033:
                    MovedHairline(HairlineType.Sagittal, (long)m.LParam / 1000f);
					return;

				case 1039: //user messages
					MouseActionEnded((int)m.LParam);
					return;
				// A mouse event arrives as three messages in a fixed order: 1035 gives the type,
				// 1036 the wParam, and 1037 the lParam, which triggers handling with the two
				// stored values.
				case 1035:
					_lastMouseMsgType = m.LParam.ToInt32();
					return;
				case 1036:
					_lastMouseMsgWParam = m.LParam.ToInt32();
					return;
				case 1037:
					HandleMouseMsg(_lastMouseMsgType, _lastMouseMsgWParam, m.LParam.ToInt32());
					return;
				case 1038:
					break;

			}	
			base.WndProc(ref m);
		}

		private void HandleStateChanged(IntPtr wndHandle, int requestID)
		{
			// Only the reply to the current snapshot request from the selection window is handled;
			// replies to the main window's SetState calls fall through.
			if ((requestID == _selectingState.RequestID) && (wndHandle.ToInt32() == _selectionHandle.ToInt32()))
			{
				// The selection window is drawn once with the snapshot state, read back, and
				// disconnected from the dataset whether or not the read worked.
				Declarations3D.glvWndSwitchToMainTexture(_selectionHandle, 0);
				Declarations3D.glvWndDraw(_selectionHandle, false);

				byte[] buffer = new byte[1];

				int width; int height;
                bool ok = GetScreenshot(ref buffer, out width, out height);

				Declarations3D.glvDisconnectWindowAndData(_selectionHandle);

                if (ok)
                {
                    _selectingState.Width = width;
                    _selectingState.Height = height;
                    _selectingState.Data = buffer;

                    if (PictureSelected != null)
                        PictureSelected(_selectingState, true);
                }
                else
                {
                    if (SelectionFailed != null)
                        SelectionFailed();
                }
			}
		}

		/// <summary>
		/// Queries the engine twice: the first call learns the screenshot size and dimensions, the
		/// second fills a pinned buffer passed through pDib. The first 40 bytes, the size of a
		/// BITMAPINFOHEADER, are dropped, and only the pixel bytes after them are copied into
		/// arrBytes. Returns false when the engine call fails, the size is zero, a dimension is
		/// zero, or every pixel byte is zero.
		/// </summary>
		private bool GetScreenshot(ref byte[] arrBytes, out int width, out int height)
		{
			bool res = false;
			width = 0; height = 0;

			EngineProperties3D properties = new EngineProperties3D();
			properties.screenShotType = 1;
			int ok = Declarations3D.glvGetEngineProperties(_selectionHandle, ref properties, 1);
			if (ok != 0 && properties.screenShotSize > 0)
			{
				byte[] dib = new byte[properties.screenShotSize];
				width = properties.screenShotWidth;
				height = properties.screenShotHight;

				// Both arrays stay pinned while the engine and CopyMem use their addresses and are
				// released right after the copy.
				GCHandle dibHandle = GCHandle.Alloc(dib, GCHandleType.Pinned);
				properties.pDib = Marshal.UnsafeAddrOfPinnedArrayElement(dib, 0);
				ok = Declarations3D.glvGetEngineProperties(_selectionHandle, ref properties, 1);

				int headerSize = 40;
				arrBytes = new byte[properties.screenShotSize - headerSize];
				GCHandle bytesHandle = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
				IntPtr target = Marshal.UnsafeAddrOfPinnedArrayElement(arrBytes, 0);
				IntPtr source = Marshal.UnsafeAddrOfPinnedArrayElement(dib, headerSize);
				WindowsDeclarations.CopyMem(target, source, properties.screenShotSize - headerSize);
				bytesHandle.Free();
				dibHandle.Free();

				bool hasContent = false;
				for (int i = 0; i < arrBytes.Length; i++)
				{
					if (arrBytes[i] != 0)
					{
						hasContent = true;
						break;
					}
				}
				if (hasContent && width > 0 && height > 0)
					res = true;
			}
			return res;
		}

		private void HandleMouseMsg(int type, int wParam, int lParam)
		{
			switch (type)
			{ 
				// Only move, left-button-down and left-button-up are handled; any other type is
				// ignored.
				case 512:
					HandleMouseMove(wParam, lParam);
					break;
				case 513:
					HandleMouseDown(wParam, lParam);
					break;
				case 514:
					HandleMouseUp(wParam, lParam);
					break;
			}//switch
		}

		private void HandleMouseDown(int wParam, int lParam)
		{
			if (_loadState == LoadingState.Displayed)
			{
				switch (_mouseState)
				{
					case MouseState.WL:
						_buttonPressed = true;

						// x comes from the low 16 bits and y from the high 16 bits, e.g. lParam
						// 0x00C80064 gives x=100, y=200.
						int x = lParam % 65536;
						int y = lParam / (int)Math.Pow(2, 16) % 65536;
						_mouseDown = new Point(x, y);

						// Mask 192 combines 64 (window/level) and 128 (pixel transfer), the two
						// masks SetWindowLevel and the shift drag use, so both start points are
						// read in one call.
						State3D state = GetState(192);

						// Bit 4 of wParam decides the drag mode for the whole drag: set means
						// brightness/contrast, clear means window/level.
						int state_kbt = wParam & 4;
						_shiftPressed = state_kbt > 0;
						if (_shiftPressed)
						{
							_shiftPressed = true;
							Declarations3D.glvGetBrightnessContrast(state.PixelTransferScale, state.PixelTransferBias,
								ref _contrastStart, ref _brightnessStart);
						}
						else
						{
							_windowStart = state.HUWindow;
							_levelStart = state.HULevel;
						}
						break;
					case MouseState.Select:
						HandleSelection();
						break;
				}
			}
		}

		private void HandleSelection()
		{
			// A click on a marker that is already selected hands the stored selection out with
			// preview false and resets it. Otherwise a fresh snapshot is started.
			if (_isSelected)
			{
				if (PictureSelected != null)
					PictureSelected(_selectingState, false);
				IsSelected = false;
			}
			else
			{
				bool isValid = false;

				_selectingState = new Selection3DState();
				_selectingState.ID = Guid.NewGuid().ToString();

				State3D state = GetCurrentState(ref isValid);
				// The snapshot copy hides the cube, hidden, letters and slices parts so the
				// captured picture has no helpers, while _currentState keeps its flags.
				state.bCube = 0;
				state.bHidden = 0;
				state.bLetters = 0;
				state.bSlices = 0;

				if (isValid)
				{
                    // A snapshot needs a selection window from CreateSelectionHandle and a loaded
                    // dataset; without them the click does nothing.
                    if (_selectionHandle != IntPtr.Zero && _datasetID != 0)
                    {
                        int res = Declarations3D.glvConnectWindowAndData(_selectionHandle, _datasetID);

                        if (res != 0)
                        {
                            IsSelected = true;
                            _selectingState.State = state;

                            // The request is asynchronous; its id is kept so HandleStateChanged
                            // can recognise the reply and grab the picture.
                            _selectingState.RequestID = Declarations3D.glvWndSetState(_selectionHandle, 1,
                            65535, 0, ref state, 1);
                        }
					}
				}
			}
		}

		private void HandleMouseUp(int wParam, int lParam)
		{
			if (_buttonPressed)
			{
				_buttonPressed = false;
				_shiftPressed = false;
				// Ends a drag: the render window is switched back to its main texture and redrawn,
				// and the drag flags are cleared.
				Declarations3D.glvWndSwitchToMainTexture(_3DWindowHandle, 1);
				Declarations3D.glvWndDraw(_3DWindowHandle, true);
			}
         }

		private void HandleMouseMove(int wParam, int lParam)
		{
			int x = lParam % 65536;
			int y = lParam / (int)Math.Pow(2, 16) % 65536;

            // MouseMoved is raised except during a window/level drag, so listeners don't see drag
            // moves.
            if (_currentTool != Common.Logic.Entity.Viewing.Tool.WindowLevel || !_buttonPressed)
			{
				if (MouseMoved != null)
					MouseMoved(wParam, x, y);
			}

			bool isMouseInSelect = false;
            if (_currentTool != Common.Logic.Entity.Viewing.Tool.WindowLevel || !_buttonPressed)
			{
                isMouseInSelect = IsMouseInSelect(x, y);
                if (isMouseInSelect)
                {
                    SetMouseState(MouseState.Select);
                }
			}
			if (!isMouseInSelect)
			{
				if (_currentTool == Common.Logic.Entity.Viewing.Tool.Pan)
				{
                    SetMouseState(MouseState.Zoom);
				}
				else
				{
                    if (!_buttonPressed)
                        SetMouseState(MouseState.WL);
                    if (_buttonPressed)
					{

						if (_shiftPressed)
						{
							// Each pixel moves contrast or brightness by 0.001; dragging up raises
							// brightness. Contrast is kept within 0.1 to 1 and brightness within 0
							// to 1 before being turned into scale and bias.
							float contrast = _contrastStart + (float)(x - _mouseDown.X) / 1000;
							float brightness = _brightnessStart - (float)(y - _mouseDown.Y) / 1000;

							contrast = Math.Min(Math.Max(contrast, 0.1f), 1);
							brightness = Math.Min(Math.Max(brightness, 0), 1);

							float scale = 0, bias = 0;

							Declarations3D.glvConvertBrightnessContrast(contrast, brightness, ref scale, ref bias);

							_currentState.PixelTransferBias = bias;
							_currentState.PixelTransferScale = scale;
							SetState(false, 128, true);
						}
						else
						{
							// Each pixel moves window or level by 5 HU, and dragging up raises
							// level. Starting at 400/1200, a move of +10 in x and -4 in y gives
							// window 450 and level 1220, clamped to 1..8192 and -1000..7192.
							int window = _windowStart + (x - _mouseDown.X) * 5;
							int level = _levelStart - (y - _mouseDown.Y) * 5;

							window = Math.Min(Math.Max(window, 1), 8192);
							level = Math.Min(Math.Max(level, -1000), 7192);
							Declarations3D.glvWndSetWindowLevelHU(_3DWindowHandle, 0, window, level, 1);

							if (WLChanged != null)
								WLChanged(window, level);
						}
					}
				}
			}
            // The navigation panel is disabled on every mouse move, whatever branch ran above.
            ctrlNavigation.Disable();
        }

		private bool IsMouseInSelect(int x, int y)
		{
            // The hot area is the bottom-right square of _selectionWidth pixels, e.g. (257, 240,
            // 20, 20) on a 277x260 control, matching the Selection overlay placement in
            // GetObjSizePos.
            Rectangle rectangle = new Rectangle(Width - _selectionWidth, Height - _selectionWidth, _selectionWidth, _selectionWidth);
            return rectangle.Contains(new System.Drawing.Point(x, y));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The selection marker is placed from Width and Height, so overlays are redrawn after
			// the native window is resized.
			if (_3DWindowHandle != IntPtr.Zero)
			{
				Declarations3D.glvWndResize(_3DWindowHandle, Width, Height);
				DrawAllOverlay();
			}
		}

		private void SetSelectionWindowSize()
		{
			if (_selectionWndHandle != IntPtr.Zero)
				Declarations3D.glvWndResize(_selectionHandle, 300, 300);
		}

		private void DrawAllOverlay()
		{
			// The first two are sent without preview and only the last with preview set.
			DrawObject(ObjectType.Selection, false);
			DrawObject(ObjectType.PresetLabel, false);
			DrawObject(ObjectType.Preset, true);
		}

		private void SetQuality(int x, int y, int z)
		{
			EngineProperties3D properties = new EngineProperties3D();
			properties.texMode = (int)_renderMode;

			int advanced = 0;

			int res = Declarations3D.glvGetEngineProperties(_3DWindowHandle, ref properties, 2);

			if (res != 0)
			{
				// Estimates memory in MB: a term from maxTextureSize plus x * y * z * 2 bytes in
				// MB; for 1024x1024x300 the volume term is 600. The advanced value 4 is
				// used only if free virtual memory is larger than the estimate, otherwise 0.
				int cubeSize = properties.maxTextureSize / 1024 / 1024 * 15 / 8;
				int needed = cubeSize + (int)((long)x * y * z * 2 / 1024 / 1024);

				int cubeMemory = Convert.ToInt32(Quavinia.Common.Data.MemoryManager.GetAvailableVirtualMemory() / 1024 / 1024);

				if (cubeMemory > needed)
				{
					advanced = 4;
				}
			}
			Declarations3D.glvSetOptionsEx(0, IntPtr.Zero, 0, 4096, advanced);
		}

		public bool OpenStudy(ref Array cube, int x, int y, int z, float voxX, float voxY, float voxZ, bool cubeAlloc)
		{
            _downStep = 0;
			bool opened = false;
			int res = 0;
            // The address is taken without pinning, so the caller must keep cube pinned for as
            // long as the engine uses the dataset.
            IntPtr array = Marshal.UnsafeAddrOfPinnedArrayElement(cube, 0);

			_renderMode = RenderMode3D.GPU_Shaders;
			// The render window is created as a child of this control at full size, and its handle
			// is needed by every later call.
			_3DWindowHandle = Declarations3D.glvWndCreate(this.Handle, 0, 0, 0, this.Width, this.Height);
			if (_3DWindowHandle != IntPtr.Zero)
			{
				_wheel = new MouseWheel(_3DWindowHandle);
				_wheel.OnMouseWheel += new WheelDelegate(_wheel_OnMouseWheel);

				res = Declarations3D.glvSetOptionsEx(0, IntPtr.Zero, 0,
					33554432, 1);

				SetQuality(x, y, z);

				res = Declarations3D.glvSetOptionsEx(0, IntPtr.Zero, 0,
					67108864, 3);

				// Only the result of this last global option decides whether a dataset is created.
				res = Declarations3D.glvSetOptionsEx(0, IntPtr.Zero, 0,
					256, this.Handle.ToInt32());

				if (res != 0)
				{
					DataSet3D dataset = new DataSet3D();
					if (cubeAlloc)
						dataset.BigDatasetMatrix = 1;
					else
						dataset.BigDatasetMatrix = 0;
					dataset.Dataset = array;
					dataset.XS = x;
					dataset.YS = y;
					dataset.ZS = z;
					dataset.Packing = 0;
					dataset.VoxelX = voxX;
					dataset.VoxelY = voxY;
					dataset.VoxelZ = voxZ;

					// Any id above zero counts as a created dataset; zero or below leaves the
					// method returning false.
					_datasetID = Declarations3D.glvCreateDataset((int)_renderMode, ref dataset, 1, 
                    1);
					if (_datasetID > 0)
					{
						res = Declarations3D.glvSetOptionsEx(0, _3DWindowHandle, 0, 256, this.Handle.ToInt32());

						res = Declarations3D.glvSetOptionsEx(0, _3DWindowHandle, 0, 262144,
							2);

						res = Declarations3D.glvConnectWindowAndData(_3DWindowHandle, _datasetID);
						if (res != 0)
						{
							// The first full state push is asynchronous with mask -1, sending the
							// entire _currentState.
							SetState(true, -1, false);
							if (CreateSelectionHandle())
							{
								res = Declarations3D.glvSetOptionsEx(0, _selectionHandle, 0, 256, this.Handle.ToInt32());
								res = Declarations3D.glvSetOptionsEx(0, _selectionHandle, 0, 262144,
									2);
							}
							// A missing selection window doesn't fail the load; only snapshots
							// become unavailable.
							opened = true;
						}
					}
				}
			}
			else
			{
				Quavinia.Common.Diagnostics.Log.Write("glvWndCreate failed");
			}

            return opened;
		}

		private bool CreateSelectionHandle()
		{
			bool res = false;

			// SelectionWndHandle must be set before OpenStudy, otherwise no selection window is
			// created.
			if (_selectionWndHandle != IntPtr.Zero)
			{
				_selectionHandle = Declarations3D.glvWndCreate(_selectionWndHandle, 0, 0, 0, 300, 300);

				res = _selectionHandle != IntPtr.Zero;
				if (res)
				{
					SetSelectionWindowSize();
				}
			}
			return res;
		}

		private void HandleProgress(int value)
		{
			double part = 0.9;
			// value is divided by 10, so 1000 means 100. During the first downsampling step it
			// fills 0 to 90, and afterwards 90 to 100: value 500 gives 45 in step 1 and 95 later.
			double val = (double)value / 10;
			if (_downStep == 1)
			{
				val *= part;
			}
			else
			{
				val = part * 100 + val * (1 - part);
			}
			if (Progress != null)
				Progress((int)val);
            
        }

		/// <summary>
		/// Callers choose the mask for the fields they read, e.g. 16 for slices, 192 for
		/// window/level and pixel transfer, and 65535 for a full snapshot.
		/// </summary>
		private State3D GetState(int mask)
		{
			State3D s = new State3D();
			s.cbCount = 1310;
			Declarations3D.glvWndGetState(_3DWindowHandle, mask, ref s);
			return s;
		}

		private void SetState(bool async, int mask, bool preview)
		{
			// Always sends the whole _currentState; the mask picks which parts the engine applies,
			// and the two flags are passed as 0 or 1.
			Declarations3D.glvWndSetState(_3DWindowHandle, Convert.ToInt32(async), mask, 0,
								ref _currentState, Convert.ToInt32(preview));

		}

		public void SetWindowLevel(int window, int level, bool preview)
		{
			// The values are stored even before a window exists, and WLChanged is raised in both
			// cases.
			_window = window;
			_level = level;
			_currentState.HULevel = level;
			_currentState.HUWindow = window;
			if (_3DWindowHandle != IntPtr.Zero)
				SetState(false, 64, preview);
			if (WLChanged != null)
				WLChanged(_window, level);
		}

		#region OVERLAY METHODS
		private enum ObjectType { PresetLabel, Preset, Selection };

		/// <summary>
		/// Returns zero size and position for unknown types. The label box is 40 pixels wide and
		/// ends 5 pixels left of the palette combo position, and the marker is 20x20 in the
		/// bottom-right corner.
		/// </summary>
		private void GetObjSizePos(ObjectType type, out Point position, out Size size)
		{
			size = new Size(0, 0);
			position = new Point(0, 0);

			switch (type)
			{
				case ObjectType.Preset:
					size = _palComboSize;
					position = new Point(_palComboPosition.X, _palComboPosition.Y);
					break;
				case ObjectType.PresetLabel:
					size = new Size(40, _palComboSize.Height);
					position = new Point(_palComboPosition.X - size.Width - 5, _palComboPosition.Y);
					break;
				case ObjectType.Selection:
					size = new Size(_selectionWidth, _selectionWidth);
					position = new Point(Width - size.Width, Height - size.Height);
					break;
			}
		}

		private void DrawObject(ObjectType type, bool preview)
		{
            // The previous object of this type is always removed first, so turning ShowOverlay off
            // leaves it removed and not redrawn.
            RemoveObject(type);
			if (!_showOverlay)
				return;

			Point position;
			Size size;
			GetObjSizePos(type, out position, out size);

			int overlayWidth = size.Width;
			// The width is padded up to a multiple of 4, e.g. 42 becomes 44; drawing still uses
			// the unpadded size.
			if (size.Width % 4 > 0)
			{
				overlayWidth = size.Width + (4 - size.Width % 4);
			}

			Bitmap bitmap = new Bitmap(overlayWidth, size.Height, PixelFormat.Format32bppArgb);
			Graphics gr = Graphics.FromImage(bitmap);

			switch (type)
			{
				case ObjectType.Preset:
					DrawPreset(gr, size);
					break;
				case ObjectType.PresetLabel:
					DrawPresetLabel(gr, size);
					break;
				case ObjectType.Selection:
					DrawSelection(gr);
					break;
			}

			// Rotating 180 degrees and then flipping on X is the same as a vertical flip, so the
			// first row in memory is the bitmap's bottom row.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, overlayWidth, size.Height),
					ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

			Transparent3DBitmap par = new Transparent3DBitmap();
			par.X = position.X;
			par.Y = position.Y;
			par.Width = overlayWidth;
			par.Height = size.Height;
			par.Rounded = 1;
			par.Bm = data.Scan0;

			int id = -1;
			int preview_int = 0;
			if (preview)
				preview_int = 1;

			// Scan0 is only valid while the bits are locked, so the engine gets the pixels before
			// UnlockBits and Dispose. The returned id is kept so RemoveObject can delete this
			// object later.
			int objID = Declarations3D.glvWndAddObject(_3DWindowHandle, 2, id, ref par, 0, preview_int);

			bitmap.UnlockBits(data);
			bitmap.Dispose();
			gr.Dispose();
			switch (type)
			{
				case ObjectType.Preset:
					_presetID = objID;
					break;
				case ObjectType.PresetLabel:
					_presetLabelID = objID;
					break;
				case ObjectType.Selection:
					_selectionID = objID;
					break;
			}
		}

		private void DrawPreset(Graphics gr, Size size)
		{
			using (Font f = new Font("Tahoma", 9, FontStyle.Bold))
			using (SolidBrush textBrush = new SolidBrush(_foreColor))
			{
			SizeF presetSize = gr.MeasureString(_paletteName, f);
			// The palette name is left-aligned and centred vertically in the combo box area.
			gr.DrawString(_paletteName, f, textBrush,
				new PointF(0, (size.Height - presetSize.Height) / 2));
			}
		}

		private void DrawPresetLabel(Graphics gr, Size size)
		{
			string presetLabel = "Pal:";
			using (Font f = new Font("Tahoma", 9, FontStyle.Bold))
			using (SolidBrush textBrush = new SolidBrush(_foreColor))
			{
			SizeF presetSize = gr.MeasureString(presetLabel, f);
			// The label is right-aligned inside its 40-pixel box, so it ends next to the palette
			// name.
			gr.DrawString(presetLabel, f, textBrush,
				new PointF(size.Width - presetSize.Width, (size.Height - presetSize.Height) / 2));
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// Clearing the flag drops the stored selection, and the marker is redrawn either
				// way.
				_isSelected = value;
				if (!_isSelected)
					_selectingState = new Selection3DState();
				DrawObject(ObjectType.Selection, true);
			}
		}

		private bool CheckSelected()
		{
			return _isSelected;
		}

		private void DrawSelection(Graphics gr)
		{
			bool isSelected = CheckSelected();

			Brush brush = new SolidBrush(_foreColor);
			// Selected: a filled square with a black glyph centred in it. Not selected: a triangle
			// whose right angle sits at (_selectionWidth, _selectionWidth) in bitmap coordinates.
			if (isSelected)
			{
				RectangleF rect = new RectangleF(0, 0, _selectionWidth, _selectionWidth);
				gr.FillRectangle(brush, rect);

				using (Font f = new Font("Wingdings", 8, FontStyle.Bold, GraphicsUnit.Point, 1))
				using (SolidBrush glyphBrush = new SolidBrush(Color.Black))
				{
				string str = Convert.ToString('\u00FC');
				SizeF strSize = gr.MeasureString(str, f);
				gr.DrawString(str, f, glyphBrush,
					new PointF(rect.Left + (rect.Width - strSize.Width) / 2, rect.Top + (rect.Height - strSize.Height) / 2));
				}
                
			}
			else
			{
				Point[] pts = new Point[3];
				pts[0] = new Point(_selectionWidth, 0);
				pts[1] = new Point(_selectionWidth, _selectionWidth);
				pts[2] = new Point(0, _selectionWidth);

				gr.FillPolygon(brush, pts);
			}
			brush.Dispose();
		}

		private void IgnoreMouse(bool ignore)
		{
			if (_3DWindowHandle != IntPtr.Zero)
			{
				int val = 0;
				if (ignore)
					val = 1;
				// Option 2097152 is set to 1 when ignore is true and to 0 otherwise, and only once
				// the render window exists.
				Declarations3D.glvSetOptionsEx(0, _3DWindowHandle, 0, 2097152, val);
			}
		}

        private void InitCursors()
        {
            // The cursor table is filled only when the Selection resource is found; WL and Select
            // modes look their cursors up in it.
            if (Quavinia.Common.Resources.ResourceManager.GetCursor("Selection") != null)
            {
                _cursors.Add("Default", Cursors.Default);
                _cursors.Add("Selection", Quavinia.Common.Resources.ResourceManager.GetCursor("Selection"));
                _cursors.Add("WindowLevel", Quavinia.Common.Resources.ResourceManager.GetCursor("WindowLevel"));
            }
        }
		public void SetMouseState(MouseState state)
		{
			if (state != _mouseState)
			{
				// The engine option is changed only when the mode really changes: WL and Select
				// set it, Zoom and Preset clear it.
				bool ignore = state == MouseState.WL ||
							  state == MouseState.Select;
				IgnoreMouse(ignore);
			}
			_mouseState = state;

			System.Windows.Forms.Cursor cur = Cursors.Default;

			switch (_mouseState)
			{
				case MouseState.Zoom:
					cur = Cursors.Default;
					break;
				case MouseState.WL:
                    cur = _cursors["WindowLevel"];
					break;
				case MouseState.Select:
					cur = _cursors["Selection"];
					break;
				case MouseState.Preset:
					cur = Cursors.Default;
					break;
			}

			// WL and Select always reassign the cursor; other modes only assign it when it differs
			// from the current one.
			if (_mouseState == MouseState.WL ||
				_mouseState == MouseState.Select ||
				!this.Cursor.Equals(cur))
				this.Cursor = cur;
			
		}
		#endregion

		#region public PROPERTIES
		public Point PalComboPosition
		{
			get { return _palComboPosition; }
			set { _palComboPosition = value; }
		}

		public Size PalComboSize
		{
			get { return _palComboSize; }
			set { _palComboSize = value; }
		}
        public State3D CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }
        public Tool CurrentTool
        {
            get { return _currentTool; }
            set
            {
                // Any tool other than WindowLevel is stored as Zoom.
                if (value == Tool.WindowLevel)
                {
                    _currentTool = value;
                    SetMouseState(MouseState.WL);
                }
                else
                {
                    _currentTool = Tool.Pan;
                    SetMouseState(MouseState.Zoom);
                }
            }
        }
		#endregion

		#region IMPLEMENTATION
		/// <summary>
		/// Gets current state of the 3D dataset
		/// </summary>
		public State3D GetCurrentState(ref bool isValid)
		{
			isValid = false;
			State3D state = new State3D();
			// Until loading is finished, a default state and isValid false are returned without
			// asking the engine.
			if (_loadState == LoadingState.Displayed)
			{
				state = GetState(65535);
				isValid = true;
			}
			return state;
		}

		private void RemoveObject(ObjectType type)
		{
			switch (type)
			{
				case ObjectType.Preset:
					// An id of 0 means no object is present; it is reset after removal so a second
					// call does nothing.
					if (_presetID != 0)
					{
						Declarations3D.glvWndRemoveObject(_3DWindowHandle, _presetID, 0);
						_presetID = 0;
					}
					break;
				case ObjectType.PresetLabel:
					if (_presetLabelID != 0)
					{
						Declarations3D.glvWndRemoveObject(_3DWindowHandle, _presetLabelID, 0);
						_presetLabelID = 0;
					}
					break;
				case ObjectType.Selection:
					if (_selectionID != 0)
					{
						Declarations3D.glvWndRemoveObject(_3DWindowHandle, _selectionID, 0);
						_selectionID = 0;
					}
					break;
			}
		}

		private void StopDatasetCreation()
		{
			if (_datasetID != 0)
			{
				// Only applies while downsampling or before it starts. The state is set to
				// StoppingDownsampling before the break, so message 1053 marks the stop instead of
				// raising DownsamplingFinished.
				if (_loadState == LoadingState.Downsampling || _loadState == LoadingState.None)
				{
					Wait(LoadingState.Downsampling);
					// Loading may have run to its end while waiting; then there is nothing to stop.
					if (_loadState != LoadingState.Downsampling)
						return;
					_loadState = LoadingState.StoppingDownsampling;
					Declarations3D.glvBreakDatasetCreation(_datasetID);
					Wait(LoadingState.DownsamplingStopped);
				}
			}
		}

		/// <summary>
		/// Releases data connected with 3D dataset
		/// </summary>
		public void Release()
		{
				StopDatasetCreation();
            if (_loadState == LoadingState.Displaying)
            {
                Wait(LoadingState.Displayed);
            }


			// The dataset is deleted before the windows, and the overlays are removed while
			// _3DWindowHandle is still valid, because RemoveObject uses it.
			if (_datasetID != 0)
			{
				Declarations3D.glvDeleteDataset(_datasetID);
				_datasetID = 0;
			}

			RemoveObject(ObjectType.Preset);
			RemoveObject(ObjectType.PresetLabel);
			RemoveObject(ObjectType.Selection);

			if (_3DWindowHandle != IntPtr.Zero)
			{
				Declarations3D.glvWndDestroy(_3DWindowHandle);
				_3DWindowHandle = IntPtr.Zero;
			}

			if (_selectionHandle != IntPtr.Zero)
			{
				Declarations3D.glvWndDestroy(_selectionHandle);
				_selectionHandle = IntPtr.Zero;
			}
			// After Release, OpenStudy can be called again on the same control.
			_loadState = LoadingState.None;
		}

		private void Wait(LoadingState state)
		{
			if (state != _loadState)
			{
				// A manual-reset event is created. Each pass pumps messages before and after a
				// wait of up to 200 ms, and the loop ends when the wait returns 0, the index of
				// the event once it is set.
				IntPtr newEvent = WindowsDeclarations.CreateEvent(IntPtr.Zero, true, false, null);
				uint returnValue = 1;
				while (returnValue != 0)
				{
					// The event is set on any pass where _loadState has reached the requested
					// state or passed it, as one pass can handle several engine messages.
					if (_loadState >= state)
					{
						WindowsDeclarations.SetEvent(newEvent);
					}
                    Quavinia.Common.Windows.WinUtil.ProcessMessages();
					returnValue = WindowsDeclarations.MsgWaitForMultipleObjects(1, new IntPtr[] { newEvent },
															 false, 200, 255);
                    Quavinia.Common.Windows.WinUtil.ProcessMessages();
                }
				WindowsDeclarations.ResetEvent(newEvent);
				WindowsDeclarations.CloseHandle(newEvent);
			}
		}

		public void SetTilt(double[] rotation)
		{
			// Tilt changes are ignored until the volume is displayed. InitTilt prepares the values
			// and mask 8192 sends them.
			if (_loadState != LoadingState.Displayed)
				return;
			InitTilt(rotation);
			SetState(false, 8192, true);
		}
		#endregion


		private void InitializeComponent()
		{
            this.ctrlNavigation = new Quavinia._3DCT.Viewing.UI.Panels.Set3DView();
            this.SuspendLayout();
            // 
            // ctrlNavigation
            // 
            this.ctrlNavigation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ctrlNavigation.BackColor = System.Drawing.Color.Black;
            this.ctrlNavigation.Location = new System.Drawing.Point(0, 206);
            this.ctrlNavigation.Name = "ctrlNavigation";
            this.ctrlNavigation.Size = new System.Drawing.Size(54, 54);
            this.ctrlNavigation.TabIndex = 0;
            // 
            // _3DPic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ctrlNavigation);
            this.Name = "_3DPic";
            this.Size = new System.Drawing.Size(277, 260);
            this.ResumeLayout(false);

		}


        #region PROPERTIES

        public bool ShowOverlay
        {
            get
            {
                return _showOverlay;
            }
            set
            {
                _showOverlay = value;

                // The four overlay flags in _currentState follow this setting. They are pushed
                // with mask 8 only once the volume is displayed; before that they are just stored
                // for the next full push.
                int flag = _showOverlay ? 1 : 0;
                _currentState.bHidden = flag;
                _currentState.bCube = flag;
                _currentState.bSlices = flag;
                _currentState.bLetters = flag;

                if (LoadState == LoadingState.Displayed)
                {
                    DrawAllOverlay();
                    int flagView = 8;
                    SetState(false, flagView, true);
                }
            }
        }
        public LoadingState LoadState
        {
            get { return _loadState; }
            set { _loadState = value; }
        }
        public IntPtr SelectionWndHandle
        {
            get { return _selectionWndHandle; }
            set { _selectionWndHandle = value; }
        }
        #endregion

        #region MEMBERS
        #region FIELDS

        #region DELEGATES
        public event MouseMoveDelegate MouseMoved;
        public event IntDelegate Progress;
        public event BaseDelegate DownsamplingFinished;
        public event ThreeFloatDelegate HairlineMoved;
        #endregion
        private Quavinia._3DCT.Viewing.UI.Panels.Set3DView ctrlNavigation;
        /// <summary>
        /// The loading state drives most guards: input, presets, tilt and snapshots act only in
        /// Displayed.
        /// </summary>
        private LoadingState _loadState = LoadingState.None;
        private MouseWheel _wheel = null;
        private MouseState _mouseState = MouseState.Zoom;

        private IntPtr _selectionWndHandle = IntPtr.Zero;
        private IntPtr _selectionHandle = IntPtr.Zero;
        /// <summary>
        /// Size of the snapshot marker and its hot area.
        /// </summary>
        private int _selectionWidth = 20;
        private bool _showOverlay = true;
        /// <summary>
        /// Shared state sent by SetState. Window/level, slices, pixel transfer and overlay flags
        /// are written here before each push.
        /// </summary>
        private State3D _currentState = new State3D();
        private Tool _currentTool = Tool.Pan;
        private Color _colorC = Color.Blue, _colorS = Color.Red, _colorA = Color.Green;
        private int _window = 400, _level = 1200;
        private float _sliceC = 0.5f, _sliceS = 0.5f, _sliceA = 0.5f;
        private string _paletteName = "";
        private Color _foreColor = Color.Green;
        /// <summary>
        /// Counts 1052 messages: 1 during the first downsampling step, 2 once the second has
        /// started.
        /// </summary>
        private int _downStep = 0;

        private RenderMode3D _renderMode = RenderMode3D.GPU_Shaders;
        private IntPtr _3DWindowHandle = IntPtr.Zero;

        private int _datasetID = 0;

        private bool _movingHairline = false;
                   
        /// <summary>
        /// These hold the first two parts of a three-message mouse event until the third arrives.
        /// </summary>
        private int _lastMouseMsgType = 0;
        private int _lastMouseMsgWParam = 0;

        /// <summary>
        /// The pending or captured snapshot. Its RequestID is matched in HandleStateChanged, and it
        /// is replaced whenever IsSelected is cleared.
        /// </summary>
        private Selection3DState _selectingState = new Selection3DState();

        /// <summary>
        /// Start values read at mouse down; drag moves are measured from _mouseDown and added to
        /// these.
        /// </summary>
        private int _windowStart = 0;
        private int _levelStart = 0;
        private float _contrastStart = 0;
        private float _brightnessStart = 0;

        private Point _mouseDown = new Point(0, 0);

        private bool _buttonPressed = false;
        private bool _shiftPressed = false;
        private bool _isSelected = false;
        private Dictionary<string, Cursor> _cursors = new Dictionary<string, Cursor>();
        private Point _palComboPosition = new Point(0, 0);
        private Size _palComboSize = new Size(0, 0);
        /// <summary>
        /// Engine ids of the three overlay objects; 0 means the object isn't currently shown.
        /// </summary>
        private int _presetID = 0;
        private int _presetLabelID = 0;
        private int _selectionID = 0;

        private System.ComponentModel.IContainer components = null;
    #endregion
        #endregion
    }

    #region TYPES

    public enum MouseState
    {
        Zoom,
        WL,
        Select,
        Preset,
        None
    }
    #endregion
}
