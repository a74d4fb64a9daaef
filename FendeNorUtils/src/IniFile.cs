using System;
using System.Collections.Generic;
using System.IO;

namespace FendeNor.Utils
{
    // A plain INI text file ([section] lines, then key=value lines), read and written in managed code.
    public class IniFile
    {
        private string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (insertAt >= 0)
                        break;
                    if (String.Equals(line, "[" + Section + "]", StringComparison.OrdinalIgnoreCase))
                        insertAt = i + 1;
                }
                else if (insertAt >= 0 && SameKey(line, Key))
                {
                    lines[i] = Key + "=" + Value;
                    File.WriteAllLines(path, lines.ToArray());
                    return;
                }
                else if (insertAt >= 0 && line.Length > 0)
                {
                    insertAt = i + 1;
                }
            }
            if (insertAt < 0)
            {
                lines.Add("[" + Section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, Key + "=" + Value);
            File.WriteAllLines(path, lines.ToArray());
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
                return "";
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                    inSection = String.Equals(line, "[" + Section + "]", StringComparison.OrdinalIgnoreCase);
                else if (inSection && SameKey(line, Key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        private static bool SameKey(string line, string key)
        {
            int eq = line.IndexOf('=');
            return eq > 0 && String.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
