using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using Screen = System.Windows.Forms.Screen;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The small control window shown at the top of the shared screen while this side sends its
    /// screen. It closes itself when the sending stops or the call ends.
    /// </summary>
    public partial class ContentControlView : Window
    {
        public ContentControlView()
        {
            InitializeComponent();
            CallController.Instance.ContentStreamStatusChanged += OnContentStreamStatusChanged;
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            Closed += (sender, e) =>
            {
                CallController.Instance.ContentStreamStatusChanged -= OnContentStreamStatusChanged;
                CallController.Instance.CallStatusChanged -= OnCallStatusChanged;
            };
        }

        /// <summary>
        /// The native window handle, which exists once the window has been shown.
        /// </summary>
        public IntPtr handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        public void SetSelectedScreen(Screen screen)
        {
            PlaceAtTopCentre(this, screen);
        }

        /// <summary>
        /// Places a window of fixed width at the top centre of the screen's working area.
        /// </summary>
        internal static void PlaceAtTopCentre(Window window, Screen screen)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            window.Left = (screen.WorkingArea.Left + screen.WorkingArea.Width / 2) / dpi.DpiScaleX - window.Width / 2;
            window.Top = screen.WorkingArea.Top / dpi.DpiScaleY;
        }

        /// <summary>
        /// Stops sending the screen; the Idle status then closes this window.
        /// </summary>
        private void StopSharing_Click(object sender, RoutedEventArgs e)
        {
            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.stopSendContent();
            });
            CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
        }

        private void OnContentStreamStatusChanged(object sender, ContentStreamInfo contentStreamInfo)
        {
            if (contentStreamInfo.CurrentStatus != ContentStreamStatus.SendingStarted)
            {
                Dispatcher.InvokeAsync(Close);
            }
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            if (status == CallStatus.Ended)
            {
                Dispatcher.InvokeAsync(Close);
            }
        }
    }
}
