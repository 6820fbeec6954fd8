using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// A one-off hint that stays where the caller places it until the user dismisses it.
    /// </summary>
    public partial class PromptWindowEx : Window
    {
        public PromptWindowEx()
        {
            InitializeComponent();
        }

        public void ShowOncePrompt(string message)
        {
            promptText.Text = message;
            Show();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
