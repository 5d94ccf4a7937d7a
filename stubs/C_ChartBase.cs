// Stand-in for the host workstation's C_ChartBase: the abstract base of every map layer, holding the members that the
// radar layer overrides and the fields it uses.
using System;
using System.Collections;
using basic;
using basic.OPENGL.Entities;

namespace renvofen.micaps3
{
    public abstract class C_ChartBase
    {
        public Map map;
        public string cb_filename;
        public int cb_fileType;

        public DateTime DeadDateTime { get; set; }

        public abstract int Z_Order { get; set; }
        public abstract void AddLayer(ArrayList list);
        public abstract void beforeDispose();
        public abstract string ReadFile(string filename);
        public abstract void Draw(GLGraphics g);
        public abstract string Description();
        public abstract object GetPropertyInstance();
        public abstract DateTime getDateTimeFromFilename(string filename, out DateTime basetime, out int fcstminutes);
        public abstract string getFilenameByTimeInterval(string fullPathFile, int prevOrNext, DateTime specialTime, out double realInterval);
        public abstract DateTime NextDateTime();
        public abstract DateTime PreviousDateTime();
        public abstract string ReadDB(object parameter);
        public abstract string ReadXmlFile(string filename);
    }
}
