/*
 * Checks the layer's members that the host calls, through Host: times taken from file names, the
 * search for the file nearest a time, the entry in the layer list, the description after a read,
 * starting and stopping the monitor timer, and the radar-plane projections. Each test gets a fresh
 * temporary folder and layer from Host and disposes them at its end.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using basic;
using renvofen.micaps3;
using Xunit;

namespace PUPRadar.Tests
{
    public class LayerTests
    {
        [Fact]
        public void TimeComesFromTheFileNameAndTheNearestFileIsFound()
        {
            using (Host host = new Host())
            {
                DateTime basetime;
                int minutes;
                // The eight-digit stem gives the base time (yy mm dd hh) and the extension 003
                // counts as 180 minutes, so the time returned is three hours past the base time.
                Assert.Equal(new DateTime(2026, 12, 13, 9, 0, 0),
                    host.Layer.getDateTimeFromFilename(Path.Combine(host.Dir, "26121306.003"), out basetime, out minutes));
                Assert.Equal(new DateTime(2026, 12, 13, 6, 0, 0), basetime);
                Assert.Equal(180, minutes);
                // A name that is not a time gives the default DateTime and -1 minutes, not an
                // exception.
                Assert.Equal(new DateTime(1, 1, 1), host.Layer.getDateTimeFromFilename("radar.ini", out basetime, out minutes));
                Assert.Equal(-1, minutes);

                foreach (string name in new[] { "26121300.000", "26121306.000", "26121312.000" })
                    File.WriteAllText(Path.Combine(host.Dir, name), "");
                double interval;
                // The files are six hours apart and the wanted time is one hour past the middle
                // one, so the middle file is closest at 60 minutes; the name passed in gives the
                // folder, and its own time does not win.
                string nearest = host.Layer.getFilenameByTimeInterval(Path.Combine(host.Dir, "26121300.000"), 0,
                    new DateTime(2026, 12, 13, 7, 0, 0), out interval);
                Assert.Equal(Path.Combine(host.Dir, "26121306.000"), nearest);
                Assert.Equal(60, interval);

                // A file whose name is not a time is left out of the search and leaves the answer
                // unchanged.
                File.WriteAllText(Path.Combine(host.Dir, "readme"), "");
                Assert.Equal(nearest, host.Layer.getFilenameByTimeInterval(nearest, 0, new DateTime(2026, 12, 13, 7, 0, 0), out interval));
            }
        }

        [Fact]
        public void LayerRegistersDescribesItsFileAndStopsItsTimer()
        {
            using (Host host = new Host())
            {
                ArrayList layers = new ArrayList();
                host.Layer.AddLayer(layers);
                LayerZOrder entry = Assert.IsType<LayerZOrder>(Assert.Single(layers));
                Assert.Same(host.Layer, entry.obj);
                Assert.Equal(21, entry.zOrder);
                Assert.Equal(21, host.Layer.Z_Order);

                string file = ProductFile.Write(host.Dir, "z19", 19, ProductFile.Radial(230, (az, bin) => 0));
                host.Layer.ReadFile(file);
                Assert.Equal(file, host.Layer.Description());

                ((C_RadarPUP_Property)host.Layer.GetPropertyInstance()).监视显示 = true;
                host.Render();
                // The timer is reached by reflection through its private field name, so renaming
                // that field breaks this test.
                Timer timer = (Timer)typeof(PUP).GetField("monitorTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Layer);
                Assert.True(timer.Enabled);
                host.Layer.beforeDispose();
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void RadarPlaneProjectionsInvertEachOther()
        {
            using (Host host = new Host())
            {
                PointF p = host.Layer.ProjRadar(115.2f, 30.9f, ProductFile.Lon, ProductFile.Lat);
                // The radar plane's y axis grows southward: a point north-east of the site gets x
                // > 0 and y < 0.
                Assert.True(p.X > 0 && p.Y < 0, "north-east lies at x > 0, y < 0");
                PointF back = host.Layer.reverseProjRadar(p.X, p.Y, ProductFile.Lon, ProductFile.Lat);
                Assert.Equal(115.2f, back.X, 3);
                Assert.Equal(30.9f, back.Y, 3);

                PointF q = host.Layer.reverseProjRadar(-50, 100, ProductFile.Lon, ProductFile.Lat);
                PointF forth = host.Layer.ProjRadar(q.X, q.Y, ProductFile.Lon, ProductFile.Lat);
                Assert.Equal(-50f, forth.X, 1);
                Assert.Equal(100f, forth.Y, 1);
            }
        }
    }
}
