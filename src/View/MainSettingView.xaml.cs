/*
 * Left-hand navigation for the settings screen. Each click handler runs the matching command on
 * the view model and then marks its own button as the only checked one. The view model is read
 * from DataContext in the constructor, so that context must already be set when the control is
 * created.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EasyVideoWin.CustomControls;
using EasyVideoWin.ViewModel;

namespace EasyVideoWin.View
{
    /// <summary>
    /// MainSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class MainSettingView : UserControl
    {
        private MainSettingViewModel _mainSettingViewModel;
        /// <summary>
        /// Holds the buttons that act as one radio group; a new navigation button has to be added
        /// here, or it will never be unchecked.
        /// </summary>
        private List<LoginUserOperationButton> _navigationButtons = new List<LoginUserOperationButton>();

        public MainSettingView()
        {
            InitializeComponent();
            _navigationButtons.Add(SipButton);
            _navigationButtons.Add(H323Button);
            _navigationButtons.Add(GeneralButton);
            _navigationButtons.Add(DeviceSelectedButton);
            _navigationButtons.Add(AboutButton);
            // The cast throws if DataContext holds a different type; if it is null, the click
            // handlers fail later when they call a command.
            _mainSettingViewModel = (MainSettingViewModel)this.DataContext;
        }

        private void Sip_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingViewModel.ShowSipCommand.Execute(null);
            OnNavigationChanged(SipButton);
        }

        private void H323_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingViewModel.ShowH323Command.Execute(null);
            OnNavigationChanged(H323Button);
        }

        private void General_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingViewModel.ShowGeneralCommand.Execute(null);
            OnNavigationChanged(GeneralButton);
        }

        private void DeviceSelected_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingViewModel.DeviceSelectedCommand.Execute(null);
            OnNavigationChanged(DeviceSelectedButton);
        }

        private void ShowAbout_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingViewModel.ShowAboutCommand.Execute(null);
            OnNavigationChanged(AboutButton);
        }

        private void OnNavigationChanged(LoginUserOperationButton activatedButton)
        {
            foreach (LoginUserOperationButton item in _navigationButtons)
            {
                // For example, after H323_Click, H323Button is checked and the other four buttons
                // are unchecked.
                item.IsChecked = activatedButton == item;
            }
        }
    }
}
