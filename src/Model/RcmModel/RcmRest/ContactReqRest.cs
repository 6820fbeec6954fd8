/*
 * Request body for AddContact, carrying only the id of the user to add.
 */
namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    public class ContactReqRest
    {
        public int userId { get; set; }
    }
}
