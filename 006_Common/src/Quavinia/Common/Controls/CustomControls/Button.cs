/*
 * The suite's push button. A text button, or (IsImageButton) an image button that shows the images of its
 * ImageList by state: 0 normal, 1 under the mouse, 2 pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;

namespace Quavinia.Common.Controls.CustomControls
{
    public class Button : System.Windows.Forms.Button, ISupportInitialize
    {
        private DisplayStyle _displayStyle = DisplayStyle.ImageAndText;
        private bool _isImageButton;

        private string _themeName;

        /// <summary>The themes made for black backgrounds ("...OnBlack") give light text on a dark button.</summary>
        public string ThemeName
        {
            get { return _themeName; }
            set
            {
                _themeName = value;
                if (value != null && value.EndsWith("OnBlack"))
                {
                    ForeColor = Color.Silver;
                    BackColor = Color.FromArgb(48, 48, 48);
                }
            }
        }

        /// <summary>Image: the image over the text; Text and ImageAndText: the image before the text.</summary>
        public DisplayStyle DisplayStyle
        {
            get { return _displayStyle; }
            set
            {
                _displayStyle = value;
                TextImageRelation = value == DisplayStyle.Image ? TextImageRelation.Overlay : TextImageRelation.ImageBeforeText;
            }
        }

        public ContentAlignment ImageAlignment
        {
            get { return ImageAlign; }
            set { ImageAlign = value; }
        }

        public bool IsImageButton
        {
            get { return _isImageButton; }
            set
            {
                _isImageButton = value;
                FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard;
                if (value) FlatAppearance.BorderSize = 0;
            }
        }

        private void ShowState(int index)
        {
            if (_isImageButton && ImageList != null && index < ImageList.Images.Count) ImageIndex = index;
        }

        protected override void OnMouseEnter(EventArgs e) { ShowState(1); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { ShowState(0); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { ShowState(2); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { ShowState(1); base.OnMouseUp(e); }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
