using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using System.ComponentModel;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The page of a call being set up: the far end's address, answering an incoming call as
    /// video or audio, and hanging up or declining.
    /// </summary>
    class CallingViewModel : ViewModelBase
    {
        private bool _isIncomingCall = false;

        public RelayCommand AcceptVideoCallCommand { get; private set; }
        public RelayCommand AcceptAudioCallCommand { get; private set; }
        public RelayCommand HangupCommand { get; private set; }

        public CallingViewModel()
        {
            // Answering goes through the engine's worker thread, as auto-answer does.
            AcceptVideoCallCommand = new RelayCommand(parameter =>
                WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(CallController.Instance.AcceptVideoCall));
            AcceptAudioCallCommand = new RelayCommand(parameter =>
                WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(CallController.Instance.AcceptAudioCall));
            HangupCommand = new RelayCommand(parameter => CallController.Instance.TerminateCall(CallController.Instance.DialingAddr));
            CallController.Instance.CallStatusChanged += OnCallStatusChanged;
            CallController.Instance.PropertyChanged += OnCallControllerPropertyChanged;
        }

        /// <summary>
        /// The dialled address, or the caller's for an incoming call.
        /// </summary>
        public string DialingAddr
        {
            get { return CallController.Instance.DialingAddr; }
        }

        public Visibility IncomingCallVisibility
        {
            get { return _isIncomingCall ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility OutgoingCallVisibility
        {
            get { return _isIncomingCall ? Visibility.Collapsed : Visibility.Visible; }
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            if (status == CallStatus.Dialing || status == CallStatus.IncomingCall)
            {
                _isIncomingCall = status == CallStatus.IncomingCall;
                OnPropertyChanged("IncomingCallVisibility");
                OnPropertyChanged("OutgoingCallVisibility");
            }
        }

        private void OnCallControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DialingAddr" == e.PropertyName)
            {
                OnPropertyChanged("DialingAddr");
            }
        }
    }
}
