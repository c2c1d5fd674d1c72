using System;

namespace CL_CCDBasicDataType
{
    /// <summary>
    /// Base of the camera modules. The host program sets the two trigger delegates; a camera
    /// module calls them around the processing of each triggered frame.
    /// </summary>
    public class Class_CameraBasic
    {
        /// <summary>
        /// Called when a triggered frame arrives; returns the CCD mode that processes it.
        /// </summary>
        public Func<int> externTrigerStartDelegate;
        /// <summary>
        /// Called after a triggered frame was processed, with the CCD mode that processed it.
        /// </summary>
        public Action<int> externTrigerFinishDelegate;
    }
}
