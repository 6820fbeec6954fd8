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
