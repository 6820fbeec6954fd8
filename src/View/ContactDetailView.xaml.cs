/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// ContactDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactDetailView : UserControl
    {
        public ContactDetailView()
        {
            InitializeComponent();
        }

    }
}
