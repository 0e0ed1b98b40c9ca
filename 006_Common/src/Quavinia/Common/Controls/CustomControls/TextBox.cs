/*
 * The suite's text box: a plain text box with a theme name and a root element whose colours are the box's.
 */
using System.ComponentModel;
using Telerik.WinControls;

namespace Quavinia.Common.Controls.CustomControls
{
    public class TextBox : System.Windows.Forms.TextBox, ISupportInitialize
    {
        public TextBox()
        {
            RootElement = new RootRadElement(this);
        }

        public string ThemeName { get; set; }

        public RootRadElement RootElement { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
