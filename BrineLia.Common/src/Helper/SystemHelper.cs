/*
 * Lists visible, titled top-level windows through user32 P/Invoke calls, keyed by window handle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BrineLia.Common.Helper
{
    public static class SystemHelper
    {
        internal static Timer TimerWatcher = new Timer();

        internal static WindowInfo Active = new WindowInfo();

        /// <summary>
        /// Enumerate all opened windows
        /// </summary>
        /// <returns>Key (dictionary index): window handle, Value: window information wrapper</returns>
        public static IDictionary<IntPtr, WindowInfo> GetOpenedWindows()
        {
            IntPtr shellWindow = GetShellWindow();
            Dictionary<IntPtr, WindowInfo> windows = new Dictionary<IntPtr, WindowInfo>();

            // EnumWindows calls the delegate once per top-level window. Returning true every time
            // keeps the enumeration running to the end, so skipping a window just returns true
            // early.
            EnumWindows(delegate (IntPtr hWnd, int lParam)
            {
                // The shell's desktop window, invisible windows and windows with an empty title
                // are left out.
                if (hWnd == shellWindow) return true;
                if (!IsWindowVisible(hWnd)) return true;

                int length = GetWindowTextLength(hWnd);
                if (length == 0) return true;

                StringBuilder builder = new StringBuilder(length);
                // The size passed includes room for the terminating null character, hence length +
                // 1.
                GetWindowText(hWnd, builder, length + 1);
                WindowInfo windowInfo = new WindowInfo();

                windowInfo.Handle = hWnd;
                windowInfo.Title = builder.ToString();
                // Uses indexer assignment rather than Add, so a repeated handle overwrites the
                // entry instead of throwing.
                windows[hWnd] = windowInfo;

                return true;
            }, 0);

            return windows;
        }
        /// <summary>
        /// The signature must match the native callback that EnumWindows invokes.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        #region Helper functions

        [DllImport("USER32.DLL")]
        private static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        private static extern IntPtr GetShellWindow();

        #endregion
        public class WindowInfo
        {
            public IntPtr Handle = IntPtr.Zero;
            /// <summary>
            /// Title starts as the application's product name and is replaced for every window that
            /// GetOpenedWindows records.
            /// </summary>
            public string Title = Application.ProductName;
            public override string ToString()
            {
                return Title;
            }
        }
    }
}
