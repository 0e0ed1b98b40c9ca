#region using

using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Quavinia._3DCT.Viewing.Entity;
using static Quavinia._3DCT.Viewing.Entity.Declarations;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using DICOMLib;

#endregion

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public partial class StudyView : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione componenti

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StudyView));
            this.tmjView = new Quavinia._3DCT.Viewing.UI.Views.TMJView();
            this.panoramicView = new Quavinia._3DCT.Viewing.UI.Views.PanoramicView();
            this.selectedView = new Quavinia._3DCT.Viewing.UI.Views.ORView();
            this.axialView = new Quavinia._3DCT.Viewing.UI.Views.ORView();
            this.coronalView = new Quavinia._3DCT.Viewing.UI.Views.ORView();
            this.sagittalView = new Quavinia._3DCT.Viewing.UI.Views.ORView();
            this.mprView = new Quavinia._3DCT.Viewing.UI.Views.MPRView();
            this.frameView = new Quavinia._3DCT.Viewing.UI.Views.PictureView();
            this.rawFrameView = new Quavinia._3DCT.Viewing.UI.Views.ORView();
            this.view3D = new Quavinia._3DCT.Viewing.UI.Views._3DView();
            this.SuspendLayout();
            // 
            // tmjView
            // 
            this.tmjView.AxialView = null;
            this.tmjView.BackColor = System.Drawing.Color.Black;
            this.tmjView.CurrentRegion = null;
            this.tmjView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.None;
            this.tmjView.Location = new System.Drawing.Point(104, 49);
            this.tmjView.Name = "tmjView";
            this.tmjView.ShowOverlay = true;
            this.tmjView.Size = new System.Drawing.Size(305, 245);
            this.tmjView.TabIndex = 7;
            this.tmjView.Visible = false;
            // 
            // panoramicView
            // 
            this.panoramicView.AxialView = null;
            this.panoramicView.BackColor = System.Drawing.Color.Black;
            this.panoramicView.CurrentRegion = null;
            this.panoramicView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.panoramicView.Location = new System.Drawing.Point(221, 49);
            this.panoramicView.Name = "panoramicView";
            this.panoramicView.ShowOverlay = true;
            this.panoramicView.Size = new System.Drawing.Size(402, 278);
            this.panoramicView.TabIndex = 6;
            this.panoramicView.Visible = false;
            // 
            // selectedView
            // 
            this.selectedView.Columns = 5;
            this.selectedView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.selectedView.DisplayDistance = true;
            this.selectedView.DisplaySelection = true;
            this.selectedView.Editable = true;
            this.selectedView.FirstVisible = 0;
            this.selectedView.FixedDimensions = false;
            this.selectedView.FixedRows = false;
            this.selectedView.Location = new System.Drawing.Point(318, 215);
            this.selectedView.MarkCenter = false;
            this.selectedView.MarkColor = System.Drawing.Color.White;
            this.selectedView.MarkedPicture = -1;
            this.selectedView.Name = "selectedView";
            this.selectedView.NumPictures = 0;
            this.selectedView.Pitch = 0.4F;
            this.selectedView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.selectedView.Regions = null;
            this.selectedView.Rows = 5;
            this.selectedView.ShowInfo = true;
            this.selectedView.ShowOverlay = true;
            this.selectedView.ShowPatientInfo = false;
            this.selectedView.ShowRegions = false;
            this.selectedView.ShowZoom = true;
            this.selectedView.Size = new System.Drawing.Size(305, 288);
            this.selectedView.StartValue = 1F;
            this.selectedView.Step = 1F;
            this.selectedView.TabIndex = 4;
            this.selectedView.Thickness = 0.4F;
            this.selectedView.Visible = false;
            // 
            // axialView
            // 
            this.axialView.Columns = 5;
            this.axialView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.axialView.DisplayDistance = true;
            this.axialView.DisplaySelection = true;
            this.axialView.Editable = true;
            this.axialView.FirstVisible = 0;
            this.axialView.FixedDimensions = false;
            this.axialView.FixedRows = false;
            this.axialView.Location = new System.Drawing.Point(284, 253);
            this.axialView.MarkCenter = false;
            this.axialView.MarkColor = System.Drawing.Color.White;
            this.axialView.MarkedPicture = -1;
            this.axialView.Name = "axialView";
            this.axialView.NumPictures = 0;
            this.axialView.Pitch = 0.4F;
            this.axialView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.axialView.Regions = null;
            this.axialView.Rows = 5;
            this.axialView.ShowInfo = true;
            this.axialView.ShowOverlay = true;
            this.axialView.ShowPatientInfo = false;
            this.axialView.ShowRegions = false;
            this.axialView.ShowZoom = true;
            this.axialView.Size = new System.Drawing.Size(305, 288);
            this.axialView.StartValue = 1F;
            this.axialView.Step = 1F;
            this.axialView.TabIndex = 3;
            this.axialView.Thickness = 0.4F;
            this.axialView.Visible = false;
            // 
            // coronalView
            // 
            this.coronalView.Columns = 5;
            this.coronalView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.coronalView.DisplayDistance = true;
            this.coronalView.DisplaySelection = true;
            this.coronalView.Editable = true;
            this.coronalView.FirstVisible = 0;
            this.coronalView.FixedDimensions = false;
            this.coronalView.FixedRows = false;
            this.coronalView.Location = new System.Drawing.Point(172, 135);
            this.coronalView.MarkCenter = false;
            this.coronalView.MarkColor = System.Drawing.Color.White;
            this.coronalView.MarkedPicture = -1;
            this.coronalView.Name = "coronalView";
            this.coronalView.NumPictures = 0;
            this.coronalView.Pitch = 0.4F;
            this.coronalView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.coronalView.Regions = null;
            this.coronalView.Rows = 5;
            this.coronalView.ShowInfo = true;
            this.coronalView.ShowOverlay = true;
            this.coronalView.ShowPatientInfo = false;
            this.coronalView.ShowRegions = false;
            this.coronalView.ShowZoom = true;
            this.coronalView.Size = new System.Drawing.Size(305, 288);
            this.coronalView.StartValue = 1F;
            this.coronalView.Step = 1F;
            this.coronalView.TabIndex = 2;
            this.coronalView.Thickness = 0.4F;
            this.coronalView.Visible = false;
            // 
            // sagittalView
            // 
            this.sagittalView.Columns = 5;
            this.sagittalView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.sagittalView.DisplayDistance = true;
            this.sagittalView.DisplaySelection = true;
            this.sagittalView.Editable = true;
            this.sagittalView.FirstVisible = 0;
            this.sagittalView.FixedDimensions = false;
            this.sagittalView.FixedRows = false;
            this.sagittalView.Location = new System.Drawing.Point(172, 215);
            this.sagittalView.MarkCenter = false;
            this.sagittalView.MarkColor = System.Drawing.Color.White;
            this.sagittalView.MarkedPicture = -1;
            this.sagittalView.Name = "sagittalView";
            this.sagittalView.NumPictures = 0;
            this.sagittalView.Pitch = 0.4F;
            this.sagittalView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.sagittalView.Regions = null;
            this.sagittalView.Rows = 5;
            this.sagittalView.ShowInfo = true;
            this.sagittalView.ShowOverlay = true;
            this.sagittalView.ShowPatientInfo = false;
            this.sagittalView.ShowRegions = false;
            this.sagittalView.ShowZoom = true;
            this.sagittalView.Size = new System.Drawing.Size(305, 288);
            this.sagittalView.StartValue = 1F;
            this.sagittalView.Step = 1F;
            this.sagittalView.TabIndex = 1;
            this.sagittalView.Thickness = 0.4F;
            this.sagittalView.Visible = false;
            // 
            // mprView
            // 
            this.mprView.AxialPan = ((System.Drawing.PointF)(resources.GetObject("mprView.AxialPan")));
            this.mprView.AxialZoom = 1;
            this.mprView.BackColor = System.Drawing.Color.Black;
            this.mprView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.mprView.Location = new System.Drawing.Point(25, 49);
            this.mprView.Name = "mprView";
            this.mprView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.mprView.Regions = null;
            this.mprView.ShowOverlay = true;
            this.mprView.ShowRuler = true;
            this.mprView.Size = new System.Drawing.Size(496, 388);
            this.mprView.TabIndex = 0;
            this.mprView.View3D = null;
            this.mprView.Visible = false;
            // 
            // frameView (left visible: its window, made in its constructor, is placed in this one only if shown with it)
            // 
            this.frameView.Angle = 0;
            this.frameView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.frameView.ForeColor = System.Drawing.Color.Green;
            this.frameView.FrameNumber = 1;
            this.frameView.HairlineHeight = 0F;
            this.frameView.HorizontalHairlinePosition = 0;
            this.frameView.Location = new System.Drawing.Point(123, 133);
            this.frameView.Name = "frameView";
            this.frameView.NumFrames = 1;
            this.frameView.Pan = ((System.Drawing.PointF)(resources.GetObject("frameView.Pan")));
            this.frameView.Picture = null;
            this.frameView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.frameView.Regions = null;
            this.frameView.RightMark = "";
            this.frameView.ShowBBLayer = false;
            this.frameView.ShowHairlineHeight = false;
            this.frameView.ShowHairlines = true;
            this.frameView.ShowInfo = false;
            this.frameView.ShowOverlay = true;
            this.frameView.ShowRotation = false;
            this.frameView.ShowRuler = true;
            this.frameView.ShowSelection = true;
            this.frameView.ShowSliceThickness = true;
            this.frameView.Size = new System.Drawing.Size(189, 161);
            this.frameView.SliceThickness = 0.4F;
            this.frameView.TabIndex = 8;
            this.frameView.TopMark = "";
            this.frameView.VerticalHairlinePosition = 0;
            this.frameView.View = DICOMLib.SliceType.Panoramic;
            this.frameView.Zoom = 1;
            // 
            // rawFrameView
            // 
            this.rawFrameView.Columns = 5;
            this.rawFrameView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.rawFrameView.DisplayDistance = true;
            this.rawFrameView.DisplaySelection = true;
            this.rawFrameView.Editable = true;
            this.rawFrameView.FirstVisible = 0;
            this.rawFrameView.FixedDimensions = false;
            this.rawFrameView.FixedRows = false;
            this.rawFrameView.Location = new System.Drawing.Point(7, 18);
            this.rawFrameView.MarkCenter = false;
            this.rawFrameView.MarkColor = System.Drawing.Color.White;
            this.rawFrameView.MarkedPicture = -1;
            this.rawFrameView.Name = "rawFrameView";
            this.rawFrameView.NumPictures = 0;
            this.rawFrameView.Pitch = 0.4F;
            this.rawFrameView.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.rawFrameView.Regions = null;
            this.rawFrameView.Rows = 5;
            this.rawFrameView.ShowInfo = true;
            this.rawFrameView.ShowOverlay = true;
            this.rawFrameView.ShowPatientInfo = false;
            this.rawFrameView.ShowRegions = false;
            this.rawFrameView.ShowZoom = true;
            this.rawFrameView.Size = new System.Drawing.Size(305, 288);
            this.rawFrameView.StartValue = 1F;
            this.rawFrameView.Step = 1F;
            this.rawFrameView.TabIndex = 9;
            this.rawFrameView.Thickness = 0.4F;
            this.rawFrameView.Visible = false;
            // 
            // view3D
            // 
            this.view3D.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(187)))), ((int)(((byte)(111)))));
            this.view3D.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.view3D.Location = new System.Drawing.Point(25, 350);
            this.view3D.Name = "view3D";
            this.view3D.ShowOverlay = true;
            this.view3D.Size = new System.Drawing.Size(233, 153);
            this.view3D.SizeX = 0;
            this.view3D.SizeY = 0;
            this.view3D.SizeZ = 0;
            this.view3D.TabIndex = 10;
            this.view3D.Visible = false;
            // 
            // StudyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.view3D);
            this.Controls.Add(this.rawFrameView);
            this.Controls.Add(this.frameView);
            this.Controls.Add(this.tmjView);
            this.Controls.Add(this.panoramicView);
            this.Controls.Add(this.selectedView);
            this.Controls.Add(this.axialView);
            this.Controls.Add(this.coronalView);
            this.Controls.Add(this.sagittalView);
            this.Controls.Add(this.mprView);
            this.Name = "StudyView";
            this.Size = new System.Drawing.Size(648, 559);
            this.ResumeLayout(false);

        }

        #endregion

        #region Fields

        MPRView mprView;

        ORView sagittalView;
        ORView coronalView;
        ORView axialView;
        ORView selectedView;
        PanoramicView panoramicView;
        TMJView tmjView;
        PictureView frameView;
        ORView rawFrameView;

        _3DView view3D;

        #endregion

        public event ViewStateDelegate NeedDefaultViewState;
        public event ViewTypeWLDelegateConfirmation NeedDefaultWindowLevel;
        public event FrameDescriptorDelegate PictureSelectionChanged;
        public event ShapeRegDelegate SetWAC;
        public event MousePositionDelegate Info;
        public event BaseDelegate BeforeStudyOpen;
        public event BaseDelegate ViewChanged;
        public event BaseDelegate LoadingStopped;
        public event FrameLoadedDelegate FrameLoaded;
        public event ParseHeaderDelegate ParseHeader;

        public event RegionDelegate RegionAdded;
        public event RegionDelegate RegionRemoved;
        public event RegionDelegate RegionColorChanged;
        public event RegionDelegate RegionNameChanged;
        public event RegionDelegate RegionEdited;
        public event RegionDelegate RegionRefreshDisplay;
        public event RegionDelegate RegionPanoramicSettingsChanged;
        
        public event BaseDelegate CurrentToolChanged;
        public event BaseDelegate SelectionChanged;

        public event RefBoolDelegate IsOpeningCanceled;

        public event BaseDelegate WindowLevelChanged;
        public event Int2Delegate WindowLevelChanging;

        public event BaseDelegate RegionsCleared;
        public event BaseDelegate Rotated;
        
        public event BaseDelegate InitStart;
        public event BaseDelegate InitEnd;

        public event Int2Delegate WindowLevel3DChanged;
        public event PresetDelegate Preset3DChanged;

        public event BaseDelegate Displayed3D;
        public event BaseDelegate Closed3D;
        public event BaseDelegate Canceled3D;

        public event BaseDelegate StudyOpened;

        public event FeatureEnabledDelegate DefaultPanoramicEnabled;

        public event BaseDelegate SliceThicknessChanged;
        public event BaseDelegate AfterStudyOpen;
        public event BaseDelegate SetPanTool;
        public event BaseDelegate Selection3DFailed;

        public event VTypeViewStateNeededDelegate DefaultViewStateNeeded;
        public event RemoteFrameNeededDelegate RemoteFrameNeeded;

        private Quavinia._3DCT.Viewing.Entity.RemotePanoramicFrameNeededDelegate _remotePanoramicFrameNeeded;
        private Quavinia._3DCT.Viewing.Entity.RemoteCrossSectionFrameNeededDelegate _remoteCrossSectionFrameNeeded;

        private string _patientID;
    }
}
