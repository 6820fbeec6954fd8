/*
 * Keeps a floating call toolbar's state in step with the call controller and the main window, and
 * leaves how the toolbar is shown, hidden and rearranged to subclasses through abstract hooks. The
 * constructor subscribes to call status, call property, content stream and main window state
 * events, and to show and toggle requests from the video windows. Each handler updates bindable
 * properties and then calls ShowWindow, HideWindow, ReOrganizeWindow or SwitchShowState. Mic and
 * video button visibilities come from mirrored call flags, and the title-bar button visibilities
 * from the main window's full-screen and maximized state. A one-shot timer, started by subclasses
 * through SetupTimer, hides the toolbar after ten seconds by calling HideWindow with fromTimer
 * true.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Timers;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
	internal abstract class ToolBarWindowModel : ViewModelBase
	{
		/// <summary>
		/// Seconds the toolbar stays up before the hide timer fires; it is multiplied by 1000
		/// because the timer's interval is in milliseconds.
		/// </summary>
		private const int SHOW_TOOL_WINDOWS_MAX_TIME_IN_SECONDS = 10;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Created on the first SetupTimer call and reused after that; until then it is null, so
		/// ResetTimer and DisableTimer do nothing.
		/// </summary>
		private System.Timers.Timer _hideToolWindowsTimer = null;
		protected CallStatus _callStatus = CallStatus.Idle;
		protected ContentStreamStatus _contentStreamStatus = ContentStreamStatus.Idle;
		/// <summary>
		/// Holds the latest display-name lookup so that a newer address change can cancel it.
		/// </summary>
		private BackgroundWorker _setDialingAddrWorker;
		private string _dialingAddr;
		private bool _audioOnlyCall;
		private bool _isAudioMuted;
		private bool _isLocalVideoSuspended;
		// used to enable awake
		private bool _enableAwake = false;
		/// <summary>
		/// True from the moment the call reaches Streaming until it reaches Ended; subclasses can
		/// read it but not set it.
		/// </summary>
		protected bool EnableAwake { get { return _enableAwake; } }
		public string DialingAddr
		{
			get { return _dialingAddr; }
			protected set
			{
				_dialingAddr = value;
				OnPropertyChanged("DialingAddr");
			}
		}
		/// <summary>
		/// Also raises both video visibilities, because they are computed from this flag as well as
		/// from IsLocalVideoSuspended.
		/// </summary>
		public bool AudioOnlyCall
		{
			get { return _audioOnlyCall; }
			set
			{
				_audioOnlyCall = value;
				OnPropertyChanged("AudioOnlyCall");
				OnPropertyChanged("SuspendVideoVisibility");
				OnPropertyChanged("ResumeVideoVisibility");
			}
		}
		public bool IsAudioMuted
		{
			get { return _isAudioMuted; }
			set
			{
				_isAudioMuted = value;
				OnPropertyChanged("MuteMicVisibility");
				OnPropertyChanged("UnmuteMicVisibility");
			}
		}
		/// <summary>
		/// The two mic visibilities are complements, so exactly one mic button shows: muted shows
		/// MuteMic, unmuted shows UnmuteMic.
		/// </summary>
		public Visibility MuteMicVisibility
		{
			get { return IsAudioMuted ? Visibility.Visible : Visibility.Collapsed; }
		}
		public Visibility UnmuteMicVisibility
		{
			get { return IsAudioMuted ? Visibility.Collapsed : Visibility.Visible; }
		}
		public bool IsLocalVideoSuspended
		{
			get { return _isLocalVideoSuspended; }
			set
			{
				_isLocalVideoSuspended = value;
				OnPropertyChanged("SuspendVideoVisibility");
				OnPropertyChanged("ResumeVideoVisibility");
			}
		}
		public Visibility SuspendVideoVisibility
		{
			// In an audio-only call this stays Collapsed and Resume stays Visible whatever the
			// suspension flag is; for example, suspended true with audio-only true gives Collapsed
			// here.
			get { return (IsLocalVideoSuspended && !AudioOnlyCall) ? Visibility.Visible : Visibility.Collapsed; }
		}
		public Visibility ResumeVideoVisibility
		{
			get { return (IsLocalVideoSuspended && !AudioOnlyCall) ? Visibility.Collapsed : Visibility.Visible; }
		}
		public Visibility MinButtonVisibility
		{
			get
			{
				// In full screen every title-bar button except ExitFullScreen is collapsed.
				if (((MainWindow)Application.Current.MainWindow).FullScreenStatus == true)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}
		public Visibility MaxButtonVisibility
		{
			get
			{
				if (((MainWindow)Application.Current.MainWindow).FullScreenStatus == true)
				{
					return Visibility.Collapsed;
				}
				else
				{
					// Outside full screen, Max and Restore are complements: a maximized window
					// shows Restore, any other state shows Max.
					return Application.Current.MainWindow.WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;
				}
			}
		}

		public Visibility RestoreButtonVisibility
		{
			get
			{
				if (((MainWindow)Application.Current.MainWindow).FullScreenStatus == true)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Application.Current.MainWindow.WindowState == WindowState.Maximized ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}
		public Visibility FullScreenButtonVisibility
		{
			get
			{
				if (((MainWindow)Application.Current.MainWindow).FullScreenStatus == true)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}
		public Visibility ExitFullScreenButtonVisibility
		{
			get
			{
				if (((MainWindow)Application.Current.MainWindow).FullScreenStatus == true)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Collapsed;
				}

			}
		}

		/// <summary>
		/// Requires Application.Current.MainWindow to exist, because its StateChanged event is
		/// subscribed here.
		/// </summary>
		public ToolBarWindowModel()
		{
			CallController.Instance.CallStatusChanged += OnCallStatusChanged;
			CallController.Instance.PropertyChanged += OnCallControllerPropertyChanged;
			CallController.Instance.ContentStreamStatusChanged += OnContentStreamStatusChanged;

			Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;

			PeopleVideoWindow.Instance.SwitchToolWindow += SwitchShowState;
			VideoView.Instance.SwitchToolWindow += SwitchShowState;

			PeopleVideoWindow.Instance.ShowToolWindow += OnShowToolWindowRequest;
			VideoView.Instance.ShowToolWindow += OnShowToolWindowRequest;
			LocalPreviewWindow.Instance.ShowToolWindow += OnShowToolWindowRequest;
		}

		/// <summary>
		/// Re-raises every title-bar visibility because they all depend on window state. Minimizing
		/// always hides the toolbar; Normal or Maximized shows it only in audio-only calls and
		/// hides it otherwise.
		/// </summary>
		private void OnMainWindowStateChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("MinButtonVisibility");
			OnPropertyChanged("MaxButtonVisibility");
			OnPropertyChanged("RestoreButtonVisibility");
			OnPropertyChanged("FullScreenButtonVisibility");
			OnPropertyChanged("ExitFullScreenButtonVisibility");
			switch (Application.Current.MainWindow.WindowState)
			{
				case WindowState.Minimized:
					HideWindow(false);
					break;
				case WindowState.Normal:
				case WindowState.Maximized:
					if (AudioOnlyCall)
					{
						ShowWindow();
					}
					else
					{
						HideWindow(false);
					}
					break;
			}
		}

		private void OnCallControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// The address is read before branching, so the lookup lambdas capture this value
			// rather than whatever the controller holds later.
			string callAddress = CallController.Instance.DialingAddr;
			if ("DialingAddr" == args.PropertyName)
			{
				// When login is skipped, the address comes from Utils and no contact lookup runs.
				if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoginSkipped)
				{
					DialingAddr = Utils.FetchLoginSkippedDialingAddr();
				}
				else
				{
					// The raw address is shown at once and replaced by the display name only if
					// the background lookup finds one.
					DialingAddr = callAddress;

					// Cancelling only sets the old worker's CancellationPending flag; it matters
					// only if that worker has not yet passed the check in its DoWork.
					CancelSetDialingAddrWorker();
					_setDialingAddrWorker = new BackgroundWorker();
					_setDialingAddrWorker.DoWork += (workerSender, e) =>
					{
						WebCastUserData userData;
						if (ContactManager.Instance.GetUserDataByCallNumber(callAddress, out userData))
						{
							e.Result = userData;
						}
						// A newer address cancelled this lookup: its name does not replace that address.
						e.Cancel = ((BackgroundWorker)workerSender).CancellationPending;
					};
					_setDialingAddrWorker.RunWorkerCompleted += (workerSender, e) =>
					{
						// A cancelled lookup is dropped silently; an error is logged and the raw
						// address stays displayed.
						if (!e.Cancelled)
						{
							if (e.Error != null)
							{
								log.ErrorFormat("failed to GetUserDataByCallNumber {0}, exception: {1}", callAddress, e.Error);
							}
							else if (e.Result != null)
							{
								var userData = e.Result as WebCastUserData;
								DialingAddr = userData.displayName;
							}
						}
					};
					_setDialingAddrWorker.WorkerSupportsCancellation = true;
					_setDialingAddrWorker.RunWorkerAsync();
				}
			}
			else if ("AudioOnlyCall" == args.PropertyName)
			{
				AudioOnlyCall = CallController.Instance.AudioOnlyCall;
			}
			else if ("IsAudioMuted" == args.PropertyName)
			{
				IsAudioMuted = CallController.Instance.IsAudioMuted.Value;
			}
			else if ("IsLocalVideoSuspended" == args.PropertyName)
			{
				IsLocalVideoSuspended = CallController.Instance.IsLocalVideoSuspended.Value;
			}
		}

		private void CancelSetDialingAddrWorker()
		{
			if (_setDialingAddrWorker != null && _setDialingAddrWorker.WorkerSupportsCancellation)
			{
				_setDialingAddrWorker.CancelAsync();
			}
		}

		/// <summary>
		/// The status is stored for subclasses. Streaming shows the toolbar unless the whiteboard
		/// or its toolbar is active, and turns awake on; Ended hides the toolbar and turns awake
		/// off. Any other status is only recorded.
		/// </summary>
		private void OnCallStatusChanged(object sender, CallStatus status)
		{
			_callStatus = status;
			switch (status)
			{
				case CallStatus.Streaming:
					// for whiteboard window actived
					bool whiteboardWindowActived = false;
					bool whiteboardToolbarWindowActived = false;
					// Invoke is synchronous, so both flags are filled on the UI thread before the
					// check below reads them.
					Application.Current.Dispatcher.Invoke(() =>
					  {
						  log.DebugFormat("mouse move {0}, {1}", ContentWhiteboard.Instance.IsActive, ContentWhiteboard.Instance.getControlToolBarView().IsActive);
						  whiteboardWindowActived = ContentWhiteboard.Instance.IsActive;
						  whiteboardToolbarWindowActived = ContentWhiteboard.Instance.getControlToolBarView().IsActive;
					  });
					if (!whiteboardWindowActived && !whiteboardToolbarWindowActived)
					{
						ShowWindow();
					}
					_enableAwake = true;
					break;
				case CallStatus.Ended:
					HideWindow(false);
					_enableAwake = false;
					break;
			}
		}

		/// <summary>
		/// ReceivingStarted rearranges the windows. Idle always shows the toolbar, and it first
		/// runs OnContentReceivingStopped only when the previous status was ReceivingStarted. Any
		/// other status is only recorded.
		/// </summary>
		private void OnContentStreamStatusChanged(object sender, ContentStreamInfo contentStreamInfo)
		{
			_contentStreamStatus = contentStreamInfo.CurrentStatus;
			switch (contentStreamInfo.CurrentStatus)
			{
				case ContentStreamStatus.ReceivingStarted:
					ReOrganizeWindow();
					break;
				case ContentStreamStatus.Idle:
					if (ContentStreamStatus.ReceivingStarted == contentStreamInfo.LastStatus)
					{
						OnContentReceivingStopped();
					}
					ShowWindow();
					break;
			}
		}

		/// <summary>
		/// Subclass hook for the end of content receiving; the default does nothing.
		/// </summary>
		protected virtual void OnContentReceivingStopped() { }

		/// <summary>
		/// AutoReset false makes the timer one-shot: it fires once, ten seconds after Start, then
		/// stays stopped until SetupTimer runs again.
		/// </summary>
		protected void SetupTimer()
		{
			if (_hideToolWindowsTimer == null)
			{
				_hideToolWindowsTimer = new System.Timers.Timer(SHOW_TOOL_WINDOWS_MAX_TIME_IN_SECONDS * 1000);
				_hideToolWindowsTimer.Elapsed += OnTimerHideToolWindows;
			}
			_hideToolWindowsTimer.AutoReset = false;
			_hideToolWindowsTimer.Start();
		}

		/// <summary>
		/// Assigning Interval to a running System.Timers.Timer restarts its count, so each call
		/// pushes the hide back to a full ten seconds.
		/// </summary>
		protected void ResetTimer()
		{
			if (_hideToolWindowsTimer != null)
			{
				_hideToolWindowsTimer.Interval = SHOW_TOOL_WINDOWS_MAX_TIME_IN_SECONDS * 1000;
			}
		}

		protected void DisableTimer()
		{
			if (_hideToolWindowsTimer != null)
			{
				_hideToolWindowsTimer.Stop();
			}
		}

		/// <summary>
		/// Without a synchronizing object, Elapsed is raised on a thread-pool thread, so this
		/// HideWindow call does not run on the UI thread.
		/// </summary>
		private void OnTimerHideToolWindows(object sender, ElapsedEventArgs e)
		{
			HideWindow(true);
		}

		/// <summary>
		/// Reads the controller directly instead of waiting for a PropertyChanged event from it.
		/// </summary>
		protected void CheckMicStatus()
		{
			IsAudioMuted = CallController.Instance.IsAudioMuted.Value;
		}

		protected void CheckLocalVideoStatus()
		{
			IsLocalVideoSuspended = CallController.Instance.IsLocalVideoSuspended.Value;
		}

		protected abstract void ShowWindow();
		/// <summary>
		/// fromTimer is true only when the call comes from the hide timer; window-state changes and
		/// call end pass false.
		/// </summary>
		protected abstract void HideWindow(bool fromTimer);
		protected abstract void ReOrganizeWindow();
		protected abstract void SwitchShowState();
		protected abstract void OnShowToolWindowRequest();
	}
}
