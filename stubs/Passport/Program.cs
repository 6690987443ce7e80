// Plain stand-in for the passport (OAuth2) server, a sign-in service that is not rebuilt here.
// It answers POST /oauth2/get on 127.0.0.1, as ApiAuthorize.Oauth2GetTokenByValidate calls it,
// from the partners (pn, key) and issued tokens (token, pn, user id, login id) in passport.json.
// Usage: mono Passport.exe [port] (default 9100).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Passport
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "9100";
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "passport.json")));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Passport stand-in: http://127.0.0.1:" + port + "/oauth2/get");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string reply = string.Empty;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/oauth2/get")
                {
                    reply = Answer(data, new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    context.Response.ContentType = "application/json";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Checks the partner's pn and key, then the token: 7 for a pair that is not a partner's,
        /// 3 for a token that was never issued, else the token's owner and a time ahead of now.
        /// </summary>
        private static string Answer(JObject data, string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return Code(1, "请求参数错误");
            }
            if ((string)request["m"] != "TokenByValidate") return Code(1, "请求参数错误");
            if (!data["partners"].Any(p => (string)p["pn"] == (string)request["pn"] && (string)p["key"] == (string)request["key"]))
            {
                return Code(7, "项目密钥错误");
            }
            JToken token = data["tokens"].FirstOrDefault(t => (string)t["token"] == (string)request["token"]);
            if (token == null) return Code(3, "token认证失败");

            return JsonConvert.SerializeObject(new
            {
                return_code = 0,
                msg = "正常返回",
                pn = (string)token["pn"],
                user_id = (int)token["user_id"],
                user_loginid = (string)token["user_loginid"],
                access_token = (string)token["token"],
                expires_in = DateTime.Now.AddHours(2).ToString("yyyyMMddHHmmss")
            });
        }

        private static string Code(int code, string msg)
        {
            return JsonConvert.SerializeObject(new { return_code = code, msg = msg });
        }
    }
}
