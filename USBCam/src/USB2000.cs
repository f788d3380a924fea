using System;
using System.Runtime.InteropServices;

namespace USBCam
{
    /// <summary>
    /// Spectrum C# wrapper structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ImageProperty
    {
        /// <summary>
        /// If multiple spectrometers in use, index of this one
        /// </summary>
        [FieldOffset(0)]
        public Int32 CameraID;

        /// <summary>
        /// Integration time in microseconds
        /// </summary>
        [FieldOffset(4)]
        public Int32 ExposureTime;

        /// <summary>
        /// System time, in microseconds
        /// </summary>
        [FieldOffset(8)]
        public Int32 TimeStamp;

        /// <summary>
        /// Was a trigger used for this exposure?
        /// </summary>
        [FieldOffset(12)]
        public Int32 TriggerOccurred;

        /// <summary>
        /// Offsets advance by 4 for each Int32, which makes the struct 28 bytes long. They must
        /// match the native frame record exactly.
        /// </summary>
        [FieldOffset(16)]
        public Int32 TriggerEventCount;

        /// <summary>
        /// True if any pixels are saturating
        /// </summary>
        [FieldOffset(20)]
        public Int32 OverSaturated;

        /// <summary>
        /// Because the layout is explicit, a field added here also needs its own non-overlapping
        /// offset.
        /// </summary>
        [FieldOffset(24)]
        public Int32 LightShieldAverageValue;

    }

    /// <summary>
    /// Delegate for C# wrapper callback function when new spectrum becomes available
    /// </summary>
    /// <param name="FrameType">Probably number of pixels in frame</param>
    /// <param name="Row">Number of rows in image, always 1 for spectrometer</param>
    /// <param name="Col">Not used by spectrometer counterpart</param>
    /// <param name="frameProperty">Struct of information about exposure (always present)</param>
    /// <param name="BufferPtr">Pointer to array with image data (only valid if SDK setting enabled)</param>
    public delegate void FrameCallbackDelegate(
        Int32 FrameType,
        Int32 Row,
        Int32 Col,
        ref ImageProperty frameProperty,
        IntPtr BufferPtr);
}
