using System;
using System.Windows;
using System.Windows.Threading;
using EasyVideoWin.Helpers;

namespace EasyVideoWin.View
{
    /// <summary>
    /// A short message centred on the main window that closes by itself.
    /// </summary>
    public partial class PromptWindow : Window
    {
        private const int DEFAULT_SHOW_TIME_IN_MILLISECONDS = 3000;

        public PromptWindow()
        {
            InitializeComponent();
        }

        public PromptWindow(int width, int height) : this()
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A time of 0 shows the message for the default time.
        /// </summary>
        public void ShowPrompt(string message, int milliseconds)
        {
            ShowPromptByTime(message, milliseconds > 0 ? milliseconds : DEFAULT_SHOW_TIME_IN_MILLISECONDS);
        }

        public void ShowPromptByTime(string message, int milliseconds)
        {
            promptText.Text = message;
            ShowForTime(this, milliseconds);
        }

        /// <summary>
        /// Shows the window centred on the main window and closes it after the given time.
        /// </summary>
        internal static void ShowForTime(Window window, int milliseconds)
        {
            Rect mainWindowRect = Utils.getMainWindowRect();
            window.Left = mainWindowRect.Left + (mainWindowRect.Width - window.Width) / 2;
            window.Top = mainWindowRect.Top + (mainWindowRect.Height - window.Height) / 2;
            window.Show();

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };
            timer.Start();
        }
    }
}
