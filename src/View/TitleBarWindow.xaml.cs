using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The call's title bar over a full screen main window; TitleBarWindowModel places and shows
    /// it. Its buttons change the main window's state.
    /// </summary>
    public partial class TitleBarWindow : Window
    {
        private static TitleBarWindow _instance = new TitleBarWindow();

        private TitleBarWindow()
        {
            InitializeComponent();
        }

        public static TitleBarWindow Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Whether the main window was full screen when the bar was last shown.
        /// </summary>
        public bool FullScreenStatus { get; set; }

        private static MainWindow TheMainWindow
        {
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            TheMainWindow.ChangeWindowState(WindowState.Minimized);
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            TheMainWindow.ChangeWindowState(WindowState.Maximized);
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            TheMainWindow.ChangeWindowState(WindowState.Normal);
        }

        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            TheMainWindow.FullScreenStatus = true;
        }

        private void ExitFullScreen_Click(object sender, RoutedEventArgs e)
        {
            TheMainWindow.FullScreenStatus = false;
        }
    }
}
