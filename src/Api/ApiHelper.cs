using System;
using System.IO;

namespace UtilityLibrary.Api
{
    public static class ApiHelper
    {
        /// <summary>
        /// 将流转化为base64字符串
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string StreamToString(this Stream stream)
        {
            // Needs a stream that supports Length. Returns the bytes as Base64, not decoded text.
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int) stream.Length);
            return Convert.ToBase64String(bytes);

        }
    }
}
