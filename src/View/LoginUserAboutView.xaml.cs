using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.ViewModel;
using log4net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserAboutView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserAboutView : UserControl
    {
        public LoginUserAboutView()
        {
            InitializeComponent();
            // Only the number comes from Utils; the "Version:" label is set in XAML.
            versionNumber.Text = Utils.GetEdition();
        }

        /// <summary>
        /// The engine makes the archive and then asks where to save it, on an STA thread of its
        /// own; the waiting window is shown until it is done.
        /// </summary>
        private void CollectLog_Click(object sender, RoutedEventArgs e)
        {
            var waitingView = new WaitingCollectLogView
            {
                Owner = Application.Current.MainWindow
            };
            var thread = new Thread(() =>
            {
                SdkWrapper.SdkWrapper.Instance.diagnostic();
                waitingView.Dispatcher.BeginInvoke(new System.Action(waitingView.Close));
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            waitingView.ShowDialog();
        }

    }
}
