/*
 * Builds a per-number call history from the call log that CallController returns, on a
 * BackgroundWorker so the caller isn't blocked. RefreshCallHistoryListAsync first requests
 * cancellation of any earlier refresh. It then groups log entries by a normalized call number,
 * fills each group's name and picture from ContactManager, classifies each call's direction and
 * sorts each group newest first. The finished dictionary replaces DictCallHistory as a whole,
 * which raises PropertyChanged, and GetCallHistoryItemByCallNumber reads from that dictionary.
 * CurrentSelectedCallNumber and HideCallHistoryItemDetailedInfo are plain bindable state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using EasyVideoWin.SdkWrapper;

namespace EasyVideoWin.Model
{
    class CallHistoryManager : INotifyPropertyChanged
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created when the type is first used, and Instance always returns this object, though the
        /// public constructor still lets other instances be made.
        /// </summary>
        private static CallHistoryManager _instance = new CallHistoryManager();

        public static CallHistoryManager Instance
        {
            get { return _instance; }
        }

        public CallHistoryManager()
        {

        }

        /// <summary>
        /// Stays null until a refresh completes with a result. A refresh never edits it in place;
        /// it swaps in a new dictionary keyed by the normalized call number.
        /// </summary>
        private Dictionary<String, CallInfoHistoryItemByNumber> _dictCallHistory;

        public Dictionary<String, CallInfoHistoryItemByNumber> DictCallHistory
        {
            get { return _dictCallHistory; }
            // Raises PropertyChanged on every set, even when the same value is assigned again.
            set { _dictCallHistory = value;
                OnPropertyChanged("DictCallHistory");
            }
        }

        private String _currentSelectedCallNumber;

        public String CurrentSelectedCallNumber
        {
            get { return _currentSelectedCallNumber; }
            set { _currentSelectedCallNumber = value;
                OnPropertyChanged("CurrentSelectedCallNumber");
            }
        }

        private bool _hideCallHistoryItemDetailedInfo;

        public bool HideCallHistoryItemDetailedInfo
        {
            get { return _hideCallHistoryItemDetailedInfo; }
            set { _hideCallHistoryItemDetailedInfo = value;
                OnPropertyChanged("HideCallHistoryItemDetailedInfo");
            }
        }


        /// <summary>
        /// Holds the most recent worker so the next refresh can request its cancellation; it is not
        /// cleared when a run finishes.
        /// </summary>
        private BackgroundWorker _refreshWorker = null;

        public void RefreshCallHistoryListAsync()
        {
            // This only requests cancellation. The older run stops at its next loop check, and
            // after the overwrite below only the new worker is tracked.
            CancelRefreshWorker();

            _refreshWorker = new BackgroundWorker();
            _refreshWorker.DoWork += (sender, e) =>
            {
                // Runs on a thread-pool thread, so this SDK call and the contact lookups below
                // stay off the caller's thread.
                List<CallLogItem> callLogList = CallController.Instance.GetCallHistory();
                Dictionary<String, CallInfoHistoryItemByNumber> tempDictionary = new Dictionary<String, CallInfoHistoryItemByNumber>();

                BackgroundWorker backgroundWorker = sender as BackgroundWorker;

                String externalSipServer = null;
                String internalSipServer = null;
                // simpleMode stays true only when not logged in and SIP registration is off or its
                // setting is unavailable; in that mode full addresses are kept as keys.
                bool simpleMode = true;

                if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoggedIn)
                {
                    externalSipServer = LoginManager.Instance.LoginResult.terminalProfile.externalSipServer;
                    internalSipServer = LoginManager.Instance.LoginResult.terminalProfile.internalSipServer;
                    simpleMode = false;
                }
                else
                {
                    Helpers.SipSetting sipSetting = Helpers.Utils.GetSipSetting();
                    if (sipSetting != null && sipSetting.EnableRegistration)
                    {
                        simpleMode = false;
                    }
                }

                for (int i = 0; i < callLogList.Count; ++i)
                {
                    // Checked once per log entry, so a cancel request takes effect before the next
                    // entry is grouped.
                    if (backgroundWorker.CancellationPending)
                    {
                        //If user cancel refresh, I didn't assign any result to DictCallHistory
                        return;
                    }

                    CallLogItem item = callLogList[i];
                    bool existing = false;
                    CallInfoHistoryItemByNumber infoItem;
                    String callNumber = item.farEndCallNumber;
                    CallDirectionStatus status;

                    // Outside simple mode the text from @ onward is dropped, so 1001 and 1001@
                    // followed by any domain share one group; in simple mode the whole string is
                    // the key.
                    if (callNumber.Contains("@"))
                    {
                        var index = callNumber.IndexOf("@");
                        if (!simpleMode)
                            callNumber = callNumber.Substring(0, index);
                    }

                    // The first entry for a number creates the group and resolves its name and
                    // picture once; later entries only append a call.
                    if (tempDictionary.ContainsKey(callNumber))
                    {
                        infoItem = tempDictionary[callNumber];
                        existing = true;
                    }
                    else
                    {
                        infoItem = new CallInfoHistoryItemByNumber();

                        WebCastUserData userData;
                        // ContactManager loads its user cache on first use, so the first refresh
                        // may also wait for the server's user list.
                        bool isContact = ContactManager.Instance.GetUserDataByCallNumber(callNumber, out userData);
                        if (isContact)
                        {
                            infoItem.HeaderImageURL = userData.imageURL;
                            infoItem.DisplayName = userData.displayName;
                            infoItem.CallNumber = callNumber;
                        }
                        else
                        {
                            // Numbers with no matching user get the packaged group icon and show
                            // the number itself as the name.
                            infoItem.HeaderImageURL = "pack://application:,,,/Resources/Icons/icon_group.png";
                            infoItem.DisplayName = callNumber;
                            infoItem.CallNumber = callNumber;
                        }
                    }

                    // directory 0 marks an outgoing call. Any other value is incoming, and the SDK
                    // status then decides between missed and answered.
                    if (item.directory == 0)
                    {
                        status = CallDirectionStatus.DialOut;
                    }
                    else
                    {
                        if (EasyVideoWin.SdkWrapper.LinphoneCallStatus.LinphoneCallMissed == item.status)
                        {
                            status = CallDirectionStatus.MissedCall;
                        }
                        else
                        {
                            status = CallDirectionStatus.DialIn;
                        }
                    }

                    infoItem.CallInfoList.Add(
                        new SingleCallIInfo
                        {
                            StartTime = item.startTime,
                            CurrentCallDirectionStatus = status,
                            IsVideoCall = item.isVideoCall != 0,
                            Duration = item.duration
                        }
                        );

                    // For an existing number, infoItem is the object already stored, so this
                    // assignment leaves the entry as it was; only new numbers need Add.
                    if (existing)
                    {
                        tempDictionary[callNumber] = infoItem;
                    }
                    else
                    {
                        tempDictionary.Add(callNumber, infoItem);
                    }
                }

                foreach (KeyValuePair<string, CallInfoHistoryItemByNumber> kvPair in tempDictionary)
                {
                    // Sorts each group by StartTime descending, so CallInfoList[0] is the latest
                    // call; for start times 10, 30 and 20 the order becomes 30, 20, 10.
                    var newCallInfoList = kvPair.Value.CallInfoList.OrderByDescending(call => call.StartTime);
                    kvPair.Value.CallInfoList = new List<SingleCallIInfo>(newCallInfoList);
                }

                e.Result = tempDictionary;
            };
            _refreshWorker.RunWorkerCompleted += (sender, e) =>
            {
                // DoWork returns without setting e.Cancel when it sees a cancel request. Such runs
                // therefore arrive with Cancelled false and a null Result, and the null check
                // below leaves DictCallHistory unchanged.
                if (e.Cancelled)
                {
                    return;
                }

                // Exceptions thrown in DoWork, such as from the call log or the contact lookups,
                // surface here and are only logged; the previous dictionary stays.
                if(e.Error != null)
                {
                    log.ErrorFormat("failed to fetch dictCallHistory, exception: {0}", e.Error);
                }
                else if (e.Result != null)
                {
                    DictCallHistory = e.Result as Dictionary<String, CallInfoHistoryItemByNumber>;
                }
            };

            // Must be set before any CancelRefreshWorker call, because CancelRefreshWorker skips
            // workers without this flag.
            _refreshWorker.WorkerSupportsCancellation = true;
            _refreshWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns null before the first refresh completes, for a null number, or when the number
        /// has no history. Outside simple mode, keys hold only the part before @, so that form must
        /// be passed.
        /// </summary>
        public CallInfoHistoryItemByNumber GetCallHistoryItemByCallNumber(String callNumber)
        {
            if (DictCallHistory == null || callNumber == null)
            {
                return null;
            }
            if (DictCallHistory.ContainsKey(callNumber))
            {
                return DictCallHistory[callNumber];
            }
            return null;
        }

        #region Privites

        private void CancelRefreshWorker()
        {
            // The flag check keeps CancelAsync from throwing InvalidOperationException on a worker
            // that does not support cancellation.
            if (_refreshWorker != null && _refreshWorker.WorkerSupportsCancellation)
            {
                _refreshWorker.CancelAsync();
            }
        }

        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    
    }

    /// <summary>
    /// One call from the log. StartTime and Duration are copied unchanged from the SDK entry, and
    /// IsVideoCall is true for any nonzero SDK flag.
    /// </summary>
    class SingleCallIInfo
    {
        public ulong StartTime { get; set; }
        public CallDirectionStatus CurrentCallDirectionStatus { get; set; }
        public bool IsVideoCall { get; set; }
        public ulong Duration { get; set; }
    }

    /// <summary>
    /// Holds all calls for one normalized number, with display data resolved when the group is
    /// created; after a refresh, CallInfoList is newest first.
    /// </summary>
    class CallInfoHistoryItemByNumber
    {
        public ImageSource HeaderImage { get; set; }
        public String HeaderImageURL { get; set; }
        public String DisplayName { get; set; }
        public String CallNumber { get; set; }
        public List<SingleCallIInfo> CallInfoList { get; set; }

        /// <summary>
        /// Starts CallInfoList empty so the refresh can append to it without a null check.
        /// </summary>
        public CallInfoHistoryItemByNumber()
        {
            CallInfoList = new List<SingleCallIInfo>();
        }
    }
}
