/*
 * Shows one shared modal progress dialog over a login window supplied on each call. ShowDialog
 * copies that window's size and position and makes it the owner before blocking in the modal loop;
 * a null window returns without showing anything.
 */
using EasyVideoWin.CustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace EasyVideoWin.View
{
    /// <summary>
    /// ProgressDialogLogin.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressDialogLogin : Window
    {
        private static ProgressDialogLogin _instance = new ProgressDialogLogin();

        private ProgressDialogLogin()
        {
            this.InitializeComponent();
        }

        public static ProgressDialogLogin Instance
        {
            get
            {
                return _instance;
            }
        }

        public void ShowDialog(Window loginWindow)
        {
            if (loginWindow == null) return;

            // The owner is reassigned on every call, so the dialog follows whichever login window
            // was passed last.
            this.Owner = loginWindow;

            this.Width = loginWindow.Width;
            this.Height = loginWindow.Height;
            this.Top = loginWindow.Top;
            this.Left = loginWindow.Left;

            base.ShowDialog();
        }
    }
}
