/*
 * JSON shape of a server user, returned by GetUserByUserId, FindUser and ChangeUserDisplayName.
 * Fields absent from the answer keep their defaults: null text, 0 numbers and false flags.
 */
namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    /// <summary>
    /// A user of the server as found by id, name or call number.
    /// </summary>
    public class UserRest
    {
        /// <summary>
        /// This id is numeric while LoginProfileRest.id is text, so moving between them needs a
        /// conversion.
        /// </summary>
        public int id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        public string password { get; set; }
        public bool passwordModifiedByUser { get; set; }
        public string email { get; set; }
        public string telephone { get; set; }
        public string cellphone { get; set; }
        public string callNumber { get; set; }
        public string vmr { get; set; }
        public string sipUserName { get; set; }
        public string sipAuthName { get; set; }
        public string sipPassword { get; set; }
        public int company { get; set; }
        public string description { get; set; }
        public string imageURL { get; set; }
        public bool systemmanager { get; set; }
        public int status { get; set; }
        public long lastModifiedTime { get; set; }
    }
}
