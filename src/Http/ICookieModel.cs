using System.Net;

namespace UtilityLibrary.Http
{
    /// <summary>
    /// Cookie实体接口
    /// </summary>
    public interface ICookieModel
    {
        /// <summary>
        /// 设置Cookies
        /// </summary>
        /// <param name="request">请求对象</param>
        void SetCookies(HttpWebRequest request);

        /// <summary>
        /// 获取Cookies
        /// </summary>
        /// <param name="response">响应对象</param>
        void GetCookies(HttpWebResponse response);

        /// <summary>
        /// 获取 Cookies
        /// </summary>
        CookieCollection Cookies { get; }
    }
}
