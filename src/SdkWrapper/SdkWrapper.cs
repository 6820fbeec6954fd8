/*
 * Wraps the native video-call engine in EasyVideoWinSdk.dll as one process-wide instance. P/Invoke
 * declarations are paired with public methods that log and forward each request, and managed
 * handlers receive the engine's callbacks. sdkInitialize must run first: it stores the six
 * callback delegates in fields, hands them to the engine before calling its initialize entry, and
 * subscribes to system network events. Engine callbacks set isSdkWrapperReady and isSipRegistered
 * and raise the CallStatusChanged, RegisterStatusChanged and MuteSpeakingDetected events. Changes
 * in network availability and interface status are passed back into the engine's SIP reachability.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Management;
using log4net;
using System.Net.NetworkInformation;
using EasyVideoWin.Helpers;
using System.Reflection;
using System.Text;

namespace EasyVideoWin.SdkWrapper
{
    /// <summary>
    /// The constructor is private and the single instance is created by the static initializer of
    /// _instance, so every caller shares the same callback fields, flags and interface-status
    /// dictionary through Instance.
    /// </summary>
    internal class SdkWrapper
    {
        /// <summary>
        /// These delegate types describe the signatures the engine calls back with; a call-state
        /// change arrives as a raw pointer to an SDKCallStateParams structure, not as separate
        /// arguments.
        /// </summary>
        public delegate void global_state_changed(LinphoneGlobalState state, string message);
        public delegate void registration_state_changed(LinphoneRegistrationState rstate, string message);
        public delegate void call_state_changed(IntPtr callParamPtr);
        public delegate void auth_info_requestd(string realm, string username, string domain);
        public delegate void network_reachable(bool reachable);
        public delegate void mute_speaking_detected();

        private SdkWrapper() { }

        /// <summary>
        /// The callback delegates are kept in instance fields so they stay reachable for the life
        /// of the singleton; a delegate passed to native code only as a temporary could be
        /// garbage-collected while the engine still holds its function pointer.
        /// </summary>
        private global_state_changed gscallback;
        private registration_state_changed rscallback;
        private call_state_changed cscallback;
        private auth_info_requestd authCallback;
        private network_reachable networkReachableCallback;

        private readonly static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private mute_speaking_detected muteSpeakingDetected;

        /// <summary>
        /// Raised directly from myCall_state_changed for every state except Idle, on whatever
        /// thread the engine uses to deliver the callback.
        /// </summary>
        public EventHandler<SDKCallStateChangeEventArgs> CallStatusChanged;

        public EventHandler MuteSpeakingDetected;

        /// <summary>
        /// Raised with null event args through the call controller's dispatcher, both when
        /// unregistering and when the engine reports a registration transition.
        /// </summary>
        public EventHandler RegisterStatusChanged;
        public static SdkWrapper Instance
        {
            get
            {
                // The instance already exists before the first access, because _instance is
                // assigned in its static field initializer.
                return _instance;
            }
        }

        /// <summary>
        /// Each string marked LPStr is marshaled as a single-byte ANSI string, whatever CharSet
        /// says, because an explicit MarshalAs takes precedence for that parameter.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_initialize(
             [MarshalAs(UnmanagedType.LPStr)] string config_path,
             [MarshalAs(UnmanagedType.LPStr)] string cert_path);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_globalStateChanged_callback(
            global_state_changed functor);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_registrationStateChanged_callback(
            registration_state_changed functor);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_callStateChanged_callback(
            call_state_changed callback);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_authInfoRequested_callback(
            auth_info_requestd callback);

         [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
         static extern int EASY_VIDEO_SDK_API_set_networkReachable_callback(
            network_reachable callback);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_muteSpeakingDetected_callback(
            mute_speaking_detected callback);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_sip_register(
             [MarshalAs(UnmanagedType.LPStr)] string domain,
             [MarshalAs(UnmanagedType.LPStr)] string displayname,
             [MarshalAs(UnmanagedType.LPStr)] string username,
             [MarshalAs(UnmanagedType.LPStr)] string passwd,
             [MarshalAs(UnmanagedType.LPStr)] string protocol);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_dial_out(
            [MarshalAs(UnmanagedType.LPStr)] string address,
            [MarshalAs(UnmanagedType.Bool)] bool isVideoEnabled,
            [MarshalAs(UnmanagedType.Bool)] bool isRetry);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_accept_call(
            [MarshalAs(UnmanagedType.LPStr)] string address,
            [MarshalAs(UnmanagedType.Bool)] bool isVideoEnabled);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_terminate_call(
            [MarshalAs(UnmanagedType.LPStr)] string address);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_video_window_id(IntPtr windowId);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_preview_window_id(IntPtr prewindowId);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_set_content_window_id(IntPtr contentwindowId);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void EASY_VIDEO_SDK_API_mute_mic(
            [MarshalAs(UnmanagedType.Bool)] bool mute);


        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_mic_is_muted();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void EASY_VIDEO_SDK_API_mute_local_video(
            [MarshalAs(UnmanagedType.Bool)] bool mute);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_is_local_video_muted();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_update_user_image(
            [MarshalAs(UnmanagedType.LPStr)]string bpath,
            [MarshalAs(UnmanagedType.LPStr)]string fpath);

        /// <summary>
        /// The caller supplies the output buffer; the engine fills it and returns 0 on success,
        /// which getCallStats checks before reading it.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int EASY_VIDEO_SDK_API_get_stream_stats(LinphoneStreamType streamType, IntPtr streamStats);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern float EASY_VIDEO_SDK_API_get_call_quality();

        /// <summary>
        /// The array is marshaled in and out, so the engine can overwrite the caller's preallocated
        /// slots with device names; getDevices supplies nine slots.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_get_device_list(DeviceType type,
            [In, Out, MarshalAs(UnmanagedType.LPArray)]
            string[] devicelist);

        /// <summary>
        /// The name is passed as a raw pointer, not a string, because setDevice builds its own
        /// NUL-terminated UTF-8 buffer.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        static extern int EASY_VIDEO_SDK_API_set_device(DeviceType type, IntPtr deviceName);

        /// <summary>
        /// Both the returned string and the second slot are set by the engine; getCurrentDevice
        /// returns the slot and only logs the returned string.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern string EASY_VIDEO_SDK_API_get_current_device(DeviceType type,
           [In, Out, MarshalAs(UnmanagedType.LPArray)]
            string[] devicelist);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_control_cam(bool toOpen);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_bandwidth(Int32 _bw);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern Int32 EASY_VIDEO_SDK_API_get_current_bandwidth();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern string EASY_VIDEO_SDK_API_compress_log();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_sip_network_reachable(bool reachable);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_sip_unregister();

        /// <summary>
        /// The engine returns the entry count and, through the out pointer, a contiguous block of
        /// CallLogItem structures, which getCallHistroy frees with FreeCoTaskMem.
        /// </summary>
        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_get_call_history(
            out IntPtr callLogArray);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_update_call();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_start_send_content();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_stop_send_content();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_user_agent(
            [MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string version);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_remove_call_history(
           [MarshalAs(UnmanagedType.LPStr)] string address);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_get_call_rate_by_cpu_level();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_start_mic_meter();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_stop_mic_meter();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern float EASY_VIDEO_SDK_API_get_mic_volume();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_send_content_window_id(int mode, IntPtr ptr);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_request_speak();

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_set_prefer_people_fps(float fps);

        [DllImport("EasyVideoWinSdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern int EASY_VIDEO_SDK_API_enable_1080p(bool enable);

        /// <summary>
        /// Serializes getCallHistroy, so two threads never read and free engine history lists at
        /// the same time.
        /// </summary>
        private object callHistoryLock = new object();
        private static SdkWrapper _instance = new SdkWrapper();
        /// <summary>
        /// Maps interface name to its last seen operational status; it is seeded in sdkInitialize
        /// and compared against on each address-change event.
        /// </summary>
        private IDictionary<string, OperationalStatus> netStatusDict = new Dictionary<string, OperationalStatus>();

        public void sdkInitialize(string path)
        {
            // With a null or empty path, the engine config path falls back to the process's
            // current directory, which can differ from the application's base directory used for
            // the certificate.
            string configPath;
            if (!string.IsNullOrEmpty(path))
            {
                configPath = path;
            }
            else
            {
                configPath = System.Environment.CurrentDirectory;
            }
            // The root certificate is expected as rootca.pem in the application's base directory,
            // joined by plain concatenation.
            string certPath = AppDomain.CurrentDomain.BaseDirectory + @"rootca.pem" ;
            log.Info("start sdk for path=" + path);
            log.Info("certificate path=" + certPath);
            // The delegates are stored before being passed so the fields, not locals, hold the
            // references the engine will call through.
            gscallback = myGlobal_state_changed;
            rscallback = myRegistration_state_changed;
            cscallback = myCall_state_changed;
            authCallback = myAuth_info_requested;
            networkReachableCallback = myNetwork_reachable;
            muteSpeakingDetected = myMute_speaking_detected;
            // All callbacks are registered before the engine is initialized, so events raised
            // during startup, such as the global state reaching On, already reach the handlers.
            EASY_VIDEO_SDK_API_set_globalStateChanged_callback(gscallback);
            EASY_VIDEO_SDK_API_set_registrationStateChanged_callback(rscallback);
            EASY_VIDEO_SDK_API_set_callStateChanged_callback(cscallback);
            EASY_VIDEO_SDK_API_set_authInfoRequested_callback(authCallback);
            EASY_VIDEO_SDK_API_set_networkReachable_callback(networkReachableCallback);
            EASY_VIDEO_SDK_API_set_muteSpeakingDetected_callback(muteSpeakingDetected);
            EASY_VIDEO_SDK_API_initialize(configPath, certPath);
            // Availability changes go to the static NetworkChangeCallback, which updates
            // isNetworkReachable and tells the engine directly.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChangeCallback);
            // The reachability flag starts from the current system state, since the availability
            // event only fires on later changes.
            isNetworkReachable = NetworkInterface.GetIsNetworkAvailable();
            // The dictionary is seeded with the current interfaces, so only later status changes
            // count as changes. Call this method once: a second call would subscribe the handlers
            // again, and Add would throw for names already present. The address handler is
            // subscribed after the seeding, so the two never change the dictionary at once.
            NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var item in fNetworkInterface)
            {
                netStatusDict.Add(item.Name, item.OperationalStatus);
            }
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkAddressChangeCallback);
        }

        public int sipRegister(string domain, string displayname, string username, string passwd, string protocol)
        {
            // The log line leaves out the display name and the password; both are still passed to
            // the engine.
            log.Info("send SDK for sip register: domain: " + domain + ", displayname: , username: " + username +", protocol:" + protocol);
            return EASY_VIDEO_SDK_API_sip_register(domain, displayname, username, passwd, protocol);
        }

        /// <summary>
        /// Clears the local flag and queues a RegisterStatusChanged notification before asking the
        /// engine to unregister, so listeners see the unregistered state even if the engine call
        /// fails.
        /// </summary>
        public int sipUnRegister()
        {
            isSipRegistered = false;
            // Unlike the registration callback, this notifies even when isSipRegistered was
            // already false.
            WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
            {
                this.RegisterStatusChanged.Invoke(this, null);
            });
            return EASY_VIDEO_SDK_API_set_sip_unregister();
        }

        /// <summary>
        /// Set from the engine's registration callbacks and cleared by sipUnRegister; listeners
        /// read it when RegisterStatusChanged fires.
        /// </summary>
        public bool isSipRegistered
        {
            get;
            set;
        }

        /// <summary>
        /// Written by sdkInitialize and NetworkChangeCallback; NetworkAddressChangeCallback does
        /// nothing while it is false.
        /// </summary>
        public bool isNetworkReachable
        {
            get;
            set;
        }

        /// <summary>
        /// Becomes true once the engine reports its global state as On; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool isSdkWrapperReady { get; set; }
        
        public void myGlobal_state_changed(LinphoneGlobalState state, string message)
        {
            // Only LinphoneGlobalOn has an effect; Startup, Configuring and any other state leave
            // the ready flag unchanged, and the message is not used.
            switch (state)
            {
                case LinphoneGlobalState.LinphoneGlobalStartup:
                    break;
                case LinphoneGlobalState.LinphoneGlobalConfiguring:
                    break;
                case LinphoneGlobalState.LinphoneGlobalOn:
                    isSdkWrapperReady = true;
                    break;
            }
        }

        public void myRegistration_state_changed(LinphoneRegistrationState rstate, string message)
        {
            // This flag is set whenever isSipRegistered flips in either direction. Listeners are
            // told only on a transition, so repeated Ok or Failed events do not notify again.
            // Progress leaves the flag as it is.
            bool registrationChanged = false;
            switch (rstate)
            {
                case LinphoneRegistrationState.LinphoneRegistrationOk:
                    log.Info( "Register on sip sever OK.!");
                    if (!isSipRegistered)
                    {
                        registrationChanged = true;
                    }
                    isSipRegistered = true;
                    break;
                case LinphoneRegistrationState.LinphoneRegistrationProgress:
                    log.Warn("sip Registration,"+ rstate + ","+ message);
                    break;
                case LinphoneRegistrationState.LinphoneRegistrationNone:
                case LinphoneRegistrationState.LinphoneRegistrationCleared:
                case LinphoneRegistrationState.LinphoneRegistrationFailed:
                    log.Warn("sip Registration,"+ rstate + ","+ message);
                    if (isSipRegistered)
                    {
                        registrationChanged = true;
                    }
                    isSipRegistered = false;
                    break;
            }
            if (registrationChanged)
            {
                // The notification is queued on the call controller's dispatcher, not raised on
                // the engine's callback thread, and it carries null event args.
                WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                {
                    this.RegisterStatusChanged.Invoke(this, null);
                });
            }
        }

        /// <summary>
        /// The engine passes a pointer to its call parameters; the structure is copied into managed
        /// memory at once, and the pointer is not used after this call.
        /// </summary>
        public void myCall_state_changed(IntPtr callParamPtr)
        {
            var callParam = (SDKCallStateParams)Marshal.PtrToStructure(callParamPtr, typeof(SDKCallStateParams));
            log.Debug("calll state changed: " + callParam.cstate.ToString() + ", message: " + callParam.message + ", address:" + callParam.remoteAddress + ", isContentActive: " + callParam.isContentActive + ", isContentSending: " + callParam.isContentSending);
            // The engine reports flags as integers; any nonzero value counts as true, so 1 and 2
            // both become true.
            bool isContentActive = callParam.isContentActive == 0 ? false : true;
            bool isAudioOnly = callParam.audioOnly == 0 ? false : true;
            bool isContentSending = callParam.isContentSending == 0 ? false : true;
            bool isBigConfMode = callParam.isBigConfMode == 0 ? false : true;
            bool isRemoteMuted = callParam.isRemoteMuted == 0 ? false : true;
            // The reason is forwarded unchanged in the event args.
            LinphoneReason reason = callParam.reason;
            switch (callParam.cstate)
            {
                case LinphoneCallState.LinphoneCallIncomingReceived:
                    break;
                case LinphoneCallState.LinphoneCallEnd:
                    break;

                case LinphoneCallState.LinphoneCallStreamsRunning:
                    break;
                case LinphoneCallState.LinphoneCallConnected:
                    break;
                // Idle is the one state that returns early and raises no event; every other state,
                // listed or not, falls through to CallStatusChanged.
                case LinphoneCallState.LinphoneCallIdle:
                    return;
            }
            // The handler is checked for null before invoking, so call-state callbacks are ignored
            // while no one is subscribed.
            if (this.CallStatusChanged != null)
            {
                this.CallStatusChanged(this, new SDKCallStateChangeEventArgs(callParam.cstate, callParam.message, callParam.remoteAddress, isContentActive, isAudioOnly, isContentSending, isBigConfMode, isRemoteMuted, reason));
            }
        }

        /// <summary>
        /// Only logs the request; no credentials are supplied back to the engine from here.
        /// </summary>
        public void myAuth_info_requested(string realm, string username, string domain)
        {
            log.Info("Reamlm: " + realm + ", username: " + username + ",domain:" + domain);
        }
        public void myNetwork_reachable(bool reachable)
        {

        }
        /// <summary>
        /// Forwards the engine's notice as MuteSpeakingDetected with null args, raised directly on
        /// the calling thread rather than through the dispatcher.
        /// </summary>
        public void myMute_speaking_detected() 
        {
            log.Info("myMute_speaking_detected");
            MuteSpeakingDetected.Invoke(this, null);
        }

        public int dialOutCall(string address, bool isVideoEnabled, bool isRetry)
        {
            log.Info("dial out call address:" + address + ", is video enable：" + isVideoEnabled.ToString() + ", is retry:" + isRetry.ToString());
            // Returns the engine's status code unchanged; isRetry is passed through to the engine.
            return EASY_VIDEO_SDK_API_dial_out(address, isVideoEnabled, isRetry);
        }

        public int acceptCall(string address, bool isVideoEnabled)
        {
            // A null address is replaced by the literal "unknown" before marshaling, so the engine
            // always receives a non-null string.
            if (address == null) address = "unknown";
            return EASY_VIDEO_SDK_API_accept_call(address, isVideoEnabled);
        }

        public int terminateCall(string address)
        {
            log.Info("terminate call address:" + address);
            return EASY_VIDEO_SDK_API_terminate_call(address);
        }

        /// <summary>
        /// The three window-id setters pass native window handles to the engine for remote video,
        /// local preview and received content, and return its status code.
        /// </summary>
        public int setVideoWindowId(IntPtr ptr)
        {
            log.DebugFormat(" Set remote people video window handler: {0}", ptr);
            return EASY_VIDEO_SDK_API_set_video_window_id(ptr);
        }

        public int setPreviewWindowId(IntPtr ptr)
        {
            log.DebugFormat(" Set locate video window handler: {0}", ptr);
            return EASY_VIDEO_SDK_API_set_preview_window_id(ptr);
        }

        public int setContentWindowId(IntPtr ptr)
        {
            log.DebugFormat(" Set receive content window handler: {0}", ptr);
            return EASY_VIDEO_SDK_API_set_content_window_id(ptr);
        }

        public void muteMic(bool mute)
        {
            EASY_VIDEO_SDK_API_mute_mic(mute);
        }
        public bool isMicMuted()
        {
            // Only a return of exactly 1 counts as muted; 0 or any other value yields false.
            // isLocalVideoMuted uses the same test.
            return EASY_VIDEO_SDK_API_mic_is_muted() == 1;
        }

        public void muteLocalVideo(bool mute)
        {
            EASY_VIDEO_SDK_API_mute_local_video(mute);
        }

        public bool isLocalVideoMuted()
        {
            return EASY_VIDEO_SDK_API_is_local_video_muted() == 1;
        }

        
        /// <summary>
        /// Returns the engine's statistics for one stream type, or a default StreamStats if the
        /// engine reports failure or the buffer cannot be read.
        /// </summary>
        public StreamStats getCallStats(LinphoneStreamType stype)
        {
            StreamStats stats;
            // The buffer is sized to the managed layout of StreamStats, and it is freed after both
            // the success and the failure path.
            IntPtr statsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(StreamStats)));
            int re = EASY_VIDEO_SDK_API_get_stream_stats(stype, statsPtr);
            if (re == 0)
            {
                try
                {
                    // After the whole structure is copied, the four string fields are read again
                    // from the raw buffer as NUL-terminated UTF-16 text at byte offsets 0, 64, 128
                    // and 160, overwriting what PtrToStructure produced.
                    stats = (StreamStats)Marshal.PtrToStructure(statsPtr, typeof(StreamStats));
                    stats.sendVideoSize = Marshal.PtrToStringUni(statsPtr);
                    stats.recvVideoSize = Marshal.PtrToStringUni(statsPtr + 64);
                    stats.streamType = Marshal.PtrToStringUni(statsPtr + 128);
                    stats.codec = Marshal.PtrToStringUni(statsPtr + 160);
                }
                catch (Exception ex)
                {
                    log.Info("getCallStats: we get exception here:" + ex.Message + ", stype = " + stype + " , statsPtr= " + statsPtr);
                    //prevend app crash here.
                    stats = new StreamStats();
                }
            }
            else
            {
                stats = new StreamStats();
                // The return code is appended directly after the stream type with no separator in
                // this log line.
                log.Info("getCallStats: stype " + stype + re + "\n");
            }
            Marshal.FreeCoTaskMem(statsPtr);
            return stats;
        }

        public void updateUserImage(string background, string front)
        {
            log.Info("Set back ground picture path:" + background + ", front header path:" + front);
            // The engine's return code is ignored; nothing tells the caller whether the images
            // were applied.
            EASY_VIDEO_SDK_API_update_user_image(background, front);
        }

        public float getCallQuality()
        {
            return EASY_VIDEO_SDK_API_get_call_quality();
        }

        public string[] getDevices(DeviceType type)
        {
           // Nine empty slots are preallocated because the engine writes into the caller's array;
           // at most nine device names can come back, and unused slots stay empty.
           string[] deviceList = new string[] { "", "", "", "", "", "", "", "", "" };
            int re = EASY_VIDEO_SDK_API_get_device_list(type, deviceList);
            log.Info(" device " + type.ToString() + " list:");
            // Names are logged only on success, but the array is returned either way, so a caller
            // can get nine empty strings on failure.
            if (re == 0)
            {
                foreach (var item in deviceList)
                    log.Info(" Get device name: " + item);
            }
            return deviceList;
        }

        public void setDevice(DeviceType type, string deviceName)
        {
            log.Info("Set device name:" + deviceName);
            //add \0 in the end.
            string devName = deviceName + '\0';
            // The name is converted to UTF-8 by hand so non-ASCII device names keep their bytes,
            // which an ANSI conversion could lose. For "Mic" the buffer is 4D 69 63 00: the
            // appended '\0' encodes to one zero byte, and the final assignment keeps that last
            // byte zero.
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] encodedBytes = utf8.GetBytes(devName);
            encodedBytes[encodedBytes.Length - 1] = 0;
            IntPtr input = Marshal.AllocCoTaskMem(encodedBytes.Length);
            Marshal.Copy(encodedBytes, 0, input, encodedBytes.Length);
            EASY_VIDEO_SDK_API_set_device(type, input);
            // The unmanaged copy is released as soon as the engine call returns.
            Marshal.FreeCoTaskMem(input);
        }

        public string getCurrentDevice(DeviceType type)
        {
            // Two slots are preallocated for the engine to write into; only the first is returned.
            string[] deviceList = new string[] { "", "" };
            string device = EASY_VIDEO_SDK_API_get_current_device(type, deviceList);
            log.Info("Current device:" + device + "\n" + deviceList[0]);
            return deviceList[0];
        }

        public Int32 getCurrentBandwidth()
        {
            return EASY_VIDEO_SDK_API_get_current_bandwidth();
        }

        public void setBandwidth(Int32 bw)
        {
            EASY_VIDEO_SDK_API_set_bandwidth(bw);
        }

        public int diagnostic()
        {
            // The engine compresses its logs and returns the archive's path; a null path ends the
            // method with 1 before any dialog is shown.
            string zipFile = EASY_VIDEO_SDK_API_compress_log();
            if (zipFile == null) return 1;
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog.Title = "保存日志文件";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "文件后缀 (*.gz)|*.GZ|所有文件 (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.FileName = "velbeTeclog.gz";
            // The archive is copied to the chosen file, overwriting any existing one; cancelling
            // the dialog also returns 0, the same as saving.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.IO.File.Copy(zipFile, saveFileDialog.FileName, true);
            }
            
            return 0;
        }

        /// <summary>
        /// Both camera methods call control_cam with a fixed flag and ignore its return code.
        /// </summary>
        public void closeCam()
        {
            EASY_VIDEO_SDK_API_control_cam(false);
        }

        public void openCam()
        {
            EASY_VIDEO_SDK_API_control_cam(true);
        }

        
        /// <summary>
        /// Runs on each system address change. While the network is reachable, it compares every
        /// interface's status against netStatusDict and, if any status changed or a new interface
        /// appeared, toggles the engine's SIP reachability off and on to make it react to the new
        /// network.
        /// </summary>
        private void NetworkAddressChangeCallback(object sender, EventArgs e)
        {
            bool needResetSipStatus = false;
            if (SdkWrapper.Instance.isNetworkReachable)
            {
                NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
                // Interfaces that have disappeared are not removed from the dictionary; only
                // present interfaces are compared and recorded. For example, a Wi-Fi entry going
                // from Up to Down is updated in place and triggers the reset.
                foreach (var item in fNetworkInterface)
                {
                    log.Debug("Network interface: " + item.Name + " is " + item.OperationalStatus);
                    if (netStatusDict.ContainsKey(item.Name))
                    {
                        if (netStatusDict[item.Name] != item.OperationalStatus)
                        {
                            netStatusDict[item.Name] = item.OperationalStatus;
                            needResetSipStatus = true;
                        }
                    }
                    else
                    {
                        netStatusDict.Add(item.Name, item.OperationalStatus);
                        needResetSipStatus = true;
                    }
                }
                if (needResetSipStatus)
                {
                    log.Debug("Network changed we call set set_sip_network_reachable!");
                    // The false/true pair is sent even when the interface that changed is not the
                    // one SIP uses.
                    EASY_VIDEO_SDK_API_set_sip_network_reachable(false);
                    EASY_VIDEO_SDK_API_set_sip_network_reachable(true);
                }
            }
        }
        /// <summary>
        /// Static because it is attached as a plain handler; it reaches the state through Instance
        /// and forwards the new availability to the engine unchanged.
        /// </summary>
        private static void NetworkChangeCallback(object sender, EventArgs e)
        {
            // The cast relies on NetworkAvailabilityChanged always delivering
            // NetworkAvailabilityEventArgs.
            var ev = (NetworkAvailabilityEventArgs)e;
            SdkWrapper.Instance.isNetworkReachable = ev.IsAvailable;
            EASY_VIDEO_SDK_API_set_sip_network_reachable(ev.IsAvailable);
        }

        public List<CallLogItem> getCallHistroy()
        {
            // History reads are serialized on callHistoryLock. If the engine reports no entries or
            // an exception occurs, the list returned holds whatever valid entries were read so far,
            // possibly none.
            lock (callHistoryLock)
            {
                List<CallLogItem> logList = new List<CallLogItem>();
                // The engine hands back a list it allocated, which is freed here once it is read.
                IntPtr histroyListPtr = IntPtr.Zero;
                try
                {
                    int size = EASY_VIDEO_SDK_API_get_call_history(out histroyListPtr);
                    // For a count of zero or less the loop is skipped, and the pointer, possibly
                    // still IntPtr.Zero, is passed to FreeCoTaskMem, which does nothing for zero.
                    if (0 < size)
                    {
                        IntPtr logListPtr = histroyListPtr;
                        for (int index = 0; index < size; index++)
                        {
                            CallLogItem item = (CallLogItem)Marshal.PtrToStructure(logListPtr, typeof(CallLogItem));
                            // An entry is dropped if its far-end number is empty, isVideoCall is
                            // outside -1..2, startTime is beyond the largest DateTime as a UTC
                            // file time, directory is above 2, or duration exceeds 604800 seconds,
                            // which is 3600*24*7, one week.
                            if (String.IsNullOrEmpty(item.farEndCallNumber) || item.isVideoCall > 2 || item.isVideoCall < -1
                                || item.startTime > (ulong)DateTime.MaxValue.ToFileTimeUtc() || item.directory > 2 || item.duration > 3600 * 24 * 7)
                            {
                                log.Error("get empty call log here:" + item);
                                // The pointer advances by one structure size on the skip path too,
                                // so later entries stay aligned with the engine's array.
                                logListPtr = logListPtr + Marshal.SizeOf<CallLogItem>(item);
                                continue;
                        }
                            logList.Add(item);
                            logListPtr = logListPtr + Marshal.SizeOf<CallLogItem>(item);
                        }
                    }
                    // The engine's block is freed only after the loop completes; the lock keeps
                    // this read-then-free sequence from overlapping with another call.
                    Marshal.FreeCoTaskMem(histroyListPtr);
                }
                catch (Exception ex)
                {
                    log.Error(" Get Call history met exception:" + ex.Message);
                }
                return logList;
            }
        }

        public void updateCall()
        {
            EASY_VIDEO_SDK_API_update_call();
        }
        public void startSendContent()
        {
            log.InfoFormat("start sending content!");
            EASY_VIDEO_SDK_API_start_send_content();
        }
        public void stopSendContent()
        {
            log.InfoFormat("stop sending content!");
            // The content window is reset to mode 0 with a null handle before sending stops.
            EASY_VIDEO_SDK_API_set_send_content_window_id(0, IntPtr.Zero);
            EASY_VIDEO_SDK_API_stop_send_content();
        }

        /// <summary>
        /// The two strings are marshaled as ANSI and handed to the engine as its user-agent name
        /// and version.
        /// </summary>
        public void setUserAgent(string userAgentName, string version)
        {
            EASY_VIDEO_SDK_API_set_user_agent(userAgentName, version);
        }

        public void removeCallHistory(string address)
        {
            // Deletes the engine's history entries for the address; the result code is not
            // returned, and callHistoryLock is not taken here.
            EASY_VIDEO_SDK_API_remove_call_history(address);
        }

        /// <summary>
        /// Passes through the engine's value unchanged; what the integer means is defined by the
        /// engine.
        /// </summary>
        public int getCallRateByCpuLevel()
        {
            return EASY_VIDEO_SDK_API_get_call_rate_by_cpu_level();
        }

        /// <summary>
        /// Once the meter is started, getMicVolume returns the engine's current reading as a float;
        /// stopMicMeter ends it.
        /// </summary>
        public void startMicMeter()
        {
            EASY_VIDEO_SDK_API_start_mic_meter();
        }
        public void stopMicMeter()
        {
            EASY_VIDEO_SDK_API_stop_mic_meter();
        }
        public float getMicVolume()
        {
            return EASY_VIDEO_SDK_API_get_mic_volume();
        }
        /// <summary>
        /// mode and the window handle go to the engine unchanged; stopSendContent uses the same
        /// entry with 0 and a null handle.
        /// </summary>
        public void setSendContentWindowId(int mode, IntPtr ptr)
        {
            EASY_VIDEO_SDK_API_set_send_content_window_id(mode, ptr);
        }
        public void requestSpeak()
        {
            EASY_VIDEO_SDK_API_request_speak();
        }
        /// <summary>
        /// The preferred frame rate is forwarded as a float, and the engine's result code is
        /// ignored.
        /// </summary>
        public void setPeopleFps(float fps)
        {
            EASY_VIDEO_SDK_API_set_prefer_people_fps(fps);
        }
        public void enable1080p(bool enable)
        {
            EASY_VIDEO_SDK_API_enable_1080p(enable);
        }
    }
}
