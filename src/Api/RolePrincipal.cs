/*
 * Pairs a token identity with a role string of digit flags and answers role checks by position.
 * The first digit of the requested role selects a character in that string, and the role is
 * granted only when that character is 1.
 */
using System;
using System.Web;
using System.Security.Principal;
using System.Security.Cryptography;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// 获取用户权限角色
    /// </summary>
    public class RolePrincipal : IPrincipal
    {
        // The underlying identity we are using
        private readonly TokenIdentity _identity;

        // 用户权限字符串
        private readonly string _roles;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="roles"></param>
        public RolePrincipal(TokenIdentity identity, string roles)
        {
            _identity = identity;
            _roles = roles;
        }

        /// <summary>
        /// 验证Token实体
        /// </summary>
        public IIdentity Identity
        {
            get
            {
                return _identity;
            }
        }

        /// <summary>
        /// 检测用户权限
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool IsInRole(string role)
        {
            // An empty or null role is always granted.
            if (string.IsNullOrEmpty(role)) return true;
            try
            {
                // Only the first character of role is read, as a digit index; a non-digit there
                // throws FormatException, which the catch turns into false.
                int index = Convert.ToInt32(role[0].ToString());
                //判断权限字符的长度
                if (string.IsNullOrEmpty(_roles)) return false;
                if (_roles.Length <= index) return false;
                // The flag must be exactly 1: for roles "0110" and role "2", index 2 selects '1'
                // and the check passes, an index past the end gives false, and a non-digit flag
                // character ends in the FormatException catch.
                int value = Convert.ToInt32(_roles[index].ToString());
                return value == 1;
            }
            catch (FormatException)
            {
                return false;
            }      
        }
    }
}
