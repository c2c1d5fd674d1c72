/*
 * Drives GigE cameras through the MvCamCtrl.NET SDK, exposed as one lazily created shared
 * instance. InitCCD enumerates the devices, matches each to a parameter entry in
 * Class_Par.m_ListPar (by serial number or by enumeration order) and calls OpenCCD, which creates,
 * opens and configures that camera, registers ImageCallBack and starts grabbing. Each incoming
 * frame is copied into the slot's Mat; when the parameters say external trigger, processing also
 * runs inside the callback. GetMat hands that Mat to callers, and the remaining methods read or
 * write single camera features on an opened slot. listCamera, Class_Par.m_ListPar and m_ErrMessage
 * are shared by every method, so InitCCD must run before the others and CloseCamera last.
 */
using System;
using System.Collections.Generic;
using MvCamCtrl.NET;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using FormTextShow;
using CL_LogNote;
using WCLCCDMotion;

namespace CM_HIKVision
{
    public class Class_Tool : CL_CCDBasicDataType.Class_CameraBasic
    {
        public Class_Tool() { }
        /// <summary>
        /// Per-slot camera state. Because it is a struct held in an array, the code writes fields
        /// through listCamera[i].X on the array element; copying a slot into a local first would
        /// change only the copy.
        /// </summary>
        public struct CAMERA
        {
            public MyCamera Camera;
            public UInt32 m_nBufSizeForSaveImage;
            public byte[] m_pBufForSaveImage;
            public IntPtr pBufForDriver;
            public MyCamera.MV_FRAME_OUT_INFO_EX FrameInfo;
            public byte[] m_bBufForDriver;
            public MyCamera.cbOutputExdelegate cbImage;
            public ManualResetEvent GetMatManualResetEvent;
            public Mat mat;
            public MyCamera.MV_CC_DEVICE_INFO DeviceInfo;
        }
        private static Class_Tool _instance = null;
        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards; the methods
        /// also reach each other through it (Instance.SetGrabbing and others).
        /// </summary>
        public static Class_Tool Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Class_Tool();
                return Class_Tool._instance;
            }
        }
        /// <summary>
        /// One slot per parameter entry, indexed by the entry's position in Class_Par.m_ListPar,
        /// not by the camera's position in the enumeration list. A slot whose entry is not opened
        /// keeps a null Camera, so feature methods called on it throw.
        /// </summary>
        internal CAMERA[] listCamera;
        /// <summary>
        /// Filled by MV_CC_EnumDevices_NET in InitCCD; its pDeviceInfo pointers are read with
        /// Marshal.PtrToStructure once per device in each pass.
        /// </summary>
        MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList;

        List<Image<Gray, byte>> m_listOutImg=new List<Image<Gray, byte>> ();
        /// <summary>
        /// Holds the text of the most recent failure. The class never clears it, so it keeps the
        /// last error until another failure overwrites it, even after later calls succeed.
        /// </summary>
        public string m_ErrMessage { private set; get; }

        //相机的类
        public List<Class_Camera> m_ListClass_Camera = new List<Class_Camera>();
        /// <summary>
        /// Returns false only when enumeration fails or an exception escapes; once enumeration
        /// succeeds it returns true whatever each OpenCCD call returned, so per-camera failures
        /// show up only in m_ErrMessage and the log.
        /// </summary>
        public bool InitCCD()
        {
            try
            {
                Class_Note.Instance.ShowNote("海康威视相机初始化");
                Class_Par.LoadPar();
                System.GC.Collect();//把没用的删除
                // Only GigE devices are requested. If enumeration succeeds with nDeviceNum 0, the
                // loops below do nothing and the method still returns true.
                int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE, ref m_pDeviceList);
                if (0 != nRet)
                {
                    m_ErrMessage = "Enumerate devices fail!无相机连接" + nRet.ToString();
                    Class_Note.Instance.ShowNote(m_ErrMessage);
                    return false;
                }
                //设置要启用的相机
                SetOpenCCD(m_pDeviceList);

                Class_Note.Instance.ShowNote("海康威视相机数量" + m_pDeviceList.nDeviceNum.ToString());
                // CCDCount is reset before counting so a repeated InitCCD does not add to an old
                // total. With three GigE cameras and serial checking on, two of whose serials
                // appear in m_ListPar, it ends at 2; with serial checking off it ends at 3.
                Class_Par.CCDCount = 0;
                for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
                {
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        MyCamera.MV_GIGE_DEVICE_INFO device1 = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        Class_Note.Instance.ShowNote(device1.chModelName);
                        Class_Note.Instance.ShowNote(device1.chSerialNumber);
                        Class_Note.Instance.ShowNote(device1.chManufacturerName);
                        if (Class_Par.m_UsingCheckchSerialNumber)
                        {
                            for (int j = 0; j < Class_Par.m_ListPar.Count; j++)
                            {
                                // The inner loop breaks on the first matching entry, so one camera
                                // adds at most 1 even if its serial is listed twice.
                                if (device1.chSerialNumber == Class_Par.m_ListPar[j].m_chSerialNumber)
                                {
                                    Class_Note.Instance.ShowNote("识别OK" + device1.chSerialNumber + "   " + Class_Par.m_ListPar[j].m_chSerialNumber);
                                    Class_Par.CCDCount++;
                                    break;
                                }
                            }

                        }
                        else
                        {
                            Class_Note.Instance.ShowNote("++");
                            Class_Par.CCDCount++;
                        }

                    }
                }
                Class_Note.Instance.ShowNote("相机数量" + Class_Par.CCDCount.ToString());
                //打开相机

                listCamera = new CAMERA[Class_Par.m_ListPar.Count];
                // Second pass: opens cameras into the slots of listCamera, which was just sized to
                // the number of parameter entries rather than to CCDCount.
                for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
                {
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType != MyCamera.MV_GIGE_DEVICE)
                        continue;
                    MyCamera.MV_GIGE_DEVICE_INFO device1 = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    if (Class_Par.m_UsingCheckchSerialNumber)
                    {
                        // A serial not found in the parameter entries gives -1 and that camera is
                        // skipped without opening.
                        int j = Class_Par.SnGetCCDIndex(device1.chSerialNumber);
                        if (j != -1)
                        {
                            OpenCCD(j, device);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Without serial checking, the enumeration index is the slot. With three
                        // cameras and two entries, the third camera's m_ListPar[2] access throws
                        // inside OpenCCD's try, which returns false for that camera only.
                        OpenCCD(i, device);
                    }


                }
               
                return true;
            }
            catch (Exception ex)
            {
                m_ErrMessage = "OpenCCD" + ex.ToString();
                return false;
            }

        }
        /// <summary>
        /// Lists every GigE device (serial and model) in m_ListClass_Camera, which is appended to
        /// on each call. Then, only when serial checking is on and more devices are found than
        /// there are parameter entries (for example 3 devices and 2 entries), it shows the
        /// selection dialog.
        /// </summary>
        private void SetOpenCCD(MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList)
        {
            for (int i = 0; i < m_pDeviceList.nDeviceNum; i++)
            {
                MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                if (device.nTLayerType != MyCamera.MV_GIGE_DEVICE)
                    continue;
                MyCamera.MV_GIGE_DEVICE_INFO device1 = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                //显示在界面上
                m_ListClass_Camera.Add(new Class_Camera(device1.chSerialNumber, device1.chModelName));
            }
            if (!Class_Par.m_UsingCheckchSerialNumber)
                return;
            if (m_pDeviceList.nDeviceNum > Class_Par.m_ListPar.Count)
            {
                Class_Par.m_UsingCheckchSerialNumber = true;
                Form_SelectCCD form_SelectCCD = new Form_SelectCCD(m_ListClass_Camera);
                // ShowDialog blocks until the dialog closes, so InitCCD's counting and opening run
                // only after it.
                form_SelectCCD.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing and returns true when the entry's m_Open is false. Otherwise it runs the
        /// SDK steps in order: create, open, packet size, trigger mode, mirror, callback
        /// registration, acquisition mode, start grabbing. Each failing step returns false at once
        /// and leaves the later ones undone.
        /// </summary>
        private bool OpenCCD(int CCDIndex, MyCamera.MV_CC_DEVICE_INFO device)
        {
            try
            {
                //打开这个相机
                if (Class_Par.m_ListPar[CCDIndex].m_Open)
                {
                    // Feature methods take m_hCamera as their listCamera index; setting it to the
                    // slot index keeps the two the same for every opened camera.
                    Class_Par.m_ListPar[CCDIndex].m_hCamera = CCDIndex;
                    listCamera[CCDIndex].Camera = new MyCamera();
                    listCamera[CCDIndex].FrameInfo = new MyCamera.MV_FRAME_OUT_INFO_EX();
                    // The delegate is stored in the slot, so the array keeps a reference to the
                    // same instance that is registered with the SDK below.
                    listCamera[CCDIndex].cbImage = new MyCamera.cbOutputExdelegate(ImageCallBack);
                    listCamera[CCDIndex].GetMatManualResetEvent = new ManualResetEvent(false);
                    // SetAcquisitionMode(int) later reads the manufacturer from this field, so it
                    // has to be set before that call.
                    listCamera[CCDIndex].DeviceInfo = device;
                    // m_Using is set before the device is created, so CloseCamera also visits
                    // slots whose later open steps returned false.
                    Class_Par.m_ListPar[CCDIndex].m_Using = true;
                    Class_Note.Instance.ShowNote("初始化相机");
                    int nRet = listCamera[CCDIndex].Camera.MV_CC_CreateDevice_NET(ref device);
                    if (MyCamera.MV_OK != nRet)
                    {
                        m_ErrMessage = "初始化相机异常---Create!" + nRet.ToString();
                        Class_Note.Instance.ShowNote(m_ErrMessage);
                        return false;
                    }
                    Class_Note.Instance.ShowNote("打开相机");

                    nRet = listCamera[CCDIndex].Camera.MV_CC_OpenDevice_NET();
                    if (MyCamera.MV_OK != nRet)
                    {
                        m_ErrMessage = "初始化相机异常---Open!" + nRet.ToString();
                        Class_Note.Instance.ShowNote(m_ErrMessage);

                        return false;
                    }

                    // ch:探测网络最佳包大小(只对GigE相机有效) | en:Detection network optimal package size(It only works for the GigE camera)
                    Class_Note.Instance.ShowNote("设置网络相机最优数据包");
                    // A result of 0 or less is treated as failure and stops the open. A positive
                    // size is written to GevSCPSPacketSize.
                    int nPacketSize = listCamera[CCDIndex].Camera.MV_CC_GetOptimalPacketSize_NET();
                    if (nPacketSize > 0)
                    {
                        nRet = listCamera[CCDIndex].Camera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                        if (nRet != MyCamera.MV_OK)
                        {
                            m_ErrMessage = "Warning: Set Packet Size failed {0:x8}" + nRet.ToString() + "nPacketSize" + nPacketSize.ToString();
                            Class_Note.Instance.ShowNote(m_ErrMessage);
                            return false;
                        }
                    }
                    else
                    {
                        m_ErrMessage = "Warning: Get Packet Size failed {0:x8}" + nPacketSize.ToString();
                        Class_Note.Instance.ShowNote(m_ErrMessage);
                        return false;
                    }
                    //设置触发
                    Class_Note.Instance.ShowNote("设置触发模式");
                    // The trigger mode comes from the parameter entry, and the same value decides
                    // how ImageCallBack and GetMat behave for this slot.
                    nRet = listCamera[CCDIndex].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)Class_Par.m_ListPar[CCDIndex].mV_CAM_TRIGGER_MODE);
                    if (nRet != MyCamera.MV_OK)
                    {
                        m_ErrMessage = "设置触发模式异常!" + nRet.ToString();
                        return false;
                    }

                    //如果X能镜像 则镜像 不能就跳过
                    Class_Note.Instance.ShowNote("X反向");
                    // Mirror failures are only logged. SetReverseX and SetReverseY return true
                    // when the node is not read-write, so a camera without the node passes
                    // silently.
                    if (!SetReverseX(Class_Par.m_ListPar[CCDIndex].m_hCamera, Class_Par.m_ListPar[CCDIndex].ResverseX))
                    {
                        Class_Note.Instance.ShowNote("设置X反向失败 可能是该相机没有X镜像");
                    }
                    Class_Note.Instance.ShowNote("设置Y反向镜像");
                    if (!SetReverseY(Class_Par.m_ListPar[CCDIndex].m_hCamera, Class_Par.m_ListPar[CCDIndex].ResverseY))
                    {
                        Class_Note.Instance.ShowNote("设置Y反向失败 可能是该相机没有Y镜像");
                    }


                    // Writes the same trigger mode a second time, after the mirror settings; a
                    // failure here still stops the open before the callback is registered.
                    nRet = listCamera[CCDIndex].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)Class_Par.m_ListPar[CCDIndex].mV_CAM_TRIGGER_MODE);
                    if (nRet != MyCamera.MV_OK)
                    {
                        m_ErrMessage = "设置触发模式异常!" + nRet.ToString();
                        return false;
                    }
                    //注册图像数据回调Register image data callback
                    nRet = listCamera[CCDIndex].Camera.MV_CC_RegisterImageCallBackEx_NET(listCamera[CCDIndex].cbImage, (IntPtr)CCDIndex);
                    if (nRet != MyCamera.MV_OK)
                    {
                        m_ErrMessage = "相机注册回调函数异常!" + nRet.ToString();
                        return false;
                    }



                    // The return value is ignored, so grabbing starts even if the acquisition mode
                    // could not be written.
                    SetAcquisitionMode(CCDIndex);

                    nRet = listCamera[CCDIndex].Camera.MV_CC_StartGrabbing_NET();
                    if (MyCamera.MV_OK != nRet)
                    {
                        m_ErrMessage = "开启取流失败!" + nRet.ToString();
                        return false;
                    }
                   
                }

                return true;


            }
            catch (Exception ex)
            {
                m_ErrMessage = "OpenCCD" + ex.ToString();
                return false;
            }

        }
        /// <summary>
        /// Runs for every frame from every camera. It always stores the frame and signals GetMat,
        /// and in trigger-ON mode it first runs the processing step.
        /// </summary>
        private void ImageCallBack(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser)
        {
            // Casts back the slot index that OpenCCD passed as pUser when registering.
            int Index = (Int32)pUser;
            // The frame is read as 8-bit gray with stride equal to width, one byte per pixel. A
            // 1280 x 1024 frame gives 1280 bytes per row and 1,310,720 bytes in all. The pixels are
            // copied out of the driver's buffer, which the next frame reuses, and each callback
            // replaces the previous mat of this camera.
            listCamera[Index].mat = new Image<Gray, byte>((int)pFrameInfo.nWidth, (int)pFrameInfo.nHeight, (int)pFrameInfo.nWidth, pData).Mat.Clone();
            //如果需要采集处理图片
            if (Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE == MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON)
            {
                // When set, the start delegate's return value becomes the entry's m_CCDMode, and
                // that mode is passed to processing and to the finish delegate.
                if (externTrigerStartDelegate != null)
                {
                    Class_Par.m_ListPar[Index].m_CCDMode = externTrigerStartDelegate();
                }
                Class_Note.Instance.ShowNote("相机索引" + Index.ToString());
                DateTime dateTime = DateTime.Now;
                Class_Note.Instance.ShowNote("开始 处理图片");
                // Processing runs synchronously inside the callback, before the event is set. The
                // logged CT is the elapsed seconds with four decimals, for example 0.1234.
                UC_Main.Instance.DealT1Ordor(Class_Par.m_ListPar[Index].m_CCDMode, false, true);
                DateTime dateTime1 = DateTime.Now;
                Class_Note.Instance.ShowNote("处理图片 完成 CT:" + (dateTime1 - dateTime).TotalSeconds.ToString("0.0000"));
                if (externTrigerFinishDelegate != null)
                {
                    externTrigerFinishDelegate(Class_Par.m_ListPar[Index].m_CCDMode);
                }

                // This CT covers only the finish delegate and the log call, timed from the end of
                // processing.
                Class_Note.Instance.ShowNote("回调 完成CT:" + (DateTime.Now - dateTime1).TotalSeconds.ToString("0.0000"));
            }
            //拿图片做值通知
            listCamera[Index].GetMatManualResetEvent.Set();

        }


        /// <summary>
        /// In trigger-OFF mode it waits for a fresh frame; in any other mode it returns the slot's
        /// latest Mat without waiting, which is null until the first frame arrives. An index
        /// outside the lists lands in the catch and returns null.
        /// </summary>
        public Mat GetMat(int Index)
        {
            try
            {

                switch (Class_Par.m_ListPar[Index].mV_CAM_TRIGGER_MODE)
                {
                    case MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF:
                        //拿图片做值通知
                        listCamera[Index].GetMatManualResetEvent.Reset();
                        // The wait is capped at 5000 ms; on timeout both logs are written and null
                        // is returned.
                        if (listCamera[Index].GetMatManualResetEvent.WaitOne(5000))
                        {
                            return listCamera[Index].mat;
                        }
                        else
                        {
                            Class_Note.Instance.ShowNote("CM_HIKVision 采集异常请装最新的相机驱动");
                            Form_Output.Instance.ShowTexts("CM_HIKVision 采集异常请装最新的相机驱动");

                        }

                        return null;
                    case MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON:
                        return listCamera[Index].mat;

                    default:
                        return listCamera[Index].mat;

                }

            }
            catch (Exception ex)
            {
                m_ErrMessage = "GetMat" + ex.ToString();
                return null;
            }
        }
        
        /// <summary>
        /// Stops grabbing, writes ExposureTime and restarts grabbing, but only when the camera's
        /// current value differs. The int is widened to float, so 8000 becomes 8000.0.
        /// </summary>
        public void SetExposure(int index, int Exposure) 
        {
            float fValue = Exposure;
            try
            {
                MyCamera.MVCC_FLOATVALUE stParam = new MyCamera.MVCC_FLOATVALUE();
                // The read's return code is ignored. If the read fails, fCurValue stays at its
                // default of 0, so any nonzero exposure is then written.
                listCamera[index].Camera.MV_CC_GetFloatValue_NET("ExposureTime", ref stParam);
                // Exact float comparison: a request of 5000 against a current 5000.0 does nothing,
                // while 5000 against 4999.5 goes through the stop-set-start sequence.
                if (stParam.fCurValue != fValue)
                {
                    Class_Note.Instance.ShowNote("设置曝光:" + fValue.ToString());
                    Form_Output.Instance.ShowTexts("设置曝光:" + fValue.ToString());
                    Instance.SetGrabbing(index, false);
                    int nRet = listCamera[index].Camera.MV_CC_SetFloatValue_NET("ExposureTime", fValue);                 
                    if (MyCamera.MV_OK != nRet) m_ErrMessage = "ExposureTime!" + nRet.ToString();
                    // Grabbing is restarted even when the write failed; that failure is recorded
                    // only in m_ErrMessage.
                    Instance.SetGrabbing(index, true);
                }
            }
            catch(Exception ex)
            {
                Class_Note.Instance.ShowNote("设置曝光异常" + index.ToString() + ex.ToString());
                Form_Output.Instance.ShowTexts("设置曝光异常" + index.ToString() + ex.ToString());

            }         
        }
        /// <summary>
        /// 关闭相机
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                // The loop covers every parameter entry and closes only those marked m_Using; in
                // serial mode a matched camera can sit at any entry, not only below CCDCount.
                for (int i = 0; i < Class_Par.m_ListPar.Count; i++)
                {
                    if (Class_Par.m_ListPar[i].m_Using)
                    {
                        // Order matters for the SDK: stop the stream, close the device, then
                        // destroy the handle.
                        listCamera[i].Camera.MV_CC_StopGrabbing_NET();

                        listCamera[i].Camera.MV_CC_CloseDevice_NET();

                        listCamera[i].Camera.MV_CC_DestroyDevice_NET();
                        // The mat of a camera with no frame yet is null.
                        listCamera[i].mat?.Dispose();
                    }
                }
                // An exception at one camera skips the remaining cameras and this log line,
                // because the empty catch ends the whole method.
                Class_Note.Instance.ShowNote("CM_HIKVisionGray:关闭相机");
            }
            catch (Exception ex)
            {
                
            }

        }

        /// <summary>
        /// 设置X翻转
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="ResverseX"></param>
        /// <returns></returns>
        public bool SetReverseX(int Index, bool ResverseX)
        {
            // The access mode starts as AM_Undefined and is overwritten by the query.
            MyCamera.MV_XML_AccessMode mV_XML_AccessMode=MyCamera.MV_XML_AccessMode.AM_Undefined;
            // Querying the node's access mode first separates a failed query (returns false) from
            // a camera whose ReverseX is missing or not writable.
            int nRet = listCamera[Index].Camera.MV_XML_GetNodeAccessMode_NET("ReverseX", ref mV_XML_AccessMode);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "ReverseX!" + nRet.ToString();
                return false;
            }
            else
            {
                // Any mode other than AM_RW counts as success with nothing written, so true does
                // not prove the mirror was applied.
                if (mV_XML_AccessMode != MyCamera.MV_XML_AccessMode.AM_RW)//判断是否有这个属性
                    return true;
                nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("ReverseX", ResverseX);
                if (MyCamera.MV_OK != nRet)
                {
                    m_ErrMessage = "ReverseX!" + nRet.ToString();
                    return false;
                }
                else return true;
            }

        }
        /// <summary>
        /// Returns true without touching ResverseX when the node is not read-write, so the caller's
        /// variable keeps whatever value it had going in.
        /// </summary>
        public bool GetReverseX(int Index, ref bool ResverseX)
        {
            MyCamera.MV_XML_AccessMode mV_XML_AccessMode = MyCamera.MV_XML_AccessMode.AM_Undefined;
            int nRet = listCamera[Index].Camera.MV_XML_GetNodeAccessMode_NET("ReverseX", ref mV_XML_AccessMode);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "ReverseX!" + nRet.ToString();
                return false;
            }
            else
            {
                if (mV_XML_AccessMode != MyCamera.MV_XML_AccessMode.AM_RW)
                    return true;
                nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("ReverseX", ref ResverseX);
                if (MyCamera.MV_OK != nRet)
                {
                    m_ErrMessage = "ReverseX!" + nRet.ToString();
                    return false;
                }
                else return true;
            }

        }


        /// <summary>
        /// Same steps as SetReverseX for the ReverseY node, except that an exception also returns
        /// false instead of reaching the caller.
        /// </summary>
        public bool SetReverseY(int Index, bool ResverseY)
        {
            try
            {
                MyCamera.MV_XML_AccessMode mV_XML_AccessMode = MyCamera.MV_XML_AccessMode.AM_Undefined;
                int nRet = listCamera[Index].Camera.MV_XML_GetNodeAccessMode_NET("ReverseY", ref mV_XML_AccessMode);
                if (MyCamera.MV_OK != nRet)
                {
                    m_ErrMessage = "ReverseY!" + nRet.ToString();
                    return false;
                }
                else
                {
                    if (mV_XML_AccessMode != MyCamera.MV_XML_AccessMode.AM_RW)
                        return true;
                    nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("ReverseY", ResverseY);
                    if (MyCamera.MV_OK != nRet)
                    {
                        m_ErrMessage = "ReverseY!" + nRet.ToString();
                        return false;
                    }
                    else return true;
                }
            }
            catch(Exception ex)
            {
                return false;
            }


        }
        /// <summary>
        /// As GetReverseX, for ReverseY; ResverseY is left as passed in when the node is not
        /// read-write.
        /// </summary>
        public bool GetReverseY(int Index, ref bool ResverseY)
        {
            MyCamera.MV_XML_AccessMode mV_XML_AccessMode = MyCamera.MV_XML_AccessMode.AM_Undefined;
            int nRet = listCamera[Index].Camera.MV_XML_GetNodeAccessMode_NET("ReverseY", ref mV_XML_AccessMode);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "ReverseY!" + nRet.ToString();
                return false;
            }
            else
            {
                if (mV_XML_AccessMode != MyCamera.MV_XML_AccessMode.AM_RW)
                    return true;
                nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("ReverseY", ref ResverseY);                
                if (MyCamera.MV_OK != nRet)
                {
                    m_ErrMessage = "ReverseY!" + nRet.ToString();
                    return false;
                }
                else return true;
            }

        }

        //设置伽玛
        public bool SetGamma(int Index, float Gamma)
        {
            // Writes the Gamma float directly and returns whether the camera accepted it.
            int nRet= listCamera[Index].Camera.MV_CC_SetFloatValue_NET("Gamma", Gamma);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return false;
            }
            else return true;           
        }
        /// <summary>
        /// Writes the GammaEnable switch; failure is recorded in m_ErrMessage only, since the
        /// method returns nothing.
        /// </summary>
        public void GammaOpenSet(int Index, bool GammaEnable)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("GammaEnable", GammaEnable);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
            }
        }
        /// <summary>
        /// Returns the read value whether or not the read succeeds. Enable starts at false, so a
        /// caller cannot tell a failed read from a disabled gamma except through m_ErrMessage.
        /// </summary>
        public bool GetGammaEnable(int Index)
        {
            bool Enable = false;
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("GammaEnable", ref Enable);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return Enable;
            }
            else return Enable;
        }
        /// <summary>
        /// On failure the struct keeps its default fCurValue of 0, which is returned like a real
        /// reading.
        /// </summary>
        public float GetGammaValue(int Index)
        {
            MyCamera.MVCC_FLOATVALUE stParam= new MyCamera.MVCC_FLOATVALUE();            
            int nRet = listCamera[Index].Camera.MV_CC_GetFloatValue_NET("Gamma", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Gamma!" + nRet.ToString();
                return stParam.fCurValue;
            }
            else return stParam.fCurValue ;
        }

        /// <summary>
        /// Writes the Sharpness integer node directly.
        /// </summary>
        public bool SetSharpness(int Index, uint Sharpness)
        {            
            int nRet = listCamera[Index].Camera.MV_CC_SetIntValue_NET("Sharpness", Sharpness);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Sharpness!" + nRet.ToString();
                return false;
            }
            else return true;

        }
        /// <summary>
        /// Writes the SharpnessEnable switch and reports whether the camera accepted it.
        /// </summary>
        public bool SharpnessOpenSet(int Index, bool SharpnessEnable)
        {
            int nRet = listCamera[Index].Camera.MV_CC_SetBoolValue_NET("SharpnessEnable", SharpnessEnable);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "SharpnessEnable!" + nRet.ToString();
                return false;
            }
            else return true;
        }
        /// <summary>
        /// As GetGammaEnable: starts from false and returns the value either way.
        /// </summary>
        public bool GetSharpnessEnable(int Index)
        {
            bool Enable = false;
            int nRet = listCamera[Index].Camera.MV_CC_GetBoolValue_NET("SharpnessEnable", ref Enable);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "SharpnessEnable!" + nRet.ToString();
                return Enable;
            }
            else return Enable;
        }
        /// <summary>
        /// Casts the node's current value to int. A failed read returns the struct's default of 0.
        /// </summary>
        public int GetSharpnessValue(int Index)
        {
            MyCamera.MVCC_INTVALUE stParam = new MyCamera.MVCC_INTVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetIntValue_NET("Sharpness", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Sharpness!" + nRet.ToString();
                return (int)stParam.nCurValue;
            }
            else return (int)stParam.nCurValue;
        }

        //设置触发模式
        public bool SetTiggerMode(int Index,MyCamera.MV_CAM_TRIGGER_MODE mV_CAM_TRIGGER_MODE)
        {
            // The return value reflects only this TriggerMode write.
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)mV_CAM_TRIGGER_MODE);
            // Switching trigger on also selects LINE0 as the source. This runs before the
            // TriggerMode result is checked, and a source failure only sets m_ErrMessage, which
            // the TriggerMode error below overwrites if both fail.
            if(mV_CAM_TRIGGER_MODE==MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON)
            {
                SetTriggerSource(Index, MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0);
            }
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "SetTiggerMode!" + nRet.ToString();
                return false;
            }
            else return true;
        }

      
        /// <summary>
        /// Turns the node's numeric value into the enum by parsing its decimal string with
        /// Enum.Parse.
        /// </summary>
        public MyCamera.MV_CAM_TRIGGER_MODE GetTiggerMode(int Index)
        {
            MyCamera.MVCC_ENUMVALUE stParam = new MyCamera.MVCC_ENUMVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetEnumValue_NET("TriggerMode", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "MV_CAM_TRIGGER_MODE!" + nRet.ToString();
                // On failure stParam keeps its default nCurValue of 0, and that 0 is parsed the
                // same way, so a value is returned either way.
                return (MyCamera.MV_CAM_TRIGGER_MODE)Enum.Parse(typeof(MyCamera.MV_CAM_TRIGGER_MODE),
                   stParam.nCurValue.ToString());


            }
            else return (MyCamera.MV_CAM_TRIGGER_MODE)Enum.Parse(typeof(MyCamera.MV_CAM_TRIGGER_MODE),
                   stParam.nCurValue.ToString());
        }
        //设置触发信号
        private void SetTriggerSource(int Index, MyCamera.MV_CAM_TRIGGER_SOURCE mV_CAM_TRIGGER_SOURCE)
        {
            // Failure only records m_ErrMessage; there is no return value, so the caller carries
            // on.
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)mV_CAM_TRIGGER_SOURCE);        
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "MV_CAM_TRIGGER_MODE!" + nRet.ToString();
              

            }
            else
            {
                
            }
        }
        //设置触发信号
        public bool SetTriggerActivation(int Index, uint TriggerActivation)
        {
            // Takes the raw enum value; SetTiggerMode(bool, ...) passes the rising- or
            // falling-edge constant.
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("TriggerActivation", TriggerActivation);            
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "SetTriggerActivation!" + nRet.ToString();
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Returns nCurValue either way; a failed read gives the struct's default of 0.
        /// </summary>
        public uint GetTriggerActivation(int Index)
        {
            MyCamera.MVCC_ENUMVALUE stParam = new MyCamera.MVCC_ENUMVALUE();
            int nRet = listCamera[Index].Camera.MV_CC_GetEnumValue_NET("TriggerActivation", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "GetTriggerActivation!" + nRet.ToString();
                return stParam.nCurValue;
            }
            else return stParam.nCurValue;
        }

        //海康威视默认为 连续取流 大华和中野光电默认单帧
        public bool SetAcquisitionMode(int Index)
        {

            // The device info is the one that OpenCCD opened into this slot; in serial-number mode
            // the slot index is not the camera's position in the enumeration list.
            MyCamera.MV_CC_DEVICE_INFO device = listCamera[Index].DeviceInfo;
            // The manufacturer name comes from the GigE part of the stored device info.
            MyCamera.MV_GIGE_DEVICE_INFO device1 = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

            // Matching is case-insensitive through ToUpper, and HIKVISION is tested first. A name
            // such as Hikvision gets continuous mode, a name containing OPT gets single-frame
            // mode, and any other name is left unchanged and reported as success.
            if (device1.chManufacturerName.ToUpper().Contains("HIKVISION")) return SetAcquisitionMode(Index, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);
            else if (device1.chManufacturerName.ToUpper().Contains("OPT")) return SetAcquisitionMode(Index, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE);
            else return true;

        }
        //设置取图方式
        public bool SetAcquisitionMode(int Index, MyCamera.MV_CAM_ACQUISITION_MODE AcquisitionMode)
        {
            // The enum is written as its numeric value to the AcquisitionMode node.
            int nRet = listCamera[Index].Camera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)AcquisitionMode);
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "AcquisitionMode!" + nRet.ToString();
                return false;
            }
            return true;


        }
                     

        /// <summary>
        /// 设置触发模式 同时更改设置
        /// </summary>
        /// <param name="OpenOrClose"></param>
        /// <param name="HighLevelOrLowLevel"></param>
        /// <param name="CCDIndex"></param>
        /// <param name="CCDMode"></param>
        /// <returns></returns>
        public bool SetTiggerMode(bool OpenOrClose, bool HighLevelOrLowLevel, int CCDIndex, int CCDMode = 0)
        {
            // CCDIndex names the parameter entry; the camera slot comes from its m_hCamera, which
            // OpenCCD set to the same number.
            try
            {
                Class_Note.Instance.ShowNote("设置外触发" + OpenOrClose.ToString() + "CCDIndex" + CCDIndex.ToString() + "CCDMode" + CCDMode.ToString());
                int index = Class_Par.m_ListPar[CCDIndex].m_hCamera;
                // Grabbing is stopped before trigger settings change, and restarted whether the
                // camera accepts them or rejects one.
                SetGrabbing(index, false);
                // OpenOrClose false turns trigger off. true turns it on and also sets the edge:
                // HighLevelOrLowLevel true gives the rising edge, false the falling edge.
                if (!OpenOrClose)
                {
                    if (!Instance.SetTiggerMode(index, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF))
                    { SetGrabbing(index, true); return false; }
                    // Class_Par's trigger mode is updated only after the camera accepted the
                    // write, and ImageCallBack and GetMat read this value to choose their
                    // behaviour.
                    Class_Par.m_ListPar[index].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF;
                }
                else
                {
                    if (!Instance.SetTiggerMode(index, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON))
                    { SetGrabbing(index, true); return false; }
                    //触发开关 默认为上升沿触发  0为上升沿 1为下降沿 其他的都为无效值
                    uint TriggerActivation = (uint)(HighLevelOrLowLevel == true ? MyCamera.MV_CAM_TRIGGER_ACTIVATION.MV_TRIGGER_ACTIVATION_RISING_EDGE : MyCamera.MV_CAM_TRIGGER_ACTIVATION.MV_TRIGGER_ACTIVATION_FALLING_EDGE);
                    if (!Instance.SetTriggerActivation(index, TriggerActivation))
                    { SetGrabbing(index, true); return false; }
                    Class_Par.m_ListPar[index].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;
                }
                // Reapplies the manufacturer-based acquisition mode after the trigger change. If
                // this fails, the trigger mode already stored in Class_Par stays changed but is
                // not saved.
                if (!Instance.SetAcquisitionMode(index))
                { SetGrabbing(index, true); return false; }
                Class_Par.m_ListPar[CCDIndex].m_CCDMode = CCDMode;
                // Parameters are saved only when every step succeeded, and grabbing restarts after
                // the save.
                Class_Par.SavePar();
                SetGrabbing(index, true);
                Class_Note.Instance.ShowNote("设置外触发完成");
                return true;
            }
            catch (Exception ex)
            {
                m_ErrMessage = "SetTiggerMode" + ex.ToString();
                return false;
            }

        }

        /// <summary>
        /// 设置开始采集
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Acquisition"></param>
        /// <returns></returns>
        public bool SetAcquisition(int Index,bool Acquisition)
        {
            // Sends the camera's AcquisitionStart or AcquisitionStop command. This is separate
            // from SetGrabbing, which starts or stops the SDK's stream; nRet is always overwritten
            // by one of the two calls.
            int nRet=-1;
            if (Acquisition) nRet = listCamera[Index].Camera.MV_CC_SetCommandValue_NET("AcquisitionStart");
            else nRet = listCamera[Index].Camera.MV_CC_SetCommandValue_NET("AcquisitionStop");
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Startgrabbing||Stopgrabbing!" + nRet.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置采集
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Acquisition"></param>
        /// <returns></returns>
        public bool SetGrabbing(int Index, bool Acquisition)
        {
            // Used by SetExposure and SetTiggerMode around setting changes; those callers ignore
            // its return value, so a failed restart appears only in m_ErrMessage.
            int nRet=-1;
            if (Acquisition) nRet = listCamera[Index].Camera.MV_CC_StartGrabbing_NET();
            else nRet = listCamera[Index].Camera.MV_CC_StopGrabbing_NET();
            if (MyCamera.MV_OK != nRet)
            {
                m_ErrMessage = "Startgrabbing||Stopgrabbing!" + nRet.ToString();
                return false;
            }
            return true;
        }

    }
}
