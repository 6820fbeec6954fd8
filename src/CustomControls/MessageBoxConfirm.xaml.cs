using System;
using System.Windows;
using System.Windows.Input;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// A modal question with a cancel and a confirm button; ShowDialog gives true on confirm.
    /// Callers may hook GridButtonText2's PreviewMouseLeftButtonDown to act on confirm, and may
    /// close the box themselves there.
    /// </summary>
    public partial class MessageBoxConfirm : Window
    {
        private bool _closed = false;

        public MessageBoxConfirm()
        {
            InitializeComponent();
            MessageBoxTip.PlaceOnLoaded(this, null);
        }

        public void SetTitleAndMsg(string title, string msg, string cancel, string confirm)
        {
            titleText.Text = title;
            msgText.Text = msg;
            ButtonText1.Text = cancel;
            ButtonText2.Text = confirm;
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            base.OnClosed(e);
        }

        private void Cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs after the callers' preview handlers, which may already have closed the box.
        /// </summary>
        private void Confirm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_closed)
            {
                DialogResult = true;
            }
        }
    }
}
