/*
 * Holds two independently settable content stream statuses, labelled last and current.
 */
namespace EasyVideoWin.Model
{
    public class ContentStreamInfo
    {
        /// <summary>
        /// Nothing here copies CurrentStatus into LastStatus; callers set each separately.
        /// </summary>
        public ContentStreamStatus LastStatus { get; set; }
        public ContentStreamStatus CurrentStatus { get; set; }
    }
}
