/*
 * Positions and shows the bottom bar window for audio-only calls, stretched along the main
 * window's bottom edge. DPI changes and leaving full screen both call ShowWindow, which shows the
 * bar only while the call is connected or streaming and audio-only. Call status changes only
 * record the status and, on connect, refresh the participants button and mic state. The base-class
 * hooks for reorganizing, switching state and tool-window requests do nothing here.
 */
using EasyVideoWin.Model;
using System;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class BottomAudioBarWindowModel : OperationBarWindowModelBase, IHandleDpiChange
    {
        /// <summary>
        /// Needs the application's main window to exist and be a MainWindow when this is built, or
        /// the cast fails.
        /// </summary>
        public BottomAudioBarWindowModel() {
            CallController.Instance.CallStatusChanged += new EventHandler<CallStatus>(OnCallStatusChanged);
            ((MainWindow)System.Windows.Application.Current.MainWindow).ExitFullScreen += new MainWindow.ExitFullScreenHandler(OnExitFullScreen);
        }

        public void OnDpiChanged() {
            ShowWindow();
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            _callStatus = status;
            switch (status)
            {
                case CallStatus.Connected:
                    CheckParticipantsBtnVisibility();
                    CheckMicStatus();
                    break;

            }
        }
        protected override void ShowWindow()
        {
            if ((_callStatus == CallStatus.Connected || _callStatus == CallStatus.Streaming) && AudioOnlyCall)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    this.DoShowWindow();
                    SetupParticipantCountTimer();
                }));
            }
        }

        private void DoShowWindow() {
            Rect rect = Helpers.Utils.getMainWindowRect();
            // If the main window is twice the design width, ratio is 2, so the bar is 100 high
            // with its bottom on the main window's bottom edge.
            double ratio = rect.Width / Helpers.Utils.MAIN_WINDOW_DESIGN_WIDTH;
            // An owned window stays above its owner and is minimized with it.
            View.BottomAudioBarWindow.Instance.Owner = System.Windows.Application.Current.MainWindow;
            View.BottomAudioBarWindow.Instance.Top = rect.Top + rect.Height - 50 * ratio;
            View.BottomAudioBarWindow.Instance.Height = 50 * ratio;
            View.BottomAudioBarWindow.Instance.Width = rect.Width;
            View.BottomAudioBarWindow.Instance.Left = rect.Left;
            View.BottomAudioBarWindow.Instance.WindowState = System.Windows.WindowState.Normal;
            View.BottomAudioBarWindow.Instance.Show();
        }

        /// <summary>
        /// Hides the bar and stops the participant count timer whether or not the request comes
        /// from a timer.
        /// </summary>
        protected override void HideWindow(bool fromTimer)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate()
            {
                    View.BottomAudioBarWindow.Instance.Hide();
                    DisableParticipantCountTimer();            
            }));
        }

        protected override void ReOrganizeWindow()
        {
        }

        /// <summary>
        /// Shifts the bar by the title bar window's move delta so the two stay together.
        /// </summary>
        protected override void OnTitleBarWindowMove(double x, double y)
        {
            View.BottomAudioBarWindow.Instance.Left += x;
            View.BottomAudioBarWindow.Instance.Top += y;
        }

        protected override void SwitchShowState()
        {
        }

        protected override void OnShowToolWindowRequest()
        {
        }

        private void OnExitFullScreen(){
            ShowWindow();
        }
    }
}
