using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using System.Collections.Generic;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The engine's microphones, paged; ConfigManager keeps no current microphone, so that one
    /// is read from the engine directly.
    /// </summary>
    class MicrophoneViewModel : DeviceSelectorViewModel
    {
        public MicrophoneViewModel()
        {
            Refresh();
        }

        protected override IEnumerable<string> GetDevices()
        {
            return ConfigManager.Instance.GetDevices(DeviceType.mic);
        }

        protected override string GetCurrentDevice()
        {
            return SdkWrapper.SdkWrapper.Instance.getCurrentDevice(DeviceType.mic);
        }

        protected override void SetDevice(string name)
        {
            SdkWrapper.SdkWrapper.Instance.setDevice(DeviceType.mic, name);
        }
    }
}
