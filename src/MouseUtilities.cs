/*
 * Returns the mouse pointer's position in a given WPF visual's coordinate space, by reading the
 * screen position through Win32 and converting it with PointFromScreen.
 */
using System;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;

namespace SelmeTro
{
    public class MouseUtilities
    {
        /// <summary>
        /// Sequential layout of two 32-bit integers, matching the native POINT structure the
        /// imported calls fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);
        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Mouses the position.
        /// </summary>
        /// <param name="relativeTo">The relative visual.</param>
        /// <returns></returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            GetCursorPos(ref mouse);
            // WPF's PointFromScreen only works in the current window
            Point absolute_pos = new Point(mouse.X, mouse.Y);
            // Converts screen pixels into relativeTo's own units. The visual must be shown in a
            // window, or PointFromScreen throws InvalidOperationException.
            return relativeTo.PointFromScreen(absolute_pos);
        }
    }
}
