using System.Drawing;
using System.Windows.Forms;

namespace ExplorerCore
{
    /// <summary>Draws a horizontal line across its width in its ForeColor.</summary>
    public class LineControl : Control
    {
        public LineControl()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen pen = new Pen(ForeColor))
                e.Graphics.DrawLine(pen, 0, Height / 2, Width, Height / 2);
        }
    }
}
