/*
 * Requests a token from the OAuth2.0 passport endpoint by posting the AppId, signing key and
 * short-lived token through ApiClient.Post. The parsed reply is returned only when its return_code
 * is 0.
 */
using System.Configuration;

namespace UtilityLibrary.Api
{
    public class ApiAuthorize
    {
        #region Oauth2.0

        /// <summary>
        /// OAuth2.0 从服务器获取token
        /// </summary>
        /// <param name="pn">合作方AppId</param>
        /// <param name="key">合作方签名密钥</param>
        /// <param name="token">接收短效Token</param>
        /// <returns></returns>
        public virtual object Oauth2GetTokenByValidate(string pn, string key, string token)
        {
            // When the OAuth2Url app setting is missing, the built-in default endpoint is used;
            // the anonymous object is sent as a JSON body.
            return ApiClient.Post(ConfigurationManager.AppSettings["OAuth2Url"] ?? "https://passport.provider.example/oauth2/get", new
            {
                m = "TokenByValidate",
                pn = pn,
                key = key,
                token = token
            });
        }

        #endregion
    }
}
