using EasyVideoWin.Helpers;
using EasyVideoWin.SdkWrapper;
using System.Collections.Generic;
using System.Linq;

namespace EasyVideoWin.Model
{
    /// <summary>
    /// The devices and call rate of the calling engine. The call rate is also stored in the
    /// settings; the devices are kept by the engine.
    /// </summary>
    class ConfigManager
    {
        private const string CALL_RATE_KEY = "CallRate";
        private static readonly ConfigManager _instance = new ConfigManager();

        private ConfigManager()
        {
        }

        public static ConfigManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Stores the rate in kbps and hands it to the engine as its bandwidth.
        /// </summary>
        public void SetCallRate(int callRate)
        {
            Utils.SaveSetting(CALL_RATE_KEY, callRate.ToString());
            SdkWrapper.SdkWrapper.Instance.setBandwidth(callRate);
        }

        /// <summary>
        /// The stored rate; the engine's bandwidth while none is stored.
        /// </summary>
        public int GetCurrentCallRate()
        {
            int callRate;
            return int.TryParse(Utils.GetSetting(CALL_RATE_KEY), out callRate) ? callRate : SdkWrapper.SdkWrapper.Instance.getCurrentBandwidth();
        }

        public string GetCurrentSpeaker()
        {
            return SdkWrapper.SdkWrapper.Instance.getCurrentDevice(DeviceType.speaker);
        }

        /// <summary>
        /// The names the engine lists, without its empty slots.
        /// </summary>
        public IEnumerable<string> GetDevices(DeviceType type)
        {
            return SdkWrapper.SdkWrapper.Instance.getDevices(type).Where(name => !string.IsNullOrEmpty(name));
        }

        public IEnumerable<string> GetCameras()
        {
            return GetDevices(DeviceType.cam);
        }

        public string GetCurrentCamera()
        {
            return SdkWrapper.SdkWrapper.Instance.getCurrentDevice(DeviceType.cam);
        }

        public void SetCamera(string camera)
        {
            SdkWrapper.SdkWrapper.Instance.setDevice(DeviceType.cam, camera);
        }
    }
}
