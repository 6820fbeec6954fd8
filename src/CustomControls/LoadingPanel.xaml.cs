using System.Windows.Controls;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// The turning ring with a short waiting text under it.
    /// </summary>
    public partial class LoadingPanel : UserControl
    {
        public LoadingPanel()
        {
            InitializeComponent();
        }
    }
}
