/*
 * Side navigation for the logged-in user's area: each of six buttons runs its view model command
 * and then marks itself as the only checked button. The constructor fills the button list before
 * the first OnNavigationChanged call, so the info button starts checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.ViewModel;

namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserView : UserControl
    {
        private LoginUserViewModel _loginUserViewModel;
        public LoginUserView()
        {
            InitializeComponent();
            // The list must hold every navigation button, since OnNavigationChanged unchecks only
            // the buttons it contains.
            _navigationButtons.Add(MyInfoButton);
            _navigationButtons.Add(SettingButton);
            _navigationButtons.Add(DeviceSelectedButton);
            _navigationButtons.Add(ChangePasswordButton);
            _navigationButtons.Add(InviteBuddyButton);
            _navigationButtons.Add(AboutButton);
            // Direct cast, so a DataContext of another type throws here rather than failing later
            // in a click handler.
            _loginUserViewModel = (LoginUserViewModel)this.DataContext;
            OnNavigationChanged(MyInfoButton);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the list exists when the
        /// constructor adds to it.
        /// </summary>
        private List<LoginUserOperationButton> _navigationButtons = new List<LoginUserOperationButton>();

        private void ShowMyInfo_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.ShowMyInfoCommand.Execute(null);
            OnNavigationChanged(MyInfoButton);
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.SetSettingCommand.Execute(null);
            OnNavigationChanged(SettingButton);
        }
        
        private void DeviceSelected_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.DeviceSelectedCommand.Execute(null);
            OnNavigationChanged(DeviceSelectedButton);
        }
         
        private void ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.ChangePasswordCommand.Execute(null);
            OnNavigationChanged(ChangePasswordButton);
        }

        private void InviteBuddy_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.InviteBuddyCommand.Execute(null);
            OnNavigationChanged(InviteBuddyButton);
        }

        private void ShowAbout_Click(object sender, RoutedEventArgs e)
        {
            _loginUserViewModel.ShowAboutCommand.Execute(null);
            OnNavigationChanged(AboutButton);
        }

        private void OnNavigationChanged(LoginUserOperationButton activatedButton)
        {
            foreach (LoginUserOperationButton button in _navigationButtons)
            {
                // Reference comparison leaves exactly one button checked; for example, after
                // InviteBuddy_Click only InviteBuddyButton is true and the other five are false.
                button.IsChecked = (activatedButton == button);
            }
        }
    }
}
