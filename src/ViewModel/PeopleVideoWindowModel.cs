/*
 * Sizes and places the singleton PeopleVideoWindow relative to the main window. When content is
 * received inside the main window (not in a new window) and whiteboard mode is off, the people
 * video shrinks to a default-sized window near the bottom right. Otherwise it covers the main
 * window's content area. SizeAsMainWindow reports which of these two layouts applies, using the
 * same conditions. Hiding and re-placing run on the UI dispatcher.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using System.Windows;

namespace EasyVideoWin.ViewModel
{
    class PeopleVideoWindowModel : VideoWindowModel
    {
        /// <summary>
        /// True in whiteboard mode, when content is not being received, or when content opens in a
        /// new window; false only for the small in-window layout.
        /// </summary>
        public bool SizeAsMainWindow
        {
            get
            {
                if (CallController.Instance._isStartWhiteBoardMode)
                {
                    return true;
                }

                if (this._contentStreamStatus == ContentStreamStatus.ReceivingStarted)
                {
                    if (Utils.GetOpenNewWinInContentStream())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        protected override void DoShowWindow()
        {
            Rect mainWindowSize = Utils.getMainWindowRect();
            // Design-to-screen scale. For example, a main window twice the design width gives
            // ratio 2, so every design offset doubles.
            double ratio = mainWindowSize.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

            if ((this._contentStreamStatus == ContentStreamStatus.ReceivingStarted) && (!Utils.GetOpenNewWinInContentStream()) && (!CallController.Instance._isStartWhiteBoardMode))
            {
                PeopleVideoWindow.Instance.Width = DEFAULT_WINDOW_WIDTH * ratio;
                PeopleVideoWindow.Instance.Height = DEFAULT_WINDOW_HEIGHT * ratio;
                // From the main window's bottom it subtracts the bar margin, a 30 design-pixel gap
                // and two default heights (the window's own height plus one more). This leaves a
                // slot of the same height free below the window.
                PeopleVideoWindow.Instance.Top = mainWindowSize.Top + mainWindowSize.Height - DEFAULT_WINDOW_HEIGHT * ratio - OperationBarWindowModelBase.MARGIN_BOTTOM * ratio - PeopleVideoWindow.Instance.Height - 30 * ratio;
                // Keeps the right edge 20 design pixels inside the main window's right edge.
                PeopleVideoWindow.Instance.Left = mainWindowSize.Left + mainWindowSize.Width - PeopleVideoWindow.Instance.Width - 20 * ratio;
            }
            else
            {
                PeopleVideoWindow.Instance.Left = mainWindowSize.Left;
                PeopleVideoWindow.Instance.Width = mainWindowSize.Width;
                double designAspectRatio = 0;
                switch (mainWindow.WindowState)
                {
                    case WindowState.Maximized:
                        // In full screen the video covers the whole main window rectangle, title
                        // area included.
                        if (mainWindow.FullScreenStatus)
                        {
                            PeopleVideoWindow.Instance.Top = mainWindowSize.Top;
                            PeopleVideoWindow.Instance.Height = mainWindowSize.Height;
                        }
                        else
                        {
                            // This equals ratio. If height would allow more scaling than width
                            // does, the content is scaled by width and the spare height is split
                            // equally above and below. For example, height H with design total h
                            // and ratio r gives a margin of (H − h·r)/2 at each side.
                            double mainContentRatio = mainWindowSize.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;
                            double maximumRatio = mainWindowSize.Height / (Utils.MAIN_WINDOW_DESIGN_HEIGHT + Utils.TITLE_BAR_DESIGN_HEIGHT);

                            double heightMargin = 0;
                            if (maximumRatio > mainContentRatio)
                            {
                                heightMargin = (mainWindowSize.Height - (Utils.MAIN_WINDOW_DESIGN_HEIGHT + Utils.TITLE_BAR_DESIGN_HEIGHT) * mainContentRatio) / 2.0;
                            }

                            PeopleVideoWindow.Instance.Top = mainWindowSize.Top + Utils.TITLE_BAR_DESIGN_HEIGHT * ratio + heightMargin;
                            PeopleVideoWindow.Instance.Height = mainWindowSize.Height - Utils.TITLE_BAR_DESIGN_HEIGHT * ratio - heightMargin * 2;
                        }
                        break;
                    case WindowState.Normal:
                        // Width / ((MAIN_WINDOW_DESIGN_WIDTH) / (design height + title)) equals
                        // ratio·(design height + title). Subtracting the scaled title bar leaves
                        // ratio·MAIN_WINDOW_DESIGN_HEIGHT.
                        PeopleVideoWindow.Instance.Top = mainWindowSize.Top + Utils.TITLE_BAR_DESIGN_HEIGHT * ratio;
                        designAspectRatio = (double)Utils.MAIN_WINDOW_DESIGN_WIDTH / (Utils.MAIN_WINDOW_DESIGN_HEIGHT + Utils.TITLE_BAR_DESIGN_HEIGHT);
                        PeopleVideoWindow.Instance.Height = mainWindowSize.Width / designAspectRatio - Utils.TITLE_BAR_DESIGN_HEIGHT * ratio;
                        break;
                    // In other states, such as Minimized, Top and Height keep their old values;
                    // only Left and Width were updated.
                    default:
                        break;
                }
            }

            PeopleVideoWindow.Instance.Owner = Application.Current.MainWindow;
            // Forces Normal so the bounds set above take effect.
            PeopleVideoWindow.Instance.WindowState = WindowState.Normal;
            PeopleVideoWindow.Instance.Show();
        }

        protected override void HideWindow()
        {
            // Invoke blocks the caller until the UI thread has cleared the owner and hidden the
            // window.
            Application.Current.Dispatcher.Invoke(new System.Action(
               () =>
               {
                   PeopleVideoWindow.Instance.Owner = null;
                   PeopleVideoWindow.Instance.Hide();
               }));
        }

        /// <summary>
        /// Applies only when whiteboard mode is off and content is not opened in a new window. It
        /// places the window directly above LocalPreviewWindow, 30 design pixels apart and sharing
        /// its left edge, so the preview must already be positioned.
        /// </summary>
        protected override void ReOrganizeWindow()
        {
            if (!CallController.Instance._isStartWhiteBoardMode)
            {
                if (!Utils.GetOpenNewWinInContentStream())
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            Rect mainWindowSize = Utils.getMainWindowRect();
                            double ratio = mainWindowSize.Width / Utils.MAIN_WINDOW_DESIGN_WIDTH;

                            PeopleVideoWindow.Instance.Width = DEFAULT_WINDOW_WIDTH * ratio;
                            PeopleVideoWindow.Instance.Height = DEFAULT_WINDOW_HEIGHT * ratio;
                            PeopleVideoWindow.Instance.Top = LocalPreviewWindow.Instance.Top - PeopleVideoWindow.Instance.Height - 30 * ratio;
                            PeopleVideoWindow.Instance.Left = LocalPreviewWindow.Instance.Left;
                        }));
                }
            }
        }
    }
}
