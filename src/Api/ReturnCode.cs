using System;
using System.Text.RegularExpressions;
using UtilityLibrary.Http;
using Common;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// 接口错误代码
    /// </summary>
    public struct ReturnCode
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        public int return_code { get; set; }

        /// <summary>
        /// 错误提示
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public object data { get; set; }
        
        /// <summary>
        /// 系统错误
        /// </summary>
        public static ReturnCode SystemError { get { return new ReturnCode { return_code = -1, msg = "系统错误" }; } }

        /// <summary>
        /// 正常返回
        /// </summary>
        public static ReturnCode Success { get { return new ReturnCode { return_code = 0, msg = "正常返回" }; } }

        /// <summary>
        /// 请求参数错误
        /// </summary>
        public static ReturnCode ParamaterError { get { return new ReturnCode { return_code = 1, msg = "请求参数错误" }; } }

        /// <summary>
        /// 无效项目编号
        /// </summary>
        public static ReturnCode PNumberError { get { return new ReturnCode { return_code = 2, msg = "无效项目编号" }; } }

        /// <summary>
        /// 认证失败
        /// </summary>
        public static ReturnCode AuthFaild { get { return new ReturnCode { return_code = 3, msg = "token认证失败" }; } }

        /// <summary>
        /// token已过期
        /// </summary>
        public static ReturnCode ExpiredToken { get { return new ReturnCode { return_code = 4, msg = "token已过期" }; } }

        /// <summary>
        /// token已占用
        /// </summary>
        public static ReturnCode TokenIsUsed { get { return new ReturnCode { return_code = 5, msg = "token已占用" }; } }

        /// <summary>
        /// 权限不足
        /// </summary>
        public static ReturnCode NoPermissions { get { return new ReturnCode { return_code = 6, msg = "权限不足" }; } }


        /// <summary>
        /// 项目密钥错误
        /// </summary>
        public static ReturnCode SecretKeyError { get { return new ReturnCode { return_code = 7, msg = "项目密钥错误" }; } }

        /// <summary>
        /// 网络异常
        /// </summary>
        public static ReturnCode NetworkError { get { return new ReturnCode { return_code = 8, msg = "网络异常" }; } }

        /// <summary>
        /// 协议级错误
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ReturnCode ProtocolError(String data) { return new ReturnCode { return_code = 9, msg = "协议级错误", data = data }; }

        /// <summary>
        /// 接口返回数据结构错误
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ReturnCode BackSchemaError(String data) { return new ReturnCode { return_code = 10, msg = "接口返回数据结构错误", data = data }; }

        /// <summary>
        /// 确定相等
        /// </summary>
        /// <param name="obj">测试相等的对象</param>
        /// <returns>相等为真，否则为假</returns>
        public override bool Equals(Object obj)
        {
            // 检查 obj 是否为空引用
            if (obj == null) return false;
            // 检查 this 和 obj 是否属于同一类型
            if (!(obj is ReturnCode)) return false;
            // 与类型安全的版本进行比较
            return Equals((ReturnCode)obj);
        }

        /// <summary>
        /// 类型安全的相等确认
        /// </summary>
        /// <param name="returnCode">ReturnCodes对象</param>
        /// <returns>是否相等</returns>
        public bool Equals(ReturnCode returnCode)
        {
            // 不要检查 null 引用错误
            return this.return_code == returnCode.return_code;
        }

        /// <summary>获取哈希值</summary>
        public override int GetHashCode() { return this.return_code.GetHashCode(); }

        /// <summary>相等比较</summary>
        /// <param name="toCompare">比较对象1</param>
        /// <param name="compareTo">比较对象2</param>
        public static bool operator ==(ReturnCode toCompare, ReturnCode compareTo) { return toCompare.Equals(compareTo); }

        /// <summary>不等比较</summary>
        /// <param name="toCompare">比较对象1</param>
        /// <param name="compareTo">比较对象2</param>
        public static bool operator !=(ReturnCode toCompare, ReturnCode compareTo) { return !toCompare.Equals(compareTo); }

        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The JSON carries msg and data as well, though equality and hashing look only at
            // return_code.
            return JsonHelper.SerializeObject(this);
        }

        /// <summary>
        /// 转字符串带上数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ToString(string data)
        {
            // Overwrites data on this instance, so a stored ReturnCode keeps the new data
            // afterwards. The static codes build a fresh value on every read, so using them here
            // leaves nothing behind.
            this.data = data;
            return ToString();
        }

        /// <summary>
        /// 转换为Jsonp格式返回
        /// </summary>
        /// <param name="callback">回调函数</param>
        /// <returns></returns>
        public string ToJsonp(string callback)
        {
            // Only a non-empty callback is checked, and it must be dot-joined JavaScript
            // identifiers such as "cb" or "app.cb", so "1x" or "a(b)" throws. A null or empty
            // callback is written out as is.
            if (!string.IsNullOrEmpty(callback) && !CallbackPattern.IsMatch(callback))
            {
                throw new ArgumentException("回调函数名称无效", "callback");
            }
            // With callback "app.cb" the output is app.cb({...}); where the braces hold the same
            // JSON as ToString.
            return string.Format("{0}({1});", callback, JsonHelper.SerializeObject(this));
        }

        /// <summary>
        /// 回调函数名称格式（JavaScript 标识符，可用点号连接）
        /// </summary>
        private static readonly Regex CallbackPattern = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// 转换为Jsonp格式返回
        /// </summary>
        /// <param name="callback">回调函数</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public string ToJsonp(string callback, string data)
        {
            // Same overwrite of data as ToString(string); it stays on this instance even if
            // ToJsonp then throws.
            this.data = data;
            return ToJsonp(callback);
        }
    }
}
