/*
 * Static HTTP helper that sends GET and POST requests through LiteHttpClient with UTF-8, can add
 * pn and t query parameters, and turns failures into ApiException. Transport errors become
 * ReturnCode.NetworkError and HTTP error statuses become ReturnCode.ProtocolError. The typed and
 * dynamic overloads parse the body as JSON and require return_code to be 0. A non-zero code throws
 * with the ReturnCode parsed from the body, and a body whose return_code cannot be read or
 * compared throws BackSchemaError.
 */
using System;
using System.Net;
using System.Text;
using UtilityLibrary.Http;

namespace UtilityLibrary.Api
{
    public class ApiClient
    {
        /// <summary>
        /// All members are static, so the constructor is private and the class is never
        /// instantiated.
        /// </summary>
        private ApiClient() { }

        private static readonly Encoding _defaultEncoding = Encoding.UTF8;

        /// <summary>
        /// Adds pn and t only when token is non-empty, so GET(url) sends the url unchanged; returns
        /// the raw response body.
        /// </summary>
        public static string GET(string url, string token = null)
        {
            if (!string.IsNullOrEmpty(token))
            {
                url = AddTokenParameter(AddPnParameter(url), token);
            }

            var client = new LiteHttpClient(_defaultEncoding);
            var request = DefaultRequest.FromString(url);

            string result;
            try
            {
                result = client.GetString(request);
            }
            catch (WebException e)
            {
                // Only a ProtocolError carries an HttpWebResponse; every other status, such as a
                // timeout or connection failure, is reported as NetworkError before the cast below
                // is reached.
                if (e.Status != WebExceptionStatus.ProtocolError) throw new ApiException(ReturnCode.NetworkError, url, e);

                var response = (HttpWebResponse)e.Response;
                throw new ApiException(ReturnCode.ProtocolError(response.StatusCode + "|" + url), url, e);
            }

            return result;
        }

        public static T GET<T>(string url)
        {
            string result = GET(url);

            dynamic temp = Common.JsonHelper.DeserializeObject(result);
            try
            {
                // If the dynamic access or comparison fails, the binder throws
                // RuntimeBinderException, which is reported below as a schema error; the
                // ApiException thrown here is not a binder exception, so it passes straight out.
                if (temp.return_code != 0)
                {
                    ReturnCode returnCode = Common.JsonHelper.DeserializeObject<ReturnCode>(result);
                    throw new ApiException(returnCode, url);
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
            {
                ReturnCode returnCode = ReturnCode.BackSchemaError(result);
                throw new ApiException(returnCode, url, e);
            }

            // The body is parsed a second time, now into T, only after the envelope check passed.
            return Common.JsonHelper.DeserializeObject<T>(result);
        }

        /// <summary>
        /// Unlike GET(url, token), this overload adds pn and t without checking whether token is
        /// empty.
        /// </summary>
        public static T GET<T>(string url, string token)
        {
            return GET<T>(AddTokenParameter(AddPnParameter(url), token));
        }

        public static object Get(string url)
        {
            string result = GET(url);

            dynamic temp = Common.JsonHelper.DeserializeObject(result);
            try
            {
                if ((int)temp.return_code != 0)
                {
                    ReturnCode returnCode = Common.JsonHelper.DeserializeObject<ReturnCode>(result);
                    throw new ApiException(returnCode, url);
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
            {
                ReturnCode returnCode = ReturnCode.BackSchemaError(result);
                throw new ApiException(returnCode, url, e);
            }

            // Returns the dynamic object parsed above rather than a typed copy.
            return temp;
        }

        public static object Get(string url, string token)
        {
            return Get(AddTokenParameter(AddPnParameter(url), token));
        }

        public static string POST(string url, object parameter)
        {
            // isjson defaults to true; it only affects string parameters.
            return POST(url, true, parameter);
        }

        public static string POST(string url, bool isjson, object parameter)
        {
            var client = new LiteHttpClient(_defaultEncoding);
            var request = DefaultRequest.FromString(url);
            var content = string.Empty;
            // A string parameter is sent as-is with its content type chosen by isjson, e.g.
            // POST(url, false, "a=1&b=2") sends form-urlencoded; any other object is serialized
            // and always sent as application/json.
            if (parameter is string)
            {
                content = parameter.ToString();
                request.ContentType = isjson ? "application/json" : "application/x-www-form-urlencoded";
            }
            else
            {
                request.ContentType = "application/json";
                content = Common.JsonHelper.SerializeObject(parameter);
            }

            string result;
            try
            {
                result = client.PostString(request, content);
            }
            catch (WebException e)
            {
                if (e.Status != WebExceptionStatus.ProtocolError) throw new ApiException(ReturnCode.NetworkError, url, e);

                var response = (HttpWebResponse)e.Response;
                // Here the ProtocolError detail is the request body that was sent, not the status
                // and url.
                throw new ApiException(ReturnCode.ProtocolError(content), url, e);
            }

            return result;
        }

        public static string POST(string url, string token, object parameter)
        {
            return POST(AddTokenParameter(AddPnParameter(url), token), parameter);
        }

        /// <summary>
        /// Posts, then applies the same return_code check as GET&lt;T&gt; before deserializing into
        /// T.
        /// </summary>
        public static T POST<T>(string url, object parameter)
        {
            string result = POST(url, parameter);

            dynamic temp = Common.JsonHelper.DeserializeObject(result);
            try
            {
                if (temp.return_code != 0)
                {
                    ReturnCode returnCode = Common.JsonHelper.DeserializeObject<ReturnCode>(result);
                    throw new ApiException(returnCode, url);
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
            {
                ReturnCode returnCode = ReturnCode.BackSchemaError(result);
                throw new ApiException(returnCode, url, e);
            }

            return Common.JsonHelper.DeserializeObject<T>(result);
        }

        public static T POST<T>(string url, string token, object parameter)
        {
            return POST<T>(AddTokenParameter(AddPnParameter(url), token), parameter);
        }

        public static object Post(string url, object parameter)
        {
            string result = POST(url, parameter);

            dynamic temp = Common.JsonHelper.DeserializeObject(result);
            try
            {
                if (temp.return_code != 0)
                {
                    ReturnCode returnCode = Common.JsonHelper.DeserializeObject<ReturnCode>(result);
                    throw new ApiException(returnCode, url);
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException e)
            {
                ReturnCode returnCode = ReturnCode.BackSchemaError(result);
                throw new ApiException(returnCode, url, e);
            }

            return temp;
        }

        public static object Post(string url, string token, object parameter)
        {
            return Post(AddTokenParameter(AddPnParameter(url), token), parameter);
        }

        private static string AddPnParameter(string url)
        {
            if (url.IndexOf("pn=") < 0) url = string.Format("{0}{1}pn={2}", url, url.IndexOf("?") < 0 ? "?" : "&"
                , System.Configuration.ConfigurationManager.AppSettings["Pn"]);
            return url;
        }

        private static string AddTokenParameter(string url, string token)
        {
            if (url.IndexOf("?t=") < 0 && url.IndexOf("&t=") < 0) url = string.Format("{0}{1}t={2}", url, url.IndexOf("?") < 0 ? "?" : "&", token);
            return url;
        }

    }
}
