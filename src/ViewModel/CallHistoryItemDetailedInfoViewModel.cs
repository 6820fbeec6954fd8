using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The calls of the history number selected on the dial page, with call-back commands. Follows
    /// CallHistoryManager's selection, its hide flag and each reload of the history.
    /// </summary>
    class CallHistoryItemDetailedInfoViewModel : DialOutModelBase
    {
        private CallInfoHistoryItemByNumber _item;
        private List<object> _calls;

        public RelayCommand StartVideoCallCommand { get; set; }
        public RelayCommand StartAudioCallCommand { get; set; }

        public CallHistoryItemDetailedInfoViewModel()
        {
            StartVideoCallCommand = new RelayCommand(parameter => StartCall(_item.CallNumber, true));
            StartAudioCallCommand = new RelayCommand(parameter => StartCall(_item.CallNumber, false));
            CallHistoryManager.Instance.PropertyChanged += OnCallHistoryManagerPropertyChanged;
        }

        public CallInfoHistoryItemByNumber Item
        {
            get { return _item; }
        }

        /// <summary>
        /// One row per call, newest first: Direction, CallType, StartTime, Duration as text.
        /// </summary>
        public List<object> Calls
        {
            get { return _calls; }
        }

        /// <summary>
        /// Hidden while the manager says so or while the selected number has no history.
        /// </summary>
        public Visibility DetailVisibility
        {
            get
            {
                return (_item == null || CallHistoryManager.Instance.HideCallHistoryItemDetailedInfo) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void RefreshData()
        {
            _item = CallHistoryManager.Instance.GetCallHistoryItemByCallNumber(CallHistoryManager.Instance.CurrentSelectedCallNumber);
            _calls = _item == null ? null : _item.CallInfoList.Select(call => (object)new
            {
                Direction = DirectionText(call.CurrentCallDirectionStatus),
                CallType = LanguageUtil.Instance.GetValueByKey(call.IsVideoCall ? "VIDEO" : "AUDIO"),
                // StartTime is a file time; Duration is in seconds.
                StartTime = DateTime.FromFileTime((long)call.StartTime).ToString("yyyy-MM-dd HH:mm:ss"),
                Duration = TimeSpan.FromSeconds(call.Duration).ToString()
            }).ToList();
            OnPropertyChanged("Item");
            OnPropertyChanged("Calls");
            OnPropertyChanged("DetailVisibility");
        }

        private static string DirectionText(CallDirectionStatus status)
        {
            switch (status)
            {
                case CallDirectionStatus.DialOut:
                    return "Outgoing";
                case CallDirectionStatus.DialIn:
                    return "Incoming";
                default:
                    return "Missed";
            }
        }

        private void OnCallHistoryManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("HideCallHistoryItemDetailedInfo" == e.PropertyName)
            {
                OnPropertyChanged("DetailVisibility");
            }
            else
            {
                RefreshData();
            }
        }
    }
}
