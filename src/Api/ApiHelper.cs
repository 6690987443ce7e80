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
            // Needs a stream that supports Length and Position. Reads it whole from its start, as
            // many times as Read takes, and returns the bytes as Base64, not decoded text.
            var bytes = new byte[stream.Length];
            stream.Position = 0;
            int read = 0, n;
            while (read < bytes.Length && (n = stream.Read(bytes, read, bytes.Length - read)) > 0) read += n;
            return Convert.ToBase64String(bytes);

        }
    }
}
