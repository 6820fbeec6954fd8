namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// Thresholds for the mouse gestures that show or switch the tool windows over the video.
    /// </summary>
    static class ToolWindowSwitchHelper
    {
        /// <summary>
        /// Clicks closer together than this are ignored.
        /// </summary>
        public const int MOUSE_LEFT_BUTTON_DOWN_TIME_INTERVAL_IN_MILLISECONDS = 500;
        /// <summary>
        /// A pause longer than this between moves starts a new gesture.
        /// </summary>
        public const int MOUSE_MOVE_TIME_INTERVAL_IN_MILLISECONDS = 300;
        /// <summary>
        /// A gesture counts once it has moved farther than this.
        /// </summary>
        public const int MOUSE_MOVE_MIN_DISTANCE = 10;
    }
}
