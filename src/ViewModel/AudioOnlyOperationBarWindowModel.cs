/*
 * Empty view model with only a parameterless constructor and no state.
 */
namespace EasyVideoWin.ViewModel
{
    class AudioOnlyOperationBarWindowModel
    {
        public AudioOnlyOperationBarWindowModel()
        {
        }
    }
}
