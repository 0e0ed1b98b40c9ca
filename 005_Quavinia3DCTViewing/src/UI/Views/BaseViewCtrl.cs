/*
 * Holds a pending window and level pair for a view control: StartWindowLevelChanging stores the
 * pair, notifies subscribers, then marks an adjustment in progress until FinishWindowLevelChanging
 * clears that mark.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Quavinia;
using Quavinia.Common;
using Quavinia.Common.Declarations;
using Quavinia.Common.DICOMLib;
using Quavinia.Common.Controls;
using Quavinia.Common.Logic;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public class BaseViewCtrl : UserControl
    {
        public event Int2Delegate WindowLevelChanging;

        private int tempWindow;
        private int tempLevel;
        private bool wlChangingInProgress;

        private IContainer components = null;

        public BaseViewCtrl()
        {
            InitializeComponent();
            // The flag is set through the virtual property, so a derived override also runs here,
            // before the derived constructor body.
            WLChangingInProgress = false;
        }

        public virtual int TempWindow { get => tempWindow; set => tempWindow = value; }
        public virtual int TempLevel { get => tempLevel; set => tempLevel = value; }
        public virtual bool WLChangingInProgress { get => wlChangingInProgress; set => wlChangingInProgress = value; }

        public void StartWindowLevelChanging(int win, int lev)
        {
            TempWindow = win;
            TempLevel = lev;
            // With no subscribers the event is skipped; handlers run before the flag below is set,
            // so they still see its previous value.
            if (WindowLevelChanging != null)
                WindowLevelChanging(win, lev);
            WLChangingInProgress = true;
        }

        public void FinishWindowLevelChanging()
        {
            // Only the flag is reset; TempWindow and TempLevel keep the last stored pair.
            WLChangingInProgress = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
