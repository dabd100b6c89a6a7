// Stand-in for the engine (UnityEngine): WWW, with the web servers as a small replacement held in the data
// folder. A GET of http://HOST/PATH?QUERY answers, a frame later, with the text of the file Web/HOST/PATH in
// persistentDataPath (the query left out); with no such file it fails as a request with no network does (text
// ""). No request leaves the machine.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int readyFrame = Time.frameCount + 1;
        readonly string answer = "";

        public WWW(string url)
        {
            Uri uri = new Uri(url);
            string file = Path.Combine(Application.persistentDataPath, "Web", uri.Host, uri.AbsolutePath.TrimStart('/'));
            if (File.Exists(file)) answer = File.ReadAllText(file);
        }

        public override bool keepWaiting { get { return Time.frameCount < readyFrame; } }

        public string text { get { return Time.frameCount < readyFrame ? "" : answer; } }

        /// <summary>Holds nothing to release here.</summary>
        public void Dispose() { }
    }
}
