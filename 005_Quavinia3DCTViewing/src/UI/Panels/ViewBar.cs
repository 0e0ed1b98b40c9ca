/*
 * Shows one image toggle button per view type and lets the user pick one, like a radio group.
 * Buttons use view-specific resource images, sit in a centred grid of Columns per row and are
 * repositioned on every resize. A click on an unchecked button unchecks the others and raises
 * ViewChanged; the _clicked flag makes the CurrentView setter ignore values assigned while that
 * event runs. CurrentView reads the checked button, while _currentView keeps the last choice so
 * AddViews can restore it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia.Common.Resources;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Viewing;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
	public partial class ViewBar : UserControl
	{
		#region [vars...]

		private ViewType _currentView = ViewType.MPR;
		private List<ToggleButton> _buttons = new List<ToggleButton>();
		/// <summary>
		/// Rewritten by each CreateImageList call to 45 or 60 pixels, depending on view resolution.
		/// </summary>
		private Size _buttonSize = new Size(60, 60);
		private int _columns = 3;
		private Size _distance = new Size(3, 3);
		/// <summary>
		/// Margin above and below the grid, in pixels.
		/// </summary>
		private int _topOffset = 10;
		/// <summary>
		/// True only while ViewChanged handlers run from a click.
		/// </summary>
		private bool _clicked = false;

		#endregion

		public event ViewDelegate ViewChanged;

		public ViewBar()
		{
			InitializeComponent();
		}

		#region [properties...]

		public Size ButtonSize
		{
			get
			{
				return _buttonSize;
			}
			set
			{
				_buttonSize = value;
			}
		}

		public Size Distance
		{
			get
			{
				return _distance;
			}
			set
			{
				_distance = value;
			}
		}

		public int Columns
		{
			get
			{
				return _columns;
			}
			set
			{
				_columns = value;
			}
		}

		#endregion

		#region [specific...]

		private ImageList CreateImageList(ViewType view)
		{
			if (ViewParams.IsSmallViewResolution)
				_buttonSize = new Size(45, 45);
			else
				_buttonSize = new Size(60, 60);
			ImageList List = new ImageList();
			List.ImageSize = ButtonSize;
			List.ColorDepth = ColorDepth.Depth24Bit;
			// Images are added as Off, On, Over, so index 0 is the unpressed look; small
			// resolution appends "Small", as in "ViewAxialOffSmall". Frame and RawFrame share
			// images, as do Coronal and SimpleCoronal; other view types get an empty list, and a
			// resource that is not found is skipped, shifting later indexes.
			string suffix = "";
			if (ViewParams.IsSmallViewResolution)
				suffix = "Small";
			List<string> offs = new List<string>();
			switch (view)
			{
				case ViewType._3D:
					offs.Add("View3DOff" + suffix);
					offs.Add("View3DOn" + suffix);
					offs.Add("View3DOver" + suffix);
					break;
				case ViewType.Axial:
					offs.Add("ViewAxialOff" + suffix);
					offs.Add("ViewAxialOn" + suffix);
					offs.Add("ViewAxialOver" + suffix);
					break;
				case ViewType.Coronal:
					offs.Add("ViewCoronalOff" + suffix);
					offs.Add("ViewCoronalOn" + suffix);
					offs.Add("ViewCoronalOver" + suffix);
					break;
                case ViewType.SimpleCoronal:
                    offs.Add("ViewCoronalOff" + suffix);
                    offs.Add("ViewCoronalOn" + suffix);
                    offs.Add("ViewCoronalOver" + suffix);
                    break;
				case ViewType.MPR:
					offs.Add("ViewMPROff" + suffix);
					offs.Add("ViewMPROn" + suffix);
					offs.Add("ViewMPROver" + suffix);
					break;
                case ViewType.RawFrame:
                case ViewType.Frame:
                    offs.Add("ViewFrameOff" + suffix);
                    offs.Add("ViewFrameOn" + suffix);
                    offs.Add("ViewFrameOver" + suffix);
                    break;
				case ViewType.Sagittal:
					offs.Add("ViewSagittalOff" + suffix);
					offs.Add("ViewSagittalOn" + suffix);
					offs.Add("ViewSagittalOver" + suffix);
					break;
				case ViewType.Selected:
					offs.Add("ViewSelectedOff" + suffix);
					offs.Add("ViewSelectedOn" + suffix);
					offs.Add("ViewSelectedOver" + suffix);
					break;
			}
			Image image;
			foreach (string s in offs)
			{
				image = ResourceManager.GetImage(s);
				if (image != null)
					List.Images.Add(image);
			}

			return List;
		}

		public void AddView(ViewType view)
		{
			ToggleButton btn = new ToggleButton();
			btn.ImageList = CreateImageList(view);
            btn.HasImages = true;
            btn.ThemeName = "QuaviniaToggleImageButton";
            btn.Text = "";
            btn.ImageIndex = 0;
            btn.NeedTooltip += new ToggleStringDelegate(btn_NeedTooltip);
			// One pixel larger than the images in each direction.
			btn.Size = new Size(ButtonSize.Width + 1, ButtonSize.Height + 1);
			btn.SkipUncheck = true;
			Controls.Add(btn);
			_buttons.Add(btn);
			btn.Click += new EventHandler(btn_Click);
			btn.Tag = view;
			btn.Checked = false;

			// An appended button goes right of the previous one in the same row, while the first
			// keeps its default location; the grid layout applies only at the next
			// SetButtonsPosition call, such as on resize.
			if (_buttons.Count > 1)
			{
				var prevBtn = _buttons[_buttons.Count - 2];
				btn.Location = new Point(prevBtn.Left + prevBtn.Width + _distance.Width, prevBtn.Top);
			}
		}

		public void AddViews(List<ViewType> views)
		{
			// Each image list is read before its button is disposed and freed afterwards.
			// Controls.Clear removes every child control, not only buttons.
			foreach (ToggleButton oldBtn in _buttons)
			{
				ImageList oldList = oldBtn.ImageList;
				oldBtn.Dispose();
				if (oldList != null)
					oldList.Dispose();
			}
			Controls.Clear();
			_buttons = new List<ToggleButton>();
			ToggleButton btn;
			foreach (ViewType view in views)
			{
				btn = new ToggleButton();
				btn.ImageList = CreateImageList(view);
                btn.HasImages = true;
                btn.ThemeName = "QuaviniaToggleImageButton";
                btn.Text = "";
                btn.ImageIndex = 0;
                btn.NeedTooltip += new ToggleStringDelegate(btn_NeedTooltip);
				btn.Size = new Size(ButtonSize.Width + 1, ButtonSize.Height + 1);
				btn.SkipUncheck = true;
				Controls.Add(btn);
				_buttons.Add(btn);
				btn.Click += new EventHandler(btn_Click);
				btn.Tag = view;
			}
			SetButtonsPosition();
			// Only the button for _currentView is checked, so a rebuilt bar keeps the earlier
			// choice.
			foreach (ToggleButton item in _buttons)
			{
				btn = item;
				btn.Checked = ((ViewType)btn.Tag == _currentView);
			}
		}

		private void btn_NeedTooltip(ToggleButton btn, ref string value)
		{
			ViewType view = (ViewType)btn.Tag;
			value = Quavinia.Common.Logic.Entity.Viewing.Views.FullViewName(view);
		}

		protected override void OnResize(EventArgs e)
		{
			if ((_buttons != null) && (_buttons.Count > 0))
				SetButtonsPosition();
			base.OnResize(e);
		}

		public void SetButtonsPosition()
		{
			// For 5 buttons, 3 columns, 60-pixel buttons, 3-pixel gaps and a 408-pixel width: rows
			// = 2, Height = 20 + 120 + 3 = 143, left = (408 - 180 - 6) / 2 = 111, and the fourth
			// button lands at (111, 73). The offset centres a full row, so a shorter last row
			// starts at the grid's left edge.
			int rows = (int)Math.Ceiling((double)_buttons.Count / (double)_columns);
			// A changed Height raises OnResize, which calls back here; that pass sets the same
			// height and ends.
			Height = 2 * _topOffset + rows * _buttonSize.Height + (rows - 1) * _distance.Height;
			int left = (this.Width - _columns * _buttonSize.Width - (_columns - 1) * _distance.Width) / 2;
			int top = _topOffset;
			int row = 0;
			int col = 0;
			for (int i = 0; i < _buttons.Count; i++)
			{
				_buttons[i].Location = new Point(left + (_buttonSize.Width + _distance.Width) * col, top + (_buttonSize.Height + _distance.Height) * row);
				col++;
				if (col > (_columns - 1))
				{
					col = 0;
					row++;
				}
			}
		}

		private void btn_Click(object sender, EventArgs e)
		{
			ToggleButton btn = (ToggleButton)sender;
			ViewType view = (ViewType)btn.Tag;
			_currentView = view;

			// Only a click on a button reported unchecked clears the others and raises
			// ViewChanged; _currentView is updated either way.
			if (!btn.Checked)
			{
				foreach (ToggleButton item in _buttons)
				{
					if (!item.Equals(btn))
					{
						item.Checked = false;
					}
				}
				_clicked = true;
				if (ViewChanged != null)
					ViewChanged(view);
				_clicked = false;
			}
		}

		public ViewType CurrentView
		{
			get
			{
				// Returns the tag of the first checked button, or MPR when there are no buttons or
				// none is checked, so it can differ from _currentView.
				if ((_buttons == null) || (_buttons.Count == 0))
					return ViewType.MPR;

				foreach (ToggleButton item in _buttons)
				{
					if (item.Checked)
						return (ViewType)item.Tag;
				}
				return ViewType.MPR;
			}
			set
			{
				// Values assigned during a click-raised ViewChanged are dropped.
				if (_clicked)
					return;
				{
					// With no buttons the value is not stored, so a view set before AddViews is
					// lost and AddViews checks the earlier _currentView.
					if ((_buttons != null) && (_buttons.Count != 0))
					{
                        // A new value leaves exactly that button checked; the same value only
                        // re-checks its button and unchecks nothing. The setter then remembers
                        // the value in _currentView.
                        if (_currentView != value)
                        {
                            ToggleButton btn;
                            foreach (ToggleButton item in _buttons)
                            {
                                btn = item;
                                btn.Checked = ((ViewType)btn.Tag == value);
                            }
                        }
                        else
                        {
                            ToggleButton btn;
                            foreach (ToggleButton item in _buttons)
                            {
                                btn = item;
                                if ((ViewType)btn.Tag == value)
                                    btn.Checked = true;
                            }
                        }
                        _currentView = value;
					}
				}
			}
		}

		public void RemoveView(ViewType vw)
		{
			ToggleButton Ctrl = null;
			// Only the first ToggleButton tagged with the view is removed; the rest keep their
			// places until SetButtonsPosition runs again, and the bar repaints even when nothing
			// matched.
			foreach (Control item in Controls)
			{
				if (item is ToggleButton)
				{
					ToggleButton tglBtn = (ToggleButton)item;
					ViewType vwSmall = (ViewType)tglBtn.Tag;
					if (vwSmall == vw)
					{
						Ctrl = tglBtn;
						break;
					}
				}
			}
			if (Ctrl != null)
			{
				_buttons.Remove(Ctrl);
				Controls.Remove(Ctrl);
				ImageList ctrlList = Ctrl.ImageList;
				Ctrl.Dispose();
				if (ctrlList != null)
					ctrlList.Dispose();
			}
			this.Refresh();
		}
		#endregion
	}
}
