using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Quavinia.Common.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    public partial class WLEdit : UserControl
    {
        #region Events

        /// <summary>
        /// Notifies change in the 2D Window level.
        /// </summary>
        public event BaseDelegate WL2DChanged;

        /// <summary>
        /// Notifies change in the 2D Window level.
        /// </summary>
        public event BaseDelegate WL2DChanging;

        /// <summary>
        /// Notifies change in the 3D Window level.
        /// </summary>
        public event BaseDelegate WL3DChanged;

        /// <summary>
        /// Notifies change in the 3D Window level.
        /// </summary>
        public event BaseDelegate WL3DChanging;

        #endregion

        #region Constructor

        /// <summary>
        /// Composite panel hosting two WLEditBase editors, one per section; it relays their events
        /// outward and sizes and places their panels.
        /// </summary>
        public WLEdit()
        {
            InitializeComponent();
            ctlEditWL2D.WLChanged += new BaseDelegate(ctlEditWL2D_WLChanged);
            ctlEditWL2D.WLChanging += new BaseDelegate(ctlEditWL2D_WLChanging);
            ctlEditWL2D.DefaultClicked += new BaseDelegate(ctlEditWL2D_DefaultClicked);

            // The 3D editor gets a fixed pickup range here, while the 2D range is left to callers
            // through SetMinMax2DWL.
            ctlEditWL3D.SetMinMaxWL(-1000, 7192);
            ctlEditWL3D.WLChanged += new BaseDelegate(ctlEditWL3D_WLChanged);
            ctlEditWL3D.WLChanging += new BaseDelegate(ctlEditWL3D_WLChanging);
            ctlEditWL3D.DefaultClicked += new BaseDelegate(ctlEditWL3D_DefaultClicked);
        }

        #endregion
        /// <summary>
        /// Notifies about the click on the Default button in the 2D zone.
        /// </summary>
        public event BaseDelegate Default2DClicked;
        /// <summary>
        /// Notifies about the click on the Default button in the 3D zone.
        /// </summary>
        public event BaseDelegate Default3DClicked;

        /// <summary>
        /// Each relay raises its event only when it has subscribers, since raising an event with no
        /// handlers would throw.
        /// </summary>
        private void ctlEditWL2D_DefaultClicked()
        {
            if (Default2DClicked != null)
                Default2DClicked();
        }

        private void ctlEditWL3D_DefaultClicked()
        {
            if (Default3DClicked != null)
                Default3DClicked();
        }

        private void ctlEditWL3D_WLChanging()
        {
            if (WL3DChanging != null)
                WL3DChanging();
        }

        private void ctlEditWL3D_WLChanged()
        {
            if (WL3DChanged != null)
                WL3DChanged();
        }

        private void ctlEditWL2D_WLChanging()
        {
            if (WL2DChanging != null)
                WL2DChanging();
        }

        #region Public Properties

        /// <summary>
        /// Get 2D Window.
        /// </summary>
        public int Window2D
        {
            // Window and level are read live from the editors each time, so the panel keeps no
            // copy of the values.
            get { return ctlEditWL2D.Window; }
        }

        /// <summary>
        /// Get 2D Level.
        /// </summary>
        public int Level2D
        {
            get { return ctlEditWL2D.Level; }
        }

        /// <summary>
        /// Get 3D Window.
        /// </summary>
        public int Window3D
        {
            get { return ctlEditWL3D.Window; }
        }

        /// <summary>
        /// Get 3D Level.
        /// </summary>
        public int Level3D
        {
            get { return ctlEditWL3D.Level; }
        }

        #endregion

        #region Event Handler

        private void ctlEditWL2D_WLChanged()
        {
            if (WL2DChanged != null)
                WL2DChanged();
        }
        #endregion

        #region Life cycle methods

        protected override void OnLoad(EventArgs e)
        {
            // Colour and captions are applied at load rather than in the designer, so the captions
            // come from LanguageManager instead of the literal "2D" and "3D" texts.
            pnl2D.ForeColor = System.Drawing.Color.FromArgb(120, 126, 131);
            pnl3D.ForeColor = System.Drawing.Color.FromArgb(120, 126, 131);
            pnl2D.Text = Quavinia.Common.Resources.LanguageManager.GetString("2D");
            pnl3D.Text = Quavinia.Common.Resources.LanguageManager.GetString("3D");
            // The base call comes last so Load subscribers see the final captions and colours.
            base.OnLoad(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Each panel keeps equal margins on both sides: at Width 304 with Left 3 the panel
            // becomes 298 wide, and its editor at Left 11 becomes 276.
            pnl2D.Size = new System.Drawing.Size(this.Width - pnl2D.Left * 2, pnl2D.Height);
            pnl3D.Size = new System.Drawing.Size(this.Width - pnl3D.Left * 2, pnl3D.Height);
            ctlEditWL2D.Size = new System.Drawing.Size(pnl2D.Width - ctlEditWL2D.Left * 2, ctlEditWL2D.Height);
            // The 3D editor is sized from ctlEditWL2D's left offset and height, so this only
            // matches pnl3D while both editors keep the same designer location and height (11, 37
            // and 75).
            ctlEditWL3D.Size = new System.Drawing.Size(pnl3D.Width - ctlEditWL2D.Left * 2, ctlEditWL2D.Height);
            base.OnResize(e);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the window and level values.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="level">The level.</param>
        public void Set2DWindowLevel(int window, int level)
        {
            ctlEditWL2D.SetWindowLevel(window, level);
        }

        /// <summary>
        /// Sets the window and level values.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="level">The level.</param>
        public void Set3DWindowLevel(int window, int level)
        {
            ctlEditWL3D.SetWindowLevel(window, level);
        }

        /// <summary>
        /// Sets the minimum and maximum values for window level pickup.
        /// </summary>
        /// <param name="minVal">The minimum value.</param>
        /// <param name="maxVal">The maximum value.</param>
        public void SetMinMax2DWL(int minVal, int maxVal)
        {
            ctlEditWL2D.SetMinMaxWL(minVal, maxVal);
        }

        /// <summary>
        /// Sets the display of 2D and 3D.
        /// </summary>
        /// <param name="display2D">if set to <c>true</c> [display2 D].</param>
        /// <param name="display3D">if set to <c>true</c> [display3 D].</param>
        public void SetDisplay(bool display2D, bool display3D)
        {
            // With both sections shown the 3D panel sits at y 130, just below the 120-high 2D
            // panel at y 3; a lone section always moves to the top.
            pnl2D.Visible = display2D;
            pnl3D.Visible = display3D;
            if (display2D)
            {
                pnl2D.Location = new System.Drawing.Point(3, 3);
                if (display3D)
                {
                    pnl3D.Location = new System.Drawing.Point(3, 130);
                }
            }
            else
            {
                // When neither section is shown, no location is changed and both panels stay
                // hidden.
                if (display3D)
                {
                    pnl3D.Location = new System.Drawing.Point(3, 3);
                }
            }
        }

        /// <summary>
        /// Sets the 3D palette's colors list.
        /// </summary>
        /// <param name="colors"></param>
        public void Set3DPalette(List<System.Drawing.Color> colors)
        {
            // The palette is passed only to the 3D editor; the 2D editor keeps whatever colours it
            // has by default.
            ctlEditWL3D.SetColors(colors);
        }
        #endregion
    }
}
