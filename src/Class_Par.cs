/*
 * Keeps settings for six camera slots in a static list and stores them in a profile through
 * XProfIniFile_CameraPara, with one section per slot named CCDName plus the slot index, such as
 * "CM_HIKVisionGray0". LoadPar fills the slots and SavePar writes them back. The camera config
 * methods copy a device's full feature set to or from a per-slot file, but only for slots that are
 * both open and in use. SnGetCCDIndex maps a serial number back to its slot, and Class_Camera
 * pairs a serial number with a model.
 */
using CL_CCDBasicDataType;
using MvCamCtrl.NET;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace CM_HIKVision
{
    public class Class_Par
    {
        public bool m_Open = false;//标记是否采集
        /// <summary>
        /// Stored per slot. When LoadPar finds no open slot, it resets this to the slot's own
        /// index.
        /// </summary>
        public int m_CCDMode = 0;//CCD映射机台使用顺序
        public bool m_Using = false;//打开采集成功
        /// <summary>
        /// Used as an index into Class_Tool.Instance.listCamera, not as a native handle.
        /// </summary>
        public int m_hCamera = 0;//打开的句柄

        public MyCamera.MV_CAM_TRIGGER_MODE mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF;


        public const string CCDName = "CM_HIKVisionGray";


        /// <summary>
        /// Root folder for per-slot camera feature files. Those files go in the CM_HIKVisionGray
        /// subfolder.
        /// </summary>
        public readonly static string m_FileName = Application.StartupPath + @"\CCDConfig";

        //图像翻转
        public bool ResverseX = false;
        public bool ResverseY = false;

        public string m_chSerialNumber = "";//相机序列号

        /// <summary>
        /// Holds six slots, fixed at startup. LoadPar reads exactly six by index, so shrinking this
        /// list breaks loading.
        /// </summary>
        public static List<Class_Par> m_ListPar = new List<Class_Par>()
        {
            new Class_Par(),
            new Class_Par(),
            new Class_Par() ,
            new Class_Par() ,
            new Class_Par() ,
            new Class_Par() ,
        };

        public static int CCDCount = 0;


        public static bool m_UsingCheckchSerialNumber = false;//使用检查相机序列号



        public static void SavePar()
        {
            // Booleans are stored inverted in the profile: 0 means true and 1 means false. LoadPar
            // reads them back the same way.
            XProfIniFile_CameraPara.Instance.WriteInt(CCDName, "m_UsingCheckchSerialNumber", m_UsingCheckchSerialNumber ? 0 : 1);

            for (int i = 0; i < m_ListPar.Count; i++)
            {

                XProfIniFile_CameraPara.Instance.WriteInt(CCDName + i.ToString(), "m_CCDMode", m_ListPar[i].m_CCDMode);
                XProfIniFile_CameraPara.Instance.WriteInt(CCDName + i.ToString(), "m_Open", (m_ListPar[i].m_Open) ? 0 : 1);

                // Stored as the enum member name so LoadPar can parse it back.
                XProfIniFile_CameraPara.Instance.Write(CCDName + i.ToString(), "MV_CAM_TRIGGER_MODE", m_ListPar[i].mV_CAM_TRIGGER_MODE.ToString());



                XProfIniFile_CameraPara.Instance.WriteInt(CCDName + i.ToString(), "ResverseX", (m_ListPar[i].ResverseX) ? 0 : 1);
                XProfIniFile_CameraPara.Instance.WriteInt(CCDName + i.ToString(), "ResverseY", (m_ListPar[i].ResverseY) ? 0 : 1);
                // A slot left empty at load time now holds "NoSet", so that text is what gets
                // saved back.
                XProfIniFile_CameraPara.Instance.Write(CCDName + i.ToString(), "m_chSerialNumber", m_ListPar[i].m_chSerialNumber);

            }

        }
        public static void LoadPar()
        {

            int SlotCount = 6;


            bool NoSlotOpen = true;
            // A missing key defaults to 1, which reads as false.
            m_UsingCheckchSerialNumber = (XProfIniFile_CameraPara.Instance.ReadInt(CCDName, "m_UsingCheckchSerialNumber", 1)) == 0 ? true : false;

            for (int i = 0; i < SlotCount; i++)
            {
                m_ListPar[i].m_CCDMode = XProfIniFile_CameraPara.Instance.ReadInt(CCDName + i.ToString(), "m_CCDMode", 0);

                m_ListPar[i].m_Open = (XProfIniFile_CameraPara.Instance.ReadInt(CCDName + i.ToString(), "m_Open", 1)) == 0 ? true : false;


                // The slot's current mode is the default when the key is absent. Text that is not
                // a member name makes Enum.Parse throw and stops the load.
                m_ListPar[i].mV_CAM_TRIGGER_MODE = (MyCamera.MV_CAM_TRIGGER_MODE)Enum.Parse(typeof(MyCamera.MV_CAM_TRIGGER_MODE), XProfIniFile_CameraPara.Instance.Read(CCDName + i.ToString(), "MV_CAM_TRIGGER_MODE", m_ListPar[i].mV_CAM_TRIGGER_MODE.ToString()));



                m_ListPar[i].ResverseX = (XProfIniFile_CameraPara.Instance.ReadInt(CCDName + i.ToString(), "ResverseX", 1)) == 0 ? true : false;
                m_ListPar[i].ResverseY = (XProfIniFile_CameraPara.Instance.ReadInt(CCDName + i.ToString(), "ResverseY", 1)) == 0 ? true : false;
                m_ListPar[i].m_chSerialNumber = XProfIniFile_CameraPara.Instance.Read(CCDName + i.ToString(), "m_chSerialNumber", "");

                if (m_ListPar[i].m_Open == true)
                {
                    NoSlotOpen = false;
                }
            }
            for (int i = 0; i < m_ListPar.Count; i++)
            {
                // An empty serial becomes "NoSet", so a later lookup never matches an empty
                // string.
                if(m_ListPar[i].m_chSerialNumber.Length == 0)
                {
                    m_ListPar[i].m_chSerialNumber = "NoSet";
                }
            }


            // When no slot is marked open, all six are opened and slot i is mapped to mode i, for
            // example slot 3 gets m_CCDMode 3.
            if (NoSlotOpen)
            {
                for (int i = 0; i < SlotCount; i++)
                {
                    m_ListPar[i].m_Open = true;
                    m_ListPar[i].m_CCDMode = i;
                }
            }
        }

        public static void LoadCameraConfig(int Class_ParIndex)//加载相机文件
        {
            // Skips slots that were not opened successfully, because m_hCamera only indexes a live
            // camera when m_Using is set.
            if (m_ListPar[Class_ParIndex].m_Open && m_ListPar[Class_ParIndex].m_Using)
            {
                string strConfigFile = m_FileName + @"\CM_HIKVisionGray\CCD" + Class_ParIndex.ToString() + ".config";
                // The folder is not created here, unlike in SaveCameraConfig.
                Class_Tool.Instance.listCamera[m_ListPar[Class_ParIndex].m_hCamera].Camera.MV_CC_FeatureLoad_NET(strConfigFile);
            }
        }

        public static void SaveCameraConfig(int Class_ParIndex)//保存相机文件
        {
            if (m_ListPar[Class_ParIndex].m_Open && m_ListPar[Class_ParIndex].m_Using)
            {
                // Creates the subfolder first so the SDK save call has somewhere to write.
                if (System.IO.Directory.Exists(m_FileName + @"\CM_HIKVisionGray") == false) System.IO.Directory.CreateDirectory(m_FileName + @"\CM_HIKVisionGray");
                string strConfigFile = m_FileName + @"\CM_HIKVisionGray\CCD" + Class_ParIndex.ToString() + ".config";
                Class_Tool.Instance.listCamera[m_ListPar[Class_ParIndex].m_hCamera].Camera.MV_CC_FeatureSave_NET(strConfigFile);
            }
        }



        /// <summary>
        /// 序列号寻找回对应CCD编号
        /// </summary>
        /// <param name="CameraSN"></param>
        /// <returns></returns>
        public static int SnGetCCDIndex(string CameraSN)
        {


         
            {
                // Returns the first slot whose serial matches exactly, or -1 when none match.
                int RetIndex = -1;
                for (int i = 0; i < m_ListPar.Count; i++)
                {
                    if (m_ListPar[i].m_chSerialNumber == CameraSN)
                    {
                        RetIndex = i;
                        break;
                    }
                }

                return RetIndex;
            }


        }




    }

    /// <summary>
    /// Holds a camera's serial number and model. Both default to empty strings when a constructor
    /// leaves them out.
    /// </summary>
    public class Class_Camera
    {
        public string SN = "", Model = "";

        public Class_Camera()//构造函数
        {

        }

        public Class_Camera(string _SN)
        {
            SN = _SN;
        }

        public Class_Camera(string _SN, string _Model)
        {
            SN = _SN;
            Model = _Model;
        }

    }

}
