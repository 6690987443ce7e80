using System;
using System.Security.Principal;
using System.Globalization;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// Token实体
    /// </summary>
    public class TokenIdentity : IIdentity
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the TokenIdentity class
        /// </summary>
        /// <param name="userid">Userid</param>
        /// <param name="name">Name</param>
        /// <param name="token">Token</param>
        /// <param name="expires">过期时间</param>
        public TokenIdentity(int userid, string name, string token, string expires)
        {
            this.Userid = userid;
            this.Name = name;
            this.Token = token;
            // expires must be exactly yyyyMMddHHmmss, 14 digits, as GetTicket writes it. Any other
            // text throws FormatException and null throws ArgumentNullException, so no instance is
            // built.
            this.Expires = DateTime.ParseExact(expires, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// 获取授权token
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Gets or sets the Userid
        /// </summary>
        public int Userid { get; private set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; private set; }

       /// <summary>
       /// 项目过期时间
       /// </summary>
        public DateTime Expires { get; private set; }

     
        /// <summary>
        /// 获取 Form
        /// </summary>
        public string AuthenticationType
        {
            get { return "Form"; }
        }

        /// <summary>
        /// 判断是否经过了认证
        /// </summary>
        public bool IsAuthenticated
        {
            // Always true: building the instance counts as authentication, and Expires is not
            // compared with the current time here.
            get { return true; }
        }

        #endregion
    }
}
