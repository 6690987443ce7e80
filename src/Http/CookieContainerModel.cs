/*
 * Keeps one cookie container that is attached to each request passed to SetCookies, so cookies the
 * framework stores from responses carry over between those requests. The Cookies property flattens
 * the container's contents into a single collection by reading its non-public tables through
 * reflection.
 */
using System.Collections.Generic;
using System.Net;
using System.Collections;
using System.Reflection;

namespace UtilityLibrary.Http
{
    /// <summary>
    /// 容器Cookie实体
    /// </summary>
    public class CookieContainerModel : ICookieModel
    {
        /// <summary>
        /// CookieContainer
        /// </summary>
        private CookieContainer _cookieContainer = null;

        /// <summary>
        /// 初始化构造
        /// </summary>
        public CookieContainerModel()
        {
            _cookieContainer = new CookieContainer();
            //允许cookie数量为100个
            _cookieContainer.Capacity = 100;
        }

        /// <summary>
        /// 设置Cookies
        /// </summary>
        /// <param name="request">请求对象</param>
        public void SetCookies(HttpWebRequest request)
        {
            // The request receives this model's container instance itself, so all requests given
            // to the same model share one cookie store.
            request.CookieContainer = this._cookieContainer;
        }

        /// <summary>
        /// 获取Cookies
        /// </summary>
        /// <param name="response">响应对象</param>
        public void GetCookies(HttpWebResponse response)
        {
        }

        /// <summary>
        /// 获取 Cookies
        /// </summary>
        public CookieCollection Cookies
        {
            get
            {
                return GetAllCookies(this._cookieContainer);         
            }
        }

        /// <summary>
        /// 获取容器中的全部Cookie
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        private CookieCollection GetAllCookies(CookieContainer cc)
        {
            CookieCollection lstCookies = new CookieCollection();

            // The non-public m_domainTable's values each carry an m_list SortedList whose values
            // are CookieCollections. The nested loops copy every cookie from all of them into one
            // new collection, which is empty when the container holds none.
            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable",
                 BindingFlags.NonPublic | BindingFlags.GetField |
                 BindingFlags.Instance, null, cc, new object[] { });
            foreach (object pathList in table.Values)
            {
                SortedList lstCookieCol = (SortedList)pathList.GetType().InvokeMember(
                    "m_list", BindingFlags.NonPublic | BindingFlags.GetField
                    | BindingFlags.Instance, null, pathList, new object[] { });

                foreach (CookieCollection colCookies in lstCookieCol.Values)
                    foreach (Cookie c in colCookies)
                        lstCookies.Add(c);
            }

            return lstCookies;
        }
    }
}
