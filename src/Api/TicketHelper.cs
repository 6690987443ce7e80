using System;
using System.Web;
using System.Web.Security;
using System.Security.Principal;
using System.Security.Cryptography;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// 生成 Ticket
    /// </summary>
    public class TicketHelper
    {
        /// <summary>
        /// Only static members are used. GetTicket stores "userid|name" as the ticket name and
        /// "yyyyMMddHHmmss|token|role" as its user data, the time in the format TokenIdentity
        /// expects; with userid 7 and name "li" the name is "7|li".
        /// </summary>
        private TicketHelper() { }

        /// <summary>
        /// 获取Ticket
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="name"></param>
        /// <param name="expires"></param>
        /// <param name="userexpires"></param>
        /// <param name="token"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public static FormsAuthenticationTicket GetTicket(int userid,string name, DateTime expires, DateTime userexpires,string token,string role)
        {
            //获取ticket
            return new FormsAuthenticationTicket(1//version,
                              , userid + "|" + name//Name,
                              , DateTime.Now//IssueDate,
                              , expires//Expiration,
                              , true//IsPersistent
                              , userexpires.ToString("yyyyMMddHHmmss") //userData字段中放过期时间
                                + "|" + token //userData字段中放token
                                + "|" + role // userData字段中放入权限判断
                            );
        }
    }
}
