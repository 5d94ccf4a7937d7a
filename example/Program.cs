// Plays the host workstation: opens the PUP product file named on the command line in a window with a map view and the
// layer's property sheet, joining the layer as the host does.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using basic;
using basic.OPENGL.Entities;
using renvofen.micaps3;

namespace PUPRadarHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The layer looks up its settings folder under this key; pointing it at the assembly's
            // folder makes it read the settings deployed beside it.
            GlobalRes.DeployModual["RENVOFEN_MICAPS3_PUPRADAR"] = Path.GetDirectoryName(typeof(PUP).Assembly.Location);
            GlobalRes.micapsLog = Console.Out;

            Control view = new Control { Dock = DockStyle.Fill, BackColor = Color.White };
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Right, Width = 320 };
            Form form = new Form { ClientSize = new Size(1120, 800) };
            form.Controls.Add(view);
            form.Controls.Add(grid);
            // The layer takes this control as the host's view, and a wind-profile product opens
            // its window as a child of it.
            GlobalRes.currentGraphics = view;

            PUP layer = new PUP();
            layer.map = new Map { ViewWidget = view };
            ArrayList layers = new ArrayList();
            layer.AddLayer(layers);
            // Without an argument, args[0] throws before any window opens; the ReadFile answer,
            // such as "error", goes to the console.
            Console.WriteLine(layer.ReadFile(args[0]));
            form.Text = layer.Description();
            grid.SelectedObject = layer.GetPropertyInstance();

            view.Paint += (sender, e) =>
            {
                float x = 0, y = 0;
                // Centres the site: at 100 pixels a degree, a site at 114° E, 30° N lies at memory
                // (29400, 6000), so the 800 by 800 view left of the grid gets origin (29000,
                // 5600).
                layer.map.MemTY(layer.m_OutHead.fSiteLon, layer.m_OutHead.fSiteLan, ref x, ref y);
                layer.map.origin = new PointF(x - view.Width / 2, y - view.Height / 2);
                e.Graphics.TranslateTransform(-layer.map.origin.X, -layer.map.origin.Y);
                layer.Draw(new GLGraphics(e.Graphics));
            };
            grid.PropertyValueChanged += (sender, e) => view.Invalidate();
            layer.DataChanged += (what, parameter) =>
            {
                view.Invalidate();
                grid.Refresh();
            };
            // beforeDispose stops the layer's monitor timer, so it no longer ticks once the window
            // is gone.
            form.FormClosed += (sender, e) => layer.beforeDispose();
            Application.Run(form);
        }
    }
}
