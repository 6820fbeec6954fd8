namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Password change: the current password and the new one, as the user typed them.
    /// </summary>
    public class PasswordRest
    {
        public string password { get; set; }
        public string newPassword { get; set; }
    }
}
