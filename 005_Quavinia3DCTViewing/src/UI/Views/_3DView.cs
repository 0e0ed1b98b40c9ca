/*
 * Wraps a 3D rendering control and a progress panel in one user control, forwarding the renderer's
 * events to its owner and passing the owner's commands down. OpenStudy hands the voxel cube to the
 * renderer and shows progress while it downsamples; when downsampling finishes, the view
 * initialises the renderer, swaps the progress panel for the picture and raises Displayed. Presets
 * parsed from an XML string fill a palette combo that appears only while the mouse is over its
 * corner, and choosing one applies its palette and window/level. The flags _settingPalettes,
 * _settingSelection and _settingWL mark changes made by this code, so the matching handlers do not
 * treat them as user actions. Cancelling or closing releases the renderer and brings back the
 * progress panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using Microsoft.Win32;
using System.Xml;
using Quavinia.Common;
using Quavinia.Common.XML;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia._3DCT.Viewing.Entity._3D;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.UI.Views
{
	public class _3DView : System.Windows.Forms.UserControl
	{
		#region events

		public event Sel3DDelegate PictureSelected;
		public event BaseDelegate Displayed;
		public event Int2Delegate WLChanged;
		public event PresetDelegate PresetChanged;
		public event BaseDelegate LoadingCanceled;
		public event ThreeFloatDelegate HairlineMoved;
		public event BaseDelegate CurrentToolChanged;
		public event BaseDelegate Closed;
		public event BaseDelegate SelectionFailed;

		#endregion

		#region public properties

		/// <summary>
		/// Each child of the root element is one preset, read from its Name, Caption, Window and
		/// Level attributes, and its inner XML is kept as the palette. An empty string leaves the
		/// list empty and keeps the combo's current data source. A Window or Level that is not a
		/// number makes Convert.ToInt32 throw. Binding runs inside _settingPalettes, so a selection
		/// change raised by the binding passes false as the last argument of SetWindowLevel.
		/// </summary>
		public string PalettesString
		{
			set
			{
				_presets = new List<Preset3D>();
				if (value != "")
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(value);
					Preset3D tmp;
					foreach (XmlNode n in doc.ChildNodes[0].ChildNodes)
					{
						tmp = new Preset3D();
						tmp.Name = XML.SafeAttributeValue(n, "Name");
						tmp.Caption = XML.SafeAttributeValue(n, "Caption");
						tmp.Window = Convert.ToInt32(XML.SafeAttributeValue(n,"Window"));
						tmp.Level = Convert.ToInt32(XML.SafeAttributeValue(n, "Level"));
						tmp.PaletteString = n.InnerXml;
						_presets.Add(tmp);
					}
				}

				if (_presets != null)
				{
					if (_presets.Count > 0)
					{
						_settingPalettes = true;
						cbPalettes.DataSource = _presets;
						_settingPalettes = false;
					}
				}
			}
		}
		public LoadingState LoadState
		{
			get
			{
				return pic3D.LoadState;
			}
		}
		/// <summary>
		/// Setting the tool always raises CurrentToolChanged, even when the value is unchanged.
		/// </summary>
		public Tool CurrentTool
		{
			get
			{
				return pic3D.CurrentTool;
			}
			set
			{
				pic3D.CurrentTool = value;
				if (CurrentToolChanged!=null)
				{
					CurrentToolChanged();
				}
			}
		}
		#endregion

		private List<Preset3D> _presets = new List<Preset3D>();
		/// <summary>
		/// True while PalettesString rebinds the combo; read in cbPalettes_SelectedIndexChanged.
		/// </summary>
		private bool _settingPalettes = false;
		/// <summary>
		/// True while SetComboSelection moves the combo, so the move does not apply the preset
		/// again.
		/// </summary>
		private bool _settingSelection = false;
		private Color _foreColor = Color.FromArgb(248, 187, 111);
		/// <summary>
		/// True while SetWindowLevel pushes the caller's values, so the renderer's echo is not
		/// raised again as WLChanged.
		/// </summary>
		private bool _settingWL = false;
		private System.ComponentModel.IContainer components = null;

		#region ctor

		/// <summary>
		/// Subscribes to the renderer, combo and progress panel, and tells the renderer where the
		/// combo sits; OnResize keeps that position current afterwards.
		/// </summary>
		public _3DView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			pic3D.Progress += new IntDelegate(pic3D_Progress);
			pic3D.DownsamplingFinished += new BaseDelegate(pic3D_DownsamplingFinished);
			pic3D.HairlineMoved +=new ThreeFloatDelegate(pic3D_HairlineMoved);

			cbPalettes.SelectedIndexChanged += new EventHandler(cbPalettes_SelectedIndexChanged);
			progCtl.CancelPressed += new BaseDelegate(progCtl_CancelPressed);

			pic3D.PalComboSize = cbPalettes.Size;
			pic3D.PalComboPosition = new Point(cbPalettes.Location.X, cbPalettes.Location.Y);
			pic3D.MouseMoved += new MouseMoveDelegate(pic3D_MouseMoved);
			pic3D.WLChanged += new Int2Delegate(pic3D_WLChanged);
			pic3D.PresetChanged += new PresetDelegate(pic3D_PresetChanged);
			pic3D.PictureSelected += new Sel3DDelegate(pic3D_PictureSelected);
			pic3D.SelectionFailed += new BaseDelegate(pic3D_SelectionFailed);

			
			cbPalettes.ForeColor = _foreColor;
			BackColor = _foreColor;
			pic3D.ForeColor = _foreColor;
		}
		private void pic3D_SelectionFailed()
		{
			if (SelectionFailed!=null)
			{
				SelectionFailed();
			}
		}

		#endregion

		/// <summary>
		/// Clearing the combo's data source first makes it drop its reference to the preset list
		/// before the components are disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_presets!= null) _presets = null;
				if (cbPalettes != null) cbPalettes.DataSource = null;
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void pic3D_PictureSelected(Selection3DState state, bool selected)
		{
			if (PictureSelected != null)
			{
				PictureSelected(state, selected);
			}
		}

		#region WL, Preset, Palettes

		private void pic3D_PresetChanged(Preset3D pr)
		{
			if (PresetChanged != null) PresetChanged(pr);
		}
		private void pic3D_WLChanged(int win, int lev)
		{
			if (_settingWL) return;
			if (WLChanged != null) WLChanged(win, lev);
		}
		/// <summary>
		/// Selects the preset whose Name equals the renderer's palette. With duplicate names the
		/// last match wins, unlike CurrentPreset, which takes the first. With no match the
		/// selection stays as it was.
		/// </summary>
		private void SetComboSelection()
		{
			int index = -1;
			int countPr = 0;
			foreach (Preset3D pr in _presets)
			{
				if (pr.Name == pic3D.PaletteName)
				{
					index = countPr;
				}
				countPr++;
			}
			if (index > -1)
			{
				_settingSelection = true;
				this.cbPalettes.SelectedIndex = index;
				_settingSelection = false;
			}
		}
		/// <summary>
		/// Shows the combo when the reported point falls inside its rectangle, first syncing it to
		/// the renderer's palette. Once the combo is shown, the next move reported by the renderer
		/// hides it again.
		/// </summary>
		private void pic3D_MouseMoved(int button, int x, int y)
		{
			if (!cbPalettes.Visible)
			{
				Rectangle rc = new Rectangle(cbPalettes.Left, cbPalettes.Top, cbPalettes.Width, cbPalettes.Height);
				Point mousePos = new Point(x, y);

				bool visible = rc.Contains(mousePos);
				if (visible)
				{
					SetComboSelection();
				}
				cbPalettes.Visible = visible;
			}
			else
			{
				if (cbPalettes.Visible)
				{
					cbPalettes.Visible = false;
				}
			}
		}
		#endregion

		#region Progress & Init

		/// <summary>
		/// Releases the renderer and hides the progress panel before listeners hear of the cancel.
		/// </summary>
		private void progCtl_CancelPressed()
		{
			Release();
			if (LoadingCanceled!= null) LoadingCanceled();
		}

		// 3D
		private void pic3D_HairlineMoved(float x, float y, float z)
		{
			if (HairlineMoved != null) HairlineMoved(x,y,z);
		}
		private int _sizeX;
		private int _sizeY;
		private int _sizeZ;

		#endregion

		/// <summary>
		/// Ignored while SetComboSelection is syncing. Applies the chosen preset's palette, then
		/// its window and level. The previous cursor is restored on both the null-selection path
		/// and the normal path.
		/// </summary>
		private void cbPalettes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_settingSelection) return;
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			Preset3D selPreset = (Preset3D)cbPalettes.SelectedValue;
			if (selPreset == null)
			{
				Cursor = cursor;
				return;
			}
			pic3D.SetPreset(selPreset, true);
			pic3D.SetWindowLevel(selPreset.Window, selPreset.Level, !_settingPalettes);
			Cursor = cursor;
		}

		#region Position

		/// <summary>
		/// Keeps the combo 6 pixels from the right edge at y = 12: a width of 358 with a 74-wide
		/// combo gives x = 278. The renderer and progress panel get the control's size less 4 in
		/// each direction.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			
			cbPalettes.Location = new Point(this.Width - cbPalettes.Width - 6, 12);

			pic3D.PalComboPosition = cbPalettes.Location;
			pic3D.Size = new Size(this.Width - 4, this.Height - 4);
			progCtl.Size = pic3D.Size;
		}

		#endregion 

		#region internal props

		/// <summary>
		/// Marks the renderer as displaying and shows an initialising message without a bar before
		/// the renderer's final initialisation.
		/// </summary>
		private void Init3D()
		{
			pic3D.LoadState = LoadingState.Displaying;
			progCtl.ShowProgress = false;
			progCtl.SetInfo(LanguageManager.GetString("Initializing"));
			pic3D.FinalInit();
		}

		// 3D PROGRESS

		private void pic3D_DownsamplingFinished()
		{
			// Cancelling is no longer offered. After Init3D, the picture replaces the progress
			// panel and the state becomes Displayed before Displayed is raised.
			progCtl.ShowCancel(false);
			Init3D();
			pic3D.Visible = true;
			progCtl.Visible = false;
			pic3D.LoadState = LoadingState.Displayed;
			if (Displayed != null) Displayed();
		}

		private void pic3D_Progress(int value)
		{
			// Shows the percentage both as text and as the bar value.
			progCtl.SetInfo(LanguageManager.GetString("Downsampling") + ": " + Convert.ToString(value) + "%", value);
		}

		/// <summary>
		/// Resets the renderer and loads the state stored in the ROI. It then raises PresetChanged
		/// with the preset that matches the renderer's palette, so listeners agree with the
		/// renderer. Nothing is raised when no preset matches.
		/// </summary>
		public void InitView(ROI roi)
		{
			pic3D.CubeNames = "SILRAP";
			
			pic3D.InitState();
			pic3D.InitFromROI(roi);
			// pic3D and cbPalettes should be synchronized
			Preset3D prNow = CurrentPreset;
			if (prNow != null)
			{
				if (PresetChanged!= null) PresetChanged(prNow);
			}
		}
		/// <summary>
		/// The first preset whose Name equals the renderer's palette name, or null.
		/// </summary>
		private Preset3D CurrentPreset
		{
			get
			{
				Preset3D prNow = null;
				foreach (Preset3D pr in _presets)
				{
					if (pr.Name == pic3D.PaletteName)
					{
						prNow = pr;
						break;
					}
				}
				return prNow;
			}
		}

		#endregion

		#region store & restore

		/// <summary>
		/// Stores the dimensions and sets the renderer's own handle as its selection window before
		/// handing over the cube. On failure, the cancel button, caption and bar are cleared and an
		/// error message is shown. On success, the view waits for DownsamplingFinished.
		/// </summary>
		public bool OpenStudy(ref System.Array cube, int x, int y, int z, float voxX, float voxY, float voxZ, bool cubeAlloc)
		{
			_sizeX = x;
			_sizeY = y;
			_sizeZ = z;
			progCtl.SetCaption(LanguageManager.GetString("Displaying3D"));
			progCtl.SetInfo(LanguageManager.GetString("Initializing"));
			progCtl.ShowCancel(true);


			pic3D.SelectionWndHandle = pic3D.Handle;

			bool res = pic3D.OpenStudy(ref cube, _sizeX, _sizeY, _sizeZ, voxX, voxY, voxZ, cubeAlloc);
			if (!res)
			{
				progCtl.ShowCancel(false);
				progCtl.SetCaption("");
				progCtl.ShowProgress = false;
				progCtl.SetInfo(LanguageManager.GetString("UnableToDisplay3DPicture"));
			}
			return res;
		}

		public int SizeX
		{
			get
			{
				return _sizeX;
			}
			set
			{
				_sizeX = value;
			}
		}
		public int SizeY
		{
			get
			{
				return _sizeY;
			}
			set
			{
				_sizeY = value;
			}
		}
		public int SizeZ
		{
			get
			{
				return _sizeZ;
			}
			set
			{
				_sizeZ = value;
			}
		}

		/// <summary>
		/// Copies the renderer's state and palette name into the ROI only when the renderer reports
		/// the state as valid; otherwise the ROI is left unchanged.
		/// </summary>
		public void WriteToRoi(ROI roi)
		{
			bool validState = false;
			State3D tmp = pic3D.GetCurrentState(ref validState);
			if (validState)
			{
				roi.Params3D.PalleteName = pic3D.PaletteName;
				roi.Params3D.State = tmp;
				roi.Params3D.Initialized = true;
			}
		}
		/// <summary>
		/// Releases only the renderer and leaves the progress panel as it is, unlike Release.
		/// </summary>
		public void CloseStudy()
		{
			pic3D.Release();
		}
		public void InitHairlines(float axial, float coronal, float sagittal)
		{
			pic3D.InitHairlines(axial, coronal, sagittal);
		}
		public void SetHairlines(float axial, float coronal, float sagittal)
		{
			pic3D.SetHairlines(axial, coronal, sagittal);
		}
		public void SetColors(Color axial, Color sagittal, Color coronal)
		{
			pic3D.SetColors(axial, sagittal, coronal);
		}

		private void Release()
		{
			pic3D.Release();
			progCtl.HideAll();
		}
		internal void InitTilt(double[] rotation)
		{
			pic3D.InitTilt(rotation);
		}
		internal void SetTilt(double[] rotation)
		{
			pic3D.SetTilt(rotation);
		}
		public void Restore()
		{
			pic3D.Restore();
		}

		#endregion

		#region WindowLevel

		/// <summary>
		/// Pushes window/level values from outside; the flag keeps the renderer's resulting
		/// WLChanged from being raised back to the caller.
		/// </summary>
		internal void SetWindowLevel(int win, int lev)
		{
			_settingWL = true;
			pic3D.SetWindowLevel(win, lev, true);
			_settingWL = false;
		}

		/// <summary>
		/// Resets window/level to the current preset's values. This happens only when a preset
		/// matches the palette and the study has reached Displayed.
		/// </summary>
		internal void SetDefaultWindowLevel()
		{
			Preset3D prNow = CurrentPreset;


			if (prNow != null)
			{
				if (pic3D.LoadState == LoadingState.Displayed)
				{
					pic3D.SetWindowLevel(prNow.Window, prNow.Level, true);
				}
			}
		}
		
		#endregion

		/// <summary>
		/// LoadingCanceled is raised only if the study never reached Displayed. Release hides the
		/// progress panel, but it is then shown again, empty, over the hidden renderer before
		/// Closed is raised.
		/// </summary>
		internal void Close3D()
		{
			Release();
			if (pic3D.LoadState != LoadingState.Displayed)
			{
				// 3d sa este nezobrazilo done
				if (LoadingCanceled != null) LoadingCanceled();
			}

			progCtl.SetInfo("");
			progCtl.SetCaption("");
			progCtl.ShowCancel(false);
			progCtl.Visible = true;
			pic3D.Visible = false;
			if (Closed != null) Closed();

		}

		public bool ShowOverlay
		{
			get
			{
				return pic3D.ShowOverlay;
			}
			set
			{
				pic3D.ShowOverlay = value;
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbPalettes = new Quavinia.Common.Controls.CustomControls.ComboBox();
			this.progCtl = new Quavinia._3DCT.Viewing.UI.Panels.Progress3D();
			this.pic3D = new _3DPic();
			this.picSelection = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.picSelection)).BeginInit();
			this.SuspendLayout();
			// 
			// cbPalettes
			// 
			this.cbPalettes.BackColor = System.Drawing.Color.Black;
			this.cbPalettes.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			this.cbPalettes.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.cbPalettes.ForeColor = System.Drawing.Color.Green;
			this.cbPalettes.FormatString = "{0}";
			this.cbPalettes.Location = new System.Drawing.Point(266, 15);
			this.cbPalettes.Name = "cbPalettes";
			this.cbPalettes.Size = new System.Drawing.Size(74, 22);
			this.cbPalettes.TabIndex = 2;
			this.cbPalettes.ThemeName = "QuaviniaComboBoxGray";
			this.cbPalettes.Visible = false;
			// 
			// progCtl
			// 
			this.progCtl.BackColor = System.Drawing.Color.Black;
			this.progCtl.Location = new System.Drawing.Point(2, 2);
			this.progCtl.Name = "progCtl";
			this.progCtl.Size = new System.Drawing.Size(358, 295);
			this.progCtl.TabIndex = 1;
			// 
			// pic3D
			// 
			this.pic3D.CubeNames = "\0\0\0\0\0\0";
			this.pic3D.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
			this.pic3D.LoadState = LoadingState.None;
			this.pic3D.Location = new System.Drawing.Point(2, 2);

			this.pic3D.Name = "pic3D";
			this.pic3D.PalComboPosition = new System.Drawing.Point(0, 0);
			this.pic3D.PalComboSize = new System.Drawing.Size(0, 0);
			this.pic3D.PaletteName = "";
			this.pic3D.ShowOverlay = true;
			this.pic3D.Size = new System.Drawing.Size(353, 290);
			this.pic3D.TabIndex = 0;
			this.pic3D.Visible = false;
			// 
			// picSelection
			// 
			this.picSelection.Location = new System.Drawing.Point(55, 96);
			this.picSelection.Name = "picSelection";
			this.picSelection.Size = new System.Drawing.Size(73, 52);
			this.picSelection.TabIndex = 3;
			this.picSelection.TabStop = false;
			this.picSelection.Visible = false;
			// 
			// _3DView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Green;
			this.Controls.Add(this.picSelection);
			this.Controls.Add(this.progCtl);
			this.Controls.Add(this.cbPalettes);
			this.Controls.Add(this.pic3D);
			this.Name = "_3DView";
			this.Size = new System.Drawing.Size(358, 295);
			((System.ComponentModel.ISupportInitialize)(this.picSelection)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private _3DPic pic3D;
		private Quavinia._3DCT.Viewing.UI.Panels.Progress3D progCtl;
		private Quavinia.Common.Controls.CustomControls.ComboBox cbPalettes;
		private System.Windows.Forms.PictureBox picSelection;

	}
}
