/*
 * Switches CurrentView between the SIP and H323 setting pages and starts on SIP, which is built
 * with the view model. The H323 page is built the first time its command fires and is reused
 * afterwards. General settings, devices and about go through the inherited helpers rather than a
 * page held here.
 */
using EasyVideoWin.View;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The settings panel shown after skipping sign-in. It opens on the SIP settings.
    /// </summary>
    class MainSettingViewModel : ContentAreaViewModel
    {
        private SipView _sipView = new SipView();
        private H323View _h323View;

        public RelayCommand ShowSipCommand { get; private set; }
        public RelayCommand ShowH323Command { get; private set; }
        public RelayCommand ShowGeneralCommand { get; private set; }
        public RelayCommand DeviceSelectedCommand { get; private set; }
        public RelayCommand ShowAboutCommand { get; private set; }

        public MainSettingViewModel()
        {
            ShowSipCommand = new RelayCommand(parameter => CurrentView = _sipView);
            ShowH323Command = new RelayCommand(parameter => CurrentView = _h323View ?? (_h323View = new H323View()));
            ShowGeneralCommand = new RelayCommand(parameter => ShowGeneralSetting());
            DeviceSelectedCommand = new RelayCommand(parameter => ShowDeviceSelection());
            ShowAboutCommand = new RelayCommand(parameter => ShowAbout());
            CurrentView = _sipView;
        }
    }
}
