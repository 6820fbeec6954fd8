/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it adds no handlers
 * or state of its own.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using EasyVideoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserInviteBuddyView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserInviteBuddyView : UserControl
    {
        public LoginUserInviteBuddyView()
        {
            InitializeComponent();
        }
    }
}
