// Stand-in for the Bynder API, which can't be had here: a small server on HttpListener that answers
// the calls the provider makes, every answer computed from a data file (see data.json).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace BynderApi
{
    public sealed class BynderApiServer : IDisposable
    {
        private const string MediaPath = "/api/v4/media/";

        private readonly JObject _data;
        private readonly string _folder;
        private readonly string _prefix;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();

        public BynderApiServer(string dataFile, string prefix)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            _prefix = prefix;
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                byte[] body = null;
                if (request.HttpMethod == "POST" && path == "/v6/authentication/oauth2/token")
                {
                    body = IssueToken(HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()), response);
                }
                else if (path.StartsWith("/api/"))
                {
                    var authorization = request.Headers["Authorization"] ?? "";
                    if (!authorization.StartsWith("Bearer ") || !_tokens.ContainsKey(authorization.Substring(7)))
                    {
                        response.StatusCode = 401;
                    }
                    else if (path == "/api/v4/metaproperties/")
                    {
                        body = Json(_data["metaproperties"]);
                    }
                    else if (path == MediaPath)
                    {
                        body = Json(new JArray(FindMedia(request.QueryString)));
                    }
                    else if (path.StartsWith(MediaPath))
                    {
                        var id = Uri.UnescapeDataString(path.Substring(MediaPath.Length).TrimEnd('/'));
                        var media = Media().FirstOrDefault(m => (string)m["id"] == id);
                        body = media == null ? null : Json(WithThumbnailUrl(media));
                    }
                }
                else if (Media().Any(m => (string)m["thumbnails"]["thul"] == path))
                {
                    body = File.ReadAllBytes(Path.Combine(_folder, path.TrimStart('/')));
                }

                if (body != null)
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else if (response.StatusCode == 200)
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        // The client-credentials grant: a new token when the client id and secret are the data's.
        private byte[] IssueToken(NameValueCollection form, HttpListenerResponse response)
        {
            if (form["grant_type"] != "client_credentials" ||
                form["client_id"] != (string)_data["clientId"] ||
                form["client_secret"] != (string)_data["clientSecret"])
            {
                response.StatusCode = 401;
                return null;
            }

            // Tokens are kept for the server's whole life: the expires_in sent back is never
            // enforced here, while the Bynder API stops accepting a token once it has expired.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _tokens[token] = true;
            return Json(new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 });
        }

        // The media in data order that hold the keyword in their name and carry every option, one page.
        private IEnumerable<JObject> FindMedia(NameValueCollection query)
        {
            var keyword = query["keyword"] ?? "";
            var options = query["propertyOptionId"]?.Split(',') ?? new string[0];
            var page = int.Parse(query["page"] ?? "1");
            var limit = int.Parse(query["limit"] ?? "50");
            // Only the name is matched against the keyword, while Bynder's own keyword search also
            // looks at other fields such as tags and descriptions.
            return Media()
                .Where(m => ((string)m["name"]).Contains(keyword, StringComparison.OrdinalIgnoreCase))
                .Where(m => options.All(o => m["propertyOptions"].Values<string>().Contains(o)))
                .Skip((page - 1) * limit)
                .Take(limit)
                .Select(WithThumbnailUrl);
        }

        private IEnumerable<JObject> Media()
        {
            return _data["media"].Children<JObject>();
        }

        // The data's thumbnail path becomes an absolute URL on this server.
        private JObject WithThumbnailUrl(JObject media)
        {
            var copy = (JObject)media.DeepClone();
            copy["thumbnails"]["thul"] = _prefix.TrimEnd('/') + (string)media["thumbnails"]["thul"];
            return copy;
        }

        private static byte[] Json(JToken token)
        {
            return Encoding.UTF8.GetBytes(token.ToString());
        }
    }
}
