using System.ComponentModel;
using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Shows received content in its own window when the setting asks for it. It is only ever
    /// hidden, never closed, because the engine keeps drawing into contentVideoWnd.
    /// </summary>
    public partial class VideoContentWindow : Window
    {
        private static VideoContentWindow _instance = new VideoContentWindow();

        private VideoContentWindow()
        {
            InitializeComponent();
        }

        public static VideoContentWindow Instance
        {
            get { return _instance; }
        }

        public void ChangeWindowStatusToMax()
        {
            SetMaximized(this, false);
        }

        public void ChangeWindowStatusToFull()
        {
            SetMaximized(this, true);
        }

        /// <summary>
        /// Maximizes the window, borderless over the whole screen when fullScreen is set. The style
        /// changes while the window is Normal, so that a full screen window also covers the task bar.
        /// </summary>
        internal static void SetMaximized(Window window, bool fullScreen)
        {
            window.WindowState = WindowState.Normal;
            window.WindowStyle = fullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            window.WindowState = WindowState.Maximized;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
        }
    }
}
