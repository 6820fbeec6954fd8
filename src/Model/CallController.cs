/*
 * Keeps the state of the current SIP call for the UI and drives the SDK wrapper's dial, answer,
 * hang-up and registration calls. SDK call-state events arrive in OnSDKCallStatusChanged, which
 * maps them onto CurrentCallStatus, CurrentContentStreamStatus and the media flags. Those setters
 * raise CallStatusChanged, ContentStreamStatusChanged or PropertyChanged for listeners. An
 * outgoing call runs through DialOut, a 10-second one-shot retry timer and Redial, which can also
 * send a push invite found through two chained background workers. Login events pick the SIP
 * server to register with, and GetAcsInfo fetches whiteboard data for the dialled number. Work is
 * spread over the UI dispatcher, a worker dispatcher and timer threads, and they share the retry
 * timer, the call status and the dial address.
 */
using EasyVideoWin.HttpUtils;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.SdkWrapper;
using log4net;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using EasyVideoWin.Helpers;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace EasyVideoWin.Model
{
    class CallController : INotifyPropertyChanged
    {
        /// <summary>
        /// Logger named after the declaring type, so every message here carries the CallController
        /// name.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created eagerly and exposed through Instance; the private constructor hooks the SDK and
        /// login events once for the life of the process.
        /// </summary>
        private static CallController _instance = new CallController();

        /// <summary>
        /// One-shot timer armed while a dial is waiting for an answer; null whenever no retry is
        /// pending.
        /// </summary>
        private Timer _retryTimer;
        /// <summary>
        /// Set when a dial is torn down for a redial.
        /// </summary>
        private bool _redialFlag = false;

        /// <summary>
        /// Time of the last DialOut; call-failure events less than 60 seconds after it schedule a
        /// retry instead of ending the call.
        /// </summary>
        private DateTime _callStartTime;
        /// <summary>
        /// Polls mic and local video mute state every 500 ms for the whole life of the controller.
        /// </summary>
        private Timer _checkCallInfoTimer;

        /// <summary>
        /// Whiteboard server data filled by GetAcsInfo and cleared to null by handleAcsErrMsg when
        /// a request fails.
        /// </summary>
        public AcsRest acsInfo;

        /// <summary>
        /// Last message carried by an SDK error or end event; cleared when a new dial or redial
        /// starts.
        /// </summary>
        private string _dialErrorMessage = "";
        /// <summary>
        /// Becomes true only when the push service answers "ok", so Redial keeps trying the push
        /// until one succeeds within the current dial.
        /// </summary>
        private bool _hasPushedMessage = false;
        /// <summary>
        /// Looks up the callee's user record; its completion starts _pushWorker.
        /// </summary>
        private BackgroundWorker _getUserWorker;
        private BackgroundWorker _pushWorker;

        private string _whiteBoardPresenter;
        public bool _isStartWhiteBoardMode { get; set; } = false;
        public bool _isConnected2WhiteBoard { get; set; } = false;
        public bool _isOpenContentStreamWIndow { get; set; } = false;
        public bool _isStartSendContentStreamMode { get; set; } = false;

        /// <summary>
        /// Set to true by handleAcsErrMsg on each failed ACS request; GetAcsInfo keeps retrying
        /// only while it stays true.
        /// </summary>
        public bool _retryToGetAcsInfo = false;
        /// <summary>
        /// True once the internal SIP server was reachable at login; reset to false on logout.
        /// </summary>
        public bool _isInternalNetwork = false;

        public string WhiteBoardPresenter
        {
            get { return _whiteBoardPresenter; }
            set
            {
                _whiteBoardPresenter = value;
                OnPropertyChanged("WhiteBoardPresenter");
            }

        }
        /// <summary>
        /// Together with an incoming call, makes GetAcsInfo look up this terminal's own SIP user
        /// name instead of the dialled address.
        /// </summary>
        public bool _isP2pCall = false;

        /// <summary>
        /// Always drops any earlier timer first, so only one retry timer can be pending. It fires
        /// once, 10 seconds later, on a thread-pool thread.
        /// </summary>
        private void StartRetryTimer() {
            StopRetryTimer();
            _retryTimer = new System.Timers.Timer();
            _retryTimer.Elapsed += new ElapsedEventHandler(OnRetryTimerEvent);
            _retryTimer.Interval = 10000; //milliseconds
            _retryTimer.Enabled = true;
            _retryTimer.AutoReset = false;
            
        }

        private void StopRetryTimer() {
            // Taken and cleared in one step: the retry tick and the UI thread may both stop it.
            Timer retryTimer = Interlocked.Exchange(ref _retryTimer, null);
            if (retryTimer != null) {
                retryTimer.Stop();
            }
        }

        /// <summary>
        /// A tick is acted on only if it comes from the timer that is still current and the call is
        /// still Dialing; any other state just clears the timer.
        /// </summary>
        private void OnRetryTimerEvent(object source, ElapsedEventArgs e)
        {
            Timer senderTimer = (Timer)source;
            // A timer already swapped out by StopRetryTimer or StartRetryTimer can still deliver a
            // queued tick; comparing with the current field discards it.
            if (senderTimer != _retryTimer){
                log.Info("CallController::OnRetryTimerEvent - unexpected timer event");
                senderTimer.Stop();
            }
            else if (CurrentCallStatus == CallStatus.Dialing){
                log.Info("CallController::OnRetryTimerEvent terminate call to redial due to no response!");

                _redialFlag = true;
                // The SDK calls are marshalled onto the WPF dispatcher and run synchronously, so
                // the old call is torn down before Redial queues the new dial.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    SdkWrapper.SdkWrapper.Instance.terminateCall(DialingAddr);
                });
                // Cleared before Redial, so a tick delivered late by this timer no longer matches
                // _retryTimer.
                StopRetryTimer();
                log.Info("no response, redial!");

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Redial();
                });


            }
            else {
                log.Info("CallController::OnRetryTimerEvent stop retry because current call status is:" + CurrentCallStatus);
                StopRetryTimer();
            }
        }
        private CallStatus _callStatus = CallStatus.Idle;
        private CallDirectionType _callDirection = CallDirectionType.DialOut;
        /// <summary>
        /// Current call state. Listeners receive CallStatusChanged on whichever thread sets it: the
        /// SDK callback, a timer tick or a UI call.
        /// </summary>
        public CallStatus CurrentCallStatus
        {
            get
            {
                return _callStatus;
            }
            set
            {
                if (value != _callStatus)
                {
                    log.Info("CallController::CallStatus CallController call status changed to:" + value);
                    _callStatus = value;
                    // Any state other than Dialing ends the wait for an answer, so a pending
                    // redial is cancelled here.
                    if (value != CallStatus.Dialing) {
                        StopRetryTimer();
                    }
                    if (CallStatusChanged != null)
                    {
                        CallStatusChanged(this, _callStatus);
                    }
                }
                else {
                    // Streaming is re-announced even when unchanged, because each streams-running
                    // event can carry new content or mute details that listeners reread.
                    if (value == CallStatus.Streaming) {
                        if (CallStatusChanged != null) {
                            CallStatusChanged(this, _callStatus);
                        }
                    }
                }
            }
        }
        private string _dialingAddr;
        /// <summary>
        /// Holds the address used for the current call: a normalised outgoing address from DialOut,
        /// or the caller's address for an incoming call. Accept, terminate, redial and push lookups
        /// all read it.
        /// </summary>
        public string DialingAddr
        {
            get
            {
                return _dialingAddr;
            }
            set
            {
                _dialingAddr = value;
                OnPropertyChanged("DialingAddr");
            }
        }

        private string _incomingCallAddr;
        public string IncomingCallAddr
        {
            get
            {
                return _incomingCallAddr;
            }
            set
            {
                _incomingCallAddr = value;
                OnPropertyChanged("IncomingCallAddr");
            }
        }

        public CallDirectionType CallDirection
        {
            get
            {
                return _callDirection;
            }
            set
            {
                _callDirection = value;
                OnPropertyChanged("CallDirection");
            }
        }

        private bool _audioOnlyCall;
        public bool AudioOnlyCall
        {
            get
            {
                return _audioOnlyCall;
            }
            set
            {
                _audioOnlyCall = value;
                OnPropertyChanged("AudioOnlyCall");
            }
        }

        /// <summary>
        /// Read straight from the SDK wrapper on every access, with no PropertyChanged
        /// notification.
        /// </summary>
        public bool IsNetworkReachable
        {
            get { return SdkWrapper.SdkWrapper.Instance.isNetworkReachable; }
        }

        private ContentStreamStatus _currentContentStreamStatus;
        /// <summary>
        /// Tracks the content-sharing stream; listeners get both the old and the new status, and
        /// only when the value actually changes.
        /// </summary>
        public ContentStreamStatus CurrentContentStreamStatus {
            get {
                return _currentContentStreamStatus;
            }
            set {
                log.DebugFormat("change content stream status from {0} to {1}", _currentContentStreamStatus, value);
                if (_currentContentStreamStatus != value){
                    ContentStreamStatus oldValue = _currentContentStreamStatus;
                    _currentContentStreamStatus = value;
                    if (ContentStreamStatusChanged != null) {
                        ContentStreamStatusChanged(this, new ContentStreamInfo { LastStatus = oldValue, CurrentStatus = value});
                    }
                }
            }
        }

        public EventHandler<CallStatus> CallStatusChanged;
        public EventHandler<ContentStreamInfo> ContentStreamStatusChanged;

        private bool _registerStatus = false;
        /// <summary>
        /// Raises RegisterStatusChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool RegisterStatus {
            get {
                return _registerStatus;
            }
            set {
                _registerStatus = value;
                if (RegisterStatusChanged != null)
                {
                	RegisterStatusChanged(this, _registerStatus);     
                }
            }
        }
        public EventHandler<bool> RegisterStatusChanged;
       
        private bool? _isLocalVideoSuspended;
        /// <summary>
        /// The nullable state flags start as null (unknown). Each setter notifies only on a real
        /// change, so the 500 ms poll does not flood listeners.
        /// </summary>
        public bool? IsLocalVideoSuspended
        {
            get
            {
                return _isLocalVideoSuspended;
            }

            set
            {
                if (_isLocalVideoSuspended != value)
                {
                    _isLocalVideoSuspended = value;
                    OnPropertyChanged("IsLocalVideoSuspended");
                }
            }
        }

        private bool? _isAudioMuted;
        public bool? IsAudioMuted
        {
            get
            {
                return _isAudioMuted;
            }

            set
            {
                if (_isAudioMuted != value)
                {
                    _isAudioMuted = value;
                    OnPropertyChanged("IsAudioMuted");
                }
            }
        }

        private bool? _isBigConf;
        public bool? IsBigConf
        {
            get
            {
                return _isBigConf;
            }

            set
            {
                if (_isBigConf != value)
                {
                    _isBigConf = value;
                    OnPropertyChanged("IsBigConf");
                }
            }
        }

        private bool? _isRemoteMuted;
        public bool? IsRemoteMuted
        {
            get
            {
                return _isRemoteMuted;
            }

            set
            {
                if (_isRemoteMuted != value)
                {
                    _isRemoteMuted = value;
                    OnPropertyChanged("IsRemoteMuted");
                }
            }
        }

        private bool? _isContentReceiving;
        public bool? IsContentReceiving
        {
            get
            {
                return _isContentReceiving;
            }

            set
            {
                if (_isContentReceiving != value)
                {
                    _isContentReceiving = value;
                    OnPropertyChanged("IsContentReceiving");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribes to login, SDK call-state, SDK registration and monitor power events, and
        /// starts the 500 ms mute poll, which runs on thread-pool threads from then on.
        /// </summary>
        private CallController()
        {
            LoginManager.Instance.PropertyChanged += onLoginMgrPropertyChanged;
            SdkWrapper.SdkWrapper.Instance.CallStatusChanged += OnSDKCallStatusChanged;
            SdkWrapper.SdkWrapper.Instance.RegisterStatusChanged += OnRegisterStatusChanged;

            _checkCallInfoTimer = new System.Timers.Timer();
            _checkCallInfoTimer.Elapsed += new ElapsedEventHandler(CheckCallInfoTimer_Elapsed);
            _checkCallInfoTimer.Interval = 500;
            _checkCallInfoTimer.AutoReset = true;
            _checkCallInfoTimer.Enabled = true;

            _isStartWhiteBoardMode = false;
            _isOpenContentStreamWIndow = false;
            _isStartSendContentStreamMode = false;

            PowerManager.IsMonitorOnChanged += MonitorOnChanged;
        }

        /// <summary>
        /// When the display switches off during a connected or streaming call, content sending is
        /// stopped first and the call is then hung up through TerminateCall.
        /// </summary>
        private void MonitorOnChanged(object sender, EventArgs e)
        {
            if (PowerManager.IsMonitorOn)
            {
                //Monitor powered on
            }
            else
            {
                //Monitor turned off
                if (CurrentCallStatus == CallStatus.Streaming || CurrentCallStatus == CallStatus.Connected){
                    if (CurrentContentStreamStatus == ContentStreamStatus.SendingStarted) {
                        SdkWrapper.SdkWrapper.Instance.stopSendContent();
                    }
                    TerminateCall("");
                }
            }
        }

        /// <summary>
        /// Reads the SDK mute states only after the wrapper reports ready; before that the flags
        /// keep their earlier values, which may still be null.
        /// </summary>
        void CheckCallInfoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (SdkWrapper.SdkWrapper.Instance.isSdkWrapperReady) {
                IsAudioMuted = SdkWrapper.SdkWrapper.Instance.isMicMuted();
                IsLocalVideoSuspended = SdkWrapper.SdkWrapper.Instance.isLocalVideoMuted();
            }
        }

        public static CallController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// On logout the SIP account is unregistered and the internal-network flag is cleared, so
        /// the next login chooses the server again.
        /// </summary>
        private void onLoginMgrPropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            if ("CurrentLoginStatus" == arg.PropertyName) {
                if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.NotLogin){
                    _isInternalNetwork = false;
                    SdkWrapper.SdkWrapper.Instance.sipUnRegister();
                    
                }
            }
        }

        /// <summary>
        /// Registers with the SIP server from the login profile. The external server and protocol
        /// are the default. The internal server replaces them only when a TCP connection to it on
        /// port 5061 succeeds, which can block this thread for as long as the connection attempt
        /// takes.
        /// </summary>
        public void HandleWhenLoggedIn()
        {
            log.DebugFormat("Call controller received LoggedIn and begin to prepare to sip register.");

            log.InfoFormat("Call Controller - Server Address: External = {0}, Internal = {1}", 
                LoginManager.Instance.LoginResult.terminalProfile.externalSipServer, 
                LoginManager.Instance.LoginResult.terminalProfile.internalSipServer);

            string username = LoginManager.Instance.LoginResult.terminalProfile.sipUserName;
            string password = LoginManager.Instance.LoginResult.terminalProfile.sipPassword;
            string server = LoginManager.Instance.LoginResult.terminalProfile.externalSipServer;
            string displayname = LoginManager.Instance.DisplayName;

            byte[] displayNameBytes = System.Text.Encoding.Default.GetBytes(displayname);
            string utf8DisplayName = System.Text.Encoding.UTF8.GetString(displayNameBytes);

            string transport = LoginManager.Instance.LoginResult.terminalProfile.externalSipProtocol;

            string internalServer = LoginManager.Instance.LoginResult.terminalProfile.internalSipServer;
            string internalTransport = LoginManager.Instance.LoginResult.terminalProfile.internalSipProtocol;

            // if sip enabled, take the internal sip server as first choice
            // and use internal server interface instead of the external one
            if (!string.IsNullOrEmpty(internalServer))
            {
                // Port 5061 is the standard SIP-over-TLS port; the internal transport from the
                // profile is used together with this server.
                if (EasyVideoWin.Helpers.SocketUtil.connectable(internalServer, 5061))
                {
                    server = internalServer;
                    transport = internalTransport;
                    _isInternalNetwork = true;
                    log.InfoFormat("Call Controller - Internal Server Address {0} is Reachable.", LoginManager.Instance.LoginResult.terminalProfile.internalSipServer);
                }
            }
            
            log.InfoFormat("Call Controller - Start to register to SIP Server {0}", server);
            SdkWrapper.SdkWrapper.Instance.sipRegister(server, displayname, username, password, transport);
            log.DebugFormat("Sip register finished.");
        }

        /// <summary>
        /// Registers without a server login, using the local SIP settings. Any existing
        /// registration is dropped first so the new credentials replace it.
        /// </summary>
        public void HandleWhenLoginSkipped()
        {
            if (SdkWrapper.SdkWrapper.Instance.isSipRegistered)
            {
                SdkWrapper.SdkWrapper.Instance.sipUnRegister();
            }

            Helpers.SipSetting sipSetting = Helpers.Utils.GetSipSetting();
            string proxyAddress;
            bool domainIsValid = Utils.isDomainAddressValid(sipSetting.ProxyServerAddress, out proxyAddress);
            string displayname = sipSetting.ScreenName;
            // The configured proxy is used only when registration is enabled and the address
            // validates. proxyAddress is the address as returned by the validator.
            if (sipSetting.EnableRegistration & domainIsValid)
            {
                // An empty screen name falls back to the authentication user name.
                if (string.IsNullOrEmpty(displayname))
                {
                    displayname = sipSetting.AuthenticationUserName;
                }
                SdkWrapper.SdkWrapper.Instance.sipRegister(proxyAddress, displayname, sipSetting.AuthenticationUserName, sipSetting.AuthenticationPassword, sipSetting.TransportProtocol);
            }
            else
            {
                // Without a usable proxy, the SDK is registered with an empty server and the local
                // IP address as user name; the IP also becomes the display name when none is set.
                string localIp = Helpers.Utils.getSystemIPAddress();
                if (string.IsNullOrEmpty(displayname))
                {
                    displayname = localIp;
                }
                log.Info("Get local ip address as username store at SDK: " + localIp);
                SdkWrapper.SdkWrapper.Instance.sipRegister("", displayname, localIp, "test", sipSetting.TransportProtocol);
            }
        }

        /// <summary>
        /// Maps each SDK call state onto this controller's state. Events raised from here run on
        /// the SDK callback thread.
        /// </summary>
        void OnSDKCallStatusChanged(object sender, SDKCallStateChangeEventArgs args)
        {
            log.Info("SDK call status state changed to: " + args.State);

            log.Info("Detail Message: " + args.Message);

            switch (args.State)
            {
                case LinphoneCallState.LinphoneCallOutgoingInit:
                    CallDirection = CallDirectionType.DialOut;
                    break;
                case LinphoneCallState.LinphoneCallOutgoingRinging:
                    CurrentCallStatus = CallStatus.Ringing;
                    break;
                case LinphoneCallState.LinphoneCallConnected:
                    // A new connection always starts with content sharing idle, so a status left
                    // over from an earlier call does not carry over.
                    CurrentContentStreamStatus = ContentStreamStatus.Idle;
                    CurrentCallStatus = CallStatus.Connected;
                    break;
                // The media flags are copied before CurrentCallStatus is set, so Streaming
                // listeners already see the new values.
                case LinphoneCallState.LinphoneCallStreamsRunning:
                    AudioOnlyCall = args.audioOnly;
                    IsBigConf = args.isBigConf;
                    IsRemoteMuted = args.isRemoteMuted;
                    IsContentReceiving = args.isContentActive;
                    CurrentCallStatus = CallStatus.Streaming;
                    // An open content channel means local sending has started when the SDK reports
                    // sending, and otherwise that remote content is being prepared for receipt.
                    if (args.isContentActive) { // content sharing channel open
                        if (args.isContentSending) { // send stream start success
                            CurrentContentStreamStatus = ContentStreamStatus.SendingStarted;
                        } else { // not sending but open, remote received
                            CurrentContentStreamStatus = ContentStreamStatus.prepareReceiving;
                        }
                    }
                    else { // content sharing channel close
                        // With the channel closed, only the SendingStarted and ReceivingStarted
                        // states are reset to Idle; other content states stay as they are.
                        if (!args.isContentSending && (ContentStreamStatus.SendingStarted == CurrentContentStreamStatus)){
                            CurrentContentStreamStatus = ContentStreamStatus.Idle; // local sending cancel
                        }
                        if (ContentStreamStatus.ReceivingStarted == CurrentContentStreamStatus) {
                            CurrentContentStreamStatus = ContentStreamStatus.Idle; //remote sending cancel
                        }

                    }
                    break;
                case LinphoneCallState.LinphoneCallIncomingReceived:
                    log.DebugFormat("Incoming call received address: {0}, audio only {1}",  args.Address, args.audioOnly);
                    
                    // The caller's address goes into DialingAddr because AcceptVideoCall,
                    // AcceptAudioCall and TerminateCall all act on that address.
                    DialingAddr = args.Address;
                    AudioOnlyCall = args.audioOnly;
                    CallDirection = CallDirectionType.DialIn;
                    CurrentCallStatus = CallStatus.IncomingCall;
                    // With auto-answer on, the answer is queued on the worker dispatcher and uses
                    // the audio-only flag just stored, so the media type matches the offer.
                    if (EasyVideoWin.Helpers.Utils.GetAutoAnswer())
                    {
                        WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                        {
                            if(AudioOnlyCall)
                                AcceptAudioCall();
                            else AcceptVideoCall();
                        });
                    }
                    break;
                case LinphoneCallState.LinphoneCallError:
                case LinphoneCallState.LinphoneCallEnd:
                case LinphoneCallState.LinphoneCallReleased:
                    // A failure while still dialing, less than 60 seconds after DialOut, re-arms
                    // the 10-second retry instead of ending the call. Example: a failure 20
                    // seconds in gives a redial at about 30 seconds, while one 65 seconds in moves
                    // the call to Ended.
                    _dialErrorMessage = args.Message;
                    TimeSpan ts = System.DateTime.Now - _callStartTime;
                    if (CurrentCallStatus == CallStatus.Dialing && ts.TotalSeconds < 60) {
                        StartRetryTimer();
                    } else {
                        log.Info("CallController::OnSDKCallStatusChanged - going to End the call.");
                        CurrentCallStatus = CallStatus.Ended;
                    }
                    break;
                case LinphoneCallState.LinphoneCallOutgoingProgress:
                    break;
                case LinphoneCallState.LinphoneCallOutgoingEarlyMedia:
                    break;
                case LinphoneCallState.LinphoneCallPausing:
                    break;
                case LinphoneCallState.LinphoneCallPaused:
                    break;
                case LinphoneCallState.LinphoneCallResuming:
                    break;
                case LinphoneCallState.LinphoneCallRefered:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True only while dialing or ringing, and only for no-response, not-found or not-answered
        /// reasons.
        /// </summary>
        private bool needToPush(LinphoneReason reason) {
            if ((CurrentCallStatus == CallStatus.Dialing || CurrentCallStatus == CallStatus.Ringing)) {
                switch (reason)
                {
                    case LinphoneReason.LinphoneReasonNoResponse:
                    case LinphoneReason.LinphoneReasonNotFound:
                    case LinphoneReason.LinphoneReasonNotAnswered:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts an outgoing call. The address is normalised by registration state, the SDK dial
        /// is queued on the worker dispatcher, and the call is marked Dialing with a 10-second
        /// retry timer running.
        /// </summary>
        public void DialOut(string addr, bool isVideoCall)
        {
            log.Info("CallController::DialOut ............");
            AudioOnlyCall = !isVideoCall;

            ResetRetryFlags();
            _callStartTime = System.DateTime.Now;
            // Registered clients dial the bare user part; unregistered ones need a full SIP URI
            // with transport.
            DialingAddr  = SdkWrapper.SdkWrapper.Instance.isSipRegistered ? getRegisterDialingAddr(addr):getUnregisterDialingAddr(addr);
            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.dialOutCall(DialingAddr, isVideoCall, false);
            });
            // The dial is only queued, so Dialing is set without waiting for the SDK to act on it.
            CurrentCallStatus = CallStatus.Dialing;
            StartRetryTimer();
        }


 
        private string getRegisterDialingAddr(string dialAddr) {
            if (!dialAddr.Contains("@"))
            {
                return dialAddr;
            }
            else {
                int position = dialAddr.IndexOf("@");
                return dialAddr.Substring(0, position);
            }
        }

        private string getUnregisterDialingAddr(string dailAddr) {
            Helpers.SipSetting sipSetting = EasyVideoWin.Helpers.Utils.GetSipSetting();
            string transport = sipSetting.TransportProtocol;
            string port = "";
            if ("TLS".Equals(transport))
            {
                port = ":5061";
            }
            if (string.IsNullOrEmpty(transport))
            {
                transport = "TCP";
            }

            return "sip:" + dailAddr + port + ";transport=" + transport.ToLower();
        }

        /// <summary>
        /// Run at each new dial and on hang-up, so a push sent during an earlier attempt does not
        /// suppress the push for the next one.
        /// </summary>
        private void ResetRetryFlags() {
            _dialErrorMessage = "";
            _hasPushedMessage = false;
        }

        /// <summary>
        /// Re-dials the same address and media type, passing true as the last dial argument where
        /// DialOut passes false. A push invite is attempted first unless one has already succeeded.
        /// </summary>
        private void Redial()
        {
            log.Info("CallController::Redial redialing ............");
            _dialErrorMessage = "";
            if (!_hasPushedMessage) {
                log.Info("CallController::Going to send out an PUSH notification message");
                PushInviteMesage();
            }

            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.dialOutCall(DialingAddr, !AudioOnlyCall, true);
            });
        }

        /// <summary>
        /// Only requests cancellation. A DoWork body already running is not interrupted, so its
        /// completion handler can still run.
        /// </summary>
        private void CancelWorkers()
        {
            if (_getUserWorker != null && _getUserWorker.WorkerSupportsCancellation)
            {
                _getUserWorker.CancelAsync();
            }
            if (_pushWorker != null && _pushWorker.WorkerSupportsCancellation)
            {
                _pushWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Two chained workers. The first resolves DialingAddr to a contact record off the UI
        /// thread; its completion builds the push request and starts the second worker, which calls
        /// the push service.
        /// </summary>
        private void PushInviteMesage()
        {
            // Earlier lookups or pushes are cancelled first so a redial does not leave two pushes
            // in flight.
            CancelWorkers();
            _getUserWorker = new BackgroundWorker();
            _getUserWorker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                WebCastUserData user;
                // When no contact matches, Result stays null and the completion handler only logs
                // "null result".
                if (ContactManager.Instance.GetUserDataByCallNumber(DialingAddr, out user))
                {
                    e.Result = user;                    
                }
                else {
                    log.Info("cannot find user information to push message!");
                }
            };

            _getUserWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if (e.Cancelled)
                {

                }
                else
                {
                    if (e.Error != null)
                    {
                        log.ErrorFormat("failed to GetUserDataByCallNumber {0}, exception: {1}", DialingAddr, e.Error);
                    }
                    else if (e.Result != null)
                    {
                        WebCastUserData user = e.Result as WebCastUserData;

                        // The Unix epoch is converted to local time so that subtracting local Now
                        // yields milliseconds since the epoch for launchTime.
                        System.DateTime startTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                        var pushRest = new PushRest
                        {
                            receiverUserId = user.id,
                            launchTime = (long)(DateTime.Now - startTime).TotalMilliseconds,
                            videoCall = !AudioOnlyCall
                        };

                        _pushWorker = new BackgroundWorker();
                        _pushWorker.DoWork += (object workerSender, DoWorkEventArgs workerE) =>
                        {
                            try
                            {
                                // Exceptions are caught and logged here, so Error stays null and a
                                // failed request shows up as a null Result.
                                workerE.Result = RcmApiManager.Instance.PushService(pushRest, this.handlePushMsgErrMsg);
                            }
                            catch (Exception ex)
                            {
                                log.Info("CallController::PushInviteMesage - Exception " + ex.ToString());
                            }
                        };

                        _pushWorker.RunWorkerCompleted += (object workerSender, RunWorkerCompletedEventArgs workerE) =>
                        {
                            if (workerE.Cancelled)
                            {

                            }
                            else
                            {
                                if (workerE.Error != null)
                                {
                                    log.ErrorFormat("failed to push invite message to user, whose id is {0}, exception: {1}", user.id, workerE.Error);
                                }
                                if (workerE.Result != null)
                                {
                                    var result = workerE.Result as ResultRest;
                                    log.Info("CallController::PushInviteMesage - Result is " + result.ToString());
                                    // Only a literal "ok" result marks the push as delivered; any
                                    // other answer lets the next Redial try again.
                                    if ("ok".Equals(result.result))
                                    {
                                        _hasPushedMessage = true;
                                    }
                                }
                            }
                        };
                        _pushWorker.WorkerSupportsCancellation = true;
                        try
                        {
                            _pushWorker.RunWorkerAsync();
                        }
                        catch (Exception ex)
                        {
                            log.Info("CallController::PushInviteMesage - Exception - " + ex.ToString());
                        }
                    }
                    else {
                        log.Info("CallController::PushInviteMesage - null result");
                    }
                }
            };
            _getUserWorker.WorkerSupportsCancellation = true;
            _getUserWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Hangs up locally: pending lookups and retries are cancelled and the retry flags cleared,
        /// then the SDK hang-up is queued. Ended is set at once, without waiting for the SDK.
        /// </summary>
        public void TerminateCall(string addr)
        {
            log.Info("Stop the call!");
            CancelWorkers();
            StopRetryTimer();
            ResetRetryFlags();
            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                SdkWrapper.SdkWrapper.Instance.terminateCall(addr);
            });

            CurrentCallStatus = CallStatus.Ended;
        }

        /// <summary>
        /// Returns true as soon as either the receive or the send loss of the audio, video or
        /// content stream is above 15; a rate of exactly 15 does not count. Later streams are not
        /// queried once one matches.
        /// </summary>
        public bool greatOrEqual_15_PacketLossRate()
        {
            StreamStats audioStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeAudio);
            if ((audioStat.recv_loss_reate > 15) || (audioStat.sender_loss_rate > 15))
            {
                return true;
            }

            StreamStats videoStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeVideo);
            if ((videoStat.recv_loss_reate > 15) || (videoStat.sender_loss_rate > 15))
            {
                return true;
            }

            StreamStats contentStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeContent);
            if ((contentStat.recv_loss_reate > 15) || (contentStat.sender_loss_rate > 15))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rates each stream by its worse direction and returns the lowest level, 1 being the
        /// heaviest loss. Example: audio 3%, video 12% and content 0% give levels 5, 3 and 5, so
        /// the result is 3.
        /// </summary>
        public int GetMax_PacketLossRate()
        {
            StreamStats audioStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeAudio);
            var rate = (audioStat.recv_loss_reate >= audioStat.sender_loss_rate) ? audioStat.recv_loss_reate : audioStat.sender_loss_rate;
            int audioLevel = GetPacketLossRateLevel(rate);

            StreamStats videoStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeVideo);
            rate = (videoStat.recv_loss_reate >= videoStat.sender_loss_rate) ? videoStat.recv_loss_reate : videoStat.sender_loss_rate;
            int videoLevel = GetPacketLossRateLevel(rate);


            StreamStats contentStat = SdkWrapper.SdkWrapper.Instance.getCallStats(LinphoneStreamType.LinphoneStreamTypeContent);
            rate = (contentStat.recv_loss_reate >= contentStat.sender_loss_rate) ? contentStat.recv_loss_reate : contentStat.sender_loss_rate;
            int contentLevel = GetPacketLossRateLevel(rate);

            var minValue = (audioLevel <= videoLevel) ? audioLevel : videoLevel;
            return (minValue <= contentLevel) ? minValue : contentLevel;
        }

        /// <summary>
        /// Maps a loss percentage to a level from 1 to 5: 30 or more gives 1, 20 to 30 gives 2, 10
        /// to 20 gives 3, 5 to 10 gives 4, and anything lower gives 5.
        /// </summary>
        int GetPacketLossRateLevel(float rate)
        {
            if (rate >= 30)
                return 1;
            else if (rate >= 20 && rate < 30)
                return 2;
            else if (rate >= 10 && rate < 20)
                return 3;
            else if (rate >= 5 && rate < 10)
                return 4;
            else
                return 5;
        }

        /// <summary>
        /// Reads the registration state back from the SDK instead of from the event arguments.
        /// </summary>
        void OnRegisterStatusChanged(object sender, EventArgs e)
        {
            RegisterStatus = SdkWrapper.SdkWrapper.Instance.isSipRegistered;
        }

        /// <summary>
        /// Copies the handler first so that an unsubscribe on another thread cannot null it between
        /// the check and the call.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void AcceptVideoCall()
        {
            SdkWrapper.SdkWrapper.Instance.acceptCall(DialingAddr, true);
        }

        public void AcceptAudioCall()
        {
            SdkWrapper.SdkWrapper.Instance.acceptCall(DialingAddr, false);
        }

        public void MuteMic()
        {
            SdkWrapper.SdkWrapper.Instance.muteMic(true);
        }

        public void UnmuteMic()
        {
            SdkWrapper.SdkWrapper.Instance.muteMic(false);
        }

        public void SuspendLocalVideo()
        {
            SdkWrapper.SdkWrapper.Instance.muteLocalVideo(true);
        }

        public void ResumeLocalVideo()
        {
            SdkWrapper.SdkWrapper.Instance.muteLocalVideo(false);
        }

        public float GetCallQuality()
        {
            return SdkWrapper.SdkWrapper.Instance.getCallQuality();
        }

        public int SetVideoWindowId(IntPtr handle)
        {
            return SdkWrapper.SdkWrapper.Instance.setVideoWindowId(handle);
        }

        public int SetContentWindowId(IntPtr handle)
        {
            return SdkWrapper.SdkWrapper.Instance.setContentWindowId(handle);
        }

        public int SetPreviewWindowId(IntPtr handle)
        {
            return SdkWrapper.SdkWrapper.Instance.setPreviewWindowId(handle);
        }

        public void UpdateUserImage(string background, string front)
        {
            SdkWrapper.SdkWrapper.Instance.updateUserImage(background, front);
        }

        public void UpdateCall()
        {
            SdkWrapper.SdkWrapper.Instance.updateCall();
        }

        public List<CallLogItem> GetCallHistory()
        {
            return SdkWrapper.SdkWrapper.Instance.getCallHistroy();
        }

        public void RemoveCallHistory(string address){
            SdkWrapper.SdkWrapper.Instance.removeCallHistory(address);
        }

        /// <summary>
        /// Blocks the caller. After the first request it retries every 1.5 seconds while the result
        /// is null and handleAcsErrMsg has set the retry flag. The flag is cleared once the retry
        /// count passes 10, so at most 11 retries follow the first request.
        /// </summary>
        public void GetAcsInfo()
        {
            string conferenceNumber = DialingAddr;
            // For an incoming point-to-point call the dialled address is the caller's, so this
            // terminal's own SIP user name is looked up instead.
            if (_isP2pCall && CallDirection == CallDirectionType.DialIn)
            {
                conferenceNumber = LoginManager.Instance.LoginResult.terminalProfile.sipUserName;
            }
            log.InfoFormat("ACS: Getting info for whiteboard on server: {0}, conference number: {1}", RcmApiManager.Instance.UcmIp , conferenceNumber);
            log.InfoFormat("ACS: _isP2pCall = {0}, CallDirection = {1} ", _isP2pCall, CallDirection);
            acsInfo = RcmApiManager.Instance.GetAcsInfoByCallNumber(conferenceNumber, this.handleAcsErrMsg);
            int retryCount = 0;
            while (acsInfo == null && _retryToGetAcsInfo)
            {
                retryCount++;
                log.InfoFormat("get acsInfo failed, retry count:{0}", retryCount);
                Thread.Sleep(1500);
                acsInfo = RcmApiManager.Instance.GetAcsInfoByCallNumber(conferenceNumber, this.handleAcsErrMsg);
                // The error handler sets the flag back to true after each failed request; clearing
                // it here, after that request, is what ends the loop.
                if (retryCount > 10) _retryToGetAcsInfo = false;
            }
            log.DebugFormat("Get acs info from UCM:{0}", acsInfo != null ? acsInfo.toString() : null);
        }

        /// <summary>
        /// Only logs the HTTP status; the push outcome itself is judged from the returned result in
        /// PushInviteMesage.
        /// </summary>
        public void handlePushMsgErrMsg(RestResponse response)
        {
            log.Info("CallController::handlePushMsgErrMsg - Status Code " + response.StatusCode.ToString());
        }

        /// <summary>
        /// Error callback for the ACS request. It logs the server's error info, refreshes the login
        /// token when the error code is UCM_ERR_INVALID_TOKEN, then clears acsInfo and arms the
        /// retry flag for GetAcsInfo.
        /// </summary>
        public void handleAcsErrMsg(RestResponse response)
        {
            if (string.IsNullOrEmpty(response.Content))
            {
                log.ErrorFormat("Request to remote server error, status code:{0}", response.StatusCode);
            }
            else
            {
                ErrorMessageRest errorResp = JsonConvert.DeserializeObject<ErrorMessageRest>(response.Content);
                log.ErrorFormat("Get ACS token failed for {0}", errorResp.errorInfo);
                if (errorResp.errorCode == ErrorMessageRest.UCM_ERR_INVALID_TOKEN)
                {
                    LoginManager.Instance.refreshLoginToken();
                }
            }
            _retryToGetAcsInfo = true;
            log.Error("Request ACS info failed, clear acsInfo.");
            acsInfo = null;
        }

        /// <summary>
        /// A number counts as an IP-style address when it contains '@' or "##" or passes the IP
        /// check. Example: "1001" gives false unless IPCheck accepts it, "1001@host" gives true,
        /// and null or empty gives false.
        /// </summary>
        public bool IsCallNumberIPMode(string callNumber){
            if(string.IsNullOrEmpty(callNumber)){
                return false;
            }else if(callNumber.Contains("@") || callNumber.Contains("##") || EasyVideoWin.Helpers.Utils.IPCheck(callNumber)){
                return true;
            }else{
                return false;
            }
        }
    }


}
