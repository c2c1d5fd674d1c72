using System;
using System.IO;
using System.Windows.Forms;

namespace CL_LogNote
{
    /// <summary>
    /// The running log: each note is appended, with its time, to Note.log beside the program.
    /// The camera callbacks write notes from their own threads.
    /// </summary>
    public class Class_Note
    {
        private static Class_Note _instance = null;
        private static readonly object m_Lock = new object();
        public static Class_Note Instance
        {
            get
            {
                lock (m_Lock)
                {
                    if (_instance == null)
                        _instance = new Class_Note();
                    return _instance;
                }
            }
        }

        private readonly string m_FileName = Application.StartupPath + @"\Note.log";

        public void ShowNote(string Note)
        {
            lock (m_Lock)
            {
                File.AppendAllText(m_FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Note + Environment.NewLine);
            }
        }
    }
}
