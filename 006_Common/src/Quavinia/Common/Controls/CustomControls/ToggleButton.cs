/*
 * The suite's toggle button: a click raises Click first, with Checked still as it was, then toggles Checked
 * (with SkipUncheck a checked button stays checked). With HasImages it shows the images of its ImageList:
 * 0 off, 1 on (checked), 2 under the mouse. Its tooltip text is asked for through NeedTooltip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia.Common.Controls.CustomControls
{
    public delegate void ToggleStringDelegate(ToggleButton sender, ref string value);

    public class ToggleButton : System.Windows.Forms.Button, ISupportInitialize
    {
        private bool _checked;
        private bool _hasImages;
        private bool _over;
        private ToolTip _toolTip;

        public event ToggleStringDelegate NeedTooltip;

        public event EventHandler CheckedChanged;

        public string ThemeName { get; set; }

        /// <summary>When true, clicking a checked button leaves it checked.</summary>
        public bool SkipUncheck { get; set; }

        public bool HasImages
        {
            get { return _hasImages; }
            set
            {
                _hasImages = value;
                FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard;
                ShowState();
            }
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                ShowState();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ShowState()
        {
            if (_hasImages)
            {
                FlatAppearance.BorderSize = _checked ? 2 : 0;
                int index = _checked ? 1 : _over ? 2 : 0;
                if (ImageList != null && index < ImageList.Images.Count) ImageIndex = index;
            }
            Invalidate();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (!(_checked && SkipUncheck)) Checked = !_checked;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _over = true;
            ShowState();
            string text = "";
            if (NeedTooltip != null) NeedTooltip(this, ref text);
            if (!string.IsNullOrEmpty(text))
            {
                if (_toolTip == null) _toolTip = new ToolTip();
                _toolTip.SetToolTip(this, text);
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _over = false;
            ShowState();
            base.OnMouseLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _toolTip != null) _toolTip.Dispose();
            base.Dispose(disposing);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
