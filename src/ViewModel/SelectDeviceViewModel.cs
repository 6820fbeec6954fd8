using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// The device page: the engine's cameras, microphones and speakers with the current one of
    /// each, the camera preview and the microphone meter.
    /// </summary>
    class SelectDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Bars of the meter; the engine's microphone volume runs from 0 to 1, so a volume of 0.5
        /// lights ten of them.
        /// </summary>
        public const int MICROPHONE_BAR_COUNT = 20;
        private const int MICROPHONE_CHECK_INTERVAL_MS = 100;

        private string _currentCamera;
        private string _currentMicrophone;
        private string _currentSpeaker;
        private int _microphoneLevel;

        /// <summary>
        /// The meter keeps polling while this is set; clearing it ends the polling.
        /// </summary>
        public bool isOpenCheckMicrophoneVolume { get; set; }

        public List<string> Cameras { get; private set; }
        public List<string> Microphones { get; private set; }
        public List<string> Speakers { get; private set; }

        public string CurrentCamera
        {
            get { return _currentCamera; }
            set
            {
                _currentCamera = value;
                ConfigManager.Instance.SetCamera(value);
            }
        }

        public string CurrentMicrophone
        {
            get { return _currentMicrophone; }
            set
            {
                _currentMicrophone = value;
                SdkWrapper.SdkWrapper.Instance.setDevice(DeviceType.mic, value);
            }
        }

        public string CurrentSpeaker
        {
            get { return _currentSpeaker; }
            set
            {
                _currentSpeaker = value;
                SdkWrapper.SdkWrapper.Instance.setDevice(DeviceType.speaker, value);
            }
        }

        /// <summary>
        /// Number of meter bars to light; raised from the polling thread.
        /// </summary>
        public int MicrophoneLevel
        {
            get { return _microphoneLevel; }
            private set
            {
                _microphoneLevel = value;
                OnPropertyChanged("MicrophoneLevel");
            }
        }

        public void RefreshDeviceInfo()
        {
            Cameras = ConfigManager.Instance.GetCameras().ToList();
            Microphones = ConfigManager.Instance.GetDevices(DeviceType.mic).ToList();
            Speakers = ConfigManager.Instance.GetDevices(DeviceType.speaker).ToList();
            _currentCamera = ConfigManager.Instance.GetCurrentCamera();
            _currentMicrophone = SdkWrapper.SdkWrapper.Instance.getCurrentDevice(DeviceType.mic);
            _currentSpeaker = ConfigManager.Instance.GetCurrentSpeaker();
            // The lists are raised before the current devices, so each list holds its current
            // device when the selection is bound.
            OnPropertyChanged("Cameras");
            OnPropertyChanged("Microphones");
            OnPropertyChanged("Speakers");
            OnPropertyChanged("CurrentCamera");
            OnPropertyChanged("CurrentMicrophone");
            OnPropertyChanged("CurrentSpeaker");
        }

        public void SetLocalPreviewWindowHandle(IntPtr handle)
        {
            CallController.Instance.SetPreviewWindowId(handle);
        }

        public void openCamera()
        {
            SdkWrapper.SdkWrapper.Instance.openCam();
        }

        public void CloseCamera()
        {
            SdkWrapper.SdkWrapper.Instance.closeCam();
        }

        public void startCheckMicrophoneVolume()
        {
            Task.Run(() =>
            {
                while (isOpenCheckMicrophoneVolume)
                {
                    float volume = SdkWrapper.SdkWrapper.Instance.getMicVolume();
                    MicrophoneLevel = (int)Math.Round(volume * MICROPHONE_BAR_COUNT);
                    Thread.Sleep(MICROPHONE_CHECK_INTERVAL_MS);
                }
            });
        }
    }
}
