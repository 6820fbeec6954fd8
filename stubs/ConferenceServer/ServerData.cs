// Stand-in for the conference server: the in-memory data it starts from (conference-data.json).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ConferenceServerStandIn
{
    public class ServerData
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public Dictionary<string, string> Sip { get; set; }
        public Dictionary<string, string> Acs { get; set; }
        public List<User> Users { get; set; }
        public List<Contact> Contacts { get; set; }
        public List<Conference> Conferences { get; set; }

        public static ServerData Load(string path)
        {
            return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path), Json);
        }
    }

    /// <summary>Password is the SHA-1 hex of the user's password.</summary>
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool PasswordModifiedByUser { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string Cellphone { get; set; }
        public string CallNumber { get; set; }
        public string Vmr { get; set; }
        public string SipUserName { get; set; }
        public string SipAuthName { get; set; }
        public string SipPassword { get; set; }
        public int Company { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
        public bool Systemmanager { get; set; }
        public int Status { get; set; }
        public long LastModifiedTime { get; set; }
    }

    /// <summary>A row of the owner's contact list pointing at another user.</summary>
    public class Contact
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int UserId { get; set; }
        public long LastModifiedTime { get; set; }
    }

    public class Participant
    {
        public string Name { get; set; }
        public int UserId { get; set; }
        public bool VideoMode { get; set; }
    }

    public class Conference
    {
        public int Number { get; set; }
        public List<Participant> Participants { get; set; }
    }
}
