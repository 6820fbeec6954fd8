/*
 * View model whose ShowCameraTab is true only when the current call is not audio-only, read anew
 * on each get.
 */
using System.Windows;
using EasyVideoWin.Model;
using EasyVideoWin.Helpers;
using log4net;

namespace EasyVideoWin.ViewModel
{
    class AudioDeviceSelectorWindowModel : ViewModelBase
    {
        public bool ShowCameraTab
        {
            get
            {
                return ! CallController.Instance.AudioOnlyCall;
            }
        }

        public AudioDeviceSelectorWindowModel() { }
    }
}
