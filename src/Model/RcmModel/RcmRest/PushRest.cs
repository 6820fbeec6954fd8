namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Invitation pushed to a user; launchTime is in milliseconds since the Unix epoch.
    /// </summary>
    public class PushRest
    {
        public int receiverUserId { get; set; }
        public long launchTime { get; set; }
        public bool videoCall { get; set; }
    }
}
