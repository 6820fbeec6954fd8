/*
 * Supplies the shared view-model behind the in-call operation bar: commands to mute, unmute, hang
 * up, pick an audio device and list participants, each of which first resets the highlight on the
 * bottom-bar buttons. A subclass decides whether the participants button is shown with
 * CheckParticipantsBtnVisibility, then starts or stops a repeating timer. Each tick takes a
 * numeric meeting id from the dialed address, asks the REST API for the participant list and
 * publishes its size through ParticipantCount. The participants dialog is given whatever list the
 * last tick stored. Constructing an instance subscribes the abstract OnTitleBarWindowMove to the
 * main window's title-bar move event.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.View;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Timer = System.Timers.Timer;

namespace EasyVideoWin.ViewModel
{
    internal abstract class OperationBarWindowModelBase : ToolBarWindowModel
    {
        /// <summary>
        /// Public so PeopleVideoWindowModel can keep its small video window clear of the bar;
        /// callers multiply it by the window size ratio.
        /// </summary>
        public static readonly int MARGIN_BOTTOM = 130;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// System.Timers.Timer intervals are in milliseconds, so the count refreshes every 5
        /// seconds.
        /// </summary>
        private const int REFRESH_PARTICIPANT_COUNT_INTERVAL = 5000;
        protected const int PARTICIPANTS_CONTROL_WIDTH = 76;
        /// <summary>
        /// Holds the latest result of GetSimpleParticipants. Each timer tick replaces it, and it
        /// becomes null if the query returns null.
        /// </summary>
        private List<SimpleParticipantRest> _participants = new List<SimpleParticipantRest>();
        private Timer _participantCountTimer;
        private int _participantCount;
        private Visibility _participantsBtnVisibility;

        protected abstract void OnTitleBarWindowMove(double x, double y);

        public RelayCommand MuteMicCommand { get; private set; }
        public RelayCommand UnmuteMicCommand { get; private set; }
        public RelayCommand HangupCommand { get; private set; }
        public RelayCommand AudioDeviceCommand { get; private set; }
        public RelayCommand ShowParticipantsCommand { get; private set; }

        public OperationBarWindowModelBase()
        {
            MuteMicCommand = new RelayCommand(MuteMic);
            UnmuteMicCommand = new RelayCommand(UnmuteMic);
            HangupCommand = new RelayCommand(Hangup);
            AudioDeviceCommand = new RelayCommand(ChooseAudioDevice);
            ShowParticipantsCommand = new RelayCommand(ShowParticipants);
            // The cast throws InvalidCastException if the application's main window is not a
            // MainWindow.
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.TitleBarWindowMove += OnTitleBarWindowMove;
        }

        #region Public Property 
        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged. The timer also calls
        /// it from a thread-pool thread, because the timer has no SynchronizingObject.
        /// </summary>
        public int ParticipantCount
        {
            get
            {
                return this._participantCount;
            }
            set
            {
                this._participantCount = value;
                this.OnPropertyChanged("ParticipantCount");
            }
        }

        public Visibility ParticipantsBtnVisibility
        {
            get
            {
                return this._participantsBtnVisibility;
            }
            set
            {
                this._participantsBtnVisibility = value;
                this.OnPropertyChanged("ParticipantsBtnVisibility");
            }
        } 
        #endregion

        private void MuteMic(object parameter)
        {
            ResetBottomBarStyle();
            CallController.Instance.MuteMic();
            IsAudioMuted = true;
        }

        private void UnmuteMic(object parameter)
        {
            ResetBottomBarStyle();
            CallController.Instance.UnmuteMic();
            IsAudioMuted = false;
        }

        private void Hangup(object parameter)
        {
            ResetBottomBarStyle();
            CallController.Instance.TerminateCall(DialingAddr);
        }

        private void ChooseAudioDevice(object parameter)
        {
            ResetBottomBarStyle();
            // Highlights the settings button on the video bar if that window is active, and
            // otherwise on the audio-only bar.
            if (BottomBarWindow.Instance.IsActive)
            {
                BottomBarWindow.Instance.settingBtn.Background = Utils.SelectedBackGround;
            }
            else
            {
                BottomAudioBarWindow.Instance.settingBtn.Background = Utils.SelectedBackGround;
            }

            // The dialog is scaled by the main window's size ratio to match the scaled layout.
            // ShowDialog blocks until the user closes it.
            Window settingsView = new AudioDeviceSelectorView();
            double ratio = Utils.GetMainWindowSizeRatio();
            settingsView.Width *= ratio;
            settingsView.Height *= ratio;

            settingsView.Owner = Application.Current.MainWindow;
            settingsView.ShowDialog();
        }

        private void ShowParticipants(object parameter)
        {
            ResetBottomBarStyle();
            if (BottomBarWindow.Instance.IsActive)
            {
                BottomBarWindow.Instance.partsBtn.Background = Utils.SelectedBackGround;
            }
            else
            {
                BottomAudioBarWindow.Instance.partsBtn.Background = Utils.SelectedBackGround;
            }
            // The list is not fetched again here; the dialog gets the one stored by the most
            // recent timer tick.
            Window participantsWindow = new ParticipantsWindow(_participants);
            double ratio = Utils.GetMainWindowSizeRatio();
            participantsWindow.Width *= ratio;
            participantsWindow.Height *= ratio;
            participantsWindow.Owner = Application.Current.MainWindow;
            participantsWindow.ShowDialog();
        }

        #region Public Method
        /// <summary>
        /// Returns without doing anything unless the participants button is visible, so
        /// CheckParticipantsBtnVisibility must run first. The timer is created once and reused, and
        /// later calls only enable it again. The first refresh comes one full interval after the
        /// timer is enabled.
        /// </summary>
        protected void SetupParticipantCountTimer()
        {
            if (ParticipantsBtnVisibility != Visibility.Visible)
            {
                return;
            }

            if (_participantCountTimer == null)
            {
                _participantCountTimer = new Timer();
                _participantCountTimer.Elapsed += RefreshParticipantsCount;
                _participantCountTimer.Interval = REFRESH_PARTICIPANT_COUNT_INTERVAL;
                _participantCountTimer.AutoReset = true;
                _participantCountTimer.Enabled = true;
            }
            else
            {
                _participantCountTimer.Enabled = true;
            }
        }

        protected void DisableParticipantCountTimer()
        {
            // Stops ticks without disposing the timer, so SetupParticipantCountTimer can resume
            // it.
            if (_participantCountTimer != null)
            {
                _participantCountTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Keeps only the text before the first '*'. For example, "123456*7890" becomes "123456",
        /// which is parsed as meeting id 123456.
        /// </summary>
        private void RefreshParticipantsCount(object sender, System.Timers.ElapsedEventArgs e)
        {
            string dialingStr = CallController.Instance.DialingAddr;
            string pureDialingAddr = null;

            if (dialingStr.Contains('*'))
            {
                pureDialingAddr = dialingStr.Split('*')[0];
            }
            else
            {
                pureDialingAddr = dialingStr;
            }

            int meetingId = 0;
            try
            {
                // A non-numeric or out-of-range address logs, shows a count of 0 and skips the REST
                // query.
                meetingId = int.Parse(pureDialingAddr);
            }
            catch (System.Exception exception) when (exception is System.FormatException || exception is System.OverflowException)
            {
                log.ErrorFormat("failed to parse int, source: {0}, exception: {1}", pureDialingAddr, exception);
                this.ParticipantCount = 0;
                return;
            }

            // A null result is shown as a count of 0.
            _participants = RcmApiManager.Instance.GetSimpleParticipants(meetingId);
            if (_participants != null)
            {
                this.ParticipantCount = _participants.Count;
            }
            else
            {
                this.ParticipantCount = 0;
            }
        }

        /// <summary>
        /// Sets the count to 0 first, then chooses visibility. The button is collapsed when login
        /// was skipped, or when the part before '*' has 1 to 4 characters. For example, "1234*5"
        /// gives "1234", length 4, so it is collapsed; "12345" is visible, and so is an empty
        /// string, whose length is 0.
        /// </summary>
        protected void CheckParticipantsBtnVisibility()
        {
            ParticipantCount = 0;
            if (LoginStatus.LoginSkipped == LoginManager.Instance.CurrentLoginStatus)
            {
                ParticipantsBtnVisibility = Visibility.Collapsed;
            }
            else
            {
                string dialingStr = CallController.Instance.DialingAddr;
                string pureDialingAddr = null;

                if (dialingStr.Contains('*'))
                {
                    pureDialingAddr = dialingStr.Split('*')[0];
                }
                else
                {
                    pureDialingAddr = dialingStr;
                }

                if ((pureDialingAddr.Length >= 1) && (pureDialingAddr.Length <= 4))
                {
                    ParticipantsBtnVisibility = Visibility.Collapsed;
                }
                else
                {
                    ParticipantsBtnVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Puts default backgrounds back on both bars' settings and participants buttons, and the
        /// default arrow on the share button, so a command highlights only its own button.
        /// </summary>
        public void ResetBottomBarStyle()
        {
            BottomBarWindow.Instance.sendShareBtn.ArrowImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Resources/Icons/BottomBar/arrow_default.png"));
            BottomBarWindow.Instance.sendShareBtn.Background = Utils.DefaultBackGround;
            BottomBarWindow.Instance.settingBtn.Background = Utils.DefaultBackGround;
            BottomAudioBarWindow.Instance.settingBtn.Background = Utils.DefaultBackGround;
            BottomBarWindow.Instance.partsBtn.Background = Utils.DefaultBackGround;
            BottomAudioBarWindow.Instance.partsBtn.Background = Utils.DefaultBackGround;
        }
        #endregion
    }

    class Participant
    {
        public string Name { get; set; }
        public string AvatarURL { get; set; }
    }
}
