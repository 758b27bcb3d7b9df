// Stand-in for the web API server the add-in calls: login against the users of a JSON data file, their
// add-in settings, spam report requests, black/white list entries (kept in memory) and the archive
// (years, search, mark private) over the mails of that file. Prints one line per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace ApiServer
{
    public class User
    {
        public string username;
        public string password;
        public bool archive;
        public bool certificate;
        public bool encryption;
        public bool manualArchiving;
        public bool markPrivate;
    }

    public class Mail
    {
        public int id;
        public string owner;
        public DateTime date;
        public string from;
        public string to;
        public string subject;
        public string body;
        public bool isPrivate;
    }

    public class Data
    {
        public List<User> users = new List<User>();
        public List<Mail> mails = new List<Mail>();
    }

    public class Server : IDisposable
    {
        private static readonly string[] m_Paths = { "login", "settings", "spamreport", "blackwhitelist", "archive/years", "archive/search", "archive/private" };
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Data m_Data;
        private readonly Dictionary<string, DateTime> m_SpamReports = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private Thread m_Thread;

        public Server(string dataFile, int port)
        {
            m_Data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            ListEntries = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     The black/white list entries per username, each as "Blacklist address" or "Whitelist address".
        /// </summary>
        public Dictionary<string, List<string>> ListEntries { get; private set; }

        public void Start()
        {
            m_Listener.Start();
            m_Thread = new Thread(run) { IsBackground = true };
            m_Thread.Start();
        }

        public void Stop()
        {
            if (m_Thread != null)
            {
                m_Listener.Close();
                m_Thread.Join();
                m_Thread = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private class Request
        {
            public string Address { get; set; }
            public int Type { get; set; }
            public Dictionary<string, string> Search { get; set; }
            public int Year { get; set; }
            public int Id { get; set; }
        }

        private class Reply
        {
            public int code;
            public string message = string.Empty;
            public object result;
            public string detail = string.Empty;
        }

        private void run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                handle(context);
            }
        }

        private void handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            string name;
            var user = authenticate(context.Request, out name);
            var status = 200;
            Reply reply = null;
            string line;
            try
            {
                if (!m_Paths.Contains(path))
                {
                    status = 404;
                    line = "404 Not Found";
                }
                else if (user == null && path != "login")
                {
                    status = 401;
                    line = "401 Unauthorized";
                }
                else
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        var request = JsonConvert.DeserializeObject<Request>(reader.ReadToEnd()) ?? new Request();
                        reply = dispatch(path, user, request);
                    }
                    line = reply.detail + (reply.code == 0 ? "ok" : reply.code + " " + reply.message);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = null;
                line = "500 " + ex.Message;
            }
            Console.WriteLine(path + " " + name + " " + line);

            var bytes = new byte[0];
            if (reply != null)
            {
                var json = new { error = new { reply.code, reply.message }, reply.result };
                bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(json));
                context.Response.ContentType = "application/json; charset=utf-8";
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(path + " " + name + " answer failed: " + ex.Message);
            }
        }

        private User authenticate(HttpListenerRequest request, out string name)
        {
            name = "-";
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var colon = credentials.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            var username = credentials.Substring(0, colon);
            var password = credentials.Substring(colon + 1);
            name = username.Length > 0 ? username : "-";
            return m_Data.users.FirstOrDefault(u => string.Equals(u.username, username, StringComparison.OrdinalIgnoreCase) && u.password == password);
        }

        private Reply dispatch(string path, User user, Request request)
        {
            if (path == "login")
            {
                return user == null ? new Reply { code = 1001, message = "Invalid credentials" } : new Reply { result = new { type = 1 } };
            }
            var mails = m_Data.mails.Where(m => string.Equals(m.owner, user.username, StringComparison.OrdinalIgnoreCase));
            switch (path)
            {
                case "settings":
                    return new Reply { result = new { user.archive, user.certificate, user.encryption, user.manualArchiving, user.markPrivate } };
                case "spamreport":
                    DateTime last;
                    if (m_SpamReports.TryGetValue(user.username, out last) && last == DateTime.Today)
                    {
                        return new Reply { code = 1012, message = "A spam report was already requested today" };
                    }
                    m_SpamReports[user.username] = DateTime.Today;
                    return new Reply();
                case "blackwhitelist":
                    var entry = (request.Type == 1 ? "Whitelist " : "Blacklist ") + request.Address;
                    if (request.Address == null || !Regex.IsMatch(request.Address, @"^[^@\s;]+@[^@\s;]+\.[^@\s;]+$"))
                    {
                        return new Reply { code = 1020, message = "Not an e-mail address: " + request.Address, detail = entry + " " };
                    }
                    if (!ListEntries.ContainsKey(user.username))
                    {
                        ListEntries[user.username] = new List<string>();
                    }
                    ListEntries[user.username].Add(entry);
                    return new Reply { detail = entry + " " };
                case "archive/years":
                    var years = mails.Select(m => m.date.Year).Distinct().OrderByDescending(y => y).ToList();
                    return new Reply { result = years, detail = string.Join(",", years) + " " };
                case "archive/search":
                    var search = request.Search ?? new Dictionary<string, string>();
                    var found = mails.Where(m => (request.Year == 0 || m.date.Year == request.Year)
                        && search.All(s => fields(m, s.Key).Any(f => (f ?? string.Empty).IndexOf(s.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)))
                        .Select(m => new { m.id, m.date, m.from, m.to, m.subject, m.body, m.isPrivate }).ToList();
                    return new Reply { result = found, detail = found.Count + " mails " };
                default:
                    var mail = mails.FirstOrDefault(m => m.id == request.Id);
                    if (mail == null)
                    {
                        return new Reply { code = 1040, message = "Unknown mail id: " + request.Id };
                    }
                    mail.isPrivate = true;
                    return new Reply { detail = "mail " + mail.id + " " };
            }
        }

        private static string[] fields(Mail mail, string key)
        {
            switch ((key ?? string.Empty).ToLowerInvariant())
            {
                case "":
                    return new[] { mail.from, mail.to, mail.subject, mail.body };
                case "from":
                    return new[] { mail.from };
                case "to":
                    return new[] { mail.to };
                case "subject":
                    return new[] { mail.subject };
                case "body":
                    return new[] { mail.body };
                default:
                    return new string[0];
            }
        }
    }
}
