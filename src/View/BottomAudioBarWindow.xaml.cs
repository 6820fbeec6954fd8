/*
 * Holds the one audio bar window, created on first use of the class, and passes the main window's
 * DPI changes to its view model.
 */
using EasyVideoWin.ViewModel;
using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The bar under an audio-only call; BottomAudioBarWindowModel places and shows it.
    /// </summary>
    public partial class BottomAudioBarWindow : Window
    {
        /// <summary>
        /// Created with the class, so the main window must already exist.
        /// </summary>
        private static BottomAudioBarWindow _instance = new BottomAudioBarWindow();

        private BottomAudioBarWindow()
        {
            InitializeComponent();
            ((MainWindow)Application.Current.MainWindow).DpiChanged += ((IHandleDpiChange)DataContext).OnDpiChanged;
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
