/*
 * Drives the monitor by calling the layer's tick handler by hand. One test counts outline colours
 * on screen after single ticks. The other waits out the update interval and expects the newest
 * file in the folder to be read and the host to be told. Both set 监视显示 and then Render, which
 * starts the timer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using renvofen.micaps3;
using Xunit;

namespace PUPRadar.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// A code 19 product with level 12 in azimuths 20 to 59 and bins 60 to 119: the strong echo
        /// the monitor test expects to see outlined.
        /// </summary>
        private static string Product19(Host host, string name)
        {
            return ProductFile.Write(host.Dir, name, 19,
                ProductFile.Radial(230, (az, bin) => az >= 20 && az < 60 && bin >= 60 && bin < 120 ? 12 : 0));
        }

        /// <summary>
        /// Counts exact ARGB matches in a screen capture of the view, so the form must be shown and
        /// uncovered; the ticks are expected to draw on the view itself, not into a Render bitmap.
        /// </summary>
        private static int Count(Control view, Color color)
        {
            using (Bitmap shot = new Bitmap(view.Width, view.Height))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(view.PointToScreen(Point.Empty), Point.Empty, shot.Size);
                int n = 0;
                for (int x = 0; x < shot.Width; x++)
                    for (int y = 0; y < shot.Height; y++)
                        if (shot.GetPixel(x, y).ToArgb() == color.ToArgb()) n++;
                return n;
            }
        }

        [Fact]
        public void MonitorTickOutlinesStrongEchoesRedAndYellowInTurn()
        {
            using (Host host = new Host())
            using (Form form = new Form { ClientSize = new Size(800, 800) })
            {
                form.Controls.Add(host.View);
                // Showing the form and pumping events creates the view's handle and lets it paint
                // before anything is drawn on it.
                form.Show();
                Application.DoEvents();
                Assert.Equal("success", host.Layer.ReadFile(Product19(host, "26121300.000")));
                ((C_RadarPUP_Property)host.Layer.GetPropertyInstance()).监视显示 = true;
                host.Render();

                host.Layer.monitorTimer_tick(null, EventArgs.Empty);
                Assert.True(Count(host.View, Color.Yellow) > 20, "yellow outline");
                host.Layer.monitorTimer_tick(null, EventArgs.Empty);
                Assert.True(Count(host.View, Color.Red) > 20, "red outline");

                // Strong echo in every column of the image, and more than forty echo areas side by side
                // (4 km wide, 10 km apart, 20 to 30 km north of the site).
                Assert.Equal("success", host.Layer.ReadFile(ProductFile.Write(host.Dir, "26121301.000", 20, ProductFile.Radial(230, (az, bin) => 12))));
                Assert.Equal("success", host.Layer.ReadFile(ProductFile.Write(host.Dir, "26121302.000", 19, ProductFile.Radial(230, (az, bin) =>
                {
                    // From the bin and azimuth centres, x is km east shifted by 225 and y is km
                    // north; echo lies 20 to 30 km north where x mod 10 is below 4, giving 4 km
                    // strips about 45 times across x from 0 to about 454.
                    double r = bin + 0.5, a = (az + 0.5) * Math.PI / 180, x = r * Math.Sin(a) + 225, y = r * Math.Cos(a);
                    return y >= 20 && y < 30 && x >= 0 && x % 10 < 4 ? 12 : 0;
                }))));
            }
        }

        [Fact]
        public void AutoRefreshReadsTheNewestFileAndTellsTheHost()
        {
            using (Host host = new Host())
            {
                host.Layer.ReadFile(Product19(host, "26121300.000"));
                string newest = Product19(host, "26121306.000");
                C_RadarPUP_Property sheet = (C_RadarPUP_Property)host.Layer.GetPropertyInstance();
                sheet.监视显示 = true;
                sheet.更新时间 = 1;
                host.Render();
                string told = null;
                host.Layer.DataChanged += (what, parameter) => told = what + " " + parameter;

                // With 更新时间 at 1, these 120 ticks of 500 ms make exactly 60 s, and the host is not
                // expected to be told yet.
                for (int tick = 0; tick < 120; tick++) host.Layer.monitorTimer_tick(null, EventArgs.Empty);
                Assert.Null(told);
                host.Layer.monitorTimer_tick(null, EventArgs.Empty); // past one minute of 500 ms ticks
                // Concatenating a null parameter adds nothing, so this text only matches if the
                // word null itself is passed.
                Assert.Equal("CHANGED_DATA_BY_MYSELF null", told);
                // The refresh reads the file with the latest time in the folder, not the file read
                // first.
                Assert.Equal(newest, host.Layer.Description());
            }
        }
    }
}
