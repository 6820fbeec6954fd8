using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The in-call device selector: microphones, and cameras unless the call is audio only.
    /// </summary>
    public partial class AudioDeviceSelectorView : Window
    {
        public AudioDeviceSelectorView()
        {
            InitializeComponent();
        }
    }
}
