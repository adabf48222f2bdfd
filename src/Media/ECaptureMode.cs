using System.Linq;

namespace SelmeTro.Media
{
    /// <summary>
    /// CaptureAndLoopback is 3, which equals Capture|LoopbackCapture (1|2), so the modes behave as
    /// bits.
    /// </summary>
    enum ECaptureMode
    {
        /// <summary>
        /// Captures the audiostream of a capture device.
        /// </summary>
        Capture = 1,
        /// <summary>
        /// Captures the audiostream which will be send from default playbackdevice (Loopback).
        /// </summary>
        LoopbackCapture = 2,
        /// <summary>
        /// Combination of the Capturemode "Capture" and "LoopbackCapture"
        /// </summary>
        CaptureAndLoopback = 3,
    }
}
