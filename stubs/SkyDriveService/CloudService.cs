// Stand-in for the cloud storage service and its sign-in: a small service on this machine that keeps
// folders and files in memory from what it is sent and answers the REST calls that SkyDriveFunc makes.
// The sign-in hands out tokens that the service then requires; "me/skydrive" is the top folder, and
// files are served, with no token, at the source and picture links that the listings give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace SkyDriveService
{
    public class CloudService
    {
        /// <summary>Where SkyDrive's settings point.</summary>
        public const string Address = "http://localhost:8790/";

        class Item
        {
            public string Id, Name, Type, ParentId, UpdatedTime;
            public byte[] Data;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string account;
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        int lastId;

        public CloudService(string account)
        {
            this.account = account;
            items["me/skydrive"] = new Item { Id = "me/skydrive", Name = "SkyDrive", Type = "folder", UpdatedTime = Now() };
            listener.Prefixes.Add(Address);
        }

        /// <summary>SkyDriveService.exe [account name]</summary>
        static void Main(string[] args)
        {
            new CloudService(args.Length > 0 ? args[0] : "Back end user").Start();
            Console.WriteLine("Listening on " + Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try { Answer(context); } catch (Exception e) { Reply(context, 500, Error("server_error: " + e.Message)); }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss+0000");

        static object Error(string code) => new { error = new { code, message = code } };

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string method = request.HttpMethod, path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            Item item;
            Match match;

            if (path == "oauth20_token.srf" && method == "POST")
            {
                // Every POST here gets a fresh token whatever its body holds, and the token stays
                // valid while the service runs; an OAuth 2.0 token endpoint checks the grant and
                // client it is sent and answers with an error for those it rejects.
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                Reply(context, 200, new { access_token = token, token_type = "bearer" });
            }
            else if (path.StartsWith("files/") && items.TryGetValue(path.Substring(6), out item) && item.Data != null)
                Write(context, 200, item.Data, "application/octet-stream");
            else if (!path.StartsWith("v5.0/"))
                Reply(context, 404, Error("request_url_invalid"));
            else if (!tokens.Contains(request.QueryString["access_token"] ?? ""))
                Reply(context, 401, Error("request_token_invalid"));
            else if ((path = path.Substring(5)) == "me" && method == "GET")
                Reply(context, 200, new { id = "me", name = account });
            else if ((match = Regex.Match(path, "^(.+)/files$")).Success && method == "GET" && Folder(match.Groups[1].Value, out item))
                Reply(context, 200, new { data = items.Values.Where(i => i.ParentId == item.Id).Select(Json).ToList() });
            else if ((match = Regex.Match(path, "^(.+)/files/([^/]+)$")).Success && method == "PUT" && Folder(match.Groups[1].Value, out item))
                Reply(context, 201, Json(Add(match.Groups[2].Value, item.Id, body.ToArray())));
            else if ((match = Regex.Match(path, "^(.+)/content$")).Success && method == "GET" && items.TryGetValue(match.Groups[1].Value, out item) && item.Data != null)
            {
                context.Response.Redirect(Address + "files/" + item.Id);
                context.Response.Close();
            }
            else if (!items.TryGetValue(path, out item))
                Reply(context, 404, Error("resource_not_found"));
            else if (method == "POST" && item.Type == "folder")
                Reply(context, 201, Json(Add((string)Body(body)["name"], item.Id, null)));
            else if (method == "PUT")
            {
                item.Name = (string)Body(body)["name"];
                item.UpdatedTime = Now();
                Reply(context, 200, Json(item));
            }
            else if (method == "MOVE" && Folder((string)Body(body)["destination"], out Item destination))
            {
                item.ParentId = destination.Id;
                Reply(context, 200, Json(item));
            }
            else if (method == "DELETE")
            {
                items.Remove(item.Id);
                Write(context, 204, new byte[0], null);
            }
            else
                Reply(context, 400, Error("request_url_invalid"));
        }

        bool Folder(string id, out Item folder) => items.TryGetValue(id, out folder) && folder.Type == "folder";

        Dictionary<string, object> Body(MemoryStream body) => json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(body.ToArray()));

        Item Add(string name, string parentId, byte[] data)
        {
            string type = data == null ? "folder" : Regex.IsMatch(name, @"\.(jpe?g|png|gif|bmp)$", RegexOptions.IgnoreCase) ? "photo" : "file";
            var item = new Item { Id = type + "." + ++lastId, Name = name, Type = type, ParentId = parentId, Data = data, UpdatedTime = Now() };
            items[item.Id] = item;
            return item;
        }

        object Json(Item item) => new
        {
            id = item.Id,
            name = item.Name,
            type = item.Type,
            parent_id = item.ParentId,
            size = item.Data?.Length ?? 0,
            updated_time = item.UpdatedTime,
            source = item.Data == null ? null : Address + "files/" + item.Id,
            picture = item.Type == "photo" ? Address + "files/" + item.Id + "?thumbnail" : null,
        };

        void Reply(HttpListenerContext context, int status, object answer) =>
            Write(context, status, Encoding.UTF8.GetBytes(json.Serialize(answer)), "application/json");

        static void Write(HttpListenerContext context, int status, byte[] bytes, string type)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
