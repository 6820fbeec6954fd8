using System.Windows;
using System.Windows.Controls;
using Screen = System.Windows.Forms.Screen;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Lets the user pick the screen to share. SelectedScreen stays null when the dialog is closed
    /// without a choice.
    /// </summary>
    public partial class ScreenSelectionView : Window
    {
        public Screen SelectedScreen { get; set; }

        public ScreenSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One entry per screen, in the system's order.
        /// </summary>
        public void InitScreen()
        {
            screenPanel.Children.Clear();
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                Screen screen = screens[i];
                Button entry = new Button();
                entry.Margin = new Thickness(0, 0, 0, 6);
                entry.Padding = new Thickness(8, 4, 8, 4);
                entry.Content = string.Format("Screen {0}: {1} x {2}{3}",
                    i + 1, screen.Bounds.Width, screen.Bounds.Height, screen.Primary ? " (primary)" : "");
                entry.Click += (sender, e) =>
                {
                    SelectedScreen = screen;
                    Close();
                };
                screenPanel.Children.Add(entry);
            }
        }
    }
}
