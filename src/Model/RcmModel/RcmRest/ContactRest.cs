/*
 * JSON shape of one contact as the server sends it, deserialized by RcmApiManager for GetContacts
 * and AddContact. Newtonsoft.Json fills the properties by their names, and fields the answer
 * leaves out keep their defaults: null text and 0 numbers.
 */
namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// A contact of the signed-in user (ownerId) pointing at another user (userId).
    /// </summary>
    public class ContactRest
    {
        public int id { get; set; }
        public int ownerId { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string telephone { get; set; }
        public string cellphone { get; set; }
        public string callNumber { get; set; }
        public string h323ConfNumber { get; set; }
        public string sipConfNumber { get; set; }
        public string pstn { get; set; }
        public string imageURL { get; set; }
        public string status { get; set; }
        public long lastModifiedTime { get; set; }
    }
}
