/*
 * A device-check window that shows a local camera preview, lights a microphone level meter and
 * plays a test sound through the configured speaker. The constructor takes the view model from the
 * DataContext, enables microphone checking, listens for level changes and starts the camera
 * preview. Window_Loaded then starts the SDK microphone meter and the view model's volume polling.
 * Either close handler stops the meter and the test sound, and the Closed event hands the preview
 * back to the shared LocalPreviewWindow and closes the camera.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using EasyVideoWin.ViewModel;
using NAudio.Wave;
using System.Windows.Controls.Primitives;
using NAudio.Utils;

namespace EasyVideoWin.View
{
    /// <summary>
    /// SelectDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDeviceView : Window
    {
        private SelectDeviceViewModel _selectDeviceViewModel;
        /// <summary>
        /// Brush for lit meter bars; unlit bars are set to light gray.
        /// </summary>
        private Brush _selectedForeGround = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#69c975"));
        /// <summary>
        /// Speaker-test player. It is null when no test sound is loaded, and a new one is made on
        /// each test click.
        /// </summary>
        private WaveOutEvent _waveOut = null;

        public SelectDeviceView()
        {
            
            InitializeComponent();
            // The view model comes from the DataContext set in XAML, so it is read after
            // InitializeComponent; the next lines assume it is a SelectDeviceViewModel.
            _selectDeviceViewModel = DataContext as SelectDeviceViewModel;
            _selectDeviceViewModel.isOpenCheckMicrophoneVolume = true;
            _selectDeviceViewModel.PropertyChanged += OnViewModelPropertyChanged;
            RefreshDeviceInfo();
            Closed += SelectDeviceView_Closed;
        }

        private void SelectDeviceView_Closed(object sender, EventArgs e)
        {
            // While this window is open, the preview renders into its own host, so on close the
            // SDK is pointed back at the shared preview window's native handle.
            var winId = new System.Windows.Interop.WindowInteropHelper(LocalPreviewWindow.Instance).Handle;
            CallController.Instance.SetPreviewWindowId(winId);
            _selectDeviceViewModel.CloseCamera();
        }

        /// <summary>
        /// Lights as many meter bars as the view model's level says; the level comes from the
        /// polling thread, so the bars are set on the UI thread.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "MicrophoneLevel")
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 1; i <= SelectDeviceViewModel.MICROPHONE_BAR_COUNT; i++)
                {
                    // Bars are found by the names microphone1 to microphoneN. A level of 3 lights
                    // bars 1 to 3 and grays the rest; a level of 0 grays them all.
                    var bar = (Border)FindName("microphone" + i);
                    bar.Background = i <= _selectDeviceViewModel.MicrophoneLevel ? _selectedForeGround : Brushes.LightGray;
                }
            }));
        }

        // 开始刷新设备信息
        private void RefreshDeviceInfo()
        {
            _selectDeviceViewModel.RefreshDeviceInfo();
            // The preview handle is set before the camera is opened, so video renders into this
            // window.
            _selectDeviceViewModel.SetLocalPreviewWindowHandle(localPreviewWnd.Handle);
            _selectDeviceViewModel.openCamera();
            
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            _selectDeviceViewModel.isOpenCheckMicrophoneVolume = false;
            SdkWrapper.SdkWrapper.Instance.stopMicMeter();
            disposeWave();
            this.Close();
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Same teardown as the button handler, for closing by mouse press.
        /// </summary>
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            _selectDeviceViewModel.isOpenCheckMicrophoneVolume = false;
            SdkWrapper.SdkWrapper.Instance.stopMicMeter();
            disposeWave();
            this.Close();
        }

        private void Open_Webcam(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SdkWrapper.SdkWrapper.Instance.startMicMeter();
            _selectDeviceViewModel.startCheckMicrophoneVolume();
            // Size is scaled like the main window; a ratio of 1.5 turns a width of 400 into 600.
            double ratio = Utils.GetMainWindowSizeRatio();
            Width *= ratio;
            Height *= ratio;
        }

        private void detectDevice()
        {
            // Picks the first output device whose product name appears in the configured speaker
            // name. With no speaker set or no match, the player keeps its default device. _waveOut
            // must already exist.
            string speaker = ConfigManager.Instance.GetCurrentSpeaker();
            if (speaker != null && !speaker.Equals(""))
            {
                for (int i = 0; i < WaveOut.DeviceCount; i++)
                {
                    var deviceInfo = WaveOut.GetCapabilities(i);
                    if (speaker.Contains(deviceInfo.ProductName))
                    {
                        _waveOut.DeviceNumber = i;
                        break;
                    }
                }
            }
        }

        private void OpenLoudspeaker_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier test sound is stopped and released first, so repeated clicks do not
            // overlap.
            disposeWave();
            _waveOut = new WaveOutEvent();
            detectDevice();
            String strFilePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\sounds\speaker.wav";
            WaveFileReader reader = new WaveFileReader(strFilePath);
            _waveOut.Init(reader);
            // The player does not close its source: the file is closed once playback stops.
            _waveOut.PlaybackStopped += (s, args) => reader.Dispose();
            _waveOut.Play();
            
        }

        private void disposeWave()
        {
            if (_waveOut != null)
            {
                // Dispose releases the output device, and clearing the field makes later calls do
                // nothing.
                if (_waveOut.PlaybackState == PlaybackState.Playing)
                {
                    _waveOut.Stop();
                }
                _waveOut.Dispose();
                _waveOut = null;
            }
        }
    }
}
