// Stands in for the UnityHTTP plug-in's cookie: the access fields CookieAccessInfo copies.
namespace HTTP
{
    /// <summary>
    /// A cookie's domain, path and access flags.
    /// </summary>
    public class Cookie
    {
        public string domain;
        public string path;
        public bool secure;
        public bool scriptAccessible;
    }
}
