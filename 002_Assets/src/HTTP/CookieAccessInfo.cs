/*
 * Holds the scope a cookie applies to: its domain and path, whether it is secure-only and whether
 * scripts may read it. It is built either from explicit values or copied from a Cookie.
 */
namespace HTTP
{
    public class CookieAccessInfo
    {
        public string domain;
        public string path;

        public bool secure;
        public bool scriptAccessible = true;

        public CookieAccessInfo(string domain, string path)
        {
            this.domain = domain;
            this.path = path;
        }

        public CookieAccessInfo(string domain, string path, bool secure)
            : this(domain, path)
        {
            this.secure = secure;
        }

        /// <summary>
        /// The constructors chain, so each one sets only its own extra field; scriptAccessible
        /// stays true unless it is passed.
        /// </summary>
        public CookieAccessInfo(string domain, string path, bool secure, bool scriptAccessible)
            : this(domain, path, secure)
        {
            this.scriptAccessible = scriptAccessible;
        }

        public CookieAccessInfo(Cookie cookie)
        {
            this.domain = cookie.domain;
            this.path = cookie.path;
            this.secure = cookie.secure;
            this.scriptAccessible = cookie.scriptAccessible;
        }

    }
}
