/*
 * Exception for a failed API call that also carries a ReturnCode and the request URL. Both values
 * survive serialization. Message combines the code's text, its number, the base message, the URL
 * and the code's data.
 */
using System;
using System.Runtime.Serialization;

namespace UtilityLibrary.Api
{
    /// <summary>
    ///     Api请求自定义异常类
    /// </summary>
    [Serializable]
    public class ApiException : Exception, ISerializable
    {
        #region Constructors

        public ApiException()
        {
        }

        public ApiException(String messgae)
            : base(messgae)
        {
        }

        public ApiException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Reads the keys written by GetObjectData, so the key names in both methods must match.
        /// </summary>
        private ApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only return_code and msg are restored, so the code's data is not carried through
            // serialization.
            _errorCode = new ReturnCode {return_code = info.GetInt32("ErrorCode.return_code"), msg = info.GetString("ErrorCode.msg")};
            _url = info.GetString("Url");
        }

        #endregion

        #region Properties

        private ReturnCode _errorCode;

        public ReturnCode ErrorCode
        {
            get { return _errorCode; }
        }

        private readonly string _url;

        public string Url
        {
            get { return _url; }
        }

        #endregion

        #region Methods

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ErrorCode.return_code", _errorCode.return_code);
            info.AddValue("ErrorCode.msg", _errorCode.msg);
            info.AddValue("Url", _url);

            // The base call adds the standard exception fields that the base deserialization
            // constructor expects.
            base.GetObjectData(info, context);
        }

        public override string Message
        {
            get
            {
                // For example, msg "timeout", code 5 and URL "/x" appear as "timeout(5)" followed
                // by the base message, then ";URL:/x", then "Data:".
                return "接口调用错误：" + _errorCode.msg + "(" + _errorCode.return_code + ")" + base.Message + ";URL:" + _url + "Data:" +
                       _errorCode.data;
            }
        }
        public ApiException(ReturnCode rCode, string url)
            : this()
        {
            _errorCode = rCode;
            _url = url;
        }
        /// <summary>
        /// innerException must not be null, because its Message becomes this exception's message.
        /// </summary>
        public ApiException(ReturnCode rCode, string url, Exception innerException)
            : this(innerException.Message, innerException)
        {
            _errorCode = rCode;
            _url = url;
        }

        public ApiException(string message, ReturnCode rCode, string url)
            : this(message)
        {
            _errorCode = rCode;
            _url = url;
        }

        public ApiException(string message, ReturnCode rCode, string url, Exception innerException)
            : this(message, innerException)
        {
            _errorCode = rCode;
            _url = url;
        }

        #endregion
    }
}
