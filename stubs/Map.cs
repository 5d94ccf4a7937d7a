// Stand-in for the host workstation's map (C_ChartBase.map): a plain longitude/latitude plane, north up, with
// pixelsPerDegree memory pixels to a degree; the host sets the view's origin in memory pixels.
using System.Drawing;
using System.Windows.Forms;

namespace basic
{
    public class Map
    {
        public int projType;
        public Control ViewWidget;
        public float pixelsPerDegree = 100;
        public PointF origin;

        public void MemTY(float lon, float lat, ref float x, ref float y)
        {
            x = (lon + 180) * pixelsPerDegree;
            y = (90 - lat) * pixelsPerDegree;
        }

        public void RevMemTY(float x, float y, ref float lon, ref float lat)
        {
            lon = x / pixelsPerDegree - 180;
            lat = 90 - y / pixelsPerDegree;
        }

        public void ScrTY(float lon, float lat, ref float x, ref float y)
        {
            MemTY(lon, lat, ref x, ref y);
            x -= origin.X;
            y -= origin.Y;
        }
    }
}
