/*
 * Renders small product layers through a Host and checks pixel colours at fixed offsets from each
 * mark's screen position, pinning how hail probabilities, mesocyclone circles and TVS triangles
 * are drawn and that id text appears. Each test builds a ProductFile, passes it through Load,
 * which must read it successfully before rendering, then maps layer coordinates to pixels with
 * host.Mark so every offset is relative to a mark.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace PUPRadar.Tests
{
    public class StormMarkTests
    {
        /// <summary>
        /// Offsets are bitmap pixels from the mark; GetPixel throws if the sum falls outside the
        /// bitmap, so every offset used must stay inside the rendered view.
        /// </summary>
        private static Color Pixel(Bitmap view, Point p, int dx, int dy)
        {
            return view.GetPixel(p.X + dx, p.Y + dy);
        }

        /// <summary>
        /// Scans the box to the right of and below p, dx 0 to 15 and dy 0 to 13, and returns true
        /// at the first non-white pixel, so it assumes a white background wherever no text is
        /// drawn.
        /// </summary>
        private static bool Written(Bitmap view, Point p)
        {
            return Enumerable.Range(0, 16).Any(dx => Enumerable.Range(0, 14).Any(dy => Pixel(view, p, dx, dy).ToArgb() != Color.White.ToArgb()));
        }

        private static Bitmap Load(Host host, int code, ProductFile layer)
        {
            // The read must return success before rendering, so a failed read stops the test here
            // rather than at a later pixel check.
            Assert.Equal("success", host.Layer.ReadFile(ProductFile.Write(host.Dir, "z" + code, code, layer)));
            return host.Render();
        }

        [Fact]
        public void HailTrianglesAreFilledOrOutlinedByTheirProbabilities()
        {
            using (Host host = new Host())
            {
                // Storms 40 km apart along a line 60 km north: (probability of hail, probability of severe hail).
                int[][] storms = { new[] { 0, 60 }, new[] { 0, 40 }, new[] { 60, 0 }, new[] { 40, 0 }, new[] { 20, 20 } };
                ProductFile layer = new ProductFile();
                // For i from 0 to 4, i * 160 - 320 gives x = -320, -160, 0, 160, 320; each storm
                // also gets an id record at y -200 with text H0 to H4.
                for (int i = 0; i < storms.Length; i++)
                    layer.H(19, 10, i * 160 - 320, -240, storms[i][0], storms[i][1], 2).H(15, 6, i * 160 - 320, -200).T("H" + i);
                Bitmap view = Load(host, 59, layer);
                int green = Color.Green.ToArgb();
                // Uses the same coordinates as the triangles, so p[i] is storm i's mark.
                Point[] p = Enumerable.Range(0, storms.Length).Select(i => host.Mark(i * 160 - 320, -240)).ToArray();

                Assert.Equal(green, Pixel(view, p[0], -8, 10).ToArgb());   // severe >= 50: large, filled
                Assert.Equal(green, Pixel(view, p[1], -8, 14).ToArgb());   // severe >= 30: large, outlined
                // Sampling one storm at two rows separates outline from fill: the edge row is
                // green while the interior row is not.
                Assert.NotEqual(green, Pixel(view, p[1], -8, 10).ToArgb());
                Assert.Equal(green, Pixel(view, p[2], -6, 8).ToArgb());    // hail >= 50: small, filled
                Assert.NotEqual(green, Pixel(view, p[2], -8, 13).ToArgb());
                Assert.Equal(green, Pixel(view, p[3], -6, 12).ToArgb());   // hail >= 30: small, outlined
                Assert.NotEqual(green, Pixel(view, p[3], -6, 8).ToArgb());
                // Range(-16, 17) yields dx -16 through 0, scanning the row 12 pixels below storm 4
                // for any green.
                Assert.DoesNotContain(Enumerable.Range(-16, 17), dx => Pixel(view, p[4], dx, 12).ToArgb() == green); // below 30: none
                // Only the first storm's id position is checked.
                Assert.True(Written(view, host.Mark(-320, -200)), "storm id");
            }
        }

        [Fact]
        public void MesocycloneDrawsFilledAndShearCirclesAndIds()
        {
            using (Host host = new Host())
            {
                ProductFile layer = new ProductFile()
                    .H(3, 6, 0, -200, 5)                        // filled circle of radius 5, 50 km north
                    .H(11, 6, 200, -200, 40)                    // shear circle of radius 10, 50 km north-east
                    .H(15, 6, -200, -200).T("M1");              // id 50 km north-west
                Bitmap view = Load(host, 60, layer);
                int red = Color.Red.ToArgb();
                Point circle = host.Mark(0, -200), shear = host.Mark(200, -200);

                // Red at the centre and 3 pixels right but not 8 pixels right brackets the
                // radius-5 fill.
                Assert.Equal(red, Pixel(view, circle, 0, 0).ToArgb());
                Assert.Equal(red, Pixel(view, circle, 3, 0).ToArgb());
                Assert.NotEqual(red, Pixel(view, circle, 8, 0).ToArgb());
                // Red 10 pixels above the centre but not at the centre shows the shear circle is
                // an outline only.
                Assert.Equal(red, Pixel(view, shear, 0, -10).ToArgb());
                Assert.NotEqual(red, Pixel(view, shear, 0, 0).ToArgb());
                Assert.True(Written(view, host.Mark(-200, -200)), "mesocyclone id");
            }
        }

        [Fact]
        public void TvsDrawsItsTriangleAndId()
        {
            using (Host host = new Host())
            {
                ProductFile layer = new ProductFile().H(12, 4, 120, -120).H(15, 6, -120, -120).T("T1");
                Bitmap view = Load(host, 61, layer);
                Point tvs = host.Mark(120, -120);

                // Pink 4 pixels below the mark but not 4 above pins which side of the mark the
                // triangle occupies.
                Assert.Equal(Color.Pink.ToArgb(), Pixel(view, tvs, 0, 4).ToArgb());
                Assert.NotEqual(Color.Pink.ToArgb(), Pixel(view, tvs, 0, -4).ToArgb());
                Assert.True(Written(view, host.Mark(-120, -120)), "TVS id");
            }
        }
    }
}
