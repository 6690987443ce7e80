/*
 * Looks up a certificate by thumbprint in the current user's personal store, holding a shared lock
 * so lookups run one at a time.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace UtilityLibrary.Http
{
    /// <summary>
    /// 证书创建
    /// </summary>
    public sealed class CertCreater
    {
        private CertCreater() { }

        /// <summary>
        /// 同步锁对象
        /// </summary>
        private static CertCreater _creater = new CertCreater();

        /// <summary>
        /// 通过证书名称获取指定证书
        /// </summary>
        /// <param name="thumbprint">证书名称</param>
        /// <returns>证书</returns>
        public static X509Certificate2 GetCertByThumbprint(String thumbprint)
        {
            lock (_creater)
            {
                X509Certificate2 result = null;
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                // Thumbprints are compared by exact string equality, so case and spacing must
                // match the store's form; the first match is kept and null is returned when none
                // is found.
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.Thumbprint == thumbprint)
                    {
                        result = certificate;
                        break;
                    }
                }
                store.Close();
                return result;
            }
        }
    }
}
