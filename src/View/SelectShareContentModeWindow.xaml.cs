/*
 * Passes the user's pick, ScreenShare or Whiteboard, to whoever subscribed to
 * ListenerSelectedShareContent. A click neither closes nor hides the window, so the subscriber
 * decides what follows, and with no subscriber a click does nothing.
 */
using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The share picker above the bottom bar: screen share or whiteboard.
    /// </summary>
    public partial class SelectShareContentModeWindow : Window
    {
        public delegate void SelectedShareContentHandler(ShareContentMode mode);
        public event SelectedShareContentHandler ListenerSelectedShareContent;

        public SelectShareContentModeWindow()
        {
            InitializeComponent();
        }

        private void ScreenShare_Click(object sender, RoutedEventArgs e)
        {
            ListenerSelectedShareContent?.Invoke(ShareContentMode.ScreenShare);
        }

        private void Whiteboard_Click(object sender, RoutedEventArgs e)
        {
            ListenerSelectedShareContent?.Invoke(ShareContentMode.Whiteboard);
        }
    }
}
