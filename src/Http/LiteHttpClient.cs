/*
 * Sends GET or POST requests through HttpWebRequest and returns the whole response body as text.
 * One encoding, given at construction, both encodes posted content and decodes every reply. Both
 * public calls build the request with Create and finish with Read, and POST writes the encoded
 * body between those two steps.
 */
using System.IO;
using System.Net;
using System.Text;

namespace UtilityLibrary.Http
{
    /// <summary>
    /// 轻量HTTP客户端: a failed request throws WebException, and a protocol error carries its
    /// HttpWebResponse.
    /// </summary>
    public class LiteHttpClient
    {
        private readonly Encoding _encoding;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="encoding">请求和响应内容的编码</param>
        public LiteHttpClient(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// GET请求，返回响应内容
        /// </summary>
        public string GetString(DefaultRequest request)
        {
            return Read(Create(request, "GET"));
        }

        /// <summary>
        /// POST请求，返回响应内容
        /// </summary>
        public string PostString(DefaultRequest request, string content)
        {
            HttpWebRequest webRequest = Create(request, "POST");
            // ContentLength comes from the encoded byte count, not the string length: in UTF-8,
            // "中" is one character but three bytes.
            byte[] bytes = _encoding.GetBytes(content);
            webRequest.ContentLength = bytes.Length;
            // Closing the request stream before GetResponse finishes the body that is sent.
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return Read(webRequest);
        }

        private static HttpWebRequest Create(DefaultRequest request, string method)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(request.Url);
            webRequest.Method = method;
            webRequest.ContentType = request.ContentType;
            return webRequest;
        }

        private string Read(HttpWebRequest webRequest)
        {
            // GetResponse throws WebException on an error status, so Read only ever reads a
            // successful reply; disposing the response frees its connection.
            using (WebResponse response = webRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), _encoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
