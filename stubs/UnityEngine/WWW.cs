// Stand-in for the engine (UnityEngine): WWW makes a real HTTP GET with HttpClient. A coroutine that yields it
// waits until the answer (or the failure) comes; the text is the answer's body, or "" after an error (no
// network, a bad status, ten seconds without answer), as in the engine.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly Task<string> request;

        public WWW(string url) { request = Get(url); }

        static async Task<string> Get(string url)
        {
            using (HttpResponseMessage answer = await client.GetAsync(url).ConfigureAwait(false))
            {
                answer.EnsureSuccessStatusCode();
                return await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        public override bool keepWaiting { get { return !request.IsCompleted; } }

        public string text { get { return request.IsCompletedSuccessfully ? request.Result : ""; } }
    }
}
