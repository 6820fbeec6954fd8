namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// DataContext of OperationBarWindow; the window binds nothing yet.
    /// </summary>
    class OperationBarWindowModel : ViewModelBase
    {
    }
}
