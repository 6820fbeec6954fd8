/*
 * Starts the calling engine once, from the static constructor, on a fresh temporary folder seeded
 * with four history rows, then drives it through SdkWrapper, CallController and
 * CallHistoryManager. These are shared singletons, so the tests end their calls, drop them from
 * the history, and restore bandwidth and login status. Tests that need a live call dial it and
 * wait until the engine reports a call quality before checking anything.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.SdkWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EasyVideoWin.Tests
{
    /// <summary>
    /// The app's calls on the calling-engine stand-in. The engine is started with a seeded history
    /// file but without the callbacks SdkWrapper.sdkInitialize registers: those reach CallController
    /// and the WPF dispatcher.
    /// </summary>
    public class EngineTests : SettingsFolderTest
    {
        [DllImport("EasyVideoWinSdk.dll")]
        static extern int EASY_VIDEO_SDK_API_initialize(string configPath, string certPath);

        static readonly SdkWrapper.SdkWrapper Sdk = SdkWrapper.SdkWrapper.Instance;

        static EngineTests()
        {
            string configPath = Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(configPath);
            // start time, directory (0 out, 1 in), duration, status (2 missed), video, number
            File.WriteAllLines(Path.Combine(configPath, "EasyVideoWinSdk_history.txt"), new[]
            {
                "100 0 60 0 1 1001@ucm.example",
                "300 1 0 2 1 1001",
                "200 1 30 0 0 1001@127.0.0.1",
                "400 3 10 0 1 1009",
            });
            // This runs before any test of the class touches the engine, since a static
            // constructor runs before the first instance is made.
            EASY_VIDEO_SDK_API_initialize(configPath, "");
        }

        static void WaitForStreams()
        {
            // A call quality of zero or more is taken as the sign that the call's streams run; the
            // test fails if that takes over five seconds.
            Assert.True(SpinWait.SpinUntil(() => CallController.Instance.GetCallQuality() >= 0, 5000));
        }

        [Fact]
        public void GetCallHistory_HoldsEndedCallsAndValidStoredOnes_UntilRemoved()
        {
            Assert.Equal(0, Sdk.dialOutCall("2001", true, false));
            WaitForStreams();
            // Ending the call is what writes it to the history read next, as outgoing (directory
            // 0), successful and video.
            Sdk.terminateCall("2001");

            List<CallLogItem> history = CallController.Instance.GetCallHistory();
            CallLogItem call = history.Single(i => i.farEndCallNumber == "2001");
            Assert.Equal(0UL, call.directory);
            Assert.Equal(LinphoneCallStatus.LinphoneCallSuccess, call.status);
            Assert.Equal(1, call.isVideoCall);
            Assert.Contains(history, i => i.farEndCallNumber == "1001@ucm.example");
            // directory 3 is outside what SdkWrapper accepts
            Assert.DoesNotContain(history, i => i.farEndCallNumber == "1009");

            // Removing it by number keeps the history as seeded for the other tests.
            CallController.Instance.RemoveCallHistory("2001");
            Assert.DoesNotContain(CallController.Instance.GetCallHistory(), i => i.farEndCallNumber == "2001");
        }

        static async Task<Dictionary<string, CallInfoHistoryItemByNumber>> RefreshAsync()
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the PropertyChanged raise.
            var done = new TaskCompletionSource<Dictionary<string, CallInfoHistoryItemByNumber>>(TaskCreationOptions.RunContinuationsAsynchronously);
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == "DictCallHistory") done.TrySetResult(CallHistoryManager.Instance.DictCallHistory);
            };
            // The handler is attached before the refresh starts, so a refresh that finishes at
            // once is not missed.
            CallHistoryManager.Instance.PropertyChanged += handler;
            try
            {
                // The refresh itself is not awaited; its result arrives through the event, and
                // WaitAsync throws a TimeoutException after ten seconds.
                CallHistoryManager.Instance.RefreshCallHistoryListAsync();
                return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                CallHistoryManager.Instance.PropertyChanged -= handler;
            }
        }

        [Fact]
        public async Task RefreshCallHistoryList_GroupsByNumberNewestFirst_StrippingHostsOnlyWhenRegistering()
        {
            // With registration on, hosts are stripped, so all three 1001 rows form one group,
            // newest first: 300 missed incoming, 200 incoming, 100 outgoing, with video flags 1,
            // 0, 1.
            Utils.SaveSipSetting(new SipSetting { EnableRegistration = true });
            var calls = (await RefreshAsync())["1001"].CallInfoList;
            Assert.Equal(new ulong[] { 300, 200, 100 }, calls.Select(c => c.StartTime));
            Assert.Equal(new[] { CallDirectionStatus.MissedCall, CallDirectionStatus.DialIn, CallDirectionStatus.DialOut },
                calls.Select(c => c.CurrentCallDirectionStatus));
            Assert.Equal(new[] { true, false, true }, calls.Select(c => c.IsVideoCall));

            Utils.SaveSipSetting(new SipSetting { EnableRegistration = false });
            var groups = await RefreshAsync();
            Assert.Single(groups["1001"].CallInfoList);
            Assert.Single(groups["1001@ucm.example"].CallInfoList);
            Assert.Equal("1001@127.0.0.1", groups["1001@127.0.0.1"].DisplayName);
        }

        [Fact]
        public void RefreshCallHistoryList_KeepsTheListWhenTheContactLookupFails()
        {
            // Held so the end can check by reference that the failed refresh left the very same
            // dictionary in place.
            Dictionary<string, CallInfoHistoryItemByNumber> shown = CallHistoryManager.Instance.DictCallHistory;
            // Signed in, as the sign-in leaves it, to a server address that answers with a web page.
            FieldInfo status = typeof(LoginManager).GetField("_loginStatus", BindingFlags.NonPublic | BindingFlags.Instance);
            object savedStatus = status.GetValue(LoginManager.Instance);
            using PageServer page = new PageServer();
            Utils.SaveSetting("ServerScheme", "http");
            Utils.SaveSetting("ServerPort", page.Port.ToString());
            RcmApiManager.Instance.UcmIp = "127.0.0.1";
            LoginManager.Instance.LoginResult = new LoginResultRest { terminalProfile = new TerminalProfileRest() };
            status.SetValue(LoginManager.Instance, LoginStatus.LoggedIn);
            ContactManager.Instance.ClearWebCastUserList();
            try
            {
                using PostQueue posts = new PostQueue();
                CallHistoryManager.Instance.RefreshCallHistoryListAsync();
                posts.RunNext();
            }
            finally
            {
                status.SetValue(LoginManager.Instance, savedStatus);
            }
            Assert.Same(shown, CallHistoryManager.Instance.DictCallHistory);
        }

        [Fact]
        public void SetDevice_MakesAListedDeviceCurrent()
        {
            // Each device type needs a non-empty name other than the current one, or First throws
            // and the test fails.
            foreach (DeviceType type in Enum.GetValues(typeof(DeviceType)))
            {
                string[] names = Sdk.getDevices(type);
                string other = names.First(n => n != "" && n != Sdk.getCurrentDevice(type));
                Sdk.setDevice(type, other);
                Assert.Equal(other, Sdk.getCurrentDevice(type));
            }
        }

        [Fact]
        public void CallControllerMuteAndVideoSuspend_SetTheEngineFlags()
        {
            CallController.Instance.MuteMic();
            CallController.Instance.SuspendLocalVideo();
            Assert.True(Sdk.isMicMuted());
            Assert.True(Sdk.isLocalVideoMuted());
            CallController.Instance.UnmuteMic();
            CallController.Instance.ResumeLocalVideo();
            Assert.False(Sdk.isMicMuted());
            Assert.False(Sdk.isLocalVideoMuted());
        }

        [Fact]
        public void PacketLossGrades_FollowTheWorstStreamOfTheCall()
        {
            // Without a call no stream reports: every grade is the best.
            Assert.Equal(5, CallController.Instance.GetMax_PacketLossRate());
            Assert.False(CallController.Instance.greatOrEqual_15_PacketLossRate());

            // The stand-in loses the part of the video rate above what the CPU level suggests;
            // audio loses nothing.
            int capacity = Sdk.getCallRateByCpuLevel();
            Sdk.dialOutCall("2002", true, false);
            try
            {
                WaitForStreams();
                Sdk.setBandwidth(capacity);
                Assert.Equal(5, CallController.Instance.GetMax_PacketLossRate());
                Assert.False(CallController.Instance.greatOrEqual_15_PacketLossRate());

                Sdk.setBandwidth(capacity * 5 / 4); // 20 % lost: a boundary, graded down
                Assert.Equal(2, CallController.Instance.GetMax_PacketLossRate());
                Assert.True(CallController.Instance.greatOrEqual_15_PacketLossRate());

                Sdk.setBandwidth(capacity * 2); // 50 % lost
                Assert.Equal(1, CallController.Instance.GetMax_PacketLossRate());
            }
            finally
            {
                // Ending the call, restoring the bandwidth and removing 2002 from the history
                // leave the engine as the other tests expect it.
                Sdk.terminateCall("2002");
                Sdk.setBandwidth(capacity);
                CallController.Instance.RemoveCallHistory("2002");
            }
        }
    }
}
