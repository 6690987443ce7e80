/*
 * Tests the API helpers that need no server: ReturnCode's JSON and JSONP output and its equality,
 * ApiException's message and binary serialization, RolePrincipal's role flags, the ticket format
 * that TicketHelper writes and TokenIdentity reads, and ApiCommand's lookup of a receiver by type
 * name. Echo and OrderReceiver are the receivers that ApiCommand finds in this assembly.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using UtilityLibrary.Api;
using Xunit;

namespace UtilityLibrary.Tests
{
    /// <summary>
    /// Returns the cmd and the object handed to InvokeCmd, so a test can see that both arrived.
    /// </summary>
    public class Echo : ApiReceiver
    {
        public override string InvokeCmd(CmdApi api, object obj)
        {
            return api.cmd + ":" + obj;
        }
    }

    public class Order
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A receiver typed on its own argument class, reached through the generic
    /// InvokeCmd&lt;Order&gt;.
    /// </summary>
    public class OrderReceiver : ApiReceiver<Order>
    {
        public override string InvokeCmd(Order api, object obj)
        {
            return "order " + api.Id;
        }
    }

    public class ApiTests
    {
        [Fact]
        public void ReturnCode_writes_json_and_jsonp_and_compares_by_code()
        {
            JObject json = JObject.Parse(ReturnCode.ParamaterError.ToString("pn"));
            Assert.Equal(1, (int)json["return_code"]);
            Assert.Equal("请求参数错误", (string)json["msg"]);
            Assert.Equal("pn", (string)json["data"]);

            // JSONP wraps the plain JSON as callback(...); a dotted name is accepted.
            Assert.Equal("app.cb(" + ReturnCode.Success + ");", ReturnCode.Success.ToJsonp("app.cb"));
            Assert.Contains("\"data\":\"x\"", ReturnCode.Success.ToJsonp("cb", "x"));
            // A callback that is not a plain or dotted identifier throws instead of being written
            // into script.
            Assert.Throws<ArgumentException>(() => ReturnCode.Success.ToJsonp("a(b)"));

            // == compares return_code alone, so a different msg still matches.
            Assert.True(new ReturnCode { return_code = 3, msg = "other" } == ReturnCode.AuthFaild);
            Assert.True(ReturnCode.AuthFaild != ReturnCode.ExpiredToken);
            // Equals with an argument that is not a ReturnCode is false, even when its text is the
            // code.
            Assert.False(ReturnCode.AuthFaild.Equals("3"));
        }

        [Fact]
        public void ApiException_message_and_serialization_keep_code_and_url()
        {
            var exception = new ApiException(ReturnCode.BackSchemaError("body"), "http://h/a");
            // The message is a prefix, msg and (code), then ;URL: and the URL, then Data: with no
            // separator before it.
            Assert.StartsWith("接口调用错误：接口返回数据结构错误(10)", exception.Message);
            Assert.EndsWith(";URL:http://h/aData:body", exception.Message);

            var stream = new MemoryStream();
            // The BinaryFormatter round trip checks that ErrorCode and Url survive serialization.
            new BinaryFormatter().Serialize(stream, exception);
            stream.Position = 0;
            var copy = (ApiException)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(10, copy.ErrorCode.return_code);
            Assert.Equal("接口返回数据结构错误", copy.ErrorCode.msg);
            Assert.Equal("http://h/a", copy.Url);
        }

        [Fact]
        public void RolePrincipal_reads_the_flag_at_the_role_position()
        {
            // With flags "0110", role "1" is granted because the character at index 1 is '1', and
            // "0" is refused because index 0 is '0'; an empty role is granted, while index 4, a
            // non-number and null flags are refused.
            var principal = new RolePrincipal(new TokenIdentity(1, "li", "t", "20300101000000"), "0110");
            Assert.True(principal.IsInRole(""));
            Assert.True(principal.IsInRole("1"));
            Assert.True(principal.IsInRole("25"));
            Assert.False(principal.IsInRole("0"));
            Assert.False(principal.IsInRole("4"));
            Assert.False(principal.IsInRole("x"));
            Assert.False(new RolePrincipal(null, null).IsInRole("1"));
        }

        [Fact]
        public void TicketHelper_writes_what_TokenIdentity_reads()
        {
            var expires = new DateTime(2030, 1, 2, 3, 4, 5);
            // The ticket name is id|loginid; the user data joins expiry as yyyyMMddHHmmss, token
            // and role flags with |.
            var ticket = TicketHelper.GetTicket(7, "li", DateTime.Now.AddHours(1), expires, "tok", "01");
            Assert.Equal("7|li", ticket.Name);
            string[] data = ticket.UserData.Split('|');
            Assert.Equal(new[] { "20300102030405", "tok", "01" }, data);
            // TokenIdentity takes the token before the expiry text, the reverse of the ticket's
            // order, and parses the expiry back to the same DateTime.
            var identity = new TokenIdentity(7, "li", data[1], data[0]);
            Assert.Equal(expires, identity.Expires);
        }

        [Fact]
        public void StreamToString_gives_base64()
        {
            // Three bytes fill one Base64 group exactly, giving four characters and no padding.
            Assert.Equal("AQL/", ApiHelper.StreamToString(new MemoryStream(new byte[] { 1, 2, 255 })));
        }

        [Fact]
        public void ApiCommand_creates_and_invokes_the_receiver_that_cmd_names()
        {
            const string pattern = "UtilityLibrary.Tests.{0}";
            // cmd fills the {0} in the pattern to form the receiver's full type name in the named
            // assembly.
            Assert.Equal("Echo:x", new ApiCommand(new CmdApi { cmd = "Echo" }, "UtilityLibrary.Tests", pattern).InvokeCmd("x"));
            // The generic path uses a fixed type name and passes the typed object as the
            // receiver's argument.
            Assert.Equal("order 5", new ApiCommand(new Order { Id = 5 }, "UtilityLibrary.Tests", "UtilityLibrary.Tests.OrderReceiver").InvokeCmd<Order>());

            string error = ReturnCode.ParamaterError.ToString("cmd");
            // A cmd that names no type, or names Order, which exists but is not a receiver,
            // answers a parameter error on cmd.
            Assert.Equal(error, new ApiCommand(new CmdApi { cmd = "Missing" }, "UtilityLibrary.Tests", pattern).InvokeCmd());
            Assert.Equal(error, new ApiCommand(new CmdApi { cmd = "Order" }, "UtilityLibrary.Tests", pattern).InvokeCmd());
        }
    }
}
