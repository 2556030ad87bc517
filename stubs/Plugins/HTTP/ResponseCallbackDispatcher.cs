// Stands in for the UnityHTTP plug-in's dispatcher: runs finished requests' callbacks on the engine's main loop.
using System.Collections.Concurrent;
using UnityEngine;

namespace HTTP
{
    /// <summary>
    /// Made on first use on its own GameObject and kept across scenes; each Update runs the
    /// callbacks of the requests the worker tasks have finished.
    /// </summary>
    public class ResponseCallbackDispatcher : MonoBehaviour
    {
        public static ResponseCallbackDispatcher Singleton;

        private readonly ConcurrentQueue<Request> finished = new ConcurrentQueue<Request>();

        internal static ResponseCallbackDispatcher Init()
        {
            if (Singleton == null)
            {
                GameObject go = new GameObject("ResponseCallbackDispatcher");
                Singleton = go.AddComponent<ResponseCallbackDispatcher>();
                DontDestroyOnLoad(go);
            }
            return Singleton;
        }

        internal void Enqueue(Request request)
        {
            finished.Enqueue(request);
        }

        /// <summary>
        /// Drops the queued callbacks; their requests count as done.
        /// </summary>
        public void ClearAllPendingRequests()
        {
            Request request;
            while (finished.TryDequeue(out request))
            {
                request.isDone = true;
            }
        }

        private void Update()
        {
            Request request;
            while (finished.TryDequeue(out request))
            {
                request.Finish();
            }
        }
    }
}
