/*
 * Keeps a single output window whose read-only, multiline text box fills the form. ShowTexts
 * stamps each text with the time and appends it. Once the handle exists, a call from another
 * thread is passed to the window's thread with BeginInvoke; before that, the text is appended
 * directly.
 */
using System;
using System.Windows.Forms;

namespace FormTextShow
{
    /// <summary>
    /// The output window: each text is appended, with its time, as a line of its text box.
    /// </summary>
    public class Form_Output : Form
    {
        private static Form_Output _instance = null;
        public static Form_Output Instance
        {
            get
            {
                // A disposed window is replaced by a new, empty one on the next access.
                if (_instance == null || _instance.IsDisposed)
                    _instance = new Form_Output();
                return _instance;
            }
        }

        private readonly TextBox textBox_Output = new TextBox();

        public Form_Output()
        {
            Text = "Output";
            textBox_Output.Multiline = true;
            textBox_Output.ReadOnly = true;
            textBox_Output.ScrollBars = ScrollBars.Vertical;
            textBox_Output.Dock = DockStyle.Fill;
            Controls.Add(textBox_Output);
        }

        public void ShowTexts(string Texts)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + Texts + Environment.NewLine;
            //窗体已显示时在窗体线程追加
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(new Action(() => textBox_Output.AppendText(line)));
            else
                textBox_Output.AppendText(line);
        }
    }
}
