// The host program's part: set the trigger delegates, open the cameras, take a frame from each,
// take one hardware-triggered frame on slot 0, and close the cameras.
using System;
using System.Linq;
using CM_HIKVision;
using Emgu.CV;
using MvCamCtrl.NET;
using WCLCCDMotion;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            Class_Tool tool = Class_Tool.Instance;
            // Both start at -1, which the trigger line prints if that delegate never ran.
            int startMode = -1, finishMode = -1;
            // The start delegate records and also returns slot 0's CCD mode, which is the mode the
            // camera module is given for processing the triggered frame.
            tool.externTrigerStartDelegate = () => startMode = Class_Par.m_ListPar[0].m_CCDMode;
            tool.externTrigerFinishDelegate = mode => finishMode = mode;

            Console.WriteLine("InitCCD: " + tool.InitCCD() + "  m_ErrMessage: " + tool.m_ErrMessage);
            foreach (Class_Camera camera in tool.m_ListClass_Camera)
                Console.WriteLine("camera " + camera.SN + " " + camera.Model);

            for (int i = 0; i < Class_Par.m_ListPar.Count; i++)
            {
                if (Class_Par.m_ListPar[i].m_Using)
                    Print("slot " + i + " frame", tool.GetMat(i));
            }

            if (Class_Par.m_ListPar[0].m_Using)
            {
                tool.SetTiggerMode(true, true, 0, 3);
                // The camera to trigger is slot 0's stored serial number when
                // Class_Par.m_UsingCheckchSerialNumber is set, and otherwise the first camera
                // found.
                string serial = Class_Par.m_UsingCheckchSerialNumber ? Class_Par.m_ListPar[0].m_chSerialNumber : tool.m_ListClass_Camera[0].SN;
                // A rising edge fires only if that camera triggers on Line0 with rising
                // activation. The stub then runs the frame callback on this thread, so the
                // callback's work is finished before the next line prints.
                MyCamera.SimulateLine0Edge(serial, true);
                Console.WriteLine("trigger: start delegate " + startMode + ", UC_Main " + UC_Main.Instance.LastCCDMode + ", finish delegate " + finishMode);
                Print("slot 0 triggered frame", tool.GetMat(0));
                tool.SetTiggerMode(false, true, 0, 0);
            }
            tool.CloseCamera();
            Console.WriteLine("closed");
        }

        private static void Print(string what, Mat mat)
        {
            if (mat == null)
                Console.WriteLine(what + ": none");
            else
                Console.WriteLine(what + ": " + mat.Width + " x " + mat.Height + ", mean gray " + mat.GetRawData().Average(b => b).ToString("0.0"));
        }
    }
}
