namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// Whiteboard (ACS) access for one call number: the edge server addresses and the token.
    /// </summary>
    public class AcsRest
    {
        public string internalEdgeIp { get; set; }
        public string externalEdgeIp { get; set; }
        public string acsJsonWebToken { get; set; }

        public string toString()
        {
            return string.Format("internalEdgeIp={0}, externalEdgeIp={1}, acsJsonWebToken={2}", internalEdgeIp, externalEdgeIp, acsJsonWebToken);
        }
    }
}
