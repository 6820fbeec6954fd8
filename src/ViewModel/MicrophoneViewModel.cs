using EasyVideoWin.SdkWrapper;
using System.Collections.Generic;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The engine's microphones, paged; ConfigManager keeps no microphone, so this goes to the
    /// engine directly.
    /// </summary>
    class MicrophoneViewModel : DeviceSelectorViewModel
    {
        public MicrophoneViewModel()
        {
            Refresh();
        }

        protected override IEnumerable<string> GetDevices()
        {
            return GetEngineDevices(DeviceType.mic);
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
