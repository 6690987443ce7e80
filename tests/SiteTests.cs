using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UtilityLibrary.Tests
{
    /// <summary>
    /// The example site started as the README starts it (example/run), with the passport stand-in.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private const string Url = "http://127.0.0.1:8080/api?";
        private readonly Process _run;
        private readonly StringBuilder _output = new StringBuilder();

        public Site()
        {
            // Walks up from the test binaries' folder until it finds one that contains
            // example/run.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "example", "run"))) root = Path.GetDirectoryName(root);
            _run = new Process { StartInfo = new ProcessStartInfo("bash", Path.Combine(root, "example", "run")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // Both streams go into one buffer under a lock, because their handlers run on separate
            // threads; the buffer is shown if start-up fails.
            _run.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _run.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _run.Start();
            _run.BeginOutputReadLine();
            _run.BeginErrorReadLine();
            // Polls once a second; a reply that names t, the missing token parameter, shows that
            // the site and its filter are up.
            for (int i = 0; ; i++)
            {
                try
                {
                    if (Call("cmd=whoami&pn=demo").Contains("\"t\"")) return;
                }
                catch (WebException) when (i < 180 && !_run.HasExited)
                {
                    Thread.Sleep(1000);
                }
                catch (WebException e)
                {
                    Dispose();
                    lock (_output) throw new Exception("example/run did not start:\n" + _output, e);
                }
            }
        }

        public string Call(string query, string json = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Without a body the call is a GET; with one it is a POST of that JSON.
                if (json == null) return client.DownloadString(Url + query);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(Url + query, json);
            }
        }

        public void Dispose()
        {
            // Sends SIGTERM to the script's process, then waits up to 30 seconds for it to exit.
            Process.Start("kill", "-TERM " + _run.Id).WaitForExit();
            _run.WaitForExit(30000);
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one Site for all tests in this class and dispose it after
    /// the last one.
    /// </summary>
    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public SiteTests(Site site)
        {
            _site = site;
        }

        private JObject Json(string query)
        {
            return JObject.Parse(_site.Call(query));
        }

        [Fact]
        public void ApiAttribute_refuses_a_call_without_pn_t_or_a_good_token()
        {
            // A missing pn or t answers code 1, with the missing parameter's name in data.
            JObject noPn = Json("cmd=whoami&t=demo-token");
            Assert.Equal(1, (int)noPn["return_code"]);
            Assert.Equal("pn", (string)noPn["data"]);
            Assert.Equal("t", (string)Json("cmd=whoami&pn=demo")["data"]);

            // A token the passport server refuses gives code 3, with that server's own reply, as
            // JSON text, in data.
            JObject refused = Json("cmd=whoami&pn=demo&t=nope");
            Assert.Equal(3, (int)refused["return_code"]);
            Assert.Equal(3, (int)JObject.Parse((string)refused["data"])["return_code"]);

            // Code 5 returns the rejected token in data.
            JObject other = Json("cmd=whoami&pn=demo&t=shop-token");
            Assert.Equal(5, (int)other["return_code"]);
            Assert.Equal("shop-token", (string)other["data"]);
        }

        [Fact]
        public void ApiAttribute_runs_the_action_as_the_token_user()
        {
            // user_id 7 and login li are the token user's fields, as the action reads them from
            // User.Identity.
            JObject reply = Json("cmd=whoami&pn=demo&t=demo-token");
            Assert.Equal(0, (int)reply["return_code"]);
            Assert.Equal(7, (int)reply["data"]["user_id"]);
            Assert.Equal("li", (string)reply["data"]["user_loginid"]);
        }

        [Fact]
        public void Jsonp_wraps_the_reply_for_an_identifier_callback_only()
        {
            string plain = _site.Call("cmd=whoami&pn=demo&t=demo-token");
            // An identifier callback wraps the same JSON as callback(...); a callback that is not
            // an identifier is ignored and plain JSON comes back.
            Assert.Equal("app.cb(" + plain + ");", _site.Call("cmd=whoami&pn=demo&t=demo-token&callback=app.cb"));
            Assert.Equal(plain, _site.Call("cmd=whoami&pn=demo&t=demo-token&callback=alert(1)"));
        }

        [Fact]
        public void Cmd_in_the_query_or_a_json_body_picks_the_action_and_ApiCommand_its_receiver()
        {
            Assert.Equal("Hello, li", (string)Json("cmd=Hello&pn=demo&t=demo-token")["data"]);
            // cmd in a JSON body selects the same action as cmd in the query.
            Assert.Equal("Hello, li", (string)JObject.Parse(_site.Call("pn=demo&t=demo-token", "{\"cmd\":\"Hello\"}"))["data"]);
            // Lowercase hello is not treated as Hello: the reply is a parameter error naming cmd.
            Assert.Equal("cmd", (string)Json("cmd=hello&pn=demo&t=demo-token")["data"]);

            // A cmd that no action declares gets HTTP 404, which WebClient raises as a
            // WebException.
            var unknown = Assert.Throws<WebException>(() => _site.Call("cmd=nope&pn=demo&t=demo-token"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)unknown.Response).StatusCode);
        }
    }
}
