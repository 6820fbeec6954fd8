using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Tells the user that the request to speak in a big conference was granted.
    /// </summary>
    public partial class SpeakingPrompt : Window
    {
        private const int SHOW_TIME_IN_MILLISECONDS = 3000;

        public SpeakingPrompt()
        {
            InitializeComponent();
        }

        public void ShowPrompt()
        {
            PromptWindow.ShowForTime(this, SHOW_TIME_IN_MILLISECONDS);
        }
    }
}
