// Stand-in for the host workstation's BitmapGL: an image handed to its OpenGL renderer. It keeps the bitmap;
// GLGraphics.DrawImage places it.
using System.Drawing;

namespace basic.OPENGL.Entities
{
    public class BitmapGL
    {
        public Bitmap bitmap;

        public void LoadBmp(Bitmap bmp, Rectangle bounds)
        {
            bitmap = bmp;
        }

        /// <summary>Moves the host's texture; here DrawImage is given the place itself.</summary>
        public void Translate(int x, int y, int z)
        {
        }
    }
}
