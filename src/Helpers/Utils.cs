/*
 * Holds the client's shared static helpers: stored user settings, address checks, server URL
 * building, cleanup of the dialed address and main-window geometry. Every setting goes through
 * GetSetting and SaveSetting, which re-read the whole JSON file under one lock, so each save is a
 * read-modify-write of all keys. Concurrent saves within the process therefore cannot drop each
 * other's keys. Typed getters sit on top of these: bool keys parse the stored text, and some keys
 * fall back to defaults when stored empty. The URL-join address and id and the running-conference
 * flag and id live only in static fields for the life of the process.
 */
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// Shared helpers. The user's settings live in one JSON file (string key to string value)
    /// under getAppDataPath(), read afresh on every get; unset text reads as "".
    /// </summary>
    static class Utils
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int MAIN_WINDOW_DESIGN_WIDTH = 1024;
        public const int MAIN_WINDOW_DESIGN_HEIGHT = 576;
        public const int TITLE_BAR_DESIGN_HEIGHT = 40;
        /// <summary>
        /// 576 + 40 = 616, the design height including the title bar.
        /// </summary>
        public const int WINDOW_DESIGN_HEIGHT = MAIN_WINDOW_DESIGN_HEIGHT + TITLE_BAR_DESIGN_HEIGHT;
        public const string WHITEBOARD_NAME = "EasyVideoWin";

        private const string SETTINGS_FILE_NAME = "settings.json";
        /// <summary>
        /// Both GetSetting and SaveSetting take this lock, so a read never sees a half-written file
        /// from another thread of this process.
        /// </summary>
        private static readonly object _settingsLock = new object();

        private static readonly Regex IPV4_REGEX = new Regex(@"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        // Dot-separated labels of letters, digits and inner hyphens, with at least one letter.
        private static readonly Regex HOST_NAME_REGEX = new Regex(@"^(?=.*[A-Za-z])[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)*$");

        /// <summary>
        /// These four are kept in memory only and are never written to the settings file.
        /// </summary>
        private static string _urlJoinConfServerAddress = "";
        private static string _urlJoinConfId = "";
        private static bool _isConfRunning;
        private static string _runningConfId = "";

        public static Brush DefaultBackGround
        {
            get { return Brushes.Transparent; }
        }

        public static Brush SelectedBackGround
        {
            // Each get returns a new brush: white at alpha 0x4D, which is 77 of 255 or about 30%
            // opaque.
            get { return new SolidColorBrush(Color.FromArgb(0x4D, 0xFF, 0xFF, 0xFF)); }
        }

        #region Stored settings
        public static string getAppDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasyVideoWin");
            // CreateDirectory does nothing when the folder exists, so every caller can rely on the
            // folder being there.
            Directory.CreateDirectory(path);
            return path;
        }

        private static string SettingsFilePath
        {
            get { return Path.Combine(getAppDataPath(), SETTINGS_FILE_NAME); }
        }

        /// <summary>
        /// A missing file, or a file whose JSON is null, gives an empty map; malformed JSON throws
        /// from DeserializeObject to the caller. Both callers hold _settingsLock around this.
        /// </summary>
        private static Dictionary<string, string> LoadSettings()
        {
            string path = SettingsFilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        internal static string GetSetting(string key)
        {
            lock (_settingsLock)
            {
                string value;
                // An absent key and a stored null both read as "", so callers cannot tell unset
                // from empty.
                return LoadSettings().TryGetValue(key, out value) && value != null ? value : "";
            }
        }

        internal static void SaveSetting(string key, string value)
        {
            lock (_settingsLock)
            {
                Dictionary<string, string> settings = LoadSettings();
                // Null is stored as "", the same as GetSetting would read it, and the whole map is
                // rewritten, so every other key is kept.
                settings[key] = value ?? "";
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }

        private static bool GetBoolSetting(string key)
        {
            bool value;
            // Only text that bool.TryParse reads as true, such as "True" or "true", gives true; a
            // missing or unparseable value reads as false.
            return bool.TryParse(GetSetting(key), out value) && value;
        }

        private static string GetSetting(string key, string defaultValue)
        {
            string value = GetSetting(key);
            // An empty stored value counts as unset, so a ServerPort saved as "" still gives
            // "443".
            return "" == value ? defaultValue : value;
        }

        public static bool GetOpenNewWinInContentStream()
        {
            return GetBoolSetting("OpenNewWinInContentStream");
        }

        public static bool GetAutoAnswer()
        {
            return GetBoolSetting("AutoAnswer");
        }

        public static void SetScreenPicPath(string path)
        {
            SaveSetting("ScreenPicPath", path);
        }

        /// <summary>
        /// "EN_US" or "ZH_CN"; unset, it follows the system's display language.
        /// </summary>
        public static string GetLanguage()
        {
            string language = GetSetting("Language");
            if (language == LanguageType.EN_US.ToString() || language == LanguageType.ZH_CN.ToString())
            {
                return language;
            }
            // For example, a Chinese UI culture such as zh-CN or zh-TW gives ZH_CN; every other
            // culture gives EN_US.
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? LanguageType.ZH_CN.ToString() : LanguageType.EN_US.ToString();
        }

        public static SipSetting GetSipSetting()
        {
            // Each property reads the file again, eight reads in all; missing keys give "" and a
            // false EnableRegistration.
            return new SipSetting
            {
                TransportProtocol = GetSetting("SipTransportProtocol"),
                ScreenName = GetSetting("SipScreenName"),
                EnableRegistration = GetBoolSetting("SipEnableRegistration"),
                ProxyServerAddress = GetSetting("SipProxyServerAddress"),
                Domain = GetSetting("SipDomain"),
                SignInAddress = GetSetting("SipSignInAddress"),
                AuthenticationUserName = GetSetting("SipAuthenticationUserName"),
                AuthenticationPassword = GetSetting("SipAuthenticationPassword")
            };
        }

        /// <summary>
        /// Each SaveSetting rewrites the file, so the eight keys are written one after another, not
        /// at once. EnableRegistration is stored as "True" or "False", which GetBoolSetting parses
        /// back.
        /// </summary>
        public static void SaveSipSetting(SipSetting setting)
        {
            SaveSetting("SipTransportProtocol", setting.TransportProtocol);
            SaveSetting("SipScreenName", setting.ScreenName);
            SaveSetting("SipEnableRegistration", setting.EnableRegistration.ToString());
            SaveSetting("SipProxyServerAddress", setting.ProxyServerAddress);
            SaveSetting("SipDomain", setting.Domain);
            SaveSetting("SipSignInAddress", setting.SignInAddress);
            SaveSetting("SipAuthenticationUserName", setting.AuthenticationUserName);
            SaveSetting("SipAuthenticationPassword", setting.AuthenticationPassword);
        }
        #endregion

        #region Sign-in
        public static string getTmpUserName()
        {
            return GetSetting("TmpUserName");
        }

        public static void setTmpUserName(string userName)
        {
            SaveSetting("TmpUserName", userName);
        }

        public static void setUserName(string userName)
        {
            SaveSetting("UserName", userName);
        }

        public static string getTmpServerDomainIp()
        {
            return GetSetting("TmpServerDomainIp");
        }

        public static void setTmpServerDomainIp(string server)
        {
            SaveSetting("TmpServerDomainIp", server);
        }

        public static void setServerDomainIp(string server)
        {
            SaveSetting("ServerDomainIp", server);
        }

        public static string getPwd()
        {
            return GetSetting("Password");
        }

        public static void setPwd(string pwd)
        {
            SaveSetting("Password", pwd);
        }

        /// <summary>
        /// The login status is remembered, so a program closed while logged in signs in again on
        /// the next start, and one that was logged out does not.
        /// </summary>
        public static void SetLoginStatus(LoginStatus status)
        {
            SaveSetting("LoginStatus", status.ToString());
        }

        public static bool isAutoLogin()
        {
            // Any stored value other than the name of LoggedIn, including an unset one, means no
            // automatic sign-in.
            return LoginStatus.LoggedIn.ToString() == GetSetting("LoginStatus");
        }

        public static string getCurSavedUserHeaderImgPath()
        {
            // The file name follows the stored TmpUserName: "user1" gives user1_header.jpg, and an
            // unset name gives _header.jpg.
            return Path.Combine(getAppDataPath(), getTmpUserName() + "_header.jpg");
        }
        #endregion

        #region Server addresses
        public static string GetPort()
        {
            return GetSetting("ServerPort", "443");
        }

        internal static string GetServerBaseUrl()
        {
            return GetSetting("ServerScheme", "https") + "://" + RcmApiManager.Instance.UcmIp + ":" + GetPort();
        }

        /// <summary>
        /// A server-relative path such as "/userFiles/avatar/42.jpg" to a full URL; no path gives "".
        /// </summary>
        public static string GetEntireImageUrl(string path)
        {
            // The path is appended without a separator, so it must bring its own leading '/'.
            return string.IsNullOrEmpty(path) ? "" : GetServerBaseUrl() + path;
        }

        public static string getAcsServerAddressFromConfig()
        {
            return GetSetting("AcsServerAddress");
        }

        public static void SetUrlJoinConfServerAddress(string address)
        {
            _urlJoinConfServerAddress = address;
        }

        public static string GetUrlJoinConfServerAddress()
        {
            return _urlJoinConfServerAddress;
        }

        public static void SetUrlJoinConfId(string confId)
        {
            _urlJoinConfId = confId;
        }

        public static string GetUrlJoinConfId()
        {
            return _urlJoinConfId;
        }

        /// <summary>
        /// A host name or an IPv4 address, either optionally followed by ":port". domain is the
        /// trimmed address.
        /// </summary>
        public static bool isDomainAddressValid(string address, out string domain)
        {
            // Null is treated as empty, and domain is set even when the result is false; an empty
            // address fails both patterns.
            domain = address == null ? "" : address.Trim();
            string host;
            return SplitPort(domain, out host) && (IPV4_REGEX.IsMatch(host) || HOST_NAME_REGEX.IsMatch(host));
        }

        /// <summary>
        /// An IPv4 address, optionally followed by ":port".
        /// </summary>
        public static bool IPCheck(string ip)
        {
            string host;
            return ip != null && SplitPort(ip.Trim(), out host) && IPV4_REGEX.IsMatch(host);
        }

        /// <summary>
        /// host is the address without a trailing ":port"; false when that port is not 1-65535.
        /// </summary>
        private static bool SplitPort(string address, out string host)
        {
            host = address;
            // The split is at the last colon, so an IPv6 literal like ::1 leaves host ":", which
            // neither pattern accepts.
            int colon = address.LastIndexOf(':');
            if (colon < 0)
            {
                return true;
            }
            host = address.Substring(0, colon);
            int port;
            // NumberStyles.None allows digits only, so "80" passes but "+80", " 80" and an empty
            // port after a trailing colon fail.
            return int.TryParse(address.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port) && port > 0 && port <= 65535;
        }

        /// <summary>
        /// The first IPv4 address of a network interface that is up, other than loopback; "" when
        /// there is none.
        /// </summary>
        public static string getSystemIPAddress()
        {
            // The order follows GetAllNetworkInterfaces, so with several adapters up the first one
            // listed wins; IPv6 addresses are skipped.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(unicast => unicast.Address.ToString())
                .FirstOrDefault() ?? "";
        }
        #endregion

        #region Call state
        public static void SetIsConfRunning(bool isRunning)
        {
            _isConfRunning = isRunning;
        }

        public static void SetRunningConfId(string confId)
        {
            _runningConfId = confId;
        }

        /// <summary>
        /// The dialed address as the user typed it: CallController's address without the "sip:"
        /// scheme, the ":5061" port and the ";transport=..." parameters it adds when not
        /// registered.
        /// </summary>
        public static string FetchLoginSkippedDialingAddr()
        {
            // A null DialingAddr reads as "".
            string address = CallController.Instance.DialingAddr ?? "";
            if (address.StartsWith("sip:"))
            {
                address = address.Substring("sip:".Length);
            }
            int semicolon = address.IndexOf(';');
            string typed = semicolon < 0 ? address : address.Substring(0, semicolon);
            // For example, "sip:1001@host:5061;transport=tls" becomes "1001@host"; with
            // ";transport=tcp" only the parameters go and the port stays, giving "1001@host:5061".
            return address.EndsWith(";transport=tls") && typed.EndsWith(":5061")
                ? typed.Substring(0, typed.Length - ":5061".Length) : typed;
        }
        #endregion

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long DateTimeToStamp(DateTime time)
        {
            // DateTimeOffset takes a Local or Unspecified time as local time and a Utc time as
            // UTC, so the result depends on time.Kind.
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        public static string GetEdition()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// The picture the engine sends behind the user's avatar while the local video is
        /// suspended: a plain dark image, written to the app data folder on first use.
        /// </summary>
        public static string GetSuspendedVideoBackground()
        {
            string path = Path.Combine(getAppDataPath(), "suspended_video_background.bmp");
            // The file is created once; later calls return the existing file as it is.
            if (!File.Exists(path))
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(MAIN_WINDOW_DESIGN_WIDTH, MAIN_WINDOW_DESIGN_HEIGHT))
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // FromArgb with three values gives a fully opaque colour.
                    graphics.Clear(System.Drawing.Color.FromArgb(0x2B, 0x2B, 0x2B));
                    bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
                }
            }
            return path;
        }

        #region Main window geometry
        /// <summary>
        /// Sequential layout keeps the four ints in the order user32 fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Fills rect with the window's outer bounds in screen pixels.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// The main window's bounds in device-independent units. They come from the native window
        /// because Left and Top keep the restore position while the window is maximized.
        /// </summary>
        public static Rect getMainWindowRect()
        {
            // This reads WPF objects of the main window, so it runs on the UI thread that owns
            // them, after MainWindow is set.
            Window mainWindow = Application.Current.MainWindow;
            RECT rect;
            GetWindowRect(new WindowInteropHelper(mainWindow).Handle, out rect);
            // For example, at 150% scaling a window 1536 pixels wide has DpiScaleX 1.5 and gives a
            // width of 1024.
            DpiScale dpi = VisualTreeHelper.GetDpi(mainWindow);
            return new Rect(rect.Left / dpi.DpiScaleX, rect.Top / dpi.DpiScaleY,
                (rect.Right - rect.Left) / dpi.DpiScaleX, (rect.Bottom - rect.Top) / dpi.DpiScaleY);
        }

        /// <summary>
        /// The main window's width over its design width.
        /// </summary>
        public static double GetMainWindowSizeRatio()
        {
            // A width of 1536 units gives 1.5; the height is not used.
            return getMainWindowRect().Width / MAIN_WINDOW_DESIGN_WIDTH;
        }
        #endregion
    }
}
