namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Sign-in request; password is the SHA-1 hex of the user's password.
    /// </summary>
    public class LoginRest
    {
        public string account { get; set; }
        public string password { get; set; }
        public string language { get; set; }
    }
}
