/*
 * Wraps one opened study: a StudyManager that owns the image data, plus a frame selection, drawn
 * regions and a PanoramicManager that builds panoramic and cross-section images. Local files open
 * synchronously. In remote mode, IsRemote must be set first; SetRemoteStudyParameters then builds
 * the manager from name/value pairs, and OpenStudy loads the file on a BackgroundWorker. Manager
 * and selection events are re-raised as this class's own events. Panoramic frame requests are
 * served from the local manager, or passed on to the Remote*FrameNeeded events when remote.
 * Bad-frame flags are tracked from opening, and on close the user is asked whether to save
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.PanoramicManagement;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Logic;
using Quavinia.Common.CustomData;
using System.ComponentModel;
using System.IO;
using Quavinia.Common.Controls.Forms;
using Quavinia.Common.Resources;
using System.Windows.Forms;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class Study
    {
        private int _width = 0;
        private int _height = 0;
        private int _numFrames = 0;
        private bool _isRemote = false;
        private Selection _selection = null;
        /// <summary>
        /// Placeholder pixel size, replaced when a study is opened or remote parameters are
        /// applied.
        /// </summary>
        private SizeF _pixelSize = new SizeF(0.4f, 0.4f);
        private StudyType _studyType = StudyType.Unknown;
        private StudyManager _manager = null;
        private Regions.Regions _regions = null;
        /// <summary>
        /// Created with the study; the Regions setter and IsRemote keep it wired to this study.
        /// </summary>
        private PanoramicManager _panManager = new PanoramicManager();
        /// <summary>
        /// Written by the background worker in remote mode; read by OpenStudy.
        /// </summary>
        private OpenStudyResult _openResult;

        public event BaseDelegate BeforeStudyOpen;
        public event FrameLoadedDelegate FrameLoaded;
        public event BaseDelegate LoadingStopped;
        public event SelectionDelegate OneSelectionChanged;
        public event BaseDelegate SelectionChanged;
        public event RefBoolDelegate IsOpeningCanceled;
        public event ParseHeaderDelegate ParseHeader;
        public event RemotePanoramicFrameNeededDelegate RemotePanoramicFrameNeeded;
        public event RemoteCrossSectionFrameNeededDelegate RemoteCrossSectionFrameNeeded;
        public event BaseDelegate AfterStudyOpen;

        public bool IsRemote
        {
            set
            {
                _isRemote = value;
                if (_isRemote)
                {
                    // Only a true assignment subscribes the panoramic handlers. In local mode,
                    // OpenStudyLocal subscribes them instead.
                    _panManager.PanoramicFrameNeeded += new PanoramicManagement.PanoramicFrameDelegate(_panManager_PanoramicFrameNeeded);
                    _panManager.CrossSectionFrameNeeded += new PanoramicManagement.PanoramicFrameCSDelegate(_panManager_CrossSectionFrameNeeded);
                }
            }
            get { return _isRemote; }
        }

        public void SetRemoteStudyParameters(List<Quavinia.Common.CustomData.NameValue> studyParameters)
        {
            // Does nothing unless remote mode is on, the list is non-null and it holds a
            // "studytype" entry, with the name matched case-insensitively.
            if (!_isRemote) return;

            if (studyParameters == null) return;

            NameValue nv = studyParameters.Find(ns => (ns.Name.ToLower() == "studytype"));
            if (nv != null)
            {
                // The manager type is chosen from the study type before any parameter is applied,
                // because SetParameter forwards to _manager. An existing manager is kept.
                StudyType st = (StudyType)nv.Value;
                if (StudyManager.IsReconstructed(st))
                {
                    if (_manager == null) _manager = new QuaviniaStudyManager();
                }
                else
                {
                    if (_manager == null) _manager = new QuaviniaStudyManagerRaw();
                }

                foreach (NameValue nvp in studyParameters)
                {
                    SetParameter(StudyManager.StudyParameterFromString(nvp.Name), nvp.Value);
                }

                // The study type and dimensions are read back through the manager after all pairs
                // are applied. Reconstructed studies use cube sizes and voxel sizes; projection
                // studies use frame sizes and pixel sizes.
                _studyType = (StudyType)GetParameter(StudyParameter.StudyType);
                if (StudyManager.IsReconstructed(_studyType))
                {
                    _numFrames = (int)GetParameter(StudyParameter.CubeSizeZ);
                    if (_manager == null) _manager = new QuaviniaStudyManager();
                    // Reconstructed studies take pixel size from the QuaviniaImageSizeXInCM/YInCM
                    // values, which must already be floats for the direct cast.
                    _pixelSize = new SizeF((float)GetParameter(StudyParameter.VoxelSizeX), (float)GetParameter(StudyParameter.VoxelSizeY));
                    _width = (int)GetParameter(StudyParameter.CubeSizeX);
                    _height = (int)GetParameter(StudyParameter.CubeSizeY);
                }
                else
                {
                    _numFrames = (int)GetParameter(StudyParameter.NumberOfFrames);
                    if (_manager == null) _manager = new QuaviniaStudyManagerRaw();
                    _pixelSize = new SizeF((float)Convert.ToDouble(GetParameter(StudyParameter.PixelSizeX)), (float)Convert.ToDouble(GetParameter(StudyParameter.PixelSizeY)));
                    _width = (int)GetParameter(StudyParameter.FrameSizeX);
                    _height = (int)GetParameter(StudyParameter.FrameSizeY);
                }
                // The manager's loading events are wired and BeforeStudyOpen is raised, but no
                // study is opened here.
                _manager.FrameLoaded += new FrameLoadedDelegate(_manager_FrameLoaded);
                _manager.LoadingStopped += new LoadingStoppedDelegate(_manager_LoadingStopped);
                _manager.IsCanceled += new IsCanceledDelegate(_manager_IsCanceled);

                if (BeforeStudyOpen != null)
                    BeforeStudyOpen();
            }

        }


        public Selection Selection
        {
            set
            {
                if (_selection != null)
                {
                    // The old selection is unsubscribed before replacement, so it stops raising
                    // this study's events. Null is accepted and leaves no subscription.
                    _selection.SelectionChanged -= new SelectionDelegate(_selection_SelectionChanged);
                    _selection.Changed -= new BaseDelegate(_selection_Changed);
                }
                _selection = value;

                if (_selection != null)
                {
                    _selection.SelectionChanged += new SelectionDelegate(_selection_SelectionChanged);
                    _selection.Changed += new BaseDelegate(_selection_Changed);
                }
            }
            get { return _selection; }
        }

        /// <summary>
        /// One flag per frame, where 1 marks a bad frame.
        /// </summary>
        byte[] _badFrames;
        /// <summary>
        /// Snapshot of the flags taken when the study opened, compared on close to detect edits.
        /// </summary>
        byte[] _previousBadFrames;
        BackgroundWorker _backgroundWorker;
        string _fileName;

        public bool IsBadFrame(int frameNumber)
        {

            // frameNumber is 1-based, so frame 1 reads index 0. Numbers past the array, or missing
            // flag data, count as not bad.
            if (_badFrames != null && _badFrames.Length > frameNumber - 1)
            {
                return (_badFrames[frameNumber - 1] == (byte)1);
            }
            return false;
        }

        public bool IsReconstructed { get { return StudyManager.IsReconstructed(_studyType);} }

        public bool IsProjection { get { return !IsReconstructed; } }

        public StudyManager Manager { get { return _manager; } }

        public Study()
        {
            // Assigning through the properties, not the fields, subscribes to the selection and
            // passes the regions to the panoramic manager.
            Selection = new Selection();
            Regions = new Regions.Regions();
        }

        private void _selection_Changed()
        {
            if (SelectionChanged != null)
                SelectionChanged();
        }

        private void _selection_SelectionChanged(int index, FrameDescriptor desc, bool selected)
        {
            if (OneSelectionChanged != null)
                OneSelectionChanged(index, desc, selected);
        }

        public Regions.Regions Regions
        {
            set
            {
                _regions = value;
                // Keeps the panoramic manager working on the same region collection as the study.
                _panManager.Regions = value;
            }
            get
            {
                return _regions;
            }
        }

        public int NumFrames
        {
            get
            {
                return _numFrames;
            }
            set
            {
                _numFrames = value;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public SizeF PixelSize
        {
            get
            {
                return _pixelSize;
            }
            set
            {
                _pixelSize = value;
            }
        }

        public StudyType StudyType
        {
            get
            {
                return _studyType;
            }
            set
            {
                _studyType = value;
            }
        }

        public Array Cube
        {
            get
            {
                // Needs an opened manager.
                return _manager.Cube;
            }
        }

        public OpenStudyResult OpenStudy(string fileName)
        {
            
            if (!_isRemote)
            {
                return OpenStudyLocal(fileName);
            }
            else
            {
                _fileName = fileName;
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.WorkerReportsProgress = true;
                _backgroundWorker.WorkerSupportsCancellation = true;
                _backgroundWorker.DoWork += new DoWorkEventHandler(_backGroundWorker_DoWork);
                _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backGroundWorker_RunWorkerCompleted);
                _backgroundWorker.RunWorkerAsync();
                // In remote mode this returns the current value of _openResult right away. The
                // worker later overwrites it with the result of OpenStudyRemote.
                return _openResult;
            }
        }

        private void _backGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On a worker exception the result is set to Failed, and AfterStudyOpen is not raised.
            if (e.Error != null)
            {
                _openResult = OpenStudyResult.Failed;
                return;
            }
            if (AfterStudyOpen != null)
                AfterStudyOpen();
        }

        private void _backGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _openResult = OpenStudyRemote(_fileName);
            
        }

        private OpenStudyResult OpenStudyLocal(string fileName)
        {
            OpenStudyResult result = OpenStudyResult.Failed;

            // A missing file is reported before any manager is created.
            if (!File.Exists(fileName))
            {
                result = OpenStudyResult.FileNotExists;
                return result;
            }

            // The header-parse callback is passed in so ParseHeader progress is forwarded while
            // the manager reads the file.
            _manager = StudyManager.GetStudyManager(fileName, _manager_ParseHeader);
            
            if (_manager == null)
            {
                result = OpenStudyResult.InvalidStudyFile;
                return result;
            }
            _manager.FrameLoaded += new FrameLoadedDelegate(_manager_FrameLoaded);
            _manager.LoadingStopped += new LoadingStoppedDelegate(_manager_LoadingStopped);
            _manager.IsCanceled += new IsCanceledDelegate(_manager_IsCanceled);
            _panManager.PanoramicFrameNeeded += new PanoramicManagement.PanoramicFrameDelegate(_panManager_PanoramicFrameNeeded);
            _panManager.CrossSectionFrameNeeded += new PanoramicManagement.PanoramicFrameCSDelegate(_panManager_CrossSectionFrameNeeded);

            // BeforeStudyOpen is raised after the events are wired and before loading, so
            // listeners see FrameLoaded progress.
            if (BeforeStudyOpen != null)
                BeforeStudyOpen();
            
            result = _manager.OpenStudy();

            // Dimensions, pixel size and bad-frame flags are copied from the manager only on
            // success. Cloning the flags gives BadFramesChanged a fixed reference.
            if (result == OpenStudyResult.Success)
            {
                _studyType = _manager.StudyType;
                _width = _manager.ImageSizeX;
                _height = _manager.ImageSizeY;
                _numFrames = _manager.NumberOfImages;
                _pixelSize = new SizeF(Convert.ToSingle(_manager.ImagePixelSizeX), Convert.ToSingle(_manager.ImagePixelSizeY));
            
                _badFrames = (byte[])_manager.GetParameter(StudyParameter.BadFrames);
                if (_badFrames != null) _previousBadFrames = (byte[])_badFrames.Clone();
            }

            return result;

        }

        private OpenStudyResult OpenStudyRemote(string fileName)
        {
            OpenStudyResult result = OpenStudyResult.Failed;

            if (!File.Exists(fileName))
            {
                result = OpenStudyResult.FileNotExists;
                return result;
            }

            // The manager is held locally and only stored in _manager after OpenStudy returns,
            // whatever its result. Dimensions are not copied here; SetRemoteStudyParameters
            // supplies them.
            StudyManager sm = StudyManager.GetStudyManager(fileName, _manager_ParseHeader);

            if (sm == null)
            {
                result = OpenStudyResult.InvalidStudyFile;
                return result;
            }
            sm.FrameLoaded += new FrameLoadedDelegate(_manager_FrameLoaded);
            sm.LoadingStopped += new LoadingStoppedDelegate(_manager_LoadingStopped);
            sm.IsCanceled += new IsCanceledDelegate(_manager_IsCanceled);

            if (BeforeStudyOpen != null)
                BeforeStudyOpen();

            result = sm.OpenStudy();
            _manager = sm;
            
            return result;
        }

        private void _panManager_CrossSectionFrameNeeded(out ushort[,] frameData, float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, int axFrameNumber, int height, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out LoadFrameStatus loadResult)
        {
            // Defaults to no frame and InvalidStudy. In the remote path loadResult keeps that
            // default, and frameData stays null if no handler is attached.
            frameData = null;
            loadResult = LoadFrameStatus.InvalidStudy;
            if (!_isRemote)
            {
                frameData = PanoramicFrame(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, axFrameNumber, height, rotationMatrix, isOriginalRotMatrix, mip, out loadResult);

            }
            else
            {
                if (RemoteCrossSectionFrameNeeded != null)
                {
                    RemoteCrossSectionFrameNeeded(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, axFrameNumber, height, rotationMatrix, isOriginalRotMatrix, mip, out frameData);
                }
            }
        }

        private void _panManager_PanoramicFrameNeeded(out ushort[,] frameData, float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out LoadFrameStatus loadResult)
        {
            frameData = null;
            loadResult = LoadFrameStatus.InvalidStudy;
            // Same routing as the cross-section handler: the local manager builds the frame, while
            // remote mode delegates to RemotePanoramicFrameNeeded.
            if (!_isRemote)
            {
                frameData = PanoramicFrame(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, rotationMatrix, isOriginalRotMatrix, mip, out loadResult);
          
            }
            else
            {
                if (RemotePanoramicFrameNeeded != null)
                {
                    RemotePanoramicFrameNeeded(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, rotationMatrix, isOriginalRotMatrix, mip, out frameData);
                }
            }
        }

        /// <summary>
        /// Invalidates panoramic data and updates the regions after the cube orientation changes.
        /// </summary>
        public void HandleCubeRotation()
        {
            _panManager.HandlePanoramicRegionChanged();
            _regions.HandleStudyRotation();
        }

        public ushort[,] GetPanoramicFrame(PanoramicDisplayData panDescriptor)
        {
            PanoramicDisplayData pdd = _panManager.GetPanoramicDisplay(panDescriptor);

            if (pdd != null)
            {
                if (pdd.PanoramicData != null)
                {
                    // Returns a new array with the same dimensions, so callers can change it
                    // without touching the panoramic manager's data.
                    ushort[,] frame = new ushort[pdd.PanoramicData.GetUpperBound(0) + 1, pdd.PanoramicData.GetUpperBound(1) + 1];
                    Array.Copy(pdd.PanoramicData, frame, pdd.PanoramicData.Length);
                    return frame;
                }
                else
                    return null;
            }
            else
                return null;        
        }

        public ushort[,] GetCrossSectionFrame(PanoramicDisplayData panDescriptor)
        {
            PanoramicDisplayData csdd = _panManager.GetPanoramicDisplay(panDescriptor);

            if (csdd != null)
            {
                if (csdd.PanoramicData != null)
                {
                    // Same copying as GetPanoramicFrame, for cross-section descriptors.
                    ushort[,] frame = new ushort[csdd.PanoramicData.GetUpperBound(0) + 1, csdd.PanoramicData.GetUpperBound(1) + 1];
                    Array.Copy(csdd.PanoramicData, frame, csdd.PanoramicData.Length);
                    return frame;
                }
                else
                    return null;
            }
            else
                return null;
        }

        private void _manager_ParseHeader(ushort groupID, string groupName, int groupNumber, int totalGroups)
        {
            if (ParseHeader != null)
                ParseHeader(groupID, groupName, groupNumber, totalGroups);
        }

        private void _manager_IsCanceled(ref bool isCanceled)
        {
            if (IsOpeningCanceled != null)
                IsOpeningCanceled(ref isCanceled);
        }

        private void _manager_LoadingStopped()
        {
            if (LoadingStopped != null)
                LoadingStopped();
        }

        private void _manager_FrameLoaded(int frameNumber, int totalFrames, ref bool cancel) 
        {
            // Loading progress is forwarded only in local mode.
            if (FrameLoaded != null && !_isRemote)
                FrameLoaded(frameNumber, totalFrames, ref cancel);
        }

        public ushort[,] Frame(int frameNumber, SliceType view, double[] rotationMatrix, bool mip)
        {
            ushort[,] retVal = null;

            if (_manager != null)
            {
                // PixelSize.Width fills the position that the thickness overload uses for slice
                // thickness.
                retVal = _manager.Frame(frameNumber, view, PixelSize.Width, rotationMatrix, mip);
            }

            return retVal;
        }

        public ushort[,] Frame(int frameNumber, SliceType view, bool mip)
        {
            ushort[,] retVal = null;
            if (_manager != null)
            {
                // Null rotation matrix; otherwise the same as the overload above.
                retVal = _manager.Frame(frameNumber, view, PixelSize.Width, null, mip);
            }
            return retVal;
        }

        public ushort[,] Frame(int frameNumber, SliceType view, float thickness, double[] rotation, bool mip)
        {
            ushort[,] retVal = null;
            if (_manager != null)
            {
                retVal = _manager.Frame(frameNumber, view, thickness, rotation, mip);
            }
            return retVal;
        }

        /// <summary>
        /// Unlike GetPanoramicFrame, this returns the pan manager's array itself, not a copy. A
        /// null descriptor returns null.
        /// </summary>
        public ushort[,] PanoramicFrame(PanoramicDisplayData panDesc)
        {
            if (panDesc == null)
                return null;
            if (_panManager == null)
                return null;
            panDesc = _panManager.GetPanoramicDisplay(panDesc);
            return panDesc.PanoramicData;        
        }

        public void HandlePanoramicRegionChanged(string regionID)
        {
            _panManager.HandlePanoramicRegionChanged(regionID);
        }

        public ushort[,] PanoramicFrame(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out LoadFrameStatus loadResult)
        {
            loadResult = LoadFrameStatus.InvalidStudy;
            ushort[,] frame = _manager.PanoramicFrame(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, rotationMatrix, isOriginalRotMatrix, mip, out loadResult);
            return frame;
        }

        public ushort[,] PanoramicFrame(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, int axFrameNumber, int height, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out LoadFrameStatus loadResult)
        {
            loadResult = LoadFrameStatus.InvalidStudy;
            float voxelSize = Convert.ToSingle(_manager.GetParameter(StudyParameter.VoxelSizeX));
            int imageSizeZ = (int)_manager.GetParameter(StudyParameter.CubeSizeZ);
            
            // Converts the physical height into a number of axial slices, rounded to the nearest.
            // For example, height 20 with voxel size 0.4 gives 50.
            int nHeight = (int)((float)height / voxelSize + 0.5);
            
            // Centres the slab on axFrameNumber. topFrame is the number of slices left above the
            // slab.
            int nHeightOver2 = nHeight / 2;
            int bottomFrame = axFrameNumber - nHeightOver2;
            int topFrame = imageSizeZ - axFrameNumber - (nHeight - nHeightOver2);

            // The slab is shifted inward when it overruns an end. With 200 slices and a height of
            // 50, frame 10 gives bottom -15, so bottom becomes 0; frame 190 gives top -15, so
            // bottom becomes 150.
            if (bottomFrame < 0)
            {
                bottomFrame = 0;
                topFrame = imageSizeZ - nHeight;
            }
            else if (topFrame < 0)
            {
                topFrame = 0;
                bottomFrame = imageSizeZ - nHeight;
            }

            // A slab taller than the cube is cut to the whole cube, starting at slice 0.
            if (nHeight > imageSizeZ)
            {
                nHeight = imageSizeZ;
                bottomFrame = 0;
                topFrame = 0;
            }
            // Only bottomFrame and nHeight reach the manager; topFrame serves only to detect an
            // overrun at the top.
            ushort[,] frame = _manager.PanoramicFrame(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, bottomFrame, nHeight, rotationMatrix, isOriginalRotMatrix, mip, out loadResult);
            return frame;
        }

        public bool IsSelected(FrameDescriptor desc)
        {
            // Requires a non-null Selection.
            return _selection.IsSelected(desc);
        }

        public void SwitchSelection(FrameDescriptor desc)
        {
            _selection.SwitchSelection(desc);
        }

        public void SetBadFrame(FrameDescriptor desc)
        {
            // Toggles the flag between 0 and 1 for the 1-based frame number. The flag must already
            // be 0 or 1 for the toggle to stay in that range. With no bad-frame data nothing is marked.
            if (_badFrames == null)
                return;
            _badFrames[desc.FrameNumber - 1] = (byte)(1 - _badFrames[desc.FrameNumber - 1]);
        }

        public virtual void CloseStudy()
        {

            // Without an opened manager, closing does nothing.
            if (_manager == null) return;
            // The user is asked only when flags differ from the snapshot taken at open. Answering
            // Yes writes the flags into the header; either way the manager is then closed.
            if (BadFramesChanged())
            {
                string addit = LanguageManager.GetString("WantToSaveMarkedBadFrames");
                string title = LanguageManager.GetString("SavingConfirmation");
                if (MsgBox.Show(addit, title, Quavinia.Common.Declarations.QuaviniaEnums.CustomButtons.YesNo,
                   Quavinia.Common.Declarations.QuaviniaEnums.CustomIcon.Question) == DialogResult.Yes)
                {
                    _manager.SetParameter(StudyParameter.BadFrames, _badFrames);
                    _manager.OverwriteHeader();
                }
            }
                      

            _manager.CloseStudy();
        }

        private bool BadFramesChanged()
        {
            bool changed = false;
            // Missing flag data on either side counts as unchanged. Only the first _numFrames
            // entries are compared, and the first difference stops the scan.
            if (_badFrames == null || _previousBadFrames == null)
                return false;
            for (int i = 0; i < _numFrames; i++)
            {
                if (_badFrames[i] != _previousBadFrames[i])
                {
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        public object GetParameter(StudyParameter param)
        {
            // Both accessors forward to the manager and need one to exist.
            return _manager.GetParameter(param);
        }

        public void SetParameter(StudyParameter param, object value)
        {
            _manager.SetParameter(param, value);
        }

        public double ImagePixelSizeX
        {
            get
            {
                // Read live from the manager, whereas PixelSize is a value copied at open or set
                // by callers.
                return _manager.ImagePixelSizeX;
            }
        }

        public double ImagePixelSizeY
        {
            get
            {
                return _manager.ImagePixelSizeY;
            }
        }
    }
}
