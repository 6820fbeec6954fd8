using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.View;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System.IO;
using System.Reflection;
using System.Windows;

namespace EasyVideoWin
{
    /// <summary>
    /// The entry point. Command line: <c>EasyVideoWin.exe [server conferenceId]</c>; given both,
    /// the program joins that conference once it is registered (join by link).
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The order matters: LoginManager reads the link when it is first used, the engine's
        /// calls are queued on the worker thread, several classes cast Application.MainWindow to
        /// MainWindow when first used, and VideoView must exist before the video windows show.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The program's own log, beside the engine's in the data folder.
            RollingFileAppender logFile = new RollingFileAppender
            {
                File = Path.Combine(Utils.getAppDataPath(), "EasyVideoWin.log"),
                Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline"),
                MaxSizeRollBackups = 5
            };
            logFile.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), logFile);

            if (e.Args.Length >= 2)
            {
                Utils.SetUrlJoinConfServerAddress(e.Args[0]);
                Utils.SetUrlJoinConfId(e.Args[1]);
                log.InfoFormat("Join by link: server {0}, conference {1}", e.Args[0], e.Args[1]);
            }

            WorkerThreadManager workerThreadManager = WorkerThreadManager.Instance;
            SdkWrapper.SdkWrapper.Instance.sdkInitialize(Utils.getAppDataPath());
            // The engine starts at its own rate; the stored one, as the settings page shows it, applies.
            SdkWrapper.SdkWrapper.Instance.setBandwidth(ConfigManager.Instance.GetCurrentCallRate());
            SdkWrapper.SdkWrapper.Instance.setUserAgent(System.Windows.Forms.Application.ProductName, System.Windows.Forms.Application.ProductVersion);

            MainWindow mainWindow = new MainWindow();
            this.MainWindow = mainWindow;
            LoginManager.Instance.LoginWindow = mainWindow;
            mainWindow.videoArea.Content = VideoView.Instance;
            mainWindow.Show();
            // The in-call bars subscribe the video windows' and the engine's events when built.
            TitleBarWindow titleBarWindow = TitleBarWindow.Instance;
            BottomBarWindow bottomBarWindow = BottomBarWindow.Instance;
            BottomAudioBarWindow bottomAudioBarWindow = BottomAudioBarWindow.Instance;

            LoginManager.Instance.TryAutoLogin();
        }
    }
}
