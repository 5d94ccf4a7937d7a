/*
 * Loads a radar product file whose header and blocks are stored big-endian, and turns it into
 * either a bitmap placed on the map or a set of vector symbols drawn through GLGraphics. ReadFile
 * reads the 120-byte header with ReadFileHeader and derives site, time and elevation values into
 * m_OutHead. GetRangeRes then picks a range, a bin size and a decoding mode. GetData either
 * run-length decodes radial or raster data and renders a bitmap in map coordinates, or copies one
 * symbol layer into commbuff for the Draw* methods to parse on every frame. Draw depends on
 * fScale, m_left, m_top and m_bmp or commbuff, so it needs a successful ReadFile first. For
 * products 19 and 20 the radial renderer also traces outlines of strong echoes; a half-second
 * timer flashes them on the view and can reload the newest file in the folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using basic.OPENGL.Entities;
using basic;

namespace renvofen.micaps3
{
    /// <summary>
    /// Chart layer for one product file. It holds the parsed header, the decoded grid, the rendered
    /// bitmap and its placement, and it announces its own reloads through DataChanged.
    /// </summary>
    public class PUP : C_ChartBase, IDataChangedBySelf
    {
        /// <summary>
        /// Header of a raster packet, eleven big-endian halfwords read in this order by
        /// ReadRasterData; nRowNum sizes griddata and nPackFormat must be 2.
        /// </summary>
        public struct RASTERPACK
        {
            public ushort nFlag0;
            public ushort nFlag1;
            public ushort nFlag2;
            public short nIStart;
            public short nJStart;
            public ushort nXScale;
            public ushort nXFraction;
            public ushort nYScale;
            public ushort nYFraction;
            public ushort nRowNum;
            public ushort nPackFormat;
        }
        /// <summary>
        /// Header of a radial packet, seven halfwords read in this order by ReadRadialData;
        /// nNumofRadial and nCountofRangeBin size radialdata and azarray, and nFlag0 must equal
        /// 0xAF1F or decoding stops.
        /// </summary>
        public struct RADIALPACK
        {
            public ushort nFlag0;
            public ushort nIndexofFirstRange;
            public ushort nCountofRangeBin;
            public short nIStart;
            public short nJStart;
            public ushort nScale;
            public ushort nNumofRadial;
        }
        /// <summary>
        /// Fixed file header filled field by field by ReadFileHeader. Its fields add up to 120
        /// bytes, counting nDataLevel as 16 halfwords, which is why the radial and raster readers
        /// start their block parse at byte 120. nDataLevel must be allocated with 16 entries before
        /// the header is read.
        /// </summary>
        public struct PUP_HEAD
        {
            public short nMsgCode;
            public ushort nMsgDate;
            public uint nMsgTime;
            public uint nMsgLen;
            public ushort nMsgSId;
            public ushort nMsgDId;
            public ushort nBlockNum;
            public ushort nBlockDiv;
            public int nLatitude;
            public int nLongitude;
            public short nHeight;
            public short nProCode;
            public ushort nOperMode;
            public ushort nVcp;
            public ushort nSeqNum;
            public ushort nVsNum;
            public ushort nScanDate;
            public int nScanTime;
            public ushort nGenDate;
            public int nGenTime;
            public short nProdef1;
            public short nProdef2;
            public ushort nEleNumber;
            public short nProdef3;
            public short[] nDataLevel;
            public short nProdef4;
            public short nProdef5;
            public short nProdef6;
            public short nProdef7;
            public short nProdef8;
            public short nProdef9;
            public short nProdef10;
            public ushort nNumofMap;
            public uint nOffsetToSym;
            public uint nOffsetToGraphic;
            public uint nOffsetToTabular;
        }
        /// <summary>
        /// Values derived from PUP_HEAD in ReadFile, plus nRan in kilometres, fRes and nFlag from
        /// GetRangeRes; rendering, drawing and the property panel all read from here.
        /// </summary>
        public struct OUT_HEAD
        {
            public Int32 nFlag;
            public float fSiteLon;
            public float fSiteLan;
            public float fSiteAlt;
            public Int32 nProCode;
            public Int32 nSiteCode;
            public DateTime VcpTime;
            public int nVcpNum;
            public int nRan;
            public float fRes;
            public float fEl;
        };
        /// <summary>
        /// Block header as parsed before the first layer: divider, block id (every reader here
        /// requires 1), a 32-bit length assembled from four bytes, and the layer count.
        /// </summary>
        public struct GRAPHICBLOCK
        {
            public short nGraDiv;
            public short nBlockId;
            public int nBlockLen;
            public ushort nLayerNum;
        }
        /// <summary>
        /// One outline point together with the bitmap column it was found in; GetRadialBmp uses i
        /// to decide how far back to scan when it closes an outline.
        /// </summary>
        public struct stPt
        {
            public PointF ptTemp;
            public int i;
        };

        #region 字段
        /// <summary>
        /// Static, so setting Z_Order on any instance changes the drawing order of every PUP layer
        /// at once.
        /// </summary>
        protected static int z_order = 21;
        /// <summary>
        /// Live settings and display object returned by GetPropertyInstance. ReadFile writes the
        /// display strings into it, and the constructor, Draw and the timer read their switches
        /// from it.
        /// </summary>
        private C_RadarPUP_Property pupProperty = new C_RadarPUP_Property();
        public event DataChangedBySelf DataChanged;
        /// <summary>
        /// Decoding modes that GetRangeRes stores in m_OutHead.nFlag and GetData switches on.
        /// </summary>
        public const int RASTER = 0;
        public const int RADIAL = 1;
        public const int STI = 2;
        public const int HIINDEX = 3;
        public const int M_INFO = 4;
        public const int TVS = 5;

        public OUT_HEAD m_OutHead;
        public PUP_HEAD m_PupHead;

        /// <summary>
        /// Sixteen legend labels built by ReadDataLevel, one for each colour index.
        /// </summary>
        private string[] m_DataLevel;

        /// <summary>
        /// Sixteen colours indexed by the 4-bit level held in each run-length code; entry 0 is the
        /// colour the bitmap builders later make transparent.
        /// </summary>
        public Color[] m_ClrTable;
        

        /// <summary>
        /// Decoded levels indexed [radial, range bin]; griddata holds raster products as [row,
        /// column].
        /// </summary>
        public byte[,] radialdata;
        public byte[,] griddata;
        /// <summary>
        /// Start azimuth of each radial in degrees, kept in file order for GetAzIndex.
        /// </summary>
        public float[] azarray;
        /// <summary>
        /// m_bmp is the rendered image and bitmapGL its texture. Draw builds the texture lazily and
        /// ReadFile clears it, so each new file is uploaded once.
        /// </summary>
        public Bitmap m_bmp;
        public BitmapGL bitmapGL;
        /// <summary>
        /// Pixel size of m_bmp, divided by fScale in Draw to get the image's size in map units.
        /// </summary>
        private int bmpWidth;
        private int bmpHeight;
        /// <summary>
        /// Offset from the site's map position to the bitmap's minX/minY corner, fixed at render
        /// time so that Draw can place the image relative to the site.
        /// </summary>
        public float m_left;
        public float m_top;
        /// <summary>
        /// Bitmap pixels per map unit; Draw logs and skips drawing when it is 0 or NaN.
        /// </summary>
        public float fScale;
        /// <summary>
        /// Map-coordinate bounding box of the four points nRan km east, west, north and south of
        /// the site, recomputed by each bitmap builder.
        /// </summary>
        public float maxX;
        public float maxY;
        public float minX;
        public float minY;

        /// <summary>
        /// WinForms timer, so its ticks run on the UI thread and the handler may draw on the view
        /// control directly.
        /// </summary>
        private System.Windows.Forms.Timer monitorTimer = new System.Windows.Forms.Timer();
        #endregion
        #region 新增 20110407
        /// <summary>
        /// Raw bytes of the first symbol layer, filled by GetHiBuff or GetStiBuff and parsed again
        /// on every Draw of products 58 to 61.
        /// </summary>
        private byte[] commbuff;
        /// <summary>
        /// Count of outline areas built by GetRadialBmp. Areas are numbered from 1, and area 0 only
        /// holds the raw upper-edge points.
        /// </summary>
        private int nArea = 0;
        /// <summary>
        /// Point count per outline area; with 200 slots, areas 1 to 199 fit.
        /// </summary>
        private int[] nPoint;
        /// <summary>
        /// Level threshold compared with the decoded 4-bit levels when outlines are traced.
        /// </summary>
        private int Intensity;
        /// <summary>
        /// Written by every GetRadialData call with the position of the last pixel sampled;
        /// GetRadialBmp reads them right after IsSuccessive returns.
        /// </summary>
        private float lonScr;
        private float latScr;
        /// <summary>
        /// Tick counter whose parity picks the outline colour.
        /// </summary>
        private int timerOrder = 0;
        /// <summary>
        /// Outline points indexed [point, area]; the first column of the area index is the scratch
        /// list of upper-edge points.
        /// </summary>
        private stPt[,] PT;
        /// <summary>
        /// The map.projType in force when the bitmap was built; Draw rereads the file when the
        /// current projection differs.
        /// </summary>
        private int projID;
        /// <summary>
        /// Milliseconds accumulated since the last check for a newer file.
        /// </summary>
        private int sumRefreashTime = 0;
        private bool autoRefreashFile = true;
        private int autoRefreashFileTime = 10;
        #endregion
        /// <summary>
        /// Sets up the sixteen-entry colour and label arrays and a stopped 500 ms timer, and
        /// derives Intensity from the property settings. For example, 监视数值 30 gives (30 + 10) / 5 =
        /// 8 in integer arithmetic.
        /// </summary>
        public PUP()
        {
            base.DeadDateTime = DateTime.MinValue;
            m_ClrTable = new Color[16];
            m_DataLevel = new string[16];
            monitorTimer.Enabled = false;
            monitorTimer.Interval = 500;
            monitorTimer.Tick += monitorTimer_tick;
            autoRefreashFile = pupProperty.自动更新;
            autoRefreashFileTime = pupProperty.更新时间;
            Intensity = (pupProperty.监视数值 + 10) / 5;
        }
        /// <summary>
        /// 在切换为非当前操作，并在从缓存中移走之前，
        /// 请先做些必要的处理，如关闭窗口、停止动画或关闭动画窗口等。比如动画窗口。
        /// </summary>
        public override void beforeDispose()
        {
            // The timer must be stopped here, because its tick handler keeps drawing on the view
            // and may reload files for as long as it runs.
            monitorTimer.Stop();
            monitorTimer.Enabled = false;
        }
        #region 字节转换
        /// <summary>
        /// Swaps the two bytes of a 16-bit value, turning a BinaryReader little-endian read into
        /// the file's big-endian value: 0x1234 becomes 0x3412.
        /// </summary>
        private ushort ChangeWord(ushort nValue)
        {
            byte pValue1, pValue2;
            pValue1 = (byte)(nValue / 256);
            pValue2 = (byte)(nValue % 256);
            return (ushort)(pValue2 * 256 + pValue1);
        }
        /// <summary>
        /// Reverses all four bytes by swapping the 16-bit halves and then each half's bytes:
        /// 0x11223344 becomes 0x44332211.
        /// </summary>
        private uint ChangeDWord(uint nValue)
        {
            ushort pValue1, pValue2;
            pValue1 = ChangeWord((ushort)(nValue / (256 * 256)));
            pValue2 = ChangeWord((ushort)(nValue % (256 * 256)));
            return pValue2 * (256u * 256u) + pValue1;
        }
        #endregion
        #region 实现基类方法
        public override int Z_Order
        {
            get
            {
                return z_order;
            }
            set
            {
                z_order = value;
            }
        }

        /// <summary>
        /// 在资料列表中添加自己
        /// </summary>
        /// <param name="list"></param>
        public override void AddLayer(System.Collections.ArrayList list)
        {
            // Adds a LayerZOrder entry that pairs this object with the shared z_order.
            LayerZOrder o = new LayerZOrder();
            o.obj = this;
            o.zOrder = z_order;
            list.Add(o);
        }

        /// <summary>
        /// Parses a 12-character file name. Characters 0–7 hold a two-digit year (plus 2000),
        /// month, day and hour, character 8 is ignored, and characters 9–11 hold a three-digit
        /// forecast hour. A name ending in 012 at hour HH sets basetime to HH on that day and
        /// fcstminutes to 720, and returns a time twelve hours later. Other lengths return
        /// DateTime.MinValue with fcstminutes -1. An invalid date such as month 13 throws after
        /// fcstminutes is set, so the result is MinValue while fcstminutes keeps the parsed value.
        /// </summary>
        public override DateTime getDateTimeFromFilename(string filename, out DateTime basetime, out int fcstminutes)
        {
            DateTime a = DateTime.MinValue;
            // Keeps the part after the last directory separator; with no separator LastIndexOf
            // gives -1 and the whole string is used.
            string s = filename.Substring(filename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            basetime = DateTime.MinValue;
            fcstminutes = -1;
            if (s.Length == 12)
            {
                try
                {
                    int year = Convert.ToInt32(s.Substring(0, 2)) + 2000;
                    int month = Convert.ToInt32(s.Substring(2, 2));
                    int day = Convert.ToInt32(s.Substring(4, 2));
                    int hour = Convert.ToInt32(s.Substring(6, 2));
                    int fcsthour = Convert.ToInt32(s.Substring(9, 3));
                    fcstminutes = fcsthour * 60;
                    a = new DateTime(year, month, day);
                    a = a.AddHours(hour);
                    basetime = a;
                    a = a.AddHours(fcsthour);

                }
                catch (Exception)
                { }
            }
            return a;
        }
        /// <summary>
        /// Scans every file in the same folder, sorted by name, and returns the one whose parsed
        /// time is nearest to specialTime in absolute minutes, storing that distance in
        /// realInterval. Names that don't parse are skipped. Only a strictly smaller distance
        /// replaces the best, so on a tie the earlier name is kept. With no parsable file the
        /// result is "--" and realInterval is TimeSpan.MaxValue in minutes.
        /// </summary>
        public override string getFilenameByTimeInterval(string fullPathFile, int prevOrNext, DateTime specialTime, out double realInterval)
        {
            string dir = fullPathFile.Substring(0, fullPathFile.LastIndexOf(Path.DirectorySeparatorChar));
            string[] files = Directory.GetFiles(dir, "*.*");
            Array.Sort(files);
            DateTime dt2;
            DateTime dt3;
            string filename = "--";
            int fcst;
            TimeSpan t2;
            double range = TimeSpan.MaxValue.TotalMinutes;
            double range2;

            for (int i = 0; i < files.Length; i++)
            {
                dt2 = getDateTimeFromFilename(files[i], out dt3, out fcst);
                if (dt2 == DateTime.MinValue)
                {
                    continue;
                }
                t2 = dt2 - specialTime;
                range2 = t2.TotalMinutes;
                if (range2 < 0)
                {
                    range2 = -range2;
                }
                if (range > range2)
                {
                    range = range2;
                    filename = files[i];
                }

            }
            realInterval = range;
            return filename;
        }

        /// <summary>
        /// Products 58 to 61 are drawn as symbols parsed from commbuff and return early. Any other
        /// product draws the cached bitmap at the site's current map position. Parsing errors in
        /// commbuff surface as IndexOutOfRangeException or OverflowException and are logged instead
        /// of propagating.
        /// </summary>
        public override void Draw(GLGraphics g)
        {
            try
            {
                if (m_OutHead.nProCode == 58)
                {
                    DrawStiInfo(g);
                    return;
                }
                if (m_OutHead.nProCode == 59)
                {
                    DrawHiInfo(g);
                    return;
                }
                if (m_OutHead.nProCode == 61)
                {
                    DrawTvsInfo(g);
                    return;
                }
                if (m_OutHead.nProCode == 60)
                {
                    DrawMInfo(g);
                    return;
                }
            }
            catch (IndexOutOfRangeException)
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误 Draw (commbuff)");
                return;
            }
            catch (OverflowException)
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误 Draw (commbuff)");
                return;
            }
            // The bitmap is built in the map's coordinate space, so a change of projection since
            // the last load needs a full reread, which also clears bitmapGL.
            if (projID != map.projType) { ReadFile(cb_filename); }

            float x, y, xx = 0, yy = 0;
            // xx and yy receive the site's map position under the current view.
            map.MemTY(m_OutHead.fSiteLon, m_OutHead.fSiteLan, ref xx, ref yy);
            if (fScale == Single.NaN)
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误 Line 620  Draw (fScale==isNaN)");
                return;
            }
            if (Single.IsNaN(fScale))
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误 Line 620  Draw (fScale==isNaN)");
                return;
            }
            if (fScale == 0)
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误 Line 620  Draw (fScale==isNaN)");
                return;
            }
            // Converts the bitmap's pixel size to map units; for example, a 500×460 bitmap with
            // fScale 5 covers 100×92 units.
            float width = bmpWidth / fScale;
            float height = bmpHeight / fScale;
            // m_left was set to the site's x minus minX at render time, so x here equals minX when
            // the site's map position is unchanged, putting the image's corner at the bounding-box
            // corner.
            x = xx - m_left;
            y = yy - m_top;

            // The texture is uploaded once per loaded file; later frames reuse it until ReadFile
            // clears bitmapGL.
            if (bitmapGL == null)
            {
                bitmapGL = new BitmapGL();
                bitmapGL.LoadBmp(m_bmp, new Rectangle(0, 0, (int)width, (int)height));
                bitmapGL.Translate((int)x, (int)y, 0);
            }
            g.DrawImage(bitmapGL, (int)x, (int)y, (int)width, (int)height, 1f);

            #region 动态播放数据
            // Flashing runs only for products 19, 20 and 37 with 监视显示 on. Each such Draw also
            // zeroes sumRefreashTime, restarting the countdown to the next check for a newer file.
            // Every other case stops the timer.
            if (pupProperty.产品号 == "19" || pupProperty.产品号 == "20" || pupProperty.产品号 == "37")
            {
                if (pupProperty.监视显示)
                {
                    monitorTimer.Enabled = true;
                    monitorTimer.Start();
                    sumRefreashTime = 0;
                    return;
                }
            }
            monitorTimer.Enabled = false;
            monitorTimer.Stop();
            #endregion
        }

        /// <summary>
        /// Loads one file and rebuilds all derived state. It returns "success" or "error", and any
        /// exception closes the stream and yields "error".
        /// </summary>
        public override string ReadFile(string filename)
        {
            // bitmapGL, projID and cb_filename are updated before decoding, so Draw and the timer
            // see the new file and projection even when decoding fails later.
            bitmapGL = null;
            projID = map.projType;
            cb_filename = filename;
            cb_fileType = 13;
            FileStream fs = null;

            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // ReadFileHeader writes into nDataLevel, so the array must exist before the header
                // read.
                m_PupHead.nDataLevel = new short[16];

                ReadFileHeader(ref br, ref m_PupHead);
                // The header was consumed through the reader. Rewinding reads the whole file,
                // header included, into buffData, so block offsets count from byte 0 of the
                // buffer.
                fs.Seek(0, SeekOrigin.Begin);
                Int32 wLength = (Int32)fs.Length;
                byte[] buffData = new byte[wLength];
                br.Read(buffData, 0, wLength);
                br.Close();
                fs.Close();

                // Scales header integers: height by 0.3048 into the metres shown later, and
                // latitude and longitude from thousandths of a degree, so 39900 becomes 39.9.
                m_OutHead.fSiteAlt = m_PupHead.nHeight * 0.3048f;
                m_OutHead.fSiteLan = m_PupHead.nLatitude / 1000.0f;
                m_OutHead.fSiteLon = m_PupHead.nLongitude / 1000.0f;
                // nScanDate counts days with 1 meaning the parsed epoch day, hence the minus one;
                // nScanTime is then added as seconds.
                m_OutHead.VcpTime = DateTime.Parse("1970-1-1").AddDays(m_PupHead.nScanDate - 1);
                m_OutHead.VcpTime = m_OutHead.VcpTime.AddSeconds(m_PupHead.nScanTime);
                m_OutHead.nVcpNum = m_PupHead.nVcp;
                m_OutHead.nProCode = m_PupHead.nProCode;
                m_OutHead.nSiteCode = m_PupHead.nMsgSId;
                // nProdef3 is kept in tenths, so 5 becomes 0.5; for product 110 the same value is
                // relabelled as a height below.
                m_OutHead.fEl = m_PupHead.nProdef3 / 10f;

                ReadDataLevel(ref m_PupHead, ref m_DataLevel);

                bool hasData = false;
                short nProCode = m_PupHead.nProCode;
                // Order matters here. GetRangeRes sets the nRan, fRes and nFlag used by the
                // property strings below and by GetData, and GetClrTable fills the colours used
                // when the bitmaps are built.
                GetRangeRes(nProCode, ref m_OutHead);
                GetClrTable(nProCode, ref m_ClrTable);

                #region 生成PUP图像信息
                pupProperty.产品号 = m_OutHead.nProCode.ToString();
                pupProperty.分辨率 = m_OutHead.fRes.ToString() + "公里";
                pupProperty.雷达站号 = m_OutHead.nSiteCode.ToString();
                pupProperty.体扫时间 = m_OutHead.VcpTime.ToString() + "(世界时间)";
                pupProperty.站点经度 = m_OutHead.fSiteLon.ToString() + "度";
                pupProperty.站点纬度 = m_OutHead.fSiteLan.ToString() + "度";
                pupProperty.站点高度 = m_OutHead.fSiteAlt.ToString() + "米";
                pupProperty.仰角 = m_OutHead.fEl.ToString() + "度";
                pupProperty.最大距离 = m_OutHead.nRan.ToString() + "公里";
                pupProperty.ClrLevel = m_DataLevel;
                pupProperty.ClrTable = m_ClrTable;
                #endregion
                #region 读取数据
                // Product 48 is not placed on the map. ReadVwp renders a standalone 800×600 image
                // shown in an AutoShow child of the view, and the method then returns "error"
                // without calling GetData.
                if (m_OutHead.nProCode == 48)
                {
                    Bitmap bmpVad = ReadVwp(ref buffData);
                    AutoShow f = new AutoShow();
                    f.TopLevel = false;
                    f.Parent = map.ViewWidget;
                    f.loadbmp(bmpVad);
                    f.setcaption(filename);
                    f.Show();

                    hasData = true;
                    f.BringToFront();
                    return "error";
                }
                if (m_OutHead.nProCode == 110)
                {
                    pupProperty.仰角 = "高度=" + m_OutHead.fEl + "公里"; 
                }
                // GetData fills radialdata, griddata or commbuff according to nFlag, and builds
                // m_bmp in the first two cases.
                hasData = GetData(ref buffData);
                if (!hasData)
                    return "error";
                return "success";
                #endregion
            }
            catch (Exception)
            {
                if (fs != null) fs.Close();
                return "error";
            }
        }

        /// <summary>
        /// Divides packet coordinates by 4, treats them as site-centred kilometres for
        /// reverseProjRadar, and converts the result to integer map positions with map.MemTY. For
        /// example, (40, -80) becomes an offset of 10 km east and 20 km north.
        /// </summary>
        private Point GetmapPos(int x, int y)
        {
            PointF p = reverseProjRadar(x / 4.0f, y / 4.0f, m_OutHead.fSiteLon, m_OutHead.fSiteLan);
            float xscr = 0, yscr = 0;
            map.MemTY(p.X, p.Y, ref xscr, ref yscr);
            return new Point((int)xscr, (int)yscr);
        }

        /// <summary>
        /// Draws the symbology layer into a new 800×600 black bitmap. Packets of type 10 (coloured
        /// line sets), 8 (text) and 4 (wind barbs) are drawn at their raw pixel coordinates,
        /// followed by a column of header text and a five-colour legend at x = 520. The blank image
        /// is returned early when the symbology offset is 0 or when the block divider, block id or
        /// layer divider is not -1, 1 or -1. wLength counts the bytes consumed in the layer and
        /// ends the loop at nLayerLen.
        /// </summary>
        private Bitmap ReadVwp(ref byte[] buff)
        {
            Bitmap bmp = new Bitmap(800, 600, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics gp = Graphics.FromImage(bmp);
            Font aFonthandl = new Font("system", 10);
            Brush aBrusthandl = new SolidBrush(Color.Black);
            Pen aPen;

            gp.FillRectangle(aBrusthandl, 0, 0, 800, 600);
            aPen = new Pen(Color.Pink, 1);
            short nType;
            short nColor;
            short nStartX, nStartY, nEndX, nEndY;
            ushort nLenth;
            short i = 0;
            int j;
            uint nOffset = 0, nOffsetf;
            short nX, nY;
            short nBlockDiv;
            short nBlockId;
            short nLayerDiv, nLayerNum;
            int nLayerLen;
            char[] str;
            short nCol;
            string drawStr;
            int i2;
            short nValue;
            float fArrayX, fArrayY;

            uint wLength = 0;
            nOffsetf = m_PupHead.nOffsetToSym;
            // The header gives this offset in halfwords; doubling it gives a byte index into buff,
            // the same conversion GetHiBuff and GetStiBuff use.
            nOffsetf *= 2;
            if (nOffsetf == 0) return bmp;
            nOffset = nOffsetf;
            nBlockDiv = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            if (nBlockDiv != -1) return bmp;
            nBlockId = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            if (nBlockId != 1) return bmp;
            // Skips the four-byte block length.
            nOffset += 4;
            nLayerNum = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            nLayerDiv = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            if (nLayerDiv != -1) return bmp;
            // Builds a 32-bit big-endian length from four bytes.
            nLayerLen = (buff[nOffset] * 256 + buff[nOffset + 1]) * 256 * 256 + buff[nOffset + 2] * 256 + buff[nOffset + 3]; nOffset += 4;
            wLength = 0;
            while (wLength < nLayerLen)
            {
                nType = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                // A type other than 10, 8 or 4 consumes only its two type bytes, so the next
                // halfword is read as a new type.
                if (nType == 10)
                {
                    nLenth = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nColor = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    // nLenth includes the two colour bytes, and each line takes eight bytes for
                    // its start and end points, so an nLenth of 18 gives two lines.
                    for (j = 0; j < (nLenth - 2) / 8; j++)
                    {
                        nStartX = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                        nStartY = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                        nEndX = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                        nEndY = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;

                        gp.DrawLine(aPen = new Pen(m_ClrTable[nColor]), nStartX, nStartY, nEndX, nEndY);

                    }
                }
                else if (nType == 8)
                {
                    nLenth = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nColor = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nX = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nY = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    // nLenth covers the colour, x and y (six bytes) plus the text, with each byte
                    // taken as one char.
                    str = new char[nLenth - 6];
                    for (j = 0; j < nLenth - 6; j++)
                    {
                        str[j] = (char)buff[nOffset]; nOffset++; wLength++;
                    }

                    drawStr = new string(str);

                    gp.DrawString(drawStr, aFonthandl, aBrusthandl = new SolidBrush(m_ClrTable[nColor]), nX, nY);
                }
                else if (nType == 4)
                {
                    // Skips the packet length. A barb has a fixed layout: colour, position,
                    // direction in degrees, then speed.
                    nOffset += 2; wLength += 2;
                    nColor = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nX = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nY = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nCol = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    nValue = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2; wLength += 2;
                    // Scales the speed by 0.514 and rounds by truncation: a raw 50 gives 25.7 +
                    // 0.5 = 26.2, stored as 26.
                    nValue = (short)(nValue * 0.514 + 0.5);

                    aPen = new Pen(m_ClrTable[nColor]);
                    aBrusthandl = new SolidBrush(m_ClrTable[nColor]);

                    // Ten points along the shaft, at 20, 18, down to 2 pixels from the station in
                    // the barb direction, measured clockwise from straight up; x[0] is the far
                    // end.
                    float[] x = new float[10];
                    float[] y = new float[10];
                    for (i2 = 0; i2 < 10; i2++)
                    {
                        x[i2] = (float)(nX + (20 - i2 * 2) * Math.Cos(Math.PI / 2 - (nCol / 180.0 * Math.PI)));
                        y[i2] = (float)(nY - (20 - i2 * 2) * Math.Sin(Math.PI / 2 - (nCol / 180.0 * Math.PI)));
                    }

                    gp.DrawLine(aPen, nX, nY, x[0], y[0]);

                    // A speed of 26 gives one filled triangle (26 / 20), one long tick (6 / 4) and
                    // one short tick (6 % 4 / 2). Every triangle shares the same tip, 25.6 pixels
                    // out and turned by atan 0.8, and uses shaft points i and i + 2.
                    i2 = nValue / 20;
                    for (i = 0; i < i2; i++)
                    {
                        fArrayX = (float)(nX + (20 - 0) * 1.28 * Math.Cos(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.8))));
                        fArrayY = (float)(nY - (20 - 0) * 1.28 * Math.Sin(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.8))));

                        PointF[] aPointf = new PointF[3];
                        aPointf[0].X = fArrayX; aPointf[0].Y = fArrayY;
                        aPointf[1].X = x[i]; aPointf[1].Y = y[i];
                        aPointf[2].X = x[i + 2]; aPointf[2].Y = y[i + 2];
                        gp.FillPolygon(new SolidBrush(m_ClrTable[nColor]), aPointf);
                    }
                    // With no triangle, -2 makes the long ticks start at shaft point 0, the far
                    // end; otherwise they start just past the points used by the triangles.
                    if (i2 == 0) i2 = -2;

                    int i1;
                    i1 = nValue % 20 / 4;
                    for (i = 0; i < i1; i++)
                    {
                        fArrayX = (float)(nX + (20 - (i + 2 + i2) * 2) * 1.28 * Math.Cos(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.8))));
                        fArrayY = (float)(nY - (20 - (i + 2 + i2) * 2) * 1.28 * Math.Sin(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.8))));
                        gp.DrawLine(aPen, x[i + i2 + 2], y[i + i2 + 2], fArrayX, fArrayY);
                    }
                    int i3;
                    i3 = nValue % 20 % 4 / 2;
                    for (i = 0; i < i3; i++)
                    {
                        // Short ticks use a shorter offset at a smaller angle (1.13 and atan 0.4)
                        // and continue along the shaft after the long ticks.
                        fArrayX = (float)(nX + (20 - (i + 2 + i2 + i1) * 2) * 1.13 * Math.Cos(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.4))));
                        fArrayY = (float)(nY - (20 - (i + 2 + i2 + i1) * 2) * 1.13 * Math.Sin(Math.PI / 2 - (nCol / 180.0 * Math.PI + Math.Atan(0.4))));
                        gp.DrawLine(aPen, x[i + i2 + i1 + 2], y[i + i2 + i1 + 2], fArrayX, fArrayY);
                    }
                }
            }

            drawStr = "VAD Wind Profile";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 0.0F);

            drawStr = "VWP(48)";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 20.0F);

            // Same date decoding as ReadFile: day 1 is the epoch day.
            DateTime tt = DateTime.Parse("1970-1-1");
            DateTime tm;
            tm = tt.AddDays(m_PupHead.nScanDate - 1);
            tm = tm.AddSeconds(m_PupHead.nScanTime);

            drawStr = "Date:"; drawStr += tm.ToLongDateString();
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 40.0F);

            drawStr = "Time:"; drawStr += tm.ToLongTimeString();
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 60.0F);

            drawStr = "RDA:" + m_PupHead.nMsgDId;
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 80.0F);

            drawStr = "Height:" + (m_PupHead.nHeight * 0.3048) + "米";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 100.0F);

            drawStr = "Lon:" + (m_PupHead.nLongitude / 1000.0) + "度";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 120.0F);

            drawStr = "Lat:" + (m_PupHead.nLatitude / 1000.0) + "度";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 140.0F);

            drawStr = "VCP:" + m_PupHead.nVcp;
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 160.0F);

            fArrayX = m_PupHead.nProdef6 * 0.003048f;
            drawStr = "Alt:" + fArrayX;
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 180.0F);

            fArrayX = m_PupHead.nProdef4 * 0.514f;
            drawStr = "Max:" + m_PupHead.nProdef5 + "deg " + fArrayX + "米/秒";
            gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 200.0F);

            drawStr = "单位：米/秒 RMS"; gp.DrawString(drawStr, aFonthandl, aBrusthandl, 520, 220.0F);

            Rectangle aRect = new Rectangle();
            // Legend squares for colour indices 0 to 4, labelled 0, 2, 4, 6 and 8.
            for (i = 0; i < 5; i++)
            {
                aBrusthandl = new SolidBrush(m_ClrTable[i]);
                aRect.X = 520; aRect.Y = 240 + i * 16; aRect.Height = 16; aRect.Width = 16;
                gp.FillRectangle(aBrusthandl, aRect);
                aBrusthandl = new SolidBrush(Color.White);
                gp.DrawString((i * 2).ToString(), aFonthandl, aBrusthandl, aRect.Right, aRect.Top);
            }
            gp.Dispose();
            aPen.Dispose();
            aFonthandl.Dispose();
            return bmp;

        }

        /// <summary>
        /// Dispatches on nFlag; a value outside the six modes returns true without decoding
        /// anything.
        /// </summary>
        private bool GetData(ref byte[] buff)
        {
            switch (m_OutHead.nFlag)
            {
                case RADIAL:
                    {
                        return ReadRadialData(ref buff);
                    }
                case RASTER:
                    {
                        return ReadRasterData(ref buff);
                    }
                case STI:
                    {
                        return GetStiBuff(ref buff);
                    }
                case HIINDEX:
                    {
                        return GetHiBuff(ref buff);
                    }
                case TVS:
                    {
                        return GetTvsBuff(ref buff);
                    }
                case M_INFO:
                    {
                        return GetMBuff(ref buff);
                    }
            }
            return true;
        }

        /// <summary>
        /// DrawMInfo reads the same single-layer copy that GetHiBuff makes.
        /// </summary>
        private bool GetMBuff(ref byte[] buff)
        {
            return GetHiBuff(ref buff);
        }

        /// <summary>
        /// DrawTvsInfo reads the same single-layer copy that GetHiBuff makes.
        /// </summary>
        private bool GetTvsBuff(ref byte[] buff)
        {
            return GetHiBuff(ref buff);
        }

        /// <summary>
        /// Copies the first layer of the symbology block into commbuff. It reads the block header
        /// at twice nOffsetToSym, requires block id 1, skips the layer divider, reads the layer
        /// length and copies that many bytes. It returns false for a zero offset, another block id,
        /// or a length greater than the bytes left. An offset past the end of buff throws, and
        /// ReadFile turns that into "error". Later layers are not read.
        /// </summary>
        private bool GetHiBuff(ref byte[] buff)
        {
            uint nLayerLen;
            uint nOffset = 0;
            uint nOffsetf;
            GRAPHICBLOCK gb;
            nOffsetf = m_PupHead.nOffsetToSym;
            nOffsetf *= 2;
            if (nOffsetf == 0) return false;
            nOffset = nOffsetf;
            gb.nGraDiv = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            gb.nBlockId = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            gb.nBlockLen = (buff[nOffset] * 256 + buff[nOffset + 1]) * 256 * 256 + buff[nOffset + 2] * 256 + buff[nOffset + 3];
            nOffset += 4;
            gb.nLayerNum = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            if (gb.nBlockId != 1)
                return false;
            ushort nDivider = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]);
            nOffset += 2;
            nLayerLen = (uint)((buff[nOffset] * 256 + buff[nOffset + 1]) * 256 * 256 + buff[nOffset + 2] * 256 + buff[nOffset + 3]);
            nOffset += 4;
            // Rejects a layer that would run past the end of the file before Array.Copy is called.
            if (nLayerLen > buff.Length - nOffset) return false;
            commbuff = new byte[nLayerLen];
            Array.Copy(buff, nOffset, commbuff, 0, nLayerLen);
            if (commbuff == null) return false;
            return true;
        }

        /// <summary>
        /// Parses exactly as GetHiBuff does, filling commbuff for DrawStiInfo.
        /// </summary>
        private bool GetStiBuff(ref byte[] buff)
        {
            uint nLayerLen;
            uint nOffset = 0;
            uint nOffsetf;
            GRAPHICBLOCK gb;
            nOffsetf = m_PupHead.nOffsetToSym;
            nOffsetf *= 2;
            if (nOffsetf == 0) return false;
            nOffset = nOffsetf;
            gb.nGraDiv = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            gb.nBlockId = (short)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            gb.nBlockLen = (buff[nOffset] * 256 + buff[nOffset + 1]) * 256 * 256 + buff[nOffset + 2] * 256 + buff[nOffset + 3];
            nOffset += 4;
            gb.nLayerNum = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]); nOffset += 2;
            if (gb.nBlockId != 1)
                return false;
            ushort nDivider = (ushort)(buff[nOffset] * 256 + buff[nOffset + 1]);
            nOffset += 2;
            nLayerLen = (uint)((buff[nOffset] * 256 + buff[nOffset + 1]) * 256 * 256 + buff[nOffset + 2] * 256 + buff[nOffset + 3]);
            nOffset += 4;
            if (nLayerLen > buff.Length - nOffset) return false;
            commbuff = new byte[nLayerLen];
            Array.Copy(buff, nOffset, commbuff, 0, nLayerLen);
            if (commbuff == null) return false;
            return true;
        }

        /// <summary>
        /// Parses commbuff packet by packet on each frame. Type 12 fills a pink triangle 12 wide
        /// and 14 tall at the packet position, and type 15 draws its text there. All positions pass
        /// through GetmapPos. Any other type consumes only its type halfword. A truncated buffer
        /// throws IndexOutOfRangeException, which Draw catches.
        /// </summary>
        private bool DrawTvsInfo(GLGraphics g)
        {
            Font aFonthandl = new Font("arial", 10);
            SolidBrushs aBrusthandl = new SolidBrushs(Color.Pink);
            Pen aPen;
            aPen = new Pen(Color.Pink, 1);
            char[] str;
            if (commbuff == null) return false;
            ushort j;
            int it;
            ushort end;
            ushort nLen;
            ushort nType;
            short nX, nY;

            // end is the layer length cast to ushort; each packet starts with a two-byte type.
            end = (ushort)commbuff.Length;
            it = 0;
            while (it < end)
            {
                nType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                if (nType == 12)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    PointF p = GetmapPos(nX, nY);
                    PointF[] aPointf = new PointF[3];
                    aPointf[0].X = p.X - 6; aPointf[0].Y = p.Y;
                    aPointf[1].X = p.X; aPointf[1].Y = p.Y + 14;
                    aPointf[2].X = p.X + 6; aPointf[2].Y = p.Y;
                    g.FillPolygon(aBrusthandl, aPointf);
                }
                else if (nType == 15)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    // nLen counts the four position bytes plus the text bytes. The text is read as
                    // single-byte chars and the cursor then moves past it.
                    str = new char[nLen - 4];
                    for (j = 0; j < nLen - 4; j++)
                    {
                        str[j] = (char)commbuff[it + j];
                    }
                    it += (ushort)(nLen - 4);
                    string drawStr = new string(str);

                    PointF pp = GetmapPos(nX, nY);
                    g.DrawString(drawStr, aFonthandl, aBrusthandl.color, pp.X, pp.Y);
                }

            }

            return true;

        }

        /// <summary>
        /// Type 3 fills a red circle of radius nMax around its position. Type 11 holds nLen / 6
        /// circles, each given as x, y and a size that is divided by 4 for the radius. Type 15
        /// draws green text. For example, a type 11 packet with nLen 12 draws two circles.
        /// </summary>
        private bool DrawMInfo(GLGraphics g)
        {
            Font aFonthandl = new Font("arial", 10);
            SolidBrushs aBrusthandl = new SolidBrushs(Color.Green);
            SolidBrushs bBrushhandl = new SolidBrushs(Color.Red);
            Pen aPen;
            aPen = new Pen(Color.Red, 1);
            char[] str;
            if (commbuff == null)
            {
                if (GlobalRes.micapsLog != null) GlobalRes.micapsLog.WriteLine("LOG 99_雷达资料错误--commbuff is null Line 950");
                return false;
            }
            ushort nLen;
            ushort j, l;
            int it;
            short nX, nY;
            ushort nType;
            ushort end;
            short nDist;
            short nMax;
            end = (ushort)commbuff.Length;
            it = 0;
            while (it < end)
            {
                nType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                if (nType == 3)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nMax = (short)(commbuff[it] * 256 + commbuff[it + 1]);
                    it += 2;
                    PointF p = GetmapPos(nX, nY);
                    g.FillEllipse(bBrushhandl, p.X - nMax, p.Y - nMax, nMax * 2, nMax * 2);
                }
                else if (nType == 11)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    int iHisLineNum;
                    iHisLineNum = nLen / 6;
                    for (l = 0; l < iHisLineNum; l++)
                    {
                        nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                        nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                        nDist = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                        // A stored size of 40 gives a radius of 10, so the circle is 20 across.
                        nDist = (short)(nDist / 4);
                        PointF p = GetmapPos(nX, nY);
                        g.DrawEllipse(aPen.Color, p.X - nDist, p.Y - nDist, nDist * 2, nDist * 2);

                    }
                }
                else if (nType == 15)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    str = new char[nLen - 4];
                    for (j = 0; j < nLen - 4; j++)
                    {
                        str[j] = (char)commbuff[it + j];
                    }
                    it += (ushort)(nLen - 4);
                    string drawStr = new string(str);

                    PointF p = GetmapPos(nX, nY);
                    g.DrawString(drawStr, aFonthandl, aBrusthandl, p, 1f);
                }

            }

            return true;
        }

        /// <summary>
        /// Type 19 draws one triangle per packet. A large triangle (16 wide, 14 tall) is filled
        /// when nMesoMax is at least 50 and outlined when it is at least 30. Failing both, a
        /// smaller 12×12 triangle is filled or outlined by the same thresholds applied to
        /// nMesoType. When both values are below 30 nothing is drawn. Type 15 draws green text.
        /// </summary>
        private bool DrawHiInfo(GLGraphics g)
        {
            Font aFonthandl = new Font("arial", 10);
            SolidBrushs aBrusthandl = new SolidBrushs(Color.Green);

            Pen aPen;
            aPen = new Pen(Color.Green, 1);
            char[] str;

            if (commbuff == null) return false;

            ushort nLen;
            ushort j;
            int it;
            short nX, nY;

            ushort end;
            ushort nType;
            short nMesoMax, nMesoType;

            end = (ushort)commbuff.Length;
            it = 0;
            while (it < end)
            {
                nType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                if (nType == 19)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nMesoType = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nMesoMax = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    // Skips one more halfword, which ends the type-19 packet.
                    it += 2;

                    PointF p = GetmapPos(nX, nY);
                    PointF[] aPointf = new PointF[3];
                    aPointf[0].X = p.X - 8; aPointf[0].Y = p.Y;
                    aPointf[1].X = p.X - 16; aPointf[1].Y = p.Y + 14;
                    aPointf[2].X = p.X; aPointf[2].Y = p.Y + 14;
                    PointF[] bPointf = new PointF[3];
                    bPointf[0].X = p.X - 6; bPointf[0].Y = p.Y;
                    bPointf[1].X = p.X - 12; bPointf[1].Y = p.Y + 12;
                    bPointf[2].X = p.X; bPointf[2].Y = p.Y + 12;
                    if (nMesoMax >= 50)
                    {
                        g.FillPolygon(aBrusthandl, aPointf);
                    }
                    else if (nMesoMax >= 30)
                    {
                        g.DrawLine(aPen.Color, aPointf[0].X, aPointf[0].Y, aPointf[1].X, aPointf[1].Y, aPen.Width);
                        g.DrawLine(aPen.Color, aPointf[1].X, aPointf[1].Y, aPointf[2].X, aPointf[2].Y, aPen.Width);
                        g.DrawLine(aPen.Color, aPointf[2].X, aPointf[2].Y, aPointf[0].X, aPointf[0].Y,aPen.Width);
                    }
                    else if (nMesoType >= 50)
                    {
                        g.FillPolygon(aBrusthandl, bPointf);
                    }
                    else if (nMesoType >= 30)
                    {
                        g.DrawLine(aPen.Color, bPointf[0].X, bPointf[0].Y, bPointf[1].X, bPointf[1].Y,aPen.Width);
                        g.DrawLine(aPen.Color, bPointf[1].X, bPointf[1].Y, bPointf[2].X, bPointf[2].Y, aPen.Width);
                        g.DrawLine(aPen.Color, bPointf[2].X, bPointf[2].Y, bPointf[0].X, bPointf[0].Y, aPen.Width);
                    }
                }
                else if (nType == 15)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    str = new char[nLen - 4];
                    for (j = 0; j < nLen - 4; j++)
                    {
                        str[j] = (char)commbuff[it + j];
                    }
                    it += (ushort)(nLen - 4);
                    string drawStr = new string(str);
                    PointF p = GetmapPos(nX, nY);
                    g.DrawString(drawStr, aFonthandl, aBrusthandl.color, p.X, p.Y);
                }
            }

            return true;
        }

        /// <summary>
        /// Type 15 marks its position with an 8-unit circle, a small X and its text. Types 23 and
        /// 24 are containers whose nLen bytes hold sub-packets: subtype 2 draws a filled diamond
        /// under 23 or a plus under 24, subtype 6 draws a polyline, and subtype 25 is skipped as 8
        /// bytes. Type 2 is read only to move the cursor past it.
        /// </summary>
        private bool DrawStiInfo(GLGraphics g)
        {
            Font aFonthandl = new Font("arial", 10);
            SolidBrushs aBrusthandl = new SolidBrushs(Color.Red);
            Pen aPen;
            aPen = new Pen(Color.Red, 1);
            char[] str;
            if (commbuff == null) return false;
            ushort nLen;
            ushort i;
            int it;
            short nX, nY;
            ushort nSubType;
            ushort nType;
            ushort nVectorLen;
            ushort nPosLen;

            ushort end;

            end = (ushort)commbuff.Length;
            it = 0;
            while (it < end)
            {
                nType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                if (nType == 2)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    str = new char[nLen - 4];
                    for (i = 0; i < nLen - 4; i++)
                    {
                        str[i] = (char)commbuff[it + i];
                    }
                    it += (ushort)(nLen - 4);

                    string drawStr = new string(str);

                    PointF p = GetmapPos(nX, nY);
                }
                else if (nType == 15)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                    nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    str = new char[nLen - 4];
                    for (i = 0; i < nLen - 4; i++)
                    {
                        str[i] = (char)commbuff[it + i];
                    }
                    it += (ushort)(nLen - 4);

                    string drawStr = new string(str);

                    PointF p = GetmapPos(nX, nY);
                    g.DrawEllipse(aPen.Color, p.X - 4, p.Y - 4, 8, 8);

                    PointF aPointst, aPointed;
                    aPointst = new PointF();
                    aPointed = new PointF();
                    aPointst.X = p.X - 2; aPointst.Y = p.Y - 2;
                    aPointed.X = p.X + 2; aPointed.Y = p.Y + 2;
                    g.DrawLine(aPen.Color, aPointst.X, aPointst.Y, aPointed.X, aPointed.Y,aPen.Width);
                    aPointst.X = p.X + 2; aPointst.Y = p.Y - 2;
                    aPointed.X = p.X - 2; aPointed.Y = p.Y + 2;
                    g.DrawLine(aPen.Color, aPointst.X, aPointst.Y, aPointed.X, aPointed.Y, aPen.Width);
                    g.DrawString(drawStr, aFonthandl, aBrusthandl.color, p.X, p.Y);

                }
                else if (nType == 23)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    // blockEnd fixes the container's end before nLen is reused by the sub-packets.
                    // An unknown subtype advances only two bytes.
                    for (uint blockEnd = (uint)it + (uint)nLen; it < blockEnd; )
                    {
                        nSubType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                        if (nSubType == 2)
                        {
                            nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                            nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                            nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                            str = new char[nLen - 4];
                            for (i = 0; i < nLen - 4; i++)
                            {
                                str[i] = (char)commbuff[it + i];
                            }
                            it += (ushort)(nLen - 4);

                            string drawStr = new string(str);

                            PointF p = GetmapPos(nX, nY);
                            PointF[] aPointf = new PointF[4];
                            aPointf[0].X = p.X - 4; aPointf[0].Y = p.Y;
                            aPointf[1].X = p.X; aPointf[1].Y = p.Y - 4;
                            aPointf[2].X = p.X + 4; aPointf[2].Y = p.Y;
                            aPointf[3].X = p.X; aPointf[3].Y = p.Y + 4;
                            g.FillPolygon(aBrusthandl, aPointf);
                        }
                        else if (nSubType == 25)
                        {
                            it += 8;
                        }
                        else if (nSubType == 6)
                        {
                            // Each point takes four bytes, so an nVectorLen of 12 gives three
                            // points and two segments.
                            nVectorLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                            nPosLen = (ushort)(nVectorLen / 4);
                            Point[] nPoints = new Point[nPosLen];
                            for (i = 0; i < nPosLen; i++)
                            {
                                nPoints[i].X = (short)(commbuff[it] * 256 + commbuff[it + 1]);
                                it += 2;
                                nPoints[i].Y = (short)(commbuff[it] * 256 + commbuff[it + 1]);
                                it += 2;
                            }
                            for (i = 0; i < nPosLen - 1; i++)
                            {
                                Point pst = GetmapPos(nPoints[i].X, nPoints[i].Y);
                                Point ped = GetmapPos(nPoints[i + 1].X, nPoints[i + 1].Y);
                                g.DrawLine(aPen.Color, pst.X, pst.Y, ped.X, ped.Y, aPen.Width);
                            }
                        }
                    }
                }
                else if (nType == 24)
                {
                    nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                    // Same container walk as type 23, but subtype 2 draws a plus sign instead of a
                    // diamond.
                    for (uint blockEnd = (uint)it + (uint)nLen; it < blockEnd; )
                    {
                        nSubType = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                        if (nSubType == 2)
                        {
                            nLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                            nX = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                            nY = (short)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;

                            str = new char[nLen - 4];
                            for (i = 0; i < nLen - 4; i++)
                            {
                                str[i] = (char)commbuff[it + i];
                            }
                            it += (ushort)(nLen - 4);

                            string drawStr = new string(str);

                            PointF p = GetmapPos(nX, nY);
                            g.DrawLine(aPen.Color, p.X - 4, p.Y, p.X + 4, p.Y, aPen.Width);
                            g.DrawLine(aPen.Color, p.X, p.Y - 4, p.X, p.Y + 4, aPen.Width);
                        }
                        else if (nSubType == 25)
                        {
                            it += 8;
                        }
                        else if (nSubType == 6)
                        {
                            nVectorLen = (ushort)(commbuff[it] * 256 + commbuff[it + 1]); it += 2;
                            nPosLen = (ushort)(nVectorLen / 4);
                            Point[] nPoints = new Point[nPosLen];
                            for (i = 0; i < nPosLen; i++)
                            {
                                nPoints[i].X = (short)(commbuff[it] * 256 + commbuff[it + 1]);
                                it += 2;
                                nPoints[i].Y = (short)(commbuff[it] * 256 + commbuff[it + 1]);
                                it += 2;
                            }
                            for (i = 0; i < nPosLen - 1; i++)
                            {
                                PointF pst = GetmapPos(nPoints[i].X, nPoints[i].Y);
                                PointF ped = GetmapPos(nPoints[i + 1].X, nPoints[i + 1].Y);
                                g.DrawLine(aPen.Color, pst.X, pst.Y, ped.X, ped.Y, aPen.Width);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes a raster packet starting right after the 120-byte header: the block header
        /// first, then for each layer its divider, length and RASTERPACK. Each row is a byte count
        /// followed by that many run-length bytes. The high nibble is the run and the low nibble
        /// the level, so 0x35 fills three cells with level 5. Rows fill griddata from column 0.
        /// Flag mismatches and pack formats other than 2 return false.
        /// </summary>
        private bool ReadRasterData(ref byte[] buff)
        {
            ushort i, j, k, n;
            GRAPHICBLOCK gb;
            int nReadLen, nLayerLen;
            short nLayerDiv;
            uint b = 120;
            byte nRun, nRunCode, nLevel;
            gb.nGraDiv = (short)(buff[b] * 256 + buff[b + 1]); b += 2;
            gb.nBlockId = (short)(buff[b] * 256 + buff[b + 1]); b += 2;
            gb.nBlockLen = (buff[b] * 256 + buff[b + 1]) * 256 * 256 + buff[b + 2] * 256 + buff[b + 3];
            b += 4;
            gb.nLayerNum = (ushort)(buff[b] * 256 + buff[b + 1]); b += 2;
            if (gb.nBlockId != 1)
                return false;
            for (j = 0; j < gb.nLayerNum; j++)
            {
                nLayerDiv = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nLayerLen = (buff[b] * 256 + buff[b + 1]) * 256 * 256 + buff[b + 2] * 256 + buff[b + 3];
                b += 4;
                nReadLen = 0;
                RASTERPACK rp;
                rp.nFlag0 = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nFlag1 = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nFlag2 = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nIStart = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nJStart = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nXScale = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nXFraction = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nYScale = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nYFraction = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nRowNum = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nPackFormat = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                if (rp.nFlag0 != 0xba07 && rp.nFlag0 != 0xba0f)
                {
                    return false;
                }
                if (rp.nFlag1 != 0x8000 && rp.nFlag2 != 0x00c0)
                {
                    return false;
                }
                if (rp.nPackFormat != 0x0002)
                {
                    return false;
                }
                // Square grid sized by nRowNum. A row whose runs add up to more than nRowNum
                // columns throws, which ReadFile turns into "error".
                griddata = new byte[rp.nRowNum, rp.nRowNum];
                // nReadLen counts the bytes after the layer length, so it can be compared with
                // nLayerLen; one pass over all rows normally consumes the layer.
                while (nReadLen < nLayerLen)
                {

                    short nRowBytes = 0;
                    for (i = 0; i < rp.nRowNum; i++)
                    {
                        nRowBytes = (short)(buff[b] * 256 + buff[b + 1]);
                        b += 2;
                        nReadLen += 2;
                        short nCol = 0;
                        for (k = 0; k < nRowBytes; k++)
                        {

                            nRunCode = buff[b + k];
                            nRun = (byte)(nRunCode / 0x10);
                            nLevel = (byte)(nRunCode % 0x10);
                            for (n = 0; n < nRun; n++)
                            {
                                griddata[i, nCol + n] = nLevel;
                            }
                            nCol += nRun;
                        }
                        b += (ushort)nRowBytes;
                        nReadLen += (ushort)nRowBytes;
                    }
                }
            }

            // Rendering happens after all layers; griddata is reallocated for each layer, so with
            // several layers the last one is drawn.
            GetRasterBmp();
            return true;
        }

        /// <summary>
        /// Uses the same block and layer walk as ReadRasterData, but reads a RADIALPACK. Each
        /// radial starts with its length in halfwords and its start angle in tenths of a degree
        /// (3575 gives 357.5, kept in azarray). One further halfword is skipped, followed by
        /// nHalfWords × 2 run-length bytes filled into radialdata from bin 0.
        /// </summary>
        private bool ReadRadialData(ref byte[] buff)
        {
            ushort i, j, k, n;
            GRAPHICBLOCK gb;
            int nReadLen, nLayerLen;
            short nLayerDiv;
            ushort nHalfWords;
            short nStartAngle;
            uint b = 120;
            byte nRun, nRunCode, nLevel;

            gb.nGraDiv = (short)(buff[b] * 256 + buff[b + 1]); b += 2;
            gb.nBlockId = (short)(buff[b] * 256 + buff[b + 1]); b += 2;
            gb.nBlockLen = (buff[b] * 256 + buff[b + 1]) * 256 * 256 + buff[b + 2] * 256 + buff[b + 3];
            b += 4;
            gb.nLayerNum = (ushort)(buff[b] * 256 + buff[b + 1]); b += 2;
            if (gb.nBlockId != 1)
                return false;
            for (j = 0; j < gb.nLayerNum; j++)
            {
                nLayerDiv = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nLayerLen = (buff[b] * 256 + buff[b + 1]) * 256 * 256 + buff[b + 2] * 256 + buff[b + 3];
                b += 4;
                nReadLen = 0;
                RADIALPACK rp;
                rp.nFlag0 = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nIndexofFirstRange = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nCountofRangeBin = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nIStart = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nJStart = (short)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nScale = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                rp.nNumofRadial = (ushort)(buff[b] * 256 + buff[b + 1]);
                b += 2;
                nReadLen += 2;
                // azarray and radialdata are reallocated for each layer and sized from the packet
                // header.
                azarray = new float[rp.nNumofRadial];

                if (rp.nFlag0 != 0xaf1f)
                {
                    return false;
                }
                radialdata = new byte[rp.nNumofRadial, rp.nCountofRangeBin];

                while (nReadLen < nLayerLen)
                {
                    for (n = 0; n < rp.nNumofRadial; n++)
                    {
                        nHalfWords = (ushort)(buff[b] * 256 + buff[b + 1]); b += 2; nReadLen += 2;
                        nStartAngle = (short)(buff[b] * 256 + buff[b + 1]); b += 2; nReadLen += 2;
                        azarray[n] = nStartAngle / 10.0F;

                        b += 2;
                        nReadLen += 2;
                        short nBin = 0;
                        for (k = 0; k < nHalfWords * 2; k++)
                        {
                            nRunCode = buff[b + k];

                            nRun = (byte)(nRunCode / 0x10);
                            nLevel = (byte)(nRunCode % 0x10);
                            for (i = 0; i < nRun; i++)
                            {
                                radialdata[n, nBin + i] = nLevel;
                            }
                            nBin += nRun;
                        }
                        b += (ushort)(nHalfWords * 2);
                        nReadLen += (ushort)(nHalfWords * 2);
                    }
                }
            }
            // GetRadialBmp samples radialdata and azarray, so it must follow the decode.
            GetRadialBmp();
            return true;
        }

        /// <summary>
        /// Scans consecutive pairs of start angles, treating the list as circular, and returns
        /// whichever of the first bracketing pair is nearer to faz; 999 means no pair brackets it.
        /// When the second angle is smaller, the pair crosses north and the second is raised by
        /// 360. For 359.5 then 0.5 with faz 0.2, faz becomes 360.2, which is 0.3 from 360.5 and 0.7
        /// from 359.5, so the 0.5 radial wins. A tie picks the second angle. The scan is linear and
        /// runs once per sampled pixel.
        /// </summary>
        private ushort GetAzIndex(float faz, ref float[] azarray)
        {
            int arefsize = azarray.GetLength(0);
            ushort rI = 0;
            ushort faaz = 999;
            if (faz < 0.0F && faz > 360.0F) return faaz;

            for (rI = 0; rI < arefsize; rI++)
            {
                float fbaz1 = azarray[rI];
                float fbaz2 = azarray[(rI + 1) % arefsize];
                if (fbaz1 < fbaz2)
                {
                    if (fbaz1 <= faz && fbaz2 >= faz)
                    {
                        if (Math.Abs(faz - fbaz1) < Math.Abs(faz - fbaz2))
                            return rI;
                        else
                            return (ushort)((rI + 1) % arefsize);
                    }
                }
                else
                {
                    fbaz2 += 360.0F;
                    if (fbaz1 <= faz && fbaz2 >= faz)
                    {
                        if (Math.Abs(faz - fbaz1) < Math.Abs(faz - fbaz2))
                            return rI;
                        else
                            return (ushort)((rI + 1) % arefsize);
                    }
                    if (faz < fbaz1 && faz < fbaz2 - 360)
                    {
                        faz += 360;
                        if (Math.Abs(faz - fbaz1) < Math.Abs(faz - fbaz2))
                            return rI;
                        else
                            return (ushort)((rI + 1) % arefsize);
                    }
                }
            }
            return faaz;
        }

        /// <summary>
        /// Renders griddata into m_bmp in map coordinates. The box around the points nRan km from
        /// the site sets fScale so that 2·nRan/fRes pixels span the box's shorter side. With nRan
        /// 230, fRes 1 and sides of 100 and 92 map units, fScale is max(4.6, 5) = 5 and the bitmap
        /// is 500×460. Each pixel goes back through map.RevMemTY and ProjRadar to site-centred
        /// kilometres and is looked up in griddata. Pixels beyond ±nRan take colour 0.
        /// </summary>
        private void GetRasterBmp()
        {
            float lon = m_OutHead.fSiteLon;
            float lat = m_OutHead.fSiteLan;
            float y1, x1, y2, x2;
            float range = m_OutHead.nRan;

            float x = 0, y = 0;
            int width, height;
            int i, j;
            byte ss;
            short posx, posy;
            float xscr = 0, yscr = 0;
            PointF slonlat;
            PointF p = reverseProjRadar(range, 0, lon, lat);
            x1 = p.X;
            PointF pp = reverseProjRadar(-range, 0, lon, lat);
            x2 = pp.X;
            PointF pd = reverseProjRadar(0, +range, lon, lat);
            y1 = pd.Y;
            y2 = reverseProjRadar(0, -range, lon, lat).Y;

            maxX = maxY = -1;
            minX = minY = 99999.9F;

            map.MemTY(x2, y2, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x2, y1, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x1, y2, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x1, y1, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);
            fScale = m_OutHead.nRan * 2 / m_OutHead.fRes / (maxX - minX);
            fScale = Math.Max(fScale, m_OutHead.nRan * 2 / m_OutHead.fRes / (maxY - minY));
            width = (int)(fScale * (maxX - minX));
            height = (int)(fScale * (maxY - minY));

            m_bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            map.MemTY(lon, lat, ref xscr, ref yscr);
            m_left = xscr - minX;
            m_top = yscr - minY;

            for (i = 0; i < width; i++)
            {
                for (j = 0; j < height; j++)
                {

                    map.RevMemTY(minX + i / fScale, minY + j / fScale, ref x, ref y);
                    slonlat = ProjRadar(x, y, lon, lat);
                    // ProjRadar's y points south, so adding nRan puts row 0 nRan km north of the
                    // site. A point 20 km east and 10 km south, with nRan 230 and fRes 4, gives
                    // posx 250, posy 240 and cell [60, 62].
                    posx = (short)(slonlat.X + range);
                    posy = (short)(range + slonlat.Y);

                    if (posx >= 0 && posx < range * 2 && posy >= 0 && posy < range * 2)
                    {
                        ss = griddata[(short)(posy / m_OutHead.fRes), (short)(posx / m_OutHead.fRes)];
                        m_bmp.SetPixel(i, j, m_ClrTable[ss]);
                    }
                    else
                    {
                        m_bmp.SetPixel(i, j, m_ClrTable[0]);
                    }
                }
            }

            bmpWidth = m_bmp.Width;
            bmpHeight = m_bmp.Height;
            // Colour index 0 is (40, 40, 40), so empty and out-of-range cells become transparent.
            m_bmp.MakeTransparent(Color.FromArgb(40, 40, 40));

        }

        /// <summary>
        /// Builds the bitmap the same way as GetRasterBmp, but samples radialdata through
        /// GetRadialData. For products 19 and 20 it also collects outline polygons around pixels at
        /// or above Intensity, which the timer flashes. The finished image is flipped top to
        /// bottom; the raster image is not.
        /// </summary>
        private void GetRadialBmp()
        {
            float lon = m_OutHead.fSiteLon;
            float lat = m_OutHead.fSiteLan;
            float y1, x1, y2, x2;
            float range = m_OutHead.nRan;
            float x = 0, y = 0;
            int width, height;
            int i, j;
            byte ss;
            PointF p = reverseProjRadar(range, 0, lon, lat);
            x1 = p.X;

            PointF pp = reverseProjRadar(-range, 0, lon, lat);
            x2 = pp.X;
            PointF pd = reverseProjRadar(0, +range, lon, lat);
            y1 = pd.Y;
            y2 = reverseProjRadar(0, -range, lon, lat).Y;

            maxX = maxY = -1;
            minX = minY = 99999.9F;

            map.MemTY(x2, y2, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x2, y1, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x1, y2, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);

            map.MemTY(x1, y1, ref x, ref y);
            maxX = Math.Max(maxX, x);
            minX = Math.Min(minX, x);
            maxY = Math.Max(maxY, y);
            minY = Math.Min(minY, y);
            fScale = m_OutHead.nRan * 2 / m_OutHead.fRes / (maxX - minX);
            fScale = Math.Max(fScale, m_OutHead.nRan * 2 / m_OutHead.fRes / (maxY - minY));
            width = (int)(fScale * (maxX - minX));
            height = (int)(fScale * (maxY - minY));
            m_bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            j = 0;
            float xscr0 = 0, yscr0 = 0;
            map.MemTY(lon, lat, ref xscr0, ref yscr0);
            m_left = xscr0 - minX;
            m_top = yscr0 - minY;

            // Outline state is reset for each file. Area 0 gathers upper-edge points column by
            // column, and areas from 1 up hold the finished outlines.
            nArea = 0;
            int count = 0;
            nPoint = new int[200];
            // Each image column gives at most one point along an outline's upper edge and one along its lower edge.
            PT = new stPt[2 * width, nPoint.Length];
            for (i = 0; i < width; i++)
            {
                bool flag = true;
                for (j = 0; j < height; j++)
                {
                    ss = GetRadialData(i, j, lon, lat, range);
                    if (pupProperty.产品号 == "19" || pupProperty.产品号 == "20")
                    {
                        // In each column, the first pixel from the top that reaches Intensity and
                        // passes IsSuccessive becomes an upper-edge point; flag then stops the
                        // search in that column.
                        if (ss >= Intensity)
                        {
                            if (flag)
                            {
                                if (IsSuccessive(i, j, lon, lat, range))
                                {
                                    // lonScr and latScr still hold IsSuccessive's last sample,
                                    // pixel (i + 1, j + 1), and the point is nudged by -0.02 and
                                    // +0.02 in those units.
                                    PT[count, nArea].ptTemp = new PointF((float)(lonScr - 0.02), (float)(latScr + 0.02));
                                    PT[count, nArea].i = i;
                                    count++;
                                    flag = false;
                                }
                            }
                        }
                    }
                    m_bmp.SetPixel(i, j, m_ClrTable[ss]);
                }
            }
            // Areas count from 1. The loop below copies upper-edge points into the current area
            // until the next point jumps more than 0.05 in X, which closes that outline.
            nArea++;
            ushort nLast = 0;
            for (int dd = 0; dd < count - 1; dd++)
            {
                PT[nPoint[nArea], nArea].ptTemp = PT[dd, 0].ptTemp;
                nPoint[nArea] += 1;
                // On a jump, the lower edge is traced by scanning from this point's column back
                // toward the area's first column, each column from the bottom row upward, so the
                // polygon returns along the underside. For example, upper points from columns 10
                // to 40 are followed by lower points from columns 40 down to 11.
                if (Math.Abs(PT[dd + 1, 0].ptTemp.X - PT[dd, 0].ptTemp.X) > 0.05)
                {
                    int istart = PT[dd, 0].i;
                    int iend;
                    if (nArea == 1)
                    {
                        iend = PT[0, 0].i;
                    }
                    else
                    {
                        iend = PT[nLast, 0].i;
                    }
                    // nLast adds up each area's point count, upper and lower together, and indexes
                    // area 0 to get the starting column of the next area.
                    nLast += (ushort)nPoint[nArea];
                    for (int ddd = istart; ddd > iend; ddd--)
                    {
                        bool flag = true;
                        for (int jjj = height; jjj > 0; jjj--)
                        {
                            ss = GetRadialData(ddd, jjj, lon, lat, range);
                            if (ss >= Intensity)
                            {
                                if (flag)
                                {
                                    if (IsSuccessive(ddd, jjj, lon, lat, range))
                                    {
                                        PT[nPoint[nArea], nArea].ptTemp = new PointF((float)(lonScr - 0.02), latScr);
                                        nPoint[nArea] += 1;
                                        flag = false;
                                    }
                                }
                            }
                        }
                    }
                    nArea++;
                }
            }
            bmpWidth = m_bmp.Width;
            bmpHeight = m_bmp.Height;
            m_bmp.MakeTransparent(Color.FromArgb(40, 40, 40));
            // Rotate180FlipX is equivalent to a vertical flip, so row j ends up at row height − 1
            // − j.
            m_bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
        }

        /// <summary>
        /// Sets the range in km, the bin size and the decoding mode for each product code, along
        /// with the max/min text for the property panel, scaled by 0.514 for codes 27 and 56,
        /// 0.3048 for 41 and 2.54 for 78 to 80. Unlisted codes leave nRan, fRes, nFlag and the text
        /// unchanged; on a fresh object those fields start at zero, which is RASTER.
        /// </summary>
        private void GetRangeRes(int procode, ref OUT_HEAD outhead)
        {

            switch (procode)
            {
                case 19:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
                case 20:
                    {
                        outhead.nRan = 460;
                        outhead.fRes = 2.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
                case 21:
                    {
                        outhead.nRan = 460;
                        outhead.fRes = 4.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
                case 27:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 * 0.514f + " " + m_PupHead.nProdef5 * 0.514f + "米/秒";
                        break;
                    }
                case 30:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "米/秒 ";
                        break;
                    }
                case 37:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RASTER;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
                case 38:
                    {
                        outhead.nRan = 460;
                        outhead.fRes = 4.0F;
                        outhead.nFlag = RASTER;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
                case 41:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 4.0F;
                        outhead.nFlag = RASTER;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 * 0.3048f + "公里";
                        break;
                    }
                case 56:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 * 0.514f + " " + m_PupHead.nProdef5 * 0.514f + "米/秒";
                        break;
                    }
                case 57:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 4.0F;
                        outhead.nFlag = RASTER;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "公斤/平方米 ";
                        break;
                    }
                case 58:
                    {
                        outhead.nRan = 460;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = STI;
                        pupProperty.最大最小值 = "";
                        break;
                    }
                case 59:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = HIINDEX;
                        pupProperty.最大最小值 = "";
                        break;
                    }
                case 60:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = M_INFO;
                        pupProperty.最大最小值 = "";
                        break;
                    }
                case 61:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = TVS;
                        pupProperty.最大最小值 = "";
                        break;
                    }
                case 78:
                case 79:
                case 80:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 2.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 * 2.54 + "毫米 ";
                        break;
                    }
                case 110:
                    {
                        outhead.nRan = 230;
                        outhead.fRes = 1.0F;
                        outhead.nFlag = RADIAL;
                        pupProperty.最大最小值 = m_PupHead.nProdef4 + "dBZ ";
                        break;
                    }
            }
        }

        /// <summary>
        /// The listed cases and default share one body, so every product code gets the same
        /// 16-colour table.
        /// </summary>
        private void GetClrTable(short procode, ref Color[] clrTable)
        {
            switch (procode)
            {
                case 19:
                case 20:
                case 27:
                case 37:
                case 38:
                case 41:
                case 48:
                case 56:
                case 57:
                case 78:
                case 79:
                case 80:
                default:

                    // Entry 0 is the background grey that the bitmap builders make transparent.
                    clrTable[0] = Color.FromArgb(40, 40, 40);
                    clrTable[1] = Color.FromArgb(0, 172, 164);

                    clrTable[2] = Color.FromArgb(192, 192, 254);
                    clrTable[3] = Color.FromArgb(122, 114, 238);

                    clrTable[4] = Color.FromArgb(30, 38, 208);
                    clrTable[5] = Color.FromArgb(166, 252, 168);

                    clrTable[6] = Color.FromArgb(0, 234, 0);
                    clrTable[7] = Color.FromArgb(16, 146, 26);

                    clrTable[8] = Color.FromArgb(252, 244, 100);
                    clrTable[9] = Color.FromArgb(200, 200, 2);

                    clrTable[10] = Color.FromArgb(140, 140, 0);
                    clrTable[11] = Color.FromArgb(254, 172, 172);

                    clrTable[12] = Color.FromArgb(254, 100, 94);
                    clrTable[13] = Color.FromArgb(238, 2, 48);

                    clrTable[14] = Color.FromArgb(212, 142, 254);
                    clrTable[15] = Color.FromArgb(170, 36, 250);
                    break;

            }
        }

        /// <summary>
        /// Builds each of the 16 legend labels from one halfword: flags in the high byte, value in
        /// the low byte. If bit 0x80 is set, values 0–3 become BLANK, TH, ND or RF, and other
        /// values leave only the prefix. Otherwise the low byte is scaled per product: 0.514 for 27
        /// and 56, 1.27 for 78 to 80, 0.3048 for 41. Bits 0x08, 0x04, 0x02 and 0x01 add a &gt;,
        /// &lt;, + or - prefix, first match wins. For example, 0x0814 gives "&gt;20" and 0x8002
        /// gives "ND".
        /// </summary>
        public void ReadDataLevel(ref PUP_HEAD head, ref string[] DataLevel)
        {
            ushort DataLevel0;
            byte DataLevel1, DataLevel2;
            float x;
            for (int i = 0; i < 16; i++)
            {
                string drawStr, drawStr1;
                drawStr = drawStr1 = "";
                DataLevel0 = (ushort)head.nDataLevel[i];
                DataLevel1 = (byte)(DataLevel0 / 256);
                DataLevel2 = (byte)(DataLevel0 % 256);
                switch (head.nProCode)
                {
                    case 27:
                    case 56:
                        {
                            x = DataLevel2 * 0.514f;
                            break;
                        }
                    case 78:
                    case 79:
                    case 80:
                        {
                            x = DataLevel2 * 1.27f;
                            break;
                        }
                    case 41:
                        {
                            x = DataLevel2 * 0.3048f;
                            break;
                        }
                    default:
                        {
                            x = DataLevel2;
                            break;
                        }
                }
                if ((DataLevel1 & 0x08) == 0x08)
                    drawStr = ">";
                else if ((DataLevel1 & 0x04) == 0x04)
                    drawStr = "<";
                else if ((DataLevel1 & 0x02) == 0x02)
                    drawStr = "+";
                else if ((DataLevel1 & 0x01) == 0x01)
                    drawStr = "-";
                if ((DataLevel1 & 0x80) == 0x80)
                {
                    if (DataLevel2 == 0) drawStr1 = "BLANK";
                    else if (DataLevel2 == 1) drawStr1 = "TH";
                    else if (DataLevel2 == 2) drawStr1 = "ND";
                    else if (DataLevel2 == 3) drawStr1 = "RF";
                }
                else
                {
                    drawStr1 = x.ToString();
                }
                DataLevel[i] = drawStr + drawStr1;


            }
        }

        /// <summary>
        /// Reads the header in file order, byte-swapping every field after a BinaryReader
        /// little-endian read. The order must match PUP_HEAD, and the radial and raster readers
        /// rely on the header ending at byte 120. Signed fields go through the unsigned swap and
        /// are cast back, so 0xFFFF in the file becomes -1.
        /// </summary>
        public void ReadFileHeader(ref BinaryReader br, ref PUP_HEAD head)
        {
            head.nMsgCode = (short)ChangeWord((ushort)br.ReadInt16());
            head.nMsgDate = ChangeWord((ushort)br.ReadInt16());
            head.nMsgTime = ChangeDWord((uint)br.ReadInt32());
            head.nMsgLen = ChangeDWord((uint)br.ReadInt32());
            head.nMsgSId = ChangeWord((ushort)br.ReadInt16());
            head.nMsgDId = ChangeWord((ushort)br.ReadInt16());
            head.nBlockNum = ChangeWord((ushort)br.ReadInt16());
            head.nBlockDiv = ChangeWord((ushort)br.ReadInt16());
            head.nLatitude = (int)ChangeDWord((uint)br.ReadInt32());
            head.nLongitude = (int)ChangeDWord((uint)br.ReadInt32());
            head.nHeight = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProCode = (short)ChangeWord((ushort)br.ReadInt16());
             head.nOperMode= ChangeWord((ushort)br.ReadInt16());
            head.nVcp = ChangeWord((ushort)br.ReadInt16());
            head.nSeqNum = ChangeWord((ushort)br.ReadInt16());
            head.nVsNum = ChangeWord((ushort)br.ReadInt16());
            head.nScanDate = ChangeWord((ushort)br.ReadInt16());
            head.nScanTime = (int)ChangeDWord((uint)br.ReadInt32());
            head.nGenDate = ChangeWord((ushort)br.ReadInt16());
            head.nGenTime = (int)ChangeDWord((uint)br.ReadInt32());
            head.nProdef1 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef2 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nEleNumber = ChangeWord((ushort)br.ReadInt16());
            head.nProdef3 = (short)ChangeWord((ushort)br.ReadInt16());
            for (int i = 0; i < 16; i++)
            {
                head.nDataLevel[i] = (short)ChangeWord((ushort)br.ReadInt16());
            }
            head.nProdef4 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef5 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef6 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef7 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef8 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef9 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nProdef10 = (short)ChangeWord((ushort)br.ReadInt16());
            head.nNumofMap = ChangeWord((ushort)br.ReadInt16());
            head.nOffsetToSym = ChangeDWord((uint)br.ReadInt32());
            head.nOffsetToGraphic = ChangeDWord((uint)br.ReadInt32());
            head.nOffsetToTabular = ChangeDWord((uint)br.ReadInt32());
        }
        #endregion
        #region 其他扩展接口
        /// <summary>
        /// Returns the path of the loaded file as the layer's description.
        /// </summary>
        public override string Description()
        {
            return cb_filename;
        }

        public override DateTime NextDateTime()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override DateTime PreviousDateTime()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the live property object, so edits made through it reach Draw and the timer.
        /// </summary>
        public override object GetPropertyInstance()
        {
            return pupProperty;
        }

        public override string ReadDB(object parameter)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string ReadXmlFile(string filename)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
        /// <summary>
        /// 等距等角坐标系转化成雷达坐标x,y
        /// </summary>
        /// <param name="Longitude">经度</param>
        /// <param name="Latitude">纬度</param>
        /// <param name="lon0">站点经度</param>
        /// <param name="lat0">站点纬度</param>
        /// <returns></returns>
        public PointF ProjRadar(float Longitude, float Latitude, float lon0, float lat0)
        {
            // Projects a longitude and latitude onto a plane tangent at the site using the
            // gnomonic formulas with an Earth radius of 6370 km. x comes out in kilometres east
            // and, because of the leading minus, y in kilometres south. The shared denominator is
            // the cosine of the angular distance from the site, so it approaches zero 90° away
            // from it.
            float x, y, x1, y1;
            float Ea = 6370;
            lon0 = (float)(lon0 * Math.PI / 180.0);
            lat0 = (float)(lat0 * Math.PI / 180.0);
            x1 = (float)(Longitude * Math.PI / 180.0);
            y1 = (float)(Latitude * Math.PI / 180.0);
            x = (float)(Ea * Math.Cos(y1) * Math.Sin(x1 - lon0) / (Math.Sin(y1) * Math.Sin(lat0) + Math.Cos(y1) * Math.Cos(lat0) * Math.Cos(x1 - lon0)));
            y = (float)(-Ea * (Math.Sin(y1) * Math.Cos(lat0) - Math.Cos(y1) * Math.Sin(lat0) * Math.Cos(x1 - lon0)) / (Math.Sin(y1) * Math.Sin(lat0) + Math.Cos(y1) * Math.Cos(lat0) * Math.Cos(x1 - lon0)));
            return new PointF(x, y);
        }

        /// <summary>
        /// 雷达坐标X,Y反求等距等角坐标
        /// </summary>
        /// <param name="posx"></param>
        /// <param name="posy"></param>
        /// <param name="lon0"></param>
        /// <param name="lat0"></param>
        /// <returns></returns>
        public PointF reverseProjRadar(float posx, float posy, float lon0, float lat0)
        {
            // Inverse of ProjRadar: posx is east and posy south in kilometres, and posy is negated
            // back to north before the inverse gnomonic formulas are applied. At the site itself r
            // is 0, so the latitude term divides 0 by 0 and gives NaN.
            float lon1, lat1;
            lon0 = (float)(lon0 * Math.PI / 180.0);
            lat0 = (float)(lat0 * Math.PI / 180.0);
            posx = (float)(posx / 6370.0);
            posy = (float)(-posy / 6370.0);

            float r = (float)Math.Sqrt(Math.Pow(posx, 2) + Math.Pow(posy, 2));
            float c = (float)Math.Atan(r);
            lon1 = lon0 + (float)Math.Atan(posx * Math.Sin(c) / (r * Math.Cos(lat0) * Math.Cos(c) - posy * Math.Sin(lat0) * Math.Sin(c)));
            lat1 = (float)Math.Asin(Math.Cos(c) * Math.Sin(lat0) + posy * Math.Sin(c) * Math.Cos(lat0) / r);
            lat1 = (float)(lat1 * 180 / Math.PI);
            lon1 = (float)(lon1 * 180 / Math.PI);
            return new PointF(lon1, lat1);
        }

        #region 新增 20110407 动态播放文件（实时）

        /// <summary>
        /// Each 500 ms tick redraws outline areas 1 to nArea directly on the view control with
        /// GDI+, red on even ticks and yellow on odd ones, so every outline flashes once a second;
        /// areas with fewer than two points are skipped. When 自动更新 is on, the interval is added to
        /// sumRefreashTime. Once that total exceeds 更新时间 minutes (raised to at least 1; with 10
        /// that is after the 1201st tick), the last file by name in the folder is loaded if it
        /// differs from the current one, the view is refreshed and DataChanged is raised.
        /// </summary>
        public void monitorTimer_tick(object sender, EventArgs e)
        {
            timerOrder += 1;
            for (int j = 1; j <= nArea; j++)
            {
                PointF[] p = new PointF[nPoint[j]];
                using (Graphics p_Graphic = map.ViewWidget.CreateGraphics())
                {
                    for (int i = 0; i < nPoint[j]; i++)
                    {

                        float x = 0, y = 0;
                        // map.ScrTY converts each stored outline coordinate into the x and y
                        // passed to DrawPolygon.
                        map.ScrTY(PT[i, j].ptTemp.X, PT[i, j].ptTemp.Y, ref x, ref y);
                        p[i].X = x; p[i].Y = y;
                    }
                    if (nPoint[j] > 1)
                    {
                        if (timerOrder % 2 == 0)
                        {
                            Pen RectPen = new Pen(Color.Red, 2f);
                            p_Graphic.DrawPolygon(RectPen, p);
                            RectPen.Dispose();
                        }
                        else
                        {
                            Pen RectPen = new Pen(Color.Yellow, 2f);
                            p_Graphic.DrawPolygon(RectPen, p);
                            RectPen.Dispose();
                        }
                    }
                }
            }

            if (pupProperty.自动更新)
            {
                sumRefreashTime += monitorTimer.Interval;
                if (pupProperty.更新时间 < 1)
                    pupProperty.更新时间 = 1;
                if (sumRefreashTime > pupProperty.更新时间 * 60 * 1000)
                {
                    string dir = cb_filename.Substring(0, cb_filename.LastIndexOf(Path.DirectorySeparatorChar));
                    string[] files = Directory.GetFiles(dir, "*.*");
                    Array.Sort(files);
                    // Taking the last name as the newest relies on names sorting in time order, as
                    // the yyMMddHH names read by getDateTimeFromFilename do.
                    string newest = files[files.Length - 1];
                    if (newest != cb_filename)
                    {
                        ReadFile(newest);
                        GlobalRes.currentGraphics.Refresh();
                        if (DataChanged == null)
                        {
                            if (!GlobalRes.noMessageBox)
                            {
                                MessageBox.Show("空接口函数调用");
                            }
                        }
                        else
                        {
                            DataChanged("CHANGED_DATA_BY_MYSELF", "null");
                        }
                    }
                    sumRefreashTime = 0;
                }
            }
        }

        /// <summary>
        /// Samples radialdata for bitmap pixel (i, j). The pixel's map position goes back through
        /// map.RevMemTY into lonScr and latScr, and ProjRadar gives site-centred kilometres, with y
        /// negated to point north. From these come the range, rounded to whole km, and the azimuth
        /// clockwise from north: 10 km east gives 90° and 10 km south gives 180°. Pixels with no
        /// matching radial, pixels at or beyond range, and any exception all give level 0. The bin
        /// is temp_range / fRes, so 101 km with fRes 2 reads bin 50.
        /// </summary>
        public byte GetRadialData(int i, int j, float lon, float lat, float range)
        {
            try
            {
                map.RevMemTY(minX + i / fScale, minY + j / fScale, ref lonScr, ref latScr);
                PointF slonlat = ProjRadar(lonScr, latScr, lon, lat);
                short posx = (short)slonlat.X;
                short posy = (short)(-slonlat.Y);
                ushort temp_range = (ushort)(Math.Sqrt(posx * posx + posy * posy) + 0.5);
                float fAzimuth = (float)(Math.Atan2(posx, posy) * 180 / Math.PI);
                if (fAzimuth < 0.0)
                    fAzimuth += 360.0F;
                ushort iAzIndex = GetAzIndex(fAzimuth, ref azarray);
                if (iAzIndex == 999 || temp_range >= range)
                    return 0;
                return radialdata[iAzIndex, (ushort)(temp_range / m_OutHead.fRes)];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts the pixels of the 3×3 block around (ii, jj), centre included, whose level reaches
        /// Intensity, and returns true for three or more; a strong pixel with only one strong
        /// neighbour is rejected. It leaves lonScr and latScr at the position of (ii + 1, jj + 1),
        /// the last pixel it sampled.
        /// </summary>
        public bool IsSuccessive(int ii, int jj, float lon, float lat, float range)
        {
            byte s;
            short signNum = 0;
            for (int i = ii - 1; i <= ii + 1; i++)
            {
                for (int j = jj - 1; j <= jj + 1; j++)
                {
                    s = GetRadialData(i, j, lon, lat, range);
                    if (s >= Intensity)
                    {
                        signNum++;
                    }
                }
            }
            if (signNum <= 2) return false;
            return true;
        }

        #endregion
    }
}
