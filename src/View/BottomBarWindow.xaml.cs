using EasyVideoWin.Helpers;
using EasyVideoWin.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The bar under a video call; BottomBarWindowModel places and shows it. It also tells the
    /// user when the engine hears speech on a muted microphone. It must be built at start, after
    /// the main window and VideoView, because the events it subscribes are raised without a null
    /// check.
    /// </summary>
    public partial class BottomBarWindow : Window
    {
        private static BottomBarWindow _instance = new BottomBarWindow();
        private BottomBarWindowModel _viewModel;

        private BottomBarWindow()
        {
            InitializeComponent();
            _viewModel = this.DataContext as BottomBarWindowModel;

            // A collapsed video window leaves an icon here that expands it again.
            PeopleVideoWindow.Instance.PeopleVideoWindowCollapse += () => _viewModel.ShowPeopleVideoIcon = true;
            LocalPreviewWindow.Instance.MouseLeftButtonDown += OnLocalPreviewWindowClicked;
            SdkWrapper.SdkWrapper.Instance.MuteSpeakingDetected += OnMuteSpeakingDetected;
            ((MainWindow)Application.Current.MainWindow).DpiChanged += _viewModel.OnDpiChanged;
        }

        public static BottomBarWindow Instance
        {
            get
            {
                return _instance;
            }
        }

        public void SendExpandLocalPreviewWindowEvent()
        {
            ((LocalPreviewWindowModel)LocalPreviewWindow.Instance.DataContext).IsShowWindow = true;
        }

        public void SendExpandPeopleVideoWindowEvent(bool silent)
        {
            PeopleVideoWindow.Instance.OnPeopleVideoWindowExpand(silent);
        }

        private void OnLocalPreviewWindowClicked(object sender, MouseButtonEventArgs e)
        {
            ((LocalPreviewWindowModel)LocalPreviewWindow.Instance.DataContext).IsShowWindow = false;
            _viewModel.ShowLocalPreviewIcon = true;
        }

        private void ExpandLocalPreview_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ExpandLocalPreviewWindow();
        }

        private void ExpandPeopleVideo_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ExpandPeopleVideoWindow();
        }

        /// <summary>
        /// Raised on the engine's thread.
        /// </summary>
        private void OnMuteSpeakingDetected(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                new PromptWindow().ShowPrompt(LanguageUtil.Instance.GetValueByKey("MICROPHONE_MUTED"), 0);
            });
        }
    }

    /// <summary>
    /// The share button, whose arrow shows whether the share picker is open.
    /// </summary>
    public class ShareButton : Button
    {
        public static readonly DependencyProperty ArrowImageProperty =
            DependencyProperty.Register("ArrowImage", typeof(ImageSource), typeof(ShareButton));

        public ImageSource ArrowImage
        {
            get { return (ImageSource)GetValue(ArrowImageProperty); }
            set { SetValue(ArrowImageProperty, value); }
        }
    }
}
