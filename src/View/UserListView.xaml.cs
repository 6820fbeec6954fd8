using EasyVideoWin.Model;
using EasyVideoWin.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyVideoWin.View
{
    /// <summary>
    /// Finds server users by name and adds them as contacts. The list is reloaded each time the
    /// view is shown.
    /// </summary>
    public partial class UserListView : UserControl
    {
        public UserListView()
        {
            InitializeComponent();
            ContactManager.Instance.SearchTexBoxHandler += text => SearchBox.Text = text;
            IsVisibleChanged += UserListView_IsVisibleChanged;
        }

        private void UserListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Deferred: the reload opens a modal progress dialog, which must not start while
                // the view is still being laid out.
                Dispatcher.BeginInvoke(new Action((DataContext as UserListViewModel).RefreshUserList));
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                SearchBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
    }
}
