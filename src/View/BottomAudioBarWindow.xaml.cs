using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The bar under an audio-only call; BottomAudioBarWindowModel places and shows it.
    /// </summary>
    public partial class BottomAudioBarWindow : Window
    {
        private static BottomAudioBarWindow _instance = new BottomAudioBarWindow();

        private BottomAudioBarWindow()
        {
            InitializeComponent();
        }

        public static BottomAudioBarWindow Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
