/*
 * Authenticates MVC API calls and can wrap their output as JSONP. Before the action runs,
 * OnActionExecuting checks that the request carries "pn" and "t" and that Pn and Pk are
 * configured. It then validates the token through ApiAuthorize and either sets the request user
 * from the returned token data or replaces the result with a JSON error, so the action does not
 * run. After the action, OnActionExecuted wraps a ContentResult in a named callback when JSONP is
 * enabled.
 */
#region using

using System.Configuration;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

#endregion

namespace UtilityLibrary.Api
{
    /// <summary>
    /// API参数验证(拦截器)
    /// </summary>
    public class ApiAttribute : FilterAttribute, IActionFilter
    {
        /// <summary>
        /// Accepts dotted identifier paths such as "cb" or "app.handlers.cb". A name like "a-b" or
        /// "x()" fails, and the response is then left unwrapped.
        /// </summary>
        private static readonly Regex CallbackNamePattern =
            new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

        public string OAuth2Domain { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string Pn { get; set; }
        /// <summary>
        /// Paired with Pn as credentials for the token check; both are read from the appSettings
        /// keys "Pn" and "Pk" when the attribute is created.
        /// </summary>
        public string Pk { get; set; }
        /// <summary>
        /// 是否启用Jsonp
        /// </summary>
        public bool JsonpEnabled { get; set; }

        /// <summary>
        /// Replaceable so that a different ApiAuthorize can do the token validation.
        /// </summary>
        public ApiAuthorize ApiAuthorize { get; set; }

        public ApiAttribute()
        {
            // Missing keys give null, which OnActionExecuting reports as a system error on each
            // request, not at startup.
            Pn = ConfigurationManager.AppSettings["Pn"];
            Pk = ConfigurationManager.AppSettings["Pk"];
            //默认不启用Jsonp
            JsonpEnabled = false;

            //默认的ApiAuthorize
            this.ApiAuthorize = new ApiAuthorize();
        }

        /// <summary>
        /// 执行Action完成后的方法
        /// </summary>
        /// <param name="filterContext"></param>
        public void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // Only ContentResult bodies that come with a "callback" parameter are wrapped;
            // anything else is passed through unchanged.
            if (!JsonpEnabled) return;
            var result = filterContext.Result as ContentResult;
            if (result == null) return;
            if (filterContext.HttpContext.Request.Params["callback"] == null) return;

            var callbackName = filterContext.HttpContext.Request.Params["callback"];
            if (!CallbackNamePattern.IsMatch(callbackName)) return;
            // Stops browsers from sniffing the script body as some other content type.
            filterContext.HttpContext.Response.AddHeader("X-Content-Type-Options", "nosniff");
            // With callback=cb1 and a body of {"a":1}, the new content is cb1({"a":1}); sent as
            // JavaScript.
            filterContext.Result = new ContentResult()
            {
                Content = string.Format("{0}({1});", callbackName, result.Content),
                ContentType = "application/x-javascript"
            };
        }

        /// <summary>
        /// 执行Action前的权限验证
        /// </summary>
        /// <param name="filterContext"></param>
        public void OnActionExecuting(ActionExecutingContext filterContext)
        {
            #region 验证调用者的凭证

            // Params merges the query string, form fields, cookies and server variables, so "pn"
            // may come from any of them.
            var pn = filterContext.HttpContext.Request.Params["pn"];
            //校验参数
            if (string.IsNullOrEmpty(pn))
            {
                filterContext.Result = new ContentResult
                {
                    Content = ReturnCode.ParamaterError.ToString("pn"),
                    ContentType = "application/json"
                };
                return;
            }

            var t = filterContext.HttpContext.Request.Params["t"];
            //校验参数
            if (string.IsNullOrEmpty(t))
            {
                filterContext.Result = new ContentResult
                {
                    Content = ReturnCode.ParamaterError.ToString("t"),
                    ContentType = "application/json"
                };
                return;
            }
            // The try covers the configuration checks as well as the token call.
            try
            {
                if (string.IsNullOrEmpty(Pn))
                {
                    filterContext.Result = new ContentResult
                    {
                        Content = ReturnCode.SystemError.ToString("Pn未配置"),
                        ContentType = "application/json"
                    };
                    return;
                }

                if (string.IsNullOrEmpty(Pk))
                {
                    filterContext.Result = new ContentResult
                    {
                        Content = ReturnCode.SystemError.ToString("Pk未配置"),
                        ContentType = "application/json"
                    };
                    return;
                }

                // The result is read dynamically. A missing member or a failed cast below also
                // raises RuntimeBinderException, which ends in the same schema error.
                dynamic tokeninfo = this.ApiAuthorize.Oauth2GetTokenByValidate(Pn, Pk, t);
                // Any null field counts as a malformed reply rather than a failed login.
                if (tokeninfo.pn == null)
                {
                    throw new Microsoft.CSharp.RuntimeBinder.RuntimeBinderException();
                }
                if (tokeninfo.user_id == null)
                {
                    throw new Microsoft.CSharp.RuntimeBinder.RuntimeBinderException();
                }
                if (tokeninfo.user_loginid == null)
                {
                    throw new Microsoft.CSharp.RuntimeBinder.RuntimeBinderException();
                }
                if (tokeninfo.access_token == null)
                {
                    throw new Microsoft.CSharp.RuntimeBinder.RuntimeBinderException();
                }
                if (tokeninfo.expires_in == null)
                {
                    throw new Microsoft.CSharp.RuntimeBinder.RuntimeBinderException();
                }

                // A token issued to a different pn than the one sent is rejected as already used.
                if (tokeninfo.pn != pn)
                {
                    filterContext.Result = new ContentResult
                    {
                        Content = ReturnCode.TokenIsUsed.ToString(t),
                        ContentType = "application/json"
                    };
                    return;
                }

                //创建当前认证用户
                TokenIdentity tokenIdentity = new TokenIdentity((int)tokeninfo.user_id, (string)tokeninfo.user_loginid, (string)tokeninfo.access_token, (string)tokeninfo.expires_in);
                // Downstream code sees the token data through HttpContext.User.Identity; no roles
                // are attached.
                filterContext.HttpContext.User = new GenericPrincipal(tokenIdentity, null);
            }
            catch (ApiException ex)
            {
                // Exposes the validator's error code to the caller inside an AuthFaild response.
                filterContext.Result = new ContentResult
                {
                    Content = ReturnCode.AuthFaild.ToString(ex.ErrorCode.ToString()),
                    ContentType = "application/json"
                };
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                // Covers both the explicit null checks and any dynamic binding failure.
                filterContext.Result = new ContentResult
                {
                    Content = ReturnCode.BackSchemaError(string.Empty).ToString(),
                    ContentType = "application/json"
                };
            }

            #endregion
        }
    }
}
