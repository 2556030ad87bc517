// Stands in for the UnityHTTP plug-in's response: the status and text of a finished request.
namespace HTTP
{
    /// <summary>
    /// The reply to a request; a non-2xx status still gives a response with that status and text.
    /// </summary>
    public class Response
    {
        public int status;
        public string Text;
    }
}
