/*
 * Turns Windows device-change messages into a single yes/no event for HID devices. The two public
 * members work as a pair: RegisterDeviceNotification must be called with a window handle before
 * any message arrives, and HwndHandler must be hooked into that same window's message loop, so
 * StateChanged is raised on the thread that pumps the window. No state is kept between calls
 * except the event's subscribers.
 */
using System;
using System.Runtime.InteropServices;
using SelmeTro.DogKey;

namespace SelmeTro
{
    /// <summary>
    /// USB设备插拔检测（加密狗）。
    /// RegisterDeviceNotification(hwnd) asks Windows to send WM_DEVICECHANGE for HID device
    /// interfaces (the key is a HID device) to that window; HwndHandler, installed as the window's
    /// HwndSource hook, raises StateChanged(true) on arrival and StateChanged(false) on removal.
    /// </summary>
    public class UsbDetector
    {
        #region Win32常量
        /// <summary>
        /// Win32 message, event and flag values used to filter WM_DEVICECHANGE traffic.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

        /// <summary>
        /// GUID_DEVINTERFACE_HID
        /// </summary>
        private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");
        #endregion

        /// <summary>
        /// Common header at the start of every device broadcast structure; reading just this part
        /// reveals the device type before anything larger is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        /// <summary>
        /// Unicode layout matching the native structure, so Marshal.SizeOf gives the size Windows
        /// expects in dbcc_size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// One-character placeholder for the variable-length device name; the filter sent at
            /// registration carries no name.
            /// </summary>
            public short dbcc_name;
        }

        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotificationNative(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// USB设备插拔时触发，参数true为插入，false为拔出
        /// </summary>
        public event UsbStateChangedEventHandler StateChanged;

        /// <summary>
        /// 注册窗口接收HID设备插拔消息
        /// </summary>
        /// <param name="hwnd">接收WM_DEVICECHANGE的窗口句柄</param>
        public void RegisterDeviceNotification(IntPtr hwnd)
        {
            DEV_BROADCAST_DEVICEINTERFACE dbi = new DEV_BROADCAST_DEVICEINTERFACE();
            dbi.dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
            dbi.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            dbi.dbcc_reserved = 0;
            dbi.dbcc_classguid = GUID_DEVINTERFACE_HID;
            dbi.dbcc_name = 0;

            // The filter must sit in unmanaged memory for the native call, so the struct is copied
            // into a block of exactly dbcc_size bytes.
            IntPtr buffer = Marshal.AllocHGlobal(dbi.dbcc_size);
            try
            {
                // false because the block is freshly allocated and holds no earlier structure
                // whose references would need freeing.
                Marshal.StructureToPtr(dbi, buffer, false);
                // The registration lives as long as the window; the handle is not kept.
                RegisterDeviceNotificationNative(hwnd, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                // Freed in finally so the block is released even when the native call throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 窗口消息钩子（HwndSourceHook）：处理WM_DEVICECHANGE，其它消息不处理
        /// </summary>
        public IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only device events that carry a structure in lParam are looked at; other
            // device-change events have lParam zero.
            if (msg == WM_DEVICECHANGE && lParam != IntPtr.Zero)
            {
                // The event code is the low 16 bits of wParam; ToInt64 keeps this working for both
                // 32- and 64-bit pointers, e.g. wParam 0x8000 gives DBT_DEVICEARRIVAL.
                int eventType = (int)(wParam.ToInt64() & 0xFFFF);
                if (eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE)
                {
                    DEV_BROADCAST_HDR hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
                    // Only device-interface notifications count; the class GUID inside the message
                    // is not compared, so any interface arrival or removal delivered to this
                    // window raises the event.
                    if (hdr.dbch_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        // Copied to a local so a subscriber removed between the null test and the
                        // call cannot leave a null delegate to invoke.
                        UsbStateChangedEventHandler h = StateChanged;
                        if (h != null)
                        {
                            h(eventType == DBT_DEVICEARRIVAL);
                        }
                    }
                }
            }
            // handled is left unchanged and zero returned, so the message still reaches other
            // hooks and the default window procedure.
            return IntPtr.Zero;
        }
    }
}
