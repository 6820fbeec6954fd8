/*
 * Tests the helper layer: settings saved and read back, server address and number checks, hashing,
 * a TCP reachability probe, and camera and call rate settings handed to the calling engine. Each
 * test starts from the base class's settings folder, and getters return defaults until a setter
 * writes a value there. The camera and call rate tests set values through ConfigManager and read
 * the result from SdkWrapper.Instance, so both must use the same engine.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.SdkWrapper;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EasyVideoWin.Tests
{
    public class HelpersTests : SettingsFolderTest
    {
        [Fact]
        public void SignInFieldsAreEmptyUntilSavedAndStayInTheSettingsFolder()
        {
            // With nothing stored, every sign-in getter returns the empty string rather than null,
            // and automatic sign-in is off.
            Assert.Equal("", Utils.getTmpUserName());
            Assert.Equal("", Utils.getTmpServerDomainIp());
            Assert.Equal("", Utils.getPwd());
            Assert.False(Utils.isAutoLogin());

            Utils.setTmpUserName("alice");
            Utils.setTmpServerDomainIp("127.0.0.1");
            Utils.setPwd("secret");
            // The stored login status is what isAutoLogin reads later on: LoggedIn turns it on,
            // and NotLogin at the end turns it off again.
            Utils.SetLoginStatus(LoginStatus.LoggedIn);

            // Another settings folder holds none of it; back in this one, all of it reads again.
            string otherHome = NewConfigHome();
            // Pointing XDG_CONFIG_HOME at a new, empty folder makes the getter return "" again.
            // This shows the values were written into the folder rather than only held in memory.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", otherHome);
            Assert.Equal("", Utils.getTmpUserName());
            // The variable is set back before the temporary folder is deleted, so the checks that
            // follow read _configHome again and find everything that was saved.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Directory.Delete(otherHome, true);

            Assert.Equal("alice", Utils.getTmpUserName());
            Assert.Equal("127.0.0.1", Utils.getTmpServerDomainIp());
            Assert.Equal("secret", Utils.getPwd());
            Assert.True(Utils.isAutoLogin());

            // Logging out turns the automatic sign-in off again.
            Utils.SetLoginStatus(LoginStatus.NotLogin);
            Assert.False(Utils.isAutoLogin());
        }

        [Fact]
        public void SipSettingsSurviveASaveWithEmptyDefaults()
        {
            // A SipSetting that was never saved comes back with empty strings rather than null,
            // and with registration off.
            SipSetting empty = Utils.GetSipSetting();
            Assert.Equal("", empty.TransportProtocol);
            Assert.Equal("", empty.ScreenName);
            Assert.Equal("", empty.ProxyServerAddress);
            Assert.Equal("", empty.AuthenticationPassword);
            Assert.False(empty.EnableRegistration);

            Utils.SaveSipSetting(new SipSetting
            {
                TransportProtocol = "TLS",
                ScreenName = "Room 1",
                EnableRegistration = true,
                ProxyServerAddress = "127.0.0.1:5061",
                Domain = "example.org",
                SignInAddress = "room1@example.org",
                AuthenticationUserName = "room1",
                AuthenticationPassword = "pw"
            });

            SipSetting read = Utils.GetSipSetting();
            // Seven fields are compared as one ordered array, so a failure message shows which
            // position differs.
            Assert.Equal(new[] { "TLS", "Room 1", "127.0.0.1:5061", "example.org", "room1@example.org", "room1", "pw" },
                new[] { read.TransportProtocol, read.ScreenName, read.ProxyServerAddress, read.Domain, read.SignInAddress, read.AuthenticationUserName, read.AuthenticationPassword });
            Assert.True(read.EnableRegistration);
        }

        [Fact]
        public void ImageUrlsUseTheServerAndTheStoredSchemeAndPort()
        {
            RcmApiManager.Instance.UcmIp = "127.0.0.1";
            Assert.Equal("https://127.0.0.1:443/userFiles/avatar/42.jpg", Utils.GetEntireImageUrl("/userFiles/avatar/42.jpg"));

            // Stored values replace both defaults. An empty relative path gives "" rather than a
            // bare server address.
            Utils.SaveSetting("ServerScheme", "http");
            Utils.SaveSetting("ServerPort", "8080");
            Assert.Equal("http://127.0.0.1:8080/userFiles/avatar/42.jpg", Utils.GetEntireImageUrl("/userFiles/avatar/42.jpg"));
            Assert.Equal("", Utils.GetEntireImageUrl(""));
        }

        /// <summary>
        /// Each row gives the input, whether it is valid, and the value written to the out
        /// parameter. Surrounding spaces are trimmed (" server:5060 " gives "server:5060"). An
        /// octet above 255, port 0, a non-numeric port and an underscore all fail, and the input
        /// still comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("sip.example.com", true, "sip.example.com")]
        [InlineData("127.0.0.1", true, "127.0.0.1")]
        [InlineData("127.0.0.1:5061", true, "127.0.0.1:5061")]
        [InlineData(" server:5060 ", true, "server:5060")]
        [InlineData("", false, "")]
        [InlineData("127.0.0.256", false, "127.0.0.256")]
        [InlineData("127.0.0.1:0", false, "127.0.0.1:0")]
        [InlineData("server:port", false, "server:port")]
        [InlineData("bad_name", false, "bad_name")]
        public void ServerAddressRules(string address, bool valid, string domain)
        {
            string result;
            Assert.Equal(valid, Utils.isDomainAddressValid(address, out result));
            Assert.Equal(domain, result);
        }

        /// <summary>
        /// An IPv4 address is accepted with or without a port. A bare number such as "1234" is
        /// rejected, and so is a port above 65535.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("127.0.0.1:5060", true)]
        [InlineData("1234", false)]
        [InlineData("127.0.0.1:99999", false)]
        [InlineData("", false)]
        public void IpModeNumberRules(string number, bool isIp)
        {
            Assert.Equal(isIp, Utils.IPCheck(number));
        }

        [Fact]
        public void Sha1GivesTheLowercaseHexDigest()
        {
            // The digest must come back as 40 lowercase hex characters; an uppercase digest would
            // fail this check.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", CryptoUtil.Sha1("abc"));
        }

        [Fact]
        public void ConnectableOnlyWhileSomethingListens()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint, so
            // this test cannot collide with another listener.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(SocketUtil.connectable("127.0.0.1", port));
            listener.Stop();
            // Once the listener has stopped, nothing accepts on that port, so a false result shows
            // that connectable really tries a connection.
            Assert.False(SocketUtil.connectable("127.0.0.1", port));
        }

        [Fact]
        public void CamerasAreTheEngineNamesAndTheSelectionReachesTheEngine()
        {
            string[] listed = SdkWrapper.SdkWrapper.Instance.getDevices(DeviceType.cam);
            string[] cameras = ConfigManager.Instance.GetCameras().ToArray();
            // The engine's list may contain empty names. GetCameras must drop exactly those and
            // keep the rest in the same order.
            Assert.Equal(listed.Where(name => name != "").ToArray(), cameras);
            // Makes an empty device list fail here with a clear message, before the Last() calls
            // below would throw.
            Assert.NotEmpty(cameras);

            ConfigManager.Instance.SetCamera(cameras.Last());
            Assert.Equal(cameras.Last(), SdkWrapper.SdkWrapper.Instance.getCurrentDevice(DeviceType.cam));
            Assert.Equal(cameras.Last(), ConfigManager.Instance.GetCurrentCamera());
        }

        [Fact]
        public void CallRateIsStoredAndHandedToTheEngine()
        {
            // With nothing stored, the engine's bandwidth is the rate.
            Assert.Equal(SdkWrapper.SdkWrapper.Instance.getCurrentBandwidth(), ConfigManager.Instance.GetCurrentCallRate());

            // SetCallRate both stores the rate and passes it to the engine, as getCurrentBandwidth
            // shows.
            ConfigManager.Instance.SetCallRate(768);
            Assert.Equal(768, SdkWrapper.SdkWrapper.Instance.getCurrentBandwidth());

            // Once stored, the stored rate is the one reported, whatever the engine holds.
            SdkWrapper.SdkWrapper.Instance.setBandwidth(512);
            // The engine was set to 512 after 768 was stored, yet 768 is reported. The stored rate
            // therefore comes first, and the engine's bandwidth is used only when nothing is
            // stored.
            Assert.Equal(768, ConfigManager.Instance.GetCurrentCallRate());
        }
    }
}
