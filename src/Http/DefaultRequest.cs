namespace UtilityLibrary.Http
{
    /// <summary>
    /// LiteHttpClient的请求
    /// </summary>
    public class DefaultRequest
    {
        private DefaultRequest() { }

        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// 请求内容类型
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// 由地址构造请求
        /// </summary>
        /// <param name="url">请求地址</param>
        public static DefaultRequest FromString(string url)
        {
            return new DefaultRequest { Url = url };
        }
    }
}
