using System.Net;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUAROREX.Tests
{
    /// <summary>A browser session on the running site: its own cookies, no automatic redirects.</summary>
    public class Site
    {
        /// <summary>
        /// QUAROREX_URL points the tests at another site; without it they use a local one.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("QUAROREX_URL") ?? "http://127.0.0.1:8080";
        /// <summary>
        /// InitData is requested once per run, however many sessions sign in; each Admin call
        /// checks its answer.
        /// </summary>
        private static readonly Lazy<string> initData = new Lazy<string>(() => new Site().Get("/Login/InitData"));

        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient client;

        public Site()
        {
            // Redirects are not followed, so tests read 302 and Location themselves. Each Site has
            // its own cookies, so sessions never mix.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
        }

        /// <summary>A session signed in as admin, on the first-run data the tests share.</summary>
        public static Site Admin()
        {
            var site = new Site();
            Assert.Contains("初始化完成", initData.Value);
            Assert.Equal("1", site.Post("/Login/Login", ("LoginCode", "admin"), ("Password", "admin")));
            return site;
        }

        public HttpResponseMessage Send(string path, params (string, string)[] form)
        {
            // An empty form means GET; any field makes it a POST with a url-encoded body.
            var request = new HttpRequestMessage(form.Length == 0 ? HttpMethod.Get : HttpMethod.Post, path);
            if (form.Length > 0)
            {
                request.Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
            }
            return client.Send(request);
        }

        public string Get(string path) { return Send(path).Content.ReadAsStringAsync().Result; }

        public string Post(string path, params (string, string)[] form)
        {
            // An empty form would make Send use GET, so a dummy field keeps it a POST.
            var response = Send(path, form.Length == 0 ? new[] { ("_", "") } : form);
            return response.Content.ReadAsStringAsync().Result;
        }

        public string Post(string path, HttpContent content)
        {
            // Used for multipart bodies; the status is not checked.
            return client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts to a JsonResult action and returns its LoginResultDTO Message, asserting Success.</summary>
        public string Json(string path, bool success, params (string, string)[] form)
        {
            // Message is returned even when Success is false, so refusal texts can be compared. An
            // answer that is not JSON throws.
            var result = JsonDocument.Parse(Post(path, form)).RootElement;
            string message = result.GetProperty("Message").GetString();
            Assert.True(success == result.GetProperty("Success").GetBoolean(), message);
            return message;
        }

        /// <summary>Adds a record through the controller's Save and returns its ID from the list action.</summary>
        public string Add(string controller, string list, string name, params (string, string)[] fields)
        {
            // ID 0 asks for a new row.
            Json("/" + controller + "/Save", true, fields.Concat(new[] { ("ID", "0"), ("DelFlag", "false"), ("Name", name) }).ToArray());
            // The ID is found by name, so names must be unique; callers pass Site.Unique names.
            return IdOf(Get("/" + controller + "/" + list), name);
        }

        /// <summary>
        /// Adds six hex digits of a new GUID, e.g. 角色 + 3f9a1c, giving 16^6 ≈ 16.7 million endings.
        /// </summary>
        public static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>The ID of the named row in a list action's answer ({ID:5,...,Name:'x'...}).</summary>
        public static string IdOf(string list, string name)
        {
            // [^{}]*? keeps ID and Name within one row's braces. name goes into the pattern
            // unescaped.
            var match = System.Text.RegularExpressions.Regex.Match(list, @"ID:(\d+),[^{}]*?Name:'" + name + "'");
            Assert.True(match.Success, name + " not in " + list);
            return match.Groups[1].Value;
        }

        /// <summary>The file name of the last export downloaded.</summary>
        public string LastExport;

        /// <summary>Downloads an export and returns the text of its .xlsx (shared strings); the export's file is gone from the site.</summary>
        public string Xlsx(string path)
        {
            var response = Send(path);
            var bytes = response.Content.ReadAsByteArrayAsync().Result;
            LastExport = response.Content.Headers.ContentDisposition.FileName;
            // The export's file must be gone from the site right after its download.
            Assert.Equal(HttpStatusCode.NotFound, Send("/File/" + LastExport).StatusCode);
            using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(bytes));
            // Text cells of an .xlsx sit in xl/sharedStrings.xml, so matching it finds any
            // exported string.
            using var reader = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open());
            return reader.ReadToEnd();
        }
    }
}
