/*
 * Lets the user choose a call rate from a fixed set of radio buttons, 384 through 4096. On
 * construction, initData reads the current rate from ConfigManager and checks the matching button.
 * Save_Click writes the checked rate back, closes the window and then raises ListenerCallRate so a
 * subscriber can react. The window also scales itself on load and can be closed or minimized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyVideoWin.View
{
    /// <summary>
    /// 码率窗口
    /// </summary>
    public partial class CallRateView : Window
    {
        /// <summary>
        /// Rate matching the checked button, kept in step by both initData and Save_Click.
        /// </summary>
        private int _callRate;

        public event ListenerCallRateHandler ListenerCallRate = null;

        public CallRateView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets IsChecked on the named radio buttons,
            // which exist only once the XAML is loaded.
            initData();
        }

        //关闭
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        //保存
        private void Save_Click(object sender, MouseButtonEventArgs e)
        {
            // Buttons are tested in ascending order and the first checked one wins; each branch
            // stores the rate in ConfigManager before closing.
            if (CallRate384.IsChecked.Value)
            {
                _callRate = 384;
                Model.ConfigManager.Instance.SetCallRate(384);
                Close();
            }
            else if (CallRate512.IsChecked.Value)
            {
                _callRate = 512;
                Model.ConfigManager.Instance.SetCallRate(512);
                Close();
            }
            else if (CallRate768.IsChecked.Value)
            {
                _callRate = 768;
                Model.ConfigManager.Instance.SetCallRate(768);
                Close();
            }
            else if (CallRate1024.IsChecked.Value)
            {
                _callRate = 1024;
                Model.ConfigManager.Instance.SetCallRate(1024);
                Close();
            }
            else if (CallRate1536.IsChecked.Value)
            {
                _callRate = 1536;
                Model.ConfigManager.Instance.SetCallRate(1536);
                Close();
            }
            else if (CallRate2048.IsChecked.Value)
            {
                _callRate = 2048;
                Model.ConfigManager.Instance.SetCallRate(2048);
                Close();
            }
            else if (CallRate4096.IsChecked.Value)
            {
                _callRate = 4096;
                Model.ConfigManager.Instance.SetCallRate(4096);
                Close();
            }

            // Raised on every save click, even when no button was checked and nothing was stored,
            // and only after Close has already run.
            if (ListenerCallRate != null)
            {
                ListenerCallRate();
            }
        }

        /// <summary>
        /// 通过配置文件初始化内容
        /// </summary>
        public void initData()
        {
            int tempCallRate = Model.ConfigManager.Instance.GetCurrentCallRate();
            // Any stored value outside the listed rates, including 1024 itself, falls to the else
            // branch, so a stored 1000 shows as 1024.
            if (tempCallRate == 384)
            {
                _callRate = 384;
                CallRate384.IsChecked = true;
            }
            else if (tempCallRate == 512)
            {
                _callRate = 512;
                CallRate512.IsChecked = true;
            }
            else if (tempCallRate == 768)
            {
                _callRate = 768;
                CallRate768.IsChecked = true;
            }
            else if (tempCallRate == 1536)
            {
                _callRate = 1536;
                CallRate1536.IsChecked = true;
            }
            else if (tempCallRate == 2048)
            {
                _callRate = 2048;
                CallRate2048.IsChecked = true;
            }
            else if (tempCallRate == 4096)
            {
                _callRate = 4096;
                CallRate4096.IsChecked = true;
            }
            else
            {
                _callRate = 1024;
                CallRate1024.IsChecked = true;
            }
        }
        
        //最小化
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Width and height are multiplied by the main window's size ratio; with a ratio of
            // 1.5, a 400 by 300 window becomes 600 by 450.
            double ratio = Helpers.Utils.GetMainWindowSizeRatio();
            this.Width *= ratio;
            this.Height *= ratio;
        }

        public delegate void ListenerCallRateHandler();
    }
}
