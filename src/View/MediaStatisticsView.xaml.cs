/*
 * Shows one window of statistics for the current call. Shows fetches the stats of the audio, video
 * and content streams from SdkWrapper and builds one row per ITEMS entry, with a column per
 * stream. The single instance is created when the class is first used, and closing only hides it,
 * so every Shows rebuilds the rows and reopens the same window.
 */
using EasyVideoWin.SdkWrapper;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EasyVideoWin.View
{
    /// <summary>
    /// The engine's statistics of the audio, video and content streams of the current call.
    /// Closing only hides it, so the single instance can be shown again.
    /// </summary>
    public partial class MediaStatisticsView : Window
    {
        /// <summary>
        /// The static initializer creates this on the first use of the class, so that use must be
        /// on the UI thread, as for any WPF window.
        /// </summary>
        private static MediaStatisticsView _instance = new MediaStatisticsView();

        /// <summary>
        /// The order matters: Shows reads stats[0], [1] and [2] as audio, video and content.
        /// </summary>
        private static readonly LinphoneStreamType[] STREAMS =
        {
            LinphoneStreamType.LinphoneStreamTypeAudio,
            LinphoneStreamType.LinphoneStreamTypeVideo,
            LinphoneStreamType.LinphoneStreamTypeContent
        };

        /// <summary>
        /// Each entry pairs a row label with a selector applied to all three streams' stats, so
        /// adding an entry adds a row.
        /// </summary>
        private static readonly (string Item, Func<StreamStats, object> Value)[] ITEMS =
        {
            ("Codec", s => s.codec),
            ("Send resolution", s => s.sendVideoSize),
            ("Receive resolution", s => s.recvVideoSize),
            ("Send frame rate", s => s.send_frame_rate),
            ("Receive frame rate", s => s.receive_frame_rate),
            ("Upload bandwidth", s => s.upload_bw),
            ("Download bandwidth", s => s.download_bw),
            ("Set upload rate", s => s.setting_upload_call_rate),
            ("Set download rate", s => s.setting_download_call_rate),
            ("Packets sent", s => s.packet_send),
            ("Packets received", s => s.packet_recv),
            ("Packets lost (send)", s => s.packet_sender_loss),
            ("Packets lost (receive)", s => s.packet_recv_loss),
            ("Loss rate % (send)", s => s.sender_loss_rate),
            ("Loss rate % (receive)", s => s.recv_loss_reate),
            ("Packets discarded", s => s.packet_discard),
            ("Packets late", s => s.packet_outtime),
            ("Bad packets", s => s.packet_bad),
            ("Encrypted", s => s.isEncrypted != 0)
        };

        private MediaStatisticsView()
        {
            InitializeComponent();
        }

        public static MediaStatisticsView Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Reads the statistics afresh on every call.
        /// </summary>
        public void Shows()
        {
            StreamStats[] stats = STREAMS.Select(t => SdkWrapper.SdkWrapper.Instance.getCallStats(t)).ToArray();
            // The anonymous rows expose Item, Audio, Video and Content to the list's bindings.
            // ToList runs the selectors now, so the rows are a snapshot until the next call.
            statisticsList.ItemsSource = ITEMS.Select(i => new
            {
                i.Item,
                Audio = i.Value(stats[0]),
                Video = i.Value(stats[1]),
                Content = i.Value(stats[2])
            }).ToList();
            // Being owned by the main window keeps this window above it.
            Owner = Application.Current.MainWindow;
            Show();
            // Activate brings the window forward when it was already showing.
            Activate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling turns every close, the title bar's included, into a hide. A closed WPF
            // window cannot be shown again, so the static instance must never really close.
            e.Cancel = true;
            Hide();
        }
    }
}
