using System.Windows.Controls;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// The plain button the views use for their small icon-like buttons (page left/right, delete).
    /// </summary>
    public class WpfImageButton : Button
    {
    }
}
