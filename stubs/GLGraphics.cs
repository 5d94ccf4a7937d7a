// Stand-in for the host workstation's GLGraphics, its OpenGL renderer: draws onto a System.Drawing.Graphics in memory
// coordinates (the host applies the view's origin). The alpha arguments are the host's blending, drawn opaque here.
using System.Drawing;

namespace basic.OPENGL.Entities
{
    public class GLGraphics
    {
        private readonly Graphics g;

        public GLGraphics(Graphics g)
        {
            this.g = g;
        }

        public void DrawImage(BitmapGL image, int x, int y, int width, int height, float alpha)
        {
            g.DrawImage(image.bitmap, x, y, width, height);
        }

        public void FillPolygon(SolidBrushs brush, PointF[] points)
        {
            using (Brush b = new SolidBrush(brush.color)) g.FillPolygon(b, points);
        }

        public void DrawString(string text, Font font, Color color, float x, float y)
        {
            using (Brush b = new SolidBrush(color)) g.DrawString(text, font, b, x, y);
        }

        public void DrawString(string text, Font font, SolidBrushs brush, PointF point, float alpha)
        {
            DrawString(text, font, brush.color, point.X, point.Y);
        }

        public void FillEllipse(SolidBrushs brush, float x, float y, float width, float height)
        {
            using (Brush b = new SolidBrush(brush.color)) g.FillEllipse(b, x, y, width, height);
        }

        public void DrawEllipse(Color color, float x, float y, float width, float height)
        {
            using (Pen p = new Pen(color)) g.DrawEllipse(p, x, y, width, height);
        }

        public void DrawLine(Color color, float x1, float y1, float x2, float y2, float width)
        {
            using (Pen p = new Pen(color, width)) g.DrawLine(p, x1, y1, x2, y2);
        }
    }
}
