/*
 * Drives the title bar that appears during calls. It follows CallController's call status changes.
 * While a call is streaming, it runs two System.Timers timers: one updates CallDuration, and the
 * other polls every five seconds to update CallQuality, show a poor-network prompt at most once
 * every three minutes, and reload the whiteboard browser while it stays disconnected. The
 * overridden show, hide, toggle and reorganize hooks position the title bar and set its owner
 * window. Window work is wrapped in Dispatcher.Invoke because the timer callbacks run off the UI
 * thread. _callStatus, _contentStreamStatus and AudioOnlyCall are inherited state that decide when
 * and over which window the bar shows.
 */
using System;
using System.Linq;
using System.Windows;
using EasyVideoWin.Model;
using EasyVideoWin.Helpers;
using System.Timers;
using EasyVideoWin.View;
using System.Reflection;
using log4net;
using System.Windows.Threading;

namespace EasyVideoWin.ViewModel
{
    class TitleBarWindowModel : ToolBarWindowModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created when streaming starts and set back to null when the call ends, so the next call
        /// gets a new timer and a new start time.
        /// </summary>
        private Timer _refreshCallDurationTimer = null;
        /// <summary>
        /// Holds the moment of connection as a TimeSpan of DateTime ticks; the elapsed time is
        /// measured from it.
        /// </summary>
        private TimeSpan _callConnectedTimeSpan;
        public RelayCommand MediaStatisticsCommand { get; private set; }

        private string _callDuration;
        public string CallDuration
        {
            get
            {
                return _callDuration;
            }
            set
            {
                _callDuration = value;
                OnPropertyChanged("CallDuration");
            }
        }
        
        private int _callQuality;
        public int CallQuality
        {
            get
            {
                return _callQuality;
            }
            set
            {
                // Notifies only on a real change, because the quality timer writes this value
                // every five seconds.
                if (_callQuality != value)
                {
                    _callQuality = value;
                    OnPropertyChanged("CallQuality");
                }
            }
        }

        private Timer _refreshCallQualityTimer = null;
        /// <summary>
        /// Time of the last poor-network prompt. StartRefreshCallQualityTimer back-dates it so the
        /// first prompt can appear soon after streaming begins.
        /// </summary>
        DateTime lastShowNetworkPoorTime = DateTime.Now;

        /// <summary>
        /// Counts quality-timer ticks while the whiteboard is not connected. It picks which ticks
        /// trigger a reload.
        /// </summary>
        int _retryCount2LoadWhiteBoard = 0;

        public TitleBarWindowModel()
        {
            MediaStatisticsCommand = new RelayCommand(MediaStatistics);
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            // The starting value. It is restored on Dialing and IncomingCall and replaced by the
            // polled packet-loss value once streaming starts.
            CallQuality = 5;
        }        

        protected override void HideWindow(bool fromTimer)
        {
            // A hide requested by a timer only happens while the title bar is in full-screen
            // status. Explicit hides (fromTimer false) always go ahead.
            if (!fromTimer || TitleBarWindow.Instance.FullScreenStatus) {
                // Callback on a secondary thread where non-Dispatcher objects may have Thread Affinity
                // http://stackoverflow.com/questions/10569623/wpf-object-derived-from-dispatcherobject-must-be-accessed-on-dispatchers-thread
                Application.Current.Dispatcher.Invoke(() => {
                    TitleBarWindow.Instance.Hide();
                    log.Debug("HideWindow finished");
                    DisableTimer();
                });
            }
        }

        protected override void  ShowWindow()
        {
            // Callback on a secondary thread where non-Dispatcher objects may have Thread Affinity
            // http://stackoverflow.com/questions/10569623/wpf-object-derived-from-dispatcherobject-must-be-accessed-on-dispatchers-thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The bar is shown only for a connected or streaming call while the main window is
                // full screen. Video calls then start the auto-hide timer, while audio-only calls
                // disable it so the bar stays up.
                if (((_callStatus == CallStatus.Connected || _callStatus == CallStatus.Streaming))
                    && (Application.Current.MainWindow as MainWindow).FullScreenStatus)
                {
                    DoShowWindow();
                    //在mainwindow是非全屏状态时候，不启动定时器，始终显示工具栏
                    if (!AudioOnlyCall)
                    {
                        SetupTimer();
                    }
                    else
                    {
                        DisableTimer();
                    }
                }
                else if (AudioOnlyCall
                    && !(Application.Current.MainWindow as MainWindow).FullScreenStatus)
                {
                    //只有音频呼叫的时候，肯定全屏了，如果mainwindow已经退出了全屏，工具栏立刻退出

                    HideWindow(false);
                }
            });
        }

        /// <summary>
        /// 名称不准， showwindow的动作真的在这里执行
        /// </summary>
        private void DoShowWindow()
        {
            //first figure out if we need to change the status of the window in full screen or not, 
            //[Debug]  we do not want to change it AS SOON AS we find mainowindow is minimized
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized
                && !(Application.Current.MainWindow as MainWindow).FullScreenStatus)
            {
                // Maximized but not full screen means the bar is not full screen. A minimized main
                // window matches no branch, so the previous status is kept.
                TitleBarWindow.Instance.FullScreenStatus = false;
            }
            else if(Application.Current.MainWindow.WindowState == WindowState.Maximized
                && (Application.Current.MainWindow as MainWindow).FullScreenStatus)
            {
                TitleBarWindow.Instance.FullScreenStatus = true;
            }
            else if (Application.Current.MainWindow.WindowState == WindowState.Normal)
            {
                TitleBarWindow.Instance.FullScreenStatus = false;
            }
            // set the owner to maiwindow only when content stream is present
            if (AudioOnlyCall
                || (_contentStreamStatus == ContentStreamStatus.ReceivingStarted
                && !Utils.GetOpenNewWinInContentStream()))
            {
                // The bar is owned by the main window for audio-only calls, or when received
                // content is shown without opening a new window; otherwise it follows the people
                // video window.
                TitleBarWindow.Instance.Owner = Application.Current.MainWindow;
            }
            else
            {
                TitleBarWindow.Instance.Owner = PeopleVideoWindow.Instance;
            }
            //then lets show the window accordingly
            Rect mainWindowRect = Utils.getMainWindowRect();
            //TitleBarWindow height is depending on MainWindow Size
            double mainWinRatio = mainWindowRect.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;
            // The bar covers the top of the main window at full width. Its height scales with the
            // main window. For example, a main window twice MAIN_WINDOW_DESIGN_WIDTH wide gives
            // twice TITLE_BAR_DESIGN_HEIGHT.
            TitleBarWindow.Instance.Top = mainWindowRect.Top;
            TitleBarWindow.Instance.Left = mainWindowRect.Left;
            TitleBarWindow.Instance.Width = mainWindowRect.Width;
            TitleBarWindow.Instance.Height = Utils.TITLE_BAR_DESIGN_HEIGHT * mainWinRatio;
            // Set to Normal before Show so that the explicit position and size take effect.
            TitleBarWindow.Instance.WindowState = WindowState.Normal;
            TitleBarWindow.Instance.Show();
            log.Debug("DoShowWindow finished");
            log.DebugFormat("---{0}, {1}, {2}, {3}", TitleBarWindow.Instance.Left, TitleBarWindow.Instance.Top, TitleBarWindow.Instance.Width, TitleBarWindow.Instance.Height);
        }

        /// <summary>
        /// when there is a status chagne, we need to move the position of the window
        /// no need to change the shown/hidden status
        /// </summary>
        protected override void ReOrganizeWindow()
        {
            // When content opens in its own window, the owner is left as it is.
            if (!Utils.GetOpenNewWinInContentStream())
            {
                // Callback on a secondary thread where non-Dispatcher objects may have Thread Affinity
                // http://stackoverflow.com/questions/10569623/wpf-object-derived-from-dispatcherobject-must-be-accessed-on-dispatchers-thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TitleBarWindow.Instance.Owner = Application.Current.MainWindow;
                });
            }
        }

        private void MediaStatistics(object parameter)
        {
            //show media statistics window
            MediaStatisticsView.Instance.Shows();
        }

        private void StartRefreshCallDurationTimer ()
        {
            if (_refreshCallDurationTimer == null)
            {
                _refreshCallDurationTimer = new Timer();
                _refreshCallDurationTimer.Elapsed += OnTimerRefreshCallDuration;
                // The start time is captured only when the timer is created. A repeated Streaming
                // event during the same call re-enables the timer but keeps the original start
                // time.
                _callConnectedTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                _refreshCallDurationTimer.AutoReset = true;
            }
            // No Interval is set, so the System.Timers.Timer default of 100 ms applies and the
            // duration text refreshes several times a second.
            _refreshCallDurationTimer.Enabled = true;
        }

        private void StopRefreshCallDurationTimer ()
        {
            if (_refreshCallDurationTimer != null)
            {
                _refreshCallDurationTimer.AutoReset = true;
                _refreshCallDurationTimer.Enabled = false;
                _callConnectedTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                // Dropping the reference makes the next StartRefreshCallDurationTimer build a new
                // timer and take a fresh start time.
                _refreshCallDurationTimer = null;
            }
        }

        private void OnTimerRefreshCallDuration (Object source, ElapsedEventArgs e)
        {
            TimeSpan now = new TimeSpan(DateTime.Now.Ticks);
            // Duration() makes the span non-negative, even if the clock moved backwards.
            TimeSpan CallDurationTimeSpan = now.Subtract(_callConnectedTimeSpan).Duration();

            // Strips the fractional seconds from the TimeSpan text. For example,
            // "00:01:05.1234567" becomes "00:01:05".
            CallDuration = System.Text.RegularExpressions.Regex.Replace(CallDurationTimeSpan.ToString(), "\\.\\d+$", string.Empty);
        }

        private void StartRefreshCallQualityTimer()
        {
            if (_refreshCallQualityTimer == null)
            {
                _refreshCallQualityTimer = new Timer();
                _refreshCallQualityTimer.Elapsed += OnTimerRefreshCallQuality;
            }
            // The interval is set on every start, because a stopped timer is kept and reused by
            // the next call.
            _refreshCallQualityTimer.Interval = 5 * 1000;
            _refreshCallQualityTimer.AutoReset = true;
            _refreshCallQualityTimer.Enabled = true;

            // Back-dates the last prompt by 172 s so that the 180 s check below first passes about
            // 8 s in. The first tick at 5 s gives 177 s, and the second at 10 s gives 182 s.
            lastShowNetworkPoorTime = DateTime.Now.AddSeconds(-(3*60-8));
            // Restarts the whiteboard reload cycle for each streaming call.
            _retryCount2LoadWhiteBoard = 0;
        }

        private void OnTimerRefreshCallQuality(Object source, ElapsedEventArgs e)
        {
            // Runs on a timer thread, so this property change is raised off the UI thread.
            CallQuality = CallController.Instance.GetMax_PacketLossRate();

            #region show netowrk poor
            // Limits the poor-network prompt to once every 180 seconds. It needs packet loss at or
            // above the CallController threshold and whiteboard mode to be off.
            if ((DateTime.Now - lastShowNetworkPoorTime).TotalSeconds > (3*60))
            {
                if (CallController.Instance.greatOrEqual_15_PacketLossRate() && !CallController.Instance._isStartWhiteBoardMode)
                {
                    // The time is updated before the prompt is shown, so the next three minutes
                    // stay quiet even when the window is minimized and no prompt appears.
                    lastShowNetworkPoorTime = DateTime.Now;
                    // Callback on a secondary thread where non-Dispatcher objects may have Thread Affinity
                    // http://stackoverflow.com/questions/10569623/wpf-object-derived-from-dispatcherobject-must-be-accessed-on-dispatchers-thread
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Application.Current.MainWindow.WindowState != WindowState.Minimized)
                        {
                            if (LanguageUtil.Instance.CurrentLanguage == LanguageType.EN_US)
                            {
                                // The English text gets a wider prompt (850 wide) than other
                                // languages (500). Both are 70 high and stay up for 10 seconds.
                                PromptWindow promptWnd = new PromptWindow(850, 70);
                                promptWnd.ShowPromptByTime(LanguageUtil.Instance.GetValueByKey("CURRENT_NETWORK_POOR"), 10 * 1000);
                            }
                            else
                            {
                                PromptWindow promptWnd = new PromptWindow(500, 70);
                                promptWnd.ShowPromptByTime(LanguageUtil.Instance.GetValueByKey("CURRENT_NETWORK_POOR"), 10 * 1000);
                            }
                        }
                    });
                }
            }
            #endregion

            #region 白板重连
            if (CallController.Instance._isConnected2WhiteBoard == false)
            {
                // While disconnected, a reload is tried on counter values 1, 5, 9 and so on, so
                // roughly every 20 seconds. The counter is not reset when the whiteboard connects,
                // so the pattern carries on after a later disconnect.
                if (_retryCount2LoadWhiteBoard % 4 == 1)
                {
                    // A reload needs ACS information and a streaming call. A tick that fails this
                    // check still advances the counter.
                    if (CallController.Instance.acsInfo != null && CallController.Instance.CurrentCallStatus == CallStatus.Streaming)
                    {
                        log.InfoFormat("try to relaod white board! {0} times", _retryCount2LoadWhiteBoard);
                        ContentWhiteboard.Instance.browser.GetBrowser().Reload(ignoreCache: true);
                    }
                }
                _retryCount2LoadWhiteBoard++;
            }
            #endregion
        }

        private void StopRefreshCallQualityTimer()
        {
            if (_refreshCallQualityTimer != null)
            {
                // The timer is only disabled and kept, unlike the duration timer.
                // StartRefreshCallQualityTimer re-enables it and resets its settings.
                _refreshCallQualityTimer.Enabled = false;
            }
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            // Stored for ShowWindow, which shows the bar only during Connected or Streaming.
            _callStatus = status;
            switch (status)
            {
                case CallStatus.Dialing:
                case CallStatus.IncomingCall:
                    // Resets the displayed quality and duration as a new call begins, before the
                    // streaming timers start.
                    CallQuality = 5;
                    CallDuration = "00:00:00";
                    break;
                case CallStatus.Streaming:
                    StartRefreshCallDurationTimer();
                    StartRefreshCallQualityTimer();
                    break;
                case CallStatus.Ended:
                    StopRefreshCallDurationTimer();
                    StopRefreshCallQualityTimer();
                    break;
                case CallStatus.Disconnecting:
                    break;
                default:
                    // to avoid warning
                    break;
            }
        }

        protected override void SwitchShowState()
        {
            // An audio-only call ignores the toggle and leaves the bar as it is.
            if (AudioOnlyCall)
            {
                //音频呼叫，工具栏窗体强制隐藏
            }
            else if (TitleBarWindow.Instance.Visibility == Visibility.Visible
                && TitleBarWindow.Instance.FullScreenStatus)
            {
                // A visible bar in full-screen status is hidden; any other state shows it again
                // through ShowWindow's checks.
                log.Debug("SwitchShowState, actually to HideWindow");
                HideWindow(false);
            }
            else
            {
                log.Debug("SwitchShowState, actually to ShowWindow");
                ShowWindow();
            }
        }

        protected override void OnShowToolWindowRequest()
        {
            if (TitleBarWindow.Instance.Visibility == Visibility.Visible
                && TitleBarWindow.Instance.FullScreenStatus)
            {
                // The bar is already showing in full screen, so only the auto-hide countdown is
                // restarted instead of showing it again.
                ResetTimer();
            }
            else
            {
                ShowWindow();
            }
        }
    }
}
