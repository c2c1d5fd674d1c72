/*
 * Runs the camera module through xUnit against simulated cameras: each test sets the device list
 * in MVCAM_STUB_DEVICES, calls InitCCD on the shared Class_Tool singleton, and checks the slots,
 * profile entries, camera nodes and frames that result. Class_Tool, Class_Par and the profile are
 * static or singleton state, so the constructor resets the parameter list, flags, camera list and
 * delegates and deletes the profile and note file before every test, and Dispose closes the
 * cameras after it. Parallel runs are disabled because every test shares that state. Helpers read
 * node values and serials straight from the camera handle in a slot, so the checks do not depend
 * on the module's own getters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CL_CCDBasicDataType;
using CM_HIKVision;
using Emgu.CV;
using MvCamCtrl.NET;
using WCLCCDMotion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts with no profile and fresh slots, on the simulated cameras that
    /// MVCAM_STUB_DEVICES names, and closes the cameras at its end.
    /// </summary>
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// Shorthand for the singleton that every test drives, so state set in one test stays
        /// unless the constructor resets it.
        /// </summary>
        private static Class_Tool Tool { get { return Class_Tool.Instance; } }
        /// <summary>
        /// Note.log beside the executable; the constructor deletes it so each test only sees the
        /// notes written during that test.
        /// </summary>
        private static readonly string NoteFile = Application.StartupPath + @"\Note.log";

        /// <summary>
        /// xUnit builds a new instance per test, so this reset runs before every test method.
        /// </summary>
        public ModuleTests()
        {
            // Null removes the variable, so a test that does not set it runs on the default device
            // set; the trigger test sends edges to the serial SIM00001 from that set.
            Environment.SetEnvironmentVariable("MVCAM_STUB_DEVICES", null);
            File.Delete(NoteFile);
            // Deleting the profile directory makes InitCCD start without a saved profile unless
            // the test calls SavePar first.
            if (Directory.Exists(Class_Par.m_FileName))
                Directory.Delete(Class_Par.m_FileName, true);
            // Six fresh parameter objects, one per slot; the tests check all six after InitCCD.
            Class_Par.m_ListPar = Enumerable.Range(0, 6).Select(i => new Class_Par()).ToList();
            Class_Par.m_UsingCheckchSerialNumber = false;
            Tool.m_ListClass_Camera.Clear();
            Tool.externTrigerStartDelegate = null;
            Tool.externTrigerFinishDelegate = null;
        }

        /// <summary>
        /// Closes the cameras after every test so the next InitCCD can open them again; after the
        /// test that closes them itself, this is a second close.
        /// </summary>
        public void Dispose()
        {
            Tool.CloseCamera();
        }

        /// <summary>
        /// Switches on serial matching, writes the serials into slots 0, 1 and so on in the order
        /// given, and saves the profile. With no arguments only the flag is saved and every slot
        /// keeps its default serial, which is "NoSet" going by the round-trip test.
        /// </summary>
        private static void SaveSerialProfile(params string[] serials)
        {
            Class_Par.m_UsingCheckchSerialNumber = true;
            for (int i = 0; i < serials.Length; i++)
                Class_Par.m_ListPar[i].m_chSerialNumber = serials[i];
            Class_Par.SavePar();
        }

        /// <summary>
        /// Reads the GigE serial from the device info of the camera opened in a slot, to show which
        /// physical camera landed where.
        /// </summary>
        private static string SerialInSlot(int slot)
        {
            MyCamera.MV_CC_DEVICE_INFO device = Tool.listCamera[slot].DeviceInfo;
            return ((MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO))).chSerialNumber;
        }

        /// <summary>
        /// The read must return MV_OK, so a failed read fails the test rather than returning the
        /// zero value of a new struct.
        /// </summary>
        private static uint EnumNode(int slot, string name)
        {
            MyCamera.MVCC_ENUMVALUE value = new MyCamera.MVCC_ENUMVALUE();
            Assert.Equal(MyCamera.MV_OK, Tool.listCamera[slot].Camera.MV_CC_GetEnumValue_NET(name, ref value));
            return value.nCurValue;
        }

        private static float FloatNode(int slot, string name)
        {
            MyCamera.MVCC_FLOATVALUE value = new MyCamera.MVCC_FLOATVALUE();
            Assert.Equal(MyCamera.MV_OK, Tool.listCamera[slot].Camera.MV_CC_GetFloatValue_NET(name, ref value));
            return value.fCurValue;
        }

        /// <summary>
        /// Mean of all raw pixel bytes, used as a brightness measure; with 64×48 8-bit frames that
        /// is 3072 values.
        /// </summary>
        private static double MeanGray(Mat mat)
        {
            return mat.GetRawData().Average(b => b);
        }

        [Fact]
        public void InitCCD_WithoutProfile_OpensEachCameraInItsSlotAndSetsAcquisitionModeByMaker()
        {
            Environment.SetEnvironmentVariable("MVCAM_STUB_DEVICES", "H1,SIM-A,Hikvision;O1,SIM-B,OPT Machine Vision");

            Assert.True(Tool.InitCCD());

            // Each slot's m_CCDMode is set to its own index and every slot is marked open, but
            // only the two slots with a camera are marked in use.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Class_Par.m_ListPar.Select(p => p.m_CCDMode));
            Assert.All(Class_Par.m_ListPar, p => Assert.True(p.m_Open));
            Assert.Equal(new[] { true, true, false, false, false, false }, Class_Par.m_ListPar.Select(p => p.m_Using));
            Assert.Equal(new[] { "H1", "O1" }, Tool.m_ListClass_Camera.Select(c => c.SN));
            Assert.NotNull(Tool.GetMat(0));
            Assert.NotNull(Tool.GetMat(1));
            // The camera whose maker is Hikvision gets continuous acquisition; the one from the
            // other maker gets single.
            Assert.Equal((uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS, EnumNode(0, "AcquisitionMode"));
            Assert.Equal((uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE, EnumNode(1, "AcquisitionMode"));
        }

        [Fact]
        public void GetMat_FreeRun_ReturnsNextFrame_KeepsTheLastOne_AndNullWithNoteWhenGrabbingStopped()
        {
            Assert.True(Tool.InitCCD());

            // The first frame's bytes are copied out before the second grab, so the check at the
            // end shows the second grab left the first Mat unchanged.
            Mat first = Tool.GetMat(0);
            byte[] firstPixels = first.GetRawData();
            Mat next = Tool.GetMat(0);
            Assert.Equal(64, first.Width);
            Assert.Equal(48, first.Height);
            Assert.NotEqual(firstPixels, next.GetRawData());
            Assert.Equal(firstPixels, first.GetRawData());

            // Once grabbing is stopped, GetMat returns null and writes a note, which the next
            // lines find in Note.log.
            Assert.True(Tool.SetGrabbing(0, false));
            Assert.Null(Tool.GetMat(0));
            Assert.Contains("CM_HIKVision 采集异常", File.ReadAllText(NoteFile));
        }

        [Fact]
        public void Settings_ChangeTheCameraAndReadBack()
        {
            Assert.True(Tool.InitCCD());
            double before = MeanGray(Tool.GetMat(0));
            Tool.SetExposure(0, 20000);
            Assert.Equal(20000f, FloatNode(0, "ExposureTime"));
            // Raising the exposure must raise the mean gray by more than half: with a mean of 40
            // before, the new frame must average above 60.
            Assert.True(MeanGray(Tool.GetMat(0)) > before * 1.5);

            bool reverse = false;
            Assert.True(Tool.SetReverseX(0, true));
            Assert.True(Tool.GetReverseX(0, ref reverse) && reverse);
            Assert.True(Tool.SetReverseY(0, true));
            reverse = false;
            Assert.True(Tool.GetReverseY(0, ref reverse) && reverse);

            Assert.True(Tool.SetGamma(0, 0.7f));
            Tool.GammaOpenSet(0, true);
            Assert.True(Tool.GetGammaEnable(0));
            Assert.Equal(0.7f, Tool.GetGammaValue(0));

            Assert.True(Tool.SetSharpness(0, 42));
            Assert.True(Tool.SharpnessOpenSet(0, true));
            Assert.True(Tool.GetSharpnessEnable(0));
            Assert.Equal(42, Tool.GetSharpnessValue(0));

            Assert.True(Tool.SetTiggerMode(0, MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON));
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON, Tool.GetTiggerMode(0));
            Assert.Equal((uint)MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0, EnumNode(0, "TriggerSource"));
            Assert.True(Tool.SetTriggerActivation(0, 1));
            Assert.Equal(1u, Tool.GetTriggerActivation(0));

            Assert.True(Tool.SetAcquisitionMode(0, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE));
            Assert.Equal((uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE, EnumNode(0, "AcquisitionMode"));
            Assert.True(Tool.SetAcquisition(0, false));
            Assert.True(Tool.SetAcquisition(0, true));
        }

        [Fact]
        public void CloseCamera_ClosesEveryCamera_EvenOneWithNoFrameYet_ThenCallsReturnTheSdkError()
        {
            // Slot 0 opens in trigger mode, so it has no frame when it is closed.
            Class_Par.m_ListPar[0].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;
            // Every slot is set open and the profile saved so InitCCD loads it, including slot 0
            // in trigger mode.
            Class_Par.m_ListPar.ForEach(p => p.m_Open = true);
            Class_Par.SavePar();
            Assert.True(Tool.InitCCD());
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON, Tool.GetTiggerMode(0));
            Assert.NotNull(Tool.GetMat(1));

            Tool.CloseCamera();

            // Both slots must fail after the close, the one that had grabbed a frame and the one
            // that had not.
            foreach (int slot in new[] { 0, 1 })
            {
                bool reverse = false;
                Assert.False(Tool.SetGrabbing(slot, true));
                Assert.False(Tool.SetReverseX(slot, true));
                Assert.False(Tool.GetReverseY(slot, ref reverse));
                Assert.False(Tool.SetGamma(slot, 0.5f));
                Assert.Equal(0f, Tool.GetGammaValue(slot));
                Assert.False(Tool.SharpnessOpenSet(slot, true));
                Assert.Equal(0, Tool.GetSharpnessValue(slot));
                Assert.False(Tool.SetTriggerActivation(slot, 0));
                Assert.False(Tool.SetAcquisitionMode(slot, MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE));
                Assert.False(Tool.SetAcquisition(slot, true));
                // Checked after each slot's calls: a failed call leaves an error text starting
                // with this prefix.
                Assert.StartsWith("Startgrabbing||Stopgrabbing!", Tool.m_ErrMessage);
            }
        }

        [Fact]
        public void ExternalTrigger_RunsTheDelegatesAndUC_Main_ForAMatchingEdgeOnly_ThenBackToFreeRun()
        {
            Assert.True(Tool.InitCCD());
            List<string> calls = new List<string>();
            Tool.externTrigerStartDelegate = () => { calls.Add("start"); return 4; };
            Tool.externTrigerFinishDelegate = mode => calls.Add("finish " + mode);
            // UC_Main is a singleton whose counter carries over between tests, so the test
            // compares against the count at this point.
            int dealt = UC_Main.Instance.CallCount;

            // The four-argument overload stores trigger mode on and CCD mode 3 for slot 0 in its
            // profile section, which the next two lines read back.
            Assert.True(Tool.SetTiggerMode(true, false, 0, 3));
            Assert.Equal("MV_TRIGGER_MODE_ON", XProfIniFile_CameraPara.Instance.Read("CM_HIKVisionGray0", "MV_CAM_TRIGGER_MODE", ""));
            Assert.Equal(3, XProfIniFile_CameraPara.Instance.ReadInt("CM_HIKVisionGray0", "m_CCDMode", -1));
            // Activation 1 is the falling edge, so the edge tests below expect nothing on rising
            // and a frame on falling.
            Assert.Equal(1u, Tool.GetTriggerActivation(0));
            Mat before = Tool.GetMat(0);

            // Falling-edge activation: a rising edge delivers nothing.
            Assert.Equal(MyCamera.MV_OK, MyCamera.SimulateLine0Edge("SIM00001", true));
            Assert.Empty(calls);
            // With no frame delivered, GetMat returns the very same Mat object as before.
            Assert.Same(before, Tool.GetMat(0));

            Assert.Equal(MyCamera.MV_OK, MyCamera.SimulateLine0Edge("SIM00001", false));
            // The finish delegate receives the value the start delegate returned, and UC_Main is
            // called once with that same 4 rather than the stored mode 3.
            Assert.Equal(new[] { "start", "finish 4" }, calls);
            Assert.Equal(dealt + 1, UC_Main.Instance.CallCount);
            Assert.Equal(4, UC_Main.Instance.LastCCDMode);
            Mat triggered = Tool.GetMat(0);
            Assert.NotSame(before, triggered);
            Assert.Equal(64, triggered.Width);

            // Back to free run: frames arrive again without any delegate calls, so the call list
            // stays as it was.
            Assert.True(Tool.SetTiggerMode(false, true, 0, 0));
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF, Tool.GetTiggerMode(0));
            Assert.NotNull(Tool.GetMat(0));
            Assert.Equal(new[] { "start", "finish 4" }, calls);
        }

        [Fact]
        public void SavePar_LoadPar_RoundTripThroughTheProfile()
        {
            Class_Par.m_UsingCheckchSerialNumber = true;
            Class_Par.m_ListPar[2].m_Open = true;
            Class_Par.m_ListPar[2].m_CCDMode = 7;
            Class_Par.m_ListPar[2].ResverseY = true;
            Class_Par.m_ListPar[2].m_chSerialNumber = "SN2";
            Class_Par.m_ListPar[2].mV_CAM_TRIGGER_MODE = MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;
            Class_Par.SavePar();
            Assert.Equal(0, XProfIniFile_CameraPara.Instance.ReadInt("CM_HIKVisionGray2", "m_Open", -1));
            Assert.Equal(1, XProfIniFile_CameraPara.Instance.ReadInt("CM_HIKVisionGray2", "ResverseX", -1));

            // A fresh list and a cleared flag mean the values checked below can only come from
            // LoadPar.
            Class_Par.m_ListPar = Enumerable.Range(0, 6).Select(i => new Class_Par()).ToList();
            Class_Par.m_UsingCheckchSerialNumber = false;
            Class_Par.LoadPar();

            Class_Par loaded = Class_Par.m_ListPar[2];
            Assert.True(Class_Par.m_UsingCheckchSerialNumber);
            Assert.True(loaded.m_Open && loaded.ResverseY && !loaded.ResverseX);
            Assert.Equal(7, loaded.m_CCDMode);
            Assert.Equal("SN2", loaded.m_chSerialNumber);
            Assert.Equal(MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON, loaded.mV_CAM_TRIGGER_MODE);
            Assert.False(Class_Par.m_ListPar[0].m_Open);
            // An untouched slot loads the default serial "NoSet".
            Assert.Equal("NoSet", Class_Par.m_ListPar[0].m_chSerialNumber);
        }

        [Fact]
        public void CameraConfig_SavedValuesLoadBack()
        {
            Assert.True(Tool.InitCCD());
            Tool.SetExposure(1, 15000);
            Tool.SetGamma(1, 0.8f);
            // Saves slot 1's current exposure and gamma; the changes after it must be undone by
            // LoadCameraConfig.
            Class_Par.SaveCameraConfig(1);
            Tool.SetExposure(1, 30000);
            Tool.SetGamma(1, 1.5f);

            Class_Par.LoadCameraConfig(1);

            Assert.Equal(15000f, FloatNode(1, "ExposureTime"));
            Assert.Equal(0.8f, Tool.GetGammaValue(1));
        }

        [Fact]
        public void SerialMode_OpensOnlyTheNamedCameras_EachInItsOwnSlot()
        {
            Environment.SetEnvironmentVariable("MVCAM_STUB_DEVICES", "S1,SIM-A,Hikvision;S2,SIM-B,OPT Machine Vision;S3,SIM-A,Hikvision");
            // Slot 0 asks for S2 and slot 1 for S1, the reverse of the device order, and S3 is not
            // asked for.
            SaveSerialProfile("S2", "S1");

            Assert.True(Tool.InitCCD());

            Assert.Equal(new[] { true, true, false, false, false, false }, Class_Par.m_ListPar.Select(p => p.m_Using));
            Assert.Equal("S2", SerialInSlot(0));
            Assert.Equal("S1", SerialInSlot(1));
            // The acquisition mode follows the maker of the camera in the slot, not of the first camera found.
            Assert.Equal((uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE, EnumNode(0, "AcquisitionMode"));
            // The count of cameras in use follows the two matched serials, not the three devices
            // present.
            Assert.Equal(2, Class_Par.CCDCount);
        }

        [Fact]
        public void SerialMode_MoreCamerasThanSlots_TheCamerasTickedInForm_SelectCCDAreOpened()
        {
            Environment.SetEnvironmentVariable("MVCAM_STUB_DEVICES", string.Join(";", Enumerable.Range(1, 7).Select(i => "C" + i + ",SIM-A,Hikvision")));
            // Seven devices, six slots and no stored serials make InitCCD show Form_SelectCCD for
            // the user to choose.
            SaveSerialProfile();
            // A Windows Forms timer ticks only while a message loop runs, so it acts once InitCCD
            // shows the form.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<Form_SelectCCD>().FirstOrDefault();
                if (form == null)
                    return;
                // Stopped before touching the form so a later tick cannot click through a second
                // time.
                timer.Stop();
                CheckedListBox list = (CheckedListBox)form.Controls.Find("checkedListBox_Camera", true)[0];
                Assert.Equal(7, list.Items.Count);
                // Zero-based items 2 and 5 are C3 and C6, which the checks below expect in slots 0
                // and 1.
                list.SetItemChecked(2, true);
                list.SetItemChecked(5, true);
                ((Button)form.Controls.Find("button_OK", true)[0]).PerformClick();
            };
            timer.Start();

            Assert.True(Tool.InitCCD());

            Assert.Equal(new[] { true, true, false, false, false, false }, Class_Par.m_ListPar.Select(p => p.m_Using));
            Assert.Equal("C3", SerialInSlot(0));
            Assert.Equal("C6", SerialInSlot(1));
            Assert.Equal("C3", XProfIniFile_CameraPara.Instance.Read("CM_HIKVisionGray0", "m_chSerialNumber", ""));
            // The default "x" would come back if the key were missing, so this shows slot 2's
            // serial entry was written as empty.
            Assert.Equal("", XProfIniFile_CameraPara.Instance.Read("CM_HIKVisionGray2", "m_chSerialNumber", "x"));
        }
    }
}
