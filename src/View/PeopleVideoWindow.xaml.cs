/*
 * Provides the one shared people-video window and turns mouse activity on it into events for the
 * tool windows. The instance gets its view model from the DataContext set by InitializeComponent.
 * Once its native handle exists, it listens to the main window's DPI, state and title-bar move
 * notifications. A left click either requests a tool-window switch, or shows the tool window and
 * collapses this window. Mouse moves show the tool window only after the pointer travels far
 * enough without a long pause. Most interactions also raise HideShareToolWindow to dismiss the
 * share-content tool window.
 */
using System;
using EasyVideoWin.ViewModel;
using EasyVideoWin.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using log4net;
using EasyVideoWin.Model;
using CefSharp;

namespace EasyVideoWin.View
{
    /// <summary>
    /// PeopleVideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PeopleVideoWindow : System.Windows.Window
    {
        public delegate void PeopleVideoWindowCollapseHandler();
        public delegate void SwitchToolWindowHandler();
        public delegate void ShowToolWindowHandler();
        public delegate void SelectShareContentToolWndHandler();

        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public event SwitchToolWindowHandler SwitchToolWindow;
        public event PeopleVideoWindowCollapseHandler PeopleVideoWindowCollapse;
        public event ShowToolWindowHandler ShowToolWindow;            
        public event SelectShareContentToolWndHandler HideShareToolWindow;

        /// <summary>
        /// Created on or before first use of the type; the constructor casts
        /// Application.Current.MainWindow to MainWindow, so the main window must already exist by
        /// then.
        /// </summary>
        private static PeopleVideoWindow _instance = new PeopleVideoWindow();
        private EasyVideoWin.ViewModel.PeopleVideoWindowModel _viewModel = null;
        private MainWindow _mainwindow = null;

        /// <summary>
        /// Both tick fields hold DateTime.Now.Ticks (100-nanosecond units); starting at 0 makes the
        /// first click or move look far apart from any previous one.
        /// </summary>
        private long _timeTicksLastMouseLeftButtonDown = 0;
        private long _timeTicksLastMove = 0;
        /// <summary>
        /// Start point and flag of the current move gesture; both are reset whenever the gap
        /// between two moves exceeds the move interval.
        /// </summary>
        private Point _moveStartPoint;
        private Boolean _moveDetected = false;
        private PeopleVideoWindow()
        {
            InitializeComponent();

            _viewModel = this.DataContext as PeopleVideoWindowModel;

            this.SourceInitialized += Window_SourceInitialized;

            _mainwindow = (MainWindow)Application.Current.MainWindow;
        }

        /// <summary>
        /// Subscribing here rather than in the constructor delays hooking the main window until
        /// this window's handle has been created.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            _mainwindow.DpiChanged += OnDpiChanged;

            _mainwindow.StateChanged += Window_StateChanged;
            _mainwindow.TitleBarWindowMove += OnTitleBarWindowMove;
        }

        private void OnDpiChanged()
        {
            _viewModel.OnDpiChanged();
        }

        /// <summary>
        /// Any main-window state change, such as minimizing, dismisses the share-content tool
        /// window.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (null != HideShareToolWindow)
            {
                HideShareToolWindow();
            }
        }

        public static PeopleVideoWindow Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The share tool window is hidden on every press, even on presses later dropped as too
        /// fast.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Hide share content tool window if shown
            if (null != HideShareToolWindow)
            {
                HideShareToolWindow();
            }

            // Dropped presses do not update the stored time, so spacing is measured from the last
            // accepted press; if the interval were 500 ms, presses at 0, 300 and 600 ms would be
            // accepted at 0 and 600.
            long tNow = DateTime.Now.Ticks;
            if (new TimeSpan(tNow - _timeTicksLastMouseLeftButtonDown).TotalMilliseconds < ToolWindowSwitchHelper.MOUSE_LEFT_BUTTON_DOWN_TIME_INTERVAL_IN_MILLISECONDS)
            {
                // bypass fast mouse button down event
                return;
            }
            _timeTicksLastMouseLeftButtonDown = tNow; // record current time ticks

            // At main-window size a click only requests a tool-window switch; otherwise it shows
            // the tool window and, outside whiteboard mode, hides this window.
            if (_viewModel.SizeAsMainWindow)
            {
                log.Debug("OnMouseLeftButtonDown, send event SwitchToolWindow");
                SwitchToolWindow();
            }
            else
            {
                ShowToolWindow();

                if (!CallController.Instance._isStartWhiteBoardMode)//白板模式下不需要自动收回
                {
                    // IsShowWindow is cleared before PeopleVideoWindowCollapse is raised, so
                    // handlers see the view model already hidden.
                    _viewModel.IsShowWindow = false;
                    PeopleVideoWindowCollapse();
                }       
                
            }
        }

        /// <summary>
        /// Applies the main window's title-bar drag offsets as deltas, so this window moves by the
        /// same amount as the main window.
        /// </summary>
        public void OnTitleBarWindowMove(Double x, Double y)
        {
            this.Left += x;
            this.Top += y;
            ShowToolWindow();
            if (null != HideShareToolWindow)
            {
                HideShareToolWindow();
            }
        }

        /// <summary>
        /// silent selects setShowWindowSilently(true) instead of setting IsShowWindow; either way
        /// the share tool window is hidden afterwards.
        /// </summary>
        public void OnPeopleVideoWindowExpand(Boolean silent)
        {
            if (silent)
            {
                _viewModel.setShowWindowSilently(true);
            }
            else
            {
                _viewModel.IsShowWindow = true;
            }

            // Hide share content tool window if shown
            if (null != HideShareToolWindow)
            {
                HideShareToolWindow();
            }
        }


        /// <summary>
        /// While a whiteboard window is active, all move handling is skipped, including the
        /// timestamp update. The first move after that therefore starts a fresh gesture if more
        /// than the move interval has passed.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            //如果白板或者白板工具栏是激活状态，不显示底部分享工具条
            Boolean whiteboardWindowActived = false;
            Boolean whiteboardToolbarWindowActived = false;
            // Dispatcher.Invoke runs these reads synchronously on the application's UI thread
            // before the checks below use them.
            Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      whiteboardWindowActived = ContentWhiteboard.Instance.IsActive;
                      whiteboardToolbarWindowActived = ContentWhiteboard.Instance.getControlToolBarView().IsActive;
                  }));

            if (!whiteboardWindowActived && !whiteboardToolbarWindowActived)
            {
                // A pause longer than the move interval starts a new gesture at the current point.
                // Within a gesture, the tool window is shown once the pointer passes the minimum
                // distance, and again on every later move.
                long tNow = DateTime.Now.Ticks;
                if (new TimeSpan(tNow - _timeTicksLastMove).TotalMilliseconds > ToolWindowSwitchHelper.MOUSE_MOVE_TIME_INTERVAL_IN_MILLISECONDS)
                {
                    //If the interval since the last move exceeds the threshold, re-calculate mouse move detection
                    _moveStartPoint = e.GetPosition(this);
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
                        //If mouse move length is larger than the minimum distance, report ShowToolWindow event
                        Point tNowPoint = e.GetPosition(this);
                        // The distance is the straight-line length of the offset from the gesture
                        // start; start (10,10) and current (13,14) give vector (3,4) of length 5.
                        if (Point.Subtract(tNowPoint, _moveStartPoint).Length > ToolWindowSwitchHelper.MOUSE_MOVE_MIN_DISTANCE)
                        {
                            ShowToolWindow();
                            _moveDetected = true;
                        }
                    }
                }
                // Updated on every handled move, so a gesture lasts as long as consecutive moves
                // stay within the interval of each other.
                _timeTicksLastMove = tNow;
            }
        }
    }
}
