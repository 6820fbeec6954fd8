namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// The device a user signed in from; loginTime is a Unix time stamp.
    /// </summary>
    public class TerminalRest
    {
        public int userId { get; set; }
        public string platform { get; set; }
        public string deviceSN { get; set; }
        public string deviceName { get; set; }
        public string ipAddress { get; set; }
        public string language { get; set; }
        public string osVersion { get; set; }
        public string appVersion { get; set; }
        public long loginTime { get; set; }
    }
}
