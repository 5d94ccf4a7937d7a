/*
 * Holds the settings for a radar PUP display as Chinese-named properties, which Category and
 * Description attributes group for component-model editors such as a property grid. The
 * constructor finds a module directory through GlobalRes.DeployModual and reads the font, alarm
 * and auto-refresh values from the radar.ini file there. If that directory is missing, the field
 * initializers stay in effect. Sixteen color-table properties and sixteen level properties each
 * read and write one fixed slot of the public ClrTable and ClrLevel arrays. Any other code that
 * reads those arrays therefore sees edits made through the properties. Product and site values are
 * plain strings that pass through unchanged.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;

namespace renvofen.micaps3
{
    /// <summary>
    /// 设置类
    /// </summary>
    public class C_RadarPUP_Property : C_ChartBase_Property
    {
        /// <summary>
        /// Set only by the constructor from the ini font entry, so it stays null when the
        /// constructor returns early.
        /// </summary>
        private Font font;//和属性设置相关的字体
        private string appVersion;
        private string prodCode;
        private string siteCode;
        private string prodDateTime;
        private string lat;
        private string lon;
        private string height;
        private string res;
        private string maxrange;
        private string maxvalue;
        private string elevation;
        /// <summary>
        /// Sixteen slots addressed by 色表01 to 色表16 at indices 0 to 15; nothing here fills them, so
        /// each holds default(Color), which is Color.Empty, until something assigns it.
        /// </summary>
        public Color[] ClrTable = new Color[16];//色表
        /// <summary>
        /// String slots matching ClrTable index for index; each is null until assigned, because the
        /// constructor never reads them from the ini file.
        /// </summary>
        public string[] ClrLevel = new string[16];//色表等级
        private bool displayMonitor;
        /// <summary>
        /// The value 40 survives only when the constructor returns early; otherwise it is replaced
        /// by the ini read, which passes 0 as its fallback.
        /// </summary>
        private int monitorValue = 40;
        private bool autoRefreashFile = true;
        /// <summary>
        /// Like monitorValue, the value 10 holds only on the early-return path; the ini read uses 0
        /// as its fallback.
        /// </summary>
        private int autoRefreashFileTime = 10;
        public C_RadarPUP_Property()
        {
            // Set before the module lookup, so appVersion is "1.0" even when the constructor
            // leaves early.
            appVersion = "1.0";

            string modualDir;
            // TryGetValue sets modualDir to null when the key is absent; the constructor then
            // returns early, as it does when the dictionary holds the value "error" for this key.
            GlobalRes.DeployModual.TryGetValue("RENVOFEN_MICAPS3_PUPRADAR", out modualDir);
            if (modualDir == null || modualDir == "error")
            {
                // Leaving here keeps font null, monitorValue at 40, auto-refresh on with an
                // interval of 10 and displayMonitor false.
                return;
            }
            // The path joins the module directory and radar.ini with the platform separator, for
            // example dir/radar.ini on Unix-style systems.
            IniFile ini = new IniFile(modualDir + System.IO.Path.DirectorySeparatorChar + "radar.ini");

            // The ini text is parsed by the Font type converter, so it must be in that converter's
            // string form; with the fallback "" the result depends on how the converter treats an
            // empty string.
            font = (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromString(ini.ReadString("字体设置", "字体字号", ""));

            //读取monitor信息
            monitorValue = ini.ReadInt("报警", "强度", 0);
            // Always starts false whatever the ini file holds; only the 监视显示 setter turns it on.
            displayMonitor = false;
            // The text must be a value the bool converter can parse, such as "True" or "False"; any
            // other string makes the converter throw, and the constructor fails. A missing entry
            // keeps the field default.
            autoRefreashFile = (bool)TypeDescriptor.GetConverter(typeof(bool)).ConvertFromString(ini.ReadString("报警", "自动更新", autoRefreashFile.ToString()));
            // The ini fallback is 0, so a missing entry gives an interval of 0 rather than the
            // field's initial 10.
            autoRefreashFileTime = ini.ReadInt("报警", "更新间隔", 0);
        }

        /// <summary>
        /// The four 监视 properties expose the alarm and refresh fields directly with no range
        /// checks, so negative or zero numbers are accepted as given.
        /// </summary>
        [Description("监视显示")]
        [Category("监视")]
        public bool 监视显示
        {
            get { return displayMonitor; }
            set { displayMonitor = value; }
        }

        [Description("监视数值")]
        [Category("监视")]
        public int 监视数值
        {
            get { return monitorValue; }
            set { monitorValue = value; }
        }
        [Description("自动更新")]
        [Category("监视")]
        public bool 自动更新
        {
            get { return autoRefreashFile; }
            set { autoRefreashFile = value; }
        }

        [Description("更新时间")]
        [Category("监视")]
        public int 更新时间
        {
            get { return autoRefreashFileTime; }
            set { autoRefreashFileTime = value; }
        }

        /// <summary>
        /// Stores whatever string it is given in prodCode; no parsing or checking happens here.
        /// </summary>
        [DefaultValue(1)]
        [Category("产品属性")]
        public string 产品号
        {
            get { return prodCode; }
            set { prodCode = value; }
        }

        [Category("产品属性")]
        public string 仰角
        {
            get { return elevation; }
            set { elevation = value; }
        }

        [Category("产品属性")]
        public string 体扫时间
        {
            get { return prodDateTime; }
            set { prodDateTime = value; }
        }

        [Category("产品属性")]
        public string 最大最小值
        {
            get { return maxvalue; }
            set { maxvalue = value; }
        }

        [Category("产品属性")]
        public string 最大距离
        {
            get { return maxrange; }
            set { maxrange = value; }
        }
        [Category("产品属性")]
        public string 分辨率
        {
            get { return res; }
            set { res = value; }
        }
        //******************************站点属性*********************************
        [Category("站点属性")]
        public string 雷达站号
        {
            get { return siteCode; }
            set { siteCode = value; }
        }
        [Category("站点属性")]
        public string 站点经度
        {
            get { return lon; }
            set { lon = value; }
        }
        [Category("站点属性")]
        public string 站点纬度
        {
            get { return lat; }
            set { lat = value; }
        }
        [Category("站点属性")]
        public string 站点高度
        {
            get { return height; }
            set { height = value; }
        }
        [Category("产品属性")]
        public string 产品版本
        {
            // The getter returns a fixed literal and the setter writes appVersion, which this
            // getter never reads, so assigning a value leaves the displayed text unchanged.
            get { return "10.8.S.C.1"; }
            set { appVersion = value; }
        }

        /// <summary>
        /// 色表NN maps to ClrTable[NN-1]; for example 色表01 is index 0, and a write replaces the array
        /// element in place.
        /// </summary>
        [Category("色表")]
        public System.Drawing.Color 色表01
        {
            get { return ClrTable[0]; }
            set { ClrTable[0] = value; }
        }

        [Category("色表")]
        public System.Drawing.Color 色表02
        {
            get { return ClrTable[1]; }
            set { ClrTable[1] = value; }
        }

        [Category("色表")]
        public System.Drawing.Color 色表03
        {
            get { return ClrTable[2]; }
            set { ClrTable[2] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表04
        {
            get { return ClrTable[3]; }
            set { ClrTable[3] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表05
        {
            get { return ClrTable[4]; }
            set { ClrTable[4] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表06
        {
            get { return ClrTable[5]; }
            set { ClrTable[5] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表07
        {
            get { return ClrTable[6]; }
            set { ClrTable[6] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表08
        {
            get { return ClrTable[7]; }
            set { ClrTable[7] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表09
        {
            get { return ClrTable[8]; }
            set { ClrTable[8] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表10
        {
            get { return ClrTable[9]; }
            set { ClrTable[9] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表11
        {
            get { return ClrTable[10]; }
            set { ClrTable[10] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表12
        {
            get { return ClrTable[11]; }
            set { ClrTable[11] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表13
        {
            get { return ClrTable[12]; }
            set { ClrTable[12] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表14
        {
            get { return ClrTable[13]; }
            set { ClrTable[13] = value; }
        }
        [Category("色表")]
        public System.Drawing.Color 色表15
        {
            get { return ClrTable[14]; }
            set { ClrTable[14] = value; }
        }
        /// <summary>
        /// 色表16 uses the last slot, index 15; a seventeenth color property would also need the
        /// array size of 16 in ClrTable's initializer to grow.
        /// </summary>
        [Category("色表")]
        public System.Drawing.Color 色表16
        {
            get { return ClrTable[15]; }
            set { ClrTable[15] = value; }
        }

        /// <summary>
        /// 色表等级值NN maps to ClrLevel[NN-1] with the same numbering as the color slots, so 色表等级值01
        /// and 色表01 both refer to index 0.
        /// </summary>
        [Category("色表等级值")]
        public string 色表等级值01
        {
            get { return ClrLevel[0]; }
            set { ClrLevel[0] = value; }
        }

        [Category("色表等级值")]
        public string 色表等级值02
        {
            get { return ClrLevel[1]; }
            set { ClrLevel[1] = value; }
        }

        [Category("色表等级值")]
        public string 色表等级值03
        {
            get { return ClrLevel[2]; }
            set { ClrLevel[2] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值04
        {
            get { return ClrLevel[3]; }
            set { ClrLevel[3] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值05
        {
            get { return ClrLevel[4]; }
            set { ClrLevel[4] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值06
        {
            get { return ClrLevel[5]; }
            set { ClrLevel[5] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值07
        {
            get { return ClrLevel[6]; }
            set { ClrLevel[6] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值08
        {
            get { return ClrLevel[7]; }
            set { ClrLevel[7] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值09
        {
            get { return ClrLevel[8]; }
            set { ClrLevel[8] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值10
        {
            get { return ClrLevel[9]; }
            set { ClrLevel[9] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值11
        {
            get { return ClrLevel[10]; }
            set { ClrLevel[10] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值12
        {
            get { return ClrLevel[11]; }
            set { ClrLevel[11] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值13
        {
            get { return ClrLevel[12]; }
            set { ClrLevel[12] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值14
        {
            get { return ClrLevel[13]; }
            set { ClrLevel[13] = value; }
        }
        [Category("色表等级值")]
        public string 色表等级值15
        {
            get { return ClrLevel[14]; }
            set { ClrLevel[14] = value; }
        }
        /// <summary>
        /// This property uses the last slot, index 15; ClrLevel is created with 16 elements, so any
        /// index above 15 would throw IndexOutOfRangeException.
        /// </summary>
        [Category("色表等级值")]
        public string 色表等级值16
        {
            get { return ClrLevel[15]; }
            set { ClrLevel[15] = value; }
        }

    }
}
