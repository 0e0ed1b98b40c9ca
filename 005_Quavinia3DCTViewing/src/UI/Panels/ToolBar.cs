/*
 * Builds a grid of image toggle buttons, one per tool, and keeps exactly one tool checked while
 * reporting user changes through ToolChanged. AddTools rebuilds every button from the tool list
 * and lays out the grid; SetVisible then hides some buttons, repacks the rest and shrinks the
 * control's height to fit them. SetButtonsPosition is the one layout routine, and resize and both
 * setup methods call it. The window-level tool gets an extra narrow button on its right, whose
 * clicks go to WindowLevelDropDownClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Resources;
using Button = Quavinia.Common.Controls.CustomControls.Button;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    public partial class ToolBar : UserControl
    {
        /// <summary>
        /// True only while ToolChanged listeners run, so the CurrentTool setter ignores writes
        /// coming back from those listeners.
        /// </summary>
        private bool _clicked = false;

        /// <summary>
        /// Raised with the narrow window-level button itself as the argument.
        /// </summary>
        public event ObjectDelegate WindowLevelDropDownClicked;
        
        /// <summary>
        /// Raised only when a user click selects a tool, never by the CurrentTool setter.
        /// </summary>
        public event ToolDelegate ToolChanged;

        private Tool _currentTool = Tool.Pan;
        
        /// <summary>
        /// Same order as the tools passed to AddTools, and the layout places buttons in this order.
        /// </summary>
        private List<ToggleButton> _buttons = new List<ToggleButton>();

        /// <summary>
        /// At most one entry, since AddTools adds one only for Tool.WindowLevel and layout reads
        /// only index 0.
        /// </summary>
        private List<Button> _ddButtons = new List<Button>();

        /// <summary>
        /// Tool buttons hidden by the last SetVisible call; layout skips these.
        /// </summary>
        private List<ToggleButton> _hiddenButtons = new List<ToggleButton>();

        /// <summary>
        /// This default is overwritten with 34x34 or 43x43 by CreateImageList whenever AddTools
        /// runs.
        /// </summary>
        private Size _buttonSize = new Size(50, 50);

        private int _columns = 2;

        /// <summary>
        /// Width is the horizontal gap between columns and Height the vertical gap between rows.
        /// </summary>
        private Size _distance = new Size(20, 10);

        private int _topOffset = 10;

        public ToolBar()
        {                        
            InitializeComponent();
        }

        /// <summary>
        /// These layout setters do not move anything, so call SetButtonsPosition afterwards.
        /// </summary>
        public Size ButtonSize
        {
            get { return _buttonSize; }
            set { _buttonSize = value; }
        }

        public Size Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        public int TopOffset
        {
            get { return _topOffset; }
            set { _topOffset = value; }
        }

        public int Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public void SetButtonsPosition()
        {
            int rows = (int)Math.Ceiling((double)_buttons.Count / (double)_columns);
            // Centers the grid horizontally, e.g. Width 200, 2 columns of 50 with a gap of 20
            // gives (200 - 100 - 20) / 2 = 40.
            int left = (Width - _columns * _buttonSize.Width - (_columns - 1) * _distance.Width) / 2;
            int top = _topOffset;

            int c = 0;
            int r = 0;

            for (int i = 0; i < _buttons.Count; i++)
            {
                // Hidden buttons take no cell, so the visible ones pack together with no gaps.
                if (_hiddenButtons.Contains(_buttons[i])) continue;
                _buttons[i].Location = new Point(left + (_buttonSize.Width + _distance.Width) * c, top + (_buttonSize.Height + _distance.Height) * r);

                c++;
                // Wraps to the next row after the last column, e.g. with 2 columns the third
                // visible button goes to column 0, row 1.
                if (c > _columns - 1)
                {
                    c = 0;
                    r++;
                }
                //add DropDown button for WidowLevel
                if ((Tool)_buttons[i].Tag == Tool.WindowLevel)
                {
                    _ddButtons[0].Location = new Point(_buttons[i].Left+_buttons[i].Width, _buttons[i].Top);
                }
            }
        }

        /// <summary>
        /// Tags on all child controls must hold a Tool, which AddTools ensures, or the casts throw.
        /// </summary>
        public void SetVisible(List<Tool> tools)
        {
            int lowestTop = 0;
            foreach (Control ctrl in Controls)
            {
                if (ctrl is ToggleButton)
                {
                    ToggleButton btn = (ToggleButton) ctrl;
                    bool visible = tools.Contains((Tool) btn.Tag);
                    ctrl.Visible = visible;
                    _hiddenButtons.Remove(btn);
                    if (!visible) _hiddenButtons.Add(btn);
                }
                if (ctrl is Button)
                {
                    Button btn = (Button)ctrl;
                    ctrl.Visible = tools.Contains((Tool)btn.Tag);
                }
            }
            // Positions must be recomputed before measuring, because hiding buttons moves the
            // later ones up.
            SetButtonsPosition();
            foreach (Control ctrl in Controls)
            {
                if (ctrl is ToggleButton)
                {
                    ToggleButton btn = (ToggleButton)ctrl;
                    bool visible = tools.Contains((Tool)btn.Tag);
                    if (visible) lowestTop = Math.Max(lowestTop, ctrl.Top + ctrl.Height);
                }
            }
            // Leaves a bottom margin equal to the top one, e.g. offset 10, 43-high buttons, gap
            // 10, two rows: second row bottom 63 + 43 = 106, height 116. With nothing visible the
            // height becomes just the offset.
            Height = lowestTop + _topOffset;
        }                

        /// <summary>
        /// Builds the drop-down button's images in normal, over, clicked, disabled order, and
        /// AddTools shows index 0, the normal one.
        /// </summary>
        private ImageList CreateWLImageList()
        {
            ImageList imgList = new ImageList();
            if (ViewParams.IsSmallViewResolution)
                imgList.ImageSize = new Size(10, 34);
            else
                imgList.ImageSize = new Size(16, 43);
                // Despite the indentation this sits outside the else and runs for both
                // resolutions.
                imgList.ColorDepth = ColorDepth.Depth24Bit;

            List<string> names = new List<string>();
            string s = ViewParams.IsSmallViewResolution ? "Small" : "";
            names.Add("ToolDropDownNormal"+s);
            names.Add("ToolDropDownOver"+s);
            names.Add("ToolDropDownClicked"+s);
            names.Add("ToolDropDownDisable"+s);
            
            // Missing resources are skipped, which shifts the indices of the images after them.
            foreach (string name in names)
            {
                Image img = ResourceManager.GetImage(name);
                if (img != null) imgList.Images.Add(img);
            }

            return imgList;
        }

        /// <summary>
        /// Besides returning Off, On, Over images for the tool, this sets _buttonSize to match the
        /// screen resolution, which AddTools then uses for the button size.
        /// </summary>
        private ImageList CreateImageList(Tool tool)
        {
            
            ImageList imgList = new ImageList();
            if (ViewParams.IsSmallViewResolution)
            {
                _buttonSize = new Size(34, 34);
            }
            else
            {
                _buttonSize = new Size(43, 43);
            }
            imgList.ImageSize = ButtonSize;

            string s = ViewParams.IsSmallViewResolution ? "Small" : "";
            List<string> names = new List<string>();
            // A tool with no case here gets an empty image list.
            switch (tool)
            {
                case Tool.Distance:
                     names.Add("ToolDistanceOff"+s);
                     names.Add("ToolDistanceOn"+s);
                     names.Add("ToolDistanceOver"+s);
                     break;

                case Tool.Elipse:
                     names.Add("ToolEllipseOff"+s);
                     names.Add("ToolEllipseOn"+s);
                     names.Add("ToolEllipseOver"+s);
                     break;

                case Tool.Panoramic:
                     names.Add("ToolPanoramicOff"+s);
                     names.Add("ToolPanoramicOn"+s);
                     names.Add("ToolPanoramicOver"+s);
                     break;

                case Tool.Oblique:
                     names.Add("ToolObliqueOff"+s);
                     names.Add("ToolObliqueOn"+s);
                     names.Add("ToolObliqueOver"+s);
                     break;

                case Tool.Pan:
                     names.Add("ToolPanOff"+s);
                     names.Add("ToolPanOn"+s);
                     names.Add("ToolPanOver"+s);
                     break;

                case Tool.Rectangle:
                     names.Add("ToolRectangleOff"+s);
                     names.Add("ToolRectangleOn"+s);
                     names.Add("ToolRectangleOver"+s);
                     break;

                case Tool.Text:
                     names.Add("ToolTextOff"+s);
                     names.Add("ToolTextOn"+s);
                     names.Add("ToolTextOver"+s);
                     break;

                case Tool.Label:
                     names.Add("ToolLabelOff"+s);
                     names.Add("ToolLabelOn"+s);
                     names.Add("ToolLabelOver"+s);
                     break;

                case Tool.TMJ:
                     names.Add("ToolTMJOff"+s);
                     names.Add("ToolTMJOn"+s);
                     names.Add("ToolTMJOver"+s);
                     break;

                case Tool.WindowLevel:
                     names.Add("ToolWLOff"+s);
                     names.Add("ToolWLOn"+s);
                     names.Add("ToolWLOver"+s);
                     break;

                case Tool.Nerve:
                     names.Add("ToolNerveCanalOff"+s);
                     names.Add("ToolNerveCanalOn"+s);
                     names.Add("ToolNerveCanalOver"+s);
                     break;
                case Tool.Angle:
                    names.Add("ToolAngleOff" + s);
                    names.Add("ToolAngleOn" + s);
                    names.Add("ToolAngleOver" + s);
                    break;
                case Tool.HUProfile:
                    names.Add("ToolHUProfileOff" + s);
                    names.Add("ToolHUProfileOn" + s);
                    names.Add("ToolHUProfileOver" + s);
                    break;
            }
            foreach (string name in names)
            {
                Image img = ResourceManager.GetImage(name);
                if (img!=null) imgList.Images.Add(img);
            }
            
            
            return imgList;
        }

        public void AddTools(List<Tool> tools)
        {
            // Layout is suspended so adding every button triggers one layout pass at the end
            // instead of one per control.
            SuspendLayout();
            // Replaces any earlier set of tools entirely, dropping their buttons and event wiring
            // with them.
            Controls.Clear();
            foreach (System.Windows.Forms.Button b in _buttons.Concat<System.Windows.Forms.Button>(_ddButtons))
            {
                ImageList il = b.ImageList;
                b.Dispose();
                if (il != null) il.Dispose();
            }
            _hiddenButtons.Clear();
            _buttons = new List<ToggleButton>();
            _ddButtons.Clear();
            foreach (Tool tool in tools)
            {
                ToggleButton btn = new ToggleButton();
                btn.ThemeName = "QuaviniaToggleImageButton";
                btn.HasImages = true;
                // Index 0 is the Off image because CreateImageList adds it first.
                btn.ImageIndex = 0;
                btn.ImageList = CreateImageList(tool);
                btn.Text = "";
                // One pixel larger than the images in each direction.
                btn.Size = new Size(ButtonSize.Width + 1, ButtonSize.Height + 1);
                btn.SkipUncheck = true;
                btn.NeedTooltip += btn_NeedTooltip;
                Controls.Add(btn);
                _buttons.Add(btn);
                btn.Click += btn_Click;
                // The Tag must be set before any layout or click handling, since all of them cast
                // it back to Tool.
                btn.Tag = tool;
                //add DropDown button for WidowLevel
                if (tool == Tool.WindowLevel)
                {
                    Button btnDD = new Button();
                    btnDD.ThemeName = "QuaviniaImageButton";
                    btnDD.ImageList = CreateWLImageList();
                    btnDD.IsImageButton = true;
                    btnDD.ImageIndex = 0;
                    // Narrow strip matching the tool button's height, positioned by
                    // SetButtonsPosition.
                    btnDD.Size = new Size(13, ButtonSize.Height+1);
                    Controls.Add(btnDD);
                    _ddButtons.Add(btnDD);
                    btnDD.Click += btnDD_Click;
                    btnDD.Tag = tool;
                }
            }
            SetButtonsPosition();
            ResumeLayout(false);
            PerformLayout();
            // Nothing is checked after a rebuild until CurrentTool is set, so its getter falls
            // back to Pan.
            _currentTool = Tool.None;
        }

        private void btn_NeedTooltip(ToggleButton btn, ref string value)
        {
            // The tooltip is the localized full name of the button's tool.
            value = LanguageManager.GetString(Tools.GetFullName((Tool)btn.Tag));
        }

        private void btnDD_Click(object sender, EventArgs e)
        {
            if (WindowLevelDropDownClicked != null)
                WindowLevelDropDownClicked(sender);
        }

        protected override void OnResize(EventArgs e)
        {            
            // Guarded because resizes can happen before AddTools has created any buttons.
            if (_buttons != null && _buttons.Count > 0) SetButtonsPosition();            
            base.OnResize(e);
        }

        private void btn_Click(object sender, EventArgs e)
        {
            ToggleButton btn = (ToggleButton)sender;
            Tool tool = (Tool)btn.Tag;
            // Recorded on every click, even when no change is reported below.
            _currentTool = tool;
            // Only when this button's Checked is false at this point are the others cleared and
            // listeners told, which keeps a single tool selected.
            if (!btn.Checked)
            {
                foreach (ToggleButton b in _buttons)
                {
                    if (!b.Equals(btn))
                    {
                        b.Checked = false;
                    }
                }
                // Set around the event so a listener that writes CurrentTool does not reset the
                // check states mid-click.
                _clicked = true;
                if (ToolChanged != null) ToolChanged(tool);
                _clicked = false;
            }
        }

        /// <summary>
        /// Read from the buttons' checked state, not from _currentTool: the first checked button
        /// wins, and Pan is returned when none is checked or no buttons exist.
        /// </summary>
        public Tool CurrentTool
        {
            get
            {
                if (_buttons != null && _buttons.Count > 0)
                {
                    foreach (ToggleButton b in _buttons)
                    {
                        if (b.Checked) return (Tool) b.Tag;
                    }
                }
                return Tool.Pan;
            }
            set
            {
								// Writes made during a user click are dropped because btn_Click
								// has already set the check states.
								if (_clicked) return;
								if (_buttons == null || _buttons.Count == 0) return;
								// Checks only the matching button, so a value not on the toolbar
								// leaves every button unchecked.
								foreach (ToggleButton b in _buttons)
									b.Checked = ((Tool) b.Tag) == value;
            }
        }
    }
}
