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

        public bool isWhiteBoardShowed()
        {
            return mainModel.isWhiteBoardShowed();
        }
    }
}
