// Stands in for the UnityHTTP plug-in's request: real HTTP through one shared HttpClient on a worker task, the Hashtable body sent as JSON.
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace HTTP
{
    /// <summary>
    /// One request; a failed or timed-out attempt is retried up to maximumRetryCount times, after
    /// which the callback gets the request with a null response. Callbacks run on the main loop.
    /// </summary>
    public class Request
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static volatile bool ShouldQuit;

        public int maximumRetryCount;
        public volatile bool isDone;
        public Response response;

        private readonly string method;
        private readonly string uri;
        private readonly Hashtable data;
        private Action<Request> callback;

        public Request(string method, string uri, Hashtable data)
        {
            this.method = method;
            this.uri = uri;
            this.data = data;
        }

        public void Send()
        {
            Send(null, Timeout.Infinite);
        }

        public void Send(Action<Request> callback)
        {
            Send(callback, Timeout.Infinite);
        }

        public void Send(Action<Request> callback, int timeoutInMilliseconds)
        {
            this.callback = callback;
            ResponseCallbackDispatcher dispatcher = callback == null ? null : ResponseCallbackDispatcher.Init();
            string body = JsonConvert.SerializeObject(data);
            Task.Run(async () =>
            {
                for (int attempt = 0; attempt <= maximumRetryCount && response == null && (attempt == 0 || !ShouldQuit); attempt++)
                {
                    try
                    {
                        using (CancellationTokenSource timeout = new CancellationTokenSource(timeoutInMilliseconds))
                        using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri))
                        {
                            message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                            using (HttpResponseMessage reply = await client.SendAsync(message, timeout.Token))
                            {
                                response = new Response { status = (int)reply.StatusCode, Text = await reply.Content.ReadAsStringAsync(timeout.Token) };
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A refused connection or a timeout: the next attempt, if any, follows.
                    }
                }
                if (dispatcher == null)
                {
                    isDone = true;
                }
                else
                {
                    dispatcher.Enqueue(this);
                }
            });
        }

        /// <summary>
        /// Marks the request done and runs its callback; called by the dispatcher on the main loop.
        /// </summary>
        internal void Finish()
        {
            isDone = true;
            callback(this);
        }
    }
}
