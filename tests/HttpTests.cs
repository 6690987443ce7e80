/*
 * Checks that CookieContainerModel keeps a cookie that one reply sets and adds it to the next
 * request, using a loopback server that echoes the Cookie header it receives. Also checks that
 * CertCreater finds a certificate in the current user's personal store by its exact thumbprint.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using UtilityLibrary.Http;
using Xunit;

namespace UtilityLibrary.Tests
{
    public class HttpTests
    {
        // A self-signed certificate (CN=t) made for this test.
        private const string Certificate = "MIIBbzCCARWgAwIBAgIUDLuJPG3wWIQNHUvLv3yC7AQK6OYwCgYIKoZIzj0EAwIwDDEKMAgGA1UEAwwBdDAgFw0yNjEyMTQwODQxNTRaGA8yMTI2MTEyMDA4NDE1NFowDDEKMAgGA1UEAwwBdDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABBoTxj5nx1Cs9nuWPsotKjt5U1TMric7EfvnPYP4fdiGw+tmxcreQx7ySm4fHhNel1XzRG6xhvPx5JDguIxBCa2jUzBRMB0GA1UdDgQWBBRg+MAmZ3cnMDf89JwqqHFie/kLnDAfBgNVHSMEGDAWgBRg+MAmZ3cnMDf89JwqqHFie/kLnDAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIEJck2KxQhxO13bQAG3EMtrzLeFfJi9Rck83yJzavG4YAiEAnBJiyuqzO8QCsyVmYkbHzxXxqWg3DGfGgID6QXpZB6A=";

        [Fact]
        public void CookieContainerModel_sends_back_the_cookie_a_reply_set()
        {
            using (var server = new Loopback((request, body, response) =>
            {
                // Only /login sets sid; every path answers with the Cookie header it received, or
                // none.
                if (request.Url.AbsolutePath == "/login") response.AddHeader("Set-Cookie", "sid=abc; Path=/");
                return request.Headers["Cookie"] ?? "none";
            }))
            {
                ICookieModel model = new CookieContainerModel();
                // SetCookies has to run before GetResponse and GetCookies after it, or the cookie
                // is not carried to the next call.
                Func<string, string> get = path =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(server.Url + path);
                    model.SetCookies(request);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        model.GetCookies(response);
                        return new StreamReader(response.GetResponseStream()).ReadToEnd();
                    }
                };

                // The first call has nothing to send, and its reply sets the cookie that the
                // second call carries back.
                Assert.Equal("none", get("login"));
                Assert.Equal("sid=abc", get("page"));
                // Exactly one cookie is stored after both calls.
                Cookie cookie = (Cookie)Assert.Single(model.Cookies);
                Assert.Equal("sid", cookie.Name);
                Assert.Equal("abc", cookie.Value);
            }
        }

        [Fact]
        public void CertCreater_finds_a_certificate_by_thumbprint()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(Certificate));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // The certificate is added so the lookup has something to find, and removed in finally
            // even when an assertion fails.
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                Assert.Equal(certificate.RawData, CertCreater.GetCertByThumbprint(certificate.Thumbprint).RawData);
                // A lowercase thumbprint finds nothing, because the lookup compares the thumbprint
                // exactly as given.
                Assert.Null(CertCreater.GetCertByThumbprint(certificate.Thumbprint.ToLowerInvariant()));
            }
            finally
            {
                store.Remove(certificate);
                store.Close();
            }
        }
    }
}
