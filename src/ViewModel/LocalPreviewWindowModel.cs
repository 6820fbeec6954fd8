/*
 * Shows, places and hides the singleton local preview window during a call by overriding the show,
 * hide and reorganize steps of VideoWindowModel. The window is owned by either the main window or
 * the people video window. It is sized in proportion to the main window and pinned near its
 * bottom-right corner.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class LocalPreviewWindowModel : VideoWindowModel
    {

        protected override void DoShowWindow()
        {
            // The main window is the owner only when whiteboard mode is off, content is being
            // received, and content does not open in a new window. Every other case makes
            // PeopleVideoWindow the owner.
            if (!CallController.Instance._isStartWhiteBoardMode && _contentStreamStatus == ContentStreamStatus.ReceivingStarted
                && !Utils.GetOpenNewWinInContentStream())
            {
                LocalPreviewWindow.Instance.Owner = App.Current.MainWindow;
            }
            else
            {
                LocalPreviewWindow.Instance.Owner = PeopleVideoWindow.Instance;
            }

            Rect mainWindowRect = Utils.getMainWindowRect();
            // Scales from the design width. For example, a main window 1.5 times the design width
            // makes the preview 1.5 times its default size and widens the right gap from 20 to 30.
            double zoomRatio = mainWindowRect.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;
            LocalPreviewWindow.Instance.Width = DEFAULT_WINDOW_WIDTH * zoomRatio;
            LocalPreviewWindow.Instance.Height = DEFAULT_WINDOW_HEIGHT * zoomRatio;
            // Places the preview's bottom edge a scaled bottom margin above the main window's
            // bottom edge.
            LocalPreviewWindow.Instance.Top = mainWindowRect.Top + mainWindowRect.Height - LocalPreviewWindow.Instance.Height - OperationBarWindowModelBase.MARGIN_BOTTOM * zoomRatio;
            LocalPreviewWindow.Instance.Left = mainWindowRect.Left + mainWindowRect.Width - LocalPreviewWindow.Instance.Width - 20 * zoomRatio;

            LocalPreviewWindow.Instance.WindowState = WindowState.Normal;
            LocalPreviewWindow.Instance.Show();
        }

        protected override void HideWindow()
        {
            // Dispatcher.Invoke runs the change on the UI thread. Owner is cleared before Hide, so
            // the preview is detached from whichever window owned it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LocalPreviewWindow.Instance.Owner = null;
                LocalPreviewWindow.Instance.Hide();
            });
        }

        protected override void ReOrganizeWindow()
        {
            // When content opens in its own window, the current owner is kept.
            if (!Utils.GetOpenNewWinInContentStream())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LocalPreviewWindow.Instance.Owner = App.Current.MainWindow;
                });
            }
        }
    }
}
