// Stand-in for the GigE camera SDK's .NET wrapper (MvCamCtrl.NET.MyCamera), which no registry
// serves, driving simulated cameras instead of devices. It has only the members that
// CM_HIKVision calls, written from those calls. The environment variable MVCAM_STUB_DEVICES lists
// the cameras as "serial,model,manufacturer" entries separated by ';' (unset: two cameras).
// An opened camera keeps typed feature nodes; while it grabs in free run, it sends a 64 x 48
// 8-bit gray frame to the registered callback every 20 ms. SimulateLine0Edge stands for the
// trigger wire and is for the example and the tests only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        public const uint MV_GIGE_DEVICE = 1;

        //模拟相机的错误码
        private const int MV_SIM_E_CLOSED = -1;      // not created, not open, or already open
        private const int MV_SIM_E_NODE = -2;        // no such node
        private const int MV_SIM_E_TYPE = -3;        // the node is of another type
        private const int MV_SIM_E_STATE = -4;       // already grabbing, or not grabbing
        private const int MV_SIM_E_BUSY = -5;        // another handle has the camera open
        private const int MV_SIM_E_FILE = -6;        // feature file missing or unreadable

        private const int FrameWidth = 64, FrameHeight = 48, FramePeriodMs = 20;

        public enum MV_CAM_TRIGGER_MODE { MV_TRIGGER_MODE_OFF = 0, MV_TRIGGER_MODE_ON = 1 }
        public enum MV_CAM_TRIGGER_SOURCE { MV_TRIGGER_SOURCE_LINE0 = 0 }
        public enum MV_CAM_TRIGGER_ACTIVATION { MV_TRIGGER_ACTIVATION_RISING_EDGE = 0, MV_TRIGGER_ACTIVATION_FALLING_EDGE = 1 }
        public enum MV_CAM_ACQUISITION_MODE { MV_ACQ_MODE_SINGLE = 0, MV_ACQ_MODE_CONTINUOUS = 1 }
        public enum MV_XML_AccessMode { AM_Undefined = 0, AM_RW = 1 }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chModelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;

            [StructLayout(LayoutKind.Sequential)]
            public struct SPECIAL_INFO
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
                public byte[] stGigEInfo;
            }
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        public struct MV_FRAME_OUT_INFO_EX
        {
            public uint nWidth;
            public uint nHeight;
        }

        /// <summary>
        /// These hold only the current value, whereas the SDK's structs also carry the node's
        /// limits, such as its minimum, maximum and increment.
        /// </summary>
        public struct MVCC_INTVALUE { public uint nCurValue; }
        public struct MVCC_ENUMVALUE { public uint nCurValue; }
        public struct MVCC_FLOATVALUE { public float fCurValue; }

        public delegate void cbOutputExdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);

        private static readonly List<MyCamera> s_OpenCameras = new List<MyCamera>();
        private static IntPtr[] s_DeviceMemory = new IntPtr[0];

        private string m_SerialNumber;
        private Dictionary<string, object> m_Nodes;
        private cbOutputExdelegate m_Callback;
        private IntPtr m_User;
        private volatile bool m_Grabbing, m_Acquiring;
        private Thread m_GrabThread;
        private int m_FrameCount;
        private IntPtr m_FrameBuffer;

        /// <summary>Lists the simulated GigE cameras, each device info in unmanaged memory.</summary>
        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            lock (s_OpenCameras)
            {
                foreach (IntPtr p in s_DeviceMemory)
                    Marshal.FreeHGlobal(p);
                string setting = Environment.GetEnvironmentVariable("MVCAM_STUB_DEVICES")
                    ?? "SIM00001,SIM-GIGE-64,Hikvision;SIM00002,SIM-GIGE-64,Hikvision";
                List<IntPtr> list = new List<IntPtr>();
                if ((nTLayerType & MV_GIGE_DEVICE) != 0)
                {
                    foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] part = entry.Split(',');
                        MV_GIGE_DEVICE_INFO gige = new MV_GIGE_DEVICE_INFO { chSerialNumber = part[0].Trim(), chModelName = part[1].Trim(), chManufacturerName = part[2].Trim() };
                        MV_CC_DEVICE_INFO device = new MV_CC_DEVICE_INFO { nTLayerType = MV_GIGE_DEVICE };
                        device.SpecialInfo.stGigEInfo = new byte[192];
                        IntPtr temp = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_GIGE_DEVICE_INFO)));
                        Marshal.StructureToPtr(gige, temp, false);
                        Marshal.Copy(temp, device.SpecialInfo.stGigEInfo, 0, Marshal.SizeOf(typeof(MV_GIGE_DEVICE_INFO)));
                        Marshal.FreeHGlobal(temp);
                        IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                        Marshal.StructureToPtr(device, p, false);
                        list.Add(p);
                    }
                }
                s_DeviceMemory = list.ToArray();
                stDevList.nDeviceNum = (uint)list.Count;
                stDevList.pDeviceInfo = s_DeviceMemory;
                return MV_OK;
            }
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(bytes.Length, Marshal.SizeOf(type)));
            try
            {
                Marshal.Copy(bytes, 0, p, bytes.Length);
                return Marshal.PtrToStructure(p, type);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Sends an edge on Line0 of the open camera with this serial number. A camera grabbing
        /// with TriggerMode on and TriggerSource Line0 delivers one frame, on the caller's thread,
        /// when the edge matches TriggerActivation (0 rising, 1 falling).
        /// </summary>
        public static int SimulateLine0Edge(string chSerialNumber, bool RisingEdge)
        {
            MyCamera camera;
            lock (s_OpenCameras)
                camera = s_OpenCameras.Find(c => c.m_SerialNumber == chSerialNumber);
            if (camera == null)
                return MV_SIM_E_CLOSED;
            bool fire;
            lock (camera.m_Nodes)
                fire = (uint)camera.m_Nodes["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON
                    && (uint)camera.m_Nodes["TriggerSource"] == (uint)MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0
                    && (uint)camera.m_Nodes["TriggerActivation"] == (RisingEdge ? 0u : 1u);
            if (fire && camera.m_Grabbing && camera.m_Acquiring)
                camera.SendFrame();
            return MV_OK;
        }

        /// <summary>
        /// Only the serial number is read out of the device info, and the call returns MV_OK for
        /// any input. The SDK creates a device handle here.
        /// </summary>
        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            m_SerialNumber = ((MV_GIGE_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stGigEInfo, typeof(MV_GIGE_DEVICE_INFO))).chSerialNumber;
            return MV_OK;
        }

        public int MV_CC_OpenDevice_NET()
        {
            lock (s_OpenCameras)
            {
                if (m_SerialNumber == null || m_Nodes != null)
                    return MV_SIM_E_CLOSED;
                if (s_OpenCameras.Exists(c => c.m_SerialNumber == m_SerialNumber))
                    return MV_SIM_E_BUSY;
                m_Nodes = new Dictionary<string, object>
                {
                    { "GevSCPSPacketSize", 576u }, { "Sharpness", 0u },
                    { "ExposureTime", 10000f }, { "Gamma", 1f },
                    { "ReverseX", false }, { "ReverseY", false }, { "GammaEnable", false }, { "SharpnessEnable", false },
                    { "TriggerMode", 0u }, { "TriggerSource", 0u }, { "TriggerActivation", 0u },
                    { "AcquisitionMode", (uint)MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS },
                    { "AcquisitionStart", null }, { "AcquisitionStop", null },
                };
                m_Acquiring = true;
                m_FrameBuffer = Marshal.AllocHGlobal(FrameWidth * FrameHeight);
                s_OpenCameras.Add(this);
                return MV_OK;
            }
        }

        public int MV_CC_GetOptimalPacketSize_NET()
        {
            // Any open camera gets a fixed 1500 here, whereas the SDK works out the optimal packet
            // size for the device and its network path.
            return m_Nodes == null ? MV_SIM_E_CLOSED : 1500;
        }

        /// <summary>
        /// A write accepts any value of the node's type with no range or increment check, whereas
        /// the SDK rejects values outside a node's bounds.
        /// </summary>
        public int MV_CC_SetIntValue_NET(string strKey, uint nValue) { return AccessNode(strKey, ref nValue, true); }
        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) { return AccessNode(strKey, ref nValue, true); }
        public int MV_CC_SetFloatValue_NET(string strKey, float fValue) { return AccessNode(strKey, ref fValue, true); }
        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue) { return AccessNode(strKey, ref bValue, true); }

        public int MV_CC_GetIntValue_NET(string strKey, ref MVCC_INTVALUE pstValue) { return AccessNode(strKey, ref pstValue.nCurValue, false); }
        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE pstValue) { return AccessNode(strKey, ref pstValue.nCurValue, false); }
        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE pstValue) { return AccessNode(strKey, ref pstValue.fCurValue, false); }
        public int MV_CC_GetBoolValue_NET(string strKey, ref bool pbValue) { return AccessNode(strKey, ref pbValue, false); }

        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (!m_Nodes.ContainsKey(strKey))
                return MV_SIM_E_NODE;
            if (m_Nodes[strKey] != null)
                return MV_SIM_E_TYPE;
            // Only AcquisitionStart turns frame delivery on, and any other command,
            // AcquisitionStop included, turns it off. The SDK instead executes the named command
            // on the device.
            m_Acquiring = strKey == "AcquisitionStart";
            return MV_OK;
        }

        public int MV_XML_GetNodeAccessMode_NET(string strName, ref MV_XML_AccessMode pAccessMode)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (!m_Nodes.ContainsKey(strName))
                return MV_SIM_E_NODE;
            // Every existing node reports read-write here, whereas the SDK reports each node's
            // actual access mode, which can be read-only or not available.
            pAccessMode = MV_XML_AccessMode.AM_RW;
            return MV_OK;
        }

        public int MV_CC_RegisterImageCallBackEx_NET(cbOutputExdelegate cbOutput, IntPtr pUser)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            m_Callback = cbOutput;
            m_User = pUser;
            return MV_OK;
        }

        public int MV_CC_StartGrabbing_NET()
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (m_Grabbing)
                return MV_SIM_E_STATE;
            m_Grabbing = true;
            m_GrabThread = new Thread(FreeRun) { IsBackground = true, Name = "MyCamera " + m_SerialNumber };
            m_GrabThread.Start();
            return MV_OK;
        }

        public int MV_CC_StopGrabbing_NET()
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (!m_Grabbing)
                return MV_SIM_E_STATE;
            m_Grabbing = false;
            if (Thread.CurrentThread != m_GrabThread)
                m_GrabThread.Join();
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (m_Grabbing)
                MV_CC_StopGrabbing_NET();
            lock (s_OpenCameras)
                s_OpenCameras.Remove(this);
            m_Nodes = null;
            Marshal.FreeHGlobal(m_FrameBuffer);
            m_FrameBuffer = IntPtr.Zero;
            return MV_OK;
        }

        public int MV_CC_DestroyDevice_NET()
        {
            if (m_Nodes != null)
                MV_CC_CloseDevice_NET();
            m_SerialNumber = null;
            m_Callback = null;
            return MV_OK;
        }

        /// <summary>Writes every value node of the open camera to the file, one name=value a line.</summary>
        public int MV_CC_FeatureSave_NET(string pFileName)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            List<string> lines = new List<string>();
            lock (m_Nodes)
                foreach (KeyValuePair<string, object> node in m_Nodes)
                    if (node.Value != null)
                        lines.Add(node.Key + "=" + Convert.ToString(node.Value, CultureInfo.InvariantCulture));
            try
            {
                File.WriteAllLines(pFileName, lines);
                return MV_OK;
            }
            catch (IOException)
            {
                return MV_SIM_E_FILE;
            }
        }

        /// <summary>Reads a file written by MV_CC_FeatureSave_NET back into the open camera's nodes.</summary>
        public int MV_CC_FeatureLoad_NET(string pFileName)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            if (!File.Exists(pFileName))
                return MV_SIM_E_FILE;
            foreach (string line in File.ReadAllLines(pFileName))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    return MV_SIM_E_FILE;
                string name = line.Substring(0, eq);
                lock (m_Nodes)
                {
                    if (!m_Nodes.ContainsKey(name) || m_Nodes[name] == null)
                        return MV_SIM_E_NODE;
                    m_Nodes[name] = Convert.ChangeType(line.Substring(eq + 1), m_Nodes[name].GetType(), CultureInfo.InvariantCulture);
                }
            }
            return MV_OK;
        }

        /// <summary>Reads or writes the value node strKey, which must hold a T.</summary>
        private int AccessNode<T>(string strKey, ref T value, bool write)
        {
            if (m_Nodes == null)
                return MV_SIM_E_CLOSED;
            lock (m_Nodes)
            {
                if (!m_Nodes.ContainsKey(strKey))
                    return MV_SIM_E_NODE;
                if (!(m_Nodes[strKey] is T))
                    return MV_SIM_E_TYPE;
                if (write)
                    m_Nodes[strKey] = value;
                else
                    value = (T)m_Nodes[strKey];
            }
            return MV_OK;
        }

        private void FreeRun()
        {
            while (m_Grabbing)
            {
                bool freeRun;
                lock (m_Nodes)
                    freeRun = (uint)m_Nodes["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF;
                if (freeRun && m_Acquiring)
                    SendFrame();
                Thread.Sleep(FramePeriodMs);
            }
        }

        /// <summary>
        /// Renders a gray ramp that moves with the frame counter and grows brighter with
        /// ExposureTime (10000 us gives the plain ramp), mirrored as ReverseX and ReverseY say,
        /// and hands it to the registered callback in the camera's one frame buffer, which the
        /// next frame overwrites and CloseDevice frees.
        /// </summary>
        private void SendFrame()
        {
            cbOutputExdelegate callback = m_Callback;
            if (callback == null)
                return;
            byte[] frame = new byte[FrameWidth * FrameHeight];
            lock (m_Nodes)
            {
                float gain = (float)m_Nodes["ExposureTime"] / 10000f;
                bool reverseX = (bool)m_Nodes["ReverseX"], reverseY = (bool)m_Nodes["ReverseY"];
                for (int y = 0; y < FrameHeight; y++)
                    for (int x = 0; x < FrameWidth; x++)
                    {
                        int sx = reverseX ? FrameWidth - 1 - x : x, sy = reverseY ? FrameHeight - 1 - y : y;
                        frame[y * FrameWidth + x] = (byte)Math.Min(255f, (sx + sy + m_FrameCount % 16) * gain);
                    }
                m_FrameCount++;
            }
            MV_FRAME_OUT_INFO_EX info = new MV_FRAME_OUT_INFO_EX { nWidth = FrameWidth, nHeight = FrameHeight };
            Marshal.Copy(frame, 0, m_FrameBuffer, frame.Length);
            callback(m_FrameBuffer, ref info, m_User);
        }
    }
}
