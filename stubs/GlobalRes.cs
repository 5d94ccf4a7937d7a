// Stand-in for the host workstation's GlobalRes: the host's shared state that a layer reads.
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace renvofen.micaps3
{
    public static class GlobalRes
    {
        /// <summary>Module key to the folder the module is deployed in.</summary>
        public static Dictionary<string, string> DeployModual = new Dictionary<string, string>();
        public static TextWriter micapsLog;
        /// <summary>The host's map view.</summary>
        public static Control currentGraphics;
        public static bool noMessageBox;
    }
}
