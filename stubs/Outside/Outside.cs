// Stand-in for outside code that is not available here: the namespaces AspHelper and
// SoltaVexClass and the class b<T1,T2,T3,T4>, used only by OAuth2RoleAttribute, which is
// [Obsolete(..., true)] so that no caller can use it. This only lets the library compile.

namespace AspHelper
{
    /// <summary>
    /// Keeps the four values it is built with, the fields of the passport request body:
    /// method name, partner id, partner key and token.
    /// </summary>
    public class b<T1, T2, T3, T4>
    {
        public T1 m { get; private set; }
        public T2 pn { get; private set; }
        public T3 key { get; private set; }
        public T4 token { get; private set; }

        public b(T1 m, T2 pn, T3 key, T4 token)
        {
            this.m = m;
            this.pn = pn;
            this.key = key;
            this.token = token;
        }
    }
}

namespace SoltaVexClass
{
    internal static class Placeholder
    {
    }
}
