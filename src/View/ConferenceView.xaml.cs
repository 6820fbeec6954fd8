/*
 * Code-behind for a user control whose constructor just builds its XAML-declared layout.
 */
using System.Windows.Controls;

namespace EasyVideoWin.View
{
    /// <summary>
    /// ConferenceView.xaml 的交互逻辑
    /// </summary>
    public partial class ConferenceView : UserControl
    {
        public ConferenceView()
        {
            InitializeComponent();
        }
    }
}
