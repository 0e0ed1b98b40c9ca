/*
 * Keeps a window/level pair in step across two text boxes and a palette slider, and passes changes
 * on as its own events. Values arrive three ways: the host calls SetWindowLevel, which stores them
 * and pushes them to the boxes and slider; slider drags copy the slider's values into the fields
 * and boxes before forwarding WLChanging or WLChanged; Return in either box validates both boxes,
 * stores them and pushes them to the slider. The fields _window and _level are the state every
 * path updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Quavinia.Common.Logic;
using Quavinia.Common.Controls.Forms;
using Quavinia.Common.Declarations;
using System.Resources;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.UI.Panels.WLControls
{
    public partial class WLEditBase : UserControl
    {
        #region Events

        public event BaseDelegate DefaultClicked;

        public event BaseDelegate WLChanged;

        public event BaseDelegate WLChanging;

        #endregion

        #region Class Level Declarations

        private int _window = 0;

        private int _level = 0;

        #endregion

        #region Constructors

        public WLEditBase()
        {
            InitializeComponent();

            // Replaces the designer's 0–100 range; hosts can change it later through SetMinMaxWL.
            ctlEditPal.MinValue = -1000;
            ctlEditPal.MaxValue = 5000;

            this.txtWindow.KeyDown += new KeyEventHandler(txtWindow_KeyDown);
            this.txtLevel.KeyDown += new KeyEventHandler(txtLevel_KeyDown);

            ctlEditPal.WLChanging += new BaseDelegate(ctlEditPal_WLChanging);
            ctlEditPal.WLChanged += new BaseDelegate(ctlEditPal_WLChanged);
            this.btnDefault.Click += new EventHandler(btnDefault_Click);
        }

        void btnDefault_Click(object sender, EventArgs e)
        {
            if (DefaultClicked != null) DefaultClicked();
        }

        /// <summary>
        /// The fields are updated before WLChanged is raised, so handlers reading Window and Level
        /// see the slider's final pair.
        /// </summary>
        void ctlEditPal_WLChanged()
        {
            txtWindow.Text = Convert.ToString(ctlEditPal.Window);
            txtLevel.Text = Convert.ToString(ctlEditPal.Level);
            _window = ctlEditPal.Window;
            _level = ctlEditPal.Level;
            if (WLChanged != null) WLChanged();
        }

        /// <summary>
        /// Raised repeatedly during a drag; Refresh forces an immediate repaint so the boxes follow
        /// the slider without waiting for normal painting.
        /// </summary>
        void ctlEditPal_WLChanging()
        {
            _window = ctlEditPal.Window;
            _level = ctlEditPal.Level;
            txtWindow.Text = Convert.ToString(ctlEditPal.Window);
            txtLevel.Text = Convert.ToString(ctlEditPal.Level);
            txtWindow.Refresh();
            txtLevel.Refresh();
            if (WLChanging != null) WLChanging();
        }

        #endregion

        #region FormControl Events

        private void txtWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SetValues();
                // WLChanged is raised even when validation failed and SetValues returned early, so
                // handlers then see the previous pair.
                if (WLChanged != null) WLChanged();
            }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            // Shows whatever pair was set before load, then replaces the designer captions with
            // translated text.
            RefreshControls();

            this.btnDefault.Text = LanguageManager.GetString("Default");

            lblWindow.Text = LanguageManager.GetString("Window");
            lblLevel.Text = LanguageManager.GetString("Level");

            base.OnLoad(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps equal margins on both sides: with width 242 and left 3 the panel becomes 236
            // wide, and the slider at left 2 inside it becomes 236 - 4 = 232.
            this.pnlBack.Size = new Size(this.Width-pnlBack.Left*2, pnlBack.Height);
            this.ctlEditPal.Size = new Size(pnlBack.Width-ctlEditPal.Left*2, ctlEditPal.Height);
        }

        private void txtLevel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SetValues();
                if (WLChanged != null) WLChanged();
            }
        }

        /// <summary>
        /// Checks window before level and stops at the first box whose text Convert.ToInt32 rejects
        /// (empty, non-numeric or beyond Int32 range); that box gets focus and a warning is shown.
        /// </summary>
        private bool ValidateData()
        {
            int iTemp;
            string msg, title;

            try
            {
                iTemp = Convert.ToInt32(txtWindow.Text);
            }
            catch (Exception)
            {
                txtWindow.Focus();
                msg = LanguageManager.GetString("InvalidData");
                title = LanguageManager.GetString("Error");
                MsgBox.Show(msg + "!", title, QuaviniaEnums.CustomButtons.OK, QuaviniaEnums.CustomIcon.Warning);
                return false;
            }
            try
            {
                iTemp = Convert.ToInt32(txtLevel.Text);
            }
            catch (Exception)
            {
                txtLevel.Focus();
                msg = LanguageManager.GetString("InvalidData");
                title = LanguageManager.GetString("Error");
                MsgBox.Show(msg + "!", title, QuaviniaEnums.CustomButtons.OK, QuaviniaEnums.CustomIcon.Warning);
                return false;
            }
            return true;
        }

        private void SetValues()
        {
            if (!ValidateData()) return;
            // ValidateData has just accepted both texts, so these conversions do not throw.
            _window = Convert.ToInt32(txtWindow.Text);
            _level = Convert.ToInt32(txtLevel.Text);
            ctlEditPal.SetWindowLevel(_window, _level);
        }

        #region Public Properties

        /// <summary>
        /// The setter only stores the value; boxes and slider change only when RefreshControls
        /// runs, through SetWindowLevel or OnLoad.
        /// </summary>
        public int Window
        {
            get { return _window; }
            set { _window = value;    }
        }

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        #endregion

        #region User Interface Functions

        private void RefreshControls()
        {
            this.txtWindow.Text = Convert.ToString(_window);
            this.txtLevel.Text = Convert.ToString(_level);
            ctlEditPal.SetWindowLevel(_window, _level);
        }

        #endregion

        #region Public Functions

        public void SetWindowLevel(int window, int level)
        {
            _window = window;
            _level = level;
            RefreshControls();
        }

        public void SetMinMaxWL(int minVal, int maxVal)
        {
            this.ctlEditPal.MinValue = minVal;
            this.ctlEditPal.MaxValue = maxVal;
            // Redraws the slider for the new range; the stored window and level are left as they
            // were.
            this.ctlEditPal.RefreshDisplay();
        }

        internal void SetColors(List<Color> colors)
        {
            ctlEditPal.SetPalette(colors);
        }
        #endregion
    }
}
