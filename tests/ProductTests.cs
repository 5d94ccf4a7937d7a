/*
 * Reads hand-made products through Host and checks what the layer makes of them: the wind-profile
 * window, storm-track marks on the rendered view, the property sheet filled from the module's
 * settings file, level labels, the per-product table of resolution, range and maximum, and the
 * "error" answer for files that are not products. The tests reassign shared GlobalRes members,
 * which each new Host sets again.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using renvofen.micaps3;
using Xunit;

namespace PUPRadar.Tests
{
    public class ProductTests
    {
        /// <summary>
        /// Looks for exact red at 3 by 3 points 1 km apart around the place, since thin marks and
        /// lines need not cover the one pixel.
        /// </summary>
        private static bool RedNear(Host host, Bitmap view, double eastKm, double northKm)
        {
            for (double e = -1; e <= 1; e++)
                for (double n = -1; n <= 1; n++)
                    if (host.At(view, eastKm + e, northKm + n).ToArgb() == Color.Red.ToArgb()) return true;
            return false;
        }

        [Fact]
        public void WindProfileOpensItsWindowInTheMapView()
        {
            using (Host host = new Host())
            {
                ProductFile layer = new ProductFile()
                    .H(10, 10, 6, 10, 300, 200, 300)      // a green line
                    .H(8, 10, 9, 100, 100).T("TEST")      // text
                    .H(4, 10, 4, 300, 300, 0, 100);       // a barb from the north, 100 knots
                string file = ProductFile.Write(host.Dir, "z48", 48, layer);

                Assert.Equal("error", host.Layer.ReadFile(file)); // the first commit's answer: there is nothing to Draw

                // The window is expected as the one AutoShow child of the view that Host
                // registered as GlobalRes.currentGraphics.
                AutoShow window = host.View.Controls.OfType<AutoShow>().Single();
                Assert.Equal(file, window.Text);
                Assert.True(window.Visible);
                Bitmap profile = (Bitmap)window.BackgroundImage;
                Assert.Equal(new Size(800, 600), profile.Size);
                Assert.Equal(Color.FromArgb(0, 234, 0).ToArgb(), profile.GetPixel(100, 300).ToArgb());
                Assert.Equal(Color.FromArgb(30, 38, 208).ToArgb(), profile.GetPixel(300, 290).ToArgb());
                // For the text, only some non-black pixel in the 30 by 12 box at (100, 100) is
                // required, so font details do not matter.
                Assert.Contains(Enumerable.Range(100, 30).SelectMany(x => Enumerable.Range(100, 12).Select(y => profile.GetPixel(x, y))),
                    c => c.ToArgb() != Color.Black.ToArgb());
                Assert.Equal(Color.FromArgb(192, 192, 254).ToArgb(), profile.GetPixel(525, 277).ToArgb()); // legend entry 2
            }
        }

        [Fact]
        public void StormTracksDrawIdsPastAndForecastPositions()
        {
            using (Host host = new Host())
            {
                // Positions in quarter km: the storm 50 km north, its past 20 km west of it, its forecast 20 km east.
                ProductFile layer = new ProductFile()
                    .H(15, 6, 0, -200).T("A0")
                    .H(23, 20).H(2, 4, -80, -200).H(6, 8, -80, -200, 0, -200)
                    .H(24, 20).H(2, 4, 80, -200).H(6, 8, 0, -200, 80, -200);
                string file = ProductFile.Write(host.Dir, "z58", 58, layer);

                Assert.Equal("success", host.Layer.ReadFile(file));
                Bitmap view = host.Render();
                // The mark at (0, -200) quarter km lands 0 km east and 50 km north; the tracks are
                // checked halfway between it and the positions 20 km either side.
                Assert.True(RedNear(host, view, 0, 50), "storm id mark");
                Assert.True(RedNear(host, view, -20, 50), "past position");
                Assert.True(RedNear(host, view, -10, 50), "past track");
                Assert.True(RedNear(host, view, 20, 50), "forecast position");
                Assert.True(RedNear(host, view, 10, 50), "forecast track");
                // This catches a flipped y axis, which would put every mark 50 km south.
                Assert.False(RedNear(host, view, 0, -50), "nothing to the south");
            }
        }

        [Fact]
        public void PropertySheetReadsTheModuleSettings()
        {
            using (Host host = new Host())
            using (PropertyGrid grid = new PropertyGrid())
            {
                grid.SelectedObject = host.Layer.GetPropertyInstance();
                C_RadarPUP_Property sheet = Assert.IsType<C_RadarPUP_Property>(grid.SelectedObject);
                // These are the values expected when the module folder is the assembly's own.
                Assert.Equal(40, sheet.监视数值);
                Assert.True(sheet.自动更新);
                Assert.Equal(10, sheet.更新时间);
                Assert.False(sheet.监视显示);

                // A settings file without the auto-update entry keeps auto-update on.
                File.WriteAllText(Path.Combine(host.Dir, "radar.ini"), "[报警]\n强度=30\n更新间隔=5\n");
                GlobalRes.DeployModual[Host.ModuleKey] = host.Dir;
                // A new layer is made after re-registering the folder, so its sheet reads the file
                // that is now there.
                sheet = (C_RadarPUP_Property)new PUP().GetPropertyInstance();
                Assert.Equal(new object[] { 30, true, 5 }, new object[] { sheet.监视数值, sheet.自动更新, sheet.更新时间 });

                // With no module folder registered, the sheet keeps its defaults.
                GlobalRes.DeployModual.Remove(Host.ModuleKey);
                sheet = (C_RadarPUP_Property)new PUP().GetPropertyInstance();
                Assert.Equal(new object[] { 40, true, 10 }, new object[] { sheet.监视数值, sheet.自动更新, sheet.更新时间 });
            }
        }

        [Theory]
        [InlineData(19, "10")]
        [InlineData(27, "5.14")]
        [InlineData(41, "3.048")]
        [InlineData(78, "12.7")]
        public void LevelLabelsScaleByProductAndShowTheirFlags(int code, string ten)
        {
            using (Host host = new Host())
            {
                // Halfwords with the top bit set give the special labels by their low bits (0 to 3
                // give BLANK, TH, ND, RF); 0x0800, 0x0400, 0x0200 and 0x0100 prefix >, <, + and -;
                // the rest holds the value 10.
                int[] levels = { 0x8000, 0x8001, 0x8002, 0x8003, 0x0800 | 10, 0x0400 | 10, 0x0200 | 10, 0x0100 | 10,
                    10, 10, 10, 10, 10, 10, 10, 10 };
                host.Layer.ReadFile(ProductFile.Write(host.Dir, "levels", code, null, levels));
                string[] labels = ((C_RadarPUP_Property)host.Layer.GetPropertyInstance()).ClrLevel;
                // Only the first nine labels are compared; the value 10 is shown as 10 for code
                // 19, times 0.514 for 27, times 0.3048 for 41 and times 1.27 for 78.
                Assert.Equal(new[] { "BLANK", "TH", "ND", "RF", ">" + ten, "<" + ten, "+" + ten, "-" + ten, ten }, labels.Take(9));
            }
        }

        [Theory]
        [InlineData(19, "1公里", "230公里", "100dBZ ")]
        [InlineData(20, "2公里", "460公里", "100dBZ ")]
        [InlineData(21, "4公里", "460公里", "100dBZ ")]
        [InlineData(27, "1公里", "230公里", "51.4 0米/秒")]
        [InlineData(30, "1公里", "230公里", "100米/秒 ")]
        [InlineData(38, "4公里", "460公里", "100dBZ ")]
        [InlineData(41, "4公里", "230公里", "30.48公里")]
        [InlineData(57, "4公里", "230公里", "100公斤/平方米 ")]
        [InlineData(58, "1公里", "460公里", "")]
        [InlineData(59, "1公里", "230公里", "")]
        [InlineData(80, "2公里", "230公里", "254毫米 ")]
        [InlineData(110, "1公里", "230公里", "100dBZ ")]
        public void ProductTableGivesResolutionRangeAndMaximum(int code, string res, string range, string max)
        {
            using (Host host = new Host())
            {
                // The file has no symbology block and its answer is not checked; the sheet is
                // still expected to be filled from the header, with 100 giving 30.48 for code 41
                // and 254 for code 80.
                host.Layer.ReadFile(ProductFile.Write(host.Dir, "table", code, null, null, 100));
                C_RadarPUP_Property sheet = (C_RadarPUP_Property)host.Layer.GetPropertyInstance();
                Assert.Equal(code.ToString(), sheet.产品号);
                Assert.Equal(res, sheet.分辨率);
                Assert.Equal(range, sheet.最大距离);
                Assert.Equal(max, sheet.最大最小值);
                // Of these codes, only 110 gives its elevation as a height.
                Assert.Equal(code == 110 ? "高度=0.5公里" : "0.5度", sheet.仰角);
            }
        }

        [Fact]
        public void WhatIsNotAProductAnswersError()
        {
            using (Host host = new Host())
            {
                StringWriter log = new StringWriter();
                GlobalRes.micapsLog = log;
                // Draw before any read writes the error line to GlobalRes.micapsLog; the static
                // writer is reset afterwards so later tests do not write to it.
                host.Render(); // nothing read yet: Draw logs and draws nothing
                Assert.Contains("LOG 99_雷达资料错误", log.ToString());
                GlobalRes.micapsLog = null;

                string text = Path.Combine(host.Dir, "notes.txt");
                File.WriteAllText(text, "not a radar product");
                ProductFile sti = new ProductFile().H(15, 6, 0, 0).T("A0");
                string cut = ProductFile.Write(host.Dir, "cut", 58, sti);
                // Keeps the 120-byte head, the 16-byte block header and only the first two
                // halfwords of the storm-id packet, cutting off the rest of it.
                File.WriteAllBytes(cut, File.ReadAllBytes(cut).Take(120 + 16 + 4).ToArray());

                Assert.Equal("error", host.Layer.ReadFile(Path.Combine(host.Dir, "missing")));
                Assert.Equal("error", host.Layer.ReadFile(text));
                // A raster packet under the radial code 19, and a radial packet under code 37,
                // which RadarImageTests reads as raster, are both refused.
                Assert.Equal("error", host.Layer.ReadFile(ProductFile.Write(host.Dir, "r", 19, ProductFile.Raster(4, (r, c) => 0))));
                Assert.Equal("error", host.Layer.ReadFile(ProductFile.Write(host.Dir, "g", 37, ProductFile.Radial(4, (a, b) => 0))));
                Assert.Equal("error", host.Layer.ReadFile(ProductFile.Write(host.Dir, "s", 58, null)));
                Assert.Equal("error", host.Layer.ReadFile(cut));
            }
        }
    }
}
