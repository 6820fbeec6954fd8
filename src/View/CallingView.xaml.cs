/*
 * Code-behind for a user control; its constructor only loads the layout defined in XAML.
 */
using EasyVideoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// CallingView.xaml 的交互逻辑
    /// </summary>
    public partial class CallingView : UserControl
    {
        public CallingView()
        {
            InitializeComponent();
        }
    }
}
