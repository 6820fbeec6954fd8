/*
 * Keeps the signed-in user's session in one process-wide instance. It resolves the server address,
 * sends the sign-in request on a background worker, copies the returned profile into
 * change-notifying properties and stores the credentials for later automatic sign-in. Every
 * property setter raises PropertyChanged, and the instance listens to its own event so that moving
 * to NotLogin or LoginSkipped stops the token refresh timer. After a successful sign-in the timer
 * is enabled and repeats the sign-in every 30 seconds with the stored credentials to replace
 * LoginToken. Logout calls the server only from LoggedIn, and the avatar file name is built from
 * the current LoginToken.
 */
using CefSharp;
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.View;
using EasyVideoWin.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;

namespace EasyVideoWin.Model
{
    /// <summary>
    /// The constructor is private, so Instance is the only object; views bind to its properties
    /// through INotifyPropertyChanged.
    /// </summary>
    internal class LoginManager : INotifyPropertyChanged
    {
        #region Declare Member variables
        /// <summary>
        /// The logger is named after the declaring type, found through reflection on the current
        /// method.
        /// </summary>
        readonly log4net.ILog log =
               log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Backgroud Workers
        /// <summary>
        /// Holds the most recent asynchronous avatar worker, so a later download or Logout can
        /// request its cancellation.
        /// </summary>
        private BackgroundWorker downloadHeaderImageWorker;
        /// <summary>
        /// Both login and refreshLoginToken assign this field, so CancelLoginWorker acts on
        /// whichever worker was created last.
        /// </summary>
        private BackgroundWorker loginWorker;
        #endregion

        #region Timers
        //reflesh token per 30s
        private volatile System.Timers.Timer _refreshTokenTimer = null;
        #endregion

        #region properities - Login Result
        /// <summary>
        /// Starts as NotLogin and is changed only through CurrentLoginStatus, so that persistence,
        /// token clearing and notification all run.
        /// </summary>
        private LoginStatus _loginStatus;
        private string _loginToken;
        private string _email;
        private string _cellphone;
        private string _telephone;
        private string _imageURL;
        /// <summary>
        /// Writing this public field directly bypasses IsNeedUrlJoinConf and raises no
        /// notification.
        /// </summary>
        public Boolean _isNeedUrlJoinConf = false;
        #endregion

        #region properities - Login User
        private string _callNumber;
        private string _name;
        private string _id;
        private string _displayName;

        /// <summary>
        /// The SIP fields are filled from the profile in the sign-in completion handler.
        /// </summary>
        private string _sipUserName;
        private string _sipAuthName;
        private string _sipPwd;
        private string _vmr;
        
        #endregion
        #endregion

        #region initial Login Manager
        /// <summary>
        /// Runs once, from the static field initializer of _instance.
        /// </summary>
        private LoginManager()
        {
            _loginStatus = LoginStatus.NotLogin;

            // Judge if the conference to join is set by url
                string serverIp = Utils.GetUrlJoinConfServerAddress();
                // A conference join by URL needs both a server address and a conference id. The
                // property is set before any handler is attached, including this instance's own.
                string confNum = Utils.GetUrlJoinConfId();
                if (!string.IsNullOrEmpty(serverIp) && !string.IsNullOrEmpty(confNum))
                    IsNeedUrlJoinConf = true;
 
            // Log initial messages
            log.DebugFormat("New login manager instance, hash code: {0}", this.GetHashCode());

            //Initial Timer
            _refreshTokenTimer = new System.Timers.Timer();
            // The timer stays off until LoginSuccessToSaveData enables it. Elapsed is raised on a
            // thread-pool thread, not on the UI thread.
            _refreshTokenTimer.Elapsed += OnRefreshTokenTimeOut;

            // The interval is 30,000 ms. AutoReset keeps its default, so the timer fires
            // repeatedly while Enabled is true.
            _refreshTokenTimer.Interval = 30 * 1000;//default 30s

            //bind properities change event
            this.PropertyChanged += OnLoginStatusChanged;
        }
        
        //be called if data property value changes
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check lets setters run before anyone has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Singleton Instance
        public static LoginManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Created eagerly when the type is first used, so the constructor's URL check and timer
        /// setup run before any caller sees Instance.
        /// </summary>
        private static LoginManager _instance = new LoginManager();
        #endregion

        #region Public Properties
        /// <summary>
        /// Login window reference
        /// </summary>
        public Window LoginWindow { get; set; }

        /// <summary>
        /// GetProfile result
        /// </summary>
        public string ProvisionData{ get; set; }

        /// <summary>
        /// Login result
        /// </summary>
        public LoginResultRest LoginResult { get; set; }
        #endregion

        #region Public WebHTTPRcmApi Properties
        #region properities - Login Result
        public LoginStatus CurrentLoginStatus
        {
            get { return _loginStatus; }
            set
            {
                log.DebugFormat("Current login status, old value={0}, new value={1}", _loginStatus, value);
                // Assigning the same status again does nothing: nothing is persisted and no event
                // is raised.
                if (_loginStatus != value)
                {
                    // The new status is persisted through Utils before the field changes.
                    Utils.SetLoginStatus(value);
                    if(value == LoginStatus.NotLogin)
                    {
                        // The token is cleared before _loginStatus changes, so LoginToken
                        // listeners still see the old status.
                        LoginToken = "";
                    }

                    _loginStatus = value;
                    // This notification drives OnLoginStatusChanged, which may disable the refresh
                    // timer.
                    OnPropertyChanged("CurrentLoginStatus");
                }
            }
        }

        public string LoginToken
        {
            get { return _loginToken; }
            set
            {
                _loginToken = value;
                OnPropertyChanged("LoginToken");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string Cellphone
        {
            get { return _cellphone; }
            set
            {
                _cellphone = value;
                OnPropertyChanged("Cellphone");
            }
        }

        public string Telephone
        {
            get { return _telephone; }
            set
            {
                _telephone = value;
                OnPropertyChanged("Telephone");
            }
        }

        public string ImageURL
        {
            get { return _imageURL; }
            set 
            {
                // The setter raises ImageURL even when the value is unchanged; only the assignment
                // is skipped.
                if (_imageURL != value)
                {
                    _imageURL = value;
                }
                OnPropertyChanged("ImageURL");
            }
        }
        #endregion

        // Judge if need to join conference by url parameter
       public bool IsNeedUrlJoinConf
        {
            get 
            {
                return _isNeedUrlJoinConf;
            }
            set 
            {
                // Unlike most setters here, this one notifies only on a real change.
                if (_isNeedUrlJoinConf != value)
                {
                    _isNeedUrlJoinConf = value;
                    OnPropertyChanged("IsNeedUrlJoinConf");
                }
            }
        }
        #endregion

        #region Public View Functions

        #region Login, logout
        #region user logout
        /// <summary>
        /// CancelAsync only sets CancellationPending; the running request is not interrupted. The
        /// login completion handler checks the flag and then discards the result. A refresh worker
        /// leaves WorkerSupportsCancellation false, so it is not cancelled here.
        /// </summary>
        private void CancelLoginWorker()
        {
            if (loginWorker != null && loginWorker.WorkerSupportsCancellation)
            {
                loginWorker.CancelAsync();
            }
        }
        #endregion

        #region user change the login status
        /*
        * If user logout or skips login, stop reflesh timer.
        */
        private void OnLoginStatusChanged(Object sender, PropertyChangedEventArgs arg)
        {
            // The instance subscribes to its own PropertyChanged, so every other property name is
            // ignored.
            if ("CurrentLoginStatus" != arg.PropertyName)
            {
                return;
            }

            switch (CurrentLoginStatus)
            {
                // Only these two states stop the timer; LoggingIn, LoginFailed and LoggedIn leave
                // it as it is.
                case LoginStatus.NotLogin:
                case LoginStatus.LoginSkipped:
                    _refreshTokenTimer.Enabled = false;
                    break;
            }
        }
        #endregion

        #region Download HeaderImg
        private void CancelDownloadHeaderImageWorker()
        {
            if (downloadHeaderImageWorker != null && downloadHeaderImageWorker.WorkerSupportsCancellation)
            {
                downloadHeaderImageWorker.CancelAsync();
            }
        }

        public void DownloadLoginUserHeaderImageAsync()
        {
            // With no URL, the method returns without cancelling an earlier download.
            if (String.IsNullOrEmpty(_imageURL))
            {
                return;
            }

            CancelDownloadHeaderImageWorker();

            BackgroundWorker downloadLoginUserHeaderImageWorker = new BackgroundWorker();

            downloadLoginUserHeaderImageWorker.DoWork +=
                (object sender, DoWorkEventArgs e) =>
                {
                    // The temporary file sits in the app data folder and is named after the token;
                    // for token "abc" it is "<appdata>\abc_header.jpg".
                    string tmpImagePath = Utils.getAppDataPath() + "\\" + LoginToken + "_header.jpg";

                    bool result =
                        RcmApiManager.Instance.DownloadHeaderAvatar(_imageURL, tmpImagePath);

                    BackgroundWorker worker = sender as BackgroundWorker;

                    if (result)
                    {
                        // Cancellation only skips the copy to the saved avatar path; the temporary
                        // file is still deleted.
                        if (!worker.CancellationPending)
                        {
                            string path = Utils.getCurSavedUserHeaderImgPath();
                            // The third argument overwrites any previously saved avatar.
                            File.Copy(tmpImagePath, path, true);
                        }

                        File.Delete(tmpImagePath);
                    }
                };

            downloadLoginUserHeaderImageWorker.WorkerSupportsCancellation = true;

            downloadLoginUserHeaderImageWorker.RunWorkerAsync();

            // The worker is stored after it starts, so the next call or Logout can cancel it.
            downloadHeaderImageWorker = downloadLoginUserHeaderImageWorker;
        }

        /// <summary>
        /// Synchronous version that runs on the caller's thread. It cancels a pending asynchronous
        /// download but has no cancellation check of its own.
        /// </summary>
        public void DownloadLoginUserHeaderImage()
        {
            if (String.IsNullOrEmpty(_imageURL))
            {
                return;
            }

            CancelDownloadHeaderImageWorker();

            string tmpImagePath = Utils.getAppDataPath() + "\\" + LoginToken + "_header.jpg";

            bool result =
                RcmApiManager.Instance.DownloadHeaderAvatar(_imageURL, tmpImagePath);

            if (result)
            {
                string path = Utils.getCurSavedUserHeaderImgPath();
                File.Copy(tmpImagePath, path, true);

                File.Delete(tmpImagePath);
            }
        }
        #endregion

        #region login successfully, get login user id, user name, display name
        /// <summary>
        /// This setter and the profile setters below raise their event on every assignment, even
        /// when the value is the same; the sign-in completion handler fills them.
        /// </summary>
        public string CallNumber
        {
            get { return _callNumber; }
            set
            {
                _callNumber = value;
                OnPropertyChanged("CallNumber");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string SipUserName
        {
            get { return _sipUserName; }
            set
            {
                _sipUserName = value;
                OnPropertyChanged("SipUserName");
            }
        }

        public string SipAuthName
        {
            get { return _sipAuthName; }
            set
            {
                _sipAuthName = value;
                OnPropertyChanged("SipAuthName");
            }
        }

        public string SipPwd
        {
            get { return _sipPwd; }
            set
            {
                _sipPwd = value;
                OnPropertyChanged("SipPwd");
            }
        }

        public string Vmr
        {
            get { return _vmr; }
            set
            {
                _vmr = value;
                OnPropertyChanged("Vmr");
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Needs a stored user name, server and password, none blank. Even then it signs in only
        /// when a URL join is pending or auto-login is enabled.
        /// </summary>
        public void TryAutoLogin()
        {
            string userName = Utils.getTmpUserName();
            string serverIp = Utils.getTmpServerDomainIp();
            string pwd = Utils.getPwd();
            if (!String.IsNullOrWhiteSpace(userName)
                    && !String.IsNullOrWhiteSpace(serverIp)
                    && !String.IsNullOrWhiteSpace(pwd))
            {
                // Add judge if it was fresh started
                if(IsNeedUrlJoinConf == true || Utils.isAutoLogin() == true)
                {
                    login(userName, pwd, serverIp);
                }
            }
            else
            {
                // Without stored credentials, a URL join with SIP registration enabled goes
                // straight to LoginSkipped, and the status handler then disables the refresh
                // timer.
                if (IsNeedUrlJoinConf == true)
                {
                    SipSetting curSipSetting = Utils.GetSipSetting();
                    if (curSipSetting.EnableRegistration)
                    {
                        CurrentLoginStatus = LoginStatus.LoginSkipped;
                    }
                }
            }
        }

        public void Logout()
        {
            // Both workers are cancelled first, so a sign-in still in flight drops its result in
            // the completion handler.
            log.InfoFormat("Click the button to Logout app in thread: {0}.", Thread.CurrentThread.ManagedThreadId);
            //Cancel login thread
            CancelLoginWorker();
            //Cancel download thread
            CancelDownloadHeaderImageWorker();

            if (LoginStatus.LoggedIn == CurrentLoginStatus)
            {
                // The server-side cleanup runs only for a confirmed session.
                ContactManager.Instance.ClearWebCastUserList();
                

                // Runs synchronously on the caller's thread. A failure is only logged, and the
                // local status is still reset below.
                ResultRest resultRest = RcmApiManager.Instance.Logout();
                if (resultRest == null || !resultRest.result.Equals("ok"))
                {
                    log.ErrorFormat("fail to logout, id={0}, name={1}, displayName={2}", Id, Name, DisplayName);
                }
            }

            // Setting NotLogin clears LoginToken, persists the status and stops the refresh timer.
            CurrentLoginStatus = LoginStatus.NotLogin;
        }
        #endregion

        #region user press the login button 
        /**
        * Create new thread = login worker to start a new Http login thread.
        * Detect login worker active / close.
        */
        public void login(String userName, String pwd, String domainIp)
        {
            // Calls are ignored unless the status is NotLogin, so a second sign-in from LoggingIn,
            // LoggedIn, LoginFailed or LoginSkipped does nothing.
            if (LoginStatus.NotLogin != CurrentLoginStatus)
            {
                return;
            }

            // Keeps the address as typed, so the saved value is re-resolved on the next sign-in
            // rather than pinned to today's IP.
            string serverDomainAddress = domainIp;
            //validate ip or not
            IPAddress serverIpAddress;

            // A literal IP skips DNS; anything else is treated as a host name.
            if(!IPAddress.TryParse(domainIp, out serverIpAddress))
            {
                // A name with fewer than two dots gets a fixed suffix: "meet" (0 dots) is
                // extended, while "a.b.c" (2 dots) is kept.
                if(Regex.Matches(domainIp, "\\.").Count < 2)
                {
                    domainIp = domainIp + ".conference-server.example";
                }
                try
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(domainIp);
                    // Only the first resolved address is used.
                    domainIp = hostEntry.AddressList[0].ToString();
                }
                catch(Exception)
                {
                    // Resolution failure shows a modal message owned by LoginWindow and returns
                    // with the status still NotLogin. LoginWindow must implement IMessageBoxOwner
                    // for the cast.
                    MessageBoxTip msgBox = new MessageBoxTip((IMessageBoxOwner)this.LoginWindow);
                    msgBox.Owner = this.LoginWindow;
                    msgBox.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"), LanguageUtil.Instance.GetValueByKey("SERVER_IPADDRESS_ERROR"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                    msgBox.ShowDialog();
                    return;
                }
            }

            // The status has not changed yet, so an early return leaves the manager ready for
            // another attempt.
            if (String.IsNullOrEmpty(pwd)
                || String.IsNullOrEmpty(userName)
                || string.IsNullOrEmpty(domainIp))
            {
                return;
            }

            // LoggingIn is set before the worker starts, which makes the guard at the top reject
            // re-entry.
            CurrentLoginStatus = LoginStatus.LoggingIn;

            // Only the SHA-1 hash is sent; the plain password is kept for LoginSuccessToSaveData.
            string loginPassWord = CryptoUtil.Sha1(pwd);

            log.Debug("Prepare a new thread to login");

            //设置语言
             string language = Utils.GetLanguage();
            // "EN_US" maps to "en"; any other setting, including null, maps to "zh".
            language = language == "EN_US" ? "en" : "zh";
            LoginRest loginRest = new LoginRest {account = userName , password = loginPassWord, language = language};
            // The resolved IP is the target for later requests and is reported as ipAddress in
            // saveCurrentLoginTerminalInfo.
            RcmApiManager.Instance.UcmIp = domainIp;

            loginWorker = new BackgroundWorker();

            loginWorker.DoWork +=
                (object sender, DoWorkEventArgs workerE) =>
                {
                    log.DebugFormat("Login thread.");
                    // The Login return value becomes e.Result for the completion handler; null
                    // there counts as failure. The error callback may run off the UI thread, so
                    // the message is shown through LoginWindow's dispatcher.
                    workerE.Result = RcmApiManager.Instance.Login(loginRest,
                        (Exception e) => {
                            // The error prompt is skipped once the status has moved on, for
                            // example after a successful sign-in.
                            if(LoginStatus.NotLogin == Instance.CurrentLoginStatus ||
                            LoginStatus.LoggingIn == Instance.CurrentLoginStatus)
                            {
                                LoginWindow.Dispatcher.Invoke(() =>
                                    {
                                        MessageBoxTip msgBox = new MessageBoxTip((IMessageBoxOwner)this.LoginWindow);
                                        msgBox.Owner = this.LoginWindow;
                                        msgBox.SetTitleAndMsg(LanguageUtil.Instance.GetValueByKey("PROMPT"), LanguageUtil.Instance.GetValueByKey("CAN_NOT_CONNECT_TO_SERVER"), LanguageUtil.Instance.GetValueByKey("CONFIRM"));
                                        msgBox.ShowDialog();
                                });
                            }
                        }, null);
                };

            loginWorker.RunWorkerCompleted +=
                (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    BackgroundWorker worker = sender as BackgroundWorker;

                    // Set by Logout through CancelLoginWorker. Logout already set NotLogin, so
                    // only the progress dialog needs closing.
                    if (worker.CancellationPending)
                    {
                        ProgressDialogLogin.Instance.Hide();
                        return;
                    }

                    // A failed sign-in request (e.g. an answer that is no sign-in result) fails the
                    // sign-in.
                    if (e.Error == null && e.Result != null)
                    {
                        LoginResultRest result = (LoginResultRest)e.Result;

                        // The token is set first because DownloadLoginUserHeaderImageAsync builds
                        // its temporary file name from it.
                        LoginToken = result.token;

                        #region Get user information from result
                        Email = result.profile.email;
                        Cellphone = result.profile.cellphone;
                        Telephone = result.profile.telephone;

                        CallNumber = result.profile.callNumber;
                        Name = result.profile.name;
                        Id = result.profile.id;
                        DisplayName = result.profile.displayName;

                        SipUserName = result.profile.sipUserName;
                        SipAuthName = result.profile.sipAuthName;
                        SipPwd = result.profile.sipPassword;
                        Vmr = result.profile.vmr;

                        ImageURL = Utils.GetEntireImageUrl(result.profile.imageURL);
                        #endregion

                        // LoginResult and every profile field are filled before LoggedIn is
                        // raised, so status listeners see a complete profile.
                        LoginResult = result;
                        log.DebugFormat("Login successfully. set login status to LoggedIn.");
                        CurrentLoginStatus = LoginStatus.LoggedIn;

                        //Add for call in conference
                        Utils.SetIsConfRunning(false);
                        // Set current conf Id when loginin, avoid invite meet when Call in state
                        Utils.SetRunningConfId("");

                        //Log in to save terminal info.
                        saveCurrentLoginTerminalInfo();

                        // The address is saved as typed, not the resolved IP, together with the
                        // plain password.
                        LoginSuccessToSaveData(userName, pwd, serverDomainAddress);
                        // The picture is saved under the user name stored just above.
                        DownloadLoginUserHeaderImageAsync();
                    }
                    else
                    {
                        CurrentLoginStatus = LoginStatus.LoginFailed;
                    }

                    // Hiding the dialog ends the ShowDialog call that is blocking the end of
                    // login.
                    ProgressDialogLogin.Instance.Hide();
                };

            loginWorker.WorkerSupportsCancellation = true;

            loginWorker.RunWorkerAsync();
            // Blocks the caller until a completion path hides the dialog. RunWorkerCompleted is
            // raised on the synchronization context captured at RunWorkerAsync, which is the UI
            // thread when login is called from there.
            ProgressDialogLogin.Instance.ShowDialog(this.LoginWindow);
        }

        /// <summary>
        /// Registers this device with the server after sign-in, using the OS details that
        /// LogFileCollector gathers.
        /// </summary>
        public void saveCurrentLoginTerminalInfo()
        {
            string pathName = Utils.getAppDataPath();
            LogFileCollector logFileCollector = new LogFileCollector(pathName);
            Dictionary<string, string> info = logFileCollector.GetOSInfo();
            string language = Utils.GetLanguage();
            language = language == "EN_US" ? "en" : "zh";
            // Id must be numeric, or Convert.ToInt32 throws FormatException; a null Id gives 0.
            // The four keys read below must exist in the dictionary, or a KeyNotFoundException is
            // thrown.
            var tr = new TerminalRest
            {
                userId = Convert.ToInt32(Instance.Id),
                platform = info["platform"],
                deviceSN = info["deviceSN"],
                deviceName = info["deviceName"],
                ipAddress = RcmApiManager.Instance.UcmIp,
                loginTime = Utils.DateTimeToStamp(DateTime.Now),
                language = language,
                osVersion = info["osVersion"],
                appVersion = System.Windows.Forms.Application.ProductVersion,
            };

            // Fire-and-forget: there is no completion handler, so the AddTerminal result and any
            // exception from DoWork are not observed.
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += (sender, e) =>
                {
                    RcmApiManager.Instance.AddTerminal(tr);
                };
            bk.RunWorkerAsync();
        }
        
        #region Login successfully, save login userName, pwd, serverIP in profile
        /// <summary>
        /// Saves both the permanent settings and the temporary copies that TryAutoLogin and
        /// refreshLoginToken read back.
        /// </summary>
        private void LoginSuccessToSaveData(string userName, string pwd, string serverIp)
        {
            Utils.setPwd(pwd);
            Utils.setUserName(userName);
            Utils.setServerDomainIp(serverIp);

            Utils.setTmpServerDomainIp(serverIp);
            Utils.setTmpUserName(userName);

             // Enabling the timer starts the 30-second refresh cycle; the status handler turns it
             // off again.
             _refreshTokenTimer.Enabled = true;
        }
        #endregion

        #region Refresh Token

        #region reflesh timer coming
        /// <summary>
        /// Runs on a thread-pool thread for each tick.
        /// </summary>
        private void OnRefreshTokenTimeOut(Object source, ElapsedEventArgs e)
        {
            refreshLoginToken();
        }
        #endregion

        #region refresh token to UCM
        public void refreshLoginToken()
        {
            // Skips the refresh if the timer was disabled between the tick and this call, for
            // example by Logout.
            if(!_refreshTokenTimer.Enabled)
            {
                return;
            }

            // Credentials come from the stored settings, not from the current session fields, and
            // are hashed as in login.
            string userName = Utils.getTmpUserName();
            string pwd = Utils.getPwd();
            string loginPassWord = CryptoUtil.Sha1(pwd);
            //设置语言
            string language = Utils.GetLanguage();
            language = language == "EN_US" ? "en" : "zh";
            LoginRest loginRest = new LoginRest { account = userName, password = loginPassWord, language = language };

            log.DebugFormat("refresh Login token thread.");
            // Replaces the login worker reference, so CancelLoginWorker afterwards targets this
            // refresh worker.
            loginWorker = new BackgroundWorker();
            #region do the refresh token thread job
            loginWorker.DoWork += (object sender, DoWorkEventArgs args) =>
                {
                    try
                    {
                        // Both callbacks only log; a failed refresh leaves the old token and the
                        // status unchanged.
                        LoginResultRest resultRest = RcmApiManager.Instance.Login(loginRest, (Exception e) =>
                        {
                            log.ErrorFormat("refresh UCM token get exception: {0}, {1}", e.Message, e.StackTrace);
                            /*
                            
                             * get exception result
                            
                            */
                        }, (response) =>
                            {
                                // The error body is parsed as ErrorMessageRest only to log its
                                // code and text.
                                ErrorMessageRest error = JsonConvert.DeserializeObject<ErrorMessageRest>(response.Content);
                                log.ErrorFormat("refresh UCM token Get Error response from server: {0}, {1}", error.errorCode, error.errorInfo);
                                /*
                                * get error response from server
                                */
                            });
                        // A null result keeps the previous token.
                        if (resultRest != null)
                        {
                            log.Debug("previouse ucm token before refresh");
                            // The setter raises LoginToken on this worker thread, not on the UI
                            // thread.
                            LoginToken = resultRest.token;
                            log.Debug("refresh ucm token for new token");
                        }
                    }
                    catch(Exception e)
                    {
                        log.ErrorFormat("refresh UCM token get error, convert error message failed for {0},{1}", e.Message, e.StackTrace);
                    }
                };
            #endregion
            loginWorker.RunWorkerAsync();
        }
        #endregion
        #endregion
        #endregion
    }
}
