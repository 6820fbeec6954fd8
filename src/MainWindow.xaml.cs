using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace EasyVideoWin
{
    /// <summary>
    /// The main window: the sign-in page, the main pages after signing in or skipping, and the
    /// call pages over them. It has its own title bar; maximised it keeps to the screen's work
    /// area, full screen it covers the screen without the title bar.
    /// </summary>
    public partial class MainWindow : Window, IMessageBoxOwner
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void ExitFullScreenHandler();
        public delegate void TitleBarWindowMoveHandler(double x, double y);
        public delegate void DpiChangedHandler();

        public event ExitFullScreenHandler ExitFullScreen;
        /// <summary>
        /// Raised with the offset of each move of the normal window, so the in-call windows it
        /// owns can follow it.
        /// </summary>
        public event TitleBarWindowMoveHandler TitleBarWindowMove;
        public new event DpiChangedHandler DpiChanged;

        private bool _fullScreenStatus = false;
        private WindowState _stateBeforeFullScreen = WindowState.Normal;
        private double _lastLeft;
        private double _lastTop;

        public MainWindow()
        {
            InitializeComponent();
            this.Width = designGrid.Width = Utils.MAIN_WINDOW_DESIGN_WIDTH;
            this.Height = designGrid.Height = Utils.WINDOW_DESIGN_HEIGHT;
            titleBar.Height = Utils.TITLE_BAR_DESIGN_HEIGHT;

            ShowLoginStatus(LoginManager.Instance.CurrentLoginStatus);
            LoginManager.Instance.PropertyChanged += OnLoginManagerPropertyChanged;
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            CallController.Instance.RegisterStatusChanged += OnRegisterStatusChanged;

            this.Loaded += MainWindow_Loaded;
            this.StateChanged += MainWindow_StateChanged;
        }

        public bool FullScreenStatus
        {
            get { return _fullScreenStatus; }
            set
            {
                if (_fullScreenStatus == value)
                {
                    return;
                }
                // Set first: the state changes below are seen by handlers that read it.
                _fullScreenStatus = value;
                titleBar.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                designGrid.Height = value ? Utils.MAIN_WINDOW_DESIGN_HEIGHT : Utils.WINDOW_DESIGN_HEIGHT;
                if (value)
                {
                    _stateBeforeFullScreen = this.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
                    Maximize(true);
                }
                else
                {
                    if (_stateBeforeFullScreen == WindowState.Maximized)
                    {
                        Maximize(false);
                    }
                    else
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    if (ExitFullScreen != null)
                    {
                        ExitFullScreen();
                    }
                }
            }
        }

        /// <summary>
        /// Maximized keeps full screen if it is on; Normal leaves full screen.
        /// </summary>
        public void ChangeWindowState(WindowState state)
        {
            if (state == WindowState.Maximized)
            {
                Maximize(_fullScreenStatus);
            }
            else if (state == WindowState.Normal && _fullScreenStatus)
            {
                _stateBeforeFullScreen = WindowState.Normal;
                FullScreenStatus = false;
            }
            else
            {
                this.WindowState = state;
            }
        }

        /// <summary>
        /// Without a system frame a maximized window covers the whole screen, so the maximized
        /// size is limited to the work area unless full screen is wanted.
        /// </summary>
        private void Maximize(bool fullScreen)
        {
            System.Windows.Forms.Screen screen = DpiUtil.GetScreenByHandle(new WindowInteropHelper(this).Handle);
            System.Drawing.Rectangle area = fullScreen ? screen.Bounds : screen.WorkingArea;
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            this.MaxWidth = area.Width / dpi.DpiScaleX;
            this.MaxHeight = area.Height / dpi.DpiScaleY;
            // Maximizing again makes the window take the new limits.
            this.WindowState = WindowState.Normal;
            this.WindowState = WindowState.Maximized;
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            if (DpiChanged != null)
            {
                DpiChanged();
            }
        }

        #region IMessageBoxOwner
        public double getWidth()
        {
            return Utils.getMainWindowRect().Width;
        }

        public double getHeight()
        {
            return Utils.getMainWindowRect().Height;
        }

        public double getLeft()
        {
            return Utils.getMainWindowRect().Left;
        }

        public double getTop()
        {
            return Utils.getMainWindowRect().Top;
        }

        public double getSizeRatio()
        {
            return Utils.GetMainWindowSizeRatio();
        }
        #endregion

        #region Title bar
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _lastLeft = this.Left;
            _lastTop = this.Top;
            this.LocationChanged += MainWindow_LocationChanged;
        }

        /// <summary>
        /// Only moves of the normal window count; minimized or maximized it keeps its place for
        /// when it is restored.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            if (this.WindowState != WindowState.Normal)
            {
                return;
            }
            if (TitleBarWindowMove != null)
            {
                TitleBarWindowMove(this.Left - _lastLeft, this.Top - _lastTop);
            }
            _lastLeft = this.Left;
            _lastTop = this.Top;
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            maxButton.Content = this.WindowState == WindowState.Maximized ? "Restore" : "Maximize";
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Max_Click(sender, e);
            }
            else if (this.WindowState == WindowState.Normal)
            {
                DragMove();
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowState(WindowState.Minimized);
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowState(this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
        }

        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            FullScreenStatus = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Full screen has no title bar, so Escape is the way out of it outside a call.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                FullScreenStatus = false;
            }
        }
        #endregion

        #region Login and call status
        /// <summary>
        /// Raised on whichever thread changed the status (signing out runs on a worker), so the
        /// pages are switched on the UI thread. The engine's registration runs on its worker
        /// thread.
        /// </summary>
        private void OnLoginManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("CurrentLoginStatus" != e.PropertyName)
            {
                return;
            }
            LoginStatus status = LoginManager.Instance.CurrentLoginStatus;
            log.InfoFormat("Login status changed to {0}", status);
            switch (status)
            {
                case LoginStatus.LoggedIn:
                    WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(CallController.Instance.HandleWhenLoggedIn);
                    break;
                case LoginStatus.LoginSkipped:
                    WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(CallController.Instance.HandleWhenLoginSkipped);
                    break;
            }
            Dispatcher.InvokeAsync(() => ShowLoginStatus(status));
        }

        /// <summary>
        /// The sign-in page until signed in or skipped; then the main pages, with the user's own
        /// panel when signed in and the settings panel when skipped.
        /// </summary>
        private void ShowLoginStatus(LoginStatus status)
        {
            bool entered = status == LoginStatus.LoggedIn || status == LoginStatus.LoginSkipped;
            loginView.Visibility = entered ? Visibility.Collapsed : Visibility.Visible;
            mainTabs.Visibility = entered ? Visibility.Visible : Visibility.Collapsed;
            loginUserTab.Visibility = status == LoginStatus.LoggedIn ? Visibility.Visible : Visibility.Collapsed;
            mainSettingTab.Visibility = status == LoginStatus.LoginSkipped ? Visibility.Visible : Visibility.Collapsed;
            signInButton.Visibility = mainSettingTab.Visibility;
            mainTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// After skipping, signing out is the way back to the sign-in page (login starts only from
        /// NotLogin).
        /// </summary>
        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            LoginManager.Instance.Logout();
        }

        /// <summary>
        /// The call page while a call is being set up, the video while it is connected, and the
        /// main pages again once it ends.
        /// </summary>
        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            Dispatcher.InvokeAsync(() =>
            {
                switch (status)
                {
                    case CallStatus.Dialing:
                    case CallStatus.Ringing:
                    case CallStatus.IncomingCall:
                        videoArea.Visibility = Visibility.Collapsed;
                        callingView.Visibility = Visibility.Visible;
                        break;
                    case CallStatus.Connected:
                    case CallStatus.Streaming:
                        callingView.Visibility = Visibility.Collapsed;
                        videoArea.Visibility = Visibility.Visible;
                        break;
                    case CallStatus.Idle:
                    case CallStatus.Ended:
                        callingView.Visibility = Visibility.Collapsed;
                        videoArea.Visibility = Visibility.Collapsed;
                        break;
                }
            });
        }

        /// <summary>
        /// Join by link: the conference given on the command line is dialled once, as soon as the
        /// registration succeeds.
        /// </summary>
        private void OnRegisterStatusChanged(object sender, bool registered)
        {
            if (!registered)
            {
                return;
            }
            Dispatcher.InvokeAsync(() =>
            {
                if (LoginManager.Instance.IsNeedUrlJoinConf)
                {
                    LoginManager.Instance.IsNeedUrlJoinConf = false;
                    CallController.Instance.DialOut(Utils.GetUrlJoinConfId(), true);
                }
            });
        }
        #endregion
    }
}
