/*
 * Reads and writes string and int values in one INI profile, CameraPara.ini in the CCDConfig
 * folder under the startup path, through a lazily created shared instance. Each Read and Write
 * loads the whole file again under one lock, and Write rewrites the whole file. Nothing is cached,
 * so changes made to the file between calls are seen. FindSection and FindKey find lines by
 * trimmed, case-insensitive comparison, and both reading and writing go through them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CL_CCDBasicDataType
{
    /// <summary>
    /// The camera profile: an INI file of [section] and key=value lines in the CCDConfig folder.
    /// A missing file, section or key reads as the default.
    /// </summary>
    public class XProfIniFile_CameraPara
    {
        private static XProfIniFile_CameraPara _instance = null;
        public static XProfIniFile_CameraPara Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new XProfIniFile_CameraPara();
                return _instance;
            }
        }

        private readonly string m_Folder = Application.StartupPath + @"\CCDConfig";
        private readonly object m_Lock = new object();

        private string FileName { get { return m_Folder + @"\CameraPara.ini"; } }

        public string Read(string Section, string Key, string Default)
        {
            lock (m_Lock)
            {
                List<string> lines = LoadLines();
                int i = FindKey(lines, Section, Key);
                // The value is all the text after the first '=', trimmed, so the line "Gain = a=b
                // " reads as "a=b".
                return i < 0 ? Default : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
        }

        public int ReadInt(string Section, string Key, int Default)
        {
            int value;
            // Read gets "" as its default, so a missing key and a value such as "12.5" or "abc"
            // all fail to parse and give Default.
            return int.TryParse(Read(Section, Key, ""), out value) ? value : Default;
        }

        public void Write(string Section, string Key, string Value)
        {
            lock (m_Lock)
            {
                List<string> lines = LoadLines();
                int i = FindKey(lines, Section, Key);
                if (i >= 0)
                {
                    // The replaced line keeps the key as spelled in this call, not as spelled in
                    // the file, and loses any spacing around '='.
                    lines[i] = Key + "=" + Value;
                }
                else
                {
                    //段不存在就加在文件末尾 新键加在段的末尾
                    int start = FindSection(lines, Section);
                    if (start < 0)
                    {
                        lines.Add("[" + Section + "]");
                        start = lines.Count - 1;
                    }
                    // Example: for the lines [A], k=1, [B], the scan stops at index 2, so a new A
                    // key is inserted just before [B].
                    int end = start + 1;
                    while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                        end++;
                    lines.Insert(end, Key + "=" + Value);
                }
                // Creating the folder first lets the first Write succeed when neither the folder
                // nor the file exists yet.
                Directory.CreateDirectory(m_Folder);
                File.WriteAllLines(FileName, lines);
            }
        }

        public void WriteInt(string Section, string Key, int Value)
        {
            Write(Section, Key, Value.ToString());
        }

        private List<string> LoadLines()
        {
            return File.Exists(FileName) ? new List<string>(File.ReadAllLines(FileName)) : new List<string>();
        }

        private static int FindSection(List<string> lines, string Section)
        {
            // Only the first matching header is found, so a later duplicate of a section is never
            // read or written.
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + Section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, string Section, string Key)
        {
            int start = FindSection(lines, Section);
            if (start < 0)
                return -1;
            for (int i = start + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
