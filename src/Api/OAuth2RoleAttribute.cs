/*
 * Decides whether an MVC request may proceed, either from an existing forms-authentication login
 * or from a token in the request parameter "t". For an unauthenticated request, the token is
 * posted to the OAuth2 server. The reply is turned into an encrypted forms ticket cookie and a
 * RolePrincipal, so later requests take the cookie branch. For an authenticated request, a
 * TokenIdentity is rebuilt from the ticket's name and user data. Either path ends with a role
 * check against RoleIndex.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Security.Principal;
using System.Web.Security;
using System.Globalization;
using System.Configuration;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// OAuth2认证标签
    /// </summary>
    [Obsolete("Oauth2的方法太多了，而且不应该出现在Api类库里", true)]
    public class OAuth2RoleAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// OAuth2服务器域名或IP及端口
        /// </summary>
        public string OAuth2Domain { get; set; }

        /// <summary>
        /// OAuth2专用开箱
        /// </summary>
        public string Pn { get; set; }

        /// <summary>
        /// OAuth2专用开锁
        /// </summary>
        public string Pk { get; set; }

        /// <summary>
        /// 角色索引
        /// </summary>
        public int RoleIndex { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public OAuth2RoleAttribute()
        {
            // Missing app settings leave these null; named arguments on the attribute are applied
            // after this constructor runs, so they override these values.
            OAuth2Domain = ConfigurationManager.AppSettings["OAuth2Domain"];
            Pn = ConfigurationManager.AppSettings["Pn"];
            Pk = ConfigurationManager.AppSettings["Pk"];
            RoleIndex = -1;
        }

        /// <summary>
        ///     重写认证核心方法
        /// </summary>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            bool result = base.AuthorizeCore(httpContext);
            
            // Stays null unless a branch builds an identity, and the check near the end relies on
            // that.
            TokenIdentity Identity = null;

            // A false base result means the current user is not authenticated or fails the base
            // checks, so the token path is tried.
            if (!result)
            {
                string token = HttpContext.Current.Request.Params["t"];

                if (string.IsNullOrEmpty(token)) return false;

                try
                {
                    dynamic tokeninfo = ApiClient.Post(
                        string.Format("https://{0}/oauth2/get", OAuth2Domain),
                        new
                        {
                            m = "TokenbyToken",
                            pn = Pn,
                            key = Pk,
                            token = token
                        });

                    // The server's pn value must start with "0" for the token to be accepted.
                    if (!((string)tokeninfo.pn).StartsWith("0")) return false;

                    // Casts on dynamic members that are missing or of the wrong type throw
                    // RuntimeBinderException, which is caught below.
                    int userId = tokeninfo.user_id;
                    string userLoginId = tokeninfo.user_loginid;
                    var userExpire = DateTime.ParseExact((string)tokeninfo.expires_in
                        , "yyyyMMddHHmmss"
                        , CultureInfo.CurrentCulture);
                    var ticketExpire = DateTime.ParseExact((string)tokeninfo.user_expires_in
                        , "yyyyMMddHHmmss"
                        , CultureInfo.CurrentCulture);
                    string roles = tokeninfo.user_role;
                    string accessToken = tokeninfo.access_token;
                    var ticket = TicketHelper.GetTicket(userId, userLoginId, userExpire, ticketExpire, accessToken, roles);

                    // The cookie expires with userExpire, so following requests pass the base
                    // check and take the else branch.
                    var cookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket));
                    cookie.Expires = userExpire;

                    httpContext.Response.Cookies.Add(cookie);

                    Identity = new TokenIdentity(userId
                        , userLoginId
                        , accessToken
                        , (string)tokeninfo.user_expires_in);

                    httpContext.User = new RolePrincipal(Identity, roles);
                }
                catch (ApiException)
                {
                    return false;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    return false;
                }
            }
            else
            {
                // An identity already built from a token is accepted here without the role check.
                if (httpContext.User.Identity is TokenIdentity) return true;
                if (httpContext.User.Identity is FormsIdentity)
                {
                    FormsIdentity identity = (FormsIdentity)httpContext.User.Identity;

                    if (identity.IsAuthenticated && identity.Ticket != null)
                    {
                        // The ticket name must split into exactly two non-empty parts, the numeric
                        // user id then the login id; "42|abc" gives id 42 and login "abc".
                        var userArr = identity.Ticket.Name.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        if (userArr.Length != 2) return false;

                        // UserData must hold three parts: expiry text, access token, then roles.
                        var userState = identity.Ticket.UserData.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        if (userState.Length != 3) return false;

                        Identity = new TokenIdentity(Convert.ToInt32(userArr[0])
                        , userArr[1]
                        , userState[1]
                        , userState[0]);

                        httpContext.User = new RolePrincipal(Identity, userState[2]);
                    }
                }
            }
            // Reached with null when the principal is neither a TokenIdentity nor a usable
            // FormsIdentity.
            if (Identity == null) return false;

            // A RoleIndex of -1 tests the empty role name; 3 tests the role "3".
            return httpContext.User.IsInRole(RoleIndex == -1 ? string.Empty : RoleIndex.ToString());
        }
    }
}
