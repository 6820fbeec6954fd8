/*
 * User control for a settings entry that exposes a title, content text, a label, an image, a
 * text-block visibility and a command as dependency properties, so markup can bind to them. Clicks
 * reaching button_Click are raised again through the control's own Click event, with this control
 * as the sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace EasyVideoWin.CustomControls
{
    /// <summary>
    /// SettingOperationButton.xaml 的交互逻辑
    /// </summary>
    public partial class SettingOperationButton : System.Windows.Controls.UserControl
    {
        public SettingOperationButton()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Every registration here passes no change callback, so setting a value runs no code in
        /// this class; text and image default to null.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(SettingOperationButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.Register("ContentText", typeof(string), typeof(SettingOperationButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ContentTextlabelProperty = DependencyProperty.Register("ContentTextlabel", typeof(string), typeof(SettingOperationButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ContentImageProperty = DependencyProperty.Register("ContentImage", typeof(ImageSource), typeof(SettingOperationButton), new UIPropertyMetadata(null));
        /// <summary>
        /// These wrappers only call GetValue and SetValue; bindings and styles set the dependency
        /// property directly and never pass through these setters, so logic added here would not
        /// always run.
        /// </summary>
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }
        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set { SetValue(ContentTextProperty, value); }
        }
        public string ContentTextlabel
        {
            get { return (string)GetValue(ContentTextlabelProperty); }
            set { SetValue(ContentTextlabelProperty, value); }
        }
        public ImageSource ContentImage
        {
            get { return (ImageSource)GetValue(ContentImageProperty); }
            set { SetValue(ContentImageProperty, value); }
        }
        /// <summary>
        /// Plain CLR event rather than a routed event, so it does not bubble through the element
        /// tree to ancestors.
        /// </summary>
        public event RoutedEventHandler Click;
        /// <summary>
        /// Defaults to Visible, so the text block shows unless a caller sets Hidden or Collapsed.
        /// </summary>
        public static readonly DependencyProperty VisibilityTextBlockProperty = DependencyProperty.Register("VisibilityTextBlock", typeof(Visibility), typeof(SettingOperationButton), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Command is only stored here; this class never checks or executes it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SettingOperationButton), new UIPropertyMetadata(null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        /// <summary>
        /// Passes the routed args on unchanged but replaces the sender with this control; with no
        /// subscribers the click is dropped.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
        public Visibility VisibilityTextBlock
        {
            get { return (Visibility)GetValue(VisibilityTextBlockProperty); }
            set { SetValue(VisibilityTextBlockProperty, value); }
        }
    }
}
