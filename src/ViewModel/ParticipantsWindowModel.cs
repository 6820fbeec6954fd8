/*
 * Polls for the participants of the current call every five seconds and splits them into video and
 * audio groups for a participants window, whose tab headers show each group's count. A
 * System.Timers.Timer created in the constructor raises RefreshParticipants. That method derives a
 * numeric id from the dialed address, fetches a simple participant list and passes it to
 * CategoryParticipants, which rebuilds both groups and then the headers. The timer can be paused
 * with DisableParticipantsTimer, resumed with SetupParticipantsTimer and released with
 * CloseParticipantsTimer.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EasyVideoWin.ViewModel
{
    class ParticipantsWindowModel : ViewModelBase
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //定时获取与会方的间隔(5秒)
        private const Int32 REFRESH_PARTICIPANT_COUNT_INTERVAL = 5000;

        //定时刷新与会方列表的定时器
        private System.Timers.Timer _participantsTimer;

        /// <summary>
        /// Captured once per window instance and appended to every avatar URL, so the URLs stay
        /// identical across refreshes of one window but differ from those of another instance.
        /// </summary>
        private long _ticks;

        //视频与会方集合
        private ObservableCollection<Participant> _videoParticipants;
        public ObservableCollection<Participant> VideoParticipants
        {
            get { return _videoParticipants; }
            set
            {
                _videoParticipants = value;
                OnPropertyChanged(nameof(VideoParticipants));
            }
        }

        //音频与会方集合
        private ObservableCollection<Participant> _audioParticipants;
        public ObservableCollection<Participant> AudioParticipants
        {
            get { return _audioParticipants; }
            set
            {
                _audioParticipants = value;
                OnPropertyChanged(nameof(AudioParticipants));
            }
        }

        private string _audioTabItemHeader;
        public string AudioTabItemHeader 
        { 
            get { return _audioTabItemHeader; } 
            set {
                _audioTabItemHeader = value;
                OnPropertyChanged(nameof(AudioTabItemHeader));
            }
        }

        private string _videoTabItemHeader;
        public string VideoTabItemHeader
        { 
            get { return _videoTabItemHeader; }
            set
            {
                _videoTabItemHeader = value;
                OnPropertyChanged(nameof(VideoTabItemHeader));
            }
        }

        /// <summary>
        /// Both collections exist before the timer starts. The first refresh comes only after one
        /// full interval, so the tab headers stay null until then.
        /// </summary>
        public ParticipantsWindowModel()
        {
            VideoParticipants = new ObservableCollection<Participant>();
            AudioParticipants = new ObservableCollection<Participant>();
            SetupParticipantsTimer();
            _ticks = DateTime.Now.Ticks;
        }

        //设置刷新与会方列表定时器
        public void SetupParticipantsTimer()
        {
            // A later call after DisableParticipantsTimer only re-enables the existing timer and
            // does not attach a second Elapsed handler.
            if (_participantsTimer == null)
            {
                _participantsTimer = new System.Timers.Timer();
                _participantsTimer.Elapsed += new System.Timers.ElapsedEventHandler(RefreshParticipants);
                _participantsTimer.Interval = REFRESH_PARTICIPANT_COUNT_INTERVAL; 
                // With AutoReset set, Elapsed fires on a thread-pool thread every 5000 ms until
                // the timer is disabled or closed.
                _participantsTimer.AutoReset = true; 
                _participantsTimer.Enabled = true; 
            }
            else {
                _participantsTimer.Enabled = true;
            }
        }

        /// <summary>
        /// 停用参会方定时器
        /// </summary>
        public void DisableParticipantsTimer()
        {
            if (_participantsTimer != null)
            {
                _participantsTimer.Enabled = false;
            }
        }

        /// <summary>
        /// 关掉参会方定时器
        /// </summary>
        public void CloseParticipantsTimer()
        {
            if (_participantsTimer != null)
            {
                _participantsTimer.Close();
            }
        }

        /// <summary>
        /// New collections are built and assigned through the properties, so bound views see one
        /// property change per group instead of one change per item. A null list instead empties
        /// the existing collections in place. For example, three entries with VideoMode true, false
        /// and true give two video participants and one audio participant.
        /// </summary>
        public void CategoryParticipants(List<SimpleParticipantRest> participants)
        {
            if (participants != null)
            {
                ObservableCollection<Participant> videoList = new ObservableCollection<Participant>();
                ObservableCollection<Participant> audioList = new ObservableCollection<Participant>();
                foreach (SimpleParticipantRest part in participants)
                {
                    Participant temp = new Participant();
                    temp.Name = part.Name;
                    //UserId 大于 0 时显示用户头像，否则显示默认头像
                    if (part.UserId > 0)
                    {
                        // For UserId 42 the relative path is "/userFiles/avatar/42.jpg?v="
                        // followed by _ticks, which GetEntireImageUrl turns into the full URL.
                        temp.AvatarURL = Helpers.Utils.GetEntireImageUrl(@"/userFiles/avatar/" + part.UserId + ".jpg?v=" + _ticks);
                    }
                    else
                    {
                        // A WPF pack URI to an icon compiled into the application's resources.
                        temp.AvatarURL = "pack://application:,,,/Resources/Icons/user_default.png";
                    }

                    if (part.VideoMode)
                    {
                        videoList.Add(temp);
                    }
                    else {
                        audioList.Add(temp);
                    }
                }
                VideoParticipants = videoList;
                AudioParticipants = audioList;
            }else {
                // Unlike the non-null branch, this keeps the same collection instances and raises
                // no property change for them.
                VideoParticipants.Clear();
                AudioParticipants.Clear();
            }
            RefreshTabItemHeaders();
        }

        /// <summary>
        /// 刷新与会方列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshParticipants(object sender, System.Timers.ElapsedEventArgs e)
        {
            var dialingAddr = CallController.Instance.DialingAddr;
            string remoteId = null;
            // Only the part before the first '*' is kept, so "1234*5" yields "1234". An address
            // without '*' is used whole.
            if (dialingAddr.Contains('*'))
            {
                remoteId = dialingAddr.Split('*')[0];
            }
            else {
                remoteId = dialingAddr;
            }
            try
            {
                // A failure (a non-numeric or out-of-range id, a failed request) is logged, and the
                // groups keep their previous contents until the next tick.
                var participants = RcmApiManager.Instance.GetSimpleParticipants(int.Parse(remoteId));
                // Replaces the groups and headers only when the request returns without throwing.
                CategoryParticipants(participants);
            }
            catch (Exception ex) {
                log.Error(ex);
            }
        }

        private void RefreshTabItemHeaders() {
            // Runs after the groups are replaced, so the counts match the new lists. Two video
            // entries give the localized "VIDEO" text followed by "(2)".
            VideoTabItemHeader = LanguageUtil.Instance.GetValueByKey("VIDEO") + "(" + VideoParticipants.Count + ")";
            AudioTabItemHeader = LanguageUtil.Instance.GetValueByKey("AUDIO") + "(" + AudioParticipants.Count + ")";
        }
    }
}
