/*
 * Wraps the conference server's REST API. Each public method names a resource under /api/v1/, and
 * Call sends it through Send, then turns the JSON answer into the requested type. Send adds the
 * stored token header and posts to a base URL rebuilt on every request from the settings and
 * UcmIp. It sorts failures into no answer, reported to onException, and an error status, reported
 * to onErrorResponse; both give null. Other calls carry a token only after a successful Login, and
 * a failed Login keeps any earlier token.
 */
using EasyVideoWin.Helpers;
using EasyVideoWin.HttpUtils;
using EasyVideoWin.Model.RcmModel.RcmRest;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EasyVideoWin.Model.RcmModel
{
    /// <summary>
    /// Singleton client of the conference server at Utils.GetServerBaseUrl(). Login keeps the
    /// token, which every later request carries in the "token" header. A call gives null (false)
    /// when the server cannot be reached or answers with an error (an ErrorMessageRest body).
    /// </summary>
    class RcmApiManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Prefix of every resource except the url given to DownloadHeaderAvatar, which is sent as
        /// it is.
        /// </summary>
        private const string API = "/api/v1/";

        private static readonly RcmApiManager _instance = new RcmApiManager();
        public static RcmApiManager Instance => _instance;

        private readonly RestHttpClient _http = new RestHttpClient();
        /// <summary>
        /// Set only by a successful Login; while it is null or empty, requests go without the
        /// header.
        /// </summary>
        private string _token;

        /// <summary>
        /// Utils.GetServerBaseUrl reads this on every request, so changing it points all later
        /// calls at the new host.
        /// </summary>
        public string UcmIp { get; set; }

        public LoginResultRest Login(LoginRest login, Action<Exception> onException, Action<RestResponse> onErrorResponse)
        {
            var result = Call<LoginResultRest>("login", Method.Post, login, onException, onErrorResponse);
            if (result != null)
            {
                // A successful answer without a token field stores null, and later requests then
                // go without the header.
                _token = result.token;
            }
            return result;
        }

        public ResultRest Logout()
        {
            return Call<ResultRest>("logout", Method.Post);
        }

        public ResultRest AddTerminal(TerminalRest terminal)
        {
            return Call<ResultRest>("terminals", Method.Post, terminal);
        }

        public List<ContactRest> GetContacts()
        {
            return Call<List<ContactRest>>("contacts", Method.Get);
        }

        public ContactRest AddContact(ContactReqRest contact)
        {
            return Call<ContactRest>("contacts", Method.Post, contact);
        }

        public bool DeleteContact(int contactId)
        {
            // Only success matters here, so the answer body is not parsed.
            return Send(API + "contacts/" + contactId, Method.Delete, null) != null;
        }

        public UserRest GetUserByUserId(string userId)
        {
            return Call<UserRest>("users/" + userId, Method.Get);
        }

        /// <summary>
        /// Keys "userName" (part of the name or display name) and "callNumber" (exact).
        /// </summary>
        public List<UserRest> FindUser(Dictionary<object, object> queryParameters)
        {
            // Values are escaped and null becomes empty, while keys are used raw: {userName: "a
            // b"} gives users?userName=a%20b.
            var query = queryParameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value?.ToString() ?? ""));
            return Call<List<UserRest>>("users?" + string.Join("&", query), Method.Get);
        }

        public ResultRest ChangePassword(string userId, PasswordRest password)
        {
            return Call<ResultRest>("users/" + userId + "/password", Method.Put, password);
        }

        public UserRest ChangeUserDisplayName(string userId, UserDisplayNameRest displayName)
        {
            return Call<UserRest>("users/" + userId + "/displayName", Method.Put, displayName);
        }

        /// <summary>
        /// Uploads the picture at the path as the signed-in user's avatar and returns the server's
        /// answer text, or null when the file cannot be read or the upload fails.
        /// </summary>
        public string HttpUploadFile(string path)
        {
            byte[] picture;
            try
            {
                picture = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                log.ErrorFormat("failed to read the picture {0}: {1}", path, e.Message);
                return null;
            }
            // The raw bytes form the request body, and the answer text is returned without
            // parsing.
            return Send(API + "avatar", Method.Post, picture)?.Content;
        }

        public bool DownloadHeaderAvatar(string url, string path)
        {
            // The url reaches Send without the API prefix.
            var response = Send(url, Method.Get, null);
            if (response == null)
            {
                return false;
            }
            try
            {
                // Overwrites any file already at path.
                File.WriteAllBytes(path, response.RawBytes);
                return true;
            }
            catch (IOException e)
            {
                log.ErrorFormat("failed to save the avatar to {0}: {1}", path, e.Message);
                return false;
            }
        }

        public List<SimpleParticipantRest> GetSimpleParticipants(int conferenceNumber)
        {
            return Call<List<SimpleParticipantRest>>("conferences/" + conferenceNumber + "/participants", Method.Get);
        }

        public ResultRest PushService(PushRest push, Action<RestResponse> onErrorResponse)
        {
            // Only error statuses reach the caller; when no answer arrives, the result is simply
            // null.
            return Call<ResultRest>("push", Method.Post, push, null, onErrorResponse);
        }

        public AcsRest GetAcsInfoByCallNumber(string callNumber, Action<RestResponse> onErrorResponse)
        {
            // EscapeDataString throws on null, so callNumber must be non-null.
            return Call<AcsRest>("acs?callNumber=" + Uri.EscapeDataString(callNumber), Method.Get, null, null, onErrorResponse);
        }

        private T Call<T>(string resource, Method method, object body = null,
            Action<Exception> onException = null, Action<RestResponse> onErrorResponse = null) where T : class
        {
            var response = Send(API + resource, method, body, onException, onErrorResponse);
            // A successful body of "null" also gives null, which looks the same as a failure;
            // malformed JSON throws.
            return response == null ? null : JsonConvert.DeserializeObject<T>(response.Content);
        }

        /// <summary>
        /// Status code 0 means no answer came (server not reachable, timeout).
        /// </summary>
        private RestResponse Send(string resource, Method method, object body,
            Action<Exception> onException = null, Action<RestResponse> onErrorResponse = null)
        {
            var request = RestHttpClient.NewRequest(resource, method, body);
            if (!string.IsNullOrEmpty(_token))
            {
                request.AddHeader("token", _token);
            }
            var response = _http.Execute(Utils.GetServerBaseUrl(), request);
            // RestSharp gives status 0 when no HTTP answer arrived, so this is checked before
            // IsSuccessful.
            if (response.StatusCode == 0)
            {
                log.ErrorFormat("{0} {1}: no answer from the server: {2}", method, resource, response.ErrorMessage);
                // The callback always gets an exception, built from the error message when
                // RestSharp supplied none.
                onException?.Invoke(response.ErrorException ?? new Exception(response.ErrorMessage));
                return null;
            }
            // Any status that is answered but not a success, such as 401 or 500, goes to
            // onErrorResponse.
            if (!response.IsSuccessful)
            {
                log.ErrorFormat("{0} {1}: server answered {2}: {3}", method, resource, (int)response.StatusCode, response.Content);
                onErrorResponse?.Invoke(response);
                return null;
            }
            return response;
        }
    }
}
