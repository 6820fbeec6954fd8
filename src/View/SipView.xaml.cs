using EasyVideoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The SIP settings on SipViewModel. The stored settings are loaded each time the view is
    /// shown; the password box is kept in step with the view model by hand, as it cannot be bound.
    /// </summary>
    public partial class SipView : UserControl
    {
        private SipViewModel _sipViewModel;

        public SipView()
        {
            InitializeComponent();
            _sipViewModel = (SipViewModel)this.DataContext;
            this.IsVisibleChanged += SipView_IsVisibleChanged;
        }

        private void SipView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _sipViewModel.RefreshData();
                passwordBox.Password = _sipViewModel.AuthenticationPassword;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _sipViewModel.AuthenticationPassword = passwordBox.Password;
        }
    }
}
