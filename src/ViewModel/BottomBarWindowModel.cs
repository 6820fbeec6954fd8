/*
 * Runs the bottom toolbar of a call as the view model behind BottomBarWindow. It keeps the icon
 * visibility flags, places the bar under the main window and handles the toolbar commands. Call
 * status events drive the browser whiteboard: it is loaded while a call is dialing or ringing,
 * toolbar state is refreshed once streaming starts, and sharing is torn down when the call ends.
 * Sharing goes through a picker window into either screen sharing or the whiteboard. Both start
 * the SDK content stream, and the matching window handle is handed to the SDK when SendingStarted
 * arrives. SDK calls are queued on the call controller work dispatcher and window work on the WPF
 * dispatcher, while showBoard may block on whiteBoardLock until OnCallStatusChanged pulses it.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using CefSharp;
using CefSharp.WinForms;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using EasyVideoWin.View;
using System.Threading;
using Screen = System.Windows.Forms.Screen;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// Implements IHandleDpiChange so a DPI change can re-place the bar through OnDpiChanged.
    /// </summary>
    class BottomBarWindowModel : OperationBarWindowModelBase, IHandleDpiChange
    {
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Left margin of the local preview panel when both the local preview and the people video
        /// icons are shown.
        /// </summary>
        private static readonly int LOCAL_PREVIEW_PANEL_MARGIN_SMALL = 5;
        /// <summary>
        /// Left margin used in every other case, including when neither icon is shown.
        /// </summary>
        private static readonly int LOCAL_PREVIEW_PANEL_MARGIN_BIG = 14;

        public RelayCommand SuspendVideoCommand { get; private set; }
        public RelayCommand ResumeVideoCommand { get; private set; }
        public RelayCommand CameraOverturnCommand { get; private set; }
        public RelayCommand SendShareCommand { get; set; }
        public RelayCommand RequestSpeakCommand { get; set; }
        public RelayCommand ShowChildWindowCommand { get; set; }

        /// <summary>
        /// Room name put into the pseudo-auth whiteboard URL. It is the dialed address, or the own
        /// SIP user name on a P2P dial-in.
        /// </summary>
        public string boardRoom = "";
        /// <summary>
        /// Static, so it is shared by all instances. LoadWhiteBoradWindow rebuilds it for each
        /// call, and it stays empty until a server address is found.
        /// </summary>
        public static string WHITEBOARD_URL = "";
        /// <summary>
        /// Host and port of the whiteboard server. It comes from the ACS edge addresses or from
        /// configuration.
        /// </summary>
        public static string WHITEBOARD_SERVER_ADDR = "";
        /// <summary>
        /// Monitor object: showBoard waits on it while a call is still ringing, and
        /// OnCallStatusChanged pulses it on Streaming and on Ended.
        /// </summary>
        public object whiteBoardLock = new object();
        /// <summary>
        /// The shared ContentWhiteboard instance, taken in the constructor and used by every
        /// whiteboard method here.
        /// </summary>
        private ContentWhiteboard contentWhiteboard = null;
        /// <summary>
        /// Picker window for the share mode. It is created by ShareMode and set back to null by
        /// HideSelectShareContentModeWindow.
        /// </summary>
        private SelectShareContentModeWindow selectShareContentModeWindow = null;
        /// <summary>
        /// True while the share picker is open. ShareMode reads it to toggle the picker, and
        /// HideSelectShareContentModeWindow clears it.
        /// </summary>
        private bool isShowSelectedContentMode = false;

        /// <summary>
        /// Cleared after the first request-speak hint is shown, so the hint appears only once for
        /// each model instance.
        /// </summary>
        private bool _isFirstShowRequestSpeakIcon = true;

        /// <summary>
        /// Format with the server address in {0} and the ACS JSON web token in {1}.
        /// </summary>
        private string acsUrl = "https://{0}/acs/index.html?jwt={1}";
        /// <summary>
        /// Format with the server address in {0}, the whiteboard name in {1} and the room in {2}.
        /// Used when no token is available.
        /// </summary>
        private string acsTestUrl = "http://{0}/acs/pseudoAuth?uname={1}&room={2}&role=chair+person";

        /// <summary>
        /// The setter does not compare against the old value, so every assignment raises both
        /// dependent notifications and resets the preview panel margin.
        /// </summary>
        public bool ShowLocalPreviewIcon
        {
            get
            {
                return _showLocalPreviewIcon;
            }
            set
            {
                _showLocalPreviewIcon = value;
                OnPropertyChanged("LocalPreviewIconVisibility");
                OnPropertyChanged("DelimiterLineVisibility");
                RefreshWindowWidth();
            }
        }

        /// <summary>
        /// Same pattern as ShowLocalPreviewIcon: notifies its own visibility and the delimiter,
        /// then recomputes the margin.
        /// </summary>
        public bool ShowPeopleVideoIcon
        {
            get
            {
                return _showPeopleVideoIcon;
            }
            set
            {
                _showPeopleVideoIcon = value;
                OnPropertyChanged("PeopleVideoIconVisibility");
                OnPropertyChanged("DelimiterLineVisibility");
                RefreshWindowWidth();
            }
        }

        public Visibility LocalPreviewIconVisibility
        {
            get
            {
                if (_showLocalPreviewIcon)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility PeopleVideoIconVisibility
        {
            get
            {
                if (_showPeopleVideoIcon)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The delimiter line is shown when at least one of the two expand icons is shown.
        /// </summary>
        public Visibility DelimiterLineVisibility
        {
            get
            {
                if (ShowLocalPreviewIcon || ShowPeopleVideoIcon)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The setter also notifies SendShareIconVisibility, because the share button is hidden
        /// whenever the request-speak icon is shown.
        /// </summary>
        public bool BigConfModeShowRequestSpeakIcon
        {
            get { return _bigConfModeShowRequestSpeakIcon; }
            set
            {
                _bigConfModeShowRequestSpeakIcon = value;
                OnPropertyChanged("BigConfModeShowRequestSpeakIconVisibility");
                OnPropertyChanged("SendShareIconVisibility");
            }
        }

        /// <summary>
        /// The getter has a side effect. The first time it is read while the flag is true, it shows
        /// a one-time hint placed relative to the bottom bar. With a ratio of 1.5, the hint sits
        /// 1380 to the right of the bar's left edge and 75 above its top.
        /// </summary>
        public Visibility BigConfModeShowRequestSpeakIconVisibility
        {
            get
            {
                if (BigConfModeShowRequestSpeakIcon)
                {
                    if (_isFirstShowRequestSpeakIcon)
                    {
                        double ratio = Utils.GetMainWindowSizeRatio();

                        PromptWindowEx promptWindow = new PromptWindowEx();
                        promptWindow.Owner = BottomBarWindow.Instance;
                        promptWindow.ShowOncePrompt(LanguageUtil.Instance.GetValueByKey("REQUEST_SPEAK"));
                        promptWindow.Left = BottomBarWindow.Instance.Left + 920 * ratio;
                        promptWindow.Top = BottomBarWindow.Instance.Top - 50 * ratio;

                        _isFirstShowRequestSpeakIcon = false;
                    }
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        private bool _showLocalPreviewIcon = false;
        private bool _showPeopleVideoIcon = false;
        private bool _bigConfModeShowRequestSpeakIcon = false;

        /// <summary>
        /// Setting this only raises ShowWindowVisibility; the stored flag itself is not read by
        /// that property.
        /// </summary>
        public bool ShowChildWindowIcon
        {
            get { return _showChildWindowIcon; }
            set
            {
                _showChildWindowIcon = value;
                OnPropertyChanged("ShowWindowVisibility");
            }
        }

        /// <summary>
        /// Visible when exactly one of whiteboard mode and the content stream window flag is set.
        /// When both or neither are set, it is collapsed. The flags live in CallController, so
        /// bindings see a change only when ShowChildWindowIcon is assigned.
        /// </summary>
        public Visibility ShowWindowVisibility
        {
            get
            {
                if (CallController.Instance._isStartWhiteBoardMode && !CallController.Instance._isOpenContentStreamWIndow
                    || !CallController.Instance._isStartWhiteBoardMode && CallController.Instance._isOpenContentStreamWIndow)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private bool _showChildWindowIcon = false;

        /// <summary>
        /// Inverse of the request-speak icon: a muted listener in a big conference cannot open the
        /// share picker.
        /// </summary>
        public Visibility SendShareIconVisibility
        {
            get
            {
                if (BigConfModeShowRequestSpeakIcon)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Falls back to the bundled default image when login has no image URL.
        /// OnLoginManagerPropertyChanged re-raises this when ImageURL changes.
        /// </summary>
        public string LocalIconURL
        {
            get
            {
                if (LoginManager.Instance.ImageURL == null)
                {
                    return DEFAULT_LOCAL_ICON_URL;
                }
                return LoginManager.Instance.ImageURL;
            }
        }

        private const string DEFAULT_PEOPLE_ICON_URL = "pack://application:,,,/Resources/Icons/icon_group.png";
        private string _peopleIconURL = DEFAULT_PEOPLE_ICON_URL;
        public string PeopleIconURL
        {
            get { return _peopleIconURL; }
            set
            {
                _peopleIconURL = value;
                OnPropertyChanged("PeopleIconURL");
            }
        }

        /// <summary>
        /// Worker for the current callee icon lookup. It is replaced on every Streaming status, and
        /// the previous worker is asked to cancel first.
        /// </summary>
        private BackgroundWorker _getCalleeIconURLWorker;
        private const string DEFAULT_LOCAL_ICON_URL = "pack://application:,,,/Resources/Icons/user_default.png";


        /// <summary>
        /// Screen picked for screen sharing. setSendContentWindowHandle gives it to the
        /// ContentControlView and compares it with the main window's screen.
        /// </summary>
        private Screen _selectedScreen = null;

        /// <summary>
        /// Wires the commands, subscribes to call, login and content stream events, and hooks the
        /// shared whiteboard browser and the people video window.
        /// </summary>
        public BottomBarWindowModel()
        {
            contentWhiteboard = ContentWhiteboard.Instance;
            
            SuspendVideoCommand = new RelayCommand(SuspendVideo);
            ResumeVideoCommand = new RelayCommand(ResumeVideo);
            CameraOverturnCommand = new RelayCommand(CameraOverturn);
            SendShareCommand = new RelayCommand(ShareMode);
            RequestSpeakCommand = new RelayCommand(RequestSpeak);
            ShowChildWindowCommand = new RelayCommand(ShowChildWindow);

            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            LoginManager.Instance.PropertyChanged += OnLoginManagerPropertyChanged;
            CallController.Instance.ContentStreamStatusChanged += OnContentStreamStatusChanged;

            // The callback object holds this model, so page script reaches the model through the
            // registered name callbackObj.
            CallbackObjectForJs callbackObject = new CallbackObjectForJs();
            callbackObject.mainModel = this;

            contentWhiteboard.browser.RegisterAsyncJsObject("callbackObj", callbackObject);
            
            // When the whiteboard page reports an exit, the board is reloaded so the next share
            // starts from a fresh page.
            contentWhiteboard.ListeneWhiteBoardExit += ReLoadWhiteBoard;

            // A request from the people video window to hide its share tools also closes the share
            // picker.
            PeopleVideoWindow.Instance.HideShareToolWindow += OnShowShareToolWindowRequest;
        }

        /// <summary>
        /// ShowWindow recomputes the bar's size and position from the main window rectangle, so it
        /// picks up the new DPI.
        /// </summary>
        public void OnDpiChanged()
        {
            ShowWindow();
        }

        private void OnLoginManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ImageURL"))
            {
                OnPropertyChanged("LocalIconURL");
            }
        }


        /// <summary>
        /// Resets the bar style, suspends video through the controller, and then records the state
        /// in the base-class flag that drives the button.
        /// </summary>
        private void SuspendVideo(object parameter)
        {
            ResetBottomBarStyle();
            CallController.Instance.SuspendLocalVideo();
            IsLocalVideoSuspended = true;
        }

        private void ResumeVideo(object parameter)
        {
            ResetBottomBarStyle();
            CallController.Instance.ResumeLocalVideo();
            IsLocalVideoSuspended = false;
        }

        /// <summary>
        /// Switches to the next camera in the configured list, wrapping around at the end.
        /// </summary>
        private void CameraOverturn(object parameter)
        {
            string[] allCameras = ConfigManager.Instance.GetCameras().ToArray();

            // With no cameras there is nothing to switch to, and the current camera is left as it
            // is.
            if (allCameras.Length == 0)
            {
                return;
            }

            string currentCamera = ConfigManager.Instance.GetCurrentCamera();
            int currentCameraIndex;

            // Linear search. If no entry matches, the loop ends with the index equal to the array
            // length.
            for (currentCameraIndex = 0; currentCameraIndex < allCameras.Length; currentCameraIndex++)
            {
                if (currentCamera.Equals(allCameras[currentCameraIndex]))
                {
                    break;
                }
            }

            // Wraps at the end: with 3 cameras and the current one at index 2, (2 + 1) % 3 = 0.
            int nextCameraIndex = (currentCameraIndex + 1) % allCameras.Length;

            // Handles the not-found case. With 3 cameras the index is 3 and (3 + 1) % 3 = 1, so
            // the code overrides it to 0 to restart at the first camera. With a single matching
            // camera, (0 + 1) % 1 = 0 reselects that same camera.
            if (currentCameraIndex == allCameras.Length)
            {
                nextCameraIndex = 0;
            }

            ConfigManager.Instance.SetCamera(allCameras[nextCameraIndex]);
        }


        /// <summary>
        /// Shows the sending hint and then sends the SDK request. English uses the sized
        /// PromptWindow constructor, and other languages use the default size.
        /// </summary>
        private void RequestSpeak(object parameter)
        {
            log.DebugFormat("request speak in big conf mode");
            if (LanguageUtil.Instance.CurrentLanguage == EasyVideoWin.Helpers.LanguageType.EN_US)
            {
                new PromptWindow(360, 70).ShowPrompt(LanguageUtil.Instance.GetValueByKey("SENDING_REQUEST_SPEAK"), 0);
            }
            else
            {
                new PromptWindow().ShowPrompt(LanguageUtil.Instance.GetValueByKey("SENDING_REQUEST_SPEAK"), 0);
            }
            SdkWrapper.SdkWrapper.Instance.requestSpeak();
        }

        /// <summary>
        /// Brings forward whichever content window matches the CallController flags. The
        /// whiteboard, with its control toolbar, takes precedence over the received content window.
        /// A minimized window is restored to Normal.
        /// </summary>
        private void ShowChildWindow(object parameter)
        {
            if (CallController.Instance._isStartWhiteBoardMode)
            {
                contentWhiteboard.Show();
                contentWhiteboard.Activate();
                contentWhiteboard.Focus();
                contentWhiteboard.getControlToolBarView().Show();
                if (contentWhiteboard.WindowState == WindowState.Minimized)
                {
                    contentWhiteboard.WindowState = WindowState.Normal;
                }
            }
            else if (!CallController.Instance._isStartWhiteBoardMode && CallController.Instance._isOpenContentStreamWIndow)
            {
                VideoContentWindow.Instance.Show();
                VideoContentWindow.Instance.Activate();
                VideoContentWindow.Instance.Focus();
                if (VideoContentWindow.Instance.WindowState == WindowState.Minimized)
                {
                    VideoContentWindow.Instance.WindowState = WindowState.Normal;
                }
            }
        }

        public ContentControlView ContentView { get; set; }

        /// <summary>
        /// Toggles the share picker: a second click while it is open closes it.
        /// </summary>
        private void ShareMode(object parameter)
        {
            ResetBottomBarStyle();

            if (isShowSelectedContentMode)
            {
                log.Debug("close SelectShareContentMode Window");
                HideSelectShareContentModeWindow();
                return;
            }
            else
            {
                log.Debug("init and show SelectShareContentMode Window");

                // Marks the share button as pressed with the clicked arrow image and the selected
                // background.
                BottomBarWindow.Instance.sendShareBtn.ArrowImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/BottomBar/arrow_click.png"));
                BottomBarWindow.Instance.sendShareBtn.Background = Utils.SelectedBackGround;

                if (null == selectShareContentModeWindow)
                {
                    selectShareContentModeWindow = new SelectShareContentModeWindow();
                }
                selectShareContentModeWindow.Owner = BottomBarWindow.Instance;

                // Scales from the window's current size. HideSelectShareContentModeWindow discards
                // the window, so this normally starts from a new window's design size.
                double ratio = Utils.GetMainWindowSizeRatio();
                selectShareContentModeWindow.Width *= ratio;
                selectShareContentModeWindow.Height *= ratio;

                // Places the picker 155*ratio above the bar's bottom edge and 272*ratio right of
                // its left edge. For example, a ratio of 1 gives 155 and 272.
                selectShareContentModeWindow.Top = BottomBarWindow.Instance.Top + BottomBarWindow.Instance.ActualHeight - 155 * ratio;
                selectShareContentModeWindow.Left = BottomBarWindow.Instance.Left + 272 * ratio;
                selectShareContentModeWindow.Show();
                // Subscribed after Show. HideSelectShareContentModeWindow unsubscribes before it
                // closes the window, so a reopened picker does not keep a stale handler.
                selectShareContentModeWindow.ListenerSelectedShareContent += SelectedShareContentMode;
                isShowSelectedContentMode = true;
            }
        }

        /// <summary>
        /// The picker is closed whatever the choice. Choosing the whiteboard does nothing when the
        /// board is already visible.
        /// </summary>
        private void SelectedShareContentMode(ShareContentMode mode)
        {
            if (ShareContentMode.ScreenShare == mode)
            {
                Init_ScreenShare();
            }

            if (ShareContentMode.Whiteboard == mode)
            {
                if (false == contentWhiteboard.IsVisible)
                {
                    Init_Whiteboard();
                }
            }
            HideSelectShareContentModeWindow();
        }

        /// <summary>
        /// Starts this side as whiteboard presenter. Any own screen share is stopped first, and any
        /// received content is marked Idle, because the board then takes the content channel.
        /// </summary>
        private void Init_Whiteboard()
        {
            if (CallController.Instance.CurrentContentStreamStatus == ContentStreamStatus.SendingStarted)
            {
                WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                {
                    SdkWrapper.SdkWrapper.Instance.stopSendContent();
                });
                CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
            }
            else if (CallController.Instance.CurrentContentStreamStatus == ContentStreamStatus.ReceivingStarted)
            {
                CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
            }

            // Records the local display name as the whiteboard presenter.
            CallController.Instance.WhiteBoardPresenter = LoginManager.Instance.DisplayName;
            // This UI action is queued before startSendContent is queued below. The SendingStarted
            // handler's UI action is queued later, so it already sees whiteboard mode and the
            // initiator set.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                log.Info("startBoard ContentWhiteboard, set Initiator, show toolbar");
                new PromptWindow().ShowPrompt(LanguageUtil.Instance.GetValueByKey("INIT_SCREEN"), 5000);
                contentWhiteboard.Width = Utils.MAIN_WINDOW_DESIGN_WIDTH;
                contentWhiteboard.Height = Utils.WINDOW_DESIGN_HEIGHT;
                contentWhiteboard.Initiator = true;
                CallController.Instance._isStartWhiteBoardMode = true;
            });

            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.startSendContent();
            });

            // Fires after 5000 ms. If the content stream has not reached SendingStarted by then,
            // whiteboard mode and the initiator flag are rolled back on the UI thread.
            System.Timers.Timer sendingCheckTimer = new System.Timers.Timer();
            sendingCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler((object source, ElapsedEventArgs e) =>
            {
                if (CallController.Instance.CurrentContentStreamStatus != ContentStreamStatus.SendingStarted)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CallController.Instance._isStartWhiteBoardMode = false;
                        contentWhiteboard.Initiator = false;
                    });
                }
            });
            sendingCheckTimer.Interval = 5000;
            sendingCheckTimer.Enabled = true;
            sendingCheckTimer.AutoReset = false;
        }

        /// <summary>
        /// Shows the board as a viewer when the remote side starts a whiteboard. Calls that are
        /// idle, ended or disconnecting are ignored.
        /// </summary>
        public void showBoard()
        {
            _callStatus = CallController.Instance.CurrentCallStatus;
            if (_callStatus == CallStatus.Idle || _callStatus == CallStatus.Ended || _callStatus == CallStatus.Disconnecting)
            {
                log.InfoFormat("get invalid white board show board request, call status:{0}", _callStatus);
                return;
            }

            // While the call is still ringing, the board is deferred until the call streams or
            // ends.
            if (_callStatus == CallStatus.IncomingCall || _callStatus == CallStatus.Ringing)
            {
                lock (whiteBoardLock)
                {
                    // Blocks the calling thread until OnCallStatusChanged pulses whiteBoardLock on
                    // Streaming or Ended, so this must not run on the thread that raises call
                    // status changes. Pulse wakes one waiter only, and a pulse sent before this
                    // Wait begins is not kept, so the status is read again under the lock and a
                    // call that has already reached Streaming or Ended is not waited for.
                    _callStatus = CallController.Instance.CurrentCallStatus;
                    if (_callStatus != CallStatus.Streaming && _callStatus != CallStatus.Ended)
                    {
                        System.Threading.Monitor.Wait(whiteBoardLock);
                    }
                }

                // After the wait, only a streaming call goes on; an ended call returns here.
                if (_callStatus != CallStatus.Streaming)
                {
                    log.ErrorFormat("Call is released although ever received white board ");
                    return;
                }
            }

            // The page calls off the UI thread, so the window is read on the UI thread.
            if (Application.Current.Dispatcher.Invoke(() => isWhiteBoardShowed()) == false)
            {

                // The previous status is kept so that prepareReceiving can be put back after the
                // forced Idle below.
                ContentStreamStatus lastStatus = CallController.Instance.CurrentContentStreamStatus;
                // If this side was sending content, that send is stopped so the remote whiteboard
                // replaces it.
                if (lastStatus == ContentStreamStatus.SendingStarted)
                {
                    WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                    {
                        SdkWrapper.SdkWrapper.Instance.stopSendContent();
                    });
                }
                CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;

                // Window work is queued on the UI thread. The status handling after this block
                // runs on the calling thread without waiting for it.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    log.Info("show ContentWhiteboard, set participant, show toolbar");
                    contentWhiteboard.Width = Utils.MAIN_WINDOW_DESIGN_WIDTH;
                    contentWhiteboard.Height = Utils.WINDOW_DESIGN_HEIGHT;
                    contentWhiteboard.Show();
                    contentWhiteboard.Activate();
                    contentWhiteboard.Focus();
                    contentWhiteboard.WindowState = WindowState.Normal;

                    // The screen chosen for the board is also where the toolbar is shown.
                    Screen whiteboardScreen = DisplayUtil.setWndOnSuitableScreen(contentWhiteboard);

                    // Marks this side as viewer, so hideBoard will not stop a content send it does
                    // not own.
                    contentWhiteboard.Initiator = false;
                    CallController.Instance._isStartWhiteBoardMode = true;
                    contentWhiteboard.ShowOrHideToolbar(true, whiteboardScreen);

                    // Passes the board window's DPI flag to the page script.
                    string isHighDpiScript = "window.isHighDpiDevice('" + contentWhiteboard.isHighDpiDevice + "')";
                    ((ChromiumWebBrowser)contentWhiteboard.browser).GetBrowser().MainFrame.ExecuteJavaScriptAsync(isHighDpiScript, "about:blank", 1);

                    // Mirrors the main window: maximized and not full screen gives the maximized
                    // board, maximized and full screen gives the full-screen board, and anything
                    // else leaves it Normal.
                    if (((MainWindow)Application.Current.MainWindow).WindowState == WindowState.Maximized
                        && !((MainWindow)Application.Current.MainWindow).FullScreenStatus)
                    {
                        contentWhiteboard.ChangeWindowStatusToMax();
                    }
                    else if (((MainWindow)Application.Current.MainWindow).WindowState == WindowState.Maximized
                        && ((MainWindow)Application.Current.MainWindow).FullScreenStatus)
                    {
                        contentWhiteboard.ChangeWindowStatusToFull();
                    }

                    contentWhiteboard.Activate();
                    contentWhiteboard.Focus();

                    ShowChildWindowIcon = true;
                });

                // A pending receive is restored after the Idle set above, so it is not lost.
                if (lastStatus == ContentStreamStatus.prepareReceiving)
                {
                    CallController.Instance.CurrentContentStreamStatus = lastStatus;
                }
            }
        }


        /// <summary>
        /// Closes the board. The window work runs on the UI thread, and the stream cleanup runs on
        /// a pool thread.
        /// </summary>
        public void hideBoard()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CallController.Instance._isStartWhiteBoardMode = false;

                log.Info("hide ContentWhiteboard, auto capture window to image, reload browser, hide toolbar");
                log.InfoFormat("the white board window size is {0}x{1}",
                   contentWhiteboard.Width, contentWhiteboard.Height);

                // The board is saved as an image before it is collapsed and reloaded.
                contentWhiteboard.AutoSaveWindowToImage();
                contentWhiteboard.Visibility = Visibility.Collapsed;

                ReLoadWhiteBoard("");

                ShowChildWindowIcon = false;
            });

            // An initiator stops its own send and goes Idle. A viewer whose content is still being
            // received while the board has not started re-enters ReceivingStarted by way of Idle.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                if (contentWhiteboard.Initiator)
                {
                    WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                    {
                        SdkWrapper.SdkWrapper.Instance.stopSendContent();
                    });

                    contentWhiteboard.Initiator = false;
                    CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
                }
                else
                {
                    bool whiteBoardStarted = contentWhiteboard.IsWhiteBoardStarted();
                    bool? isContentReceiving = CallController.Instance.IsContentReceiving;
                    // IsContentReceiving is nullable, and only an explicit true counts here.
                    if (isContentReceiving == true && !whiteBoardStarted)
                    {
                        CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
                        CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.ReceivingStarted;
                    }
                }
            });
        }

        /// <summary>
        /// Hides the child window icon and the toolbar, then reloads the page with the cache
        /// ignored, so the board starts empty.
        /// </summary>
        private void ReLoadWhiteBoard(string str)
        {
            ShowChildWindowIcon = false;
            contentWhiteboard.ShowOrHideToolbar(false, null);

            log.InfoFormat("reload whiteboard: {0}", 
                string.Format(WHITEBOARD_URL, CallController.Instance.DialingAddr));
            ((ChromiumWebBrowser)contentWhiteboard.browser).Reload(true);
        }

        /// <summary>
        /// Returns when a screen share is already being sent. If the current send is the
        /// whiteboard, it goes on so that screen sharing can replace it.
        /// </summary>
        private void Init_ScreenShare()
        {
            if (ContentStreamStatus.SendingStarted == CallController.Instance.CurrentContentStreamStatus
                && !CallController.Instance._isStartWhiteBoardMode)
            {
                return;
            }

            SelectScreen();
        }

        private void SelectScreen()
        {
            // With a single screen, no picker is shown and that screen is shared directly.
            int screenCount = Screen.AllScreens.Length;
            if (screenCount == 1)
            {
                // The whiteboard is closed before the send starts, whether this side presented it
                // or was viewing it.
                CloseWhiteboard();

                new PromptWindow().ShowPrompt(LanguageUtil.Instance.GetValueByKey("INIT_SCREEN"), 0);
                SetScreenSelected(System.Windows.Forms.Screen.AllScreens[0]);

                return;
            }

            double ratio = Utils.GetMainWindowSizeRatio();

            // A topmost picker, owned by the main window and scaled by the main window ratio.
            ScreenSelectionView screenSelectionWindow = new ScreenSelectionView();
            screenSelectionWindow.Owner = Application.Current.MainWindow;
            screenSelectionWindow.Width *= ratio;
            screenSelectionWindow.Height *= ratio;

            screenSelectionWindow.Topmost = true;
            screenSelectionWindow.SelectedScreen = null;
            screenSelectionWindow.InitScreen();
            // ShowDialog blocks until the picker closes. A null selection means it was dismissed:
            // nothing changes and the whiteboard stays open.
            screenSelectionWindow.ShowDialog();

            if (screenSelectionWindow.SelectedScreen != null)
            {
                CloseWhiteboard();
                new PromptWindow().ShowPrompt(LanguageUtil.Instance.GetValueByKey("INIT_SCREEN"), 0);
                SetScreenSelected(screenSelectionWindow.SelectedScreen);
            }
        }

        /// <summary>
        /// The screen is stored before the send is queued, because the SendingStarted handler reads
        /// it when it builds the ContentControlView.
        /// </summary>
        public void SetScreenSelected(Screen selScreen)
        {
            _selectedScreen = selScreen;

            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.startSendContent();
            });
        }

        /// <summary>
        /// Stops any received content and, in whiteboard mode, ends this side's whiteboard. Only an
        /// initiator stops the SDK send.
        /// </summary>
        private void CloseWhiteboard()
        {
            if (CallController.Instance.CurrentContentStreamStatus == ContentStreamStatus.ReceivingStarted)
            {
                CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
            }

            if (CallController.Instance._isStartWhiteBoardMode)
            {
                if (contentWhiteboard.Initiator)
                {
                    WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                    {
                        SdkWrapper.SdkWrapper.Instance.stopSendContent();
                    });

                    CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
                }

                // Disconnects the page, saves the board as an image and collapses the window, in
                // that order.
                contentWhiteboard.DisconnectingWhiteBoard();
                contentWhiteboard.AutoSaveWindowToImage();
                contentWhiteboard.Visibility = Visibility.Collapsed;

                ShowChildWindowIcon = false;
            }
        }

        /// <summary>
        /// Reacts to content stream transitions raised by CallController. Only SendingStarted,
        /// ReceivingStarted and Idle are handled.
        /// </summary>
        private void OnContentStreamStatusChanged(object sender, ContentStreamInfo contentStreamInfo)
        {
            log.InfoFormat("Content stream status changed, current status: {0}, last status: {1}",
                contentStreamInfo.CurrentStatus, contentStreamInfo.LastStatus);

            switch (contentStreamInfo.CurrentStatus)
            {
                case ContentStreamStatus.SendingStarted:
                    // Handled on the UI thread. Whiteboard mode sends the board window; otherwise
                    // a screen share window is built.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (CallController.Instance._isStartWhiteBoardMode)
                        {
                            // Starts the board in the page, passes the DPI flag, shows the window
                            // on a suitable screen and mirrors the main window state.
                            log.Info("Received white board SendingStarted and show white board");
                            ((ChromiumWebBrowser)contentWhiteboard.browser).GetBrowser().MainFrame.ExecuteJavaScriptAsync("window.startBoard()", "about:blank", 1);

                            string isHighDpiScript = "window.isHighDpiDevice('" + contentWhiteboard.isHighDpiDevice + "')";
                            ((ChromiumWebBrowser)contentWhiteboard.browser).GetBrowser().MainFrame.ExecuteJavaScriptAsync(isHighDpiScript, "about:blank", 1);
                            
                            contentWhiteboard.Show();
                            contentWhiteboard.Activate();
                            contentWhiteboard.Focus();
                            contentWhiteboard.WindowState = WindowState.Normal;

                            Screen whiteboardScreen = DisplayUtil.setWndOnSuitableScreen(contentWhiteboard);
                            contentWhiteboard.ShowOrHideToolbar(true, whiteboardScreen);
                            ShowChildWindowIcon = true;
                            
                            if (((MainWindow)Application.Current.MainWindow).WindowState == WindowState.Maximized
                                && !((MainWindow)Application.Current.MainWindow).FullScreenStatus)
                            {
                                contentWhiteboard.ChangeWindowStatusToMax();
                            }
                            else if (((MainWindow)Application.Current.MainWindow).WindowState == WindowState.Maximized
                                && ((MainWindow)Application.Current.MainWindow).FullScreenStatus)
                            {
                                contentWhiteboard.ChangeWindowStatusToFull();
                            }
                            
                            // The board's handle goes to the SDK with 1 as the first argument;
                            // setSendContentWindowHandle passes 0 for screen sharing.
                            IntPtr hWnd = contentWhiteboard.handle;
                            log.ErrorFormat("white board window handle : {0}", hWnd);

                            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                            {
                                SdkWrapper.SdkWrapper.Instance.setSendContentWindowId(1, hWnd);
                            });
                        }
                        else
                        {
                            setSendContentWindowHandle(contentStreamInfo);
                        }
                    });
                    break;

                case ContentStreamStatus.ReceivingStarted:
                    // The child window icon is shown only when received content opens in its own
                    // window and no whiteboard is active.
                    if (!CallController.Instance._isStartWhiteBoardMode
                    && Utils.GetOpenNewWinInContentStream())
                    {
                        ShowChildWindowIcon = true;
                    }

                    break;

                // Drops the screen share view and the send flag. The child window icon is cleared
                // only in separate-window mode.
                case ContentStreamStatus.Idle:
                    ContentView = null;
                    CallController.Instance._isStartSendContentStreamMode = false;
                    if (Utils.GetOpenNewWinInContentStream())
                    {
                        ShowChildWindowIcon = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a new ContentControlView for each screen share send and marks it with the
        /// selected screen.
        /// </summary>
        private void setSendContentWindowHandle(ContentStreamInfo contentStreamInfo)
        {
            ContentView = new ContentControlView();
            ContentView.SetSelectedScreen(_selectedScreen);

            ContentView.Show();
            CallController.Instance._isStartSendContentStreamMode = true;

            // When sharing starts while content was being received, the people video window is
            // expanded without the usual notice.
            if (ContentStreamStatus.ReceivingStarted == contentStreamInfo.LastStatus)
            {
                ExpandPeopleVideoWindowSilently();
            }

            // The main window is minimized when it is on the shared screen, or when its screen
            // cannot be found. When it is on another screen after a receive, it is minimized and
            // then set back to Normal.
            Screen mainWindowScreen = DpiUtil.GetScreenByHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            if (mainWindowScreen == null || mainWindowScreen.Equals(_selectedScreen))
            {
                ((MainWindow)Application.Current.MainWindow).ChangeWindowState(WindowState.Minimized);
            }
            else if (ContentStreamStatus.ReceivingStarted == contentStreamInfo.LastStatus)
            {
                ((MainWindow)Application.Current.MainWindow).ChangeWindowState(WindowState.Minimized);
                ((MainWindow)Application.Current.MainWindow).ChangeWindowState(WindowState.Normal);
            }

            // The view's handle goes to the SDK with 0 as the first argument.
            IntPtr hWnd = ContentView.handle;
            log.ErrorFormat("video content handle : {0}", hWnd);
            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.setSendContentWindowId(0, hWnd);
            });
        }

        /// <summary>
        /// Hides the expand icon and asks the bottom bar window to raise its expand event.
        /// </summary>
        public void ExpandLocalPreviewWindow()
        {
            ShowLocalPreviewIcon = false;
            BottomBarWindow.Instance.SendExpandLocalPreviewWindowEvent();
        }

        public void ExpandPeopleVideoWindow()
        {
            ShowPeopleVideoIcon = false;
            BottomBarWindow.Instance.SendExpandPeopleVideoWindowEvent(false);
        }

        /// <summary>
        /// Reads WPF visibility, so it must run on the UI thread; showBoard calls it through
        /// Dispatcher.Invoke.
        /// </summary>
        public bool isWhiteBoardShowed()
        {
            return contentWhiteboard.IsVisible;
        }

        /// <summary>
        /// Same as ExpandPeopleVideoWindow, but passes true, the silent variant of the event.
        /// </summary>
        private void ExpandPeopleVideoWindowSilently()
        {
            ShowPeopleVideoIcon = false;
            BottomBarWindow.Instance.SendExpandPeopleVideoWindowEvent(true);
        }

        /// <summary>
        /// Stores the status for ShowWindow and showBoard, then runs the matching work.
        /// </summary>
        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            _callStatus = status;

            switch (status)
            {
                // The whiteboard is loaded early, on both outgoing and incoming calls, so it is
                // ready before any share.
                case CallStatus.Dialing:
                case CallStatus.IncomingCall:
                    LoadWhiteBoradWindow();
                    break;
                // Refreshes the toolbar state, then pulses whiteBoardLock so that a showBoard
                // waiting on a ringing call goes on.
                case CallStatus.Streaming:
                    CheckParticipantsBtnVisibility();
                    CheckMicStatus();
                    CheckLocalVideoStatus();
                    GetCalleeIconURL();
                    ChangeBigConfRequestSpeak();

                    lock (whiteBoardLock)
                    {
                        System.Threading.Monitor.Pulse(whiteBoardLock);
                    }
                    break;
                // Cancels any pending board load, resets the icons, closes the picker, then wakes
                // a waiting showBoard, which returns because the status is not Streaming.
                case CallStatus.Ended:
                    CancelLoadWhiteBoradWindowWorker();
                    RestoreIconState();
                    HideSelectShareContentModeWindow();
                    // The board and its toolbar close with the call, and whiteboard mode ends.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CloseWhiteboard();
                        ReLoadWhiteBoard("");
                    });
                    lock (whiteBoardLock)
                    {
                        System.Threading.Monitor.Pulse(whiteBoardLock);
                    }
                    break;
                // Nothing is done until the call reaches Ended.
                case CallStatus.Disconnecting:
                    break;
            }
        }

        private BackgroundWorker _loadWhiteBoradWindowWorker;

        /// <summary>
        /// CancelAsync only sets CancellationPending. The running DoWork reads it after GetAcsInfo
        /// returns.
        /// </summary>
        private void CancelLoadWhiteBoradWindowWorker()
        {
            if (_loadWhiteBoradWindowWorker != null)
            {
                if (_loadWhiteBoradWindowWorker.WorkerSupportsCancellation)
                {
                    _loadWhiteBoradWindowWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Looks up the ACS data on a worker and then loads the board URL into a hidden window. Any
        /// earlier load is cancelled first, so only the latest call's load completes.
        /// </summary>
        private void LoadWhiteBoradWindow()
        {
            CancelLoadWhiteBoradWindowWorker();
            _loadWhiteBoradWindowWorker = new BackgroundWorker();
            _loadWhiteBoradWindowWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                CallController.Instance.GetAcsInfo();
                // A call that ended meanwhile cancelled this load: its board is not loaded.
                e.Cancel = ((BackgroundWorker)sender).CancellationPending;
            };

            _loadWhiteBoradWindowWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                // A cancelled load leaves both the window and the URL as they were.
                if (e.Cancelled)
                {
                    return;
                }

                // A failed lookup is only logged. The address selection below still runs and can
                // fall back to configuration.
                if (e.Error != null)
                {
                    log.ErrorFormat("failed to GetAcsInfo, exception: {0}", e.Error);
                }

                // Uses the internal edge IP on an internal network and the external edge IP
                // otherwise, each with the configured port. The configured ACS address is used
                // when the matching IP is missing.
                if (CallController.Instance.acsInfo != null &&
                    CallController.Instance._isInternalNetwork &&
                    !string.IsNullOrEmpty(CallController.Instance.acsInfo.internalEdgeIp))
                {
                    WHITEBOARD_SERVER_ADDR = CallController.Instance.acsInfo.internalEdgeIp + ":" + Utils.GetPort();
                }
                else if (CallController.Instance.acsInfo != null &&
                    !CallController.Instance._isInternalNetwork &&
                    !string.IsNullOrEmpty(CallController.Instance.acsInfo.externalEdgeIp))
                {
                    WHITEBOARD_SERVER_ADDR = CallController.Instance.acsInfo.externalEdgeIp + ":" + Utils.GetPort();
                }
                else
                {
                    WHITEBOARD_SERVER_ADDR = Utils.getAcsServerAddressFromConfig();
                }

                // With no server address there is no board for this call.
                if (string.IsNullOrEmpty(WHITEBOARD_SERVER_ADDR))
                {
                    log.DebugFormat("whiteboard server is not configured");
                    return;
                }

                // A token selects the JWT URL; without one, the pseudo-auth URL with a room name
                // is used.
                if (CallController.Instance.acsInfo != null &&
                    CallController.Instance.acsInfo.acsJsonWebToken != null)
                {
                    WHITEBOARD_URL = string.Format(acsUrl, WHITEBOARD_SERVER_ADDR, CallController.Instance.acsInfo.acsJsonWebToken);
                }
                else
                {
                    boardRoom = CallController.Instance.DialingAddr;
                    // For a P2P call dialed in to this side, the room is the own SIP user name
                    // instead of the dialed address.
                    if (CallController.Instance._isP2pCall && CallController.Instance.CallDirection == CallDirectionType.DialIn)
                    {
                        boardRoom = LoginManager.Instance.LoginResult.terminalProfile.sipUserName;
                    }
                    WHITEBOARD_URL = string.Format(acsTestUrl, WHITEBOARD_SERVER_ADDR, Utils.WHITEBOARD_NAME, boardRoom);
                }

                // Runs synchronously on the UI thread. The board is shown minimized and then
                // collapsed, so its browser window exists and loads the page while staying out of
                // sight.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    contentWhiteboard.WindowState = WindowState.Minimized;
                    contentWhiteboard.Show();
                    contentWhiteboard.Visibility = Visibility.Collapsed;

                    DisplayUtil.setWndOnSuitableScreen(contentWhiteboard);
                    log.InfoFormat("load whiteboard when video call success: {0}", WHITEBOARD_URL);
                    contentWhiteboard.browser.Load(WHITEBOARD_URL);
                }));

                // Called after the load has been started on the UI thread.
                contentWhiteboard.getJwtParam();
            };

            _loadWhiteBoradWindowWorker.WorkerSupportsCancellation = true;
            _loadWhiteBoradWindowWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Invoke is synchronous, so the picker is closed when this returns, whatever thread called
        /// it. It does nothing when the picker is not open.
        /// </summary>
        private void HideSelectShareContentModeWindow()
        {
            if (isShowSelectedContentMode)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    log.DebugFormat("Hide SelectShareContentModeWindow");
                    isShowSelectedContentMode = false;
                    selectShareContentModeWindow.ListenerSelectedShareContent -= SelectedShareContentMode;
                    selectShareContentModeWindow.Hide();
                    selectShareContentModeWindow.Close();
                    selectShareContentModeWindow = null;
                }));
            }
        }

        private void OnShowShareToolWindowRequest()
        {
            HideSelectShareContentModeWindow();
        }

        /// <summary>
        /// Updates the request-speak state from the big conference and remote mute flags. A null
        /// mute flag counts as muted.
        /// </summary>
        private void ChangeBigConfRequestSpeak()
        {
            log.InfoFormat("ChangeBigConfRequestSpeak: IsBigConf-{0}, IsRemoteMuted-{1}",
                CallController.Instance.IsBigConf, CallController.Instance.IsRemoteMuted);
            if (CallController.Instance.IsBigConf == true && CallController.Instance.IsRemoteMuted != false)
            {
                // A muted listener cannot share: the picker is closed, own screen share state is
                // cleared, and an own whiteboard share is closed below.
                BigConfModeShowRequestSpeakIcon = true;
                HideSelectShareContentModeWindow();
                if (!CallController.Instance._isStartWhiteBoardMode
                    && CallController.Instance.CurrentContentStreamStatus == ContentStreamStatus.SendingStarted
                    && null != this.ContentView
                    && CallController.Instance._isStartSendContentStreamMode)
                {
                    this.ContentView = null;
                    CallController.Instance._isStartSendContentStreamMode = false;
                    CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
                }

                /*停止界面分享白板演示*/
                if (CallController.Instance._isStartWhiteBoardMode
                    && contentWhiteboard.Initiator)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CloseWhiteboard();
                        ReLoadWhiteBoard("");
                    });
                }
            }
            else if (CallController.Instance.IsBigConf == true && CallController.Instance.IsRemoteMuted == false)
            {
                // The speaking prompt appears only on the change from showing the request icon to
                // unmuted, not on every Streaming.
                if (BigConfModeShowRequestSpeakIcon)
                {
                    BigConfModeShowRequestSpeakIcon = false;

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        new SpeakingPrompt().ShowPrompt();
                    }));
                }
            }
            else
            {
                // Outside a big conference the request icon is always hidden.
                BigConfModeShowRequestSpeakIcon = false;
            }
        }

        /// <summary>
        /// Looks up the callee's contact by dialed address on a worker. When nothing matches, the
        /// result stays null.
        /// </summary>
        private void GetCalleeIconURL()
        {
            CancelGetCalleeIconURLWorker();
            _getCalleeIconURLWorker = new BackgroundWorker();
            _getCalleeIconURLWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                WebCastUserData calleeUserData;
                if (ContactManager.Instance.GetUserDataByCallNumber(CallController.Instance.DialingAddr, out calleeUserData))
                {
                    e.Result = calleeUserData;
                }
            };

            _getCalleeIconURLWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Cancelled)
                {
                    return;
                }

                if (e.Error != null)
                {
                    log.ErrorFormat("failed to GetUserDataByCallNumber, exception: {0}", e.Error);
                }

                // When the lookup fails or no contact matches, the group icon is used.
                if (e.Error == null && e.Result != null)
                {
                    WebCastUserData userData = (WebCastUserData)e.Result;
                    PeopleIconURL = userData.imageURL;
                }
                else
                {
                    PeopleIconURL = DEFAULT_PEOPLE_ICON_URL;
                }
            };

            _getCalleeIconURLWorker.WorkerSupportsCancellation = true;
            _getCalleeIconURLWorker.RunWorkerAsync();
        }

        private void CancelGetCalleeIconURLWorker()
        {
            if (_getCalleeIconURLWorker != null)
            {
                if (_getCalleeIconURLWorker.WorkerSupportsCancellation)
                {
                    _getCalleeIconURLWorker.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Clears all four icon flags. The first two setters also reset the preview panel margin.
        /// </summary>
        private void RestoreIconState()
        {
            ShowLocalPreviewIcon = false;
            ShowPeopleVideoIcon = false;
            BigConfModeShowRequestSpeakIcon = false;
            ShowChildWindowIcon = false;
        }

        /// <summary>
        /// Audio-only calls hide the bar. Connected and Streaming calls show it and start both
        /// timers. Any other status leaves the bar as it is.
        /// </summary>
        protected override void ShowWindow()
        {
            if (AudioOnlyCall)
            {
                HideWindow(false);
            }
            else if (_callStatus == CallStatus.Connected || _callStatus == CallStatus.Streaming)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DoShowWindow();
                    SetupTimer();
                    SetupParticipantCountTimer();
                }));
            }
        }

        private void DoShowWindow()
        {
            // When received content is shown inside the main window, the bar belongs to the main
            // window; otherwise it belongs to the people video window.
            if (_contentStreamStatus == ContentStreamStatus.ReceivingStarted &&
                !Utils.GetOpenNewWinInContentStream())
            {
                BottomBarWindow.Instance.Owner = Application.Current.MainWindow;
            }
            else
            {
                BottomBarWindow.Instance.Owner = PeopleVideoWindow.Instance;
            }

            Rect mainWindowRect = Utils.getMainWindowRect();

            // Scale factor of the main window against its design width, used for the bottom
            // offset.
            var ratio = mainWindowRect.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;
            // Same margin rule as RefreshWindowWidth: 5 with both icons, otherwise 14.
            if (ShowLocalPreviewIcon && ShowPeopleVideoIcon)
            {
                BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_SMALL, 0, 0, 0);
            }
            else if (ShowLocalPreviewIcon || ShowPeopleVideoIcon)
            {
                BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_BIG, 0, 0, 0);
            }
            else
            {
                BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_BIG, 0, 0, 0);
            }
            // The top sits 50*ratio above the main window's bottom; for example, a ratio of 1.5
            // gives 75.
            BottomBarWindow.Instance.Top = mainWindowRect.Top + mainWindowRect.Height - 50 * ratio;
            BottomBarWindow.Instance.Left = mainWindowRect.Left;
            BottomBarWindow.Instance.Width = mainWindowRect.Width;
            // Height follows width at 51/1280: a width of 1280 gives 51, and 1920 gives 76.5.
            BottomBarWindow.Instance.Height = (mainWindowRect.Width * 51) / 1280;
            BottomBarWindow.Instance.WindowState = WindowState.Normal;
            BottomBarWindow.Instance.Show();

            log.Debug("DoShowWindow finished");
            log.DebugFormat("---{0}, {1}, {2}, {3}",
                BottomBarWindow.Instance.Top, BottomBarWindow.Instance.Left, BottomBarWindow.Instance.Width, BottomBarWindow.Instance.Height);
        }

        /// <summary>
        /// On the UI thread and synchronously, closes the picker, hides the bar and stops both
        /// timers.
        /// </summary>
        protected override void HideWindow(bool fromTimer)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                HideSelectShareContentModeWindow();
                BottomBarWindow.Instance.Hide();
                log.Debug("HideWindow finished");

                DisableTimer();
                DisableParticipantCountTimer();
            }));
        }

        /// <summary>
        /// Gives the bar to the main window when received content is not shown in a separate
        /// window.
        /// </summary>
        protected override void ReOrganizeWindow()
        {
            if (!Utils.GetOpenNewWinInContentStream())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BottomBarWindow.Instance.Owner = Application.Current.MainWindow;
                }));
            }
        }

        /// <summary>
        /// Moves the bar by the same offset as the title bar, so the two stay aligned.
        /// </summary>
        protected override void OnTitleBarWindowMove(double x, double y)
        {
            log.DebugFormat("BottomBarWindowModel OnTitleBarWindowMove1, {0}, {1}", x, y);
            log.DebugFormat("BottomBarWindowModel OnTitleBarWindowMove2, {0}, {1}, {2}, {3}",
                BottomBarWindow.Instance.Left, BottomBarWindow.Instance.Top,
                BottomBarWindow.Instance.Width, BottomBarWindow.Instance.Height);

            BottomBarWindow.Instance.Left += x;
            BottomBarWindow.Instance.Top += y;

            log.DebugFormat("BottomBarWindowModel OnTitleBarWindowMove3, {0}, {1}, {2}, {3}",
                BottomBarWindow.Instance.Left, BottomBarWindow.Instance.Top,
                BottomBarWindow.Instance.Width, BottomBarWindow.Instance.Height);
        }

        /// <summary>
        /// Toggles the bar. Showing is allowed only when EnableAwake is set, and the picker is
        /// closed in every case.
        /// </summary>
        protected override void SwitchShowState()
        {
            if (BottomBarWindow.Instance.Visibility == Visibility.Visible)
            {
                log.Debug("SwitchShowState, actually to HideWindow");
                HideWindow(false);
            }
            else
            {
                if (EnableAwake)
                {
                    log.Debug("SwitchShowState, actually to ShowWindow");
                    ShowWindow();
                }
            }
            HideSelectShareContentModeWindow();
        }

        /// <summary>
        /// Only the preview panel margin changes here; the bar's width is left as it is.
        /// </summary>
        private void RefreshWindowWidth()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ShowLocalPreviewIcon && ShowPeopleVideoIcon)
                {
                    BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_SMALL, 0, 0, 0);
                }
                else if (ShowLocalPreviewIcon || ShowPeopleVideoIcon)
                {
                    BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_BIG, 0, 0, 0);
                }
                else
                {
                    BottomBarWindow.Instance.localPreviewPanel.Margin = new Thickness(LOCAL_PREVIEW_PANEL_MARGIN_BIG, 0, 0, 0);
                }
            }));
        }

        /// <summary>
        /// A visible bar only resets its timer. A hidden bar is shown if EnableAwake allows it.
        /// </summary>
        protected override void OnShowToolWindowRequest()
        {
            if (BottomBarWindow.Instance.Visibility == Visibility.Visible)
            {
                ResetTimer();
            }
            else
            {
                if (EnableAwake)
                {
                    ShowWindow();
                }
            }
        }

        /// <summary>
        /// When receiving stops, the people video window is expanded again and its icon is hidden.
        /// </summary>
        protected override void OnContentReceivingStopped()
        {
            ExpandPeopleVideoWindow();
        }
    }
}
