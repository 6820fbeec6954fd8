/*
 * Drives the in-call mute and local-video toggle buttons. Each pair of visibilities shows exactly
 * one button, chosen from the CallController singleton's IsAudioMuted and IsLocalVideoSuspended
 * flags. The commands only ask the controller to change state; the buttons swap when the
 * controller reports the change back through its PropertyChanged event.
 */
using EasyVideoWin.Helpers;

namespace EasyVideoWin.ViewModel
{
    class ContentControlViewModel : ViewModelBase
    {
        public RelayCommand MuteAudioCommand { get; set; }
        public RelayCommand UnmuteAudioCommand { get; set; }
        public RelayCommand SuspendLocalVideoCommand { get; set; }
        public RelayCommand ResumeLocalVideoCommand { get; set; }

        public System.Windows.Visibility MuteAudioVisibility
        {
            get
            {
                // Muted hides the mute button. For example, IsAudioMuted true gives Collapsed here
                // and Visible for UnmuteAudioVisibility, so only one button of the pair shows.
                return Model.CallController.Instance.IsAudioMuted.Value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility UnmuteAudioVisibility
        {
            get
            {
                return Model.CallController.Instance.IsAudioMuted.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility SuspendLocalVideoVisibility
        {
            get
            {
                // Same pairing for video: a suspended local video collapses this button and shows
                // the resume button.
                return Model.CallController.Instance.IsLocalVideoSuspended.Value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility ResumeLocalVideoVisibility
        {
            get
            {
                return Model.CallController.Instance.IsLocalVideoSuspended.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public ContentControlViewModel()
        {
            MuteAudioCommand = new RelayCommand(MuteAudio);
            UnmuteAudioCommand = new RelayCommand(UnmuteAudio);
            SuspendLocalVideoCommand = new RelayCommand(SuspendLocalVideo);
            ResumeLocalVideoCommand = new RelayCommand(ResumeLocalVideo);
            // Visibility updates come only from this subscription; the commands below never raise
            // them directly.
            Model.CallController.Instance.PropertyChanged += OnCallControllerPropertyChanged;
            OnPropertyChanged("MuteAudioVisibility");
            OnPropertyChanged("UnmuteAudioVisibility");
            OnPropertyChanged("SuspendLocalVideoVisibility");
            OnPropertyChanged("ResumeLocalVideoVisibility");
        }

        private void MuteAudio(object parameter)
        {
            // Changes controller state only. The buttons swap once the IsAudioMuted notification
            // comes back.
            Model.CallController.Instance.MuteMic();
        }

        private void UnmuteAudio(object parameter)
        {
            Model.CallController.Instance.UnmuteMic();
        }

        private void SuspendLocalVideo(object parameter)
        {
            Model.CallController.Instance.SuspendLocalVideo();
        }

        private void ResumeLocalVideo(object parameter)
        {
            Model.CallController.Instance.ResumeLocalVideo();
        }

        private void OnCallControllerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Each controller flag maps to both of its derived properties, so the pair stays in
            // step. Other property names are ignored.
            if ("IsAudioMuted" == args.PropertyName)
            {
                OnPropertyChanged("MuteAudioVisibility");
                OnPropertyChanged("UnmuteAudioVisibility");
            }
            else if ("IsLocalVideoSuspended" == args.PropertyName)
            {
                OnPropertyChanged("SuspendLocalVideoVisibility");
                OnPropertyChanged("ResumeLocalVideoVisibility");
            }
        }
    }
}
