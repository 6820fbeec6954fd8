using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using CefSharp;
using CefSharp.WinForms;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using log4net;
using Screen = System.Windows.Forms.Screen;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The whiteboard: a web page in a browser control, shown while a board is presented or
    /// received, with a small toolbar window. Closing it leaves the board; the window itself is
    /// only ever hidden.
    /// </summary>
    public partial class ContentWhiteboard : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static ContentWhiteboard _instance = new ContentWhiteboard();

        public delegate void WhiteBoardExitHandler(string reason);
        /// <summary>
        /// Raised after the user has left the board and the window is collapsed.
        /// </summary>
        public event WhiteBoardExitHandler ListeneWhiteBoardExit;

        public readonly IWebBrowser browser;
        private readonly Window _toolbar;
        private volatile bool _isStarted = false;

        private ContentWhiteboard()
        {
            InitializeComponent();

            ChromiumWebBrowser chromiumWebBrowser = new ChromiumWebBrowser("about:blank");
            browserHost.Child = chromiumWebBrowser;
            browser = chromiumWebBrowser;

            Button exitButton = new Button();
            exitButton.Content = "Exit whiteboard";
            exitButton.Margin = new Thickness(6);
            exitButton.Click += (sender, e) => Close();
            _toolbar = new Window();
            _toolbar.Title = "Whiteboard tools";
            _toolbar.Width = 160;
            _toolbar.Height = 44;
            _toolbar.WindowStyle = WindowStyle.None;
            _toolbar.ResizeMode = ResizeMode.NoResize;
            _toolbar.ShowInTaskbar = false;
            _toolbar.Content = exitButton;
        }

        public static ContentWhiteboard Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set while this side presents the board.
        /// </summary>
        public bool Initiator { get; set; }

        public bool isHighDpiDevice
        {
            get { return VisualTreeHelper.GetDpi(this).DpiScaleX > 1; }
        }

        /// <summary>
        /// The native window handle, which exists once the window has been shown.
        /// </summary>
        public IntPtr handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        public Window getControlToolBarView()
        {
            return _toolbar;
        }

        /// <summary>
        /// The board counts as started from when it is shown with its toolbar until it is hidden
        /// or disconnected.
        /// </summary>
        public bool IsWhiteBoardStarted()
        {
            return _isStarted;
        }

        /// <summary>
        /// Shows the toolbar at the top of the board's screen, or hides it (screen may then be null).
        /// </summary>
        public void ShowOrHideToolbar(bool show, Screen screen)
        {
            _isStarted = show;
            if (show)
            {
                _toolbar.Owner = this;
                ContentControlView.PlaceAtTopCentre(_toolbar, screen);
                _toolbar.Show();
            }
            else
            {
                _toolbar.Hide();
            }
        }

        public void ChangeWindowStatusToMax()
        {
            VideoContentWindow.SetMaximized(this, false);
        }

        public void ChangeWindowStatusToFull()
        {
            VideoContentWindow.SetMaximized(this, true);
        }

        /// <summary>
        /// Tells the page to leave the board and hides the toolbar; this side is then neither in
        /// whiteboard mode nor the presenter.
        /// </summary>
        public void DisconnectingWhiteBoard()
        {
            log.Info("disconnect from the white board");
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("window.disconnect()", "about:blank", 1);
            ShowOrHideToolbar(false, null);
            Initiator = false;
            CallController.Instance._isStartWhiteBoardMode = false;
        }

        /// <summary>
        /// Copies the board as it shows on screen into a PNG in the chosen screen picture folder,
        /// or in the user's pictures folder when none is chosen. Nothing is saved while the window
        /// is not shown.
        /// </summary>
        public void AutoSaveWindowToImage()
        {
            if (!IsVisible || WindowState == WindowState.Minimized)
            {
                return;
            }

            System.Windows.Forms.Control control = (System.Windows.Forms.Control)browser;
            Rectangle area = control.RectangleToScreen(control.ClientRectangle);
            string folder = Utils.GetSetting("ScreenPicPath");
            if ("" == folder)
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            string path = Path.Combine(folder, "whiteboard_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");

            using (Bitmap bitmap = new Bitmap(area.Width, area.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(area.Location, System.Drawing.Point.Empty, area.Size);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            log.InfoFormat("white board saved to {0}", path);
        }

        /// <summary>
        /// The jwt parameter of the address last loaded, or null when it has none.
        /// </summary>
        public string getJwtParam()
        {
            string jwt = HttpUtility.ParseQueryString(new Uri(browser.Address).Query)["jwt"];
            log.InfoFormat("white board address has a jwt parameter: {0}", jwt != null);
            return jwt;
        }

        /// <summary>
        /// Closing, also from the toolbar, leaves the board: a presented board stops being sent.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            if (!IsVisible)
            {
                return;
            }

            if (Initiator)
            {
                WorkerThreadManager.Instance.CallControllerWorkDispatcher.InvokeAsync(() =>
                {
                    SdkWrapper.SdkWrapper.Instance.stopSendContent();
                });
                CallController.Instance.CurrentContentStreamStatus = ContentStreamStatus.Idle;
            }
            DisconnectingWhiteBoard();
            AutoSaveWindowToImage();
            Visibility = Visibility.Collapsed;
            ListeneWhiteBoardExit?.Invoke("closed by the user");
        }
    }
}
