/*
 * Writes one radial and one raster product with level 12 echo in a known place, reads them, and
 * samples the view drawn by Host.Render at km offsets from the site through Host.At. The radial
 * test also checks the property-sheet fields filled from the header.
 */
using System.Drawing;
using System.Linq;
using renvofen.micaps3;
using Xunit;

namespace PUPRadar.Tests
{
    public class RadarImageTests
    {
        private static readonly Color Echo = Color.FromArgb(254, 100, 94); // level 12 of the colour table

        /// <summary>
        /// Compares RGB only and ignores alpha.
        /// </summary>
        private static bool Near(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B;
        }

        [Fact]
        public void RadialProductFillsTheSheetAndDrawsTheEchoAtItsBearingAndRange()
        {
            using (Host host = new Host())
            {
                // The levels 0, 5, …, 75 are expected back unchanged as the sheet's labels for
                // code 19, and 55 is expected to show as 55dBZ.
                int[] levels = Enumerable.Range(0, 16).Select(i => i * 5).ToArray();
                string file = ProductFile.Write(host.Dir, "z19", 19,
                    ProductFile.Radial(230, (az, bin) => (az < 10 || az == 359) && bin >= 100 && bin < 130 ? 12 : 0), levels, 55);

                Assert.Equal("success", host.Layer.ReadFile(file));
                C_RadarPUP_Property sheet = (C_RadarPUP_Property)host.Layer.GetPropertyInstance();
                Assert.Equal("19", sheet.产品号);
                Assert.Equal("1公里", sheet.分辨率);
                Assert.Equal("9270", sheet.雷达站号);
                Assert.Equal("114度", sheet.站点经度);
                Assert.Equal("30度", sheet.站点纬度);
                Assert.Equal("0.5度", sheet.仰角);
                Assert.Equal("230公里", sheet.最大距离);
                Assert.Equal("55dBZ ", sheet.最大最小值);
                Assert.StartsWith(new System.DateTime(2026, 12, 13, 1, 0, 0).ToString(), sheet.体扫时间);
                Assert.Equal(levels.Select(l => l.ToString()), sheet.ClrLevel);
                // 色表13 holds the colour of level 12, so the colour names count from 1 while levels
                // count from 0.
                Assert.Equal(Echo.ToArgb(), sheet.色表13.ToArgb());

                Bitmap view = host.Render();
                // At 5 degrees and 115 km, the point is 115 × 0.087 ≈ 10 km east and 115 × 0.996 ≈
                // 114.5 km north, inside azimuths 0 to 9 and bins 100 to 129.
                Assert.True(Near(Echo, host.At(view, 115 * 0.087, 115 * 0.996)), "echo at 5 degrees, 115 km");
                // 2.5 km west at 125 km north lies just west of north, where azimuth 359 gives way
                // to 0.
                Assert.True(Near(Echo, host.At(view, -2.5, 125)), "echo between the last radial and the first");
                Assert.True(Near(Color.White, host.At(view, 115 * 0.087, -115 * 0.996)), "nothing at 175 degrees");
                Assert.True(Near(Color.White, host.At(view, 115, 0)), "nothing to the east");
            }
        }

        [Fact]
        public void RasterProductDrawsTheEchoWhereItsCellsLie()
        {
            using (Host host = new Host())
            {
                // 460 one-km rows around the site: rows 100-129 lie 101 to 130 km north, columns 220-239 around it.
                string file = ProductFile.Write(host.Dir, "z37", 37,
                    ProductFile.Raster(460, (row, col) => row >= 100 && row < 130 && col >= 220 && col < 240 ? 12 : 0));

                Assert.Equal("success", host.Layer.ReadFile(file));
                Assert.Equal("37", ((C_RadarPUP_Property)host.Layer.GetPropertyInstance()).产品号);
                Bitmap view = host.Render();
                Assert.True(Near(Echo, host.At(view, 0, 115)), "echo 115 km north");
                Assert.True(Near(Color.White, host.At(view, 0, -115)), "nothing 115 km south");

                // The host changes its projection: the next Draw reads the file again and makes a new image.
                object image = host.Layer.bitmapGL;
                host.Layer.map.projType = 1;
                host.Render();
                Assert.NotSame(image, host.Layer.bitmapGL);
            }
        }
    }
}
