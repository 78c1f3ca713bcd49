// Stand-in for the WebDAV client package (WebDAVClient), which the registry does not serve: the members
// the app calls, over HttpClient (PROPFIND, GET, PUT, MKCOL, DELETE).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using WebDAVClient.Helpers;
using WebDAVClient.Model;

namespace WebDAVClient.Model
{
    public class Item
    {
        public string Href { get; set; }

        public string DisplayName { get; set; }

        public bool IsCollection { get; set; }
    }
}

namespace WebDAVClient.Helpers
{
    public class WebDAVException : Exception
    {
        private readonly int httpCode;

        public WebDAVException(int httpCode, string message) : base(message)
        {
            this.httpCode = httpCode;
        }

        public int GetHttpCode() => httpCode;
    }
}

namespace WebDAVClient
{
    public class Client
    {
        private static readonly XNamespace Dav = "DAV:";
        private readonly HttpClient http;

        public string Server { get; set; }

        public string BasePath { get; set; } = "/";

        public Client(NetworkCredential credential)
        {
            http = new HttpClient(new HttpClientHandler { Credentials = credential, PreAuthenticate = true });
        }

        /// <summary>
        /// A path that already starts with the base path is an href from the server; any other is
        /// taken relative to the base path.
        /// </summary>
        private Uri GetUri(string path)
        {
            string basePath = "/" + (BasePath ?? "/").Trim('/');
            path = path ?? string.Empty;
            if (!(path.StartsWith(basePath) && basePath != "/"))
                path = basePath.TrimEnd('/') + "/" + path.TrimStart('/');
            return new Uri(Server.TrimEnd('/') + path);
        }

        private async Task<HttpResponseMessage> Send(HttpRequestMessage request)
        {
            HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new WebDAVException((int)response.StatusCode, request.Method + " " + request.RequestUri + ": " + response.ReasonPhrase);
            return response;
        }

        private async Task<List<Item>> PropFind(string path, int depth)
        {
            var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), GetUri(path))
            {
                Content = new StringContent("<?xml version=\"1.0\"?><propfind xmlns=\"DAV:\"><prop><resourcetype/><displayname/></prop></propfind>", Encoding.UTF8, "application/xml")
            };
            request.Headers.Add("Depth", depth.ToString());
            using (HttpResponseMessage response = await Send(request).ConfigureAwait(false))
            {
                XDocument xml = XDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                return xml.Descendants(Dav + "response").Select(r =>
                {
                    string href = Uri.UnescapeDataString(new Uri(GetUri("/"), r.Element(Dav + "href").Value).AbsolutePath);
                    string name = r.Descendants(Dav + "displayname").FirstOrDefault()?.Value;
                    return new Item
                    {
                        Href = href,
                        DisplayName = string.IsNullOrEmpty(name) ? href.TrimEnd('/').Split('/').Last() : name,
                        IsCollection = r.Descendants(Dav + "collection").Any()
                    };
                }).ToList();
            }
        }

        /// <summary>
        /// The items in a folder, down to depth levels, without the folder itself. Servers answer
        /// only the depths 0, 1 and infinity, so deeper levels are listed folder by folder.
        /// </summary>
        public async Task<IEnumerable<Item>> List(string path, int depth)
        {
            List<Item> items = (await PropFind(path, Math.Min(depth, 1)).ConfigureAwait(false)).Skip(1).ToList();
            foreach (Item folder in items.Where(i => i.IsCollection && depth > 1).ToList())
                items.AddRange(await List(folder.Href, depth - 1).ConfigureAwait(false));
            return items;
        }

        public async Task<Item> GetFolder(string path)
        {
            return (await PropFind(path, 0).ConfigureAwait(false)).First();
        }

        public Task<Item> GetFile(string path) => GetFolder(path);

        /// <summary>
        /// The whole file, or its first length bytes when length is positive.
        /// </summary>
        public async Task<Stream> Download(string href, int length)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, GetUri(href));
            if (length > 0)
                request.Headers.Range = new RangeHeaderValue(0, length - 1);
            HttpResponseMessage response = await Send(request).ConfigureAwait(false);
            return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }

        public async Task<bool> Upload(string folder, Stream content, string name)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, GetUri(folder.TrimEnd('/') + "/" + Uri.EscapeDataString(name))) { Content = new StreamContent(content) };
            (await Send(request).ConfigureAwait(false)).Dispose();
            return true;
        }

        public async Task<bool> CreateDir(string folder, string name)
        {
            var request = new HttpRequestMessage(new HttpMethod("MKCOL"), GetUri(folder.TrimEnd('/') + "/" + Uri.EscapeDataString(name) + "/"));
            (await Send(request).ConfigureAwait(false)).Dispose();
            return true;
        }

        public async Task DeleteFile(string href)
        {
            (await Send(new HttpRequestMessage(HttpMethod.Delete, GetUri(href))).ConfigureAwait(false)).Dispose();
        }
    }
}
