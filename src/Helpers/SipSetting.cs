/*
 * Plain holder of the SIP settings that Utils.GetSipSetting fills from the settings file and
 * Utils.SaveSipSetting writes back, one stored key per property.
 */
namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// The stored SIP settings, the fields of SipViewModel.
    /// </summary>
    class SipSetting
    {
        public string TransportProtocol { get; set; }
        public string ScreenName { get; set; }
        public bool EnableRegistration { get; set; }
        public string ProxyServerAddress { get; set; }
        public string Domain { get; set; }
        public string SignInAddress { get; set; }
        public string AuthenticationUserName { get; set; }
        public string AuthenticationPassword { get; set; }
    }
}
