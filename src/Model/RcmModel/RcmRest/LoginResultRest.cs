/*
 * JSON shapes of the answer that RcmApiManager.Login deserializes. The top-level token is kept for
 * later requests, and the profile and terminal details arrive as nested objects. Any field missing
 * from the answer stays null.
 */
namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Answer to a sign-in: the token later calls carry, the user's profile and its SIP terminal.
    /// </summary>
    public class LoginResultRest
    {
        public string token { get; set; }
        public LoginProfileRest profile { get; set; }
        public TerminalProfileRest terminalProfile { get; set; }
    }

    public class LoginProfileRest
    {
        /// <summary>
        /// This id is text, unlike the numeric UserRest.id, so it fits the string userId that
        /// GetUserByUserId, ChangePassword and ChangeUserDisplayName take.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        public string email { get; set; }
        public string cellphone { get; set; }
        public string telephone { get; set; }
        public string callNumber { get; set; }
        public string sipUserName { get; set; }
        public string sipAuthName { get; set; }
        public string sipPassword { get; set; }
        public string vmr { get; set; }
        public string imageURL { get; set; }
    }

    public class TerminalProfileRest
    {
        public string externalSipServer { get; set; }
        public string internalSipServer { get; set; }
        public string externalSipProtocol { get; set; }
        public string internalSipProtocol { get; set; }
        public string sipUserName { get; set; }
        public string sipPassword { get; set; }
    }
}
