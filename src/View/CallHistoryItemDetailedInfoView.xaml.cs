/*
 * Code-behind for a user control that loads its XAML and then refreshes its call history detail
 * view model.
 */
using EasyVideoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// CallHistoryItemDetailedInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class CallHistoryItemDetailedInfoView : UserControl
    {
        public CallHistoryItemDetailedInfoView()
        {
            InitializeComponent();
            CallHistoryItemDetailedInfoViewModel callHistory=this.DataContext as CallHistoryItemDetailedInfoViewModel;
            // A DataContext of another type, or none set yet, skips the refresh.
            if(callHistory!=null)
            {
                callHistory.RefreshData();
            }
        }
    }
}
