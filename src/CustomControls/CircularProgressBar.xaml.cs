using System.Windows.Controls;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// A ring that keeps turning while it is shown, for waits of unknown length.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
