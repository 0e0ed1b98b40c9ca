/*
 * Works as a strip of drop-down buttons that edit one shared CSViewState: columns, rows, slice
 * thickness, pitch, width and height, plus a presets menu. The menus are built once in the
 * constructor; slice thickness and pitch menus are rebuilt when PixelSize, RoundCSThicknessDisplay
 * or SmallStepIncrements change. Clicking a button ticks the menu item that matches the current
 * state and opens the menu under the button. Choosing an item writes the value into
 * _csViewStateDesc, refreshes the button caption and raises CSViewSettingsChanged while
 * _bFireEvents is true. The control switches between a one-row and a two-row layout depending on
 * its width.
 */
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.Entity;
using static Quavinia._3DCT.Viewing.Entity.Declarations;

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    public partial class CSEdit : UserControl
    {

        /// <summary>
        /// Stored through a write-only setter.
        /// </summary>
        Color _editColor = Color.Green;
        public Color EditColor
        {
            set { _editColor = value; }
        }

        /// <summary>
        /// The state object every menu handler writes into; it is passed to CSViewSettingsChanged
        /// as is, so listeners receive the control's own instance.
        /// </summary>
        CSViewState _csViewStateDesc = new CSViewState();
        public CSViewState CSViewStateDesc
        {
            get { return _csViewStateDesc; }
            set
            {

                _csViewStateDesc = value;
                // A null value is stored but leaves the captions as they were; the click handlers
                // read this object without checking, so they expect it to be set again before use.
                if (value != null)
                    SetupControl();
            }
        }

        /// <summary>
        /// Used only by FillPitchReal, so it changes the pitch menu only when rounding is off.
        /// </summary>
        bool _smallStepIncrement = false;
        public bool SmallStepIncrements
        {
            set
            {
                _smallStepIncrement = value;
                FillPitch();
            }
        }

        /// <summary>
        /// Filled lazily by FillPresetsMenu if still null; the presets handler adds or removes
        /// entries in this list in place.
        /// </summary>
        List<CSViewState> _predefinedSettings = null;
        public List<CSViewState> PredefinedSettings
        {
            get { return _predefinedSettings; }
            set { _predefinedSettings = value; }
        }

        /// <summary>
        /// Copies every field of _csViewStateDesc into the button captions, with event raising
        /// switched off until all six captions are set.
        /// </summary>
        private void SetupControl()
        {

            _bFireEvents = false;
            SetupColumns();
            SetupRows();
            SetupSliceThickness();
            SetupPitch();
            SetupWidth();
            SetupHeight();
            _bFireEvents = true;
        }

        private void SetupColumns()
        {
            if (_csViewStateDesc != null)
                btnCol.Text = Convert.ToString(_csViewStateDesc.NumberOfColumns);
        }

        private void SetupRows()
        {
            if (_csViewStateDesc != null)
                btnRow.Text = Convert.ToString(_csViewStateDesc.NumberOfRows);
        }      

        /// <summary>
        /// Skipped while no data parser is set, because the text is formatted through it. With
        /// rounding on, a thickness of 1 or more is shown rounded to a whole number;
        /// Convert.ToInt16 rounds halves to even, so 2.6 shows as 3 and 2.5 as 2. With rounding
        /// off, the caption shows step times pixel width, e.g. step 3 at 0.4 gives 1.2 mm.
        /// </summary>
        private void SetupSliceThickness()
        {
            if (ViewParams.CurrentDataParser == null)
                return;
            if (_csViewStateDesc != null)
            {
                if (_roundCSThicknessDisplay)
                {
                    float valueST = _csViewStateDesc.SliceThickness;
                    if (_csViewStateDesc.SliceThickness >= 1)
                    {
                        valueST = Convert.ToSingle(Convert.ToInt16(_csViewStateDesc.SliceThickness));
                    }
                    btnST.Text = ViewParams.CurrentDataParser.FormatSingleEx(valueST, "{0:0.0#}") + " mm";
                }
                else
                {
                    btnST.Text = ViewParams.CurrentDataParser.FormatSingleEx((_csViewStateDesc.SliceThicknessStep * _pixelSize.Width), "{0:0.0#}") + " mm";
                }
            }
        }

        /// <summary>
        /// Same display rule as SetupSliceThickness, applied to Pitch and PitchStep and written to
        /// the pitch button.
        /// </summary>
        private void SetupPitch()
        {
            if (ViewParams.CurrentDataParser == null)
                return;
            if (_csViewStateDesc != null)
            {
                if (_roundCSThicknessDisplay)
                {
                    float valuePitch = _csViewStateDesc.Pitch;
                    if (_csViewStateDesc.Pitch >= 1)
                    {
                        valuePitch = Convert.ToSingle(Convert.ToInt16(_csViewStateDesc.Pitch));
                    }
                    btnPI.Text = ViewParams.CurrentDataParser.FormatSingleEx(valuePitch, "{0:0.0#}") + " mm";
                }
                else
                {
                    btnPI.Text = ViewParams.CurrentDataParser.FormatSingleEx((_csViewStateDesc.PitchStep * _pixelSize.Width), "{0:0.0#}") + " mm";
                }
            }
        }

        /// <summary>
        /// Width and height are shown unrounded through the parser's FormatSingle and need the data
        /// parser to be set.
        /// </summary>
        private void SetupWidth()
        {
            if (ViewParams.CurrentDataParser == null)
                return;
            if (_csViewStateDesc != null)
                btnWidth.Text = ViewParams.CurrentDataParser.FormatSingle(_csViewStateDesc.Width) + " mm";
        }

        private void SetupHeight()
        {
            if (ViewParams.CurrentDataParser == null)
                return;
            if (_csViewStateDesc != null)
                btnHeight.Text = ViewParams.CurrentDataParser.FormatSingle(_csViewStateDesc.Height) + " mm";
        }


        /// <summary>
        /// Width of one pixel in mm; only Width is used, as the unit for thickness and pitch steps
        /// and for the menu values built from it.
        /// </summary>
        SizeF _pixelSize = new SizeF(0.4f, 0.4f);
        public SizeF PixelSize
        {
            // Rebuilds both thickness and pitch menus because their entries are multiples of the
            // pixel width.
            set
            {
                _pixelSize = value;
                _bFireEvents = false;
                FillST();
                FillPitch();
                _bFireEvents = true;
            }
        }

        /// <summary>
        /// Handlers raise CSViewSettingsChanged only while this is true; it stays false until
        /// InitControls finishes and is dropped during SetupControl and the PixelSize setter.
        /// </summary>
        bool _bFireEvents = false;
        /// <summary>
        /// Chooses between whole-millimetre menus and captions (true) and menus built from exact
        /// pixel multiples (false).
        /// </summary>
        bool _roundCSThicknessDisplay = true;

        /// <summary>
        /// Click handlers are attached after InitializeComponent has created the buttons; the
        /// presets button's handler is wired inside InitializeComponent.
        /// </summary>
        public CSEdit()
        {
            InitializeComponent();

            btnCol.Click += new EventHandler(btnCol_Click);
            btnRow.Click += new EventHandler(btnRow_Click);
            btnST.Click += new EventHandler(btnST_Click);
            btnPI.Click += new EventHandler(btnPI_Click);
            btnWidth.Click += new EventHandler(btnWidth_Click);
            btnHeight.Click += new EventHandler(btnHeight_Click);
            
            InitControls();
        }

        /// <summary>
        /// Ticks the height item whose tag equals the current height, then opens the menu just
        /// below the button inside its panel.
        /// </summary>
        void btnHeight_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnHeight.Left, btnHeight.Top + btnHeight.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmH.Items)
            {
                float value = Convert.ToSingle(item.Tag);
                item.IsChecked = (value == _csViewStateDesc.Height);
            }
            cmH.Show(pnlH, position);
        }

        void btnWidth_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnWidth.Left, btnWidth.Top + btnWidth.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmW.Items)
            {
                float value = Convert.ToSingle(item.Tag);
                item.IsChecked = (value == _csViewStateDesc.Width);
            }
            cmW.Show(pnlW, position);
        }

        /// <summary>
        /// In rounded mode the tick compares tags with the stored Pitch; otherwise it compares with
        /// PitchStep times the pixel width, matching how the pitch caption is computed.
        /// </summary>
        void btnPI_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnPI.Left, btnPI.Top + btnPI.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmPI.Items)
            {
                float value = Convert.ToSingle(item.Tag);
                if(_roundCSThicknessDisplay)
                    item.IsChecked = (value == _csViewStateDesc.Pitch);
                else
                    item.IsChecked = (value == (_csViewStateDesc.PitchStep * _pixelSize.Width));
            }
            cmPI.Show(pnlPI, position);
        }

        void btnST_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnST.Left, btnST.Top + btnST.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmST.Items)
            {
                float value = Convert.ToSingle(item.Tag);
                if (_roundCSThicknessDisplay)
                {
                    // Below 1 mm the exact value is compared; at 1 mm or more the rounded value is
                    // compared, so an item "3.0 mm" is ticked for a stored 2.6, as in the caption.
                    if (_csViewStateDesc.SliceThickness < 1)
                        item.IsChecked = value == _csViewStateDesc.SliceThickness;
                    else
                        item.IsChecked = value == Convert.ToInt16(_csViewStateDesc.SliceThickness);
                }
                else
                {
                     item.IsChecked = (value == (_csViewStateDesc.SliceThicknessStep * _pixelSize.Width));
                }
            }
            cmST.Show(pnlST, position);
        }

        void btnRow_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnRow.Left, btnRow.Top + btnRow.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmRows.Items)
            {
                // The direct unboxing cast to int works because FillRows and FillColumns store int
                // tags.
                int value = (int)item.Tag;
                item.IsChecked = (value == _csViewStateDesc.NumberOfRows);
            }
            cmRows.Show(pnlRow, position);
        }

        void btnCol_Click(object sender, EventArgs e)
        {
            Point position = new Point(btnCol.Left, btnCol.Top + btnCol.Height);
            foreach (Telerik.WinControls.UI.RadMenuItem item in cmColumns.Items)
            {
                int value = (int)item.Tag;
                item.IsChecked = (value == _csViewStateDesc.NumberOfColumns);
            }
            cmColumns.Show(pnlCol, position);
        }

        /// <summary>
        /// Fills all six menus once; events are switched on only after this.
        /// </summary>
        private void InitControls()
        {
            FillColumns();
            FillRows();
            FillST();
            FillPitch();
            FillWidth();
            FillHeight();
            _bFireEvents = true;
        }

        /// <summary>
        /// Changing the mode rebuilds both value menus and refreshes both captions so menu entries
        /// and displayed text follow the same rule.
        /// </summary>
        public bool RoundCSThicknessDisplay
        {
            set
            {
                _roundCSThicknessDisplay = value;
                FillPitch();
                FillST();
                SetupSliceThickness();
                SetupPitch();
            }
            get { return _roundCSThicknessDisplay; }
        }

        /// <summary>
        /// Ten entries, 10 mm to 100 mm in steps of 10, each tagged with its int value; FillWidth
        /// builds the same list for width.
        /// </summary>
        private void FillHeight()
        {
            cmH.Items.Clear();

            for (int step = 1; step <= 10; step++)
            {
                int height = step * 10;
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(Convert.ToString(height) + " mm", height);
                mi.Click += new EventHandler(mi_HeightClick);
                cmH.Items.Add(mi);
            }
        }

        private void FillWidth()
        {
            cmW.Items.Clear();

            for (int step = 1; step <= 10; step++)
            {
                int width = step * 10;
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(Convert.ToString(width) + " mm", width);
                mi.Click += new EventHandler(mi_WidthClick);
                cmW.Items.Add(mi);
            }
        }

        /// <summary>
        /// Rows and columns offer 1 to 5, tagged with the int count.
        /// </summary>
        private void FillRows()
        {
            cmRows.Items.Clear();

            for (int step = 1; step <= 5; step++)
            {
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(Convert.ToString(step), step);
                mi.Click += new EventHandler(mi_RowsClick);
                cmRows.Items.Add(mi);
            }
        }

        private void FillColumns()
        {
            for (int step = 1; step <= 5; step++)
            {
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(Convert.ToString(step), step);
                mi.Click += new EventHandler(mi_ColumnsClick);
                cmColumns.Items.Add(mi);
            }
        }

        /// <summary>
        /// Sets the caption directly instead of calling SetupRows; the column handler does the
        /// same.
        /// </summary>
        private void mi_RowsClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            int value = Convert.ToInt32(mi.Tag);
            btnRow.Text = Convert.ToString(value);
            _csViewStateDesc.NumberOfRows = value;
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }

        /// <summary>
        /// Width and height are stored as float and the caption is refreshed through SetupWidth or
        /// SetupHeight so it uses the parser's formatting.
        /// </summary>
        private void mi_WidthClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            int value = Convert.ToInt32(mi.Tag);
            _csViewStateDesc.Width = Convert.ToSingle(value);
            SetupWidth();
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }

        private void mi_HeightClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            int value = Convert.ToInt32(mi.Tag);
            _csViewStateDesc.Height = Convert.ToSingle(value);
            SetupHeight();
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }

        private void mi_ColumnsClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            int value = Convert.ToInt32(mi.Tag);
            btnCol.Text = Convert.ToString(value);
            _csViewStateDesc.NumberOfColumns = value;
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }

        /// <summary>
        /// Preset entries carry their CSViewState as Tag; the two action entries have no tag and
        /// are told apart by their text, so the strings here must match those in FillPresetsMenu.
        /// </summary>
        private void mi_PresetsClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            if (mi.Tag != null)
            {
                CSViewState csv = (CSViewState)mi.Tag;
                // Copies the preset's values into the current object instead of replacing it, so
                // anyone holding _csViewStateDesc sees the change.
                _csViewStateDesc.Copy(csv);
                if (CSViewSettingsChanged != null && _bFireEvents)
                {
                    CSViewSettingsChanged(_csViewStateDesc);
                }
                // Captions are refreshed after the event is raised; SetupControl turns events off
                // and on again around this refresh.
                SetupControl();
            }
            else
            {
                if (mi.Text == "Add current settings to presets")
                {
                    // A separate copy is stored so later edits to the current state do not alter
                    // the preset.
                    CSViewState csCopy = new CSViewState();
                    csCopy.Copy(_csViewStateDesc);
                    _predefinedSettings.Add(csCopy);
                }
                else
                {
                    CSViewState csv = new CSViewState();
                    csv.Copy(_csViewStateDesc);
                    // Removes the first preset whose eight compared fields all equal the current
                    // state; the break ends the loop at once, since the list has just been
                    // changed.
                    foreach (CSViewState csvContained in _predefinedSettings)
                    {
                        if ((csv.Height == csvContained.Height) &&
                            (csv.NumberOfColumns == csvContained.NumberOfColumns) &&
                            (csv.NumberOfRows == csvContained.NumberOfRows) &&
                            (csv.Pitch == csvContained.Pitch) &&
                            (csv.PitchStep == csvContained.PitchStep) &&
                            (csv.SliceThickness == csvContained.SliceThickness) &&
                            (csv.SliceThicknessStep == csvContained.SliceThicknessStep) &&
                            (csv.Width == csvContained.Width))
                        {
                            _predefinedSettings.Remove(csvContained);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the pitch menu builder by display mode.
        /// </summary>
        private void FillPitch()
        {
            if (_roundCSThicknessDisplay)
            {
                FillPitchInteger();
            }
            else
            {
                FillPitchReal();
            }
        }

        /// <summary>
        /// Lists every pixel multiple below 1 mm, then whole values 1 to 6 mm. With a pixel width
        /// of 0.4 this gives 0.4, 0.8, 1.0, 2.0 up to 6.0 mm. The first tags are float and the
        /// whole ones int; Convert.ToSingle in the handlers accepts both.
        /// </summary>
        private void FillPitchInteger()
        {
            cmPI.Items.Clear();

            int nextNr = 1;
            float nextValue = nextNr * _pixelSize.Width;
            // The loop ends only when a multiple reaches 1.0, so it relies on a positive pixel
            // width.
            while (nextValue < 1.0f)
            {
                string name = String.Format("{0:0.0#}", nextValue) + " mm";
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, nextValue);
                
                mi.Click += new EventHandler(mi_PIClick);
                cmPI.Items.Add(mi);
                nextNr++;
                nextValue = nextNr * _pixelSize.Width;
            }
            for (int idx = 1; idx <= 6; idx++)
            {
                string name = String.Format("{0:0.0#}", idx) + " mm";
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, idx);

                mi.Click += new EventHandler(mi_PIClick);
                cmPI.Items.Add(mi);
            }
        }

        /// <summary>
        /// Builds ten entries that are pixel multiples. With factor 2 the multiples are 1, 3, 5 up
        /// to 17 and then 21, so at 0.4 mm the menu runs 0.4, 1.2 up to 6.8 and 8.4 mm; with small
        /// steps they are 1 to 9 and then 10, giving 0.4 up to 4.0 mm.
        /// </summary>
        private void FillPitchReal()
        {
            int factor = 2;

            if (_smallStepIncrement)
                factor = 1;

            cmPI.Items.Clear();
            
            int[] items = new int[10];

            for (int idx = 0; idx < 9; idx++)
            {
                items[idx] = idx * factor + 1;
            }

            if (_smallStepIncrement)
                items[9] = 10;
            else
                items[9] = 21;

            for (int idx = 0; idx < items.Length; idx++)
            {
                float itemValue = items[idx] * _pixelSize.Width;
                string name = String.Format("{0:0.0#}", itemValue) + " mm";
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, itemValue);
                mi.Click += new EventHandler(mi_PIClick);
                cmPI.Items.Add(mi);
            }
        }

        private void FillST()
        {
            if (_roundCSThicknessDisplay)
            {
                FillSTInteger();
            }
            else
            {
                FillSTReal();
            }
        }

        /// <summary>
        /// Same scheme as FillPitchInteger for the slice thickness menu.
        /// </summary>
        private void FillSTInteger()
        {
            cmST.Items.Clear();

            int nextNr = 1;
            float nextValue = nextNr * _pixelSize.Width;
            while (nextValue < 1.0f)
            {
                string name = String.Format("{0:0.0#}", nextValue) + " mm";

                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, nextValue);
                mi.Click += new EventHandler(mi_STClick);
                cmST.Items.Add(mi);
                nextNr++;
                nextValue = nextNr * _pixelSize.Width;
            }
            for (int idx = 1; idx <= 6; idx++)
            {
                string name = String.Format("{0:0.0#}", idx) + " mm";
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, idx);
                mi.Click += new EventHandler(mi_STClick);
                cmST.Items.Add(mi);
            }
        }

        /// <summary>
        /// Always uses odd multiples 1 to 17 plus 21, with no small-step variant, unlike
        /// FillPitchReal.
        /// </summary>
        private void FillSTReal()
        {
            cmST.Items.Clear();

            int[] items = new int[10];

            for (int idx = 0; idx < 9; idx++)
            {
                items[idx] = idx * 2 + 1;
            }
            items[9] = 21;

            for (int idx = 0; idx < items.Length; idx++)
            {
                float itemValue = items[idx] * _pixelSize.Width;
                string name = String.Format("{0:0.0#}", itemValue) + " mm";
                Telerik.WinControls.UI.RadMenuItem mi = new Telerik.WinControls.UI.RadMenuItem(name, itemValue);
                mi.Click += new EventHandler(mi_STClick);
                cmST.Items.Add(mi);
            }
        }

        /// <summary>
        /// Stores both the millimetre value and its step count in pixels. The quotient is rounded
        /// by Convert.ToInt16, so at 0.4 mm per pixel choosing 0.8 mm stores step 2; a quotient
        /// outside the Int16 range would throw OverflowException.
        /// </summary>
        private void mi_STClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            float value = Convert.ToSingle(mi.Tag);
            _csViewStateDesc.SliceThicknessStep = (int)Convert.ToInt16(value / _pixelSize.Width);
            _csViewStateDesc.SliceThickness = value;
            SetupSliceThickness();
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }


        /// <summary>
        /// Same conversion as mi_STClick, applied to Pitch and PitchStep.
        /// </summary>
        private void mi_PIClick(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.RadMenuItem mi = (Telerik.WinControls.UI.RadMenuItem)sender;
            float value = Convert.ToSingle(mi.Tag);
            _csViewStateDesc.PitchStep = (int)Convert.ToInt16(value / _pixelSize.Width);
            _csViewStateDesc.Pitch = value;
            SetupPitch();
            if (CSViewSettingsChanged != null && _bFireEvents)
            {
                CSViewSettingsChanged(_csViewStateDesc);
            }
        }

        /// <summary>
        /// Raised with the shared state object after any menu choice, provided _bFireEvents is
        /// true.
        /// </summary>
        public event CSViewStateDelegate CSViewSettingsChanged;

        /// <summary>
        /// 1 for a single line of panels, 2 for the stacked layout; set by OnResize.
        /// </summary>
        protected int _rows = 1;
        /// <summary>
        /// In one row the panels follow each other left to right from pnlCol: Row, ST, PI, W, H,
        /// e.g. pnlCol at x 3 with width 64 puts pnlRow at 67. In two rows, Col, ST and W stay on
        /// top and Row, PI and H sit 3 pixels below, each under its partner.
        /// </summary>
        private void PositionControls()
        {
            int vertOffset = 3;

            if (_rows == 1)
            {
                pnlRow.Location = new Point(pnlCol.Left + pnlCol.Width, pnlCol.Top);
                pnlST.Location = new Point(pnlRow.Left + pnlRow.Width, pnlCol.Top);
                pnlPI.Location = new Point(pnlST.Left + pnlST.Width, pnlCol.Top);
                pnlW.Location = new Point(pnlPI.Left + pnlPI.Width, pnlCol.Top);
                pnlH.Location = new Point(pnlW.Left + pnlW.Width, pnlCol.Top);
            }
            else
            {
                pnlRow.Location = new Point(pnlCol.Left, pnlCol.Top + pnlCol.Height + vertOffset);
                pnlST.Location = new Point(pnlCol.Left + pnlCol.Width, pnlCol.Top);
                pnlPI.Location = new Point(pnlST.Left, pnlRow.Top);
                pnlW.Location = new Point(pnlST.Left + pnlST.Width, pnlCol.Top);
                pnlH.Location = new Point(pnlW.Left, pnlRow.Top);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Above 545 pixels wide everything fits on one line at height 37; otherwise the
            // control grows to 70 for two lines.
            _rows = this.Width > 545 ? 1 : 2;

            this.Height = _rows == 1 ? 37 : 70;

            PositionControls();

            // pnlMain sits at 2,2, so shrinking by 4 keeps a 2-pixel frame on every side.
            pnlMain.Size = new Size(this.ClientRectangle.Width - 4, this.ClientRectangle.Height - 4);

            base.OnResize(e);
        }

        /// <summary>
        /// Handles the Click event of the btnPresets control.
        /// btnPresets - arrow button for opening the cs settings list
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnPresets_Click(object sender, EventArgs e)
        {
            // The menu is rebuilt on each opening so its ticks and enabled states reflect the
            // current state and the current preset list.
            FillPresetsMenu();
            Point position = new Point(btnPresets.Left, btnPresets.Top + btnPresets.Height);
            cmPresets.Show(btnPresets, position);
        }

        /// <summary>
        /// Produces text like "2 x 3, ST: 0.8, PI: 1, W: 50, H: 30", rows before columns, using
        /// default ToString formatting; null gives an empty string.
        /// </summary>
        private string CreatePresetCSSettingString(CSViewState csvs)
        {
            if (csvs == null)
                return "";

            string returnString = csvs.NumberOfRows.ToString() + " x " + csvs.NumberOfColumns.ToString() + 
                ", ST: " + csvs.SliceThickness.ToString() +
                ", PI: " + csvs.Pitch.ToString() +
                ", W: " + csvs.Width.ToString() +
                ", H: " + csvs.Height.ToString();

            return returnString;
        }

        private void FillPresetsMenu()
        {
            cmPresets.Items.Clear();
            if (_predefinedSettings == null)
            {
                _predefinedSettings = new List<CSViewState>();
            }
          
            Telerik.WinControls.UI.RadMenuItem mi;
            bool menuItemChecked = false;
            foreach (CSViewState csvs in _predefinedSettings)
            {
                string csvsString = CreatePresetCSSettingString(csvs);
                mi = new Telerik.WinControls.UI.RadMenuItem(csvsString, csvs);
                mi.Click += new EventHandler(mi_PresetsClick);
                mi.CheckOnClick = true;
                // A preset is ticked when all eight fields equal the current state, using the same
                // comparison as removal in mi_PresetsClick.
                mi.IsChecked = ((csvs.Height == _csViewStateDesc.Height) &&
                    (csvs.NumberOfColumns == _csViewStateDesc.NumberOfColumns) &&
                    (csvs.NumberOfRows == _csViewStateDesc.NumberOfRows) &&
                    (csvs.Pitch == _csViewStateDesc.Pitch) &&
                    (csvs.PitchStep == _csViewStateDesc.PitchStep) &&
                    (csvs.SliceThickness == _csViewStateDesc.SliceThickness) &&
                    (csvs.SliceThicknessStep == _csViewStateDesc.SliceThicknessStep) &&
                    (csvs.Width == _csViewStateDesc.Width));

                cmPresets.Items.Add(mi);
                menuItemChecked = menuItemChecked || mi.IsChecked;
            }

            Telerik.WinControls.UI.RadMenuSeparatorItem msi = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            // The separator is added only when there is at least one preset above it.
            if (cmPresets.Items.Count > 0)
            {
                cmPresets.Items.Add(msi);
            }

            mi = new Telerik.WinControls.UI.RadMenuItem("Add current settings to presets");
            mi.Click += new EventHandler(mi_PresetsClick);
            mi.CheckOnClick = false;
            // Adding is enabled only when no preset matches the current state, and removing only
            // when one does, so the same settings are not listed twice and removal always has a
            // target.
            mi.Enabled = !menuItemChecked;
            cmPresets.Items.Add(mi);

            msi = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            cmPresets.Items.Add(msi);

            mi = new Telerik.WinControls.UI.RadMenuItem("Remove current settings from presets");
            mi.Click += new EventHandler(mi_PresetsClick);
            mi.CheckOnClick = false;
            mi.Enabled = menuItemChecked;
            cmPresets.Items.Add(mi);
        }
    }
}
