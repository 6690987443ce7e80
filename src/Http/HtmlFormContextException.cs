/*
 * Exception for a form that cannot be submitted. It offers the usual constructor set plus a
 * private serialization constructor for this [Serializable] type, and its Message always puts a
 * fixed Chinese sentence, saying the form cannot be submitted, before the base text.
 */
using System;
using System.Runtime.Serialization;

namespace UtilityLibrary.Http {
    /// <summary>
    /// 构造的表单无法提交。
    /// </summary>
    [Serializable]
    public sealed class HtmlFormContextException : Exception {

        /// <summary>
        /// 构造HtmlFormContextException异常对象。
        /// </summary>
        public HtmlFormContextException() { }

        /// <summary>
        /// 使用指定的异常消息构造HtmlFormContextException异常对象。
        /// </summary>
        /// <param name="messgae">描述此异常的消息。</param>
        public HtmlFormContextException(string messgae) : base(messgae) { }

        /// <summary>
        /// 构造HtmlFormContextException异常对象。
        /// </summary>
        /// <param name="message">描述此异常的消息。</param>
        /// <param name="innerException">导致当前异常的异常。</param>
        public HtmlFormContextException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Runs when an instance is deserialized. It can be private because the class is sealed.
        /// </summary>
        private HtmlFormContextException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// 获取有关当前异常的错误信息。 
        /// </summary>
        public override string Message {
            get {
                // The prefix applies whichever constructor was used. With no message given, the
                // base class supplies its default text after the prefix.
                return "构造的表单无法提交。" + base.Message;
            }
        }
    }
}
