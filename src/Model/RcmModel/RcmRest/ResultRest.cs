namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Plain answer of the server, e.g. result "ok" or "failure".
    /// </summary>
    public class ResultRest
    {
        public string result { get; set; }
    }
}
