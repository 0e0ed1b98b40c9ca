/*
 * Shows a six-button direction pad for 3D navigation that reports which button was clicked. Two
 * panels fill the control and only one is visible at a time: the bottom panel shows a disabled
 * image until the mouse enters it, which swaps in the top panel holding the buttons, and Disable
 * swaps back. On load, InitButtons first sizes each button by its Tag string, clips it to a
 * polygon and wires its Click, then InitImageLists gives each button three images. A click raises
 * ButtonPressed with that button's Tag, one of "S", "I", "L", "R", "A" or "P".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Resources;
using System.Drawing.Drawing2D;
using Quavinia.Common.Declarations;
using Button = Quavinia.Common.Controls.CustomControls.Button;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    /// <summary>
    /// Represents the 3D View in the 3D navigation button panel.
    /// </summary>
    public partial class Set3DView : UserControl
    {
        #region Attributes

        /// <summary>
        /// Defines an event that is raised when a button is pressed.
        /// </summary>
        public event StringDelegate ButtonPressed;

        /// <summary>
        /// Each list is filled with three images in the order Up, Over, Down, so index 0 is the
        /// resting image assigned here.
        /// </summary>
        private ImageList _lstS = new ImageList();
        private ImageList _lstI = new ImageList();
        private ImageList _lstL = new ImageList();
        private ImageList _lstR = new ImageList();
        private ImageList _lstA = new ImageList();
        private ImageList _lstP = new ImageList();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="Set3DView"/> class.
        /// </summary>
        public Set3DView()
        {
            InitializeComponent();

            // The constructor starts the control in its disabled look; the button panel only
            // appears after the mouse enters the bottom panel.
            pnlTop.Visible = false;
            pnlBottom.Visible = true;
            pnlBottom.MouseEnter += new EventHandler(pnlBottom_MouseEnter);
        }

        /// <summary>
        /// When the mouse enters the bottom panel, it is hidden, and the pointer is showed.
        /// </summary>
        void pnlBottom_MouseEnter(object sender, EventArgs e)
        {
            // Restores the normal pointer when the buttons are revealed.
            this.Cursor = Cursors.Default;

            pnlBottom.Visible = false;
            pnlTop.Visible = true;
        }

        /// <summary>
        /// Disables the component by setting the bottom panel always visible.
        /// </summary>
        public void Disable()
        {
            // Already showing the disabled panel, so there is nothing to swap.
            if (pnlBottom.Visible)
                return;

            pnlBottom.Visible = true;
            pnlTop.Visible = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the list of images used in the buttons.
        /// </summary>
        private void InitImageLists()
        {
            // Only the S Up image is checked; if it is missing, every list is left empty and no
            // button gets an ImageList.
            _lstS.ImageSize = new Size(50, 12);
            if (ResourceManager.GetImage("_3D_S_Up") == null)
                return;

            _lstS.Images.Add(ResourceManager.GetImage("_3D_S_Up"));
            _lstS.Images.Add(ResourceManager.GetImage("_3D_S_Over"));
            _lstS.Images.Add(ResourceManager.GetImage("_3D_S_Down"));

            btnS.ImageList = _lstS;
            btnS.ImageIndex = 0;

            _lstI.ImageSize = new Size(50, 12);
            _lstI.Images.Add(ResourceManager.GetImage("_3D_I_Up"));
            _lstI.Images.Add(ResourceManager.GetImage("_3D_I_Over"));
            _lstI.Images.Add(ResourceManager.GetImage("_3D_I_Down"));

            btnI.ImageList = _lstI;
            btnI.ImageIndex = 0;

            // Left and right buttons are vertical strips, so their images are 12 by 50, matching
            // the sizes set in InitButton.
            _lstL.ImageSize = new Size(12, 50);
            _lstL.Images.Add(ResourceManager.GetImage("_3D_L_Up"));
            _lstL.Images.Add(ResourceManager.GetImage("_3D_L_Over"));
            _lstL.Images.Add(ResourceManager.GetImage("_3D_L_Down"));

            btnL.ImageList = _lstL;
            btnL.ImageIndex = 0;

            _lstR.ImageSize = new Size(12, 50);
            _lstR.Images.Add(ResourceManager.GetImage("_3D_R_Up"));
            _lstR.Images.Add(ResourceManager.GetImage("_3D_R_Over"));
            _lstR.Images.Add(ResourceManager.GetImage("_3D_R_Down"));

            btnR.ImageList = _lstR;
            btnR.ImageIndex = 0;

            _lstA.ImageSize = new Size(25, 25);
            _lstA.Images.Add(ResourceManager.GetImage("_3D_A_Up"));
            _lstA.Images.Add(ResourceManager.GetImage("_3D_A_Over"));
            _lstA.Images.Add(ResourceManager.GetImage("_3D_A_Down"));

            btnA.ImageList = _lstA;
            btnA.ImageIndex = 0;

            _lstP.ImageSize = new Size(25, 25);
            _lstP.Images.Add(ResourceManager.GetImage("_3D_P_Up"));
            _lstP.Images.Add(ResourceManager.GetImage("_3D_P_Over"));
            _lstP.Images.Add(ResourceManager.GetImage("_3D_P_Down"));

            btnP.ImageList = _lstP;
            btnP.ImageIndex = 0;
        }

        /// <summary>
        /// Handles the Load event and performs component's initialization.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Runs after the designer code, so the layout and IsImageButton set here replace the
            // designer's text-button settings.
            InitButtons();
            InitImageLists();

            // The disabled picture is set here rather than in the constructor, so it is loaded at
            // the same time as the button images.
            pnlBottom.BackgroundImage = ResourceManager.GetImage("_3D_NavDisabled");

            base.OnLoad(e);
        }

        /// <summary>
        /// Initializes the buttons contained in the top panel.
        /// </summary>
        private void InitButtons()
        {
            // Every control in the top panel is cast to this Button type, so adding any other
            // control type there would throw during load.
            foreach (Button b in pnlTop.Controls)
            {
                InitButton(b);
            }
        }

        /// <summary>
        /// Initilizes a button.
        /// </summary>
        private void InitButton(Button b)
        {
            b.IsImageButton = true;
            GraphicsPath p = new GraphicsPath();
            String type = Convert.ToString(b.Tag);

            switch (type)
            {
                case "S":
                    b.Location = new Point(2, 1);
                    b.Size = new Size(50, 12);

                    // Trapezoid 50 wide along the top edge narrowing to x 11..38 at y 11, so its
                    // slanted ends meet the slanted ends of L and R.
                    p.AddPolygon(new Point[] { 
                        new Point(0, 0),
                        new Point(49, 0),
                        new Point(38, 11),
                        new Point(11, 11)
                    });
                    break;
                case "L":
                    b.Location = new Point(1, 2);
                    b.Size = new Size(12, 50);

                    p.AddPolygon(new Point[] { 
                        new Point(0, 0),
                        new Point(11, 11),
                        new Point(11, 38),
                        new Point(0, 49)
                    });
                    break;
                case "I":
                    b.Location = new Point(2, 41);
                    b.Size = new Size(50, 12);

                    p.AddPolygon(new Point[] { 
                        new Point(0, 11),
                        new Point(11, 0),
                        new Point(38, 0),
                        new Point(49, 11)
                    });
                    break;
                case "R":
                    b.Location = new Point(41, 2);
                    b.Size = new Size(12, 50);

                    p.AddPolygon(new Point[] { 
                        new Point(0, 11),
                        new Point(11, 0),
                        new Point(11, 49),
                        new Point(0, 38)
                    });
                    break;
                case "A":
                    b.Location = new Point(14, 15);
                    b.Size = new Size(25, 25);

                    // Lower-left half of the 25 by 25 square; placed at (14, 15) while P sits at
                    // (15, 14), so the two triangles are offset one pixel apart along the
                    // diagonal.
                    p.AddPolygon(new Point[] { 
                        new Point(0, 0),
                        new Point(24, 24),
                        new Point(0, 24)
                    });
                    break;
                case "P":
                    b.Location = new Point(15, 14);
                    b.Size = new Size(25, 25);

                    p.AddPolygon(new Point[] { 
                        new Point(0, 0),
                        new Point(24, 0),
                        new Point(24, 24)
                    });
                    break;
            }

            Region r = new Region(p);
            // The Region keeps its own copy of the geometry, so the path can be disposed right
            // after the Region is built.
            p.Dispose();

            // Clipping to the polygon limits both drawing and mouse hits to the shape, so clicks
            // in the corners of the bounding box do not reach this button.
            b.Region = r;
            b.Text = "";
            // The handler is attached on every call, so calling InitButton again on the same
            // button would raise ButtonPressed twice per click.
            b.Click += new EventHandler(b_Click);
        }

        /// <summary>
        /// Handles the Click event of the buttons.
        /// </summary>
        private void b_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            string type = Convert.ToString(b.Tag);

            // With no subscribers the click is silently ignored.
            if (ButtonPressed != null)
                ButtonPressed(type);
        }

        #endregion
    }
}
