using EasyVideoWin.Model;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// Base of the in-call video windows: shows the window while a video call is Connected or
    /// Streaming, hides it when the call ends and follows the content stream status. Subclasses
    /// place the window; DoShowWindow runs on the UI thread, HideWindow and ReOrganizeWindow may be
    /// called from any thread.
    /// </summary>
    abstract class VideoWindowModel : ViewModelBase
    {
        /// <summary>
        /// Size of the small window in design units, scaled by the main window ratio.
        /// </summary>
        protected const int DEFAULT_WINDOW_WIDTH = 240;
        protected const int DEFAULT_WINDOW_HEIGHT = 135;

        protected ContentStreamStatus _contentStreamStatus = ContentStreamStatus.Idle;
        private CallStatus _callStatus = CallStatus.Idle;
        private bool _isShowWindow = true;

        protected VideoWindowModel()
        {
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            CallController.Instance.ContentStreamStatusChanged += OnContentStreamStatusChanged;
            // The window follows the main window when it is restored, maximized or made full screen.
            Application.Current.MainWindow.StateChanged += (sender, e) =>
            {
                if (Application.Current.MainWindow.WindowState != WindowState.Minimized)
                {
                    ShowWindow();
                }
            };
        }

        /// <summary>
        /// False while the user has collapsed the window; setting it shows or hides the window.
        /// </summary>
        public bool IsShowWindow
        {
            get { return _isShowWindow; }
            set
            {
                _isShowWindow = value;
                if (value)
                {
                    ShowWindow();
                }
                else
                {
                    HideWindow();
                }
            }
        }

        /// <summary>
        /// Sets the flag without showing or hiding; the next show follows it.
        /// </summary>
        public void setShowWindowSilently(bool isShowWindow)
        {
            _isShowWindow = isShowWindow;
        }

        public void OnDpiChanged()
        {
            ShowWindow();
        }

        protected abstract void DoShowWindow();
        protected abstract void HideWindow();
        protected abstract void ReOrganizeWindow();

        private void ShowWindow()
        {
            if (CallController.Instance.AudioOnlyCall)
            {
                HideWindow();
            }
            else if (_isShowWindow && (_callStatus == CallStatus.Connected || _callStatus == CallStatus.Streaming))
            {
                Application.Current.Dispatcher.Invoke(DoShowWindow);
            }
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            _callStatus = status;
            switch (status)
            {
                case CallStatus.Connected:
                case CallStatus.Streaming:
                    ShowWindow();
                    break;
                case CallStatus.Ended:
                    // A window collapsed during the call is shown again in the next one.
                    _isShowWindow = true;
                    HideWindow();
                    break;
            }
        }

        private void OnContentStreamStatusChanged(object sender, ContentStreamInfo contentStreamInfo)
        {
            _contentStreamStatus = contentStreamInfo.CurrentStatus;
            switch (contentStreamInfo.CurrentStatus)
            {
                case ContentStreamStatus.ReceivingStarted:
                    ReOrganizeWindow();
                    break;
                case ContentStreamStatus.Idle:
                    ShowWindow();
                    break;
            }
        }
    }
}
