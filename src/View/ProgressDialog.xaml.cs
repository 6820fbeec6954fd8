/*
 * Shows one shared modal progress dialog owned by the main window. Each ShowDialog call first
 * copies the bounds from Utils.getMainWindowRect onto the dialog so it covers the main window,
 * then blocks in the base modal loop until the dialog closes.
 */
using EasyVideoWin.CustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace EasyVideoWin.View
{
    /// <summary>
    /// ProgressDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private static ProgressDialog instance = new ProgressDialog();

        private ProgressDialog()
        {
            this.InitializeComponent();
            // The owner is fixed once at construction, so the main window must already be set when
            // the instance is first created.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }
        public static ProgressDialog Instance
        {
            get
            {
                return instance;
            }
        }

        public void ShowDialog()
        {
            Rect bounds = Helpers.Utils.getMainWindowRect();
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            this.Top = bounds.Top;
            this.Left = bounds.Left;

            base.ShowDialog();
        }
    }
}
