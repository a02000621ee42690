/*
 * Builds each request from the configured API base, a path of item IDs and the saved token as the
 * access_token query value, and reads JSON answers into string-keyed dictionaries. Login has to
 * run first, since it fetches and saves the token that every later Url call reads. Browse and
 * BrowseEX share Files, and the four calls that change items share Change. WebClient throws
 * WebException on any non-success status, and these methods turn that into their failure value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using SkyDrive.Properties;

namespace SkyDrive
{
    /// <summary>
    /// The client of the cloud storage service's REST API. Every call carries the access token that
    /// Login keeps in the settings; the integer results are 1 on success and 0 on failure.
    /// </summary>
    class SkyDriveFunc
    {
        static readonly JavaScriptSerializer json = new JavaScriptSerializer();

        static WebClient Client()
        {
            return new WebClient { Encoding = Encoding.UTF8 };
        }

        static string Url(string path)
        {
            // For example, Url("F/files") gives the API base, then "F/files?access_token=", then
            // the escaped token; only the token is escaped here.
            return Settings.Default.ApiUrl + path + "?access_token=" + Uri.EscapeDataString(Settings.Default.AccessToken);
        }

        static Dictionary<string, object> Get(string path)
        {
            using (WebClient client = Client())
            {
                return json.Deserialize<Dictionary<string, object>>(client.DownloadString(Url(path)));
            }
        }

        /// <summary>
        /// A call that changes what the service holds, with its body as JSON.
        /// </summary>
        static int Change(string method, string path, object body)
        {
            try
            {
                using (WebClient client = Client())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // A null body, as for DELETE, sends an empty string; otherwise the anonymous
                    // object becomes JSON such as {"name":"x"}.
                    client.UploadString(Url(path), method, body == null ? "" : json.Serialize(body));
                }
                return 1;
            }
            catch (WebException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Signs in, keeps the access token for the later runs and returns the account's name, or "0".
        /// </summary>
        public string Login()
        {
            try
            {
                using (WebClient client = Client())
                {
                    Dictionary<string, object> token = json.Deserialize<Dictionary<string, object>>(
                        client.UploadString(Settings.Default.SignInUrl, "grant_type=client_credentials"));
                    // The token must be in the settings before Get("me") below, because Url reads
                    // it from there.
                    Settings.Default.AccessToken = (string)token["access_token"];
                    // Save writes the user-scoped setting so that later runs of the program find
                    // the token.
                    Settings.Default.Save();
                }
                return (string)Get("me")["name"];
            }
            catch (WebException)
            {
                return "0";
            }
        }

        public FileInfo Browse(string folderID)
        {
            return Files(folderID, false);
        }

        /// <summary>
        /// Browse, with each entry's picture and source links.
        /// </summary>
        public FileInfo BrowseEX(string folderID)
        {
            return Files(folderID, true);
        }

        FileInfo Files(string folderID, bool links)
        {
            FileInfo fi = new FileInfo();
            try
            {
                // A failed request leaves StatusCode 0, Size 0 and info null; only WebException is
                // caught, so an answer that lacks a data list throws to the caller.
                IList data = (IList)Get(folderID + "/files")["data"];
                fi.info = new FileInfoItem[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    Dictionary<string, object> entry = (Dictionary<string, object>)data[i];
                    // Browse leaves the two link fields null, while BrowseEX gets text, which is
                    // empty when the service sends null or leaves the key out.
                    fi.info[i] = new FileInfoItem
                    {
                        FileID = Text(entry, "id"),
                        FileName = Text(entry, "name"),
                        FileSize = Text(entry, "size"),
                        FileType = Text(entry, "type"),
                        FileModifiedTime = Text(entry, "updated_time"),
                        ThumbnailUrl = links ? Text(entry, "picture") : null,
                        OriginalUrl = links ? Text(entry, "source") : null,
                    };
                }
                // Size and StatusCode are set only once every entry has been built.
                fi.Size = data.Count;
                fi.StatusCode = 1;
            }
            catch (WebException)
            {
            }
            return fi;
        }

        static string Text(Dictionary<string, object> entry, string name)
        {
            object value;
            // Convert.ToString turns numbers into text, so a size of 1024 becomes "1024", and a
            // JSON null becomes an empty string.
            return entry.TryGetValue(name, out value) ? Convert.ToString(value) : "";
        }

        public int Upload(string folderID, string localPath, string name)
        {
            try
            {
                using (WebClient client = Client())
                {
                    // The local file is read whole into memory and sent as the PUT body; the name
                    // is escaped, so "a b.jpg" goes as "a%20b.jpg".
                    client.UploadData(Url(folderID + "/files/" + Uri.EscapeDataString(name)), "PUT", System.IO.File.ReadAllBytes(localPath));
                }
                return 1;
            }
            catch (Exception e) when (e is WebException || e is System.IO.IOException)
            {
                // A missing local file gives 0 like a failed request, because
                // FileNotFoundException is an IOException.
                return 0;
            }
        }

        public int Download(string fileID, string localPath)
        {
            try
            {
                using (WebClient client = Client())
                {
                    // If the service answers with a redirect, WebClient follows it and saves the
                    // target's bytes to localPath.
                    client.DownloadFile(Url(fileID + "/content"), localPath);
                }
                return 1;
            }
            catch (WebException)
            {
                return 0;
            }
        }

        public int CreateNewFolder(string name, string parentID)
        {
            return Change("POST", parentID, new { name = name });
        }

        public int Delete(string id)
        {
            return Change("DELETE", id, null);
        }

        public int Move(string sourceID, string destinationID)
        {
            // MOVE is not a standard HTTP method; WebClient sends the verb as given, with the
            // target folder in the JSON body.
            return Change("MOVE", sourceID, new { destination = destinationID });
        }

        public int Rename(string id, string newName)
        {
            return Change("PUT", id, new { name = newName });
        }
    }
}
