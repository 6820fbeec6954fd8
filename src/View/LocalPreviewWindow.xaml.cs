using System.Windows;
using System.Windows.Input;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The window the engine draws the local camera preview into; LocalPreviewWindowModel places
    /// and shows it.
    /// </summary>
    public partial class LocalPreviewWindow : Window
    {
        public delegate void ShowToolWindowHandler();
        public event ShowToolWindowHandler ShowToolWindow;

        private static LocalPreviewWindow _instance = new LocalPreviewWindow();

        private LocalPreviewWindow()
        {
            InitializeComponent();
            // Moves with the main window by the same offset, as the people video window does.
            ((MainWindow)Application.Current.MainWindow).TitleBarWindowMove += (x, y) =>
            {
                Left += x;
                Top += y;
            };
        }

        public static LocalPreviewWindow Instance
        {
            get
            {
                return _instance;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ShowToolWindow?.Invoke();
        }
    }
}
