using System.Windows;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// A modal notice with one button that closes it. It is placed and scaled after the given
    /// owner, or after the main window when there is none.
    /// </summary>
    public partial class MessageBoxTip : Window
    {
        public MessageBoxTip() : this(null)
        {
        }

        public MessageBoxTip(IMessageBoxOwner owner)
        {
            InitializeComponent();
            PlaceOnLoaded(this, owner);
        }

        public void SetTitleAndMsg(string title, string msg, string button)
        {
            titleText.Text = title;
            msgText.Text = msg;
            this.button.Content = button;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The bounds come from MessageBoxUtil once the box is loaded, when its startup position is
        /// known.
        /// </summary>
        internal static void PlaceOnLoaded(Window messageBox, IMessageBoxOwner owner)
        {
            messageBox.Loaded += (sender, e) =>
            {
                Rect rect = MessageBoxUtil.getOwnerWindowRect(messageBox, owner);
                messageBox.Width = rect.Width;
                messageBox.Height = rect.Height;
                messageBox.Left = rect.Left;
                messageBox.Top = rect.Top;
            };
        }
    }
}
