// Stand-in for the conference server: answers the REST requests of the app's RcmApiManager on
// 127.0.0.1, working in memory on the data loaded from conference-data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ConferenceServerStandIn
{
    public sealed class ConferenceServer
    {
        public const int ErrInvalidToken = 1001;
        public const int ErrWrongPassword = 1002;
        public const int ErrNotFound = 1003;
        public const int ErrConflict = 1004;
        public const int ErrForbidden = 1005;
        public const int ErrBadRequest = 1006;

        private readonly HttpListener _listener = new HttpListener();
        private readonly ServerData _data;
        private readonly Dictionary<string, int> _tokens = new Dictionary<string, int>();
        private readonly Dictionary<int, byte[]> _avatars = new Dictionary<int, byte[]>();

        /// <summary>Invitations pushed, each with the sender's senderUserId added.</summary>
        public List<JsonObject> Pushes { get; } = new List<JsonObject>();
        /// <summary>Terminals users signed in from.</summary>
        public List<JsonObject> Terminals { get; } = new List<JsonObject>();

        public ConferenceServer(string dataFile = null)
        {
            _data = ServerData.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "conference-data.json"));
        }

        /// <summary>Listens on 127.0.0.1 at the port, or at a free one for 0; returns the port.</summary>
        public int Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
            return port;
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stopped, or a connection the listener dropped.
                    continue;
                }
                try
                {
                    Handle(context);
                }
                catch (ObjectDisposedException)
                {
                    // The listener has answered this request itself (e.g. 411 without a length).
                }
                catch (Exception e)
                {
                    Fail(context, 400, ErrBadRequest, e.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (request.HttpMethod == "GET" && segments.Length == 3 && segments[0] == "userFiles" && segments[1] == "avatar")
            {
                ServeAvatar(context, segments[2]);
                return;
            }
            if (segments.Length < 3 || segments[0] != "api" || segments[1] != "v1")
            {
                Fail(context, 404, ErrNotFound, "no such resource");
                return;
            }
            // Numeric segments become "#", e.g. "DELETE contacts/#".
            var route = request.HttpMethod + " " + string.Join("/", segments.Skip(2).Select(s => s.All(char.IsDigit) ? "#" : s));
            var id = segments.Skip(2).Where(s => s.All(char.IsDigit)).Select(int.Parse).FirstOrDefault();
            var bytes = request.HasEntityBody ? ReadAll(request.InputStream) : Array.Empty<byte>();
            var body = Encoding.UTF8.GetString(bytes);

            if (route == "POST login")
            {
                Login(context, JsonNode.Parse(body));
                return;
            }
            var token = request.Headers["token"];
            if (token == null || !_tokens.TryGetValue(token, out var me))
            {
                Fail(context, 401, ErrInvalidToken, "invalid token");
                return;
            }
            var query = request.QueryString;
            switch (route)
            {
                case "POST logout":
                    _tokens.Remove(token);
                    Ok(context);
                    break;
                case "POST terminals":
                    var terminal = JsonNode.Parse(body).AsObject();
                    terminal["userId"] = me;
                    Terminals.Add(terminal);
                    Ok(context);
                    break;
                case "GET contacts":
                    Reply(context, 200, _data.Contacts.Where(c => c.OwnerId == me).Select(ContactJson).ToList());
                    break;
                case "POST contacts":
                    AddContact(context, me, (int)JsonNode.Parse(body)["userId"]);
                    break;
                case "DELETE contacts/#":
                    if (_data.Contacts.RemoveAll(c => c.Id == id && c.OwnerId == me) == 0)
                    {
                        Fail(context, 404, ErrNotFound, "no such contact");
                        return;
                    }
                    Ok(context);
                    break;
                case "GET users/#":
                    var user = FindUser(id);
                    if (user == null)
                    {
                        Fail(context, 404, ErrNotFound, "no such user");
                        return;
                    }
                    Reply(context, 200, UserJson(user));
                    break;
                case "GET users":
                    var name = query["userName"];
                    var callNumber = query["callNumber"];
                    Reply(context, 200, _data.Users
                        .Where(u => name == null || Contains(u.Name, name) || Contains(u.DisplayName, name))
                        .Where(u => callNumber == null || u.CallNumber == callNumber)
                        .Select(UserJson).ToList());
                    break;
                case "PUT users/#/password":
                case "PUT users/#/displayName":
                    if (id != me)
                    {
                        Fail(context, 403, ErrForbidden, "only the signed-in user can be changed");
                        return;
                    }
                    ChangeUser(context, FindUser(me), segments[4], JsonNode.Parse(body));
                    break;
                case "POST avatar":
                    _avatars[me] = bytes;
                    FindUser(me).ImageURL = "/userFiles/avatar/" + me + ".jpg";
                    Reply(context, 200, new { result = "success", imageURL = FindUser(me).ImageURL });
                    break;
                case "GET conferences/#/participants":
                    var conference = _data.Conferences.FirstOrDefault(c => c.Number == id);
                    if (conference == null)
                    {
                        Fail(context, 404, ErrNotFound, "no such conference");
                        return;
                    }
                    Reply(context, 200, conference.Participants);
                    break;
                case "POST push":
                    var push = JsonNode.Parse(body).AsObject();
                    if (FindUser((int)push["receiverUserId"]) == null)
                    {
                        Fail(context, 404, ErrNotFound, "no such receiver");
                        return;
                    }
                    push["senderUserId"] = me;
                    Pushes.Add(push);
                    Ok(context);
                    break;
                case "GET acs":
                    Acs(context, me, query["callNumber"]);
                    break;
                default:
                    Fail(context, 404, ErrNotFound, "no such resource");
                    break;
            }
        }

        private void Login(HttpListenerContext context, JsonNode login)
        {
            var account = (string)login["account"];
            var user = _data.Users.FirstOrDefault(u => u.Name == account);
            if (user == null || !string.Equals(user.Password, (string)login["password"], StringComparison.OrdinalIgnoreCase))
            {
                Fail(context, 401, ErrWrongPassword, "wrong account or password");
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user.Id;
            var profile = UserJson(user);
            profile["id"] = user.Id.ToString();
            Reply(context, 200, new
            {
                token,
                profile,
                terminalProfile = new
                {
                    externalSipServer = _data.Sip["externalSipServer"],
                    internalSipServer = _data.Sip["internalSipServer"],
                    externalSipProtocol = _data.Sip["externalSipProtocol"],
                    internalSipProtocol = _data.Sip["internalSipProtocol"],
                    sipUserName = user.SipUserName,
                    sipPassword = user.SipPassword,
                },
            });
        }

        private void AddContact(HttpListenerContext context, int me, int userId)
        {
            if (FindUser(userId) == null)
            {
                Fail(context, 404, ErrNotFound, "no such user");
                return;
            }
            if (_data.Contacts.Any(c => c.OwnerId == me && c.UserId == userId))
            {
                Fail(context, 409, ErrConflict, "already a contact");
                return;
            }
            var contact = new Contact
            {
                Id = _data.Contacts.Select(c => c.Id).DefaultIfEmpty().Max() + 1,
                OwnerId = me,
                UserId = userId,
                LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            _data.Contacts.Add(contact);
            Reply(context, 200, ContactJson(contact));
        }

        /// <summary>
        /// A password change carries the current and the new password as typed; the stored form is
        /// their SHA-1 hex. A wrong current password answers result "failure".
        /// </summary>
        private void ChangeUser(HttpListenerContext context, User user, string what, JsonNode change)
        {
            user.LastModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (what == "displayName")
            {
                user.DisplayName = (string)change["displayName"];
                Reply(context, 200, UserJson(user));
                return;
            }
            if (!string.Equals(user.Password, Sha1((string)change["password"]), StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 200, new { result = "failure" });
                return;
            }
            user.Password = Sha1((string)change["newPassword"]);
            user.PasswordModifiedByUser = true;
            Ok(context);
        }

        private void ServeAvatar(HttpListenerContext context, string file)
        {
            if (!file.EndsWith(".jpg") || !int.TryParse(file[..^4], out var userId) || !_avatars.TryGetValue(userId, out var picture))
            {
                Fail(context, 404, ErrNotFound, "no such picture");
                return;
            }
            context.Response.ContentType = "image/jpeg";
            context.Response.OutputStream.Write(picture);
            context.Response.Close();
        }

        /// <summary>
        /// Whiteboard access for a conference number or a user's call number: the edge addresses
        /// of the data file and a JSON web token (HS256) naming the room and the user.
        /// </summary>
        private void Acs(HttpListenerContext context, int me, string callNumber)
        {
            if (!_data.Conferences.Any(c => c.Number.ToString() == callNumber) && !_data.Users.Any(u => u.CallNumber == callNumber || u.SipUserName == callNumber))
            {
                Fail(context, 404, ErrNotFound, "no such conference");
                return;
            }
            var header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new
            {
                sub = me.ToString(),
                room = callNumber,
                exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            }));
            var signature = Base64Url(HMACSHA256.HashData(Encoding.UTF8.GetBytes(_data.Acs["secret"]), Encoding.UTF8.GetBytes(header + "." + payload)));
            Reply(context, 200, new
            {
                internalEdgeIp = _data.Acs["internalEdgeIp"],
                externalEdgeIp = _data.Acs["externalEdgeIp"],
                acsJsonWebToken = header + "." + payload + "." + signature,
            });
        }

        private User FindUser(int id)
        {
            return _data.Users.FirstOrDefault(u => u.Id == id);
        }

        private JsonObject UserJson(User user)
        {
            var json = JsonSerializer.SerializeToNode(user, ServerData.Json).AsObject();
            json.Remove("password");
            return json;
        }

        private object ContactJson(Contact contact)
        {
            var user = FindUser(contact.UserId);
            return new
            {
                contact.Id,
                contact.OwnerId,
                contact.UserId,
                userName = user.Name,
                name = user.DisplayName,
                user.Email,
                user.Telephone,
                user.Cellphone,
                user.CallNumber,
                user.ImageURL,
                contact.LastModifiedTime,
            };
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);
        }

        private static string Sha1(string text)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] ReadAll(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        private static void Ok(HttpListenerContext context)
        {
            Reply(context, 200, new { result = "ok" });
        }

        private static void Fail(HttpListenerContext context, int status, int errorCode, string errorInfo)
        {
            Reply(context, status, new { errorCode, errorInfo });
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            var data = JsonSerializer.SerializeToUtf8Bytes(body, ServerData.Json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(data);
            context.Response.Close();
        }
    }
}
