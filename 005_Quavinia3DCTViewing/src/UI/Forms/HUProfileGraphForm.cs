/*
 * Shows a fixed-size starting window (400 by 200) whose graph is rebuilt on every paint from the
 * array and column given to the constructor. ResizeRedraw repaints the whole window on resize, so
 * the graph always fills the current client area. Double buffering keeps the repaints from
 * flickering.
 */
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.UI.Forms
{
    /// <summary>
    /// Graphs the values of one picture row from left to right, the highest at the top and the
    /// lowest at the bottom (both written at the left), with a dotted line at the marker's column.
    /// </summary>
    public class HUProfileGraphForm : Form
    {
        private int[] _values;
        private int _column;

        public HUProfileGraphForm(int[] values, int column)
        {
            _values = values;
            _column = column;
            Text = LanguageManager.GetString("HUProfileGraph");
            ClientSize = new Size(400, 200);
            BackColor = Color.Black;
            ForeColor = Color.Yellow;
            ResizeRedraw = true;
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Fewer than two values give no line, and the dx below would divide by zero.
            if (_values.Length < 2) return;
            int min = _values[0], max = _values[0];
            foreach (int v in _values)
            {
                if (v < min) min = v;
                if (v > max) max = v;
            }
            // Example: width 400, height 200, five values from 10 to 30. Then dx = 399 / 4 = 99.75
            // and dy = 199 / 20 = 9.95, so 30 is drawn at y 0 and 10 at y 199. Math.Max stops a
            // flat row from dividing by zero and draws it along the top.
            float dx = (ClientSize.Width - 1f) / (_values.Length - 1);
            float dy = (ClientSize.Height - 1f) / System.Math.Max(1, max - min);
            PointF[] line = new PointF[_values.Length];
            for (int i = 0; i < _values.Length; i++)
                line[i] = new PointF(i * dx, (max - _values[i]) * dy);

            using (Pen marker = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                e.Graphics.DrawLine(marker, _column * dx, 0, _column * dx, ClientSize.Height);
            using (Pen pen = new Pen(ForeColor))
                e.Graphics.DrawLines(pen, line);
            using (Brush brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(max.ToString(), Font, brush, 2, 2);
                e.Graphics.DrawString(min.ToString(), Font, brush, 2, ClientSize.Height - Font.Height - 2);
            }
        }
    }
}
