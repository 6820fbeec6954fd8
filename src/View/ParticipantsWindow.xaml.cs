/*
 * Code-behind for a participants window that seeds its view model with an initial participant list
 * and ties the view model's participants timer to the window's activation. The window also closes
 * itself when the call ends, subscribing to the call controller's status event on construction and
 * unsubscribing on close.
 */
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Interaction logic for ParticipantsWindow.xaml
    /// </summary>
    public partial class ParticipantsWindow : Window
    {
        private ParticipantsWindowModel _viewModel;
        public ParticipantsWindow(List<SimpleParticipantRest> initData)
        {
            InitializeComponent();
            _viewModel = this.DataContext as ParticipantsWindowModel;
            _viewModel.CategoryParticipants(initData);
			CallController.Instance.CallStatusChanged += OnCallStatusChanged;
		}

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The timer runs while the window is active: deactivation disables it and closing
            // shuts it down.
            _viewModel.SetupParticipantsTimer();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            _viewModel.DisableParticipantsTimer();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unsubscribing keeps the call controller from holding and calling into the closed
            // window.
            CallController.Instance.CallStatusChanged -= OnCallStatusChanged;
            _viewModel.CloseParticipantsTimer();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnCallStatusChanged(object sender, CallStatus status)
        {
            if(status == CallStatus.Ended)
            {
                // Invoke runs Close on the application's UI thread, whichever thread raised the
                // event.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
            }
        }
	}
}
