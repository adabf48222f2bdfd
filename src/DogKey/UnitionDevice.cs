/*
 * Declares a USB arrival/removal callback type and sequential-layout structs that mirror the
 * Windows SetupAPI and HID structures, so each field marshals in declared order to unmanaged
 * memory.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeTro.DogKey
{
    /// <summary>
    /// 回调函数
    /// </summary>
    /// <param name="arrival">true表示USB设备插入，false表示USB设备拔出</param>
    public delegate void UsbStateChangedEventHandler(bool arrival);
    
    #region HID设备数据结构
    /// <summary>
    /// Inline arrays of 4, 2, 2 and 8 bytes marshal as 16 contiguous bytes with 1-byte alignment,
    /// and each array has to be allocated at exactly its SizeConst length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GUID
    {
        /// <summary>
        /// the first four bytes 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Data1;

        /// <summary>
        /// the next two bytes 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data2;

        /// <summary>
        /// the next two bytes 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data3;

        /// <summary>
        /// the remaining eight bytes 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }


    /// <summary>
    /// The marshaled size is 4 + 16 + 4 bytes plus a pointer, which gives 28 bytes in a 32-bit
    /// process and 32 in a 64-bit one, where Reserved takes 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SP_INTERFACE_DEVICE_DATA
    {
        public Int32 cbSize;
        public GUID InterfaceClassGuid;
        public Int32 Flags;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SP_DEVINFO_DATA
    {
        public Int32 cbSize;
        public GUID ClassGuid;
        public Int32 DevInst;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        public Int32 cbSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] DevicePath;
    }


    /// <summary>
    /// Size plus three UInt16 fields come to 10 bytes, and Int32 alignment pads this to a marshaled
    /// size of 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDD_ATTRIBUTES
    {
        public Int32 Size;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public UInt16 VersionNumber;
    }

    #endregion
    
}
