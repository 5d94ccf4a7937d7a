// Stand-in for the host workstation's SolidBrushs: a fill colour for its OpenGL renderer.
using System.Drawing;

namespace basic.OPENGL.Entities
{
    public class SolidBrushs
    {
        public Color color;

        public SolidBrushs(Color color)
        {
            this.color = color;
        }
    }
}
