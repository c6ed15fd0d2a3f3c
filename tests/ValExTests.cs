/*
 * Drives the running ValEx endpoints over HTTP and checks the effects directly on disk and in the
 * SQLite database. Before each test, the dt_maintplc rows A1 and B2 are rewritten with the sqlite3
 * tool. Answer rejects any non-success status. Get and Login unwrap a JSON-encoded string, while
 * Upload and ExportPlc parse an object holding ErrorCode and Message. Paths the service returns
 * start with a slash and are appended to Src to reach the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElevatorApiEx.Tests
{
    // Calls the service that `bash serve.sh test` starts on 127.0.0.1:8080.
    public class ValExTests
    {
        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/api/") };
        /// <summary>
        /// Four directories above the test binaries' folder, then src; the uploaded files and
        /// App_Data/platform.db are looked up under it.
        /// </summary>
        static readonly string Src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src"));

        public ValExTests()
        {
            // xUnit builds a new instance for every test, so this runs each time: A1 starts
            // without a picture and B2 with a stored path.
            Sql("insert or replace into dt_maintplc values ('A1', NULL), ('B2', '/FileUpload/Reports/old.jpg')");
        }

        static string Sql(string sql)
        {
            var info = new ProcessStartInfo("sqlite3", $"\"{Src}/App_Data/platform.db\" \"{sql}\"") { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall sqlite3;
                // trimming lets a one-value select compare equal to a plain string.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        static string Answer(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        static string Get(string uri)
        {
            // The body is a JSON string literal, so it is deserialized to get the raw text.
            return JsonConvert.DeserializeObject<string>(Answer(Client.GetAsync(uri).Result));
        }

        static string Login(string name)
        {
            return JsonConvert.DeserializeObject<string>(Answer(Client.PostAsync($"ValEx?ip=127.0.0.1&Name={name}&pwd=x", null).Result));
        }

        static JObject Upload(string format, string path)
        {
            // Json.NET writes the byte array as a base64 string.
            string json = JsonConvert.SerializeObject(new { Format = format, Path = path, Data = Encoding.UTF8.GetBytes("hello") });
            return JObject.Parse(Answer(Client.PostAsync("ValEx", new StringContent(json, Encoding.UTF8, "application/json")).Result));
        }

        static JObject ExportPlc(string code)
        {
            // Escaping lets a code such as a'b arrive intact; the JSON string answered holds an
            // object, so it is parsed a second time.
            return JObject.Parse(Get("ValEx?code=" + Uri.EscapeDataString(code)));
        }

        [Fact]
        public void Tst_answers_the_physical_path_of_ba2()
        {
            Assert.Equal(Path.Combine(Src, "ba2.png"), Get("ValEx"));
        }

        [Fact]
        public void RunProxy_keeps_the_first_login()
        {
            string first = Login("operator1");
            Assert.Contains(first, new[] { "operator1", "admin" }); // admin when ExportPlc logged in first
            // A second login under another name must answer the same name as the first.
            Assert.Equal(first, Login("operator2"));
            Assert.Equal(HttpStatusCode.Forbidden, Client.PostAsync("ValEx?ip=198.51.100.7&Name=operator3&pwd=x", null).Result.StatusCode);
        }

        [Fact]
        public void Upload_writes_the_data_under_FileUpload()
        {
            JObject result = Upload("txt", "");
            Assert.Equal(0, (int)result["ErrorCode"]);
            // An empty Path puts the file directly under /FileUpload, named by 32 hex digits with
            // the format as its extension.
            Assert.Matches("^/FileUpload/[0-9a-f]{32}\\.txt$", (string)result["Message"]);
            Assert.Equal("hello", File.ReadAllText(Src + result["Message"]));
        }

        [Theory]
        [InlineData("a/b", "")]
        [InlineData("txt", "../..")]
        [InlineData("aspx", "")]
        public void Upload_refuses_a_path_outside_FileUpload_or_a_format_the_server_runs(string format, string path)
        {
            // One refusal per row: a format holding a slash, a path climbing out with .., and a
            // server-executable format.
            JObject result = Upload(format, path);
            Assert.Equal(-1, (int)result["ErrorCode"]);
            Assert.Equal("文件路径无效", (string)result["Message"]);
        }

        [Fact]
        public void ExportPlc_renders_the_report_once_and_stores_its_path()
        {
            JObject result = ExportPlc("A1");
            // A successful export reports ErrorCode 1, while a successful upload reports 0.
            Assert.Equal(1, (int)result["ErrorCode"]);
            string pic = (string)result["Message"];
            Assert.Matches("^/FileUpload/Reports/[0-9a-f]{32}\\.jpg$", pic);
            // FF D8 opens every JPEG file.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Src + pic).Take(2));
            Assert.Equal(pic, Sql("select pic from dt_maintplc where serialnum='A1'"));
            // Once pic is stored, a second export answers the same path.
            Assert.Equal(pic, (string)ExportPlc("A1")["Message"]);
        }

        [Theory]
        [InlineData("B2", 1, "/FileUpload/Reports/old.jpg")]
        [InlineData("ZZ", -1, "连接失败")]
        [InlineData("a'b", -1, "连接失败")]
        public void ExportPlc_answers_a_stored_path_or_fails_for_an_unknown_code(string code, int errorCode, string message)
        {
            // B2 answers its existing path unchanged; ZZ has no row, and a'b, holding a quote,
            // must fail the same way.
            JObject result = ExportPlc(code);
            Assert.Equal(errorCode, (int)result["ErrorCode"]);
            Assert.Equal(message, (string)result["Message"]);
        }
    }
}
