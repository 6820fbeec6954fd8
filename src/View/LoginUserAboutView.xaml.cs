using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.ViewModel;
using log4net;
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

    }
}
