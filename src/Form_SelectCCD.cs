using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CM_HIKVision
{
    /// <summary>
    /// Lets the user pick, from the cameras found, the ones that the slots use; OK writes the
    /// ticked serial numbers into the slots in list order and saves the profile.
    /// </summary>
    public partial class Form_SelectCCD : Form
    {
        private readonly List<Class_Camera> m_ListClass_Camera;

        public Form_SelectCCD(List<Class_Camera> ListClass_Camera)
        {
            InitializeComponent();
            m_ListClass_Camera = ListClass_Camera;
            foreach (Class_Camera camera in m_ListClass_Camera)
            {
                checkedListBox_Camera.Items.Add(camera.SN + "    " + camera.Model);
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            //勾选的相机按顺序放入CCD 0开始 其余CCD清空序列号
            int slot = 0;
            for (int i = 0; i < m_ListClass_Camera.Count && slot < Class_Par.m_ListPar.Count; i++)
            {
                if (checkedListBox_Camera.GetItemChecked(i))
                {
                    Class_Par.m_ListPar[slot++].m_chSerialNumber = m_ListClass_Camera[i].SN;
                }
            }
            for (; slot < Class_Par.m_ListPar.Count; slot++)
            {
                Class_Par.m_ListPar[slot].m_chSerialNumber = "";
            }
            Class_Par.SavePar();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
