/*
 * Declares the kernel32 power-request functions and the structures and enum they take, so other
 * code can ask Windows to keep the display or system awake. A caller creates a request handle from
 * a reason context, then sets and later clears a request type on that handle. The class holds no
 * state and makes none of these calls itself.
 */
#region USINGS
using System;
using System.Runtime.InteropServices;
#endregion

namespace USBCam
{
    public class PowerManagement
    {
        #region Variables

        // public variables
        public const int POWER_REQUEST_CONTEXT_VERSION = 0;
        /// <summary>
        /// Values for the Flags field, choosing between a simple reason string and detailed
        /// localized reason information.
        /// </summary>
        public const int POWER_REQUEST_CONTEXT_SIMPLE_STRING = 0x1;
        public const int POWER_REQUEST_CONTEXT_DETAILED_STRING = 0x2;

        #region Structure Variables

        /// <summary>
        /// Sequential layout keeps the fields in native order, and the reason text is marshalled as
        /// a pointer to a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct POWER_REQUEST_CONTEXT
        {
            public UInt32 Version;
            public UInt32 Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SimpleReasonString;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct POWER_REQUEST_CONTEXT_DETAILED
        {
            public UInt32 Version;
            public UInt32 Flags;
            public PowerRequestContextDetailedInformation DetailedInformation;
        }
        public struct PowerRequestContextDetailedInformation
        {
            public IntPtr LocalizedReasonModule;
            public UInt32 LocalizedReasonId;
            public UInt32 ReasonStringCount;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string[] ReasonStrings;
        }
        /// <summary>
        /// Members count up from 0 in declared order, and that integer is what the native calls
        /// receive.
        /// </summary>
        public enum PowerRequestType
        {
            PowerRequestDisplayRequired,
            PowerRequestSystemRequired,
            PowerRequestAwayModeRequired,
            PowerRequestMaximum
        };

        #endregion
        #endregion

        #region Public Methods

        [DllImport("kernel32.dll")]
        public static extern IntPtr PowerCreateRequest(ref POWER_REQUEST_CONTEXT Context);
        [DllImport("kernel32.dll")]
        public static extern bool PowerSetRequest(
            IntPtr PowerRequestHandle,
            PowerRequestType RequestType);
        [DllImport("kernel32.dll")]
        public static extern bool PowerClearRequest(
                     IntPtr PowerRequestHandle,
                     PowerRequestType RequestType);

        #endregion

    } // end PowerManagement Class
}
