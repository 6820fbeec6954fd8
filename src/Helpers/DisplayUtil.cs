using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;

namespace EasyVideoWin.Helpers
{
    static class DisplayUtil
    {
        /// <summary>
        /// Moves the window to the top-left corner of a screen other than the main window's, or of
        /// the main window's own screen when there is only one, and returns that screen.
        /// </summary>
        public static Screen setWndOnSuitableScreen(Window window)
        {
            Screen mainScreen = DpiUtil.GetScreenByHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            Screen screen = Screen.AllScreens.FirstOrDefault(s => !s.Equals(mainScreen)) ?? mainScreen;
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            window.Left = screen.WorkingArea.Left / dpi.DpiScaleX;
            window.Top = screen.WorkingArea.Top / dpi.DpiScaleY;
            return screen;
        }
    }
}
