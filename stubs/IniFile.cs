// Stand-in for the host workstation's IniFile: reads [section] and key=value lines of a UTF-8 settings file.
using System.IO;
using System.Text;

namespace renvofen.micaps3
{
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            if (!File.Exists(path)) return defaultValue;
            string current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == section && eq > 0 && line.Substring(0, eq).Trim() == key)
                    return line.Substring(eq + 1).Trim();
            }
            return defaultValue;
        }

        public int ReadInt(string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(ReadString(section, key, null), out value) ? value : defaultValue;
        }
    }
}
