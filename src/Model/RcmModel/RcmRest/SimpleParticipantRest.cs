namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// A participant of a conference; UserId is 0 for a participant who is not a server user.
    /// </summary>
    public class SimpleParticipantRest
    {
        public string Name { get; set; }
        public int UserId { get; set; }
        public bool VideoMode { get; set; }
    }
}
