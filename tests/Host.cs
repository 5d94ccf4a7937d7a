using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using basic;
using basic.OPENGL.Entities;
using renvofen.micaps3;

namespace PUPRadar.Tests
{
    /// <summary>Joins the layer as the host does: the module folder registered, a map on a view, drawing through GLGraphics.</summary>
    public class Host : IDisposable
    {
        public const string ModuleKey = "RENVOFEN_MICAPS3_PUPRADAR";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly Control View = new Control { Width = 800, Height = 800 };
        public PUP Layer;

        public Host()
        {
            Directory.CreateDirectory(Dir);
            GlobalRes.DeployModual[ModuleKey] = Path.GetDirectoryName(typeof(PUP).Assembly.Location);
            GlobalRes.currentGraphics = View;
            GlobalRes.noMessageBox = true;
            Layer = new PUP();
            Layer.map = new Map { ViewWidget = View };
        }

        /// <summary>Draws the layer on an 800x800 view whose origin puts the site in the middle.</summary>
        public Bitmap Render()
        {
            Bitmap bmp = new Bitmap(800, 800);
            float x = 0, y = 0;
            Layer.map.MemTY(ProductFile.Lon, ProductFile.Lat, ref x, ref y);
            Layer.map.origin = new PointF(x - 400, y - 400);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.TranslateTransform(-Layer.map.origin.X, -Layer.map.origin.Y);
                Layer.Draw(new GLGraphics(g));
            }
            return bmp;
        }

        /// <summary>The view's pixel at a place given in km east and north of the site.</summary>
        public Color At(Bitmap view, double eastKm, double northKm)
        {
            double lat = ProductFile.Lat + northKm / 111.19;
            double lon = ProductFile.Lon + eastKm / (111.19 * Math.Cos(ProductFile.Lat * Math.PI / 180));
            float x = 0, y = 0;
            Layer.map.ScrTY((float)lon, (float)lat, ref x, ref y);
            return view.GetPixel((int)Math.Round(x), (int)Math.Round(y));
        }

        /// <summary>The view's pixel of a product position given in quarter km, placed as the layer places its marks.</summary>
        public Point Mark(int x, int y)
        {
            PointF p = Layer.reverseProjRadar(x / 4.0f, y / 4.0f, ProductFile.Lon, ProductFile.Lat);
            float mx = 0, my = 0;
            Layer.map.MemTY(p.X, p.Y, ref mx, ref my);
            return new Point((int)mx - (int)Layer.map.origin.X, (int)my - (int)Layer.map.origin.Y);
        }

        public void Dispose()
        {
            Layer.beforeDispose();
            View.Dispose();
            Directory.Delete(Dir, true);
        }
    }
}
