/*
 * Switches the panel's CurrentView among the signed-in user's pages as the bound commands fire.
 * The information page is built with the view model and shown first. The password and invite pages
 * are built on first use and then reused, so each keeps its state when the user moves away and
 * back. Settings, devices and about go through the inherited ShowGeneralSetting,
 * ShowDeviceSelection and ShowAbout helpers rather than a page held here.
 */
using EasyVideoWin.View;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The signed-in user's panel. It opens on the user's own information page.
    /// </summary>
    class LoginUserViewModel : ContentAreaViewModel
    {
        private LoginUserMyInfoView _myInfoView = new LoginUserMyInfoView();
        private LoginUserChangePasswordView _changePasswordView;
        private LoginUserInviteBuddyView _inviteBuddyView;

        public RelayCommand ShowMyInfoCommand { get; private set; }
        public RelayCommand SetSettingCommand { get; private set; }
        public RelayCommand DeviceSelectedCommand { get; private set; }
        public RelayCommand ChangePasswordCommand { get; private set; }
        public RelayCommand InviteBuddyCommand { get; private set; }
        public RelayCommand ShowAboutCommand { get; private set; }

        public LoginUserViewModel()
        {
            ShowMyInfoCommand = new RelayCommand(parameter => CurrentView = _myInfoView);
            SetSettingCommand = new RelayCommand(parameter => ShowGeneralSetting());
            DeviceSelectedCommand = new RelayCommand(parameter => ShowDeviceSelection());
            ChangePasswordCommand = new RelayCommand(parameter =>
                CurrentView = _changePasswordView ?? (_changePasswordView = new LoginUserChangePasswordView()));
            InviteBuddyCommand = new RelayCommand(parameter =>
                CurrentView = _inviteBuddyView ?? (_inviteBuddyView = new LoginUserInviteBuddyView()));
            ShowAboutCommand = new RelayCommand(parameter => ShowAbout());
            CurrentView = _myInfoView;
        }
    }
}
