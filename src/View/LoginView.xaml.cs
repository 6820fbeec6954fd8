using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The sign-in page: account, password and server, signing in through LoginManager, or
    /// skipping to use the program without an account.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            this.IsVisibleChanged += LoginView_IsVisibleChanged;
            // A failed sign-in, also the automatic one at start, is shown on the page.
            LoginManager.Instance.PropertyChanged += (sender, e) =>
            {
                if ("CurrentLoginStatus" == e.PropertyName && LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoginFailed)
                {
                    Dispatcher.InvokeAsync(() => loginFailedText.Visibility = Visibility.Visible);
                }
            };
        }

        /// <summary>
        /// Each time the page comes back (at start, after signing out) it shows the last account
        /// and server that signed in.
        /// </summary>
        private void LoginView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                userNameBox.Text = Utils.getTmpUserName();
                serverBox.Text = Utils.getTmpServerDomainIp();
                passwordBox.Clear();
                loginFailedText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// login refuses to start unless the status is NotLogin, so a failed sign-in is reset
        /// first.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            loginFailedText.Visibility = Visibility.Collapsed;
            if (LoginManager.Instance.CurrentLoginStatus == LoginStatus.LoginFailed)
            {
                LoginManager.Instance.CurrentLoginStatus = LoginStatus.NotLogin;
            }
            LoginManager.Instance.login(userNameBox.Text.Trim(), passwordBox.Password, serverBox.Text.Trim());
        }

        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            LoginManager.Instance.CurrentLoginStatus = LoginStatus.LoginSkipped;
        }
    }
}
