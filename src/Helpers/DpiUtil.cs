using System;
using System.Windows.Forms;

namespace EasyVideoWin.Helpers
{
    static class DpiUtil
    {
        /// <summary>
        /// The screen that holds the largest part of the window.
        /// </summary>
        public static Screen GetScreenByHandle(IntPtr handle)
        {
            return Screen.FromHandle(handle);
        }
    }
}
