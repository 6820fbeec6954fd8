/*
 * Body of ChangeUserDisplayName, holding only the new name.
 */
namespace EasyVideoWin.Model.RcmModel.RcmRest
{
    public class UserDisplayNameRest
    {
        public string displayName { get; set; }
    }
}
