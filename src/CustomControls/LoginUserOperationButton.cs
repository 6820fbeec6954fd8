using System.Windows.Controls.Primitives;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// An entry of the side menus of the user and settings panels; the checked entry is the page
    /// shown.
    /// </summary>
    public class LoginUserOperationButton : ToggleButton
    {
    }
}
