namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Body of an error answer of the server.
    /// </summary>
    public class ErrorMessageRest
    {
        public const int UCM_ERR_INVALID_TOKEN = 1001;

        public int errorCode { get; set; }
        public string errorInfo { get; set; }
    }
}
