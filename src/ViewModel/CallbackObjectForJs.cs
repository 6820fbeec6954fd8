namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// Registered into the whiteboard page as "callbackObj"; the page's script calls these
    /// methods, which pass on to the bottom bar's model.
    /// </summary>
    class CallbackObjectForJs
    {
        public BottomBarWindowModel mainModel;

        public void showBoard()
        {
            mainModel.showBoard();
        }

        public void hideBoard()
        {
            mainModel.hideBoard();
        }

        /// <summary>
        /// The page calls on the browser's thread; the window is read on the UI thread.
        /// </summary>
        public bool isWhiteBoardShowed()
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() => mainModel.isWhiteBoardShowed());
        }
    }
}
