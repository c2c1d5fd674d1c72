// Stand-in for the host program's main control (WCLCCDMotion.UC_Main), which processes each
// triggered frame in the host. Here it only records the CCD mode and the number of calls, and
// writes a note.
using CL_LogNote;

namespace WCLCCDMotion
{
    public class UC_Main
    {
        private static UC_Main _instance = null;
        public static UC_Main Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UC_Main();
                return _instance;
            }
        }

        /// <summary>The CCD mode of the last call.</summary>
        public int LastCCDMode = -1;
        /// <summary>How often DealT1Ordor was called.</summary>
        public int CallCount = 0;

        public void DealT1Ordor(int CCDMode, bool Flag1, bool Flag2)
        {
            LastCCDMode = CCDMode;
            CallCount++;
            Class_Note.Instance.ShowNote("UC_Main.DealT1Ordor CCDMode" + CCDMode.ToString());
        }
    }
}
