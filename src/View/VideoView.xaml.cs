/*
 * Hosts the in-call content video area as one shared user control and links the call controller to
 * native window handles. The people and preview windows pass their handles once those handles
 * exist, and on connect the content handle goes to either this control's embedded surface or a
 * separate content window, depending on a saved setting. Each handler for call-controller events
 * does its UI work through a dispatcher. Content-stream start and idle events open or hide the
 * separate window, or blank the embedded surface. Presses and moves over the content surface are
 * filtered by time and distance and raised as SwitchToolWindow and ShowToolWindow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Interaction logic for VideoView.xaml
    /// </summary>
    public partial class VideoView : System.Windows.Controls.UserControl
    {
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public delegate void SwitchToolWindowHandler();
        /// <summary>
        /// Raised by a press of any mouse button over the content surface that passes the time
        /// filter in OnContentVideoWndMouseDown.
        /// </summary>
        public event SwitchToolWindowHandler SwitchToolWindow;
        public delegate void ShowToolWindowHandler();
        /// <summary>
        /// Raised by OnContentVideoWndMouseMove once a move gesture has gone far enough, and again
        /// on every later move of the same gesture.
        /// </summary>
        public event ShowToolWindowHandler ShowToolWindow;

        /// <summary>
        /// Built when the class is first used, so the constructor hooks the call-controller and
        /// window events once, for this single instance.
        /// </summary>
        private static VideoView _instance = new VideoView();

        /// <summary>
        /// Time of the previous counted mouse move, in DateTime ticks of 100 ns; a longer gap than
        /// the move interval starts a new gesture.
        /// </summary>
        private long _timeTicksLastMove = 0;
        /// <summary>
        /// Set once the current gesture has gone far enough; after that, each move in the gesture
        /// shows the tool window without measuring again.
        /// </summary>
        private bool _moveDetected = false;
        /// <summary>
        /// Where the current gesture began, in the content control's client coordinates.
        /// </summary>
        private System.Drawing.Point _moveStartPoint;

        /// <summary>
        /// Time of the last press that raised SwitchToolWindow; presses dropped by the filter leave
        /// it unchanged.
        /// </summary>
        private long _timeTicksLastMouseLeftButtonDown = 0;

        private VideoView()
        {
            InitializeComponent();
            EasyVideoWin.Model.CallController.Instance.UpdateUserImage(Utils.GetSuspendedVideoBackground(), Utils.getCurSavedUserHeaderImgPath());

            // A WPF window's native handle exists from SourceInitialized on, so each handle is
            // passed to the call controller at that point.
            PeopleVideoWindow.Instance.SourceInitialized += new EventHandler(PeopleVideoWindow_SourceInitialized);
            LocalPreviewWindow.Instance.SourceInitialized += new EventHandler(LocalPreviewWindow_SourceInitialized);

            CallController.Instance.PropertyChanged += new PropertyChangedEventHandler(OnCallControllerPropertyChanged);
            CallController.Instance.ContentStreamStatusChanged += new EventHandler<ContentStreamInfo>(OnContentStreamStatusChanged);
            CallController.Instance.CallStatusChanged += new EventHandler<CallStatus>(OnCallStatusChanged);
            contentVideoWnd.MouseDown += new System.Windows.Forms.MouseEventHandler(OnContentVideoWndMouseDown);
            contentVideoWnd.MouseMove += new System.Windows.Forms.MouseEventHandler(OnContentVideoWndMouseMove);
        }

        public static VideoView Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Picks the native surface that receives shared content: the separate window's control
        /// when the saved setting is on, otherwise this control's embedded surface.
        /// OnCallStatusChanged calls it on the UI thread when a call connects.
        /// </summary>
        public void SetContentWindowHandle()
        {
            log.DebugFormat("change ContentWindowHandle, OpenNewWinInContentStream: {0}", Utils.GetOpenNewWinInContentStream());
            if (Utils.GetOpenNewWinInContentStream()) {
                // The separate window is shown and at once collapsed, so it exists without being
                // visible; OnContentStreamStatusChanged shows it when content starts.
                VideoContentWindow.Instance.Show();
                VideoContentWindow.Instance.Visibility = System.Windows.Visibility.Collapsed;
                CallController.Instance.SetContentWindowId(VideoContentWindow.Instance.contentVideoWnd.Handle);
            }
            else {
                CallController.Instance.SetContentWindowId(this.contentVideoWnd.Handle);
            }
        }

        private void PeopleVideoWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(PeopleVideoWindow.Instance).Handle;
            EasyVideoWin.Model.CallController.Instance.SetVideoWindowId(handle);
        }

        private void LocalPreviewWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(LocalPreviewWindow.Instance).Handle;
            EasyVideoWin.Model.CallController.Instance.SetPreviewWindowId(handle);
        }

        private void OnCallControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs synchronously on this control's thread, so the raising thread waits
            // until the visibility swap is done.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                // Only the audio-only flag is handled: audio-only shows the remote info panel in
                // place of the content host, a video call does the reverse.
                if ("AudioOnlyCall" == e.PropertyName)
                {
                    if (CallController.Instance.AudioOnlyCall)
                    {
                        this.remoteInfoPanel.Visibility = Visibility.Visible;
                        this.contentVideoFormsHost.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.remoteInfoPanel.Visibility = Visibility.Collapsed;
                        this.contentVideoFormsHost.Visibility = Visibility.Visible;
                    }
                }
            }));
        }

        private void OnContentVideoWndMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            long ticksNow = DateTime.Now.Ticks;

            // A press closer than the interval to the last accepted press is dropped without
            // resetting the time. Say the interval is 300 ms: presses at 0, 200 and 350 ms raise
            // the event at 0 and 350, since 350 is measured from 0.
            if (new System.TimeSpan(ticksNow - _timeTicksLastMouseLeftButtonDown).TotalMilliseconds < ToolWindowSwitchHelper.MOUSE_LEFT_BUTTON_DOWN_TIME_INTERVAL_IN_MILLISECONDS)
            {
                return;
            }
            _timeTicksLastMouseLeftButtonDown = ticksNow;
            SwitchToolWindow();
        }
        private void OnContentVideoWndMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {   
            bool whiteboardWindowActived = false;
            bool whiteboardToolbarWindowActived = false;
            // Whiteboard state is read on the application dispatcher and copied into locals;
            // Invoke waits for the delegate, so the checks below see the values.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate()
            {
                log.DebugFormat("mouse move {0}, {1}", ContentWhiteboard.Instance.IsActive, ContentWhiteboard.Instance.getControlToolBarView().IsActive);
                whiteboardWindowActived = ContentWhiteboard.Instance.IsActive;
                whiteboardToolbarWindowActived = ContentWhiteboard.Instance.getControlToolBarView().IsActive;
            }));
            // While the whiteboard or its toolbar is active, moves are ignored and not timed, so
            // the first move afterwards may begin a new gesture.
            if (!(whiteboardWindowActived || whiteboardToolbarWindowActived)) {
                long ticksNow = DateTime.Now.Ticks;
                // A gap longer than the interval since the previous move starts a new gesture
                // here. Each move updates the time, so a slow, steady drag stays one gesture
                // however long it lasts.
                if (new TimeSpan(ticksNow - _timeTicksLastMove).TotalMilliseconds > ToolWindowSwitchHelper.MOUSE_MOVE_TIME_INTERVAL_IN_MILLISECONDS)
                {
                    _moveStartPoint = e.Location;
                    _moveDetected = false;
                }
                else
                {
                    if (_moveDetected)
                    {
                        ShowToolWindow();
                    }
                    else
                    {
                        // Squared distances are compared, which avoids a square root. Say the
                        // minimum distance is 5: start (10,10) and move (13,14) give 9 + 16 = 25,
                        // not above 25, so nothing shows; (14,14) gives 32 and shows the tool
                        // window.
                        double distanceSquare =
                                    Math.Pow(e.Location.X - _moveStartPoint.X, 2) +
                                    Math.Pow(e.Location.Y - _moveStartPoint.Y, 2);

                        if (distanceSquare > Math.Pow(ToolWindowSwitchHelper.MOUSE_MOVE_MIN_DISTANCE, 2))
                        {
                            ShowToolWindow();
                            _moveDetected = true;
                        }
                    }
                }

                _timeTicksLastMove = ticksNow;
            }
        }

        /// <summary>
        /// Only ReceivingStarted and Idle are handled; any other status does nothing.
        /// </summary>
        private void OnContentStreamStatusChanged(object sender, ContentStreamInfo contentStreamInfo)
        {
            if (contentStreamInfo.CurrentStatus == ContentStreamStatus.ReceivingStarted) {
                this.Dispatcher.Invoke(new Action(delegate () {
                    // The separate window opens only outside whiteboard mode with the saved
                    // setting on; otherwise the embedded surface is painted black.
                    if (false == CallController.Instance._isStartWhiteBoardMode && Utils.GetOpenNewWinInContentStream()) {
                        log.DebugFormat("not start WhiteBoardMode and OpenNewWinInContentStream is true, open VideoContentWindow");
                        VideoContentWindow.Instance.Show();
                        DisplayUtil.setWndOnSuitableScreen(VideoContentWindow.Instance);
                        VideoContentWindow.Instance.ChangeWindowStatusToMax();
                        VideoContentWindow.Instance.TitleConfNumberLabel.Content = CallController.Instance.DialingAddr;
                        ClearVideoContentWindow();
                        // Marks the separate window as open; the Idle branch clears it again.
                        CallController.Instance._isOpenContentStreamWIndow = true;

                        // The window was maximized above; it switches to full screen only when the
                        // main window is maximized and in full screen.
                        if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Maximized &&
                            ((MainWindow)System.Windows.Application.Current.MainWindow).FullScreenStatus == false) {
                            VideoContentWindow.Instance.ChangeWindowStatusToMax();
                        }
                        else if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Maximized &&
                                    ((MainWindow)System.Windows.Application.Current.MainWindow).FullScreenStatus == true) {
                            VideoContentWindow.Instance.ChangeWindowStatusToFull();
                        }
                    }
                    else {
                        ClearVideoContent();
                    }
                }));
            }
            else if (contentStreamInfo.CurrentStatus == ContentStreamStatus.Idle)
            {
                // Idle checks only the saved setting, not whiteboard mode; it hides the separate
                // window, clears the open flag and collapses the embedded host.
                if (Utils.GetOpenNewWinInContentStream()) {
                    log.DebugFormat("not start WhiteBoardMode and OpenNewWinInContentStream is true, hide VideoContentWindow in ContentStreamStatus Idle");
                    this.Dispatcher.Invoke(new Action(delegate () {
                        VideoContentWindow.Instance.Hide();
                        CallController.Instance._isOpenContentStreamWIndow = false;
                        if (contentVideoFormsHost.Visibility == System.Windows.Visibility.Visible) {
                            this.contentVideoFormsHost.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }));
                }
                
            }
        }

        /// <summary>
        /// Connected hands the content window to the engine. Ended only collapses the host. The
        /// host becomes visible again only when the audio-only flag is cleared. Both arrive on the
        /// engine's thread, so the work is done on the UI thread.
        /// </summary>
        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            switch (status)
            {
                case CallStatus.Connected:
                    // Dispatcher.Invoke blocks the calling thread until the content handle has
                    // been passed on.
                    System.Windows.Application.Current.Dispatcher.Invoke(SetContentWindowHandle);
                    break;
                case CallStatus.Ended:
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        if (this.contentVideoFormsHost.Visibility == Visibility.Visible)
                        {
                            this.contentVideoFormsHost.Visibility = Visibility.Collapsed;
                        }
                    }
                    ));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Paints the whole embedded content control black through a temporary GDI+ Graphics; the
        /// using declarations dispose the graphics, brush and region on return. The control does
        /// not keep this paint, so its next repaint draws over it.
        /// </summary>
        private void ClearVideoContent() {
            using System.Drawing.Graphics g = this.contentVideoWnd.CreateGraphics();
            using System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, this.contentVideoWnd.Width, this.contentVideoWnd.Height);
            using System.Drawing.Region region = new System.Drawing.Region(rect);
            g.FillRegion(b, region);
        }
        private void ClearVideoContentWindow() {
            // Only writes a debug entry; nothing is painted on the separate window.
            log.DebugFormat("Clear VideoContent in new content stream Window");
        }
    }
}
