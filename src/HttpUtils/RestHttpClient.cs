using Newtonsoft.Json;
using RestSharp;

namespace EasyVideoWin.HttpUtils
{
    /// <summary>
    /// Sends requests to a server whose base URL may change between calls (a new server typed at
    /// sign-in); the RestClient is kept while the base URL stays the same.
    /// </summary>
    class RestHttpClient
    {
        private readonly object _lock = new object();
        private RestClient _client;
        private string _baseUrl;

        public RestResponse Execute(string baseUrl, RestRequest request)
        {
            RestClient client;
            lock (_lock)
            {
                if (_client == null || _baseUrl != baseUrl)
                {
                    _client = new RestClient(baseUrl);
                    _baseUrl = baseUrl;
                }
                client = _client;
            }
            return client.Execute(request);
        }

        /// <summary>
        /// A byte array goes out as a binary body, any other body as JSON written by Newtonsoft.
        /// </summary>
        public static RestRequest NewRequest(string resource, Method method, object body)
        {
            var request = new RestRequest(resource, method);
            if (body is byte[] bytes)
            {
                request.AddBody(bytes, ContentType.Binary);
            }
            else if (body != null)
            {
                request.AddStringBody(JsonConvert.SerializeObject(body), DataFormat.Json);
            }
            return request;
        }
    }
}
