/*
 * The viewer's main form: the tool bar (left), the view bar (top), the window/level editor
 * (right) and the study view (the rest), joined as their events imply: the tool bar's tool is the
 * study view's current tool, the view bar's view its current view, and window/level goes both
 * ways. OpenStudy opens a study file through StudyView's own sequence (OpenStudy, StudyCreated,
 * Initialized) and offers the views and tools that study has (the 3-D view when Display3D is on).
 * The first time the study view shows the 3-D view, it is given its presets and starts displaying
 * the volume. Closing the form closes the study (which asks to keep the bad frames marked).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia._3DCT.Viewing.UI.Views;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Model;
using ToolBar = Quavinia._3DCT.Viewing.UI.Panels.ToolBar;

namespace Quavinia.MelsaTia.StudyViewer.Start
{
    public partial class ViewerForm : Form
    {
        private readonly ToolBar toolBar = new ToolBar();
        private readonly ViewBar viewBar = new ViewBar();
        private readonly WLEdit wlEdit = new WLEdit();
        private readonly StudyView studyView = new StudyView();
        private bool displaying3D;

        /// <summary>The 3-D view's presets, in the form StudyView.Palettes3DString parses.</summary>
        private const string Presets3D = "<Presets><Preset Name='Bone' Caption='Bone' Window='2000' Level='600'/>"
            + "<Preset Name='Skin' Caption='Skin' Window='600' Level='-300'/></Presets>";

        public ViewerForm()
        {
            Text = "Study viewer";
            Width = 1280;
            Height = 900;
            studyView.Dock = DockStyle.Fill;
            toolBar.Dock = DockStyle.Left;
            toolBar.Width = 130;
            viewBar.Dock = DockStyle.Top;
            viewBar.Height = 70;
            wlEdit.Dock = DockStyle.Right;
            Controls.Add(studyView);
            Controls.Add(wlEdit);
            Controls.Add(toolBar);
            Controls.Add(viewBar);

            toolBar.ToolChanged += delegate(Tool tool) { studyView.CurrentTool = tool; };
            studyView.CurrentToolChanged += delegate { toolBar.CurrentTool = studyView.CurrentTool; };
            viewBar.ViewChanged += delegate(ViewType view) { studyView.CurrentView = view; };
            studyView.ViewChanged += delegate
            {
                viewBar.CurrentView = studyView.CurrentView;
                if (studyView.CurrentView != ViewType._3D || displaying3D) return;
                studyView.Palettes3DString = Presets3D;
                displaying3D = studyView.BeginDisplay3D();
            };
            studyView.Canceled3D += delegate { displaying3D = false; };
            FormClosing += delegate { studyView.CloseStudy(); };

            wlEdit.WL2DChanged += delegate { studyView.SetWindowLevel(wlEdit.Window2D, wlEdit.Level2D); };
            wlEdit.Default2DClicked += delegate { studyView.SetDefault2DWindowLevel(); };
            studyView.WindowLevelChanged += delegate { wlEdit.Set2DWindowLevel(studyView.Window, studyView.Level); };
            studyView.WindowLevelChanging += delegate(int window, int level) { wlEdit.Set2DWindowLevel(window, level); };
            wlEdit.WL3DChanged += delegate { studyView.Set3DWindowLevel(wlEdit.Window3D, wlEdit.Level3D); };
            wlEdit.Default3DClicked += delegate { studyView.SetDefault3DWindowLevel(); };
            studyView.WindowLevel3DChanged += delegate(int window, int level) { wlEdit.Set3DWindowLevel(window, level); };
        }

        public StudyView StudyView
        {
            get { return studyView; }
        }

        public OpenStudyResult OpenStudy(string fileName)
        {
            Logger.Log.Info("Opening study " + fileName);
            OpenStudyResult result = studyView.OpenStudy(fileName);
            if (result != OpenStudyResult.Success)
            {
                Logger.Log.Error("Study " + fileName + " not opened: " + result);
                return result;
            }
            ShowStudy(fileName);
            Logger.Log.Info("Study " + fileName + " opened");
            return result;
        }

        /// <summary>The study just opened in the view: its views, the tools and its window/level.</summary>
        private void ShowStudy(string name)
        {
            studyView.StudyCreated();
            studyView.Initialized();

            bool reconstructed = studyView.Study.IsReconstructed;
            List<ViewType> views = reconstructed
                ? new List<ViewType> { ViewType.MPR, ViewType.Axial, ViewType.Coronal, ViewType.Sagittal, ViewType.Selected }
                : new List<ViewType> { ViewType.Frame, ViewType.RawFrame, ViewType.Selected };
            if (reconstructed && studyView.Display3D) views.Add(ViewType._3D);
            viewBar.AddViews(views);
            viewBar.SetButtonsPosition();
            viewBar.CurrentView = studyView.CurrentView;
            toolBar.AddTools(new List<Tool> { Tool.Pan, Tool.WindowLevel, Tool.Distance, Tool.Angle, Tool.Rectangle,
                Tool.Elipse, Tool.HUProfile, Tool.Text, Tool.Label, Tool.Panoramic, Tool.Oblique, Tool.TMJ, Tool.Nerve });
            toolBar.SetButtonsPosition();
            toolBar.CurrentTool = studyView.CurrentTool;
            wlEdit.Set2DWindowLevel(studyView.Window, studyView.Level);
            Text = "Study viewer - " + name;
        }
    }
}
