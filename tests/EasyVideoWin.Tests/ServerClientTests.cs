/*
 * Tests RcmApiManager and ContactManager against an in-process ConferenceServer whose port and the
 * http scheme are saved as settings, so API calls and GetEntireImageUrl reach it. Signing in sends
 * the password as SHA-1 hex, and later calls in the same test run as that account. A LoggedIn
 * status change starts a contacts fetch whose result lands on a PostQueue, and tests run those
 * posts by hand to control the order. The singletons outlive each test, so Dispose stops the
 * server and puts the login status back.
 */
using ConferenceServerStandIn;
using EasyVideoWin.Helpers;
using EasyVideoWin.Model;
using EasyVideoWin.Model.RcmModel;
using EasyVideoWin.Model.RcmModel.RcmRest;
using EasyVideoWin.ViewModel;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Xunit;

namespace EasyVideoWin.Tests
{
    /// <summary>
    /// RcmApiManager and ContactManager against the conference-server stand-in, started afresh on
    /// 127.0.0.1 for each test, with the settings folder in a temporary directory.
    /// </summary>
    public class ServerClientTests : SettingsFolderTest
    {
        /// <summary>
        /// The status is captured when the test object is built, before any test changes it, so
        /// Dispose can put the singleton back as it was.
        /// </summary>
        private readonly LoginStatus _savedLoginStatus = LoginManager.Instance.CurrentLoginStatus;
        private readonly ConferenceServer _server = new ConferenceServer();
        private readonly RcmApiManager _api = RcmApiManager.Instance;

        public ServerClientTests()
        {
            Utils.SaveSetting("ServerPort", _server.Start().ToString());
            Utils.SaveSetting("ServerScheme", "http");
            _api.UcmIp = "127.0.0.1";
        }

        public override void Dispose()
        {
            _server.Stop();
            // Set back without the NotLogin notification, which would reach the calling engine.
            typeof(LoginManager).GetField("_loginStatus", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(LoginManager.Instance, _savedLoginStatus);
            base.Dispose();
        }

        private LoginResultRest SignIn(string account, string password)
        {
            // Both callbacks throw, so a helper call that should succeed fails the test loudly.
            return _api.Login(new LoginRest { account = account, password = CryptoUtil.Sha1(password), language = "en" },
                e => throw e, r => throw new Exception(r.Content));
        }

        /// <summary>
        /// What LoginManager does with a sign-in result that ContactManager relies on. The contacts
        /// fetch that this starts ends with a post to the test's PostQueue.
        /// </summary>
        private void SignInToLoginManager(string account = "alice", string password = "alice123")
        {
            // The Id is set before the status changes, so the fetch that LoggedIn starts is for
            // this account.
            LoginManager.Instance.Id = SignIn(account, password).profile.id;
            // Going to LoggingIn first and then to LoggedIn makes the second assignment a real
            // change of status.
            LoginManager.Instance.CurrentLoginStatus = LoginStatus.LoggingIn;
            LoginManager.Instance.CurrentLoginStatus = LoginStatus.LoggedIn;
        }

        private static List<string> ContactListChanges()
        {
            List<string> changes = new List<string>();
            // Records each change's PropertyName in order, so a test can check exactly which
            // notifications were raised and how many.
            ContactManager.Instance.ContactListChanged += (s, e) => changes.Add(e.PropertyName);
            return changes;
        }

        [Fact]
        public void Login_GivesProfileAndToken_WrongPasswordOrNoServerReachTheCallbacks()
        {
            LoginResultRest result = SignIn("alice", "alice123");
            Assert.Equal("1", result.profile.id);
            Assert.Equal("Alice Chen", result.profile.displayName);
            Assert.Equal("1001", result.terminalProfile.sipUserName);
            Assert.False(string.IsNullOrEmpty(result.token));

            RestResponse error = null;
            // With a wrong password, Login returns null and passes the 401 response to the second
            // callback. Its error code is not the invalid-token code, so the failure is not taken
            // for an ended session.
            Assert.Null(_api.Login(new LoginRest { account = "alice", password = CryptoUtil.Sha1("wrong") },
                e => throw e, r => error = r));
            Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
            Assert.NotEqual(ErrorMessageRest.UCM_ERR_INVALID_TOKEN, JsonConvert.DeserializeObject<ErrorMessageRest>(error.Content).errorCode);

            // With the server stopped, the request cannot connect. Login then returns null and
            // passes an exception to the first callback instead.
            _server.Stop();
            Exception unreachable = null;
            Assert.Null(_api.Login(new LoginRest { account = "alice", password = CryptoUtil.Sha1("alice123") },
                e => unreachable = e, r => throw new Exception(r.Content)));
            Assert.NotNull(unreachable);
        }

        [Fact]
        public void SigningIn_FetchesTheContacts_MarksTheOwnRow_AndIsAContactFollowsTheList()
        {
            using PostQueue posts = new PostQueue();
            List<string> changes = ContactListChanges();
            SignInToLoginManager();
            // Runs the post that completes the fetch; the list is stored and RefreshList is raised
            // there.
            posts.RunNext();

            Assert.Equal(new[] { "RefreshList" }, changes);
            var contacts = ContactManager.Instance.GetContacts();
            Assert.Equal(new[] { 1, 2 }, contacts.Select(c => c.userId).OrderBy(i => i));
            // The signed-in user's own row gets the localized "ME" text in parentheses, while
            // other rows keep their plain names.
            Assert.Equal("Alice Chen (" + LanguageUtil.Instance.GetValueByKey("ME") + ")", contacts.Single(c => c.userId == 1).name);
            Assert.Equal("Bob Li", contacts.Single(c => c.userId == 2).name);
            // IsAContact checks against the fetched list: user 2 is in alice's list and user 3 is
            // not.
            Assert.True(ContactManager.Instance.IsAContact(2));
            Assert.False(ContactManager.Instance.IsAContact(3));
        }

        [Fact]
        public void AFailedOrOutdatedContactsFetch_ChangesNothing()
        {
            using PostQueue posts = new PostQueue();
            List<string> changes = ContactListChanges();

            // A server address that answers with a web page: the fetch fails and is only logged.
            string serverPort = Utils.GetSetting("ServerPort");
            using (PageServer page = new PageServer())
            {
                LoginManager.Instance.Id = SignIn("alice", "alice123").profile.id;
                Utils.SaveSetting("ServerPort", page.Port.ToString());
                LoginManager.Instance.CurrentLoginStatus = LoginStatus.LoggingIn;
                LoginManager.Instance.CurrentLoginStatus = LoginStatus.LoggedIn;
                posts.RunNext();
                // The page cannot be read as a contact list, so no notification is raised.
                Assert.Empty(changes);
            }

            // Signed in again as bob before alice's fetch has come back: only bob's list is taken.
            Utils.SaveSetting("ServerPort", serverPort);
            SignInToLoginManager("alice", "alice123");
            // Take removes alice's post without running it, so it can be run after bob's, like a
            // reply that arrives late.
            Action aliceFetched = posts.Take();
            SignInToLoginManager("bob", "bob123");
            posts.RunNext();
            // Alice's late result is ignored: only one RefreshList is raised, and the list holds
            // bob's single contact, userId 1.
            aliceFetched();

            Assert.Equal(new[] { "RefreshList" }, changes);
            Assert.Equal(new[] { 1 }, ContactManager.Instance.GetContacts().Select(c => c.userId));
        }

        [Fact]
        public void ContactDetail_ShowsTheContactsOwnPicture()
        {
            // The signed-in Id is 1 and the contact is 2, so HeaderUrl must come from the
            // contact's own imageURL.
            LoginManager.Instance.Id = "1";
            WebCastContactData bob = new WebCastContactData { userId = 2, imageURL = Utils.GetEntireImageUrl("/userFiles/avatar/2.jpg") };
            Assert.Equal(bob.imageURL, new ContactDetailViewModel(bob).HeaderUrl);
        }

        [Fact]
        public void UserSearch_ByNamePartAndByCallNumber()
        {
            using PostQueue posts = new PostQueue();
            SignInToLoginManager();
            posts.RunNext();
            // Empties the user list first, so only this search's results are checked.
            ContactManager.Instance.ClearWebCastUserList();

            // "O" matches bob, carol and room-a. canAddContact is false for bob, who is already in
            // alice's contacts, and true for carol, who is not.
            var users = ContactManager.Instance.getAllUsers("O");
            Assert.Equal(new[] { "bob", "carol", "room-a" }, users.Select(u => u.name).OrderBy(n => n));
            Assert.False(users.Single(u => u.name == "bob").canAddContact);
            Assert.True(users.Single(u => u.name == "carol").canAddContact);

            Assert.True(ContactManager.Instance.GetUserDataByCallNumber("1003", out WebCastUserData carol));
            Assert.Equal(3, carol.id);
            // A miss returns false but still hands back an object rather than null.
            Assert.False(ContactManager.Instance.GetUserDataByCallNumber("9999", out WebCastUserData nobody));
            Assert.NotNull(nobody);
        }

        [Fact]
        public void ContactAddedAndDeleted()
        {
            SignIn("alice", "alice123");

            // The added record comes back with the server's name for user 3 filled in.
            ContactRest added = _api.AddContact(new ContactReqRest { userId = 3 });
            Assert.Equal("Carol Wang", added.name);
            Assert.Contains(_api.GetContacts(), c => c.id == added.id);

            Assert.True(_api.DeleteContact(added.id));
            // Deleting the same id a second time returns false.
            Assert.False(_api.DeleteContact(added.id));
            Assert.DoesNotContain(_api.GetContacts(), c => c.userId == 3);
        }

        [Fact]
        public void ChangePassword_NeedsTheRightOldPassword()
        {
            SignIn("alice", "alice123");

            // Both passwords are passed as given, not hashed. "failure" versus "ok" in result
            // shows whether the old password matched.
            Assert.Equal("failure", _api.ChangePassword("1", new PasswordRest { password = "wrong", newPassword = "new456" }).result);
            Assert.Equal("ok", _api.ChangePassword("1", new PasswordRest { password = "alice123", newPassword = "new456" }).result);

            Assert.NotNull(SignIn("alice", "new456"));
        }

        [Fact]
        public void ChangeDisplayName()
        {
            SignIn("alice", "alice123");

            Assert.Equal("Alice C.", _api.ChangeUserDisplayName("1", new UserDisplayNameRest { displayName = "Alice C." }).displayName);
            Assert.Equal("Alice C.", _api.GetUserByUserId("1").displayName);
        }

        [Fact]
        public void UploadedPicture_IsDownloadedBack()
        {
            SignIn("alice", "alice123");
            string picture = Path.Combine(_configHome, "picture.jpg");
            // Three thousand bytes cycling through 0 to 255, so any cut-off or re-encoding shows
            // up in the byte comparison.
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(picture, bytes);

            Assert.Contains("success", _api.HttpUploadFile(picture));

            string imageUrl = Utils.GetEntireImageUrl(_api.GetUserByUserId("1").imageURL);
            string saved = Path.Combine(_configHome, "saved.jpg");
            Assert.True(_api.DownloadHeaderAvatar(imageUrl, saved));
            Assert.Equal(bytes, File.ReadAllBytes(saved));
            // No picture was uploaded for user 2, so that download returns false.
            Assert.False(_api.DownloadHeaderAvatar(Utils.GetEntireImageUrl("/userFiles/avatar/2.jpg"), saved));
        }

        [Fact]
        public void Participants_OfAConference()
        {
            SignIn("alice", "alice123");

            var participants = _api.GetSimpleParticipants(80001);
            Assert.Equal(new[] { "Alice Chen", "Bob Li", "Guest phone" }, participants.Select(p => p.Name));
            // Participants keep the server's order. The guest phone has no user behind it and
            // reports UserId 0.
            Assert.Equal(new[] { true, false, false }, participants.Select(p => p.VideoMode));
            Assert.Equal(0, participants[2].UserId);
        }

        [Fact]
        public void PushAndAcsInfo_AnswerOrReachTheErrorCallback()
        {
            SignIn("alice", "alice123");
            int errors = 0;

            Assert.Equal("ok", _api.PushService(new PushRest { receiverUserId = 2, launchTime = 5, videoCall = true }, r => errors++).result);
            // The sender recorded by the server is 1, the signed-in account's id, because the
            // request does not set senderUserId.
            Assert.Equal(1, (int)_server.Pushes.Single()["senderUserId"]);
            // Receiver 99 is unknown, so the result is null and the error callback runs once. Call
            // number 5555 adds the second error, which gives the total of 2.
            Assert.Null(_api.PushService(new PushRest { receiverUserId = 99 }, r => errors++));

            AcsRest acs = _api.GetAcsInfoByCallNumber("80001", r => errors++);
            Assert.Equal("127.0.0.1", acs.externalEdgeIp);
            // The token has three dot-separated parts, the shape of a JSON Web Token.
            Assert.Equal(3, acs.acsJsonWebToken.Split('.').Length);
            Assert.Null(_api.GetAcsInfoByCallNumber("5555", r => errors++));
            Assert.Equal(2, errors);
        }

        [Fact]
        public void SignOut_EndsTheToken()
        {
            SignIn("alice", "alice123");

            Assert.Equal("ok", _api.Logout().result);

            ErrorMessageRest error = null;
            // After Logout the old token is rejected: the call returns null, and its error body
            // carries UCM_ERR_INVALID_TOKEN.
            Assert.Null(_api.GetAcsInfoByCallNumber("80001", r => error = JsonConvert.DeserializeObject<ErrorMessageRest>(r.Content)));
            Assert.Equal(ErrorMessageRest.UCM_ERR_INVALID_TOKEN, error.errorCode);
        }
    }
}
