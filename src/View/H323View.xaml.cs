/*
 * Code-behind for the H323 user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// H323View.xaml 的交互逻辑
    /// </summary>
    public partial class H323View : UserControl
    {
        public H323View()
        {
            InitializeComponent();
        }
    }
}
