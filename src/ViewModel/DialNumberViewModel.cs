using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using EasyVideoWin.Model;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The dial page: the typed number, video and audio calls, and the call history grouped by
    /// number. Selecting a history row shows its detail through CallHistoryManager.
    /// </summary>
    class DialNumberViewModel : DialOutModelBase
    {
        private string _conferenceNumber = "";
        private CallInfoHistoryItemByNumber _selectedCallHistoryItem;

        public RelayCommand StartVideoCallCommand { get; set; }
        public RelayCommand StartAudioCallCommand { get; set; }

        public DialNumberViewModel()
        {
            StartVideoCallCommand = new RelayCommand(parameter => StartCall(ConferenceNumber, true));
            StartAudioCallCommand = new RelayCommand(parameter => StartCall(ConferenceNumber, false));
            CallHistoryManager.Instance.PropertyChanged += OnCallHistoryManagerPropertyChanged;
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
        }

        public string ConferenceNumber
        {
            get { return _conferenceNumber; }
            set
            {
                _conferenceNumber = value;
                OnPropertyChanged("ConferenceNumber");
            }
        }

        public Dictionary<String, CallInfoHistoryItemByNumber> DictCallHistory
        {
            get { return CallHistoryManager.Instance.DictCallHistory; }
        }

        /// <summary>
        /// A row picked in the list becomes the number whose detail is shown; null (the list
        /// cleared or reloaded) leaves the detail as it is.
        /// </summary>
        public CallInfoHistoryItemByNumber SelectedCallHistoryItem
        {
            get { return _selectedCallHistoryItem; }
            set
            {
                _selectedCallHistoryItem = value;
                OnPropertyChanged("SelectedCallHistoryItem");
                if (value != null)
                {
                    CallHistoryManager.Instance.CurrentSelectedCallNumber = value.CallNumber;
                    CallHistoryManager.Instance.HideCallHistoryItemDetailedInfo = false;
                }
            }
        }

        /// <summary>
        /// Unselects the row too, so picking the same row again shows the detail again.
        /// </summary>
        public void HideHistoryItemDetailedInfo()
        {
            SelectedCallHistoryItem = null;
            CallHistoryManager.Instance.HideCallHistoryItemDetailedInfo = true;
        }

        public void RefreshCallHistory()
        {
            CallHistoryManager.Instance.RefreshCallHistoryListAsync();
        }

        private void OnCallHistoryManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DictCallHistory" == e.PropertyName)
            {
                OnPropertyChanged("DictCallHistory");
            }
        }

        /// <summary>
        /// Raised off the UI thread; the refresh is started on the UI thread so that its result is
        /// handed over there.
        /// </summary>
        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            if (CallStatus.Ended == status)
            {
                Application.Current.Dispatcher.InvokeAsync(RefreshCallHistory);
            }
        }
    }
}
