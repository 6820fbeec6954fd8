/*
 * Computes the screen rectangle for a message box window, scaled and centred over an owner or,
 * when no owner is given, over the main window. The scale comes from the owner's size ratio or
 * from the main window's width against its design width.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyVideoWin.CustomControls
{
    class MessageBoxUtil
    {
        public static Rect getOwnerWindowRect(Window messageBox, IMessageBoxOwner owner)
        {
            double myscale = 1;
            double ownerLeft = 0;
            double ownerTop = 0;
            double ownerWidth = 0;
            double ownerHeight = 0;

            if (owner == null)
            {
                System.Windows.Rect rect = EasyVideoWin.Helpers.Utils.getMainWindowRect();

                ownerWidth = rect.Width;
                ownerHeight = rect.Height;
                ownerLeft = rect.Left;
                ownerTop = rect.Top;

                // Ratio of current to design width, e.g. a main window 1.5 times its design width
                // scales the box by 1.5.
                myscale = (rect.Width / EasyVideoWin.Helpers.Utils.MAIN_WINDOW_DESIGN_WIDTH);
            }
            else
            {
                ownerWidth = owner.getWidth();
                ownerHeight = owner.getHeight();
                ownerLeft = owner.getLeft();
                ownerTop = owner.getTop();
                myscale = owner.getSizeRatio();
            }
            // A zero or negative ratio falls back to 1, so a collapsed owner cannot shrink the box
            // to nothing.
            myscale = myscale > 0 ? myscale : 1;

            if (myscale != 1)
            {
                double messageWidth = messageBox.Width * myscale;
                double messageHeight = messageBox.Height * myscale;

                // Centres the scaled box, e.g. owner left 100 and width 800 with a box width of
                // 300 gives 100 + (800 - 300) / 2 = 350.
                double messageLeft = ownerLeft + ((ownerWidth - messageWidth) / 2);
                double messageTop = ownerTop + ((ownerHeight - messageHeight) / 2);

                return new Rect(messageLeft, messageTop, messageWidth, messageHeight);
            }
            else
            {
                // At scale 1 the box keeps its own current position and is not recentred over the
                // owner.
                return new Rect(messageBox.Left, messageBox.Top, messageBox.Width, messageBox.Height);
            }
        }
    }
}
