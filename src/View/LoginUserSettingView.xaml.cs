/*
 * Settings panel that shows the folder where screenshots are saved and the current and suggested
 * call rates. The constructor fills the call-rate label, reads the saved folder, and subscribes to
 * language changes so the localized suggested-rate text is rebuilt. Choosing a folder goes through
 * a Windows Forms folder dialog, and only a non-empty path is saved and shown. The call-rate
 * button opens a modal dialog whose ListenerCallRate event runs changeCallRateLabel again, so a
 * new rate appears as soon as it is set.
 */
using EasyVideoWin.CustomControls;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EasyVideoWin.View
{
    /// <summary>
    /// LoginUserSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUserSettingView : UserControl
    {
        public LoginUserSettingView()
        {
            InitializeComponent();
            // This runs right after the XAML is loaded and reads from SdkWrapper and
            // ConfigManager, so both must be usable when the control is built.
            changeCallRateLabel();
            // The key Utils.SetScreenPicPath stores the path under.
            ScreenPicPathText.Text = Utils.GetSetting("ScreenPicPath");
            // On each language change the suggested-rate prefix is fetched again for the new
            // language.
            LanguageUtil.Instance.LanguageChanged += OnLanguageChanged;
        }

        private void ChangeScreenPicPath(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = LanguageUtil.Instance.GetValueByKey("SELECT_SCREEN_PIC_PATH");
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderBrowserDialog.SelectedPath;
                // If the dialog is cancelled or the path is empty, the stored setting and the text
                // box stay as they were.
                if (selectedPath != null && !selectedPath.Equals(""))
                {
                    Utils.SetScreenPicPath(selectedPath);
                    ScreenPicPathText.Text = selectedPath;
                }
            }
        }

        /// <summary>
        /// This overload does the same thing as the one above, but takes mouse button event
        /// arguments so it can be wired to a mouse event in XAML.
        /// </summary>
        private void ChangeScreenPicPath(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = LanguageUtil.Instance.GetValueByKey("SELECT_SCREEN_PIC_PATH");
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderBrowserDialog.SelectedPath;
                if (selectedPath != null && !selectedPath.Equals(""))
                {
                    Utils.SetScreenPicPath(selectedPath);
                    ScreenPicPathText.Text = selectedPath;
                }
            }
        }

        /// <summary>
        /// The content text shows the configured rate, while the label combines the localized
        /// prefix with the rate suggested for the CPU level; for example, a suggested rate of 1536
        /// appears as the prefix followed by "1.5M".
        /// </summary>
        private void changeCallRateLabel()
        {
            int suggest_call_rate = SdkWrapper.SdkWrapper.Instance.getCallRateByCpuLevel();
            string suggest_call_rate_str = ConvertDataToString(suggest_call_rate);
            int current_call_rate = ConfigManager.Instance.GetCurrentCallRate();
            suggestCallRate.ContentText = ConvertDataToString(current_call_rate);
            suggestCallRate.ContentTextlabel = LanguageUtil.Instance.GetValueByKey("SUGGEST_CALL_RATE") + suggest_call_rate_str;
            suggestCallRate.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#edfbf0"));
            suggestCallRate.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5eb987"));
        }

        /// <summary>
        /// Rate values are in K: 384, 512 and 768 keep the K suffix, and 1024, 1536, 2048 and 4096
        /// become 1M, 1.5M, 2M and 4M. Any other value returns an empty string, so the label is
        /// left blank.
        /// </summary>
        private string ConvertDataToString(int callRate)
        {
            string rate = "";
            //1M=1048576B  
            //1K=1024B   
            switch (callRate)
            {
                case 384:
                case 512:
                case 768:
                    rate = callRate + "K";
                    break;
                case 1024:
                    rate = "1M";
                    break;
                case 1536:
                    rate = "1.5M";
                    break;
                case 2048:
                    rate = "2M";
                    break;
                case 4096:
                    rate = "4M";
                    break;
                default:
                    break;
            }
            return rate;
        }

        private void SetCallRateCommand(object sender, RoutedEventArgs e)
        {
            CallRateView crv = new CallRateView();
            // Setting the owner keeps the modal dialog above the main window.
            crv.Owner = Application.Current.MainWindow;
            // The handler is attached before ShowDialog, so a rate changed inside the dialog
            // refreshes this label right away.
            crv.ListenerCallRate += changeCallRateLabel;
            crv.initData();
            crv.ShowDialog();
        }

        private void OnLanguageChanged(object sender, LanguageType language)
        {
            changeCallRateLabel();
        }
    }
}
