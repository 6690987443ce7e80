/*
 * Exercises ApiClient's GET and POST helpers, in their raw string, typed and dynamic forms,
 * against a loopback server whose reply depends on the path. The paths give an error code, a reply
 * without return_code, a return_code written as a string, a 500 status, or an echo of the
 * request's method, query, content type and body. The echo lets each test see exactly what the
 * client sent.
 */
using System;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UtilityLibrary.Api;
using Xunit;

// Tests share one process's appSettings and loopback ports: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilityLibrary.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server, which Dispose
    /// closes.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        private readonly Loopback _server = new Loopback((request, body, response) =>
        {
            switch (request.Url.AbsolutePath)
            {
                // Code 6 is what the tests compare with ReturnCode.NoPermissions.
                case "/fail": return "{\"return_code\":6,\"msg\":\"权限不足\"}";
                case "/noschema": return "{\"success\":true}";
                // return_code is sent as a JSON string here, not a number, and the tests expect
                // that to be a schema error as well.
                case "/textcode": return "{\"return_code\":\"0\"}";
                // The status is set before Loopback writes the body, which is when HttpListener
                // still accepts it.
                case "/500": response.StatusCode = 500; return "down";
            }
            // Any other path echoes the request; return_code 0 passes the client's check and
            // success = true fills SuccessBack.
            return JsonConvert.SerializeObject(new
            {
                return_code = 0, success = true, method = request.HttpMethod,
                query = request.Url.Query, type = request.ContentType, body
            });
        });

        public void Dispose()
        {
            _server.Dispose();
        }

        // Once System.Web's configuration has been touched in this process (HtmlTests does so),
        // appSettings no longer come from App.config: pn is whatever the setting reads now.
        private static string Query(string query)
        {
            // For example, with Pn set to p, Query("a=1&") is "?a=1&pn=p&t=tok": pn and t follow
            // the caller's own query.
            return "?" + query + "pn=" + ConfigurationManager.AppSettings["Pn"] + "&t=tok";
        }

        [Fact]
        public void Get_appends_pn_and_token_and_reads_raw_typed_and_dynamic()
        {
            // A URL that already has a query gets pn and t appended after it.
            Assert.Equal(Query("a=1&"), (string)JObject.Parse(ApiClient.GET(_server.Url + "ok?a=1", "tok"))["query"]);
            // Called without a token, GET leaves the URL as it is, so the echoed query is empty.
            Assert.Equal("", (string)JObject.Parse(ApiClient.GET(_server.Url + "ok"))["query"]);

            Assert.True(ApiClient.GET<SuccessBack>(_server.Url + "ok", "tok").success);

            // Get returns a dynamic object whose members are the echoed JSON fields.
            dynamic reply = ApiClient.Get(_server.Url + "ok", "tok");
            Assert.Equal("GET", reply.method);
            Assert.Equal(Query(""), reply.query);
        }

        [Fact]
        public void Post_sends_json_or_the_string_as_given()
        {
            // An object body is serialized to JSON and sent as application/json, with pn and t
            // still in the query.
            dynamic reply = ApiClient.Post(_server.Url + "ok", "tok", new { m = "x" });
            Assert.Equal("POST", reply.method);
            Assert.Equal(Query(""), reply.query);
            Assert.Equal("application/json", reply.type);
            Assert.Equal("{\"m\":\"x\"}", reply.body);

            // With false as the second argument the string is posted as written, as a form-encoded
            // body; the non-ASCII character survives the round trip.
            string raw = ApiClient.POST(_server.Url + "ok", false, "a=1&b=中");
            Assert.Contains("\"type\":\"application/x-www-form-urlencoded\"", raw);
            Assert.Contains("\"body\":\"a=1&b=中\"", raw);

            Assert.True(ApiClient.POST<SuccessBack>(_server.Url + "ok", "tok", new { }).success);
        }

        [Fact]
        public void A_reply_with_an_error_code_throws_that_code()
        {
            var get = Assert.Throws<ApiException>(() => ApiClient.GET<SuccessBack>(_server.Url + "fail"));
            // ReturnCode equality compares return_code only (see ApiTests), so 6 matches
            // NoPermissions whatever the msg.
            Assert.Equal(ReturnCode.NoPermissions, get.ErrorCode);
            Assert.Equal(_server.Url + "fail", get.Url);
            Assert.Equal(6, Assert.Throws<ApiException>(() => ApiClient.Get(_server.Url + "fail")).ErrorCode.return_code);
            Assert.Equal(6, Assert.Throws<ApiException>(() => ApiClient.POST<SuccessBack>(_server.Url + "fail", new { })).ErrorCode.return_code);
            Assert.Equal(6, Assert.Throws<ApiException>(() => ApiClient.Post(_server.Url + "fail", new { })).ErrorCode.return_code);
        }

        [Fact]
        public void A_reply_without_a_numeric_return_code_is_a_schema_error()
        {
            var missing = Assert.Throws<ApiException>(() => ApiClient.Get(_server.Url + "noschema"));
            // Code 10 carries the raw reply text in data, so the unexpected body can be seen.
            Assert.Equal(10, missing.ErrorCode.return_code);
            Assert.Equal("{\"success\":true}", missing.ErrorCode.data);
            Assert.Equal(10, Assert.Throws<ApiException>(() => ApiClient.Get(_server.Url + "textcode")).ErrorCode.return_code);
            Assert.Equal(10, Assert.Throws<ApiException>(() => ApiClient.GET<SuccessBack>(_server.Url + "noschema")).ErrorCode.return_code);
            Assert.Equal(10, Assert.Throws<ApiException>(() => ApiClient.Post(_server.Url + "noschema", new { })).ErrorCode.return_code);
        }

        [Fact]
        public void Http_and_network_failures_map_to_their_codes()
        {
            var get = Assert.Throws<ApiException>(() => ApiClient.GET(_server.Url + "500"));
            // The thrown code equals ProtocolError(null) by return_code; its data joins the HTTP
            // status name and the URL with |.
            Assert.Equal(ReturnCode.ProtocolError(null), get.ErrorCode);
            Assert.Equal("InternalServerError|" + _server.Url + "500", get.ErrorCode.data);

            var post = Assert.Throws<ApiException>(() => ApiClient.POST(_server.Url + "500", new { a = 1 }));
            // For a POST, data holds the serialized body instead.
            Assert.Equal("{\"a\":1}", post.ErrorCode.data);

            // FreePort returns a port that was just released, so nothing listens there and the
            // refused connection becomes NetworkError.
            string refused = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            Assert.Equal(ReturnCode.NetworkError, Assert.Throws<ApiException>(() => ApiClient.GET(refused)).ErrorCode);
            Assert.Equal(ReturnCode.NetworkError, Assert.Throws<ApiException>(() => ApiClient.POST(refused, "x")).ErrorCode);
        }
    }
}
